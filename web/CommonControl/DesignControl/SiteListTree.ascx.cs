/*
 * Shows the sites listed in a site-list XML file as a tree for an administrator. Each site has a
 * link that opens a site wizard editor, and buttons add or delete sites. On the first request with
 * EditAdmin present, Page_Load builds the tree and then stores a snapshot of each non-root node in
 * session state, keyed by node value. On save, ResolveTreeNodesModification compares the current
 * tree with that snapshot to find new, renamed, moved and missing nodes, and then the page
 * redirects back to the editor. SaveTreeMap rebuilds Role and User elements under a new parent
 * from a tree of role names and logins.
 */
using System;
using System.Xml;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Web;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Web.UI.HtmlControls;
using Geekees.Common.Controls;
using System.Web.Profile;
using System.Configuration;
using System.Text;

public partial class CommonControl_DesignControl_SiteListTree : System.Web.UI.UserControl
{
    private const string ORIGINAL_TREE_NODES_SESSION_KEY = "ORIGINAL_SITETREELIST_NODES_SESSION_KEY";
    //the value will be save in the sessionkey as original node collection in first page load
    //when user saves the visualworkspace we compare current nodelist with original nodelist
    //to avoid postback
    public Hashtable OriginalTreeNodes
    {
        // A missing entry yields a fresh empty table that is not stored, so changes to it are
        // lost. Assign through the setter to keep a snapshot.
        get
        {
            object originalNodes = Session[ORIGINAL_TREE_NODES_SESSION_KEY];
            return (originalNodes == null ? new Hashtable() : (Hashtable)originalNodes);
        }
        set
        {
            Session[ORIGINAL_TREE_NODES_SESSION_KEY] = value;
        }
    }

    private string redirectURL = "";
    /// <summary>
    /// App-relative path of the site-list XML, read from the SitesListURL app setting when the
    /// control is constructed.
    /// </summary>
    private string siteListURL = ConfigurationManager.AppSettings["SitesListURL"].ToString();

    /// <summary>
    /// App-relative path of the current site's XML, taken from PreviewSiteKey or SiteKey.
    /// SaveSiteList_Click loads it.
    /// </summary>
    protected string siteURL = "";
    protected string siteName = "";
    protected string height="";
    protected string width="";
    protected XmlNode resultNode = null;
    private ASTreeViewLinkNode treeNode = new ASTreeViewLinkNode("", "");

    /// <summary>
    /// Keys are node values, so each non-root node needs a distinct NodeValue. Hashtable.Add throws
    /// on a duplicate, for example two sites sharing a Name. The tree root is left out because it
    /// is never compared.
    /// </summary>
    private void SaveOriginalTreeNodes()
    {
        Hashtable ht = new Hashtable();
        SiteListTree.TraverseTreeNode(SiteListTree.RootNode, delegate(ASTreeViewNode node)
        {
            if (node.Equals(SiteListTree.RootNode))
                return;
            ht.Add(node.NodeValue, node);
        });

        OriginalTreeNodes = ht;
    }

