/*
 * Manages user accounts that are stored as User elements under Role elements in a site's XML file.
 * Page_Load picks the file from the PreviewSiteKey or SiteKey request value, reads the action and
 * Login, and loads the file into portletDoc on every request. On first load, BindUser fills the
 * form from that document. ActionButton_Click validates the form, changes the in-memory document
 * for the chosen action and saves it under uSiteKey. DeleteButton_Click reuses that handler after
 * setting the action to delete. When a user's role changes, the User element is moved under the
 * new Role element.
 */
using System;
using System.Web;
using System.Web.Security;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Web.UI.WebControls.WebParts;
using System.Web.UI.HtmlControls;
using System.Xml;
using PelsaTia;
using PelsaTia.CommonHelper;

public partial class CommonControl_NavigationControl_UserAdmin : System.Web.UI.UserControl
{
    /// <summary>
    /// Site XML path from the request. PreviewSiteKey takes precedence over SiteKey, and the value
    /// stays empty if neither is given.
    /// </summary>
    private string uSiteKey = "";
    /// <summary>
    /// Reloaded from disk in every Page_Load, so the click handlers, which run after Page_Load,
    /// always change a fresh copy.
    /// </summary>
    private XmlDocument portletDoc;

    /// <summary>
    /// Folder part of uSiteKey up to and including the last slash, e.g. "sites/shop/site.xml" gives
    /// "sites/shop/". A key with no slash gives "" because LastIndexOf returns -1.
    /// </summary>
    private string siteURL = "";
    /// <summary>
    /// Either "edit", "add" or "delete". The first two come from the request in Page_Load, and
    /// DeleteButton_Click sets "delete".
    /// </summary>
    private string action = "";
    /// <summary>
    /// Login of the user being edited or deleted. It is empty when adding.
    /// </summary>
    private string uLogin = "";
    protected void Page_Load(object sender, EventArgs e)
    {

       // Request lookups ignore key case, so the differently spelled keys here and below read the
       // same value.
       if (Request["PreviewSiteKey"] != null && Request["PreviewSiteKey"].ToString() != "")
       {
           this.uSiteKey = Request["PreviewsiteKey"].ToString();
       }
       else
       if (Request["SiteKey"] != null && Request["SiteKey"].ToString() != "")
       {
           this.uSiteKey = Request["siteKey"].ToString();
       }
       siteURL = this.uSiteKey.Substring(0, this.uSiteKey.LastIndexOf("/") + 1);
       ErrorMsg.Text = "";

       // Edit needs action=edituser in any case plus a non-empty Login. Adduser needs no Login.
       if (Request["action"] != null && Request["action"].ToString().ToLower() == "edituser" && Request["Login"] != null && Request["Login"].ToString() != "")
        {
            action  = "edit";
            uLogin = Request["Login"].ToString();
        }
        else
            if (Request["action"] != null && Request["action"].ToString().ToLower() == "adduser")
        {
            action  = "add";
            uLogin = "";
        }

        // Loaded before the IsPostBack check so postback handlers also have the document.
        portletDoc = new XmlDocument();
        portletDoc.Load(SecurityHelper.MapPathInside(uSiteKey, SyririoGlobal.sitesTopURL));
        if (!IsPostBack)
        {
            BindUser();
        }
    }

    /// <summary>
    /// Wraps a value as an XPath string literal. Single quotes are used unless the value contains
    /// one, then double quotes. If it has both, concat() is built, e.g. a'b"c becomes concat('a',
    /// "'", 'b"c'). Null is treated as "".
    /// </summary>
    private static string XPathLiteral(string value)
    {
        if (value == null) value = "";
        if (!value.Contains("'"))
            return "'" + value + "'";
        if (!value.Contains("\""))
            return "\"" + value + "\"";
        return "concat('" + value.Replace("'", "', \"'\", '") + "')";
    }

