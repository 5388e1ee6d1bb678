/*
 * Lists a site's layout templates as a checkable tree and reports which nodes are checked.
 * Page_Load picks the site configuration path from the PreviewSiteKey or SiteKey request values,
 * or from PreviwConfig when that is set. On the first request it loads that XML file and has
 * BindLayoutNode turn every LayoutTemplate element into a link node under one "Layout Top" parent.
 * SelectedURL, SelectedKey and PreviwConfig must be set before Page_Load runs, because the tree is
 * built during load. Reading SelectNodeList walks the finished tree through IterateNode and joins
 * the values of the checked nodes.
 */
using System;
using System.Collections.Generic;
using System.Web;
using System.Web.Security;
using System.Web.UI;
using System.Web.UI.HtmlControls;
using System.Web.UI.WebControls;
using System.Web.UI.WebControls.WebParts;
using System.Xml;
using PelsaTia;
using PelsaTia.CommonHelper;
using Geekees.Common.Controls;
using System.Linq.Expressions;

public partial class CommonControl_DesignControl_SiteLayoutBrowser : System.Web.UI.UserControl
{
    protected string siteURL = "";
    protected string height = "";
    protected string width = "";

    protected string siteRootURL = "";
    protected XmlNode resultNode = null;

    /// <summary>
    /// Holds the node most recently returned by BindLayoutNode during Page_Load, so it is
    /// overwritten once for each layout template.
    /// </summary>
    private ASTreeViewLinkNode treeNode = new ASTreeViewLinkNode("", "");
    private string selectedURL = "";
    private string previewConfig = "";
    private string allowTemplate = "";
    private string selectKey = "";

    /// <summary>
    /// IterateNode appends the checked values here, and nothing in this class resets it, so the
    /// text builds up across walks.
    /// </summary>
    private string selectNodeList = "";

    protected System.Web.UI.HtmlControls.HtmlInputHidden currentLayoutSelectValue;


    protected string view;

    private XmlDocument siteDoc;

    protected System.Web.Profile.DefaultProfile Profile
    {
        get
        {
            return (System.Web.Profile.DefaultProfile)Context.Profile;
        }
    }

    protected HttpApplication ApplicationInstance
    {
        get { return Context.ApplicationInstance; }
    }
    /// <value>定义传入选中节点的URL</value>
    public string SelectedURL
    {
        get { return selectedURL; }
        set { selectedURL = value; }
    }

    public string PreviwConfig
    {
        get { return previewConfig; }
        set { previewConfig = value; }
    }

    public string AllowTemplate
    {
        get { return allowTemplate; }
        set { allowTemplate = value; }
    }

    public string SelectedKey
    {
        get { return selectKey; }
        set { selectKey = value; }
    }

    public string SelectNodeList
    {
        get
        {
            // The walk starts at the tree's root, so the result follows the checkbox states
            // present when the property is read. For example, two checked templates give
            // "/shop/A<br/>/shop/B<br/>".
            IterateNode(SiteLayoutView.RootNode, ref selectNodeList);
            return selectNodeList;
        }
    }

    protected void Page_Load(object sender, EventArgs e)
    {
        Response.Cache.SetNoServerCaching();
        Response.Expires = -1;

        // PreviewSiteKey wins over SiteKey, and an empty value counts as absent. If neither is
        // present, siteURL stays empty.
        if (Request["PreviewSiteKey"] != null && Request["PreviewSiteKey"].ToString() != "")
        {
            siteURL = Request["PreviewsiteKey"].ToString();
        }
        else if (Request["SiteKey"] != null && Request["SiteKey"].ToString() != "")
        {
            siteURL = Request["siteKey"].ToString();
        }

        // A non-blank PreviwConfig replaces whatever the request supplied, so a host page can
        // force which configuration file is shown.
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
            // Without a site root the control cannot go on, so it writes a plain message and ends
            // the whole response.
            Response.Write("There is no site root retrieved !");
            Response.End();
        }