    protected void Page_Load(object sender, EventArgs e)
    {
        // Turns off server and client caching so the tree reflects the list file on every request.
        Response.Cache.SetNoServerCaching();
        Response.Expires = -1;

        // PreviewSiteKey takes precedence over SiteKey. With neither, a message is written and the
        // response ends. SiteName, when given, only selects the matching site node.
        if (Request["PreviewSiteKey"] != null && Request["PreviewSiteKey"].ToString() != "")
        {
            siteURL = Request["PreviewsiteKey"].ToString();
        }
        else if(Request["SiteKey"] != null && Request["SiteKey"].ToString() != "")
        {
            siteURL = Request["SiteKey"].ToString();
        }
        else
        {
            Response.Write("There is no such portal site !");
            Response.End();
        }

        if (Request["SiteName"] != null && Request["SiteName"].ToString() != null)
        {
            siteName = Request["SiteName"];
        }

        if (!IsPostBack)
        {
            // Keeps the raw URL up to its query, so "/app/Portal/Home.aspx?Page=Home" becomes
            // "/app/Portal/Home.aspx". The Site List node links there.
            string baseURL = "";
            if (Request.RawUrl.IndexOf("?")==-1)
                baseURL = Request.RawUrl.Substring(0);
            else
                baseURL = Request.RawUrl.Substring(0, Request.RawUrl.IndexOf("?"));

            try
            {
                // The tree, the buttons and the snapshot are built only when EditAdmin is in the
                // request.
                if (Request["EditAdmin"] != null)
                {
                    if (ConfigurationManager.AppSettings["SitesListURL"] != null)
                    {
                        siteListURL = ConfigurationManager.AppSettings["SitesListURL"].ToString();
                    }

                    XmlDocument xmlDoc = new XmlDocument();
                    xmlDoc.Load(Server.MapPath(siteListURL));
                    // "//Site" finds Site elements at any depth. Each one needs Name,
                    // Configuration and Description attributes; Status is optional.
                    XmlNodeList siteNodes = xmlDoc.DocumentElement.SelectNodes("//Site");

                    //top folder
                    ASTreeViewLinkNode siteListRootNode = new ASTreeViewLinkNode("Site List", "Site List");
                    siteListRootNode.NavigateUrl = baseURL;
                    siteListRootNode.NodeIcon = "~/Images/Server.gif";

                    //Create portal list item
                    string deleteSiteURL = "";
                    string webURLRoot = "";
                    string strTreeRoot = "";

                    if (this.Request.ApplicationPath != "/")
                    {
                        webURLRoot += this.Request.ApplicationPath;
                        strTreeRoot += this.Request.ApplicationPath;
                    }

                    webURLRoot += Request["siteURL"] + "?Page=" + Request["Page"] + "&Target=~/Component/PortletServiceProcess.aspx&Mode=html&Max=true&PortletName=5842ec35-6f01-4083-aa8c-66bff5ea8462&Instance=0&Design=true";

                    string operationURL = "";

                    string listedSiteName;
                    string configPath;
                    string onclickCMD = "";
                    string previewQueryString = Request.RawUrl;

                    // Turns the current query into one for the live site, so
                    // "?Page=Home&Preview=true" becomes "?Previous=Home&Preview=false". Without a
                    // query, the full raw URL is kept.
                    if (!(Request.RawUrl.IndexOf("?") == -1))
                    {
                        previewQueryString = previewQueryString.Substring(Request.RawUrl.IndexOf("?"));
                        previewQueryString = previewQueryString.Replace("Preview=true", "Preview=false");
                        previewQueryString = previewQueryString.Replace("Page=", "Previous=");
                    }

                    for (int i = 0; i < siteNodes.Count; i++)
                    {
                        listedSiteName = siteNodes[i].Attributes["Name"].Value;
                        configPath = siteNodes[i].Attributes["Configuration"].Value;

                        // Sites whose configuration file is missing on disk are left out of the
                        // tree.
                        if (!File.Exists(Server.MapPath(configPath)))
                        {
                            continue;
                        }

                        ASTreeViewLinkNode tn = new ASTreeViewLinkNode(listedSiteName, listedSiteName);

                        string assignSiteRedirectURL = "~/" + listedSiteName + previewQueryString;

                        // Each site opens the site wizard in edit mode for that site. The URL is
                        // resolved for the client and JavaScript-encoded, so quotes in it cannot
                        // break the onclick string.
                        operationURL = "~/" + siteNodes[i].Attributes["Name"].Value + "?Page=Home&Target=~/Component/PortletServiceProcess.aspx&Mode=html&Max=true&PortletName=sitewizard&Page=Home&Instance=0&Design=true&action=editsite";
                        operationURL = ResolveUrl(operationURL);

                        deleteSiteURL = strTreeRoot + "&action=editrole&RoleName=" + listedSiteName;

                        onclickCMD = "return openEditor('" + HttpUtility.JavaScriptStringEncode(operationURL) + "','Edit Site');";

                        tn.AdditionalAttributes.Add(new KeyValuePair<string, string>("onclick", onclickCMD));
                        tn.Tooltip = siteNodes[i].Attributes["Description"].Value;
                        tn.NodeIcon = "~/Images/Site.png";

                        tn.EnableDragDrop = false;
                        // Selection is an exact, case-sensitive match with the SiteName query
                        // value.
                        if (listedSiteName == siteName)
                            tn.Selected = true;

                       siteListRootNode.AppendChild(tn);

                       // Status marks pending changes: Deleted greys the node and shows the delete
                       // icon, while Edited or Added shows a pencil.
                       if (siteNodes[i].Attributes["Status"] != null && siteNodes[i].Attributes["Status"].Value == "Deleted")
                       {
                           string deleteSiteStyle = "background:#dddddd;";
                           tn.AdditionalAttributes.Add(new KeyValuePair<string, string>("style", deleteSiteStyle));
                           tn.NodeIcon = "~/Images/Delete.gif";
                       }
                       else if (siteNodes[i].Attributes["Status"] != null && (siteNodes[i].Attributes["Status"].Value == "Edited" || siteNodes[i].Attributes["Status"].Value == "Added"))
                       {
                           tn.NodeIcon = "~/Images/Pencil.png";
                       }
                    }
                    SiteListTree.RootNode.AppendChild(siteListRootNode);

                    // The add and delete buttons open the wizard through the current site with
                    // action addsite or deletesite.
                    operationURL = "~/" + siteName + "?Page=Home&Target=~/Component/PortletServiceProcess.aspx&Mode=html&Max=true&PortletName=sitewizard&Page=Home&Instance=0&Design=true&action=addsite";
                    operationURL = ResolveUrl(operationURL);
                    AddSiteButton.Attributes.Add("onclick", "openEditor('" + HttpUtility.JavaScriptStringEncode(operationURL) + "','Add user')");

                    operationURL = "~/" + siteName + "?Page=Home&Target=~/Component/PortletServiceProcess.aspx&Mode=html&Max=true&PortletName=sitewizard&Page=Home&Instance=0&Design=true&action=deletesite";
                    operationURL = ResolveUrl(operationURL);
                    DeleteSiteButton.Attributes.Add("onclick", "openEditor('" + HttpUtility.JavaScriptStringEncode(operationURL) + "','Add group')");

                    // Taken after the tree is complete, so the snapshot holds the Site List node
                    // and each site node.
                    SaveOriginalTreeNodes();

                    string copyCmd = "";
                    string pasteCmd = "";
                    string deleteCmd = "";
                    string editCmd = "";

                    // The client commands receive the context menu's client ID; Cut runs
                    // SiteDeleteCommand.
                    copyCmd = "return SiteCopyCommand('" + SiteListTree.ContextMenuClientID + "');";
                    pasteCmd = "return SitePasteCommand('" + SiteListTree.ContextMenuClientID + "');";
                    deleteCmd = "return SiteDeleteCommand('" + SiteListTree.ContextMenuClientID + "');";
                    editCmd = "return SiteEditCommand(elem);";

                    SiteListTree.ContextMenu.MenuItems.Add(new ASContextMenuItem("Cut", deleteCmd, "text"));
                    SiteListTree.ContextMenu.MenuItems.Add(new ASContextMenuItem("Copy", copyCmd, "text"));
                    SiteListTree.ContextMenu.MenuItems.Add(new ASContextMenuItem("Paste", pasteCmd, "text"));
                    SiteListTree.OnNodeEditedScript = editCmd;
                }
            }
            catch (Exception ex1)
            {
            }
        }
    }

