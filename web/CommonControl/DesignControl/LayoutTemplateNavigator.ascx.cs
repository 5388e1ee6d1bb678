/*
 * Builds and saves a tree editor for a site's layout templates, read from the site definition XML
 * that siteURL points to. On the first admin load, Page_Load turns every LayoutTemplate element
 * into a child of a single "Layout List" node and wires the editor scripts. SaveOriginalTreeNodes
 * then stores a snapshot of those nodes in session. On save, ResolveTreeNodesModification compares
 * the posted tree with that snapshot and marks templates that were removed as Deleted in the file.
 * SaveSiteMap_Click then rebuilds the LayoutTemplateList in tree order through SaveTreeMap.
 */
using System;
using System.Collections;
using System.Web;
using System.Web.Profile;
using System.Web.Security;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Web.UI.WebControls.WebParts;
using System.Web.UI.HtmlControls;
using System.Xml;
using System.Data.OleDb;
using System.Collections.Generic;
using System.Text;
using PelsaTia.CommonHelper;
using PelsaTia;
using Geekees.Common.Controls;

public class CommonControl_DesignControl_LayoutTemplateNavigator
    : System.Web.UI.UserControl
{
    private string redirectURL = "";
    protected string siteURL = "";
    protected string height = "";
    protected string width = "";
    protected string siteRootURL = "";
    /// <summary>
    /// Holds the element most recently appended by SaveTreeMap; it is overwritten on every appended
    /// template.
    /// </summary>
    protected XmlNode resultNode = null;
    /// <summary>
    /// Keys used to persist page state
    /// </summary>
    private static string ORIGINAL_TREE_NODES_SESSION_KEY = "ORIGINAL_TEMPLATETREE_NODES_SESSION_KEY";
    private ASTreeViewLinkNode treeNode = new ASTreeViewLinkNode("", "");

    /// <summary>
    /// Handles to the controls used in this user control
    /// </summary>
    protected TableCell TableCell1;
    protected Image AddPageButton;
    protected ImageButton SaveSiteButton;
    protected TableCell TableCell2;
    protected TableRow TableRow1;
    protected Table TitleControl;
    protected ASTreeView SiteTreeView;
    private string view;

    protected DefaultProfile Profile
    {
        get { return (DefaultProfile)this.Context.Profile; }
    }
    protected HttpApplication ApplicationInstance
    {
        get { return this.Context.ApplicationInstance; }
    }

    /// <summary>
    /// Gets/Sets the treeNodes collection in session
    /// </summary>
    public Hashtable OriginalTreeNodes
    {
        // When nothing is in session, a new empty table is returned without being stored, so every
        // lookup misses until the setter runs.
        get
        {
            object originalNodes = Session[ORIGINAL_TREE_NODES_SESSION_KEY];
            return originalNodes == null ? new Hashtable() : (Hashtable)originalNodes;
        }

        set
        {
            Session[ORIGINAL_TREE_NODES_SESSION_KEY] = value;
        }
    }

    /// <summary>
    /// Save the original tree nodes to keep track of modification made to the tree
    /// </summary>
    private void SaveOriginalTreeNodes()
    {
        // Maps NodeValue, which is the template Name, to its tree node; Hashtable.Add throws on a
        // duplicate Name.
        Hashtable ht = new Hashtable();
        ASTreeView.ASTreeNodeHandlerDelegate nodeHandler = delegate(ASTreeViewNode node)
        {
            // The invisible root is skipped, but the "Layout List" node is included under its own
            // value.
            if (node.Equals(SiteTreeView.RootNode)) return;
            ht.Add(node.NodeValue, node);
        };
        SiteTreeView.TraverseTreeNode(SiteTreeView.RootNode, nodeHandler);
        this.OriginalTreeNodes = ht;
    }

    /// <summary>
    /// Handles the Page Load event
    /// </summary>
    /// <param name="sender"></param>
    /// <param name="e"></param>
    protected void Page_Load(object sender, EventArgs e)
    {
        // Server caching is disabled and the page expires at once, so a reload after a save always
        // shows the current XML.
        Response.Cache.SetNoServerCaching();
        Response.Expires = -1;

        // PreviewSiteKey takes priority over SiteKey; when neither is given, Response.End stops
        // the request here.
        if (Request["PreviewSiteKey"] != null && Request["PreviewSiteKey"].ToString() != "")
        {
            siteURL = Request["PreviewsiteKey"].ToString();
        }
        else if (Request["SiteKey"] != null && Request["SiteKey"].ToString() != "")
        {
            siteURL = Request["SiteKey"].ToString();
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

        //Start userlogin and admin control
        string sUserLogin = SiteUserHelper.GetUserID(Context);

        if (!IsPostBack)
        {

            // The current path without its query string, e.g. "/s/edit.aspx?a=1" gives
            // "/s/edit.aspx"; it becomes the link of the top node.
            string baseURL = "";
            if (Request.RawUrl.IndexOf("?") != -1)
                baseURL = Request.RawUrl.Substring(0, Request.RawUrl.IndexOf("?"));
            else
                baseURL = Request.RawUrl;

            try
            {
                // The tree is built only on the first request in admin edit mode; postbacks rely
                // on the tree view's own restored state.
                if (Request["EditAdmin"] != null)
                {
                    XmlDocument xdoc = new XmlDocument();
                    xdoc.Load(Server.MapPath(siteURL));

                    XmlNodeList templateNodes = xdoc.DocumentElement.SelectNodes("//LayoutTemplate");

                    /// Get the original script editor definition from global site definition
                    XmlNode siteNode = xdoc.SelectSingleNode("//Site");
                    string sScriptEditor = "";

                    // A script editor set on the individual admin user's node wins over the
                    // site-wide ScriptEditor attribute on the Site element.
                    XmlNode siteUserNode = SiteUserHelper.GetSiteUserNode(xdoc, sUserLogin, this.Page.Request.UserHostAddress, this.Page.Request.Browser.Browser);
                    if (siteUserNode != null && siteUserNode.Attributes["ScriptEditor"] != null && siteUserNode.Attributes["ScriptEditor"].Value != "")
                    {
                        /// First check the script editor definition from individual admin user
                        sScriptEditor = siteUserNode.Attributes["ScriptEditor"].Value;
                    }
                    else
                    {
                        sScriptEditor = siteNode.Attributes["ScriptEditor"].Value;
                    }


                    // All templates hang under this one node, so SaveSiteMap_Click can read them
                    // from RootNode.ChildNodes[0].
                    ASTreeViewLinkNode top = new ASTreeViewLinkNode("Layout List", "Layout List");

                    top.NavigateUrl = baseURL;
                    top.NodeIcon = "~/Images/Server.gif";

                    string formatURL = "";
                    /// Add child TreeNodes
                    string sOnclickScript = "";
                    for (int i = 0; i < templateNodes.Count; i++)
                    {
                        // Text is the template Title and value is its Name; the Name is the key
                        // used by the snapshot and by every XML lookup on save.
                        ASTreeViewLinkNode node = new ASTreeViewLinkNode(templateNodes[i].Attributes["Title"].Value, templateNodes[i].Attributes["Name"].Value);

                        formatURL = "";
                        if (Request.ApplicationPath != "/")
                            formatURL += Request.ApplicationPath;

                        // The editor URL is built from the siteURL, Page and SiteURL request
                        // values plus the URL-encoded template path; if one of these values is
                        // missing, ToString throws and the outer catch ends tree building.
                        formatURL = Request["siteURL"].ToString() + "?Page=" + Request["Page"].ToString() + "&Target=" + sScriptEditor + "&path=" + Server.UrlEncode(templateNodes[i].Attributes["URL"].Value) + "&SiteURL=" + Request["SiteURL"].ToString() + "&browse=false";
                        // The URL is escaped for a JavaScript string literal because it is placed
                        // inside single quotes in the onclick handler.
                        sOnclickScript = "return openEditor('" + HttpUtility.JavaScriptStringEncode(formatURL) + "','Template Edit');";
                        node.AdditionalAttributes.Add(new KeyValuePair<string, string>("onclick", sOnclickScript));

                        node.Tooltip = templateNodes[i].Attributes["Description"].Value;
                        node.NodeIcon = "~/Images/html.png";

                        // Deleted templates still appear in the list, greyed and with a delete
                        // icon; Added or Edited ones get a pencil icon.
                        if (templateNodes[i].Attributes["Status"] != null && templateNodes[i].Attributes["Status"].Value == "Deleted")
                        {
                            string deletedStyle = "background:#dddddd;";
                            node.AdditionalAttributes.Add(new KeyValuePair<string, string>("style", deletedStyle));
                            node.NodeIcon = "~/Images/Delete.gif";
                        }
                        else if (templateNodes[i].Attributes["Status"] != null && (templateNodes[i].Attributes["Status"].Value == "Added" || templateNodes[i].Attributes["Status"].Value == "Edited"))
                        {
                            node.NodeIcon = "~/Images/Pencil.png";
                        }
                        top.AppendChild(node);
                    }

                    this.SiteTreeView.RootNode.AppendChild(top);

                    // The add button opens the LayoutWizard portlet in design mode for this site,
                    // with action=addpage appended.
                    formatURL = Request["siteURL"].ToString() + "?Page=&Target=~/Component/PortletServiceProcess.aspx&Mode=html&SiteKey=" + siteURL + "&Max=true&PortletName=LayoutWizard&Instance=0&Design=true";
                    string goAction = "&action=addpage";
                    this.AddPageButton.Attributes.Add("onclick", "openEditor('" + HttpUtility.JavaScriptStringEncode(formatURL + goAction) + "','Add layout')");

                    // before the tree view build up and then save the nodes on this page load
                    // this is to keep track of the nodes for modification making
                    SaveOriginalTreeNodes();

                    string copyClientScript = "";
                    string pasteClientScript = "";
                    string deleteClientScript = "";
                    string editClientScript = "";

                    // Each menu script gets the context menu's client id so the client-side
                    // command can find the clicked node.
                    copyClientScript = "return TemplateCopyCommand('" + this.SiteTreeView.ContextMenuClientID + "');";
                    pasteClientScript = "return TemplatePasteCommand('" + this.SiteTreeView.ContextMenuClientID + "');";
                    deleteClientScript = "return TemplateDeleteCommand('" + this.SiteTreeView.ContextMenuClientID + "');";
                    editClientScript = "return TemplateEditCommand(elem);";

                    // The menu item labelled Cut runs the delete command; a node removed this way
                    // is missing on save and is marked Deleted.
                    this.SiteTreeView.ContextMenu.MenuItems.Add(new ASContextMenuItem("Cut", deleteClientScript, "text"));
                    this.SiteTreeView.ContextMenu.MenuItems.Add(new ASContextMenuItem("Copy", copyClientScript, "text"));
                    this.SiteTreeView.ContextMenu.MenuItems.Add(new ASContextMenuItem("Paste", pasteClientScript, "text"));
                    this.SiteTreeView.OnNodeEditedScript = editClientScript;

                }
            }
            catch (Exception ex)
            {

            }

        }
    }

    /// <summary>
    /// Resolve the modification made to the tree nodes view
    /// </summary>
    private void ResolveTreeNodesModification()
    {
        StringBuilder sb = new StringBuilder();
        ASTreeView.ASTreeNodeHandlerDelegate checkModifiedNodesHandler = delegate(ASTreeViewNode node)
        {
            // The first pass visits every posted node and looks it up in the session snapshot by
            // NodeValue.
            if (node.Equals(SiteTreeView.RootNode)) return;

            // Verify if the node has been added on the tree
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

        };

        /// = TREE NODE
        this.SiteTreeView.TraverseTreeNode(this.SiteTreeView.RootNode, checkModifiedNodesHandler);

        // The keys are copied into a list so that entries can be removed while the Hashtable stays
        // unchanged.
        List<string> originalNodesKeys = new List<string>();
        foreach (string key in this.OriginalTreeNodes.Keys)
            originalNodesKeys.Add(key);

        // The second pass removes every key still present in the tree; the keys that remain belong
        // to nodes that have disappeared.
        ASTreeView.ASTreeNodeHandlerDelegate checkDeletedNodesHandler = delegate(ASTreeViewNode node)
        {
            if (node.Equals(SiteTreeView.RootNode)) return;

            if (originalNodesKeys.Contains(node.NodeValue))
                originalNodesKeys.Remove(node.NodeValue);
        };

        /// = TREE NODE
        this.SiteTreeView.TraverseTreeNode(this.SiteTreeView.RootNode, checkDeletedNodesHandler);


        XmlDocument xd = new XmlDocument();
        xd.Load(Server.MapPath(siteURL));
        XmlNode templateListNode = xd.SelectSingleNode("//LayoutTemplateList");
        // For example, if the snapshot held "A" and "B" and the posted tree only holds "A", the
        // template named "B" gets Status="Deleted".
        foreach (string originalNodesKey in originalNodesKeys)
        {
            sb.Append(string.Format("[NODE DELETED]Original Node: {0}<br />", originalNodesKey));

            // XPathLiteral builds the quoted XPath literal for the name used in the attribute
            // match.
            XmlNode templateNode = templateListNode.SelectSingleNode("LayoutTemplate[@Name=" + SiteUserHelper.XPathLiteral(originalNodesKey) + "]");
            if (templateNode != null)
            {
                try
                {
                    if (templateNode.Attributes["Status"] != null)
                    {
                        templateNode.Attributes["Status"].Value = "Deleted";
                    }
                    else
                    {
                        // Templates without a Status attribute get a new one set to Deleted.
                        XmlAttribute xa = xd.CreateAttribute("Status");
                        xa.Value = "Deleted";
                        templateNode.Attributes.Append(xa);
                    }
                }
                catch (Exception ex)
                {

                }

            }
        }

        // The file is saved here so that SaveSiteMap_Click, which reloads it afterwards, sees the
        // Deleted marks.
        xd.Save(Server.MapPath(siteURL));
    }


    /// <summary>
    /// Save the whole tree view through the XML definition. 
    /// Use resolve methods to decide whether it is edited nodes or removed nodes
    /// with the OriginalTreeNodes stored in the Session.
    /// </summary>
    /// <param name="sender"></param>
    /// <param name="e"></param>
    protected void SaveSiteMap_Click(object sender, System.Web.UI.ImageClickEventArgs e)
    {

        // This must run first: it writes the Deleted statuses to disk, and the reload below
        // depends on them.
        ResolveTreeNodesModification();

        XmlDocument doc = new XmlDocument();

        doc.Load(Server.MapPath(siteURL));
        XmlNode top = doc.SelectSingleNode("//LayoutTemplateList");
        // A shallow clone copies the LayoutTemplateList element and its attributes but none of its
        // children, so the saved list holds only what SaveTreeMap appends.
        XmlNode newTop = top.CloneNode(false);
        // The walk starts at the "Layout List" node, whose children are the templates.
        XmlNode savedTop = SaveTreeMap(SiteTreeView.RootNode.ChildNodes[0],
            top, newTop);
        // Templates marked Deleted that the tree no longer holds are appended again, so they stay
        // in the file instead of disappearing from it.
        foreach (XmlNode deleted in top.SelectNodes("LayoutTemplate[@Status='Deleted']"))
            if (savedTop.SelectSingleNode("LayoutTemplate[@Name=" + SiteUserHelper.XPathLiteral(deleted.Attributes["Name"].Value) + "]") == null) savedTop.AppendChild(deleted.CloneNode(false));

        // The children are replaced through InnerXml, which keeps the original list element in
        // place in the document.
        top.InnerXml = savedTop.InnerXml;

        doc.Save(Server.MapPath(siteURL));

        // Redirects back to the page in preview and edit mode with TabSelect=1; the SiteName,
        // Page, action and EditMode request values must all be present.
        redirectURL = "~/" + Request["SiteName"].ToString() + "/" + Request["Page"].ToString() + "?Preview=true&EditAdmin=true&action=" + Request["action"].ToString() + "&EditMode=" + Request["EditMode"].ToString() + "&TabSelect=1";
        Response.Redirect(redirectURL);
    }

    /// <summary>
    /// This function recursively syncs the site map into the site definition
    /// </summary>
    /// <param name="node"></param>
    /// <param name="oldTop"></param>
    /// <param name="newTop"></param>
    /// <returns></returns>
    private XmlNode SaveTreeMap(ASTreeViewNode node, XmlNode oldTop, XmlNode newTop)
    {
        // Each tree child is looked up by Name; a child with no matching LayoutTemplate in the XML
        // is left out of the saved list.
        for (int i = 0; i < node.ChildNodes.Count; i++)
        {
            string templateName = node.ChildNodes[i].NodeValue;
            string templateTitle = node.ChildNodes[i].NodeText;
            // Because of the leading "//", the search covers the whole document and not just the
            // children of oldTop.
            XmlNode oldNode = oldTop.SelectSingleNode("//LayoutTemplate[@Name=" + SiteUserHelper.XPathLiteral(templateName) + "]");

            if (oldNode != null)
            {
                // A title change sets Status to Edited only when a Status attribute already
                // exists; no new attribute is created.
                if (oldNode.Attributes["Title"].Value != templateTitle)
                {
                    if (oldNode.Attributes["Status"] != null)
                    {
                        oldNode.Attributes["Status"].Value = "Edited";
                    }

                    oldNode.Attributes["Title"].Value = templateTitle;

                    // A cloned template is renamed to its new title when its Name contains "Clone"
                    // and no template with that name exists yet. For example, "Home_Clone"
                    // retitled "Landing" becomes Name="Landing".
                    if (oldNode.Attributes["Name"].Value.Contains("Clone") && oldTop.SelectSingleNode("//LayoutTemplate[@Name=" + SiteUserHelper.XPathLiteral(templateTitle) + "]") == null)
                    {
                        oldNode.Attributes["Name"].Value = templateTitle;
                    }
                }

                // The element is changed before cloning, so the clone carries the new Title, Name
                // and Status but none of the old element's children.
                resultNode = newTop.AppendChild(oldNode.CloneNode(false));

                // Grandchildren are appended to the same newTop, so nested tree nodes come out as
                // a flat list of siblings.
                if (node.ChildNodes[i].ChildNodes != null && node.ChildNodes[i].ChildNodes.Count > 0)
                    SaveTreeMap(node.ChildNodes[i], oldTop, newTop);
            }
        }

        return newTop;
    }



}