    private void BindUser()
    {
        // The confirm box is hidden for edit because ActionButton_Click compares the two password
        // boxes only when adding.
        if (action == "edit")
            Password2.Visible = false;

        XmlNode userNode = this.portletDoc.DocumentElement.SelectSingleNode("//Site//User[@Login=" + XPathLiteral(uLogin) + "]");
        // The uLogin check stops an empty Login from filling the form even if a User has an empty
        // Login attribute.
        if (userNode != null && uLogin.Trim()!="")
        {
              DeleteButton.Visible = true;
              ActionButton.Text = "Update";
              this.Login.Text = userNode.Attributes["Login"].Value;
              this.Login.Enabled  = false;
              // The box is filled with the stored hash. On save, unchanged text equals the stored
              // value, so the password is not hashed a second time.
              this.Password.Attributes["value"] = userNode.Attributes["Password"].Value;
              this.Password2.Attributes["value"] = userNode.Attributes["Password"].Value;
              this.Mail.Text = userNode.Attributes["Mail"].Value;
              // Active must exist on the element. Any casing of "true" ticks the box.
              if (userNode.Attributes["Active"].Value.ToLower() == "true")
                  this.ActiveFlag.Checked = true;
              else
                  this.ActiveFlag.Checked = false;

              // Editor settings are optional and applied only when present and non-empty. Each
              // stored value has to be one of the list's items.
              if (userNode.Attributes["HTMLEditor"] != null && userNode.Attributes["HTMLEditor"].Value.ToLower() != "")
                  this.HtmlEditorList .SelectedValue = userNode.Attributes["HTMLEditor"].Value ;
              if (userNode.Attributes["ScriptEditor"] != null && userNode.Attributes["ScriptEditor"].Value.ToLower() != "")
                  this.ScriptEditorList.SelectedValue = userNode.Attributes["ScriptEditor"].Value ;
              if (userNode.Attributes["ColorEditor"] != null && userNode.Attributes["ColorEditor"].Value.ToLower() != "")
                  this.ColorEditorList.SelectedValue = userNode.Attributes["ColorEditor"].Value;
              if (userNode.Attributes["ImageEditor"] != null && userNode.Attributes["ImageEditor"].Value.ToLower() != "")
                  this.ImageEditorList.SelectedValue = userNode.Attributes["ImageEditor"].Value;
              if (userNode.Attributes["DefaultEditorMode"] != null && userNode.Attributes["DefaultEditorMode"].Value.ToLower() != "")
                  this.DefaultEditMode.SelectedValue = userNode.Attributes["DefaultEditorMode"].Value;
              
        }
        // Every Role element becomes a list item with its Name as text and value. The edited
        // user's current Role is preselected.
        XmlNodeList roleList = this.portletDoc.DocumentElement.SelectNodes("//Role");
        for (int i = 0; i < roleList.Count; i++)
        {
            ListItem li = new ListItem();
            li.Value = roleList[i].Attributes["Name"].Value;
            li.Text = roleList[i].Attributes["Name"].Value;
            this.UserRoleList.Items.Add(li);
            if (userNode != null && userNode.Attributes["Role"].Value == roleList[i].Attributes["Name"].Value)
            {
                li.Selected = true;
            }
                
        }

        // The role list stays editable only when the signed-in user's Role is "admin", in any
        // case.
        string userID = SiteUserHelper.GetUserID(this.Context);
        XmlNode user = SiteUserHelper.GetSiteUserNode(portletDoc, userID, this.Page.Request.UserHostAddress, Request.Browser.Browser);
        if (user.Attributes["Role"].Value.ToLower() != "admin")
        {
            this.UserRoleList.Enabled  = false;
        }

        //check if user can be deleted
        if (userNode != null && userNode.Attributes["AllowDelete"] !=null && userNode.Attributes["AllowDelete"].Value =="false" )
        {
            // AllowDelete must be exactly "false" to hide the button; other values leave it
            // visible.
            DeleteButton.Visible  = false ;
        }
        
    }

