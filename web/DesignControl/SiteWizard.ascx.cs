/*
 * Creates, edits or deletes a portal site from one form, chosen by the "action" request value.
 * "editsite" rewrites the site's config, "deletesite" flags the site in the portal site list, and
 * anything else copies the template site into a new folder and registers it. Page_Load resolves
 * the site key, loads that config into portletDoc, works out allowAdmin, fills the form on first
 * load, and then renders an editor table and a package update table into UpgradeDiv.
 * BindEditorList reloads portletDoc, so BindSiteConfig must run before it; BindUpdateList appends
 * to the div, so it runs after.
 */
using System;
using System.Configuration;
using System.Web;
using System.Web.Security;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Web.UI.WebControls.WebParts;
using System.Web.UI.HtmlControls;
using System.Xml;
using System.IO;
using System.IO.Compression;
using System.Web.UI.WebControls;
using PelsaTia;
using PelsaTia.CommonHelper;
using NuGet;

public partial class DesignControl_SiteWizard : System.Web.UI.UserControl
{
    #region Page Load Control
    /// <summary>
    /// Read when the control is constructed. If the SitesRootURL key is absent, the indexer gives
    /// null and ToString throws, so the control cannot be created.
    /// </summary>
    private string portalRoot = System.Configuration.ConfigurationManager.AppSettings["SitesRootURL"].ToString();
    private string defaultSiteConfig = "Site.config";
    private string templateSiteName = "Template";
    /// <summary>
    /// The create branch of CreateButton_Click fills this from portalRoot and templateSiteName,
    /// replacing any value set through TemplateSiteLURL.
    /// </summary>
    private string templateStieLocation = "";
    private string siteListURL = "";
    /// <summary>
    /// Combined with portalRoot to locate the file that registers every site, which the create and
    /// delete branches both read.
    /// </summary>
    private string siteListName = "PortalSiteList.config";
    private string editorListURL= "~/TypeLibrary/SharedEditorList.config";
    /// <summary>
    /// These are the default owner login and password prefilled for a new site. BindSiteConfig
    /// switches the password box to single line so the default is visible.
    /// </summary>
    private string defaultSiteID = "admin";
    private string defaultSitePWD = "admin";
    private string uSiteKey="";
    /// <summary>
    /// Recomputed in every Page_Load. It gates the edit and delete branches, skips the captcha and
    /// the mail requirement, and decides between an activation mail and a direct link for a new
    /// site.
    /// </summary>
    private bool allowAdmin = false;
    
