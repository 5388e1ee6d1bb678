/*
 * Presents a site's pages, read from its XML file, as a pick-list tree for choosing one page or
 * checking changed pages. The host sets the selection properties first. Page_Load then resolves
 * the file path and, on the first request, loads the file, binds Page elements recursively through
 * BindPageList and records unpublished portlets. Each node's value follows SelectedKey. The node
 * matching SelectedURL is preselected and mirrored into a hidden field, and SelectNodeList later
 * reads back the checked nodes.
 */
using System;
using System.Collections.Generic;
using System.Web;
using System.Web.Security;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Web.UI.WebControls.WebParts;
using System.Web.UI.HtmlControls;
using Geekees.Common.Controls;
using System.Xml;
/// <summary>
/// Summary description for SitePageBrowser
/// </summary>
public partial class CommonControl_DesignControl_SitePageBrowser: System.Web.UI.UserControl
{
    protected string siteURL = "";
    protected string height = "";
    protected string width = "";
    protected string siteRootURL = "";
    protected XmlNode resultNode = null;
    private XmlDocument siteDoc;
    
    private ASTreeViewLinkNode treeNode = new ASTreeViewLinkNode("", "");
    private string selectedURL="";
    private string previewConfig = "";
    private string allowTemplate = "";
    private string selectKey = "";

    private string selectNodeList = "";
    private XmlNodeList siteNodeChangeList = null;
    private string allowCheckbox = "";
    

    protected System.Web.Profile.DefaultProfile Profile
    {
        get
        {
            return this.Context.Profile as System.Web.Profile.DefaultProfile;
        }
    }

    protected HttpApplication ApplicationInstance
    {
        get
        {
            return this.Context.ApplicationInstance;
        }
    }


    /// <summary>
    /// Matched against each page's resolved URL, such as "/Default/About", never against Name or
    /// Title, whatever SelectedKey is.
    /// </summary>
    public string SelectedURL
    {
        get {
            return selectedURL;
        }
        set {
            selectedURL = value; 
        }
    }

    /// <summary>
    /// When it is non-empty after trimming, this path replaces the site file path taken from the
    /// request.
    /// </summary>
    public string PreviwConfig 
    {
        get
        {
            return previewConfig;
        }
        set
        {
            previewConfig = value;
        }

    }

    public string AllowTemplate
    {
        get
        {
            return allowTemplate;
        }
        set {
            allowTemplate = value;
        
        }

    }

    /// <summary>
    /// An empty key gives each node the resolved page URL, "name" gives the Name attribute and
    /// "title" the Title. Any other value leaves the value the node was constructed with, and the
    /// hidden field is left untouched.
    /// </summary>
    public string SelectedKey
    {
        get { 
            return selectKey; 
        }
        set { 
            selectKey = value; 
        }
    }

    /// <summary>
    /// Each read walks the tree and appends the value of every checked node, followed by
    /// "&lt;br/&gt;", into the backing field.
    /// </summary>
    public string SelectNodeList {
        get { 
            IterateNode(SitePageView.RootNode, ref selectNodeList);
            return selectNodeList; 
        }
        }

    /// <summary>
    /// Filled only on the first, non-postback load; it is null on postbacks or when loading the
    /// file failed.
    /// </summary>
    public XmlNodeList SiteNodeChangedList
    {
        get {
            return siteNodeChangeList; 
        }
    }

    public string AllowCheckbox
    {
        get {
            return allowCheckbox; 
        }
        set
        {
            allowCheckbox = value;
        }
    }