    protected void ActionButton_Click(object sender, EventArgs e)
    {
        bool isValidInput = true;

        // Delete skips validation. For the other actions the first message replaces ErrorMsg and
        // later ones are appended.
        if (action != "delete")
        {
            if (this.Login.Text.Trim() == "")
            {
                ErrorMsg.Text = "PLease input login ";
                isValidInput = false;
            }
            if (this.Password.Text.Trim() == "")
            {
                ErrorMsg.Text += "Please input pasword ";
                isValidInput = false;
            }
            // Only add compares the confirm box, since it is hidden in edit mode.
            if (action == "add" && this.Password.Text.Trim() != this.Password2.Text.Trim())
            {
                ErrorMsg.Text += "Password doesnot match";
                isValidInput = false;
            }
            if (this.UserRoleList.SelectedValue == "")
            {
                ErrorMsg.Text += "PLease select role ";
                isValidInput = false;
            }
        }
        string returnUrl = "";
        string pageName = Request["Page"].ToString();
        if (Request["SiteURL"] != null)
        {
            returnUrl = Request["SiteURL"].ToString() + "?Target=&Page=" + pageName;
        }

        // E.g. SiteName "shop" and Page "home.aspx" give "~/shop/home.aspx?Preview=true&...".
        // ResolveUrl then turns the tilde into the application path.
        string previewURL = "~/" + Request["SiteName"].ToString() + "/" + Request["Page"].ToString() + "?Preview=true&EditAdmin=true&action=customize&EditMode=customize&TabSelect=2";
        previewURL = this.ResolveUrl(previewURL);

        if (isValidInput)
        {
            try
            {
                // Found for every action but used only by edit and add.
                XmlNode roleNode = this.portletDoc.DocumentElement.SelectSingleNode("//Role[@Name=" + XPathLiteral(this.UserRoleList.SelectedValue) + "]");
                if (action == "edit")
                {
                    XmlNode userNode = this.portletDoc.DocumentElement.SelectSingleNode("//User[@Login=" + XPathLiteral(uLogin) + "]");
                    // A differing value means a new password was typed. It is hashed here and also
                    // written to the file named by SiteKey, so that file keeps the same hash when
                    // the page works on the preview file.
                    if (userNode.Attributes["Password"].Value != Password.Text)
                    {
                        userNode.Attributes["Password"].Value = SecurityHelper.GenerateHash(Password.Text);
                        if (Request["siteKey"] != null && Request["siteKey"].ToString() != "")
                        {
                            string siteKey = Request["siteKey"].ToString();

                            // open publish site 
                            XmlDocument siteDoc = new XmlDocument();
                            siteDoc.Load(SecurityHelper.MapPathInside(siteKey, SyririoGlobal.sitesTopURL));


                            XmlNode publishUserNode = siteDoc.DocumentElement.SelectSingleNode("//User[@Login=" + XPathLiteral(uLogin) + "]");
                            if (publishUserNode != null)
                                publishUserNode.Attributes["Password"].Value = SecurityHelper.GenerateHash(Password.Text);

                            // The other file is saved at once, before this document, so it is
                            // written even if later steps throw.
                            siteDoc.Save(Server.MapPath(siteKey));
                        }
                    }
                    userNode.Attributes["Mail"].Value = this.Mail.Text;
                    userNode.Attributes["Active"].Value = this.ActiveFlag.Checked.ToString().ToLower();
                    // A role change moves the user: the clone keeps its attributes and children,
                    // goes under the new Role, and the old element is removed. roleNode must have
                    // been found for this to work.
                    if (userNode.Attributes["Role"].Value != this.UserRoleList.SelectedValue)
                    {
                        XmlNode tempUserNode = userNode.Clone();
                        tempUserNode.Attributes["Role"].Value = this.UserRoleList.SelectedValue;
                        roleNode.AppendChild(tempUserNode);

                        userNode.ParentNode.RemoveChild(userNode);
                        userNode = tempUserNode;
                    }
                    // Runs on the node kept in the document after any move, so editor settings are
                    // not lost with the removed element.
                    AddExtraAttribute(userNode, this.portletDoc);
                    ErrorMsg.Text = "User is updated ! ";
                }
                else
                    if (action == "add")
                    {
                        // Logins are unique across all roles, with a case-sensitive match. A
                        // duplicate returns before anything is saved.
                        XmlNode userNode = this.portletDoc.DocumentElement.SelectSingleNode("//User[@Login=" + XPathLiteral(this.Login.Text) + "]");
                        if (userNode != null)
                        {
                            ErrorMsg.Text = "Login already existes , please input new one !";
                            return;
                        }
                        // If the selected role isn't in the document, no user is added.
                        if (roleNode != null)
                        {
                            // A new user gets Login, hashed Password, Mail, Role and Active only.
                            // Editor attributes are added only when editing.
                            userNode = this.portletDoc.CreateNode(XmlNodeType.Element, "User", "");
                            XmlAttribute loginAttr = this.portletDoc.CreateAttribute("Login");
                            loginAttr.Value = this.Login.Text;
                            userNode.Attributes.Append(loginAttr);

                            XmlAttribute pwdAttr = this.portletDoc.CreateAttribute("Password");
                            pwdAttr.Value = SecurityHelper.GenerateHash(this.Password.Text);
                            userNode.Attributes.Append(pwdAttr);

                            XmlAttribute mailAttr = this.portletDoc.CreateAttribute("Mail");
                            mailAttr.Value = this.Mail.Text;
                            userNode.Attributes.Append(mailAttr);

                            XmlAttribute roleAttr = this.portletDoc.CreateAttribute("Role");
                            roleAttr.Value = this.UserRoleList.SelectedValue;
                            userNode.Attributes.Append(roleAttr);

                            XmlAttribute activeAttr = this.portletDoc.CreateAttribute("Active");
                            activeAttr.Value = this.ActiveFlag.Checked.ToString().ToLower();
                            userNode.Attributes.Append(activeAttr);

                            roleNode.AppendChild(userNode);
                            ErrorMsg.Text = "New useris added ! ";
                        }
                    }
                    else
                        if (action == "delete")
                        {
                            XmlNode userNode = this.portletDoc.DocumentElement.SelectSingleNode("//User[@Login=" + XPathLiteral(uLogin) + "]");
                            if (userNode != null)
                                userNode.ParentNode.RemoveChild(userNode);
                            ErrorMsg.Text = "User is deleted ! ";
                        }
                // Saved for every action that reached this point, after its change.
                this.portletDoc.Save(Server.MapPath(uSiteKey));
                // The URL is attribute-encoded because it goes inside an href in text shown as
                // HTML.
                this.ErrorMsg.Text += " ,Please click <a href='" + HttpUtility.HtmlAttributeEncode(previewURL) + "' target='_top' > here to visit </a>";


            }
            catch (Exception ex)
            {
                // The exception message replaces any status text. If the exception happens before
                // Save, the file is left as it was.
                ErrorMsg.Text = ex.Message;
            }
        }
        
    }
    protected void DeleteButton_Click(object sender, EventArgs e)
    {
        // Setting the action first makes the shared handler skip validation and take the delete
        // branch.
        this.action = "delete";
        this.ActionButton_Click(sender, e);
    }