        // The tree is filled only on the first request. Postbacks do not rebuild it here.
        if (!IsPostBack)
        {
            // SiteName must be in the request. ToString on a missing value throws before the try
            // block is reached.
            String pagePath = "~/" + Request["SiteName"].ToString();
            pagePath = this.ResolveUrl(pagePath);

            try
            {
                siteDoc = new System.Xml.XmlDocument();
                siteDoc.Load(Server.MapPath(siteURL));
                // The "//" XPath matches LayoutTemplate elements at any depth, in document order.
                // Nested templates therefore appear side by side under the one parent.
                XmlNodeList xLayouts = siteDoc.DocumentElement.SelectNodes("//LayoutTemplate");
                ASTreeViewLinkNode parentNode = new ASTreeViewLinkNode("Layout Top", "");
                parentNode.NavigateUrl = "javascript:void(0);";
                parentNode.NodeIcon = "~/Images/Server.gif";
                // The parent's checkbox is turned off so that only template nodes can be checked.
                parentNode.EnableCheckbox = false;
                for (int i = 0; i < xLayouts.Count; i++)
                {
                    treeNode = BindLayoutNode(xLayouts[i], parentNode);
                    parentNode.AppendChild(treeNode);

                }
                SiteLayoutView.RootNode.AppendChild(parentNode);
                SiteLayoutView.EnableCheckbox = true;
            }
            catch (Exception ex)
            {
            }
        }
    }

    private void IterateNode(ASTreeViewNode node,ref string nodeString)
    {
        
        // The root itself carries no value, so it is never added to the list, but its children are
        // still walked.
        if (!node.Equals(SiteLayoutView.RootNode))
        {
            // Only the Checked state counts, so unchecked nodes and nodes in any other state add
            // nothing.
            if (node.CheckedState == ASTreeViewCheckboxState.Checked)
                selectNodeList =selectNodeList+ node.NodeValue + "<br/>";
        }

        foreach (ASTreeViewNode subNode in node.ChildNodes)
        {
            
            IterateNode(subNode,ref selectNodeList);
        }
    }

    private ASTreeViewLinkNode BindLayoutNode(XmlNode currentNode,ASTreeViewLinkNode parentNode)
    {

        string NaviNextPage = "";
        if (Request["Page"] != null)
        {
            string currentPageString = "Page=" + Request["Page"].ToString();
            string selectedPageString = "Page=" + currentNode.Attributes["Name"].Value;

            if (Request["parentURL"] == null)
                NaviNextPage = Request.RawUrl.Replace(currentPageString, selectedPageString);
            else
                NaviNextPage = Server.UrlDecode(Request["parentURL"].ToString()).Replace("Page=", selectedPageString + "&aa=");

            NaviNextPage = NaviNextPage.Replace("&TabSelect=1", "");
            NaviNextPage = NaviNextPage.Replace("&TabSelect=2", "");
        }
        string url = Request.RawUrl;

        if (Request.RawUrl.IndexOf("?") != -1)
        {
            url = url.Substring(Request.RawUrl.IndexOf("?"));
            url = url.Replace("Preview=true", "Preview=false");
            url = url.Replace("Page=", "Previous=");
        }

        // The node path is always "/" + SiteName + "/" + template Name. For example, SiteName
        // "shop" and Name "Main" give "/shop/Main".
        NaviNextPage = "/" + Request["SiteName"].ToString() + "/" + currentNode.Attributes["Name"].Value;


        ASTreeViewLinkNode node = new ASTreeViewLinkNode(currentNode.Attributes["Title"].Value,currentNode.Attributes["Name"].Value);
        node.NavigateUrl = "javascript:void(0);";

        // An empty SelectedKey stores the path. "name" or "title", compared without regard to
        // case, stores that attribute instead. Any other key leaves NodeValue as the constructor
        // set it.
        if (selectKey == "")
            node.NodeValue = NaviNextPage;
        else if (selectKey.ToLower() == "name")
            node.NodeValue = currentNode.Attributes["Name"].Value;
        else if (selectKey.ToLower() == "title")
            node.NodeValue = currentNode.Attributes["Title"].Value;

        node.NodeIcon = "~/Images/html.png";
        string onclickScript = "savePageBrowser();";
        node.AdditionalAttributes.Add(new KeyValuePair<String, String>("ondblclick", onclickScript));
        // Only templates marked Added, Edited or Deleted get a checkbox, and they start out
        // checked. Each status also gets its own icon, and Deleted gets a grey background.
        if (currentNode.Attributes["Status"] != null && (currentNode.Attributes["Status"].Value == "Added" || currentNode.Attributes["Status"].Value == "Edited"))
        {
            node.NodeIcon = "~/Images/Pencil.png";
            node.EnableCheckbox = true;
            node.CheckedState = ASTreeViewCheckboxState.Checked;
        }
        else if (currentNode.Attributes["Status"] != null && currentNode.Attributes["Status"].Value == "Deleted")
        {
            string dispStyle = "background:#dddddd;";
            node.AdditionalAttributes.Add(new KeyValuePair<String, String>("style", dispStyle));
            node.NodeIcon = "~/Images/Delete.gif";
            node.EnableCheckbox = true;
            node.CheckedState = ASTreeViewCheckboxState.Checked;
        }
        else
            node.EnableCheckbox = false;

        // Selection compares the path with SelectedURL, whatever SelectedKey is. So SelectedURL
        // must be given in the "/SiteName/Name" form.
        if (NaviNextPage == selectedURL)
        {
            node.Selected = true;
        }

        return node;
    }
}