    /// <summary>
    /// The first pass looks up each non-root node by value in the snapshot. A missing entry means
    /// the node is new. Otherwise, a changed text or a parent with a different value is reported,
    /// for example a site dragged under another node. The second pass removes from a copy of the
    /// snapshot keys each value still found in the tree.
    /// </summary>
    private void ResolveTreeNodesModification()
    {
        StringBuilder sb = new StringBuilder();

        SiteListTree.TraverseTreeNode(SiteListTree.RootNode, delegate(ASTreeViewNode node)
        {
            if (node.Equals(SiteListTree.RootNode))
                return;
            object oriNode = OriginalTreeNodes[node.NodeValue];
            if (oriNode == null)
                sb.Append(string.Format("[NEW] Node: {0} <br />", node.NodeText));
            else
            {
                ASTreeViewNode oriTreeNode = (ASTreeViewNode)oriNode;
                if (node.NodeText != oriTreeNode.NodeText)
                    sb.Append(string.Format("[TEXT CHANGED]NodeText changed! Original Text:{0}, New Text: {1} <br />", oriTreeNode.NodeText, node.NodeText));
                if (node.ParentNode.NodeValue != oriTreeNode.ParentNode.NodeValue)
                    sb.Append(string.Format("[PARENT CHANGED]Node's parent changed! Original Parent: {0}, New Parent: {1} <br />", oriTreeNode.NodeText + "|" + oriTreeNode.ParentNode.NodeText, node.ParentNode.NodeText));
            }
        });

        //原来的节点还有没有被处理的看作被删除掉了的
        List<string> originalNodesKeys = new List<string>();
        // Keys are copied into a list so the second pass can remove entries without altering the
        // session table.
        foreach(string key in OriginalTreeNodes.Keys)
            originalNodesKeys.Add(key);

        SiteListTree.TraverseTreeNode(SiteListTree.RootNode, delegate(ASTreeViewNode node)
        {
            if (node.Equals(SiteListTree.RootNode))
                return;
            if (originalNodesKeys.Contains(node.NodeValue))
                originalNodesKeys.Remove(node.NodeValue);
        });
    }

