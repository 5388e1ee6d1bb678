/*
 * Edits which roles may access one portlet by adding and removing its Allow child elements in the
 * XML config where that portlet is defined. Page_Load searches the page config by name and
 * instance, then the site config, then a shared list by name only. It records in portletFrom which
 * file the portlet came from. On first load the role control is bound to that node. On the return
 * click, SaveRoleList rewrites the Allow elements and saves pageDoc back to the same file, and
 * startup script hands the comma-joined role list to the parent window's editor.
 */
using System;
using System.Linq;
using System.Web;

using System.Web.UI;
using System.Web.UI.WebControls;
using System.Web.UI.WebControls.WebParts;
using System.Xml;
using System.Web.Profile;
using PelsaTia;
using PelsaTia.CommonHelper;


public class Component_RoleSelectEditor : PropertyEditorPage
{
    private string uPageURL;
    private string portletName;
    private string portletInstance;
    private XmlNode portletNode;
    private string uSiteKey;
    private string uPageName;
    /// <summary>
    /// Reloaded in turn with each config that is searched, so it holds the document portletNode
    /// belongs to. New Allow nodes are created from it, and it is what gets saved.
    /// </summary>
    private XmlDocument pageDoc;
    private string shareConfigPath;
    /// <summary>
    /// Page_Load sets this to "page", "site" or "share". SaveRoleList saves only for these values,
    /// so while it stays empty nothing is written.
    /// </summary>
    private string portletFrom = "";

    protected System.Web.UI.HtmlControls.HtmlHead Head1;
    protected CommonControl_DesignControl_UserRoleControl UserRoleControl1;
    protected Button ReturnButton;
    protected System.Web.UI.HtmlControls.HtmlForm form1;

    protected void Page_Load(object sender, EventArgs e)
    {
        if (Request["PreviewSiteKey"] != null)
        {
            uSiteKey = Request["PreviewSiteKey"].ToString();
        }
        if (Request["PreviewViewConfig"] != null)
        {
            uPageURL = Request["PreviewViewConfig"].ToString();
        }
        uPageName = Request["Page"].ToString();
        portletName = Request["PortletName"].ToString();
        portletInstance = Request["Instance"].ToString();
        string serviceUrl = "~/Component/PortletPropertyService.aspx";
        serviceUrl = ResolveUrl(serviceUrl);
        string clientScript = "";
        // The posting script is built only when all five parameters are present; otherwise an
        // empty script is registered. Each value is JavaScript-string-encoded because it sits
        // inside a single-quoted literal.
        if (Request["PreviewViewConfig"] != null && Request["Page"] != null && Request["PortletName"] != null && Request["Instance"] != null && Request["Property"] != null)
        {
            clientScript = @"function PostProtletProperty(retValue) { $.post('"
                                                        + serviceUrl + @"', { PreviewViewConfig: '" + HttpUtility.JavaScriptStringEncode(Request["PreviewViewConfig"].ToString())
                                                            + @"', Page:'" + HttpUtility.JavaScriptStringEncode(Request["Page"].ToString())
                                                            + @"', pName:'" + HttpUtility.JavaScriptStringEncode(Request["PortletName"].ToString())
                                                            + @"', pInstance:'" + HttpUtility.JavaScriptStringEncode(Request["Instance"].ToString())
                                                            + @"', PropertyName:'" + HttpUtility.JavaScriptStringEncode(Request["Property"].ToString())
                                                            + @"', PropertyValue: retValue },  function (data, textStatus) { }, 'xml');}";

        }

        

        pageDoc = new XmlDocument();
        pageDoc.Load(Server.MapPath(uPageURL));
        // XPathLiteral quotes the names for the XPath expression. The page config must match both
        // Name and Instance, while the site and shared lookups below match Name alone.
        portletNode = pageDoc.DocumentElement.SelectSingleNode("//Portlet[@Name=" + SiteUserHelper.XPathLiteral(portletName) + " and @Instance=" + SiteUserHelper.XPathLiteral(portletInstance) + "]");
        if (portletNode == null)
        {
            pageDoc.Load(Server.MapPath(uSiteKey));
            portletNode = pageDoc.DocumentElement.SelectSingleNode("//Portlet[@Name=" + SiteUserHelper.XPathLiteral(portletName) + "]");
            if (portletNode != null)
            {
                portletFrom = "site";
            }
            else
            {
                XmlNode portletListXmlNode = pageDoc.DocumentElement.SelectSingleNode("//PortletList");
                // The shared list's location comes from the ShareListLink attribute of the site
                // config's PortletList. An empty link means no shared lookup, so portletNode stays
                // null and portletFrom stays empty.
                string shareConfigLink = portletListXmlNode.Attributes["ShareListLink"].Value;
                if (shareConfigLink != "")
                {
                    shareConfigPath = Server.MapPath(shareConfigLink);
                    pageDoc.Load(shareConfigPath);
                    portletNode = pageDoc.DocumentElement.SelectSingleNode("//Portlet[@Name=" + SiteUserHelper.XPathLiteral(portletName) + "]");
                    if (portletNode == null)
                    {
                        // Ends the request when the portlet is in none of the three configs.
                        Response.End();
                    }
                    portletFrom = "share";
                }
            }
        }
        else
        {
            portletFrom = "page";
        }
        // Binding only on the first request keeps the user's checkbox choices across the postback
        // that ReturnButton_Click handles. pageDoc and portletNode are still reloaded on every
        // request.
        if (!IsPostBack)
        {
            BindSelectedRoleList();
        }
        ClientScript.RegisterStartupScript(GetType(), "myAjax", clientScript, true);
    }

