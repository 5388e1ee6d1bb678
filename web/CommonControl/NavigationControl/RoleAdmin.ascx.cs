/*
 * A user control for adding, editing and deleting roles in a site's XML file and for choosing
 * which Resource elements each role may access. Page_Load finds the site file from PreviewSiteKey
 * or SiteKey, sets action to edit or add from the action and RoleName request values, and loads
 * the document into portletDoc, which every handler uses during the request. On first load,
 * BindRole fills the role fields, and BindResourceList builds one checkbox per Resource, ticked
 * when that Resource holds an Allow for the role. On submit, ActionButton_Click changes the Role
 * element, EditResourceList adds or removes Allow children to match the checkboxes, and the
 * document is saved once. DeleteButton_Click runs the same path with action set to delete.
 */
using System;
using System.Data.Sql;
using System.Data.SqlClient;
using System.Xml;

using System.Web;
using System.Web.Security;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Web.UI.HtmlControls;
using System.Web.Caching;


using PelsaTia;
using PelsaTia.CommonHelper;

public class CommonControl_NavigationControl_RoleAdmin : System.Web.UI.UserControl
{
    protected System.Web.UI.WebControls.Label Label8;
    protected System.Web.UI.WebControls.TextBox RoleName;
    protected System.Web.UI.WebControls.Label Label3;
    protected System.Web.UI.WebControls.TextBox Description;
    protected System.Web.UI.WebControls.CheckBox ActiveFlag;
    protected System.Web.UI.WebControls.CheckBoxList ResourceList;
    protected System.Web.UI.WebControls.CheckBox SelectAll;
    protected System.Web.UI.WebControls.Button ActionButton;
    protected System.Web.UI.WebControls.Button DeleteButton;
    protected System.Web.UI.WebControls.Label ErrorMsg;
    protected PelsaTia.PortalPanel PortalControlPanel;

    private string uSiteKey="";
    private string siteURL=""; 
    /// <summary>
    /// "edit", "add" or "delete"; empty when the request names none of these.
    /// </summary>
    private string action="";
    /// <summary>
    /// Role name as it was when the page was opened; it is compared with the name box to detect a
    /// rename, and it finds the element to change or delete.
    /// </summary>
    private string uRole=""; 

    /// <summary>
    /// Loaded fresh on every request in Page_Load, so handlers change the file's current contents
    /// and nothing persists unless Save is called.
    /// </summary>
    private XmlDocument portletDoc ;

    protected void Page_Load(object sender, System.EventArgs e)
    {
        if (Request["PreviewSiteKey"] != null && Request["PreviewSiteKey"].ToString()!="")
        {
            uSiteKey=Request["PreviewsiteKey"].ToString(); 
        }
        else if (Request["SiteKey"] != null && Request["SiteKey"].ToString() != "")
        {
            uSiteKey=Request["siteKey"].ToString(); 
        }

        siteURL=uSiteKey.Substring(0,uSiteKey.LastIndexOf("/")+1);



        

        // Label text is kept in view state, so it is cleared each request to stop an old message
        // showing again.
        ErrorMsg.Text = "";

        // editrole needs a non-empty RoleName and addrole leaves uRole empty. With any other
        // action value, action stays empty: a submit then changes no Role element, but still runs
        // EditResourceList and saves.
        if (Request["action"] != null && Request["action"].ToString() == "editrole" && Request["RoleName"] != null && Request["RoleName"].ToString()!="")
        {
            action = "edit";
            uRole = Request["RoleName"].ToString(); 
        }
        else if (Request["action"] != null && Request["action"].ToString() == "addrole")
        {
            action = "add";
            uRole = ""; 
        }
        
        portletDoc = new XmlDocument();
        portletDoc.Load(SecurityHelper.MapPathInside(uSiteKey, SyririoGlobal.sitesTopURL));

        if (!IsPostBack)
        {
            // Both run only on first load; on postback the checkbox items come back from view
            // state, which lets EditResourceList read what the user ticked.
            BindRole();
            BindResourceList(); 
          
        }

    }

    /// <summary>
    /// The form switches to update mode only when a Role under Site matches uRole and uRole is
    /// non-empty, so add mode (empty uRole) keeps the blank form. Active is ticked only for the
    /// value "true" in any case; a missing attribute counts as false.
    /// </summary>
    private void BindRole()
    {
        XmlNode RoleNode = portletDoc.DocumentElement.SelectSingleNode("//Site//Role[@Name=" + SiteUserHelper.XPathLiteral(uRole) + "]"); 

        if (RoleNode != null && uRole.Trim() !="" ){
            DeleteButton.Visible = true;
            ActionButton.Text = "Update";

            RoleName.Text = RoleNode.Attributes["Name"].Value;
            Description.Text=RoleNode.Attributes["Description"].Value;

            if( RoleNode.Attributes["Active"] != null && RoleNode.Attributes["Active"].Value.ToLower()=="true")
                ActiveFlag.Checked = true; 
            else
                ActiveFlag.Checked = false;
        }

        // Checked separately, so a role marked AllowDelete="false" can still be edited but has no
        // delete button.
        if (RoleNode != null && RoleNode.Attributes["AllowDelete"] !=null 
            && RoleNode.Attributes["AllowDelete"].Value=="false")
        {
            DeleteButton.Visible = false;
        }

        
    }

