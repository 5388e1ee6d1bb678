/*
 * Shows a site's page hierarchy, read from the PageList element of a site XML file, as an editable
 * tree, and writes the edited tree back to that file. Page_Load resolves the file path, site root
 * and site name on every request. On the first request it also builds the tree with the recursive
 * BindPageList, wires editor scripts to the toolbar images and snapshots the nodes into session
 * state. On save, ResolveTreeNodesModification compares the tree with that snapshot and deletes
 * view files of removed pages, SaveTreeMap rebuilds PageList in tree order, and the response
 * redirects. Tree nodes and Page elements are matched by the page's Name attribute, which is held
 * in NodeValue.
 */
using System;
using System.Collections;
using System.Web;
using System.Web.Security;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Web.UI.WebControls.WebParts;
using System.Web.UI.HtmlControls;
using System.Collections.Generic;
using System.Xml;
using System.Text;
using System.IO;

using Geekees.Common.Controls;
using PelsaTia;
using PelsaTia.CommonHelper;


/// <summary>
/// Summary description for SiteMapASTree
/// </summary>
public partial class CommonControl_DesignControl_SiteMapASTree : System.Web.UI.UserControl
{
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

    protected string siteURL = "";
    protected string siteName = "";
    protected string height = "";
    protected string width = "";
    protected string siteRootURL = "";
    protected XmlNode resultNode = null;

    private ASTreeViewLinkNode treeNode = new ASTreeViewLinkNode("", "");
    
    /// <summary>
    /// Session key shared by the snapshot getter and setter, so each user session compares against
    /// its own first load.
    /// </summary>
    private static string ORIGINAL_TREE_NODES_SESSION_KEY = "ORIGINAL_PAGETREE_NODES_SESSION_KEY";

    /// <summary>
    /// When nothing is stored yet, for example in a new or expired session, the getter returns a
    /// fresh empty Hashtable without storing it, so every current node then counts as new and none
    /// as deleted.
    /// </summary>
    public Hashtable OriginalTreeNodes
    {
        get
        {
            object originalNodes = Session[ORIGINAL_TREE_NODES_SESSION_KEY];
            return (originalNodes == null) ? new Hashtable() : (Hashtable)originalNodes;
        }
        set
        {
            Session[ORIGINAL_TREE_NODES_SESSION_KEY] = value;
        }
    }

    /// <summary>
    /// Stores each node below RootNode keyed by NodeValue, the page Name. Hashtable.Add throws on a
    /// repeated key, so two pages sharing a Name abort the snapshot.
    /// </summary>
    private void SaveOriginalTreeNodes()
    {
        Hashtable ht = new Hashtable();
        SiteTreeView.TraverseTreeNode(SiteTreeView.RootNode, delegate(ASTreeViewNode node)
        {
            if (node.Equals(SiteTreeView.RootNode))
                return;
            ht.Add(node.NodeValue, node);
        });
        this.OriginalTreeNodes = ht;
    }

