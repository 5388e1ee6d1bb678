/*
 * Shows a site's page hierarchy as a TreeView and wires the site and page toolbar buttons to open
 * wizard editors. On the first admin load, Page_Load reads every PageList/Page element from the
 * site XML. It builds one tree branch for each through the recursive BindPageList. Each button
 * gets a client script that hides the parent window's layout area and loads a wizard URL into its
 * editor frame.
 */
using System;
using System.Web;
using System.Web.Profile;
using System.Web.Security;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Web.UI.WebControls.WebParts;
using System.Web.UI.HtmlControls;
using System.Xml;
using System.Data.OleDb;

public class CommonControl_DesignControl_SiteMapNavigator
    : System.Web.UI.UserControl
{
    private string redirectURL = "";
    protected string siteURL = "";
    protected string height = "";
    protected string width = "";
    protected string siteRootURL = "";
    /// <summary>
    /// Reused as scratch space for each top-level branch that BindPageList returns.
    /// </summary>
    private TreeNode treeNode = new TreeNode();
   
    
    /// <summary>
    /// Handles to the controls used in this user control
    /// </summary>
    protected TableCell TableCell1;
    protected ImageButton SiteButton;
    protected ImageButton AddPageButton;
    protected ImageButton DeletePageButton;
    protected ImageButton EditPageButton;
    protected TableCell TableCell2;
    protected TableRow TableRow1;
    protected Table TitleControl;
    protected TreeView SiteTreeView;

    protected DefaultProfile Profile
    {
        get { return (DefaultProfile)this.Context.Profile; }
    }
    protected HttpApplication ApplicationInstance
    {
        get { return this.Context.ApplicationInstance; }
    }
    private string view;

    /// <summary>
    /// Handles the Page Load event
    /// </summary>
    /// <param name="sender"></param>
    /// <param name="e"></param>
    protected void Page_Load(object sender, EventArgs e)
    {
        Response.Cache.SetNoServerCaching();
        Response.Expires = -1;

        // SiteKey is required; without it the request ends with a message.
        if (Request["SiteKey"] != null && Request["SiteKey"].ToString() != null)
        {
            siteURL = Request["SiteKey"];
        }
        else
        {
            Response.Write("There is no such portal site !");
            Response.End();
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

            string baseURL = "";
            if (Request.RawUrl.IndexOf("?") != -1)
                baseURL = Request.RawUrl.Substring(0, Request.RawUrl.IndexOf("?"));
            else
                baseURL = Request.RawUrl;


            
             try
            {
                if (Request["EditAdmin"] != null)
                {
                    XmlDocument xdoc = new XmlDocument();
                    // With no resolver set, Load does not fetch external resources such as DTDs
                    // that the file refers to.
                    xdoc.XmlResolver = null;
                    // The file path comes from SecurityHelper.MapPathInside, using siteURL and the
                    // sitesTopURL setting.
                    xdoc.Load(PelsaTia.CommonHelper.SecurityHelper.MapPathInside(siteURL, PelsaTia.SyririoGlobal.sitesTopURL));

                    // Only Page elements directly under a PageList become top-level branches;
                    // nested pages are added by BindPageList.
                    XmlNodeList pageNodes = xdoc.DocumentElement.SelectNodes("//PageList/Page");

                    TreeNode top = new TreeNode("SiteTop", "SiteTop");
                    top.NavigateUrl = baseURL;
                    top.Target = "_top";

                    for (int i = 0; i < pageNodes.Count; i++)
                    {
                        treeNode = BindPageList(pageNodes[i], top);
                        top.ChildNodes.Add(treeNode);
                    }
                    SiteTreeView.Nodes.Add(top);
                    // The Page parameter is the name of the node selected during binding, or empty
                    // when no page matched the request.
                    string formatURL = "?Target=~/Component/PortletServiceProcess.aspx&Mode=html&SiteKey=" + HttpUtility.JavaScriptStringEncode(siteURL) + "&Max=true&PortletName=CreatePageWizard&Page=" + (SiteTreeView.SelectedNode != null ? SiteTreeView.SelectedNode.Value : "") + "&Instance=0&Design=true";
                    this.AddPageButton.PostBackUrl = null;
                    // The script hides the parent's LayoutDIV, shows its Editorframe and sets the
                    // frame's src; the string is left open so each button can append its own query
                    // and closing quote.
                    string showEditorFrameScript = "var targetLayout=window.parent.document.getElementById('LayoutDIV');targetLayout.style.display='none';";
                    showEditorFrameScript += "var targetFrame=window.parent.document.getElementById('Editorframe');targetFrame.style.display='block';targetFrame.setAttribute('src','";
                    string goAction = "&action=addpage";
                    // The src is only a query string, so it resolves against the parent document's
                    // URL; "return false" cancels the button's postback.
                    string onClick = showEditorFrameScript + formatURL + goAction + "');return false;";
                    this.AddPageButton.Attributes.Add("onclick", onClick);
                    this.DeletePageButton.PostBackUrl = null;
                    goAction = "&action=deletepage";
                    onClick = showEditorFrameScript + formatURL + goAction + "');return false;";
                    this.DeletePageButton.Attributes.Add("onclick", onClick);
                    this.EditPageButton.PostBackUrl = null;
                    goAction = "&action=editpage";
                    onClick = showEditorFrameScript + formatURL + goAction + "');return false;";
                    this.EditPageButton.Attributes.Add("onclick", onClick);

                    this.SiteButton.PostBackUrl = null;
                    // The site button always opens the sitewizard portlet with Page=Home and
                    // action=editsite, whatever node is selected.
                    formatURL = "?Target=~/Component/PortletServiceProcess.aspx&Mode=html&SiteKey=" + HttpUtility.JavaScriptStringEncode(siteURL) + "&Max=true&PortletName=sitewizard&Page=Home&Instance=0&Design=true";
                    goAction = "&action=editsite";
                    onClick = showEditorFrameScript + formatURL + goAction + "');return false;";
                    this.SiteButton.Attributes.Add("onclick", onClick);
                }
            }
            catch (Exception ex)
            {

            }
           
        }
    }

    private TreeNode BindPageList(XmlNode currentNode, TreeNode parentNode)
    {
        string url = "";

        // Without a Page request value the node gets an empty link.
        if (Request["Page"] != null)
        {    
            string currentPageString = "Page=" + Request["Page"].ToString();
            string selectedPageString = "Page=" + currentNode.Attributes["Name"].Value;
            String topStr= "";

            if (Request["parentURL"] == null)
            {
                // Swaps the current page for this one in the raw URL; for example,
                // "/d.aspx?Page=Home&x=1" with Name "About" becomes "/d.aspx?Page=About&x=1".
                url = Request.RawUrl.Replace(currentPageString, selectedPageString);
            }
            else
            {
                // When parentURL is given, "Page=" is rewritten so the old value moves to aa; for
                // example, "d.aspx?Page=Home" with Name "About" gives "d.aspx?Page=About&aa=Home".
                url = Server.UrlDecode(Request["parentURL"].ToString()).Replace("Page=", selectedPageString + "&aa=");
            }
        }

        TreeNode child;
        // Pages whose Template attribute equals "true", in any letter case, show "(*)" after their
        // title.
        if (currentNode.Attributes["Template"].Value.ToLower() == "true")
            child = new TreeNode(currentNode.Attributes["Title"].Value + "(*)", currentNode.Attributes["View"].Value);
        else
            child = new TreeNode(currentNode.Attributes["Title"].Value, currentNode.Attributes["View"].Value);
            

        child.NavigateUrl = url;
        child.Target = "_top";
        url = "";

        // The View value passed to the constructor is replaced here, so the node value is always
        // the page Name.
        child.Value = currentNode.Attributes["Name"].Value;

        child.ImageUrl = "~/Images/html.png";

        // The node matching the requested page is marked selected, which supplies the Page value
        // for the toolbar URLs.
        if(currentNode.Attributes["Name"].Value == Request["Page"])
        {
            child.Selected = true;
        }

        try
        {
            // Only direct child Page elements are bound, each through a recursive call that builds
            // its own subtree.
            XmlNodeList childList = currentNode.SelectNodes("Page");

            for (int i = 0; i < childList.Count; i++)
            {
                TreeNode newChild = BindPageList(childList[i], child);
                child.ChildNodes.Add(newChild);
            }
        }
        catch (Exception ex)
        {

        }

        return child;
    }
}