   protected System.Web.Profile.DefaultProfile Profile
    {
        get { return (System.Web.Profile.DefaultProfile)Context.Profile; }
    }
    protected System.Web.HttpApplication ApplicationInstance
    {
        get { return Context.ApplicationInstance; }
    }
   /// <summary>
   /// Exposed as a portlet setting. The create branch overwrites templateStieLocation, and also
   /// overwrites portalRoot when SitesRootURL is configured.
   /// </summary>
   [PortletValueRequired("true")]
   [PortletEditable("Display behavior", "true")]
   public string TemplateSiteLURL
   {
       get { return templateStieLocation; }
       set { templateStieLocation = value; }

   }
   [PortletEditable("Display behavior", "true")]
   [PortletValueRequired("true")]
    public string PortalSiteRoot
    {
        get { return portalRoot; }
        set { portalRoot = value; }

    }
    [PortletEditable("Display behavior", "true")]
    [PortletValueRequired("true")]
     public string SiteConfigName
     {
         get { return defaultSiteConfig; }
         set { defaultSiteConfig = value; }

     }
    /// <summary>
    /// Holds the current site's config after Page_Load, then the shared editor list once
    /// BindEditorList reloads it.
    /// </summary>
    XmlDocument portletDoc;
    protected void Page_Load(object sender, EventArgs e)
    {
        // A preview key is used only when its mapped file exists. Otherwise SiteKey is taken, and
        // if neither is given uSiteKey stays empty.
        if (Request["PreviewSiteKey"] != null && Request["PreviewSiteKey"].ToString() != "" && File.Exists(Server.MapPath(Request["PreviewSiteKey"].ToString())))
        {
            uSiteKey = Request["PreviewsiteKey"].ToString();
        }
        else if (Request["SiteKey"] != null && Request["SiteKey"].ToString() != "")
        {
            uSiteKey = Request["siteKey"].ToString();
        }
        // Cleared each request so a message from an earlier postback does not persist. Later steps
        // in Page_Load may set it again.
        ErrorMsg.Text="";
        portletDoc = new XmlDocument();
        portletDoc.Load(Server.MapPath(uSiteKey));

        String userID = SiteUserHelper.GetUserID(Context);
        // Worked out before BindSiteConfig and the click handler, since both branch on it.
        allowAdmin = SiteUserHelper.AllowSiteAdmin(portletDoc, uSiteKey, userID, Request.UserHostAddress);
        if (!IsPostBack)
        {
            // The form is filled from the config only on the first request, so values the user
            // posts back are not overwritten.
            BindSiteConfig();
        }
        // The editor and update tables are rebuilt on every request, postbacks included.
        BindEditorList();
        BindUpdateList();
       
    }
    #endregion
    #region page event
    /// <summary>
    /// For edit or delete, copies the first Site element's attributes into the form. Otherwise it
    /// prepares a blank new-site form with default credentials.
    /// </summary>
    protected void BindSiteConfig()
    {
        if (Request["action"] != null && (Request["action"].ToString() == "editsite" || Request["action"].ToString() == "deletesite"))
        {
            // Delete reuses the same button. CreateButton_Click tells the cases apart by the
            // action value, not by this text.
            CreateButton.Text = Request["action"].ToString() == "deletesite" ? "  Delete  " : "  Update  ";
            ccJoin.Visible = false;
            CheckCaptcha.Visible = false;
            try
            {
                // SelectSingleNode with "//Site" returns the first Site element in document order.
                XmlNode siteNode = portletDoc.DocumentElement.SelectSingleNode("//Site");
                SiteName.Enabled = false;
                // Name, Login, Password, Description and Mail are read without a null check. A
                // missing one throws, the catch shows the message, and the fields after it stay
                // unfilled.
                SiteName.Text = siteNode.Attributes["Name"].Value;
                SiteNameBK.Text = siteNode.Attributes["Name"].Value;
                OwnerID.Text = siteNode.Attributes["Login"].Value;
                // A password-mode TextBox does not render its Text, so the stored value is also
                // set as the value attribute. The posted box then holds the stored hash, which
                // CreateButton_Click compares to decide whether to rehash.
                Password.Attributes["value"] = siteNode.Attributes["Password"].Value;
                Password.Text = siteNode.Attributes["Password"].Value;

                Description.Text = siteNode.Attributes["Description"].Value;

                ContactMail.Text = siteNode.Attributes["Mail"].Value;
                if (siteNode.Attributes["Title"] != null && siteNode.Attributes["Title"].Value != "")
                    SiteTitle.Text = siteNode.Attributes["Title"].Value;
                else
                    SiteTitle.Text = "";
                // Only the exact lowercase "true" checks the box, while ArchivePreview below is
                // compared case-insensitively.
                if (siteNode.Attributes["Active"] != null && siteNode.Attributes["Active"].Value == "true")
                    SiteActiveFlag.Checked = true;
                else
                    SiteActiveFlag.Checked = false;

                if (siteNode.Attributes["ArchivePreview"] != null && siteNode.Attributes["ArchivePreview"].Value.ToLower() == "true")
                    KeepPreviewFlag.Checked = true;
                else
                    KeepPreviewFlag.Checked = false;
                // A stored "0" leaves the box at its markup default.
                if (siteNode.Attributes["PageCacheTime"] != null && siteNode.Attributes["PageCacheTime"].Value!="0")
                    PageCacheTime.Text = siteNode.Attributes["PageCacheTime"].Value;
                if (siteNode.Attributes["SessionTimeout"] != null && siteNode.Attributes["SessionTimeout"].Value !="")
                    SessionTimeout.Text = siteNode.Attributes["SessionTimeout"].Value;

                // ToLower does not change emptiness, so the test only skips empty values. A value
                // that is not among the list's items can make the SelectedValue setter throw,
                // which the catch reports.
                if (siteNode.Attributes["PageCacheClean"] != null && siteNode.Attributes["PageCacheClean"].Value.ToLower() != "")
                    PageCacheClean.SelectedValue = siteNode.Attributes["PageCacheClean"].Value;

                if (siteNode.Attributes["HTMLEditor"] != null && siteNode.Attributes["HTMLEditor"].Value.ToLower() != "")
                    HtmlEditorList.SelectedValue = siteNode.Attributes["HTMLEditor"].Value;
                if (siteNode.Attributes["ScriptEditor"] != null && siteNode.Attributes["ScriptEditor"].Value.ToLower() != "")
                    ScriptEditorList.SelectedValue = siteNode.Attributes["ScriptEditor"].Value;
                if (siteNode.Attributes["ColorEditor"] != null && siteNode.Attributes["ColorEditor"].Value.ToLower() != "")
                    ColorEditorList.SelectedValue = siteNode.Attributes["ColorEditor"].Value;
                if (siteNode.Attributes["ImageEditor"] != null && siteNode.Attributes["ImageEditor"].Value.ToLower() != "")
                    ImageEditorList.SelectedValue = siteNode.Attributes["ImageEditor"].Value;
            }
            catch (Exception ex)
            {
                ErrorMsg.Text=ex.Message;
            }


        }
        else
        {
            // For a new site, the cache, security and banned-IP sections are hidden, and the site
            // starts inactive with the box locked.
            CacheDiv.Visible = false;
            SecurityDiv.Visible = false;
            BanIPDiv.Visible = false;
            SiteActiveFlag.Checked = false;
            SiteActiveFlag.Enabled = false;

            Password.TextMode = TextBoxMode.SingleLine;
            OwnerID.Text = defaultSiteID;
            Password.Text = defaultSitePWD;
            // Admins create the site already active and need no captcha. The box stays disabled so
            // the value cannot be changed.
            if (allowAdmin)
            {
                ccJoin.Visible = false;
                CheckCaptcha.Visible = false;
                SiteActiveFlag.Checked = true;
                SiteActiveFlag.Enabled = false;
            }
        }
    }
    // Bind the editor list
    private void BindEditorList()
    {
        try
        {
            // This replaces the site document loaded in Page_Load, so anything reading portletDoc
            // afterwards sees the editor list.
            portletDoc.Load(Server.MapPath(editorListURL));
            XmlNodeList editorList = portletDoc.SelectNodes("//Editor");
            string upgradeHtml = "<table id='UpfradeTable' class='SiteWizard' cellspacing='10' cellpadding='3'>    \r\n" +
                    "                    <tr style='height:20px;background:#E3EFFD;font-weight:bold;'>\r\n" +
                    "                    <td align='center' style='width:90px;vertical-align: middle;'>&nbsp;Name</td>\r\n" +
                    "                    <td align='center' style='width:400px;vertical-align: middle;'>&nbsp;Download URL</td>\r\n" +
                    "                    <td align='center'>&nbsp;Install</td>\r\n" +
                    "                    <td align='center'>&nbsp;Status</td>\r\n" +
                    "                    <td align='center'>&nbsp;Rollback</td>\r\n" +
                    "                    <td align='center'>&nbsp;Update Date</td>\r\n" +
                    "                    </tr>";
            // Builds one row per Editor element. Name, WebSite, Download, InstallTo, Enabled and
            // UpdatedDate are all required. A missing one throws to the empty catch, so no editor
            // table is shown at all.
            for (int i = 0; i < editorList.Count; i++)
            {

                upgradeHtml += "<tr>";
                upgradeHtml += "<td style='height:45px;'><a href='" + editorList[i].Attributes["WebSite"].Value + "' style='text-decoration:none;color:#4C1686;'target='_new'>" +
                    editorList[i].Attributes["Name"].Value + "</a></td>";
                // The input id is the editor name plus "_url", e.g. "Foo_url". The status cell
                // below uses "_status" the same way.
                upgradeHtml += "<td><input type='text' style='width:400px' id='" + editorList[i].Attributes["Name"].Value + "_url' value='" + editorList[i].Attributes["Download"].Value + "'></td>";
                string installedStatus = "Installed";
                string installPath = Server.MapPath(editorList[i].Attributes["InstallTo"].Value);
                // Status becomes "To be install" when the mapped InstallTo folder does not exist.
                if (!Directory.Exists(installPath) || Directory.GetFiles(installPath) == null) installedStatus = "To be install";
                // Enabled is compared case-insensitively. Disabled editors get empty action cells
                // and a grey "Disabled" status.
                if (editorList[i].Attributes["Enabled"].Value.ToLower() == "true")
                {
                    // Both buttons carry the editor name in an Editor attribute and are told apart
                    // by the class DownloadEditor or RollbackEditor.
                    upgradeHtml += "<td style='text-align:center;' ><input type='button' class='DownloadEditor' title='download from defined url' value= ' Download ' Editor='" + editorList[i].Attributes["Name"].Value + "'></td>";
                    upgradeHtml += "<td style='color:#299152' id='" + editorList[i].Attributes["Name"].Value + "_status'>" + installedStatus + "</td>";
                    upgradeHtml += "<td style='text-align:center;' ><input type='button' class='RollbackEditor' value= ' Rollback ' title='Roll back to previous version' Editor='" + editorList[i].Attributes["Name"].Value + "'></td>";
                }
                else
                {
                    upgradeHtml += "<td style='text-align:center;' >&nbsp;</td>";
                    upgradeHtml += "<td style='color:#999999' id='" + editorList[i].Attributes["Name"].Value + "_status'>Disabled</td>";
                    upgradeHtml += "<td style='text-align:center;' >&nbsp;</td>";

                }

                upgradeHtml += "<td>" + editorList[i].Attributes["UpdatedDate"].Value + "</td>";
                upgradeHtml += "</tr>";
            }
            upgradeHtml += "</table>";
            // Assigned rather than appended, so the table appears once per request. BindUpdateList
            // then appends its own table after it.
            UpgradeDiv.InnerHtml = upgradeHtml;
        }
        catch (Exception ex1)
        {

        }
    }
    /// <summary>
    /// Validates the form, then edits, deletes or creates a site according to the action request
    /// value. Validation errors collect in ErrorMsg, each followed by "&lt;br&gt;".
    /// </summary>
    protected void CreateButton_Click(object sender, EventArgs e)
    {

        string newSiteId = "";
        newSiteId = SiteName.Text.Trim();
        ErrorMsg.Text = "";


        bool validateFlag = true;
        if (SiteName.Text.Trim() == "")
        {
            ErrorMsg.Text = "Please input site name !<br>";
            validateFlag = false;
        }


        // Captcha is required unless the action is editing or the user is a site admin. For
        // "deletesite" a non-admin is still checked, but the delete branch also requires
        // allowAdmin.
        if ((Request["action"] == null || Request["action"].ToString() != "editsite") && !allowAdmin)
        {
            ccJoin.ValidateCaptcha(CheckCaptcha.Text);
            if (!ccJoin.UserValidated)
            {
                ErrorMsg.Text += "Please input correct captcha !<br>";
                validateFlag = false;
            }
        }


        if (Request["action"] != null && Request["action"].ToString() == "editsite")
        {
            // If validation fails or the user is not an admin, nothing is written and only
            // validation messages, if any, are shown.
            if (validateFlag && allowAdmin)
            {
                try
                {
                    // Reloaded from disk because portletDoc now holds the editor list.
                    XmlDocument siteDoc = new XmlDocument();
                    siteDoc.Load(Server.MapPath(uSiteKey));
                    XmlNode siteNode = siteDoc.DocumentElement.SelectSingleNode("//Site");
                    string userId = SiteUserHelper.GetUserID(this.Context);
                    XmlNode userNode = SiteUserHelper.GetSiteUserNode(siteDoc, userId, this.Page.Request.UserHostAddress, Request.Browser.Browser);
                    siteNode.Attributes["Name"].Value = SiteName.Text.Trim();
                    siteNode.Attributes["Login"].Value = OwnerID.Text.Trim();
                    // The box still holds the stored hash unless the user typed a new password, so
                    // only a changed value is hashed. For example, an untouched box keeps the hash
                    // as is, while a typed "newpass" is stored as GenerateHash("newpass").
                    if (siteNode.Attributes["Password"].Value != Password.Text)
                        siteNode.Attributes["Password"].Value = SecurityHelper.GenerateHash(Password.Text.Trim());
                    siteNode.Attributes["Mail"].Value = ContactMail.Text.Trim();
                    siteNode.Attributes["Description"].Value = Description.Text.Trim();
                    // Active and Title may be absent from the Site node, so they are created when
                    // missing. Active is stored as "true" or "false".
                    if (siteNode.Attributes["Active"] != null)
                    {
                        siteNode.Attributes["Active"].Value = SiteActiveFlag.Checked.ToString().ToLower();
                    }
                    else
                    {
                        XmlAttribute xa = siteDoc.CreateAttribute("Active");
                        xa.Value = SiteActiveFlag.Checked.ToString().ToLower();
                        siteNode.Attributes.Append(xa);
                    }
                    if (siteNode.Attributes["Title"] != null)
                    {
                        siteNode.Attributes["Title"].Value = SiteTitle.Text.Trim();
                    }
                    else
                    {
                        XmlAttribute xa = siteDoc.CreateAttribute("Title");
                        xa.Value = SiteTitle.Text.Trim();
                        siteNode.Attributes.Append(xa);
                    }
                    
                    AddExtraAttribute(siteNode, siteDoc);
                    // Overwrites the same file the site key points to.
                    siteDoc.Save(Server.MapPath(uSiteKey));
                    string sitePostURL = "~/" + newSiteId;
                    // Request["Page"] must be present. If it is null, ToString throws after the
                    // save, so the config is already updated when the catch shows the message.
                    string newUrl = "~/" + newSiteId + "/"+Request["Page"].ToString()+"?Preview=true&EditAdmin=true&action=customize&EditMode=customize";
                    NewSiteLink.NavigateUrl = newUrl;
                    NewSiteLink.Text = "Site configuration has been updated , please click to continue : " + SiteName.Text;
                    NewSiteLink.Visible = true;
                }
                catch (Exception ex)
                {
                    ErrorMsg.Text= ex.Message;
                }
            }
        }
        else if (Request["action"] != null && Request["action"].ToString() == "deletesite")
        {
            // mark the site deleted in the site list, as the site list's own delete does
            if (validateFlag && allowAdmin)
            {
                // No try block surrounds this branch, so a missing file or attribute throws out of
                // the handler.
                XmlDocument siteDoc = new XmlDocument();
                siteDoc.Load(Server.MapPath(uSiteKey));
                XmlDocument siteListDoc = new XmlDocument();
                siteListDoc.Load(Server.MapPath(portalRoot + siteListName));
                // The site is matched in the list by the Name attribute of the config's root
                // element, quoted by XPathLiteral.
                XmlNode listNode = siteListDoc.SelectSingleNode("//Site[@Name=" + SiteUserHelper.XPathLiteral(siteDoc.DocumentElement.Attributes["Name"].Value) + "]");
                // Deletion is refused when no entry matches or when its AllowDelete is "false" in
                // any case. Any other value, or no attribute, allows it.
                if (listNode != null && (listNode.Attributes["AllowDelete"] == null || listNode.Attributes["AllowDelete"].Value.ToLower() != "false"))
                {
                    PageHelper.CreateAttribute(siteListDoc, listNode, "Status", "Deleted");
                    // Only the site list is written. The site's folder and config file stay on
                    // disk.
                    siteListDoc.Save(Server.MapPath(portalRoot + siteListName));
                    ErrorMsg.Text = "Site has been deleted : " + listNode.Attributes["Name"].Value;
                    CreateButton.Enabled = false;
                }
                else
                    ErrorMsg.Text = "This site can not be deleted !<br>";
            }
        }
        else
        {
            try
            {
                // When configured, this setting replaces any value given through PortalSiteRoot
                // before the paths below are built.
                if (ConfigurationManager.AppSettings["SitesRootURL"] != null)
                {
                    portalRoot = ConfigurationManager.AppSettings["SitesRootURL"].ToString();

                }
                // For example, portalRoot "~/Sites/" gives the template "~/Sites/Template" and the
                // site list "~/Sites/PortalSiteList.config".
                templateStieLocation = portalRoot + templateSiteName;
                siteListURL = portalRoot + siteListName; //holding all the sites current registed in the portal site

                // Rejects names that resolve outside the sites root or to the root itself, such as
                // "..\x" or an empty name.
                if (!IsInsideSitesRoot(newSiteId))
                {
                    ErrorMsg.Text += "Site name is not valid , please give site a new name !<br>";
                    validateFlag = false;
                }

                // A non-empty result means the name is already registered in the site list.
                string siteConfigInfo = SitePublishHelper.GetSiteConfiguration(Server.MapPath(siteListURL), newSiteId);
                if (siteConfigInfo != "")
                {
                    ErrorMsg.Text += "Same Site already existed , please give site a new name !<br>";
                    validateFlag = false;
                }
                // The folder check runs only while validation still passes, so a duplicate
                // registration is not also reported as a duplicate folder.
                if (validateFlag && Directory.Exists(Server.MapPath(portalRoot + newSiteId)))
                {
                    ErrorMsg.Text += "Same Site Folder already existed , please give site a new name !<br>";
                    validateFlag = false;
                }
                // Admins may create a site without an owner mail address. Everyone else must give
                // one, and non-admin sites are activated by mail.
                if (ContactMail.Text.Trim() == "" && !allowAdmin)
                {
                    ErrorMsg.Text += "Please input owner mailbox !<br>";
                    validateFlag = false;
                }
                if (validateFlag)
                {
                    string mailAddr = ContactMail.Text.Trim();
                    ErrorMsg.Text = "";
                    string destFolder = Server.MapPath(portalRoot + newSiteId);
                    string templateFolder = Server.MapPath(templateStieLocation);
                    // Copies the template folder into the new site folder, passing both the
                    // template name and the new name to CopyPortletSite.
                    SitePublishHelper.CopyPortletSite(templateFolder, destFolder, templateSiteName, newSiteId, true, false);
                    XmlDocument siteDoc = new XmlDocument();
                    // For example, with portalRoot "~/Sites/" and newSiteId "shop", the copied
                    // "~/Sites/shop/Site.config" is edited and then renamed to
                    // "~/Sites/shop/Siteshop.config".
                    string siteConfigURL = portalRoot + newSiteId + "/Site" + newSiteId + ".config";
                    string newSiteURL = portalRoot + newSiteId + "/" + defaultSiteConfig;
                    siteDoc.Load(Server.MapPath(newSiteURL));
                    XmlNode siteNode = siteDoc.SelectSingleNode("//Site");
                    // Only the first User with Role "Admin" under Site gets the owner's login and
                    // hash. A template without such a user keeps just the Site credentials.
                    XmlNode userNode = siteDoc.SelectSingleNode("//Site//User[@Role='Admin']");
                    siteNode.Attributes["Name"].Value = SiteName.Text.Trim();
                    siteNode.Attributes["Login"].Value = OwnerID.Text.Trim();
                    // Always hashed here, since the form holds a plain-text password for a new
                    // site.
                    siteNode.Attributes["Password"].Value = SecurityHelper.GenerateHash(Password.Text.Trim());
                    if (userNode != null)
                    {
                        userNode.Attributes["Login"].Value = OwnerID.Text.Trim();
                        userNode.Attributes["Password"].Value = SecurityHelper.GenerateHash(Password.Text.Trim());
                    }
                    siteNode.Attributes["Mail"].Value = ContactMail.Text.Trim();
                    siteNode.Attributes["Description"].Value = Description.Text.Trim();
                    if (siteNode.Attributes["Active"] != null)
                    {
                        siteNode.Attributes["Active"].Value = SiteActiveFlag.Checked.ToString().ToLower();
                    }
                    else
                    {
                        XmlAttribute xa = siteDoc.CreateAttribute("Active");
                        xa.Value = SiteActiveFlag.Checked.ToString().ToLower();
                        siteNode.Attributes.Append(xa);
                    }
                    if (siteNode.Attributes["Title"] != null)
                    {
                        siteNode.Attributes["Title"].Value = SiteTitle.Text.Trim();
                    }
                    else
                    {
                        XmlAttribute xa = siteDoc.CreateAttribute("Title");
                        xa.Value = SiteTitle.Text.Trim();
                        siteNode.Attributes.Append(xa);
                    }

                    AddExtraAttribute(siteNode, siteDoc);

                    siteDoc.Save(Server.MapPath(newSiteURL));
                    // The edited file is saved under the default name first, then renamed.
                    // File.Move throws if the target already exists, and the catch then removes
                    // the new folder.
                    File.Move(Server.MapPath(newSiteURL), Server.MapPath(siteConfigURL));
                    // Registers the new site and its mail address in the site list. A false result
                    // skips both the mail and the link.
                    bool addStatus = SitePublishHelper.AddSiteConfiguration(Server.MapPath(siteListURL), siteConfigURL, newSiteId, mailAddr);
                    string sitePostURL = "~/" + newSiteId;
                    if (addStatus && !allowAdmin)
                    {
                        try
                        {
                            string fromEmail = "notice@mailer.example";
                            string toEmail = ContactMail.Text;
                            string mailBody = "";
                            string siteRegistUrl="";
                            string mailServer="";
                            try
                            {
                                // A missing key gives null rather than an exception. "localhost"
                                // is used only if reading the setting throws.
                                mailServer = System.Web.Configuration.WebConfigurationManager.AppSettings["MailServer"];
                            }
                            catch (Exception ex1)
                            {
                                mailServer = "localhost";
                                ErrorMsg.Text = "get mail error  !<br>";
                            }
                            if (Request.Url.Port != 80)
                            {
                                siteRegistUrl = "http://" + Request.Url.Host + ":" + Request.Url.Port + "/" + newSiteId + "?Activation=" + Server.UrlEncode(siteNode.Attributes["Password"].Value);
                            }
                            else
                            {
                                siteRegistUrl = "http://" + Request.Url.Host + "/" + newSiteId + "?Activation=" + Server.UrlEncode(siteNode.Attributes["Password"].Value);
                            }
                            // The login link always includes the port, even 80.
                            string siteLogInUrl = "http://" + Request.Url.Host + ":" + Request.Url.Port + "/" + newSiteId + "/Login";
                            mailBody = "Thank you to register in AlviLor ! <br> "
                                + "New Site has been created , please click the link to activate it :"
                                + "<a target='_new' href='" + siteRegistUrl + "'>"
                                + SiteName.Text + "</a><br><br>";
                            mailBody += "Admin login link is <a target='_new' href='" + siteLogInUrl + "'>Admin</a><br><br>";
                            MailHelper.SendMail(mailServer, fromEmail, toEmail, "New Site Notice",
                               mailBody, "");
                            ErrorMsg.Text = "You will recevie a notice mail shortly and please follow it to activate your site  ! ";

                            // The button is disabled only after a successful send. A send failure
                            // leaves it enabled and reports the error instead.
                            CreateButton.Enabled = false;
                        }
                        catch (Exception ex1)
                        {
                            ErrorMsg.Text = "Error happend when send notice mail:" + ex1.Message + "<br>";
                        }
                    }
                    else if (addStatus && allowAdmin)
                    {
                        // Admin-created sites are already active, so they get a direct link
                        // instead of a mail.
                        sitePostURL = "~/" + newSiteId;
                        NewSiteLink.NavigateUrl = sitePostURL;
                        NewSiteLink.Text = "Site has been created  , please click the link to visit : " + SiteName.Text;
                        NewSiteLink.Visible = true;
                    }


                }

            }
            catch (Exception e2)
            {

                // Any failure shows its message and removes the new site's folder recursively.
                // IsInsideSitesRoot limits that delete to a folder strictly below the sites root.
                ErrorMsg.Text = e2.Message;
                if (IsInsideSitesRoot(newSiteId))
                    Directory.Delete(Server.MapPath(portalRoot + newSiteId), true);
            }
            finally
            {

            }

        }
       
    }
    /// <summary>
    /// Maps the root and the candidate to full paths and requires the candidate to lie strictly
    /// below the root. The comparison ignores case.
    /// </summary>
    private bool IsInsideSitesRoot(string siteId)
    {
        // The trailing separator keeps a sibling from matching the root. For example, with root
        // "C:\app\Sites\", the candidate "C:\app\Sites\shop" passes, while "C:\app\Sites2\shop"
        // and "C:\app\Sites" fail.
        string rootPath = Path.GetFullPath(Server.MapPath(portalRoot)).TrimEnd(Path.DirectorySeparatorChar, Path.AltDirectorySeparatorChar) + Path.DirectorySeparatorChar;
        string sitePath = Path.GetFullPath(Server.MapPath(portalRoot + siteId));
        return sitePath.Length > rootPath.Length && sitePath.StartsWith(rootPath, StringComparison.OrdinalIgnoreCase);
    }
    /// <summary>
    /// Writes the editor choices, preview flag, cache and session settings and a visit stamp onto
    /// the Site node, creating each attribute when it is missing. Both the edit and create branches
    /// call it just before saving.
    /// </summary>
    protected void AddExtraAttribute(XmlNode siteNode, XmlDocument siteDoc)
    {
        // Add extra attribute
         if (siteNode.Attributes["HTMLEditor"] != null)
         {
             siteNode.Attributes["HTMLEditor"].Value = HtmlEditorList.SelectedValue;
         }
         else
         {
             XmlAttribute xa = siteDoc.CreateAttribute("HTMLEditor");
             xa.Value = HtmlEditorList.SelectedValue;
             siteNode.Attributes.Append(xa);
         }
         if (siteNode.Attributes["ScriptEditor"] != null)
         {
             siteNode.Attributes["ScriptEditor"].Value = ScriptEditorList.SelectedValue;
         }
         else
         {
             XmlAttribute xa = siteDoc.CreateAttribute("ScriptEditor");
             xa.Value = ScriptEditorList.SelectedValue;
             siteNode.Attributes.Append(xa);
         }
         if (siteNode.Attributes["ColorEditor"] != null)
         {
             siteNode.Attributes["ColorEditor"].Value = ColorEditorList.SelectedValue;
         }
         else
         {
             XmlAttribute xa = siteDoc.CreateAttribute("ColorEditor");
             xa.Value = ColorEditorList.SelectedValue;
             siteNode.Attributes.Append(xa);
         }
         if (siteNode.Attributes["ImageEditor"] != null)
         {
             siteNode.Attributes["ImageEditor"].Value = ImageEditorList.SelectedValue;
         }
         else
         {
             XmlAttribute xa = siteDoc.CreateAttribute("ImageEditor");
             xa.Value = ImageEditorList.SelectedValue;
             siteNode.Attributes.Append(xa);
         }
         if (siteNode.Attributes["ArchivePreview"] != null)
         {
             siteNode.Attributes["ArchivePreview"].Value = KeepPreviewFlag.Checked.ToString().ToLower();
         }
         else
         {
             XmlAttribute xa = siteDoc.CreateAttribute("ArchivePreview");
             xa.Value = KeepPreviewFlag.Checked.ToString().ToLower();
             siteNode.Attributes.Append(xa);
         }
         if (siteNode.Attributes["PageCacheTime"] != null)
         {
             siteNode.Attributes["PageCacheTime"].Value = PageCacheTime.Text;
         }
         else
         {
             XmlAttribute xa = siteDoc.CreateAttribute("PageCacheTime");
             xa.Value = PageCacheTime.Text;
             siteNode.Attributes.Append(xa);
         }
         if (siteNode.Attributes["SessionTimeout"] != null)
         {
             // An existing timeout is kept only when it is a whole number of at least 5. For
             // example, "3" or "abc" becomes "5", while "20" stays "20".
             if(int.TryParse(SessionTimeout.Text, out int sessionTimeout) && sessionTimeout>=5)
                siteNode.Attributes["SessionTimeout"].Value = SessionTimeout.Text;
             else
                 siteNode.Attributes["SessionTimeout"].Value = "5";

         }
         else
         {
             XmlAttribute xa = siteDoc.CreateAttribute("SessionTimeout");
             xa.Value = SessionTimeout.Text;
             siteNode.Attributes.Append(xa);
         }
         if (siteNode.Attributes["VisitDateTime"] != null)
         {


             // Stored as a Windows file time, a count of 100-nanosecond ticks written as a decimal
             // string. It is refreshed on every save.
             siteNode.Attributes["VisitDateTime"].Value = DateTime.Now.ToFileTime().ToString();

         }
         else
         {
             XmlAttribute xa = siteDoc.CreateAttribute("VisitDateTime");
             xa.Value = DateTime.Now.ToFileTime().ToString();
             siteNode.Attributes.Append(xa);
         }

         if (siteNode.Attributes["PageCacheClean"] != null)
         {
             siteNode.Attributes["PageCacheClean"].Value = PageCacheClean.SelectedValue;
         }
         else
         {
             XmlAttribute xa = siteDoc.CreateAttribute("PageCacheClean");
             xa.Value = PageCacheClean.SelectedValue;
             siteNode.Attributes.Append(xa);
         }
    }
    #endregion