    /// <summary>
    /// Copies the four editor lists and the default mode onto the user element. If an attribute
    /// exists and the list has a selection, its value is overwritten. Otherwise a new attribute is
    /// appended, and XmlAttributeCollection.Append replaces any existing one of the same name. So
    /// an existing HTMLEditor="X" with an empty selection ends as HTMLEditor="".
    /// </summary>
    protected void AddExtraAttribute(System.Xml.XmlNode userNode, System.Xml.XmlDocument siteDoc)
    {
        XmlAttribute attribute;
        if (userNode.Attributes["HTMLEditor"] != null && this.HtmlEditorList.SelectedValue != "")
        {
            userNode.Attributes["HTMLEditor"].Value = this.HtmlEditorList.SelectedValue; ;
        }
        else
        {
            attribute = siteDoc.CreateAttribute("HTMLEditor");
            attribute.Value = this.HtmlEditorList.SelectedValue;
            userNode.Attributes.Append(attribute);
        }

        if (userNode.Attributes["ScriptEditor"] != null && this.ScriptEditorList.SelectedValue != "")
        {
            userNode.Attributes["ScriptEditor"].Value = this.ScriptEditorList.SelectedValue; ;
        }
        else
        {
            attribute = siteDoc.CreateAttribute("ScriptEditor");
            attribute.Value = this.ScriptEditorList.SelectedValue;
            userNode.Attributes.Append(attribute);
        }

        if (userNode.Attributes["ColorEditor"] != null && this.ColorEditorList.SelectedValue != "")
        {
            userNode.Attributes["ColorEditor"].Value = this.ColorEditorList.SelectedValue; ;
        }
        else
        {
            attribute = siteDoc.CreateAttribute("ColorEditor");
            attribute.Value = this.ColorEditorList.SelectedValue;
            userNode.Attributes.Append(attribute);
        }


        if (userNode.Attributes["ImageEditor"] != null && this.ImageEditorList.SelectedValue != "")
        {
            userNode.Attributes["ImageEditor"].Value = this.ImageEditorList.SelectedValue; ;
        }
        else
        {
            attribute = siteDoc.CreateAttribute("ImageEditor");
            attribute.Value = this.ImageEditorList.SelectedValue;
            userNode.Attributes.Append(attribute);
        }

        // The default mode is always written, even when its selected value is empty.
        if (userNode.Attributes["DefaultEditorMode"] != null)
        {
            userNode.Attributes["DefaultEditorMode"].Value = this.DefaultEditMode.SelectedValue; 
        }
        else
        {
            attribute = siteDoc.CreateAttribute("DefaultEditorMode");
            attribute.Value = this.DefaultEditMode.SelectedValue;
            userNode.Attributes.Append(attribute);
        }


    }

   
    
}
