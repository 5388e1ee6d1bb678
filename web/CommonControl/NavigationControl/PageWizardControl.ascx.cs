/*
 * Adds, edits or deletes one page entry in a site's XML file, whose path comes from the
 * PreviewSiteKey query value, and writes the per-page .config layout file in the same folder.
 * Page_Load rebuilds the shared fields uSiteKey, siteURL, uPageName and redirectURL from the query
 * string on every request, and only on the first load fills the form for the "action" value:
 * deletepage, editpage or addpage. The Bind helpers fill the page-template, layout and
 * shared-template lists from the site file and the shared template folder. SaveButton_Click writes
 * the form back, and AddExtraAttribute copies the cache, date, audit and role fields onto the page
 * node. The remaining handlers save or delete shared template files and keep the three template
 * lists from being used together.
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
using System.Web.Profile;

using PelsaTia;
using PelsaTia.CommonHelper;

public class CommonControl_NavigationControl_PageWizardControl : System.Web.UI.UserControl
{
    protected Label Label8;
    protected TextBox PageKey;
    protected Label Label5;
    protected Label Label3;
    protected TextBox Title;
    protected Label Label1;
    protected TextBox PageURL;
    protected CheckBox ctrlPageLocation;
    protected CheckBox TemplateCheckBox;
    protected CheckBox VisibleCheckBox;
    protected TextBox copyPageFrom;
    protected System.Web.UI.WebControls.Image CopyImage;
    protected DropDownList PageTemplateList;
    protected System.Web.UI.WebControls.Image PreviewLinkImage;
    protected HyperLink PageEditink;
    protected DropDownList LayoutTemplateList;
    protected System.Web.UI.WebControls.Image layoutIcon;
    protected DropDownList ShareTemplateList;
    protected HyperLink SharePreviewButton;
    protected LinkButton DeleteTemplateButton;
    protected TextBox Description;
    protected CheckBox BackupFlag;
    protected CheckBox AutomaticURL;
    protected TextBox TemplateName;
    protected CheckBox FileOverWrite;
    protected Button SaveTemplateButton;
    protected RadioButtonList AllowPageCache;
    protected TextBox PageCacheTime;
    protected TextBox EffectiveFrom;
    protected TextBox EffectiveTo;
    protected TextBox RedirectTo;
    protected CommonControl_DesignControl_UserRoleControl UserRoleControl1;
    protected TextBox CreatedAt;
    protected TextBox CreatedBy;
    protected TextBox UpdatedAt;
    protected TextBox UpdatedBy;
    protected Button SaveButton;
    protected Label ErrorMsg;
    protected PortalPanel PortalControlPanel;

    /// <summary>
    /// Folder part of the site key, kept with its trailing slash; page config paths are built as
    /// siteURL plus a file name, and it stays empty when no PreviewSiteKey is given.
    /// </summary>
    protected string siteURL = "";
    protected string uPageKey = "";
    protected string pageTitle = "";
    protected string pageDescription = "";

    /// <summary>
    /// Name of the page being acted on; TargetPage is used when present and non-empty, otherwise
    /// Page.
    /// </summary>
    public string uPageName = "";
    /// <summary>
    /// Rebuilt from SiteURL on every request, because fields do not survive a postback; the add,
    /// edit and delete paths later replace it with the page to return to, and CancelButton_Click
    /// redirects to it.
    /// </summary>
    public string redirectURL = "";
    public string uSiteKey = "";
    /// <summary>
    /// Read when the control is constructed, so a missing SitesRootURL app setting throws on
    /// ToString before any handler runs.
    /// </summary>
    public string portalRoot = ConfigurationManager.AppSettings["SitesRootURL"].ToString();
    /// <summary>
    /// Set in Page_Load to the portal root plus DefaultLayout.config; a new page's config file
    /// starts as a copy of this document.
    /// </summary>
    public string defaultLayoutConfig = "";
    private string pageTemplateURL = "PageTemplate/";
    /// <summary>
    /// App-relative folder of shared template files: BindSharedTemplateList lists it,
    /// SaveTeamplteButton_Click writes into it and DeleteTemplateButton_Click deletes from it.
    /// </summary>
    private string sharedTemplateURL = "~/PageTemplate/";

    protected DefaultProfile Profile
    {
        // Casts the request's profile, so a profile object of another type throws
        // InvalidCastException here.
        get { return (DefaultProfile)this.Context.Profile; }
    }
    protected HttpApplication ApplicationInstance
    {
        get { return this.Context.ApplicationInstance; }
    }
    protected void Page_Load(object sender, EventArgs e)
    {
        // Turns off server caching and expires the response at once, so each visit re-reads the
        // site file instead of showing stale page data.
        Response.Cache.SetNoServerCaching();
        Response.Expires = -1;

        // Recomputed on each request because the field is not kept between postbacks.
        defaultLayoutConfig = portalRoot + "DefaultLayout.config";
        if (Request["PreviewSiteKey"] != null && Request["PreviewSiteKey"].ToString() != "")
        {
            uSiteKey = Request["PreviewSiteKey"].ToString();
            SecurityHelper.MapPathInside(uSiteKey, SyririoGlobal.sitesTopURL); // the site key stays inside the sites folder
            // Keeps everything up to and including the last slash, e.g. "Sites/demo/demo.config"
            // gives "Sites/demo/"; a key with no slash gives -1 + 1 = 0 and an empty siteURL.
            siteURL = uSiteKey.Substring(0, uSiteKey.LastIndexOf("/") + 1);
        }

        // When TargetPage is absent or empty, Page must be present, since its value is
        // dereferenced without a null check.
        if (Request["TargetPage"] != null && Request["TargetPage"].ToString() != "")
        {
            uPageName = Request["TargetPage"].ToString();
        }
        else uPageName = Request["Page"].ToString();

        if (Request["SiteURL"] != null)
        {
            // E.g. SiteURL "/Admin.aspx" and page "home" give "/Admin.aspx?Page=home&Target=";
            // later preview links cut this string at its "?" and append their own query.
            redirectURL = Request["SiteURL"].ToString() + "?Page=" + uPageName + "&Target=";
        }
        // The panel is given the hosting page on every request, postbacks included, so its methods
        // can be called from the click handlers.
        PortalControlPanel.WebPage = this.Page;
        // The form is filled only on the first load; on postbacks the controls keep the user's
        // edits through view state.
        if (!IsPostBack)
        {
            if (Request["action"] != null && Request["action"].ToString() == "deletepage")
            {
                // Delete mode shows the page name locked and reuses the save button as the delete
                // button.
                PageKey.Enabled = false;
                SaveButton.Text = "Delete Page";
                BackupFlag.Enabled = true;
                try
                {
                    XmlDocument siteDoc = new XmlDocument();
                    siteDoc.Load(Server.MapPath(uSiteKey));
                    // The page name is passed through XPathLiteral before it goes into the query;
                    // when no page matches, pageNode is null and the next line throws into the
                    // catch below.
                    XmlNode pageNode = siteDoc.DocumentElement.SelectSingleNode("//Page[@Name=" + SiteUserHelper.XPathLiteral(uPageName) + "]");
                    Title.Text = pageNode.Attributes["Title"].Value;
                    PageKey.Text = pageNode.Attributes["Name"].Value;
                    // An AllowDelete value of "false" in any letter case disables the delete
                    // button; a missing attribute leaves it enabled.
                    if (pageNode.Attributes["AllowDelete"] != null && pageNode.Attributes["AllowDelete"].Value.ToLower() == "false")
                    {
                        SaveButton.Enabled = false;
                    }
                    // The template list is filled and preselected only when the page has a
                    // ReferPage attribute; setting SelectedValue to a name that is not in the list
                    // throws, and the catch handles it.
                    if (pageNode.Attributes["ReferPage"] != null)
                    {
                        BindTemplateList();
                        PageTemplateList.SelectedValue = pageNode.Attributes["ReferPage"].Value;
                        PageTemplateList.Enabled = true;
                    }
                    BindLayoutTemplateList();

                }
                catch (Exception excep)
                {
                    // Any failure, such as a missing file, page or attribute, blanks the title;
                    // fields set before the failure keep their values.
                    Title.Text = "";
                }
            }
            else if (Request["action"] != null && Request["action"].ToString() == "editpage")
            {
                PageKey.Enabled = false;
                // Edit mode locks the page name, since SaveButton_Click finds the node by
                // uPageName and never renames it.
                SaveButton.Text = "Change Page";

                TemplateName.Text = PageKey.Text.Trim();
                CopyImage.Visible = false;
                try
                {
                    XmlDocument siteDoc = new XmlDocument();
                    siteDoc.Load(Server.MapPath(uSiteKey));
                    XmlNode pageNode = siteDoc.DocumentElement.SelectSingleNode("//Page[@Name=" + SiteUserHelper.XPathLiteral(uPageName) + "]");
                    // BindPageProperty runs before BindLayoutTemplateList because the latter
                    // disables the layout list when a page template is already selected, and that
                    // selection is made inside BindPageProperty.
                    BindPageProperty(siteDoc, pageNode);
                    BindLayoutTemplateList();
                    // The preview click opens a dialogue for the page's current layout;
                    // JavaScriptStringEncode stops quotes in the URL from ending the script's
                    // string literal.
                    if (pageNode.Attributes["LayoutTemplateURL"] != null)
                    {
                        string str_url = redirectURL + "&action=selectLayout&PreviewPageTemplateURL=" + pageNode.Attributes["LayoutTemplateURL"].Value + "&EditAdmin=false";
                        string str_script = "openDialogue('Template View','" + HttpUtility.JavaScriptStringEncode(str_url) + "');";
                        layoutIcon.Attributes.Add("onclick", str_script);
                        LayoutTemplateList.SelectedValue = pageNode.Attributes["LayoutTemplateURL"].Value;
                    }
                }
                catch (Exception excep)
                {
                    Title.Text = "";
                }
            }
            else if (Request["action"] != null && Request["action"].ToString() == "addpage")
            {
                // Add mode starts with blank fields and fills all three lists, since a new page
                // can take a page template, a layout or a shared template.
                Title.Text = "";
                PageKey.Text = "";
                PageTemplateList.Enabled = true;
                BindTemplateList();
                BindLayoutTemplateList();
                // A DropDownList preselects its first item, so after binding, the preview click
                // points at the first layout in the site file.
                if (LayoutTemplateList.SelectedValue != null)
                {
                    string str_url = redirectURL + "&action=selectLayout&PreviewPageTemplateURL=" + LayoutTemplateList.SelectedValue + "&EditAdmin=false";
                    string str_script = "openDialogue('Template View','" + HttpUtility.JavaScriptStringEncode(str_url) + "');";
                    layoutIcon.Attributes.Add("onclick", str_script);

                }
                ShareTemplateList.Enabled = true;
                BindSharedTemplateList();

                string redirectPage;
                // The redirect becomes the app-relative page path "~/<SiteName>/<page>", so the
                // SiteName, SiteURL and SiteRootURL query values must all be present in add mode.
                redirectURL = redirectPage = "~/" + Request["SiteName"].ToString() + "/" + uPageName;
                string newPageURL = redirectPage;
                newPageURL = this.ResolveUrl(newPageURL);
                // The page picker gets the resolved current page URL as SelectedPropertyValue and
                // the copy text box's client ID as ID.
                string selectPageURL = Request["SiteURL"].ToString() + "?Target=/Component/SelectFromPage.aspx&SiteTopURL=" + this.Page.Request["SiteRootURL"].ToString() + "&SelectedPropertyValue=" + newPageURL + "&Browser=&ID=" + copyPageFrom.ClientID + "&Opener=Editorframe";
                string selectPageScript = "openFrameDialogue('Select Page','" + HttpUtility.JavaScriptStringEncode(selectPageURL) + "','','');";
                CopyImage.Attributes.Add("onclick", selectPageScript);


            }
        }

        // Page_Load runs before the click handlers, so messages those handlers set after this line
        // are still shown.
        ErrorMsg.Text = "";
    }

    private void BindPageProperty(XmlDocument siteDoc, XmlNode pageNode)
    {


        // Title, Name, Description, Visible and Template are read without null checks, so a page
        // node missing any of them throws, and the caller's catch handles it; Visible and Template
        // compare with "true" in any letter case.
        Title.Text = pageNode.Attributes["Title"].Value;
        PageKey.Text = pageNode.Attributes["Name"].Value;
        Description.Text = pageNode.Attributes["Description"].Value;

        if (pageNode.Attributes["Visible"].Value.ToLower() == "true") VisibleCheckBox.Checked = true;
        else VisibleCheckBox.Checked = false;
        if (pageNode.Attributes["Template"].Value.ToLower() == "true") TemplateCheckBox.Checked = true;
        else TemplateCheckBox.Checked = false;

        // Optional attributes overwrite a control only when present, and most also only when
        // non-empty; otherwise the control keeps its markup default.
        if (pageNode.Attributes["PageURL"] != null)
        {
            PageURL.Text = pageNode.Attributes["PageURL"].Value;
        }

        if (pageNode.Attributes["CacheDuration"] != null && pageNode.Attributes["CacheDuration"].Value != "")
        {
            PageCacheTime.Text = pageNode.Attributes["CacheDuration"].Value;
        }

        if (pageNode.Attributes["EffectiveFrom"] != null && pageNode.Attributes["EffectiveFrom"].Value != "")
        {
            EffectiveFrom.Text = pageNode.Attributes["EffectiveFrom"].Value;
        }
        if (pageNode.Attributes["EffectiveTo"] != null && pageNode.Attributes["EffectiveTo"].Value != "")
        {
            EffectiveTo.Text = pageNode.Attributes["EffectiveTo"].Value;
        }
        if (pageNode.Attributes["RedirectTo"] != null && pageNode.Attributes["RedirectTo"].Value != "")
        {
            RedirectTo.Text = pageNode.Attributes["RedirectTo"].Value;
        }

        if (pageNode.Attributes["UpdateDate"] != null && pageNode.Attributes["UpdateDate"].Value != "")
        {
            UpdatedAt.Text = pageNode.Attributes["UpdateDate"].Value;
        }
        if (pageNode.Attributes["CreateDate"] != null && pageNode.Attributes["CreateDate"].Value != "")
        {
            CreatedAt.Text = pageNode.Attributes["CreateDate"].Value;
        }
        if (pageNode.Attributes["UpdateBy"] != null && pageNode.Attributes["UpdateBy"].Value != "")
        {
            UpdatedBy.Text = pageNode.Attributes["UpdateBy"].Value;
        }
        if (pageNode.Attributes["CreateBy"] != null && pageNode.Attributes["CreateBy"].Value != "")
        {
            CreatedBy.Text = pageNode.Attributes["CreateBy"].Value;
        }

        // Selects the item whose value matches the attribute exactly and clears the others; a
        // value of "no" in any case also blanks the cache time, e.g. "No" with items "yes" and
        // "no" selects nothing but still clears PageCacheTime.
        if (pageNode.Attributes["AllowPageCache"] != null && pageNode.Attributes["AllowPageCache"].Value.ToLower() != "")
        {
            for (int i = 0; i < AllowPageCache.Items.Count; i++)
            {
                if (AllowPageCache.Items[i].Value == pageNode.Attributes["AllowPageCache"].Value) AllowPageCache.Items[i].Selected = true;
                else AllowPageCache.Items[i].Selected = false;
            }
            if (pageNode.Attributes["AllowPageCache"].Value.ToLower() == "no")
            {
                PageCacheTime.Text = "";
            }
        }

        // The preview link keeps redirectURL up to its "?", e.g. "/Admin.aspx?Page=home&Target="
        // with template "tmpl" gives "/Admin.aspx?Page=tmpl&EditAdmin=false".
        if (pageNode.Attributes["ReferPage"] != null)
        {
            BindTemplateList();
            PageTemplateList.SelectedValue = pageNode.Attributes["ReferPage"].Value;
            PageTemplateList.Enabled = true;

            if (PageTemplateList.SelectedValue != "")
            {
                string str_url = redirectURL.Substring(0, redirectURL.LastIndexOf("?") + 1) + "Page=" + PageTemplateList.SelectedValue + "&EditAdmin=false";
                string str_script = "openFrameDialogue('Template View','" + HttpUtility.JavaScriptStringEncode(str_url) + "','','');";
                PreviewLinkImage.Attributes.Add("onclick", str_script);
                PreviewLinkImage.Visible = true;
            }
        }

        // The page node is handed to the role control so it can show which roles the page allows;
        // AddExtraAttribute later reads the same control's RoleSelectList when saving.
        UserRoleControl1.SelectedRoleList = pageNode;
        UserRoleControl1.BindSelectedRole(pageNode);
    }
    private void BindTemplateList()
    {

        string siteTemplateURL = siteURL + pageTemplateURL;
        // The first item has value "", which means no template; other handlers test SelectedValue
        // against "" to tell whether a template was chosen.
        PageTemplateList.Items.Clear();

        ListItem templateItem = new ListItem();
        templateItem.Text = "";
        templateItem.Value = "";
        PageTemplateList.Items.Add(templateItem);

        XmlDocument siteDoc = new XmlDocument();
        siteDoc.Load(Server.MapPath(uSiteKey));
        // Only pages whose Template attribute is exactly 'True' are listed, because XPath string
        // comparison is case-sensitive.
        XmlNodeList pageList = siteDoc.DocumentElement.SelectNodes("//Page[@Template='True']");
        if (pageList != null)
        {
            for (int i = 0; i < pageList.Count; i++)
            {
                // When the entry is the page being edited, a blank item is added in its place, so
                // a page cannot pick itself as its template.
                templateItem = new ListItem();
                if (uPageName != pageList[i].Attributes["Name"].Value)
                {
                    templateItem.Text = pageList[i].Attributes["Title"].Value;
                    templateItem.Value = pageList[i].Attributes["Name"].Value;
                }
                PageTemplateList.Items.Add(templateItem);
            }
        }

        // Right after the refill, the list has no chosen template, so callers that preselect one
        // afterwards build the preview link again themselves, as BindPageProperty does.
        if (PageTemplateList.SelectedValue != "")
        {
            string str_url = redirectURL.Substring(0, redirectURL.LastIndexOf("?") + 1) + "Page=" + PageTemplateList.SelectedValue + "&EditAdmin=false";
            string str_script = "openDialogue('Layout View','" + HttpUtility.JavaScriptStringEncode(str_url) + "');";
            PreviewLinkImage.Attributes.Add("onclick", str_script);

        }
        else PreviewLinkImage.Visible = false;

    }
    private void BindLayoutTemplateList()
    {
        // Each LayoutTemplate element becomes one item, with its Name as text and its URL as
        // value; both attributes must exist on every element.
        LayoutTemplateList.Items.Clear();
        ListItem templateItem = new ListItem();

        XmlDocument siteDoc = new XmlDocument();
        siteDoc.Load(Server.MapPath(uSiteKey));
        XmlNodeList layoutList = siteDoc.DocumentElement.SelectNodes("//LayoutTemplate");
        if (layoutList != null)
        {
            for (int i = 0; i < layoutList.Count; i++)
            {
                templateItem = new ListItem();
                templateItem.Text = layoutList[i].Attributes["Name"].Value;
                templateItem.Value = layoutList[i].Attributes["URL"].Value;
                LayoutTemplateList.Items.Add(templateItem);
            }
        }
        // The icon shows the first layout's preview image only if that file exists on disk; at
        // least one LayoutTemplate element is needed, since the first entry is read without a
        // check.
        if (layoutList[0].Attributes["previewURL"] != null && layoutList[0].Attributes["previewURL"].Value.Trim() != "" && File.Exists(Server.MapPath(layoutList[0].Attributes["previewURL"].Value.Trim())))
        {
            layoutIcon.ImageUrl = layoutList[0].Attributes["previewURL"].Value;
        }
        // The layout is locked while a page template is chosen, because the template brings its
        // own layout, which PageTemplateList_SelectedIndexChanged copies into this list.
        if (PageTemplateList.SelectedValue != "") LayoutTemplateList.Enabled = false;

    }
    private void BindSharedTemplateList()
    {
        try
        {
            // Lists every file in the shared folder after a blank first item, with the
            // app-relative path as value, e.g. "~/PageTemplate/news.config"; a missing folder
            // leaves the list empty, and errors are swallowed, so a failure can leave it partly
            // filled.
            ShareTemplateList.Items.Clear();
            if (Directory.Exists(Server.MapPath(sharedTemplateURL)))
            {
                DirectoryInfo dirInfo = new DirectoryInfo(Server.MapPath(sharedTemplateURL));
                ListItem itemValue = new ListItem();
                itemValue.Text = "";
                itemValue.Value = "";
                ShareTemplateList.Items.Add(itemValue);

                FileInfo[] Files = dirInfo.GetFiles();


                foreach (FileInfo file in Files)
                {
                    itemValue = new ListItem();
                    itemValue.Text = file.Name;
                    itemValue.Value = sharedTemplateURL + file.Name;
                    ShareTemplateList.Items.Add(itemValue);
                }
            }
        }
        catch (Exception excep)
        {
        }
    }

    protected void SaveButton_Click(object sender, EventArgs e)
    {
        string pageConfigURL = "";
        // Both the add and the edit branches read the description from this shared field.
        if (Description.Text != null) pageDescription = Description.Text;

        if (Request["action"] != null && Request["action"].ToString() == "addpage")
        {

            // The page key becomes the new file name, e.g. "about" gives "about.config", so an
            // empty key stops the save before anything is written.
            if (PageKey.Text.Trim() != "") uPageKey = PageKey.Text.Trim();
            else
            {
                ErrorMsg.Text = "Must give a unique page name !";
                return;
            }
            if (Title.Text.Trim() != "") pageTitle = Title.Text.Trim();
            else
            {
                ErrorMsg.Text = "Must give a unique page name ! ";
                return;
            }
            try
            {
                pageConfigURL = uPageKey + ".config";

                XmlDocument siteDoc = new XmlDocument();
                siteDoc.Load(Server.MapPath(uSiteKey));
                // Without a PageList element no node is built, and only the config file below is
                // written.
                XmlNode pageListNode = siteDoc.DocumentElement.SelectSingleNode("//PageList");

                XmlNode newNode = null;
                XmlNode refNode = null;
                if (pageListNode != null)
                {
                    // The new node is a shallow clone of the current page's node, or of the first
                    // page when the current name is not found; it copies attributes but not child
                    // Allow elements, and Name, Title, Description, View and Visible must exist on
                    // that node.
                    refNode = siteDoc.DocumentElement.SelectSingleNode("//Page[@Name=" + SiteUserHelper.XPathLiteral(uPageName) + "]");
                    if (refNode == null) refNode = siteDoc.DocumentElement.SelectSingleNode("//Page");
                    newNode = refNode.CloneNode(false);
                    newNode.Attributes["Name"].Value = uPageKey;
                    newNode.Attributes["Title"].Value = pageTitle;
                    newNode.Attributes["Description"].Value = pageDescription;
                    newNode.Attributes["View"].Value = pageConfigURL;
                    // AllowDelete is reset to "true" only when the reference page had a non-empty
                    // value; otherwise the cloned value is kept.
                    if (newNode.Attributes["AllowDelete"] != null && newNode.Attributes["AllowDelete"].Value != "")
                    {
                        newNode.Attributes["AllowDelete"].Value = "true";
                    }
                    if (VisibleCheckBox.Checked) newNode.Attributes["Visible"].Value = "True";
                    else newNode.Attributes["Visible"].Value = "False";
                    // Checking Template makes the page a hidden template; leaving it unchecked
                    // keeps whatever the reference page had.
                    if (newNode.Attributes["Template"] != null)
                    {
                        if (TemplateCheckBox.Checked)
                        {
                            newNode.Attributes["Template"].Value = "True";
                            newNode.Attributes["Visible"].Value = "False";
                        }
                    }
                    if (newNode.Attributes["ReferPage"] != null)
                    {
                        newNode.Attributes["ReferPage"].Value = PageTemplateList.SelectedValue;
                    }
                    // A shared template path is stored in ReferPage only when no page template is
                    // chosen, so a page template wins when both are set.
                    if (PageTemplateList.SelectedValue == "" && ShareTemplateList.SelectedValue != "")
                    {
                        if (newNode.Attributes["ReferPage"] != null)
                        {
                            newNode.Attributes["ReferPage"].Value = ShareTemplateList.SelectedValue;
                        }
                    }
                    if (newNode.Attributes["LayoutTemplateURL"] != null)
                    {
                        newNode.Attributes["LayoutTemplateURL"].Value = LayoutTemplateList.SelectedValue;
                    }
                    // Unchecked puts the new page right after the reference page as a sibling;
                    // checked makes it a child of the reference page.
                    if (!ctrlPageLocation.Checked)
                    {
                        refNode.ParentNode.InsertAfter(newNode, refNode);
                    }
                    else
                    {
                        refNode.AppendChild(newNode);
                    }
                    // PageURL is set only when the reference node had that attribute: typed text
                    // first, then a path from PageHelper.GetPathURL when AutomaticURL is checked,
                    // else empty.
                    if (newNode.Attributes["PageURL"] != null)
                    {
                        if (PageURL.Text.Trim() != "")
                        {
                            newNode.Attributes["PageURL"].Value = PageURL.Text.Trim();
                        }
                        else if (AutomaticURL.Checked)
                        {
                            newNode.Attributes["PageURL"].Value = PageHelper.GetPathURL(siteDoc, uPageKey, pageTitle);
                        }
                        else
                        {
                            newNode.Attributes["PageURL"].Value = "";
                        }
                    }

                    AddExtraAttribute(newNode, siteDoc);
                }
                // The clash check runs after the node was added in memory but before anything is
                // saved, so returning here leaves the site file on disk unchanged.
                if (File.Exists(Server.MapPath(siteURL + pageConfigURL)))
                {
                    ErrorMsg.Text = "Same File exists , please change to another title ! ";
                    return;
                }

                // The default layout is saved as the new page file first, with PortletManager's
                // PortletList set to the site file's name, e.g. "Sites/demo/demo.config" gives
                // "demo.config"; a copy below may overwrite it.
                XmlDocument defaultConfig = new XmlDocument();
                defaultConfig.Load(Server.MapPath(defaultLayoutConfig));
                XmlNode portletMNode = defaultConfig.DocumentElement.SelectSingleNode("//PortletManager");
                if (portletMNode != null)
                {
                    portletMNode.Attributes["PortletList"].Value = uSiteKey.Substring(uSiteKey.LastIndexOf("/") + 1);
                }
                defaultConfig.Save(Server.MapPath(siteURL + pageConfigURL));
                // The source is chosen in order: copy-from page, then page template, then shared
                // template; each copy overwrites the default layout file just written.
                if (copyPageFrom.Text.Trim() != "")
                {
                    string copyPageFromURL = siteURL + copyPageFrom.Text + ".config";
                    if (File.Exists(Server.MapPath(copyPageFromURL)))
                    {
                        File.Copy(Server.MapPath(copyPageFromURL), Server.MapPath(siteURL + pageConfigURL), true);
                    }

                    // A copy of a page whose reference node is a template is also marked as a
                    // template; the Template attribute must exist on the new node.
                    if (refNode.Attributes["Template"] != null && refNode.Attributes["Template"].Value.ToLower() == "true")
                    {
                        newNode.Attributes["Template"].Value = "True";
                    }
                }
                else if (PageTemplateList.SelectedValue != "")
                {

                    // The template's config is copied when it exists, then every Portlet in the
                    // new file is stamped with ReferPage set to the template name; if the file is
                    // missing, the default layout gets stamped instead.
                    string referPageURL = siteURL + PageTemplateList.SelectedValue + ".config";

                    if (File.Exists(Server.MapPath(referPageURL)))
                    {
                        File.Copy(Server.MapPath(referPageURL), Server.MapPath(siteURL + pageConfigURL), true);
                    }
                    XmlDocument portletDoc = new XmlDocument();
                    portletDoc.Load(Server.MapPath(siteURL + pageConfigURL));
                    XmlNodeList portletList = portletDoc.SelectNodes("//Portlet");
                    for (int i = 0; i < portletList.Count; i++)
                    {
                        if (portletList[i].Attributes["ReferPage"] == null)
                        {
                            XmlAttribute xa = portletDoc.CreateAttribute("ReferPage");
                            xa.Value = PageTemplateList.SelectedValue;
                            portletList[i].Attributes.Append(xa);
                        }
                        else
                        {
                            portletList[i].Attributes["ReferPage"].Value = PageTemplateList.SelectedValue;
                        }
                    }
                    portletDoc.Save(Server.MapPath(siteURL + pageConfigURL));

                }
                else if (ShareTemplateList.SelectedValue != "")
                {
                    if (File.Exists(Server.MapPath(ShareTemplateList.SelectedValue)))
                    {
                        File.Copy(Server.MapPath(ShareTemplateList.SelectedValue), Server.MapPath(siteURL + pageConfigURL), true);
                    }
                }

                // The site file is saved last, so a caught failure above leaves it unchanged,
                // although the new page's config file may already exist.
                siteDoc.Save(Server.MapPath(uSiteKey));
                // The EditMode query value is used for both the action and the EditMode
                // parameters; the link is HTML-attribute encoded before it goes into the message.
                string visitURL = "~/" + Request["SiteName"].ToString() + "/" + PageKey.Text + "?EditAdmin=true&action=" + Request["EditMode"] + "&EditMode=" + Request["EditMode"] + "&Preview=false";
                visitURL = this.ResolveUrl(visitURL);
                ErrorMsg.Text = "New page has been created ! Please click <a href='" + HttpUtility.HtmlAttributeEncode(visitURL) + "' target='_top' > Here to visit </a>";

            }
            catch (Exception excep)
            {
                ErrorMsg.Text = "Chang Page Error: " + excep.Message;
            }
        }
        else if (Request["action"] != null)
        {
            // Edit and delete both need a non-empty page key and title before the site file is
            // loaded.
            if (PageKey.Text.Trim() != "") uPageKey = Title.Text.Trim();
            else
            {
                ErrorMsg.Text = "Must give a unique page name !";
                return;
            }
            if (Title.Text.Trim() != "") pageTitle = Title.Text.Trim();
            else
            {
                ErrorMsg.Text = "Please inpute site title !";
                return;
            }
            try
            {

                XmlDocument siteDoc = new XmlDocument();
                siteDoc.Load(Server.MapPath(uSiteKey));
                XmlNode pageListNode = siteDoc.DocumentElement.SelectSingleNode("//PageList");
                // pageNodeList holds only direct Page children of PageList, while refNode is
                // searched anywhere in the document.
                XmlNodeList pageNodeList = pageListNode.SelectNodes("Page");
                XmlNode refNode = siteDoc.DocumentElement.SelectSingleNode("//Page[@Name=" + SiteUserHelper.XPathLiteral(uPageName) + "]");
                if (Request["action"].ToString() == "deletepage")
                {

                    if (pageNodeList[0].Attributes["Name"].Value == uPageName)
                    {
                        if (pageNodeList.Count > 1) redirectURL = Request["SiteURL"].ToString() + "?Page=" + pageNodeList[1].Attributes["Name"].Value + "&action=customize";
                        else redirectURL = Request["SiteURL"].ToString() + "?action=customize";
                    }
                    else redirectURL = Request["SiteURL"].ToString() + "?Page=" + pageNodeList[0].Attributes["Name"].Value + "&action=customize";


                    // Deleting a template detaches its users: every other page whose ReferPage
                    // names it gets ReferPage cleared, and so do the matching portlets in that
                    // page's own file, found through its View path under SiteRootURL; those pages
                    // must carry a ReferPage attribute.
                    if (refNode.Attributes["Template"].Value.ToLower() == "true")
                    {
                        for (int i = 0; i < pageNodeList.Count; i++)
                        {
                            if (pageNodeList[i].Attributes["Name"].Value != uPageName && pageNodeList[i].Attributes["ReferPage"].Value == uPageName)
                            {
                                pageNodeList[i].Attributes["ReferPage"].Value = "";
                                string referPageURL = Request["SiteRootURL"].ToString() + pageNodeList[i].Attributes["View"].Value;
                                string referPagePath = Server.MapPath(referPageURL);
                                XmlDocument pageDoc = new XmlDocument();

                                if (File.Exists(referPagePath))
                                {
                                    pageDoc.Load(referPagePath);
                                    XmlNodeList referPortletNodeList = pageDoc.SelectNodes("//Portlet[@ReferPage=" + SiteUserHelper.XPathLiteral(refNode.Attributes["Name"].Value) + "]");
                                    for (int j = 0; j < referPortletNodeList.Count; j++)
                                    {
                                        referPortletNodeList[j].Attributes["ReferPage"].Value = "";
                                    }
                                    pageDoc.Save(referPagePath);
                                }
                            }
                        }
                    }
                    // The node is not removed: it is marked Status "Deleted" and its View file
                    // stays on disk.
                    pageConfigURL = refNode.Attributes["View"].Value;

                    if (refNode.Attributes["Status"] != null)
                    {
                        refNode.Attributes["Status"].Value = "Deleted";
                    }
                    else
                    {
                        XmlAttribute xa = siteDoc.CreateAttribute("Status");
                        xa.Value = "Deleted";
                        refNode.Attributes.Append(xa);
                    }
                    // After a delete, the return link goes to the site's 404 page in preview mode.
                    redirectURL = "~/" + Request["SiteName"].ToString() + "/404?Preview=true&EditAdmin=true&action=" + Request["EditMode"] + "&EditMode=" + Request["EditMode"];
                    redirectURL = this.ResolveUrl(redirectURL);

                }
                else
                {
                    // Edit updates the existing node in place; the page name stays as it was.
                    refNode.Attributes["Title"].Value = pageTitle;
                    refNode.Attributes["Description"].Value = pageDescription;

                    if (VisibleCheckBox.Checked) refNode.Attributes["Visible"].Value = "True";
                    else refNode.Attributes["Visible"].Value = "False";
                    if (refNode.Attributes["Template"] != null)
                    {
                        if (TemplateCheckBox.Checked)
                        {
                            refNode.Attributes["Template"].Value = "True";
                            refNode.Attributes["Visible"].Value = "False";
                        }
                        else
                        {
                            refNode.Attributes["Template"].Value = "False";
                        }
                    }
                    // AddExtraAttribute runs before the layout and template fields are set, so
                    // those two are written last.
                    AddExtraAttribute(refNode, siteDoc);

                    if (refNode.Attributes["LayoutTemplateURL"] != null)
                    {
                        refNode.Attributes["LayoutTemplateURL"].Value = LayoutTemplateList.SelectedValue;
                    }

                    if (refNode.Attributes["ReferPage"] != null)
                    {
                        refNode.Attributes["ReferPage"].Value = PageTemplateList.SelectedValue;
                    }
                    // When a preview config path is given, every Portlet there that already has
                    // ReferPage is pointed at the newly chosen template; the path goes through
                    // SecurityHelper.MapPathInside with the sites folder before it is loaded and
                    // saved.
                    if (Request["PreviewViewConfig"] != null)
                    {
                        XmlDocument templateDoc = new XmlDocument();
                        templateDoc.Load(SecurityHelper.MapPathInside(Request["PreviewViewConfig"].ToString(), SyririoGlobal.sitesTopURL));
                        XmlNodeList refPortletList = templateDoc.SelectNodes("//Portlet");
                        for (int i = 0; i < refPortletList.Count; i++)
                        {
                            if (refPortletList[i].Attributes["ReferPage"] != null)
                                refPortletList[i].Attributes["ReferPage"].Value = PageTemplateList.SelectedValue;
                        }
                        templateDoc.Save(SecurityHelper.MapPathInside(Request["PreviewViewConfig"].ToString(), SyririoGlobal.sitesTopURL));
                    }
                    // PageURL changes only when text is typed or AutomaticURL is checked;
                    // otherwise the stored value is kept.
                    if (PageURL.Text.Trim() != "")
                    {
                        PageHelper.CreateAttribute(siteDoc, refNode, "PageURL", PageURL.Text.Trim());
                    }
                    else if (AutomaticURL.Checked)
                    {
                        PageHelper.CreateAttribute(siteDoc, refNode, "PageURL", PageHelper.GetPathURL(siteDoc, PageKey.Text, Title.Text));
                    }

                    redirectURL = "~/" + Request["SiteName"].ToString() + "/" + PageKey.Text + "?EditAdmin=true&action=" + Request["EditMode"] + "&EditMode=" + Request["EditMode"] + "&Preview=true";
                    redirectURL = this.ResolveUrl(redirectURL);
                }
                if (File.Exists(Server.MapPath(siteURL + pageConfigURL)))
                {
                    ErrorMsg.Text = "Page has been deleted , please close this ! Please click <a href='" + HttpUtility.HtmlAttributeEncode(redirectURL) + "' target='_top' > Here to return</a>";
                }
                else
                {
                    ErrorMsg.Text = "Page configuration has been updated ! ! Please click <a href='" + HttpUtility.HtmlAttributeEncode(redirectURL) + "' target='_top' > Here to return</a>";
                }


                // After saving, a chosen page template is applied to the page by
                // PortalControlPanel.UpdatePageFromTemplate; this also runs in the delete path.
                siteDoc.Save(Server.MapPath(uSiteKey));
                if (PageTemplateList.SelectedValue != "") PortalControlPanel.UpdatePageFromTemplate(uSiteKey, PageKey.Text, PageTemplateList.SelectedValue);

            }
            catch (Exception excep)
            {
                // Any failure shows only the exception message; the site file is saved only when
                // every step before it succeeded.
                ErrorMsg.Text = excep.Message;
            }
        }
    }

    protected void AddExtraAttribute(XmlNode pageNode, XmlDocument siteDoc)
    {
        XmlAttribute xa;
        // Each field below follows the same rule: overwrite the attribute when it exists,
        // otherwise create it on the site document and append it.
        if (pageNode.Attributes["AllowPageCache"] != null)
        {
            pageNode.Attributes["AllowPageCache"].Value = AllowPageCache.SelectedValue.ToLower();
        }
        else
        {
            xa = siteDoc.CreateAttribute("AllowPageCache");
            xa.Value = AllowPageCache.SelectedValue.ToLower();
            pageNode.Attributes.Append(xa);
        }

        if (pageNode.Attributes["CacheDuration"] != null)
        {
            pageNode.Attributes["CacheDuration"].Value = PageCacheTime.Text;
        }
        else
        {
            xa = siteDoc.CreateAttribute("CacheDuration");
            xa.Value = PageCacheTime.Text;
            pageNode.Attributes.Append(xa);
        }
        // Caching off ("no" or nothing selected) blanks the duration; otherwise the typed time is
        // used, or the Site element's PageCacheTime, e.g. "yes" with a blank box and a site value
        // of "60" stores "60".
        if (AllowPageCache.SelectedValue == "no" || AllowPageCache.SelectedValue == "")
        {
            pageNode.Attributes["CacheDuration"].Value = "";
        }
        else
        {
            if (PageCacheTime.Text.Trim() != "") pageNode.Attributes["CacheDuration"].Value = PageCacheTime.Text;
            else
            {
                pageNode.Attributes["CacheDuration"].Value = siteDoc.SelectSingleNode("//Site").Attributes["PageCacheTime"].Value;
            }
        }



        if (pageNode.Attributes["EffectiveFrom"] != null)
        {
            pageNode.Attributes["EffectiveFrom"].Value = EffectiveFrom.Text;
        }
        else
        {
            xa = siteDoc.CreateAttribute("EffectiveFrom");
            xa.Value = EffectiveFrom.Text;
            pageNode.Attributes.Append(xa);
        }

        if (pageNode.Attributes["EffectiveTo"] != null)
        {
            pageNode.Attributes["EffectiveTo"].Value = EffectiveTo.Text;
        }
        else
        {
            xa = siteDoc.CreateAttribute("EffectiveTo");
            xa.Value = EffectiveTo.Text;
            pageNode.Attributes.Append(xa);
        }

        if (pageNode.Attributes["RedirectTo"] != null)
        {
            pageNode.Attributes["RedirectTo"].Value = RedirectTo.Text;
        }
        else
        {
            xa = siteDoc.CreateAttribute("RedirectTo");
            xa.Value = RedirectTo.Text;
            pageNode.Attributes.Append(xa);
        }




        // UpdateDate is set to local time on every save, in the fixed text pattern shown.
        if (pageNode.Attributes["UpdateDate"] == null)
        {
            xa = pageNode.OwnerDocument.CreateAttribute("UpdateDate");
            xa.Value = DateTime.Now.ToString("yyyy/MM/dd hh:mm:ss");
            pageNode.Attributes.Append(xa);

        }
        else
        {
            pageNode.Attributes["UpdateDate"].Value = DateTime.Now.ToString("yyyy/MM/dd hh:mm:ss");
        }
        // CreateDate is written only when missing, so it keeps the first save's time.
        if (pageNode.Attributes["CreateDate"] == null)
        {
            xa = pageNode.OwnerDocument.CreateAttribute("CreateDate");
            xa.Value = DateTime.Now.ToString("yyyy/MM/dd hh:mm:ss");
            pageNode.Attributes.Append(xa);
        }
        // An existing Status becomes "Edited", and a node without one starts as "Drafted".
        if (pageNode.Attributes["Status"] != null)
        {
            pageNode.Attributes["Status"].Value = "Edited";
        }
        else
        {
            xa = siteDoc.CreateAttribute("Status");
            xa.Value = "Drafted";
            pageNode.Attributes.Append(xa);
        }

        // The login comes from the site user node returned for the current user; a node without a
        // Login attribute gives an empty string.
        string UserID = SiteUserHelper.GetUserID(this.Context);
        XmlNode updateUserNode = SiteUserHelper.GetSiteUserNode(pageNode, UserID, Request.UserHostAddress, Request.Browser.Browser);
        string UserLogin = "";
        if (updateUserNode.Attributes["Login"] != null) UserLogin = updateUserNode.Attributes["Login"].Value;



        // CreateBy is written once; UpdateBy is overwritten on every save.
        if (pageNode.Attributes["CreateBy"] == null)
        {
            xa = pageNode.OwnerDocument.CreateAttribute("CreateBy");
            xa.Value = UserLogin;
            pageNode.Attributes.Append(xa);
        }

        if (pageNode.Attributes["UpdateBy"] == null)
        {
            xa = pageNode.OwnerDocument.CreateAttribute("UpdateBy");
            xa.Value = UserLogin;
            pageNode.Attributes.Append(xa);
        }
        else
        {
            pageNode.Attributes["UpdateBy"].Value = UserLogin;
        }


        // Keeps Allow children in step with the role list: each selected role gets an Allow
        // element with Name set to the role and Action "Access", and each unselected role's Allow
        // element is removed, e.g. selecting only "Editors" leaves no Allow for "Guests".
        for (int i = 0; i < UserRoleControl1.RoleSelectList.Items.Count; i++)
        {
            XmlNode roleNode;
            if (UserRoleControl1.RoleSelectList.Items[i].Selected)
            {
                roleNode = pageNode.SelectSingleNode("Allow[@Name=" + SiteUserHelper.XPathLiteral(UserRoleControl1.RoleSelectList.Items[i].Value) + "]");

                if (roleNode == null)
                {
                    XmlNode newAllowNode = siteDoc.CreateNode(XmlNodeType.Element, "Allow", "");
                    XmlAttribute xa1 = siteDoc.CreateAttribute("Name");
                    xa1.Value = UserRoleControl1.RoleSelectList.Items[i].Value;
                    xa = siteDoc.CreateAttribute("Action");
                    xa.Value = "Access";
                    newAllowNode.Attributes.Append(xa1);
                    newAllowNode.Attributes.Append(xa);
                    pageNode.AppendChild(newAllowNode);
                }
                else
                {
                    roleNode.Attributes["Name"].Value = UserRoleControl1.RoleSelectList.Items[i].Value;
                    roleNode.Attributes["Action"].Value = "Access";
                }
            }
            else
            {
                roleNode = pageNode.SelectSingleNode("Allow[@Name=" + SiteUserHelper.XPathLiteral(UserRoleControl1.RoleSelectList.Items[i].Value) + "]");
                if (roleNode != null)
                {
                    roleNode.ParentNode.RemoveChild(roleNode);
                }
            }
        }
    }
    protected void CancelButton_Click(object sender, EventArgs e)
    {
        // redirectURL is the value Page_Load rebuilt on this postback, e.g.
        // "/Admin.aspx?Page=home&Target=".
        Response.Redirect(redirectURL);
    }

    protected void SaveTeamplteButton_Click(object sender, EventArgs e)
    {
        try
        {
            // Copies the page's config into the shared folder as "<TemplateName>.config", or as
            // "<PageKey>_TemplatePage.config" when no name is given, e.g. key "about" gives
            // "~/PageTemplate/about_TemplatePage.config"; both paths pass through
            // SecurityHelper.MapPathInside with their folder.
            string sourceFullName = SecurityHelper.MapPathInside(siteURL + PageKey.Text.Trim() + ".config", siteURL);
            string targetFileName = "";
            if (TemplateName.Text.Trim() == "") targetFileName = PageKey.Text.Trim() + "_TemplatePage.config";
            else targetFileName = TemplateName.Text.Trim() + ".config";
            string targetFilePath = sharedTemplateURL;

            // The shared folder is created on first use.
            if (!Directory.Exists(Server.MapPath(targetFilePath))) Directory.CreateDirectory(Server.MapPath(targetFilePath));
            string targetFullName = SecurityHelper.MapPathInside(targetFilePath + targetFileName, sharedTemplateURL);
            if (File.Exists(sourceFullName))
            {
                // Without FileOverWrite an existing target is reported and left alone; with it,
                // the target is replaced.
                if (!FileOverWrite.Checked)
                {
                    if (File.Exists(targetFullName))
                    {
                        ErrorMsg.Text = "Page template already exist !";
                    }
                    else
                    {
                        File.Copy(sourceFullName, targetFullName);
                        ErrorMsg.Text = "Page template has been saved !";
                    }
                }
                else
                {
                    File.Copy(sourceFullName, targetFullName, true);
                    ErrorMsg.Text = "Page template has been saved !";

                }
            }
            else
            {
                // With FileOverWrite checked and no source file, File.Copy throws
                // FileNotFoundException, and the catch shows its message.
                if (!FileOverWrite.Checked)
                {
                    ErrorMsg.Text = "Page configuration doesnot exist !";

                }
                else
                    File.Copy(sourceFullName, targetFullName, true);
            }
        }
        catch (Exception excep)
        {
            ErrorMsg.Text = excep.Message;
        }
    }
    protected void DeleteTemplateButton_Click(object sender, EventArgs e)
    {
        // Deletes the chosen shared template file; the message reads the selected item's text
        // before BindSharedTemplateList clears and refills the list.
        if (ShareTemplateList.SelectedValue != "")
        {
            string sourceFullName = Server.MapPath(ShareTemplateList.SelectedValue);
            if (File.Exists(sourceFullName))
            {
                File.Delete(sourceFullName);
                ErrorMsg.Text = ShareTemplateList.SelectedItem.Text + " is deleted !";
                BindTemplateList();
                BindSharedTemplateList();
            }
        }
    }
    protected void PageTemplateList_SelectedIndexChanged(object sender, EventArgs e)
    {
        // Choosing a template shows its preview, copies its layout into the layout list and locks
        // that list; choosing the blank item hides the preview and unlocks it.
        if (PageTemplateList.SelectedValue != "")
        {
            try
            {
                string referPageURL = redirectURL.Substring(0, redirectURL.LastIndexOf("?") + 1) + "Page=" + PageTemplateList.SelectedValue + "&EditAdmin=false";
                string str_script = "openFrameDialogue('Template View','" + HttpUtility.JavaScriptStringEncode(referPageURL) + "','','');";
                PreviewLinkImage.Attributes.Add("onclick", str_script);
                PreviewLinkImage.Visible = true;

                XmlDocument siteDoc = new XmlDocument();
                siteDoc.Load(Server.MapPath(uSiteKey));
                XmlNode templatePageNode = siteDoc.DocumentElement.SelectSingleNode("//Page[@Name=" + SiteUserHelper.XPathLiteral(PageTemplateList.SelectedValue) + "]");
                // The template page must carry LayoutTemplateURL; a missing attribute or a layout
                // not in the list throws, and the empty catch below hides it.
                if (templatePageNode != null && templatePageNode.Attributes["LayoutTemplateURL"].Value != "")
                {
                    LayoutTemplateList.SelectedValue = templatePageNode.Attributes["LayoutTemplateURL"].Value;
                }
                LayoutTemplateList.Enabled = false;
            }
            catch (Exception excep)
            {
            }
        }
        else
        {
            PreviewLinkImage.Visible = false;
            LayoutTemplateList.Enabled = true;
        }
        // A page template and a shared template cannot both be chosen, so the shared choice and
        // its delete button are cleared.
        ShareTemplateList.SelectedValue = "";
        DeleteTemplateButton.Enabled = false;
        SharePreviewButton.NavigateUrl = "";
        // The edit link rewrites the current URL, e.g. "...?Action=addpage&Page=home" gives
        // "...?Action=editpage&FromPage=home&Page=tmpl"; the replacements are case-sensitive.
        PageEditink.NavigateUrl = Request.Url.ToString().Replace("Action=addpage", "Action=editpage").Replace("Page=", "FromPage=") + "&Page=" + PageTemplateList.SelectedValue;
    }
    protected void CopyPageList_SelectedIndexChanged(object sender, EventArgs e)
    {
        // A copy-from page takes priority in SaveButton_Click, so both template lists are locked
        // while it is filled.
        if (copyPageFrom.Text == "")
        {
            PageTemplateList.Enabled = true;
            LayoutTemplateList.Enabled = true;

        }
        else
        {
            PageTemplateList.Enabled = false;
            LayoutTemplateList.Enabled = false;
        }
    }
    protected void ShareTemplateList_SelectedIndexChanged(object sender, EventArgs e)
    {
        // The preview link keeps redirectURL up to its "?" and adds preview flags.
        string referPageURL = redirectURL.Substring(0, redirectURL.LastIndexOf("?") + 1) + "Preview=true&EditAdmin=false";
        string str_script = "openDialogue('Template View','" + HttpUtility.JavaScriptStringEncode(referPageURL) + "');";
        SharePreviewButton.Attributes.Add("onclick", str_script);

        // Picking a shared template clears the page template, matching the precedence rule in
        // SaveButton_Click; delete is enabled only when a file is chosen.
        PageTemplateList.SelectedValue = "";
        if (ShareTemplateList.SelectedValue != "") DeleteTemplateButton.Enabled = true;
        else DeleteTemplateButton.Enabled = false;
    }
    protected void LayoutTemplateList_SelectedIndexChanged(object sender, EventArgs e)
    {
        // While a page template is chosen, the layout choice is reset to blank, since the template
        // decides the layout.
        if (PageTemplateList.SelectedValue != "")
        {
            LayoutTemplateList.SelectedValue = "";
        }
        if (LayoutTemplateList.SelectedValue != "")
        {
            string str_url = redirectURL + "&action=selectLayout&PreviewPageTemplateURL=" + LayoutTemplateList.SelectedValue + "&EditAdmin=false";
            string str_script = "openDialogue('Template View','" + HttpUtility.JavaScriptStringEncode(str_url) + "');";
            layoutIcon.Attributes.Add("onclick", str_script);
        }
        XmlDocument siteDoc = new XmlDocument();
        siteDoc.Load(Server.MapPath(uSiteKey));

        // The layout element is found by its URL, and the icon shows its preview image only if
        // that file exists on disk.
        XmlNode layoutTNode = siteDoc.DocumentElement.SelectSingleNode("//LayoutTemplate[@URL=" + SiteUserHelper.XPathLiteral(LayoutTemplateList.SelectedValue) + "]");
        if (layoutTNode.Attributes["previewURL"] != null && layoutTNode.Attributes["previewURL"].Value.Trim() != "" && File.Exists(Server.MapPath(layoutTNode.Attributes["previewURL"].Value.Trim())))
        {
            layoutIcon.ImageUrl = layoutTNode.Attributes["previewURL"].Value;
        }

    }
}