    protected void CancelButton_Click(object sender, EventArgs e)
    {
        // Leaves for the application root without saving anything.
        Response.Redirect("~/");
    }

    #region nuget
    /// <summary>
    /// Lists package versions for this edition from the configured NuGet source and marks any
    /// version that differs from the installed one with an Update button. The table is appended to
    /// UpgradeDiv.
    /// </summary>
    private void BindUpdateList()
    {
        string sourceUrl = "";
        // Without an application SourceName, the client is given an empty source string.
        if (Application["SourceName"] != null && Application["SourceName"].ToString() != "")
        {
            sourceUrl = Application["SourceName"].ToString();
          
        }
        try
        {
            NuGetWebClient nuget = new NuGetWebClient(sourceUrl);
            int TotalCount = 0;
            PelsaTia.CommonHelper.NuGetWebClient.View view = PelsaTia.CommonHelper.NuGetWebClient.View.Last_;
            string upgradeHtml = "<table id='UpfradeTable' class='SiteWizard' cellspacing='1' cellpadding='3'>    \r\n" +
                    "                    <thead> \r\n" +
                    "                    <tr style='height:20px;font-weight:bold;'>\r\n" +
                    "                    <th width='150' valign='middle'>&nbsp;Name</th>\r\n" +
                    "                    <th width='400' valign='middle'>&nbsp;Description</th>\r\n" +
                    "                    <th width='100' valign='middle'>&nbsp;Action</th>\r\n" +
                    "                    <th width='100' valign='middle'>&nbsp;Status</th>\r\n" +
                    "                    <th width='100' valign='middle'>&nbsp;Version</th>\r\n" +
                    "                    </tr></thead><tbody>";
            string TargetName = "";
            // Without an edition name, the method stops before building any rows, leaving only the
            // editor table.
            if (Application["AlviLor_Edition"] != null&&Application["AlviLor_Edition"].ToString().Trim()!="")
                    TargetName = Application["AlviLor_Edition"].ToString();
            else
            {
                ErrorMsg.Text = "<br><b>&nbsp;&nbsp;Can not identify alvilor edition</b><br>";
                return;
            }
            string currentVersionUrl = "~/App_Data/Admin/AlviLorMainfest.config";
            string currVersionPath = Server.MapPath(currentVersionUrl);
            string currentVersion = "";
            // The manifest file must exist. Otherwise reading it throws, and the catch shows that
            // message instead of the table.
            currentVersion = File.ReadAllText(currVersionPath).Trim();
            IPackage InstalledPackage = nuget.GetInstalledPackage(TargetName);
            
            // An installed package's version takes precedence over the manifest and is written
            // back, so the file holds the last known version.
            if (InstalledPackage != null)
            {
                currentVersion = InstalledPackage.Version.ToString();

                File.WriteAllText(currVersionPath, currentVersion);
            }
            var packages = nuget.GetPackageList(view, TargetName, out TotalCount);
            foreach (var package in packages)
            {
                // A failure for one package is swallowed, so the remaining packages are still
                // listed.
                try
                {
                    upgradeHtml += "<tr style='border-bottom:1px solid #999999;'>";
                    upgradeHtml += "<td style='height:45px;'>" + package.Title + "<br><br>" +
                    "<a href='" + package.ProjectUrl + "' style='text-decoration:none;color:#4C1686;'target='_new'>" +
                        package.ProjectUrl + "</a><br><br></td>";
                    upgradeHtml += "<td>" + package.Description + "</td>";
                    string installedStatus = "Installed";
                    string actionName = "Install";
                    string actionButton = "Install";
                    // Compares against the installed package version when there is one, otherwise
                    // compares as strings with the manifest text. For example, installed 2.1.0 and
                    // listed 2.2.0 gives "New version" with an Update button, while the installed
                    // version itself gets empty cells.
                    if ((InstalledPackage == null && package.Version.ToString() != currentVersion) || (InstalledPackage != null && package.Version != InstalledPackage.Version))
                    {
                        installedStatus = "New version";
                        actionName = "UpdateEditor";
                        actionButton = "Update";
                        // The button carries the source, version and package id, and its id is the
                        // package id plus "_control".
                        upgradeHtml += "<td style='text-align:center;' ><input type='button' source='"
                            + sourceUrl + "' id='" + package.Id + "_control' version='" + package.Version +
                            "' class='" + actionName + "' title='' value= '" + actionButton + "' Editor='" + package.Id + "'></td>";
                    }
                    else
                    {
                        installedStatus = "";
                        actionName = "";
                        actionButton = "";
                        upgradeHtml += "<td style='text-align:center;' ></td>";
                    }


                    upgradeHtml += "<td style='color:#299152' id='" + package.Id + "_status'>" + installedStatus + "</td>";

                    upgradeHtml += "<td >" + package.Version + "</td>";
                    upgradeHtml += "</tr>";
                }
                catch (Exception ex1)
                {

                }
            }
            upgradeHtml += "</tbody></table>";
            // Replaces any message set earlier in Page_Load. A click handler runs after Page_Load
            // and can replace it in turn.
            ErrorMsg.Text = "<br><b>&nbsp;&nbsp;Current version : "+ currentVersion+"</b><br>"  ;
            // Appended after the editor table that BindEditorList assigned.
            UpgradeDiv.InnerHtml += upgradeHtml;
        }
        catch (Exception ex)
        {
            ErrorMsg.Text = ex.Message;
        }
    }
    #endregion
}
