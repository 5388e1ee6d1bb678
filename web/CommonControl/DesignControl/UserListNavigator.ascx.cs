/*
 * Shows the roles and users of a site's XML file as a drag-and-drop tree and writes the regrouped
 * tree back. On the first GET that carries EditAdmin, Page_Load loads the file named by the site
 * key and adds a "User List" node with one node per Role and one child per User. It attaches click
 * scripts that open role and user editors through openEditor, then stores a snapshot of the nodes
 * in Session. SaveUserMap_Click compares the tree with that snapshot and has SaveTreeMap rebuild
 * RoleList in tree order, moving each user under its new role. It then saves and redirects.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Web;
using System.Web.Security;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Web.UI.WebControls.WebParts;
using System.Web.UI.HtmlControls;
using System.Xml;
using PelsaTia;
using PelsaTia.CommonHelper;

using System.Web.Profile;
using System.Text;
using Geekees.Common.Controls;

/// <summary>
/// define page property for ESB admin
/// </summary>
public partial class CommonControl_DesignControl_UserListNavigator : System.Web.UI.UserControl
{
    string redirectURL = "";
    protected string siteURL = "";
    protected string height = "";
    protected string width = "";
    protected string siteRootURL = "";
    protected DefaultProfile Profile
    {
        get { return (DefaultProfile)Context.Profile; }
    }
    protected System.Web.HttpApplication ApplicationInstance
    {
        get
        {
            return Context.ApplicationInstance;
        }
    }

    string view;


    /// <summary>
    /// One fixed session key, so every instance of this control in a session shares a single
    /// snapshot.
    /// </summary>
    private static string ORIGINAL_TREE_NODES_SESSION_KEY = "ORIGINAL_USERTREE_NODES_SESSION_KEY";

    /// <summary>
    /// The getter returns a fresh empty Hashtable when nothing is stored and does not save it, so
    /// only assignment writes to Session.
    /// </summary>
    public Hashtable OriginalTreeNodes
    {
        //save original tree
        get
        {
            object nodes = Session[ORIGINAL_TREE_NODES_SESSION_KEY];
            return nodes == null ? new Hashtable() : (Hashtable)nodes;
        }
        set
        {
            Session[ORIGINAL_TREE_NODES_SESSION_KEY] = value;
        }
    }

    /// <summary>
    /// Walks the whole tree except RootNode itself and maps each NodeValue to its node.
    /// Hashtable.Add throws on a duplicate key, for example a login listed under two roles;
    /// Page_Load's catch then leaves no snapshot stored.
    /// </summary>
    private void SaveOriginalTreeNodes()
    {
        Hashtable ht = new Hashtable();
        // Save the orginal tree nodes and their parent.
        ASTreeView.ASTreeNodeHandlerDelegate nodeHandler = delegate(Geekees.Common.Controls.ASTreeViewNode node)
        {
            if (node.Equals(SiteTreeView.RootNode)) return;
            ht.Add(node.NodeValue, node);
        };
        SiteTreeView.TraverseTreeNode(SiteTreeView.RootNode, nodeHandler);

        OriginalTreeNodes = ht;
    }



    private ASTreeViewLinkNode treeNode = new ASTreeViewLinkNode("", "");


    protected void Page_Load(object sender, EventArgs e)
    {
        // Disables caching so the tree is rebuilt from the current file on each load.
        Response.Cache.SetNoServerCaching();
        Response.Expires = -1;

        //if current preview a page, get the preview URL
        if (Request["PreviewSiteKey"] != null && Request["PreviewSiteKey"].ToString() != "")
        {
            siteURL = Request["PreviewsiteKey"].ToString();
        }
        ///else only use the default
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

        if (!IsPostBack)
        {
            String url = "";

            // The query string is cut off for the root node's link, e.g.
            // "/site/Default.aspx?Page=Home" becomes "/site/Default.aspx".
            if (Request.RawUrl.IndexOf("?") != -1)
            {
                url = Request.RawUrl.Substring(0, Request.RawUrl.IndexOf("?"));
            }
            else
            {
                url = Request.RawUrl;
            }
            try
            {
                if (Request["EditAdmin"] != null)
                {
                    XmlDocument userDoc = new XmlDocument();
                    userDoc.Load(SecurityHelper.MapPathInside(siteURL, SyririoGlobal.sitesTopURL));
                    #region role tree
                    XmlNodeList roles = userDoc.DocumentElement.SelectNodes("//RoleList/Role");
                    ASTreeViewLinkNode SiteRootNode = new ASTreeViewLinkNode("User List", "User List");
                    SiteRootNode.NavigateUrl = url;
                    SiteRootNode.NodeIcon = "~/Images/Server.gif";
                    string userEditorURL = "";
                    string jscript = "";
                    string editorURL = "";
                    string projFolerPreview = "";


                    String portletListManagerSite = "";
                    String portletListManagerPreview = "";
                    #region editor urls
                    // Two editor base URLs that differ only in PortletName. This one serves user
                    // edits and adding users; the next serves role edits.
                    portletListManagerSite += Request["siteURL"].ToString() +
                                "?Page=" + Request["Page"].ToString() + "&Target=~/Component/PortletServiceProcess.aspx&Mode=html&Max=true&PortletName=5842ec35-6f01-4083-aa8c-66bff5ea8462&Instance=0&Design=true";
                    portletListManagerPreview += Request["siteURL"].ToString() +
                                "?Page=" + Request["Page"].ToString() + "&Target=~/Component/PortletServiceProcess.aspx&Mode=html&Max=true&PortletName=4df32344-33f3-4a42-b677-a2c0033c84ac&Instance=0&Design=true";

                    #endregion
                    // add newly created page
                    for (int j = 0; j < roles.Count; j++)
                    {
                        // Role text and value both come from Name, so the snapshot and SaveTreeMap
                        // match roles by name.
                        ASTreeViewLinkNode roleNode = new ASTreeViewLinkNode(roles[j].Attributes["Name"].Value, roles[j].Attributes["Name"].Value);
                        //project 
                        editorURL = portletListManagerPreview + "&action=editrole&RoleName=" + roles[j].Attributes["Name"].Value;
                        jscript = "return openEditor('" + HttpUtility.JavaScriptStringEncode(editorURL) + "','Edit Role');";
                        roleNode.AdditionalAttributes.Add(new KeyValuePair<string, string>("onclick", jscript));
                        // Description must exist on each Role, and Login and Role on each User. A
                        // missing attribute throws, and since SiteRootNode is attached only after
                        // the loop, the tree then stays empty.
                        roleNode.Tooltip = roles[j].Attributes["Description"].Value;
                        roleNode.NodeIcon = "~/Images/lock.png";
                        // Roles cannot be dragged, so only users change place. AllowDelete="false"
                        // in any letter case removes the delete menu.
                        roleNode.EnableDragDrop = false;
                        if (roles[j].Attributes["AllowDelete"] != null && roles[j].Attributes["AllowDelete"].Value.ToLower() == "false")
                            roleNode.EnableDeleteContextMenu = false;
                        // add users
                        XmlNodeList users = roles[j].SelectNodes("User");
                        for (int i = 0; i < users.Count; i++)
                        {
                            ASTreeViewLinkNode userNode = new ASTreeViewLinkNode(users[i].Attributes["Login"].Value, users[i].Attributes["Login"].Value);
                            userEditorURL = portletListManagerSite + "&action=edituser&login=" + users[i].Attributes["Login"].Value;
                            jscript = "return openEditor('" + HttpUtility.JavaScriptStringEncode(userEditorURL) + "','Edit User');";
                            if (users[i].Attributes["AllowDelete"] != null && users[i].Attributes["AllowDelete"].Value.ToLower() == "false")
                                userNode.EnableDeleteContextMenu = false;
                            // A user node cannot take children, which stops users being dropped
                            // onto other users.
                            userNode.EnableChildren = false;
                            userNode.Tooltip = users[i].Attributes["Role"].Value;
                            userNode.NodeIcon = "~/Images/Users.png";
                            userNode.AdditionalAttributes.Add(new KeyValuePair<string, string>("onclick", jscript));
                            roleNode.AppendChild(userNode);
                        }
                        SiteRootNode.AppendChild(roleNode);
                    }

                    SiteTreeView.RootNode.AppendChild(SiteRootNode);
                    //project 
                    editorURL = portletListManagerSite + "&action=adduser";
                    AddUserButton.Attributes.Add("onclick", "openEditor('" + HttpUtility.JavaScriptStringEncode(editorURL) + "','Add user')");
                    //project 
                    portletListManagerSite = Request["siteURL"].ToString() +
                                "?Page=" + Request["Page"].ToString() + "&Target=~/Component/PortletServiceProcess.aspx&Mode=html&Max=true&PortletName=4df32344-33f3-4a42-b677-a2c0033c84ac&Instance=0&Design=true";
                    editorURL = portletListManagerSite + "&action=addrole";
                    AddGroupButton.Attributes.Add("onclick", "openEditor('" + HttpUtility.JavaScriptStringEncode(editorURL) + "','Add group')");

                    // Taken after the tree is complete so the snapshot matches what the client
                    // first receives.
                    SaveOriginalTreeNodes();
                    #endregion
                }


            }
            catch (Exception ex)
            {

            }
        }
    }

    /// <summary>
    /// The first pass looks up each current node by NodeValue in the snapshot and writes an HTML
    /// line for a new node, changed text or changed parent. The second pass removes the keys of
    /// nodes still present, so originalNodesKeys ends with the values of deleted nodes.
    /// </summary>
    private void ResolveTreeNodesModification()
    {
        StringBuilder sb = new StringBuilder();
        /// List the all new node
        /// List the delete node
        ASTreeView.ASTreeNodeHandlerDelegate checkModifiedNodesHandler = delegate(Geekees.Common.Controls.ASTreeViewNode node)
        {
            if (node.Equals(SiteTreeView.RootNode)) return;
            /// find the node equal to current node first.
            Geekees.Common.Controls.ASTreeViewNode found = (Geekees.Common.Controls.ASTreeViewNode)OriginalTreeNodes[node.NodeValue];
            if (found == null) sb.Append(string.Format("[NEW] Node: {0} <br />", node.NodeText));
            else
            {
                if (node.NodeText != found.NodeText) sb.Append(string.Format("[TEXT CHANGED]NodeText changed! Original Text:{0}, New Text: {1} <br />", found.NodeText, node.NodeText));
                // Parents are compared by value. A user amy dragged from Editors to Admins gives
                // "Original Parent: amy|Editors, New Parent: Admins".
                if (node.ParentNode.NodeValue != found.ParentNode.NodeValue) sb.Append(string.Format("[PARENT CHANGED]Node's parent changed! Original Parent: {0}, New Parent: {1} <br />", found.NodeText + "|" + found.ParentNode.NodeText, node.ParentNode.NodeText));
            }
        };
        SiteTreeView.TraverseTreeNode(SiteTreeView.RootNode, checkModifiedNodesHandler);

        List<string> originalNodesKeys = new List<string>();
        foreach (string key in OriginalTreeNodes.Keys) originalNodesKeys.Add(key);

        ASTreeView.ASTreeNodeHandlerDelegate checkDeletedNodesHandler = delegate(Geekees.Common.Controls.ASTreeViewNode node)
        {
            if (node.Equals(SiteTreeView.RootNode)) return;
            if (originalNodesKeys.Contains(node.NodeValue))
                originalNodesKeys.Remove(node.NodeValue);
        };
        SiteTreeView.TraverseTreeNode(SiteTreeView.RootNode, checkDeletedNodesHandler);
    }

    protected void SaveUserMap_Click(object sender, ImageClickEventArgs e)
    {
        ResolveTreeNodesModification();

        XmlDocument userDoc = new XmlDocument();
        userDoc.Load(SecurityHelper.MapPathInside(siteURL, SyririoGlobal.sitesTopURL));
        XmlNode oldTop = userDoc.SelectSingleNode("//RoleList");
        // A shallow clone: the RoleList element with its attributes but no children, which
        // SaveTreeMap fills with the rebuilt roles.
        XmlNode newTop = oldTop.CloneNode(false);
        // ChildNodes[0] is the "User List" node added in Page_Load, whose children are the roles.
        XmlNode node = SaveTreeMap(SiteTreeView.RootNode.ChildNodes[0], oldTop, newTop);

        // Only the children are replaced, so RoleList keeps its attributes. Roles and users absent
        // from the tree are dropped from the file.
        oldTop.InnerXml = node.InnerXml;

        userDoc.Save(Server.MapPath(siteURL));
        // Redirects back with the same action and EditMode plus TabSelect=2. The fresh GET
        // rebuilds the tree from the saved file.
        redirectURL = "~/" + Request["SiteName"].ToString() + "/" + Request["Page"].ToString() + "?Preview=true&EditAdmin=true&action=" + Request["action"].ToString() + "&EditMode=" + Request["EditMode"].ToString()+"&TabSelect=2";
        Response.Redirect(redirectURL);
    }

    /// <summary>
    /// Holds the last role node appended by SaveTreeMap.
    /// </summary>
    protected XmlNode resultNode = null;

    /// <summary>
    /// Walks role nodes in tree order, skipping a role with no matching Role element along with its
    /// users. Each kept role is cloned without children. Each user node is matched to the User with
    /// that Login anywhere in the document, since an XPath starting with // searches from the
    /// document root. That User's Role attribute is set to the new role and a deep copy is
    /// appended. Example: amy moved from Editors to Admins is found under Editors, gets
    /// Role="Admins" and lands in the new Admins. A duplicated login resolves to its first
    /// occurrence.
    /// </summary>
    private XmlNode SaveTreeMap(ASTreeViewNode node, XmlNode oldTop, XmlNode newTop)
    {
        for (int i = 0; i < node.ChildNodes.Count; i++)
        {
            string roleName = node.ChildNodes[i].NodeValue;
            //find old role
            XmlNode oldRoleNode = oldTop.SelectSingleNode("//Role[@Name=" + SiteUserHelper.XPathLiteral(roleName) + "]");
            if (oldRoleNode != null)
            {
                XmlNode newRoleNode = oldRoleNode.CloneNode(false);
                for (int j = 0; j < node.ChildNodes[i].ChildNodes.Count; j++)
                {
                    XmlNode oldUser = oldTop.SelectSingleNode("//User[@Login=" + SiteUserHelper.XPathLiteral(node.ChildNodes[i].ChildNodes[j].NodeValue) + "]");
                    if (oldUser != null)
                    {
                        //change role name
                        oldUser.Attributes["Role"].Value = roleName;
                        newRoleNode.AppendChild(oldUser.CloneNode(true));
                    }
                }
                resultNode = newTop.AppendChild(newRoleNode);
            }
        }
        return newTop;
    }
}