    /// <summary>
    /// Runs at save time, before SaveTreeMap changes anything. The first pass compares each current
    /// node with its snapshot entry by NodeValue and records new nodes, changed text and changed
    /// parents. Deletions come next: copy the snapshot keys, then strike every key still found in
    /// the tree. Whatever remains was removed since the first load.
    /// </summary>
    private void ResolveTreeNodesModification()
    {
        StringBuilder sb = new StringBuilder();
        SiteTreeView.TraverseTreeNode(SiteTreeView.RootNode, delegate(ASTreeViewNode node)
        {
            if (node.Equals(SiteTreeView.RootNode))
                return;
            object orinodeObj = this.OriginalTreeNodes[node.NodeValue];
            if (orinodeObj == null)
            {
                sb.Append(string.Format("[NEW] Node: {0} <br />", node.NodeText));
            }
            else
            {
                ASTreeViewNode orinode = (ASTreeViewNode)orinodeObj;
                if (node.NodeText != orinode.NodeText)
                    sb.Append(string.Format("[TEXT CHANGED]NodeText changed! Original Text:{0}, New Text: {1} <br />", orinode.NodeText, node.NodeText));
                if (node.ParentNode.NodeValue != orinode.ParentNode.NodeValue)
                    sb.Append(string.Format("[PARENT CHANGED]Node's parent changed! Original Parent: {0}, New Parent: {1} <br />", orinode.NodeText + "|" + orinode.ParentNode.NodeText, node.ParentNode.NodeText));
            }
        });

        //resolve deleted nodes
        List<string> originalNodesKeys = new List<string>();
        // The keys are copied into a separate list so that entries can be removed from it while
        // the tree is walked.
        foreach (string nodekey in OriginalTreeNodes.Keys)
            originalNodesKeys.Add(nodekey);

        SiteTreeView.TraverseTreeNode(SiteTreeView.RootNode, delegate(ASTreeViewNode node)
        {
            if (node.Equals(SiteTreeView.RootNode))
                return;
            if (originalNodesKeys.Contains(node.NodeValue))
                originalNodesKeys.Remove(node.NodeValue);
        });

        // The site file is loaded here only to look up each deleted page's View attribute; this
        // document is not saved.
        XmlDocument doc = new XmlDocument();
        doc.XmlResolver = null;
        doc.Load(Server.MapPath(siteURL));
        XmlNode listNode = doc.SelectSingleNode("//PageList");
        
        foreach (string originalNodesKey in originalNodesKeys)
        {
            sb.Append(string.Format("[NODE DELETED]Original Node: {0}<br />", originalNodesKey));

            // The lookup uses ".//Page" relative to PageList, so nested pages are found as well as
            // top-level ones.
            XmlNode node = listNode.SelectSingleNode(".//Page[@Name=" + SiteUserHelper.XPathLiteral(originalNodesKey) + "]");
            if (node != null)
            {
                try
                {
                    // The path is the site root joined with the page's View attribute, passed
                    // through SecurityHelper.MapPathInside with SyririoGlobal.sitesTopURL. Any
                    // exception, including one from a missing View attribute, is caught, so the
                    // remaining deleted keys are still processed.
                    File.Delete(SecurityHelper.MapPathInside(siteRootURL + node.Attributes["View"].Value, SyririoGlobal.sitesTopURL));
                }
                catch (Exception ex)
                { 
                
                }

            }
        }

    }