    protected void Page_Load(object sender, EventArgs e)
    {
        //verify the input form front-end
        Response.Cache.SetNoServerCaching();
        Response.Expires = -1;

        // PreviewSiteKey takes precedence over SiteKey; if neither is set, siteURL stays empty
        // unless PreviwConfig supplies a path.
        if (Request["PreviewSiteKey"] != null && Request["PreviewSiteKey"].ToString() != "")
        {
            //if current is in Preview mode
            siteURL = Request["PreviewsiteKey"].ToString();
        }
        else if (Request["SiteKey"] != null && Request["SiteKey"].ToString() != "")
        {
            siteURL = Request["siteKey"].ToString();
        }

        if (previewConfig.Trim() != "")
        {
            siteURL = previewConfig;
        }

        if (Request["SiteRootURL"] != null && Request["SiteRootURL"].ToString() != null)
        {
            siteRootURL = Request["SiteRootURL"];
        }
        else
        {
            Response.Write("There is no site root retrieved !");
            Response.End();
        }

        if (!IsPostBack)
        {
            string delimt = "";
            // SiteName is read outside the try, so a missing value throws out of Page_Load.
            delimt = "~/" + Request["SiteName"].ToString();
            delimt = ResolveUrl(delimt);

            try
            {
                //Load site template
                siteDoc= new XmlDocument();
                siteDoc.XmlResolver = null;
                siteDoc.Load(Server.MapPath(siteURL));

                //Load page list node
                XmlNodeList nodeList ;
                // Unless AllowTemplate is "true", only pages whose Template attribute is exactly
                // 'False' are listed. Pages without the attribute, or with "false", are hidden as
                // well, and nested pages use the same filter.
                if(allowTemplate.ToLower()!="true")
                    nodeList = siteDoc.DocumentElement.SelectNodes("//PageList/Page[@Template='False']");
                else
                    nodeList = siteDoc.DocumentElement.SelectNodes("//PageList/Page");

                //root node
                ASTreeViewLinkNode topNode = new ASTreeViewLinkNode("Site Top", "");
                topNode.NavigateUrl="javascript:void(0);";
                topNode.NodeIcon = "~/Images/Server.gif";
                // The "Site Top" node gets no checkbox.
                topNode.EnableCheckbox = false;
                for (int i = 0; i < nodeList.Count; i++)
                {
                    
                    treeNode = this.BindPageList(nodeList[i],topNode);
                    topNode.AppendChild(treeNode);
                }

                SitePageView.RootNode.AppendChild(topNode);

                // Tree-wide checkboxes follow AllowCheckbox. The changed-portlet list that follows
                // holds Portlet elements whose Status exists and is not 'Published'; under XPath
                // != semantics, portlets without a Status attribute are excluded.
                if(allowCheckbox.ToLower()=="true")
                    SitePageView.EnableCheckbox = true;
                else
                    SitePageView.EnableCheckbox = false;

                //Get site changed
                siteNodeChangeList = siteDoc.DocumentElement.SelectNodes("//Category/Portlet[@Status!='Published']");
            }
            catch (Exception ex)
            {

            }
        }
    }

    /// <summary>
    /// Appends straight into the selectNodeList field in depth-first order. Example: with
    /// SelectedKey "name" and pages Home and About checked, an empty list becomes
    /// "Home&lt;br/&gt;About&lt;br/&gt;".
    /// </summary>
    private void IterateNode(ASTreeViewNode node, ref string nodeString)
    {
        if (!node.Equals(SitePageView.RootNode))
        {
            if (node.CheckedState == ASTreeViewCheckboxState.Checked)
                selectNodeList = selectNodeList + node.NodeValue + "<br/>";
        }
        foreach (ASTreeViewNode nd in node.ChildNodes)
        {
            IterateNode(nd, ref selectNodeList);
        }
    }

