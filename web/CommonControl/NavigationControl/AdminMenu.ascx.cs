/*
 * Renders the site admin toolbar. It reads site, page and view keys from the query string, checks
 * the preview site's XML config to decide whether the current role may see the admin panel, and
 * wires the edit-mode dropdown and the edit, preview, publish and profile buttons to URLs that
 * reload the same page with flags such as Preview, EditAdmin, EditMode and action. Page_Load fills
 * the fields first, and AdminMenuBindData, CheckUserPermission and the click handlers all depend
 * on those fields. On first load the preview site config is copied from production if it is
 * missing, and the preview page view may be regenerated. The preview button writes client-sent
 * portlet positions and removals into the preview XML files before redirecting.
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
using CommonHelper = PelsaTia.CommonHelper;

public partial class SiteAdminMenu : System.Web.UI.UserControl
{

    /// <summary>
    /// Raw request path with the query string cut off; it is the base for the login button's
    /// postback URL.
    /// </summary>
    private String targetURL = "";
    private String redirectURL = "";
    /// <summary>
    /// The SiteKey query value as given; protected, so the control's markup can also reach it.
    /// </summary>
    protected String siteURL = "";
    private String previewView = "";

    /// <summary>
    /// The Page query value. It is used to build every self-referencing URL; when absent it stays
    /// empty, so those URLs end in "/".
    /// </summary>
    private String pagekey = "";
    /// <summary>
    /// Physical path mapped from ViewConfig; viewURL below keeps the virtual form.
    /// </summary>
    private String view = "";
    private String viewURL = "";

    /// <summary>
    /// Virtual path of the preview page view. It starts as PreviewViewConfig, may be replaced by
    /// PreparePreviewContent, and is the file SavePortletPosition edits.
    /// </summary>
    private String previewURL = "";
    private String userRole = "";

    /// <summary>
    /// Set from the site's ArchivePreview attribute in AdminMenuBindData and passed on as the
    /// restore flag to PreparePreviewContent.
    /// </summary>
    private Boolean keepPreviewPage = false;

    /// <summary>
    /// Virtual path of the preview site config XML. It is loaded by the permission check, the menu
    /// binding and the portlet removal.
    /// </summary>
    private string previewSiteURL = "";
    /// <summary>
    /// Same SiteKey value as siteURL. It is the source that gets copied to the preview config and
    /// the target of publishing.
    /// </summary>
    private string prodSiteURL = "";
    private string siteName = "";
    /// <summary>
    /// Derived name of the preview site, e.g. "Shop" becomes "Shop_Preview".
    /// </summary>
    private string previewSiteName = "";
    private string previewSitePath = "";
    private string siteRootPath = "";
    /// <summary>
    /// EditMode query value. It is handed to the client-side SetDesignMode call.
    /// </summary>
    private string selectedEditMode = "";

    /// <summary>
    /// Write-only. CheckUserPermission reads it during first-load Page_Load, so the host must
    /// assign it before the control loads.
    /// </summary>
    public string UserRole
    {
        set
        {
            this.userRole = value;
        }
    }

    protected void Page_Load(object sender, EventArgs e)
    {
        //Set current page key
        if (Request["Page"] != null) pagekey = Request["Page"].ToString();

        // Keeps only the path, e.g. "/app/Shop/Home?Page=Home" becomes "/app/Shop/Home".
        if (Request.RawUrl.IndexOf("?") == -1)
            targetURL = Request.RawUrl;
        else
            targetURL = Request.RawUrl.Substring(0, Request.RawUrl.IndexOf("?"));

        redirectURL = Request.RawUrl;

        if (Request["SiteKey"] != null && Request["SiteKey"].ToString() != null)
        {
            this.siteURL = Request["SiteKey"];
        }

        if (Request["ViewConfig"] != null)
        {
            // view holds the physical file path and viewURL the virtual one given in the request.
            this.view = Server.MapPath(Request["ViewConfig"].ToString());
            viewURL = Request["ViewConfig"].ToString();
        }

        // The portal panel gets the page before its config path is set below.
        this.PortalControlPanel.WebPage = this.Page;

        if (Request["PreviewViewConfig"] != null)
        {
            this.previewURL = Request["PreviewViewConfig"].ToString();
        }
        // A preview view config takes priority, so the panel works on the preview copy whenever
        // one is named; otherwise it falls back to the ViewConfig file.
        if (this.previewURL != "")
            this.PortalControlPanel.PortletConfigurePath = Server.MapPath(previewURL);
        else
        {
            PortalControlPanel.PortletConfigurePath = view;
        }

        if (Request["PreviewSiteKey"] != null && Request["PreviewSiteKey"].ToString() != null)
        {
            this.previewSiteURL = Request["PreviewSiteKey"].ToString();
        }

        if (Request["SiteKey"] != null && Request["SiteKey"].ToString() != null)
        {
            this.prodSiteURL = Request["SiteKey"].ToString();
        }
        if (Request["SiteName"] != null && Request["SiteName"].ToString() != null)
        {
            this.siteName = Request["SiteName"].ToString();
            this.previewSiteName = this.siteName + "_Preview";
        }
        // Both root URLs must be in the request: ToString on a missing key throws before any of
        // the first-load work runs.
        this.previewSitePath = Server.MapPath(Request["PreviewSiteRootURL"].ToString());
        this.siteRootPath = Server.MapPath(Request["SiteRootURL"].ToString());

        //scripting
        String javascript = "";
        // Everything below runs only on the first request. On postbacks only the field setup above
        // runs before the click handler.
        if (!IsPostBack)
        {
            // An EditAdmin value other than "true" ends the response; a request without EditAdmin
            // carries on.
            if (Request["EditAdmin"] != null && Request["EditAdmin"].ToString() != "true") Response.End();
            // Binding runs before the permission check because it may create the preview site
            // config file that CheckUserPermission loads.
            AdminMenuBindData();
            if (!CheckUserPermission())
            {
                this.AdminControPanel.Visible = false;
                EditMode.Visible = false;
            }


            // Any EditMode other than "normal" shows the panel only when the role is allowed;
            // "normal" always hides it.
            if (Request["EditMode"] != null)
            {
                selectedEditMode = Request["EditMode"].ToString();
                EditMode.SelectedValue = selectedEditMode;
                if (selectedEditMode != "normal") AdminControPanel.Visible = CheckUserPermission();
                else AdminControPanel.Visible = false;
            }
            else
            {
                // Without EditMode, the empty-valued item is selected and the panel stays hidden.
                EditMode.SelectedValue = "";
                this.AdminControPanel.Visible = false;
                selectedEditMode = "";
            }


            // The edit button is highlighted for any action except preview or normal. This happens
            // only if AdminMenuBindData left the button enabled.
            if (Request["EditAdmin"] != null && Request["action"] != null && Request["action"].ToString() != "preview" && Request["action"].ToString() != "normal")
            {
                if (this.EditButton.Enabled)
                {
                    EditButton.CssClass = "SelectedAdminLinkButton";
                }

            }
            else if (Request["action"] != null && Request["action"].ToString() == "preview")
            {
                PreviewButton.CssClass = "SelectedAdminLinkButton";
            }

            //bind event

            //1
            javascript = "";
            // The onchange script appends the selected value twice. Choosing "design" navigates to
            // ".../Shop/Home?Preview=true&EditAdmin=true&EditMode=design&action=design".
            String actionURL = "~/" + Request["SiteName"].ToString() + "/" + pagekey + "?Preview=true&EditAdmin=true&EditMode=";
            actionURL = this.ResolveUrl(actionURL);
            //fill onchange event , 
            String action = "&action=";
            javascript = "var target=document.getElementById('" + EditMode.ClientID + "');";
            // The URL is JavaScript-encoded because it sits inside single quotes in the inline
            // handler.
            javascript = javascript + "var selectedValue='" + HttpUtility.JavaScriptStringEncode(actionURL) + "'+target.options[target.selectedIndex].value+'" + action + "'+target.options[target.selectedIndex].value;";
            javascript = javascript + "document.location.href=selectedValue;";
            EditMode.Attributes.Add("onchange", javascript);

            //2
            String publishTargetURL = "~/" + Request["SiteName"].ToString();
            // E.g. an application at "/app" with SiteName "Shop" gives "/app/Shop". The dialog
            // then opens "/app/Shop/Home?Target=~/Component/SitePublishControl.aspx..." for
            // pagekey "Home".
            publishTargetURL = this.ResolveUrl(publishTargetURL);
            //publish control
            javascript = "return openFrameDialogue('Publish','" + HttpUtility.JavaScriptStringEncode(publishTargetURL + "/" + pagekey) + "?Target=~/Component/SitePublishControl.aspx&Mode=html&Max=true&PortletName=&Page=Home&Instance=0&Design=true','75%','85%')";
            PublishButton.Attributes.Add("onclick", javascript);


            // Admin styles and scripts are added only when EditAdmin is non-empty.
            if (Request["EditAdmin"] != null && Request["EditAdmin"].ToString() != "")
            {
                //bind css to page edit

                //main css
                HtmlLink css = new HtmlLink();
                css.Attributes["rel"] = "stylesheet";
                css.Attributes["type"] = "text/css";
                css.Attributes["media"] = "all";
                css.Href = @"~/App_Themes/PortalStyle.css";
                // Page.Header is null unless the host page has a server-side head element.
                this.Page.Header.Controls.Add(css);

                //admin css
                HtmlLink css1 = new HtmlLink();
                css1.Attributes["rel"] = "stylesheet";
                css1.Attributes["type"] = "text/css";
                css1.Attributes["media"] = "all";
                css1.Href = @"~/App_Themes/AdminPanel.css";
                this.Page.Header.Controls.Add(css1);

                //JS
                javascript = "~/TypeLibrary/JSLibrary/JQuery/js/new-jquery.min.js";
                javascript = this.ResolveUrl(javascript);
                // Each include has its own key; registering the same key again on one page is
                // ignored.
                this.Page.ClientScript.RegisterClientScriptInclude("jquery", javascript);

                javascript = "~/TypeLibrary/JSLibrary/JQuery/js/new-jquery-ui.custom.min.js";
                javascript = this.ResolveUrl(javascript);
                this.Page.ClientScript.RegisterClientScriptInclude("jquery1", javascript);

                //splitter
                javascript = "~/TypeLibrary/JSLibrary/JQuery/Plugin/splitter/splitter.js";
                javascript = this.ResolveUrl(javascript);
                this.Page.ClientScript.RegisterClientScriptInclude("jquery5", javascript);

                //drag resize
                javascript = "~/Component/js/DragPortlet.js";
                javascript = this.ResolveUrl(javascript);
                this.Page.ClientScript.RegisterClientScriptInclude("jquery11", javascript);

                javascript = "~/Component/js/ResizePortlet.js";
                javascript = this.ResolveUrl(javascript);
                this.Page.ClientScript.RegisterClientScriptInclude("jquery12", javascript);

                //Portlet List
                javascript = "~/Component/js/PortletList.js";
                javascript = this.ResolveUrl(javascript);
                this.Page.ClientScript.RegisterClientScriptInclude("jquery13", javascript);

                //main script
                javascript = "~/Component/js/MainScript.js";
                javascript = this.ResolveUrl(javascript);
                this.Page.ClientScript.RegisterClientScriptInclude("jquery9", javascript);


                // The startup script is emitted only when an action is present and it is not
                // preview, so a pure preview page gets no splitter or design mode.
                if (Request["action"] != null && Request["action"].ToString() != "preview")
                {
                    javascript = @"
                try 
                {        
                    //initialize splitter
                    $().ready(function() {
                    $('#RightControlPanel').splitter({
                       type: 'h',
                       outline: false
                   });
                    });              
                }
                catch (e) { }
                ";

                    // Each call is wrapped in try/catch, so a missing client function or a script
                    // error does not stop the rest of the startup code.
                    javascript = javascript + @" try { SetDesignMode('" + HttpUtility.JavaScriptStringEncode(pagekey) + "','" + HttpUtility.JavaScriptStringEncode(selectedEditMode) + "'); } catch(e) {} ";
                    if (Request["TabSelect"] != null && Request["TabSelect"].ToString() != "")
                    {
                        javascript = javascript + " try { ChooseTab('" + HttpUtility.JavaScriptStringEncode(Request["TabSelect"].ToString()) + "'); } catch(e){} ";
                    }

                    // Registered once under "adminscript"; true makes ASP.NET add the script tags.
                    this.Page.ClientScript.RegisterStartupScript(this.GetType(), "adminscript", javascript, true);
                }

            }

        }
    }

    /// <summary>
    /// Copy content to preview mode
    /// </summary>
    private void PreparePreviewContent(Boolean restorePreviewPage)
    {
        // Any failure is swallowed and previewURL keeps its earlier value.
        try
        {
            String previewURLstr = "";
            String previewFullPath = "";
            if (Request["PreviewViewConfig"] != null)
            {
                previewURLstr = Request["PreviewViewConfig"].ToString();
                previewFullPath = Server.MapPath(previewURLstr);
            }
            // The view is regenerated when restoring is off or the preview file is missing.
            // Without PreviewViewConfig the path is empty, File.Exists returns false, and a new
            // view is always generated.
            if (!restorePreviewPage || !System.IO.File.Exists(previewFullPath))
            {
                previewURL = CommonHelper.PageHelper.SetPreviewView(siteRootPath, siteName, pagekey);
            }
        }
        catch (Exception ex)
        {
        }
    }

    /// <summary>
    /// Check user role to allow display admin menu
    /// </summary>
    /// <returns></returns>
    protected Boolean CheckUserPermission()
    {
        // Defaults to denied; a load error or a missing node leaves it false.
        Boolean result = false;
        try
        {
            XmlDocument previewSite = new XmlDocument();
            previewSite.Load(CommonHelper.SecurityHelper.MapPathInside(this.previewSiteURL, SyririoGlobal.sitesTopURL));
            // Looks for the resource entry for this control anywhere in the preview site config.
            XmlNode resourceNode = previewSite.SelectSingleNode("//Resource[@URL='AdminMenu.ascx']");
            if (resourceNode != null)
            {
                // The role passes through XPathLiteral before it goes into the predicate. Any
                // matching Allow child grants access.
                XmlNode allowNode = resourceNode.SelectSingleNode("Allow[@Name=" + PelsaTia.CommonHelper.SiteUserHelper.XPathLiteral(this.userRole) + "]");
                if (allowNode != null) result = true;
            }
        }
        catch (Exception ex)
        { }

        return result;
    }

    /// <summary>
    /// Runs only when EditButton has no OnClientClick. AdminMenuBindData sets one ending in "return
    /// false" whenever action is present, which stops the postback.
    /// </summary>
    protected void EditButton_Click(object sender, EventArgs e)
    {
        String targetURL = "~/" + Request["SiteName"].ToString() + "/" + pagekey;

        targetURL = targetURL + "?action=" + EditMode.SelectedValue + "&Preview=true&EditAdmin=true&EditMode=" + EditMode.SelectedValue;
        // A server-side transfer, so the browser address stays on the posted URL while the target
        // page runs. The dropdown value fills both action and EditMode.
        Server.Transfer(targetURL);
    }
    protected void PreviewButton_Click(object sender, EventArgs e)
    {
        // Positions and removals are written into the preview XML before the redirect, so the
        // reloaded preview page reads the saved layout.
        SavePreviewContent();

        String targetURL = "~/" + Request["SiteName"].ToString() + "/" + pagekey;
        targetURL = targetURL + "?action=preview&Preview=true&EditAdmin=true&EditMode=" + EditMode.SelectedValue;
        Response.Redirect(targetURL);
    }

    protected void SavePreviewContent()
    {
        // Positions go to the preview page view file and removals to the preview site config, so
        // the two steps edit different files.
        this.SavePortletPosition();

        this.RemovePortletFromConfiguration();
    }

    /// <summary>
    ///Logout
    /// </summary>
    /// <param name="sender"></param>
    /// <param name="e"></param>
    protected void LogoutButton_Click(object sender, EventArgs e)
    {
        //logout , remove then rebind
        CommonHelper.SiteUserHelper.Userlogout(Server.MapPath(Request["SiteKey"].ToString()),
            Server.MapPath(Request["PreviewSiteRootURL"].ToString()),
            this.Page.Request.UserHostAddress,
            this.Page.Request.Browser.Browser);

        // Setting a past expiry on the response cookie makes the browser delete it. The checks
        // only touch cookies the request actually sent.
        if (Request.Cookies["UserLogin"] != null) Response.Cookies["UserLogin"].Expires = DateTime.Now.AddDays(-1d);
        if (Request.Cookies["UserRole"] != null) Response.Cookies["UserRole"].Expires = DateTime.Now.AddDays(-1d);

        // Session entries are cleared too, so neither cookie nor session still identifies the user
        // on the next request.
        this.Page.Session["UserLogin"] = null;
        this.Page.Session["UserRole"] = null;
        String targetURL = "~/" + Request["SiteName"].ToString() + "/" + pagekey;
        // Redirects to the plain page without admin flags.
        Response.Redirect(targetURL);
    }

    /// <summary>
    /// Bind admin menu panel by User ID
    /// </summary>
    private void AdminMenuBindData()
    {
        // The login button posts to the current path with Page=Login.
        LoginButton.PostBackUrl = targetURL + "?Page=Login";

        String UserID = CommonHelper.SiteUserHelper.GetUserID(this.Context);

        // The preview config path goes through MapPathInside with the sites top URL, while the
        // production path is mapped directly.
        string previewSiteConfigPathAndFile = CommonHelper.SecurityHelper.MapPathInside(previewSiteURL, SyririoGlobal.sitesTopURL);
        string prodSiteConfigPathAndFile = Server.MapPath(prodSiteURL);


        try
        {
            // On the first visit the production config is copied to the preview path. A failed
            // copy is swallowed, and the load below then fails and redirects to the error page.
            if (!System.IO.File.Exists(previewSiteConfigPathAndFile))
            {
                CommonHelper.SitePublishHelper.CopyPortletFile(prodSiteConfigPathAndFile, previewSiteConfigPathAndFile, siteName, previewSiteName);
            }

        }
        catch (Exception ex) { }


        //bind value
        try
        {
            XmlDocument siteDoc = new XmlDocument();
            // Any exception in this block sends the user to the error page with the exception
            // message.
            siteDoc.Load(previewSiteConfigPathAndFile);

            XmlNode siteNode = siteDoc.SelectSingleNode("//Site");

            XmlNode user = CommonHelper.SiteUserHelper.GetSiteUserNode(siteDoc, UserID, this.Page.Request.UserHostAddress, this.Page.Request.Browser.Browser);
            // With no matching user the method stops here: the login button stays as marked up,
            // the profile and edit buttons are not wired, and PreparePreviewContent is not called.
            if (user == null) return;

            //find default login mode
            XmlAttribute defaultEditModeAttr = user.Attributes["DefaultEditorMode"];

            // The dropdown is cut to its first item plus one item for the default mode. With items
            // "", "normal" and "design" and a default of "design", only "" and "design" remain.
            // The loop starts at 1, so the first item's text is never taken; an unmatched value
            // gives an empty text.
            if (defaultEditModeAttr != null && defaultEditModeAttr.Value.Trim() != "")
            {
                ListItem defaultItem = EditMode.Items[0];
                String defaultTextValue = "";

                //get text based on defaultEditModeAttr

                for (int i = 1; i < EditMode.Items.Count; i++)
                {
                    if (EditMode.Items[i].Value == defaultEditModeAttr.Value) defaultTextValue = EditMode.Items[i].Text;
                }

                //clear all and add only default item

                EditMode.Items.Clear();
                EditMode.Items.Add(defaultItem);

                ListItem adminItem = new ListItem();
                adminItem.Text = defaultTextValue;
                adminItem.Value = defaultEditModeAttr.Value;

                EditMode.Items.Add(adminItem);
            }

            // Only the exact value "false" turns archiving off; a missing attribute keeps the
            // preview page.
            if (siteNode.Attributes["ArchivePreview"] != null && siteNode.Attributes["ArchivePreview"].Value == "false")
            {
                keepPreviewPage = false;
            }
            else keepPreviewPage = true;



            if (siteNode.Attributes["Title"] != null && siteNode.Attributes["Title"].Value != "")
            {
                SiteTitle.Text = siteNode.Attributes["Title"].Value;
            }
            // Passed as the restore flag: with archiving on, an existing preview page file is
            // reused instead of being regenerated.
            PreparePreviewContent(keepPreviewPage);

            #region buttonclick

            //fill profile button link
            string javascript = "";
            // The profile link is wired only for a non-empty action other than normal; otherwise
            // the button is hidden. It needs an Active attribute on the user node, and when Active
            // is not "true" the button stays visible without a handler.
            if (Request["action"] != null && Request["action"].ToString().ToLower() != "" && Request["action"].ToString().ToLower() != "normal")
            {
                if (user.Attributes["Active"].Value.ToLower() == "true")
                {
                    String userAdminURL = "";
                    // Avoids a double slash at the root. "/app" gives "/app/Shop?Page=Home...",
                    // while "/" gives "/Shop?Page=Home...". Request["Page"] must be present here.
                    if (Request.ApplicationPath != "/")
                    {
                        userAdminURL = "" + Request.ApplicationPath + "/" + siteName + "?Page=" + Request["Page"].ToString() +
                                                                        "&Target=~/Component/PortletServiceProcess.aspx" +
                                                                        "&Mode=html&Max=true&PortletName=5842ec35-6f01-4083-aa8c-66bff5ea8462" +
                                                                        "&Instance=0&Design=true";
                    }
                    else
                    {
                        userAdminURL = @"/" + siteName + "?Page=" + Request["Page"].ToString() +
                                                                        "&Target=~/Component/PortletServiceProcess.aspx" +
                                                                        "&Mode=html&Max=true&PortletName=5842ec35-6f01-4083-aa8c-66bff5ea8462" +
                                                                        "&Instance=0&Design=true";
                    }

                    // Adds the edituser action and the user's Login value, then opens the result
                    // through the client openEditor function.
                    String newURL = userAdminURL + "&action=edituser&login=" + user.Attributes["Login"].Value;
                    javascript = "return openEditor('" + HttpUtility.JavaScriptStringEncode(newURL) + "','Edit User');return false;";
                    ProfileButton.Attributes.Add("onclick", javascript);
                }
            }
            else
            {
                ProfileButton.Visible = false;
            }
            LoginButton.Visible = false;
            LogoutButton.Visible = true;


            //fill user name
            if (user.Attributes["Login"] != null)
            {
                // The greeting shows UserID and appears only when the user node has a Login
                // attribute.
                UserLogin.Text = "Welcome " + UserID;
            }
            //fill edit button link

            string actionURL = "";
            // EditMode takes priority over action for both parameters. With action=preview and
            // EditMode=design, the link carries EditMode=design&action=design.
            if (Request["action"] != null && Request["action"].ToString().Trim() != "")
            {
                if (Request["EditMode"] != null)
                {
                    actionURL = "~/" + Request["SiteName"].ToString() + "/" + pagekey + "?Preview=true&EditAdmin=true&EditMode=" + Request["EditMode"].ToString() + "&action=" + Request["EditMode"].ToString();
                }
                else
                {
                    actionURL = "~/" + Request["SiteName"].ToString() + "/" + pagekey + "?Preview=true&EditAdmin=true&EditMode=" + Request["action"].ToString() + "&action=" + Request["action"].ToString();
                }
                actionURL = this.ResolveUrl(actionURL);
                String editScript = "window.location.href='" + HttpUtility.JavaScriptStringEncode(actionURL) + "';return false;";
                EditButton.OnClientClick = editScript;


                //decide to enbled or disable button

                //if it in admin mode
                if (Request["EditAdmin"] != null && (Request["EditMode"] == null || Request["EditMode"].ToString() != "normal"))
                {
                    this.EditButton.Enabled = true;
                    this.PreviewButton.Enabled = true;
                    this.PublishButton.Enabled = true;

                }
                else
                {
                    this.EditButton.Enabled = false;
                    this.PreviewButton.Enabled = false;
                    this.PublishButton.Enabled = false;
                }
            }

            #endregion

        }
        catch (Exception ex)
        {
            // The exception message is placed in the error page's query string.
            Response.Redirect("~/ErrorPage.aspx?ErrorFrom=Admin&Message=" + ex.Message);
        }

    }

    /// <summary>
    /// Save Layout Order
    /// </summary>
    protected void SavePortletLayoutConfiguration()
    {
        // Does nothing unless OrderList is non-empty. Otherwise it points the portal panel at the
        // preview site and preview view files before saving the order.
        if (Request["OrderList"] != null)
        {
            String orderList = Request["OrderList"].ToString();
            if (orderList.Trim() != "")
            {
                this.PortalControlPanel.WebPage = this.Page;
                this.PortalControlPanel.SiteConfigurePath = Server.MapPath(Request["PreviewSiteKey"].ToString());
                this.PortalControlPanel.PortletConfigurePath = Server.MapPath(Request["PreviewViewConfig"].ToString());

                this.PortalControlPanel.SavePortletLayout(orderList);
            }
        }
    }

    /// <summary>
    /// Save position of portlet to xml config file
    /// </summary>
    protected void PublishPortletLayoutConfiguration()
    {
        String siteRootPath = Request["SiteRootURL"].ToString();
        String previewRootPath = Request["PreviewSiteRootURL"].ToString();
        String prv = Server.MapPath(previewURL);
        String pageKey = Request["Page"].ToString();

        String skipPath = "";


        // Publishes from the preview site config and name onto the production ones with an empty
        // skip path. The locals above are read from the request, so SiteRootURL,
        // PreviewSiteRootURL and Page must be present.
        CommonHelper.SitePublishHelper.PublishSiteConfig(this.Page, this.prodSiteURL, this.previewSiteURL, this.siteName, this.previewSiteName, skipPath, "", true);
    }

    /// <summary>
    /// Remove portlet from xml config file
    /// </summary>
    private void RemovePortletFromConfiguration()
    {

        try
        {

            String configPath = "";

            bool saved = false;

            // Works on the preview site config, not the page view. Any error is swallowed and
            // nothing is saved.
            configPath = CommonHelper.SecurityHelper.MapPathInside(this.previewSiteURL, SyririoGlobal.sitesTopURL);
            XmlDocument siteDoc = new XmlDocument();
            siteDoc.Load(configPath);

            if (Request["RemoveList"] != null)
            {
                String removeList = Request["RemoveList"].ToString();
                if (removeList.Trim() != "")
                {
                    //separate remove list by '|'

                    String[] removedPortletList = removeList.Split('|');

                    for (int i = 0; i < removedPortletList.Length; i++)
                    {
                        String removedPortletName = removedPortletList[i];
                        if (removedPortletName.Trim() != "")
                        {
                            // The "//" path searches the whole document, and only the first
                            // Portlet with that name is removed.
                            XmlNode removedNode = siteDoc.DocumentElement.SelectSingleNode("//Portlet[@Name=" + PelsaTia.CommonHelper.SiteUserHelper.XPathLiteral(removedPortletName) + "]");
                            if (removedNode != null)
                            {
                                // A portlet is removed unless AllowDelete is exactly "false"; a
                                // missing attribute allows deletion.
                                if (removedNode.Attributes["AllowDelete"] == null || (removedNode.Attributes["AllowDelete"] != null && removedNode.Attributes["AllowDelete"].Value != "false"))
                                {
                                    removedNode.ParentNode.RemoveChild(removedNode);
                                    saved = true;
                                }
                            }

                        }
                    }

                    //need to save

                    if (saved) siteDoc.Save(configPath);
                }
            }


        }
        catch (Exception ex) { }
    }

    /// <summary>
    /// Save order from site preview , configpath
    /// </summary>
    private void SavePortletPosition()
    {

        String positionList = "";
        // Without a non-empty PortletPositionList nothing is loaded or saved.
        if (Request["PortletPositionList"] != null && Request["PortletPositionList"].ToString() != "")
            positionList = Request["PortletPositionList"].ToString();
        else return;


        XmlDocument previewPageDoc = new XmlDocument();

        // On the preview-button postback AdminMenuBindData does not run, so previewURL here is the
        // PreviewViewConfig value set in Page_Load.
        previewPageDoc.Load(CommonHelper.SecurityHelper.MapPathInside(previewURL, SyririoGlobal.sitesTopURL));

        //split by '^'
        String[] portletPositions = positionList.Split('^');

        // Each '^'-separated entry has the form "name#instance~left,top|width,height", e.g.
        // "News#0~10,20|300,".
        for (int i = 0; i < portletPositions.Length; i++)
        {
            String portletPosition = portletPositions[i];
            String portletname = "";
            String instance = "";

            String[] partinfo = portletPosition.Split('~');
            portletname = partinfo[0].Split('#')[0];
            // An entry without '#' throws here, outside the per-node try, so the method stops and
            // the file is not saved.
            instance = partinfo[0].Split('#')[1];

            // Name and instance both have to match, so several instances of one portlet are
            // positioned separately.
            XmlNode node = previewPageDoc.SelectSingleNode("//Portlet[@Name=" + PelsaTia.CommonHelper.SiteUserHelper.XPathLiteral(portletname) + " and @Instance=" + PelsaTia.CommonHelper.SiteUserHelper.XPathLiteral(instance) + "]");

            if (node != null)
            {
                try
                {
                    String posLeft = "";
                    String posTop = "";
                    //access subnode[0] : position Left/Top
                    String[] poslist = partinfo[1].Split('|');
                    //left
                    posLeft = poslist[0].Split(',')[0];
                    if (posLeft.Split(',')[0].EndsWith("px"))
                    {
                        //if end with px , ignore
                        posLeft = poslist[0].Split(',')[0];
                    }
                    else
                    {
                        // A value without a px suffix gets one: "10" becomes "10px", while "10px"
                        // stays as it is.
                        posLeft = poslist[0].Split(',')[0] + "px";
                    }

                    if (node.Attributes["Left"] != null)
                    {
                        node.Attributes["Left"].Value = posLeft;
                        // With action=layouttable an existing Left is cleared, but a newly created
                        // attribute keeps the computed value.
                        if (Request["action"] != null && Request["action"].ToString() == "layouttable") node.Attributes["Left"].Value = "";
                    }
                    else
                    {
                        XmlAttribute attr = previewPageDoc.CreateAttribute("Left");
                        attr.Value = posLeft;
                        node.Attributes.Append(attr);
                    }
                    //top
                    if (poslist[0].Split(',')[1].EndsWith("px"))
                    {
                        //if end with px , ignore
                        posTop = poslist[0].Split(',')[1];
                    }
                    else
                    {
                        posTop = poslist[0].Split(',')[1] + "px";
                    }
                    if (node.Attributes["Top"] != null)
                    {
                        node.Attributes["Top"].Value = posTop;
                        if (Request["action"] != null && Request["action"].ToString() == "layouttable") node.Attributes["Top"].Value = "";
                    }
                    else
                    {
                        XmlAttribute attr = previewPageDoc.CreateAttribute("Top");
                        attr.Value = posTop;
                        node.Attributes.Append(attr);
                    }
                    //access subnode[1] : width height
                    String posWidth = "";
                    if (poslist[1].Split(',')[0].EndsWith("px"))
                    {
                        //if end with px , ignore
                        posWidth = poslist[1].Split(',')[0];
                    }
                    else
                    {
                        posWidth = poslist[1].Split(',')[0] + "px";
                    }

                    //ignore empty
                    if (poslist[1].Split(',')[0].Trim() != "")
                    {
                        if (node.Attributes["Width"] != null) node.Attributes["Width"].Value = posWidth;
                        else
                        {
                            XmlAttribute attr = previewPageDoc.CreateAttribute("Width");
                            attr.Value = posWidth;
                            node.Attributes.Append(attr);
                        }
                    }

                    String posHeight = "";
                    if (poslist[1].Split(',')[1].EndsWith("px"))
                    {
                        //if end with px , ignore
                        posHeight = poslist[1].Split(',')[1];
                    }
                    else
                    {
                        posHeight = poslist[1].Split(',')[1] + "px";
                    }

                    //ignore empty
                    if (poslist[1].Split(',')[1].Trim() != "")
                    {
                        if (node.Attributes["Height"] != null) node.Attributes["Height"].Value = posHeight;
                        else
                        {
                            XmlAttribute attr = previewPageDoc.CreateAttribute("Height");
                            attr.Value = posHeight;
                            node.Attributes.Append(attr);
                        }
                    }
                }
                catch (Exception ex) { }
            }

        }

        // The file is written even when no entry matched a node.
        previewPageDoc.Save(CommonHelper.SecurityHelper.MapPathInside(previewURL, SyririoGlobal.sitesTopURL));
    }

    private void LoadSharedPortletList(XmlDocument portletDoc)
    {
        try
        {
            XmlNode root = portletDoc.DocumentElement.SelectSingleNode("//PortletList");
            // A missing PortletList node or ShareListLink attribute throws, and the exception is
            // swallowed, so nothing is added.
            String link = root.Attributes["ShareListLink"].Value;
            XmlDocument linkDoc = new XmlDocument();
            if (link != null && link.Trim() != "")
            {
                linkDoc.Load(Server.MapPath(link));
                XmlNodeList child = linkDoc.DocumentElement.SelectSingleNode("//PortletList").ChildNodes;
                for (int i = 0; i < child.Count; i++)
                {
                    XmlNode node = portletDoc.ImportNode(child[i], true);
                    // Each child is inserted before the current first child, which reverses the
                    // order: shared A, B, C end up as C, B, A ahead of the existing entries.
                    if (root.FirstChild != null) root.InsertBefore(node, root.FirstChild);
                    else root.AppendChild(node);
                }
            }
        }
        catch (Exception ex)
        { }
    }
}