    /// <summary>
    /// Requires SiteName, Page, action and EditMode in the request, because ToString on a missing
    /// one throws. With SiteName=Portal, Page=Home, action=edit and EditMode=1, the redirect goes
    /// to
    /// "~/Portal/Home?Preview=true&amp;EditAdmin=true&amp;action=edit&amp;EditMode=1&amp;TabSelect=3".
    /// Response.Redirect ends the response.
    /// </summary>
    protected void SaveSiteList_Click(object sender, ImageClickEventArgs e)
    {
        this.ResolveTreeNodesModification();

        XmlDocument xmlSite = new XmlDocument();

        // siteURL is used as an app-relative path to the site's XML file.
        xmlSite.Load(Server.MapPath(siteURL));

        redirectURL = "~/" + Request["SiteName"].ToString() + "/" + Request["Page"].ToString() + "?Preview=true&EditAdmin=true&action=" + Request["action"].ToString() + "&EditMode=" + Request["EditMode"].ToString() + "&TabSelect=3";
        Response.Redirect(redirectURL);
    }

    /// <summary>
    /// Each child of node is a role, identified by its value, and each grandchild is a user login.
    /// Roles missing from oldTop's document are skipped along with their users. Returns newTop, and
    /// leaves resultNode at the last role appended.
    /// </summary>
    private XmlNode SaveTreeMap(ASTreeViewNode node, XmlNode oldTop, XmlNode newTop)
    {
        for (int i = 0; i < node.ChildNodes.Count; i++)
        {
            string roleName = node.ChildNodes[i].NodeValue;

            // "//Role" searches the whole document that oldTop belongs to, not just the part below
            // oldTop. The name is embedded through SiteUserHelper.XPathLiteral.
            XmlNode oldRoleNode = oldTop.SelectSingleNode("//Role[@Name=" + PelsaTia.CommonHelper.SiteUserHelper.XPathLiteral(roleName) + "]");

            if (oldRoleNode != null)
            {
                // CloneNode(false) copies the Role element and its attributes but no children, so
                // only users listed under the tree node end up in it.
                XmlNode newRoleNode = oldRoleNode.CloneNode(false);

                for (int j = 0; j < node.ChildNodes[i].ChildNodes.Count; j++)
                {
                    XmlNode userNode = oldTop.SelectSingleNode("//User[@Login=" + PelsaTia.CommonHelper.SiteUserHelper.XPathLiteral(node.ChildNodes[i].ChildNodes[j].NodeValue) + "]");

                    if (userNode != null)
                    {
                        // Sets the Role attribute on the user in the source document before
                        // cloning, so the old document changes too and the copy carries the new
                        // role.
                        userNode.Attributes["Role"].Value = roleName;
                        newRoleNode.AppendChild(userNode.CloneNode(true));
                    }
                }

                // The clone belongs to oldTop's document, so newTop must belong to the same
                // XmlDocument or AppendChild throws.
                resultNode = newTop.AppendChild(newRoleNode);
            }
        }

        return newTop;
    }
}