    /// <summary>
    /// Runs on every request, postbacks included, so siteURL, siteRootURL and siteName are already
    /// set when SaveSiteMap_Click reads them; only building the tree is limited to the first
    /// request.
    /// </summary>
    protected void Page_Load(object sender, EventArgs e)     {
        string url = "";
        //verify the input form front-end
        Response.Cache.SetNoServerCaching();
        // Disables server caching and makes the response expire at once, so the tree is rendered
        // fresh on each request.
        Response.Expires = -1;

        if (Request["PreviewSiteKey"] != null && Request["PreviewSiteKey"].ToString() != "")
        {
            //if current is in Preview mode
            siteURL =  Request["PreviewsiteKey"].ToString();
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
        if (Request["PreviewSiteRootURL"] != null && Request["PreviewSiteRootURL"].ToString() != null)
        {
            siteRootURL = Request["PreviewSiteRootURL"];
        }
        else
        {
            Response.Write("There is no site root retrieved !");
            Response.End();
        }

        //get SiteName config
        if (Request["SiteName"] != null && Request["SiteName"].ToString()!="")
            siteName = Request["SiteName"].ToString();
        else
            siteName = "Default";

        if (!IsPostBack)
        {
            string siteBaseURL = "";
            siteBaseURL = "~/" + siteName;
            // ResolveUrl turns "~/Default" into an application-relative path, for example
            // "/Default" when the application sits at the web root; this becomes the link of the
            // "Site Top" node.
            siteBaseURL = ResolveUrl(siteBaseURL);

            try
            {
                //Load site template
                XmlDocument doc = new XmlDocument();
                doc.XmlResolver = null;
                doc.Load(Server.MapPath(siteURL));
                //Load page list node
                XmlNodeList nodeList = doc.DocumentElement.SelectNodes("//PageList/Page");

                //root node
                ASTreeViewLinkNode top = new ASTreeViewLinkNode("Site Top", "Site Top");
                top.NavigateUrl = siteBaseURL;
                top.Target = "_top";
                top.NodeIcon = "~/Images/Server.gif";
                // Only top-level Page elements are bound here; BindPageList recurses into nested
                // Page children itself.
                for (int i = 0; i < nodeList.Count; i++)
                {
                    
                    treeNode = this.BindPageList(nodeList[i],top);
                    top.AppendChild(treeNode);
                }

                SiteTreeView.RootNode.AppendChild(top);

                // Request["action"] must be present. A missing value throws, and the catch below
                // then leaves the buttons, the snapshot and the context menu unset, while the
                // tree, already appended, still shows.
                string pageEditUrl = siteBaseURL + "?Page="+ Request["Page"] + "&Target=~/Component/PortletServiceProcess.aspx&Mode=html&Max=true&PortletName=CreatePageWizard&Instance=0&Design=true";
               
                string modeStr = "&action=addpage&EditAdmin=true&EditMode=" + Request["action"].ToString();
                string completePageEditUrl = pageEditUrl + modeStr;
                // JavaScriptStringEncode escapes the URL so it can sit inside the single-quoted
                // argument of the onclick script.
                AddPageButton.Attributes.Add("onclick", "openEditor('" + HttpUtility.JavaScriptStringEncode(completePageEditUrl) + "','Add Page')");
                
                modeStr = "&action=deletepage&EditAdmin=true&EditMode=" + Request["action"].ToString();
                completePageEditUrl = pageEditUrl + modeStr;
                DeletePageButton.Attributes.Add("onclick", "openEditor('" + HttpUtility.JavaScriptStringEncode(completePageEditUrl) + "','Delete Page')");

                modeStr = "&action=editpage&EditAdmin=true&EditMode=" + Request["action"].ToString();
                completePageEditUrl = pageEditUrl + modeStr;
                EditPageButton.Attributes.Add("onclick", "openEditor('" + HttpUtility.JavaScriptStringEncode(completePageEditUrl) + "','Edit Page')");

                pageEditUrl = siteBaseURL + "?Target=~/Component/PortletServiceProcess.aspx&Mode=html&Max=true&PortletName=sitewizard&Page=Home&Instance=0&Design=true";

                modeStr = "&action=editsite";
                completePageEditUrl = pageEditUrl + modeStr;
                SiteButton.Attributes.Add("onclick", "openEditor('" + HttpUtility.JavaScriptStringEncode(completePageEditUrl) + "','Site setting')");
                
                

                // The snapshot is taken only after the tree is built on the first request. Taking
                // it again on a postback would record the edited tree and hide the changes that
                // the save compares against.
                SaveOriginalTreeNodes();

                string StrMenuItemCopy = "";
                string StrMenuItemPaste = "";
                string StrMenuItemDelete = "";
                string StrMenuItemRevert = "";
                string StrMenuItemEdit = "";

             
                StrMenuItemCopy = "return PageCopyCommand('" + SiteTreeView.ContextMenuClientID + "');";
                StrMenuItemPaste = "return PagePasteCommand('" + SiteTreeView.ContextMenuClientID + "');";
                StrMenuItemDelete = "return PageDeleteCommand('" + SiteTreeView.ContextMenuClientID + "');";
                StrMenuItemRevert = "return PageRevertCommand('" + SiteTreeView.ContextMenuClientID + "');";
                StrMenuItemEdit ="return PageEditCommand(elem);";

                
                SiteTreeView.ContextMenu.MenuItems.Add(new ASContextMenuItem("Cut", StrMenuItemDelete, "text"));
                SiteTreeView.ContextMenu.MenuItems.Add(new ASContextMenuItem("Copy", StrMenuItemCopy, "text"));
                SiteTreeView.ContextMenu.MenuItems.Add(new ASContextMenuItem("Paste", StrMenuItemPaste, "text"));
                SiteTreeView.ContextMenu.MenuItems.Add(new ASContextMenuItem("Revert", StrMenuItemRevert, "text"));

                SiteTreeView.OnNodeEditedScript = StrMenuItemEdit;

            }
            catch (Exception ex)
            {

            	
            }
        }
    }

    /// <summary>
    /// Order matters here. ResolveTreeNodesModification runs while the session snapshot still
    /// describes the first load and deletes the view files of removed pages. Only then is PageList
    /// rebuilt from the tree, saved and followed by a redirect.
    /// </summary>
    protected void SaveSiteMap_Click(object sender, ImageClickEventArgs e)
    {
        //resolve site tree modification status
        ResolveTreeNodesModification();

        //save site 
        XmlDocument doc = new XmlDocument();
        doc.XmlResolver = null;
        doc.Load(Server.MapPath(siteURL));

        XmlNode oldTopNode = doc.SelectSingleNode("//PageList");

        // CloneNode(false) copies PageList's attributes but not its children. SaveTreeMap fills
        // the copy starting from RootNode.ChildNodes[0], the "Site Top" node, whose children are
        // the top-level pages.
        XmlNode newTopNode = oldTopNode.CloneNode(false);
        XmlNode resultNode = SaveTreeMap(SiteTreeView.RootNode.ChildNodes[0], oldTopNode, newTopNode);
        // Replacing InnerXml keeps the original PageList element in place and swaps its content
        // for the rebuilt hierarchy, so pages absent from the tree drop out of the file.
        oldTopNode.InnerXml = resultNode.InnerXml;

        doc.Save(Server.MapPath(siteURL));

        //refresh mainPage layout
        string refreshPage = "~/" + siteName + "/" + Request["Page"] + "?Preview=true&EditAdmin=true&action=" + Request["action"].ToString() + "&EditMode=" + Request["EditMode"].ToString() + "&TabSelect=0";
        // Request["action"] and Request["EditMode"] must be present; a missing one throws here,
        // after the file has already been saved.
        Response.Redirect(refreshPage);

    }

    /// <summary>
    /// Depth-first walk that appends a text-and-parent entry for every node below RootNode, each
    /// parent before its children.
    /// </summary>
    private void IterateNode(ASTreeViewNode node,ref  string nodeString)
    {
        if (!node.Equals(SiteTreeView.RootNode))
        {
            nodeString = nodeString + "[NODE:]" + node.NodeText + "[PARENT-NODE:]" + node.ParentNode.NodeText + "<br />";
        }

        foreach (ASTreeViewNode nd in node.ChildNodes)
        {
            IterateNode(nd, ref nodeString);
        }

    }

    

    /// <summary>
    /// For each child tree node, the Page element with the same Name is looked up anywhere in the
    /// document ("//Page") and updated if its title changed. It is then shallow-cloned under
    /// newTop, and the method recurses so nested pages land under the clone. Tree nodes whose Name
    /// matches no Page element are skipped together with their subtree. The method returns newTop.
    /// </summary>
    private XmlNode SaveTreeMap(ASTreeViewNode node, XmlNode oldTop, XmlNode newTop)
    {
        for (int i = 0; i < node.ChildNodes.Count; i++)
        {
            string pageName = node.ChildNodes[i].NodeValue;
            // BindPageList appends "(*)" to template titles, so the marker is stripped before
            // comparing; node text "News(*)" compares as "News".
            string pageTitle = node.ChildNodes[i].NodeText.Replace("(*)", "");
            XmlNode srcNode = oldTop.SelectSingleNode("//Page[@Name=" + SiteUserHelper.XPathLiteral(pageName) + "]");
            if (srcNode != null)
            {
                if (srcNode.Attributes["Title"].Value != pageTitle)
                {
                    // Status becomes Edited only when the attribute already exists; a page without
                    // Status gains none.
                    if (srcNode.Attributes["Status"] != null)
                    {
                        srcNode.Attributes["Status"].Value = "Edited";
                    }
                    srcNode.Attributes["Title"].Value = pageTitle;
                    //For copied page, convert it to normal page after renamed
                    if (srcNode.Attributes["Name"].Value.Contains("Clone") && oldTop.SelectSingleNode("//Page[@Name=" + SiteUserHelper.XPathLiteral(pageTitle) + "]") == null)
                    {
                        srcNode.Attributes["Name"].Value = pageTitle;
                    }
                }
                resultNode = newTop.AppendChild(srcNode.CloneNode(false));
                // Child Page elements are left out of the shallow clone and rebuilt from the tree
                // by recursion, while every other child element is copied whole.
                foreach (XmlNode rule in srcNode.SelectNodes("*[not(self::Page)]")) resultNode.AppendChild(rule.CloneNode(true));
                if (node.ChildNodes[i].ChildNodes != null && node.ChildNodes[i].ChildNodes.Count > 0)
                    SaveTreeMap(node.ChildNodes[i], oldTop, resultNode);
            }
        }
        return newTop;

    }

    /// <summary>
    /// Builds the tree node for one Page element, then for its Page children recursively. The
    /// node's text is the Title, with "(*)" added for templates. Its NodeValue is the Name that the
    /// snapshot and SaveTreeMap key on, and Status picks its icon.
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
        // Example: RawUrl "/Default/Home?Page=Home&Preview=true&TabSelect=1" gives
        // "?Previous=Home&Preview=false&TabSelect=1". For page "About" in site "Default", the link
        // then becomes "~/Default/About?Previous=Home&Preview=false".
        if (Request.RawUrl.IndexOf("?") != -1)
        {
            //get the paramList from url
            paramStr = paramStr.Substring(Request.RawUrl.IndexOf("?"));
            //change the preview status- revert to the original status
            paramStr = paramStr.Replace("Preview=true", "Preview=false");
            paramStr = paramStr.Replace("Page=", "Previous=");
            
            
            

        }
        // Only pages with Status Edited get Preview=true back in their link.
        if (currentNode.Attributes["Status"]!=null && currentNode.Attributes["Status"].Value=="Edited")
        {
            paramStr = paramStr.Replace("Preview=false", "Preview=true");
        }

        pageUrl = "~/" + siteName + "/" + currentNode.Attributes["Name"].Value + paramStr;
        //clear TabSelect parameter to avoid confliction
        pageUrl = pageUrl.Replace("&TabSelect=1", "");
        pageUrl = pageUrl.Replace("&TabSelect=2", "");
        

        ASTreeViewLinkNode pNode;
        //get tree node display
        if (currentNode.Attributes["Template"] != null && currentNode.Attributes["Template"].Value.ToLower() == "true")
            pNode = new ASTreeViewLinkNode(currentNode.Attributes["Title"].Value+"(*)", currentNode.Attributes["View"].Value);
        else
            pNode = new ASTreeViewLinkNode(currentNode.Attributes["Title"].Value, currentNode.Attributes["View"].Value);
        pNode.NavigateUrl = pageUrl;
        pNode.Target = "_top";
        pageUrl = "";

        pNode.NodeValue = currentNode.Attributes["Name"].Value;
        pNode.NodeIcon = "~/Images/html.png";

        if (currentNode.Attributes["Name"].Value == Request["Page"])
        {
            pNode.Selected = true;
        }

        // Deleted, Edited and Error each pick an icon, and Deleted also greys the row; any other
        // status, or none, keeps html.png.
        if (currentNode.Attributes["Status"]!=null && currentNode.Attributes["Status"].Value=="Deleted")
        {
            string currentStyle = "background:#dddddd;";
            pNode.AdditionalAttributes.Add(new KeyValuePair<string, string>("style", currentStyle));
            pNode.NodeIcon = "~/Images/Delete.gif";
        }
        else if (currentNode.Attributes["Status"] != null && currentNode.Attributes["Status"].Value == "Edited")
        {
            pNode.NodeIcon = "~/Images/Pencil.png";
        }
        else if (currentNode.Attributes["Status"] != null && currentNode.Attributes["Status"].Value == "Error")
        {
            pNode.NodeIcon = "~/Images/Error.png";
        }

        
        // A failure while binding children is caught, and the node is returned with the children
        // bound before the error.
        try
        {

            XmlNodeList childList;

            childList = currentNode.SelectNodes("Page");
            

            for (int i = 0; i < childList.Count; i++)
            {

                ASTreeViewLinkNode childNode = BindPageList(childList[i], pNode);
                pNode.AppendChild(childNode);
            }
        }
        catch (Exception ex)
        {

        }

        return pNode;
    }
}