    private void BindSelectedRoleList()
    {
        UserRoleControl1.SelectedRoleList = portletNode;
        UserRoleControl1.BindSelectedRole(portletNode);
    }

    protected void ReturnButton_Click(object sender, EventArgs e)
    {
        // Saving happens before the RoleControlID check, so the roles are written even when no
        // script is sent back.
        SaveRoleList();
        string roleControlID = "";
        if (Request["RoleControlID"] != null)
        {
            roleControlID = HttpUtility.JavaScriptStringEncode(Request["RoleControlID"].ToString());
        }
        else
        {
            return;
        }
        string script = "";
        script = "var sourceObj;";
        script += "sourceObj=getIFrameDocument('PropertyContainer').getElementById('" + roleControlID + "');";
        string tempRoleList = "";
        CheckBoxList roleCheckList = UserRoleControl1.RoleSelectList;
        // Joins the checked values. With Admin and Editor checked, the loop gives "Admin,Editor,"
        // and the trailing comma is then cut to "Admin,Editor"; with none checked the list stays
        // empty.
        for (int i = 0; i < roleCheckList.Items.Count; i++)
        {
            if (roleCheckList.Items[i].Selected)
            {
                tempRoleList += roleCheckList.Items[i].Value + ",";
            }
        }
        if (tempRoleList != "")
        {
            tempRoleList = tempRoleList.Substring(0, tempRoleList.Length - 1);
        }
        string showLayoutScript = @"var targetLayout=window.parent.document.getElementById('LayoutDIV');targetLayout.style.display = 'block';";
        // The script writes the list into the control inside the PropertyContainer frame, passes
        // it to saveEditor, hides Editorframe and shows LayoutDIV in the parent window.
        script = script + "sourceObj.value = '" + tempRoleList + "';saveEditor('"
                                    + tempRoleList
                                    + "');var targetFrame = window.parent.document.getElementById('Editorframe');targetFrame.style.display = 'none';"
                                    + showLayoutScript;

        ClientScript.RegisterStartupScript(GetType(), "myclose", script, true);
    }

    /// <summary>
    /// Makes the portlet's direct Allow children match the checkbox list. A checked role gets an
    /// Allow with Action "Access", created or updated, and an unchecked role has its Allow removed.
    /// Allow elements for roles not in the list are left alone. With A checked and B unchecked, a
    /// node holding only Allow B ends with only Allow A.
    /// </summary>
    private void SaveRoleList()
    {

        for (int i = 0; i < UserRoleControl1.RoleSelectList.Items.Count; i++)
        {
            if (UserRoleControl1.RoleSelectList.Items[i].Selected)
            {
                XmlNode allowNode = portletNode.SelectSingleNode("Allow[@Name=" + SiteUserHelper.XPathLiteral(UserRoleControl1.RoleSelectList.Items[i].Value) + "]");
                if (allowNode == null)
                {
                    XmlNode newAllowNode = pageDoc.CreateNode(XmlNodeType.Element, "Allow", "");
                    //Name
                    XmlAttribute roleNameAttribute = pageDoc.CreateAttribute("Name");
                    roleNameAttribute.Value = UserRoleControl1.RoleSelectList.Items[i].Value;
                    //Action
                    XmlAttribute actionAttribute = pageDoc.CreateAttribute("Action");
                    actionAttribute.Value = "Access";
                    newAllowNode.Attributes.Append(roleNameAttribute);
                    newAllowNode.Attributes.Append(actionAttribute);
                    portletNode.AppendChild(newAllowNode);
                }
                else
                {
                    // Name is set to the same value the lookup matched on, and Action is
                    // overwritten with "Access".
                    allowNode.Attributes["Name"].Value = UserRoleControl1.RoleSelectList.Items[i].Value;
                    allowNode.Attributes["Action"].Value = "Access";
                }
               
            }
            else
            {
                XmlNode allowNode = portletNode.SelectSingleNode("Allow[@Name=" + SiteUserHelper.XPathLiteral(UserRoleControl1.RoleSelectList.Items[i].Value) + "]");
                if (allowNode != null)
                {
                    allowNode.ParentNode.RemoveChild(allowNode);
                }
            }
            
        }
                    
        
        // Writes back to the file the node was found in, as recorded by portletFrom.
        if (portletFrom == "page")
        {
            pageDoc.Save(Server.MapPath(uPageURL));
        }
        else if (portletFrom == "site")
        {
            pageDoc.Save(Server.MapPath(uSiteKey));
        }
        else if (portletFrom == "share")
        {
            pageDoc.Save(shareConfigPath);
        }
    }

    protected DefaultProfile Profile
    {
        get
        {
            return (DefaultProfile)this.Context.Profile;
        }
    }

    protected PelsaTia.Global ApplicationInstance
    {
        get
        {
            return (PelsaTia.Global)this.Context.ApplicationInstance;
        }
    }
}