    /// <summary>
    /// Items follow the document order of //Site//Resource; EditResourceList runs the same query
    /// and pairs checkbox i with Resource i, so the two lists must keep the same count and order.
    /// </summary>
    private void BindResourceList()
    {
        XmlNodeList nodeResourceList = portletDoc.DocumentElement.SelectNodes("//Site//Resource");
        for (int i = 0; i < nodeResourceList.Count; i++)
        {
            ListItem uResourceItem = new ListItem();

            uResourceItem.Text = nodeResourceList[i].Attributes["Name"].Value;
            uResourceItem.Value = nodeResourceList[i].Attributes["Name"].Value;

            // Only a direct Allow child counts; in add mode uRole is empty, so a box is ticked
            // only if an Allow has an empty Name.
            XmlNode allowNode = nodeResourceList[i].SelectSingleNode("Allow[@Name=" + SiteUserHelper.XPathLiteral(uRole) + "]");

            if (allowNode != null) uResourceItem.Selected = true;
            else uResourceItem.Selected = false;

            ResourceList.Items.Add(uResourceItem);

        }
    }

    protected void ActionButton_Click(object sender, System.EventArgs e)
    {

        // first validate the form 
        bool valid = true;
        // "owner" is reserved in any letter case and is rejected even for delete.
        if (RoleName.Text.Trim().ToLower() == "owner" )
        {
            ErrorMsg.Text = "Please select new role name ";
            valid = false;
        }
        // Delete finds the role by uRole, so an empty name box is allowed for it.
        if (action != "delete")
        {
            if (RoleName.Text.Trim() == "")
            {
                ErrorMsg.Text = "PLease input role name ";
                valid = false;
            }
        }

        string redirectPageURL="";
        string uPageName=Request["Page"].ToString(); 

        if (Request["SiteURL"] != null)
        {
            redirectPageURL=Request["SiteURL"].ToString()+ "?Target=&Page="+uPageName; 
            
        }

		// E.g. SiteName "demo" and Page "home" give "~/demo/home?Preview=true&...&TabSelect=2",
		// which ResolveUrl turns into an application-rooted path; this runs outside the try, so a
		// missing SiteName or Page request value throws here.
		string redirectURL="~/" + Request["SiteName"].ToString() + "/" + Request["Page"].ToString() + "?Preview=true&EditAdmin=true&action=customize&EditMode=customize&TabSelect=2";;

		redirectURL = this.ResolveUrl(redirectURL);

        if (valid)
        {
            try
            {
                XmlNode roleNode = null; 

                if (action == "edit")
                {
                    bool renameRole = false;

                    //first change the user name if any
                    if (uRole != RoleName.Text)
                    {
                        // The new name is checked against every Role in the document, and the
                        // method returns before changing anything if it is taken.
                        roleNode = portletDoc.DocumentElement.SelectSingleNode("//Role[@Name=" + SiteUserHelper.XPathLiteral(RoleName.Text) + "]");
                        if (roleNode != null) {
                            ErrorMsg.Text = "Role already existes , please change new name !";
                            return ;
                        }

                        renameRole = true; 
                    }
                     // Finds the role by its original name; if none exists, roleNode is null, the
                     // next line throws, and the catch shows the message.
                     roleNode = portletDoc.DocumentElement.SelectSingleNode("//Role[@Name=" + SiteUserHelper.XPathLiteral(uRole) + "]");

                    roleNode.Attributes["Name"].Value = RoleName.Text;
                    roleNode.Attributes["Description"].Value = Description.Text;
                    // Active is appended when missing, so the role always ends up with "true" or
                    // "false".
                    if (roleNode.Attributes["Active"] == null)
                        roleNode.Attributes.Append(portletDoc.CreateAttribute("Active"));
                    roleNode.Attributes["Active"].Value = ActiveFlag.Checked.ToString().ToLower();

                    // A rename is carried into the references: the Role attribute of each User
                    // directly under this role, and every Allow in the document with the old name.
                    // EditResourceList then finds those Allow elements under the new name.
                    if (renameRole){
                        XmlNodeList userList = roleNode.SelectNodes("User");

                        for (int i = 0; i < userList.Count; i++)
                        {
                            userList[i].Attributes["Role"].Value = RoleName.Text;
                        }

                        XmlNodeList allowNodeList = portletDoc.DocumentElement.SelectNodes("//Allow[@Name=" + SiteUserHelper.XPathLiteral(uRole) + "]");

                        for (int i = 0; i < allowNodeList.Count; i++)
                            {
                                allowNodeList[i].Attributes["Name"].Value = RoleName.Text;
                            }

                    }


                    ErrorMsg.Text = "Role is updated ! ";


                }
                else if (action == "add")
                {
                    //first make sure we have not already have the Role
                    roleNode = portletDoc.DocumentElement.SelectSingleNode("//Role[@Name=" + SiteUserHelper.XPathLiteral(RoleName.Text) + "]");


                    // Stops without saving when the name already exists anywhere in the document.
                    if (roleNode != null)
                    {
                        ErrorMsg.Text = "Role already existes , please input new one !";
                        return;
                    }

                    //create new role  
                   XmlNode newRole = portletDoc.CreateNode(XmlNodeType.Element,"Role", "");

                   XmlAttribute uName = portletDoc.CreateAttribute("Name");
                   uName.Value = RoleName.Text;
                   newRole.Attributes.Append(uName);

                   XmlAttribute description = portletDoc.CreateAttribute("Description");
                   description.Value = Description.Text;
                   newRole.Attributes.Append(description);

                   XmlAttribute activeAttr = portletDoc.CreateAttribute("Active");
                   activeAttr.Value = ActiveFlag.Checked.ToString().ToLower();
                   newRole.Attributes.Append(activeAttr);



                    XmlNode nodeRoleList = portletDoc.DocumentElement.SelectSingleNode("//RoleList");
                    


                    // With no RoleList element the role is not added, yet EditResourceList still
                    // writes Allow elements for the name and the document is saved.
                    if (nodeRoleList != null)
                    {
                        nodeRoleList.AppendChild(newRole); 
                    }


                    ErrorMsg.Text = "New useris added ! "; 
                }
                else if (action == "delete")
                {
                    // Removing the Role element also removes its User children; its Allow elements
                    // are removed by EditResourceList.
                    roleNode = portletDoc.DocumentElement.SelectSingleNode("//Role[@Name=" + SiteUserHelper.XPathLiteral(uRole) + "]");

                    if (roleNode != null)
                    {

                        // delete role

                        roleNode.ParentNode.RemoveChild(roleNode); 
                           
                    }

                    ErrorMsg.Text = "Roleser is deleted ! "; 

                }


                //now edit role permission
                EditResourceList(); 
            
                

                // One save after all changes; an exception earlier in the try leaves the file
                // untouched.
                portletDoc.Save(SecurityHelper.MapPathInside(uSiteKey, SyririoGlobal.sitesTopURL));

                // Appended to the success text set above, so the link follows whichever action
                // ran.
                ErrorMsg.Text += " ,Please click <a href='" + HttpUtility.HtmlEncode(redirectURL) + "' target='_top' > here to visit </a>";
            }
            catch (Exception ex)
            {
                ErrorMsg.Text = ex.Message;
            }
        }

    }

    
    /// <summary>
    /// Outside delete, each checkbox is matched by index to a Resource. A ticked box gets an Allow
    /// with Action="Edit" for the role if none exists, and an unticked box loses any existing
    /// Allow. Delete removes every Allow under any Resource that names uRole.
    /// </summary>
    private void EditResourceList()
    {
        {
            XmlNodeList nodeResourceList = portletDoc.DocumentElement.SelectNodes("//Site//Resource");

            
            

              if (action != "delete")
               {
                for (int i = 0; i < ResourceList.Items.Count; i++)
                {
                    // Looks up by the name in the box, which after a rename already matches the
                    // Allow elements renamed in ActionButton_Click.
                    XmlNode allowNode = nodeResourceList[i].SelectSingleNode("Allow[@Name=" + SiteUserHelper.XPathLiteral(RoleName.Text) + "]");

                    if (ResourceList.Items[i].Selected)
                    {
                        if (allowNode == null)
                        {
                            XmlNode newAllow=portletDoc.CreateNode(XmlNodeType.Element,"Allow",""); 
                            nodeResourceList[i].AppendChild(newAllow);
                            
                            XmlAttribute uName = newAllow.OwnerDocument.CreateAttribute("Name");
                            uName.Value = RoleName.Text;
                            newAllow.Attributes.Append(uName);

                            XmlAttribute uAction = newAllow.OwnerDocument.CreateAttribute("Action");
                            uAction.Value = "Edit";
                            newAllow.Attributes.Append(uAction);
                        }

                    }
                    else if(allowNode != null)
                    {
                        // if not selection and not null , need to delete the node or change the status as deleted 
                        allowNode.ParentNode.RemoveChild(allowNode);
                        


                    }


                }
               }
               else {
                   // Uses uRole, since the name box may have been changed before Delete was
                   // clicked.
                   XmlNodeList allowNodeList = portletDoc.SelectNodes("//Resource/Allow[@Name=" + SiteUserHelper.XPathLiteral(uRole) + "]");
                   for (int i = 0; i < allowNodeList.Count; i++)
                   {
                       allowNodeList[i].ParentNode.RemoveChild(allowNodeList[i]); 
                   }


               }



        }
    }




    /// <summary>
    /// Sets action before calling the shared handler, so the empty-name check is skipped, the
    /// delete branch runs on uRole, and EditResourceList strips the role's permissions.
    /// </summary>
    protected void DeleteButton_Click(object sender, System.EventArgs e)
    {
        action = "delete";
        ActionButton_Click(sender, e);
        
    }
}