    /// <summary>
    /// Builds one inert node (javascript:void(0)) per Page element, then recurses into its Page
    /// children with the same Template filter as Page_Load. Double-clicking a node calls the client
    /// function savePageBrowser().
    /// </summary>
    private ASTreeViewLinkNode BindPageList(XmlNode currentNode, ASTreeViewLinkNode parentNode)
    {
        string pageUrl = "";

        //get the URL of current page
        if (Request["Page"] != null)
        {
            string currentPageString = "Page=" + Request["Page"].ToString();
            string selectedPageString = "Page=" + currentNode.Attributes["Name"].Value;
            //if current page is top level, go to the corresponding page directly
            if (Request["parentURL"] == null)
            {
                pageUrl = Request.RawUrl.Replace(currentPageString, selectedPageString);
            }
            else
            {
                //if current page is not top level.find their parent page, then go to their parent page with the new child page parameter!
                pageUrl = Server.UrlDecode(Request["parentURL"].ToString()).Replace("Page=", selectedPageString + "&aa=");
            }
            pageUrl = pageUrl.Replace("&TabSelect=1", "");
            pageUrl = pageUrl.Replace("&TabSelect=2", "");
        }


        //Get the preview parameter and keep it url
        string paramStr = Request.RawUrl;
        if (Request.RawUrl.IndexOf("?") != -1)
        {
            //get the paramList from url
            paramStr = paramStr.Substring(Request.RawUrl.IndexOf("?"));
            //change the preview status- revert to the original status
            paramStr = paramStr.Replace("Preview=true", "Preview=false");
            paramStr = paramStr.Replace("Page=", "Previous=");

        }


        // Resolves the page URL from SiteName and Name, for example "/Default/About" for site
        // "Default" under an application at the web root. This URL is both the default node value
        // and the key compared with SelectedURL.
        pageUrl = "~/" + Request["SiteName"].ToString() + "/" + currentNode.Attributes["Name"].Value;
        pageUrl = this.ResolveUrl(pageUrl);

        //get tree node display
        ASTreeViewLinkNode treeNode = new ASTreeViewLinkNode(currentNode.Attributes["Title"].Value, currentNode.Attributes["View"].Value);
        treeNode.NavigateUrl = "javascript:void(0);";


        //decide select value
        if (selectKey == "")
            treeNode.NodeValue = pageUrl;
        else if (selectKey.ToLower() == "name")
            treeNode.NodeValue = currentNode.Attributes["Name"].Value;
        else if (selectKey.ToLower() == "title")
            treeNode.NodeValue = currentNode.Attributes["Title"].Value;
        

        treeNode.NodeIcon = "~/Images/html.png";
        string ondblclickEvent = "savePageBrowser();";
        treeNode.AdditionalAttributes.Add(new KeyValuePair<string, string>("ondblclick", ondblclickEvent));

        // In checkbox mode only changed pages can be selected. Edited pages get a pencil icon and
        // start checked, Deleted pages are greyed with a delete icon and start checked, and all
        // other pages get grey text and no checkbox.
        if (allowCheckbox.ToLower() == "true")
        {
            if (currentNode.Attributes["Status"] != null && currentNode.Attributes["Status"].Value == "Edited")
            {
                treeNode.NodeIcon = "~/Images/Pencil.png";
                treeNode.EnableCheckbox = true;
                treeNode.CheckedState = ASTreeViewCheckboxState.Checked;
            }
            else
            {
                if (currentNode.Attributes["Status"] != null && currentNode.Attributes["Status"].Value == "Deleted")
                {
                    string currentStyle = "background:#dddddd;";
                    treeNode.AdditionalAttributes.Add(new KeyValuePair<string, string>("style", currentStyle));
                    treeNode.NodeIcon = "~/Images/Delete.gif";
                    treeNode.EnableCheckbox = true;
                    treeNode.CheckedState = ASTreeViewCheckboxState.Checked;
                }
                else
                {
                    string currentStyle = "color:#999999;";
                    treeNode.AdditionalAttributes.Add(new KeyValuePair<string, string>("style", currentStyle));
                    treeNode.EnableCheckbox = false;
                }
            }
        }


        // On a match, the node is selected and the hidden currentPageSelectValue field is seeded
        // with the value SelectedKey calls for.
        if (pageUrl == selectedURL)
        {
            treeNode.Selected = true;
            if (selectKey=="")
                currentPageSelectValue.Value = SelectedURL;
            else if (selectKey.ToLower() == "name")
                currentPageSelectValue.Value = currentNode.Attributes["Name"].Value;
            else if (selectKey.ToLower() == "title")
                currentPageSelectValue.Value = currentNode.Attributes["Title"].Value;
        }


        // Errors while binding children are caught, leaving the node with the children bound so
        // far.
        try
        {

            XmlNodeList childList;
            if(allowTemplate.ToLower()!="true")
                childList = currentNode.SelectNodes("Page[@Template='False']");
            else
                childList = currentNode.SelectNodes("Page");

            for (int i = 0; i < childList.Count; i++)
            {

                ASTreeViewLinkNode childNode = BindPageList(childList[i], treeNode);
                treeNode.AppendChild(childNode);
            }
        }
        catch (Exception ex)
        {

        }

        return treeNode;

    }
   
}
