using System;
using System.Collections.Specialized;
using System.IO;
using System.Text;
using System.Web;
using System.Web.Caching;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Web.UI.HtmlControls;
using PelsaTia;

public class PortalStart : PelsaTia.SyririoServicePage, System.Web.SessionState.IRequiresSessionState
{

protected System.Web.Profile.DefaultProfile Profile {
    get {
        return ((System.Web.Profile.DefaultProfile)(this.Context.Profile));
    }
}
protected PelsaTia.Global ApplicationInstance {
    get {
        return ((PelsaTia.Global)(this.Context.ApplicationInstance));
    }
}

protected void Page_Load(object sender, System.EventArgs e)
{

    SetEditorState(userRole);

    if (Request["ViewConfig"] != null)
    {
        view = Server.MapPath(Request["ViewConfig"].ToString());
        if (view == "")
        {
            ErrorMsg.Visible = true;
            ErrorMsg.InnerHtml = "<br><br><br><p style='color:red;font-size:12pt;'>Please create a page first !</p>";
        }
    }

    if (Request["PreviewViewConfig"] != null)
    {
        previewView = Server.MapPath(Request["PreviewViewConfig"].ToString());
    }

    if (Request.RawUrl.IndexOf("?") != -1 && Request["SiteURL"] != null)
    {
        propertyURL = Request["SiteURL"].ToString() + "?Page=" + Request["Page"].ToString() + "&EditAdmin=true&Target=~/Component/EditPortlet.aspx&parentURL=" + Server.UrlEncode(Request.RawUrl) + "&Preview=true";
    }

    if (!IsPostBack)
    {
        RendorPageControl();
    }
}



void RendorPageControl()
{
    if (Request["ScreenHeight"] != null)
    {
        designWindowY = int.Parse(Request["ScreenHeight"].ToString()) - 190;
    }

    if (Request["PageTemplateURL"] != null && Request["PageTemplateURL"].ToString() != "" && System.IO.File.Exists(Server.MapPath(Request["PageTemplateURL"].ToString())))
    {
        defaultLayout = Request["PageTemplateURL"].ToString();
    }

    if (Request["PreviewPageTemplateURL"] != null && Request["PreviewPageTemplateURL"].ToString() != "" && System.IO.File.Exists(Server.MapPath(Request["PreviewPageTemplateURL"].ToString())))
    {
        defaultLayout = Request["PreviewPageTemplateURL"].ToString();
    }

    LayoutMaster = (CommonControl_DesignControl_PortletLayoutMaster)LoadControl(defaultLayout);
    LayoutMaster.UserID = userID;
    LayoutMaster.UserRole = userRole;


    if (Request["action"] != null && Request["action"].ToString() == "customize")
    {
        if (!allowAdmin)
        {
            return;
        }

        LayoutDIV.Controls.Add(LayoutMaster);
        LayoutDIV.Style.Add("overflow", "inherit");
        LayoutMaster.EditMode = "min";
        LayoutMaster.ViewName = previewView;
        LayoutMaster.CellPadding = 3;
        if (Request.Browser.Browser == "IE")
        {
            LayoutMaster.DefaultHeight = "120";
        }
        else
        {
            LayoutMaster.DefaultHeight = "";
        }

        LayoutMaster.DefaultWidth = "";

        LayoutMaster.RenderPortletLayout();

        PortletListManager1.SelectedPortList = LayoutMaster.UserSelectedPortletList;
        PortletListManager1.UserRole = userRole;


        PropertyContainer.Attributes.Add("src", propertyURL);
    }
    else if (Request["action"] != null && Request["action"].ToString() == "preview")
    {
        if (!allowAdmin)
        {
            return;
        }
        LayoutDIV.Style.Add("overflow", "inherit");

        ContentContainer.Visible = false;

        MasterLayoutControl.Controls.Add(LayoutDIV);

        ContentContainer.Visible = false;

        PropertyContainer.Attributes.Add("src", propertyURL);

        PortletListManager1.Visible = false;

        hideRightPanel.Visible = false;

        RightControlPanel.Style.Add("display", "none");

        ToggelLefPane.Visible = false;

        LayoutDIV.Controls.Add(LayoutMaster);

        LayoutMaster.EditMode = "preview";
        LayoutMaster.ViewName = previewView;
        LayoutMaster.CellPadding = 0;
        LayoutMaster.BorderWidth = "0";
        LayoutMaster.LayoutBack = "";
        LayoutMaster.DefaultHeight = "";
        LayoutMaster.DefaultWidth = "";
        LayoutMaster.DisableAutoDrop = "true";

        LayoutMaster.RenderPortletLayout();

        PortletListManager1.SelectedPortList = LayoutMaster.UserSelectedPortletList;
        PortletListManager1.UserRole = userRole;
    }
    else if (Request["action"] != null && Request["action"].ToString() == "selectLayout")
    {

        LayoutDIV.Style.Add("overflow", "inherit");
        PortletListManager1.Visible = false;

        hideRightPanel.Visible = false;

        RightControlPanel.Visible = false;
        ToggelLefPane.Visible = false;

        BottomPane.Visible = false;
        TopPane.Visible = false;

        LayoutDIV.Controls.Add(LayoutMaster);

        LayoutMaster.EditMode = "min";
        LayoutMaster.ViewName = previewView;
        LayoutMaster.CellPadding = 2;
        LayoutMaster.DefaultHeight = "100";
        LayoutMaster.DefaultWidth = "";

        LayoutMaster.RenderPortletLayout();

        PortletListManager1.SelectedPortList = LayoutMaster.UserSelectedPortletList;
        PortletListManager1.UserRole = userRole;
    }
    else if (Request["action"] != null && Request["action"].ToString() == "layouttable")
    {

        if (!allowAdmin)
        {
            return;
        }

        portletlistManager_Panel.Style.Add("display", "none");
        ContentContainer.Style.Add("width", "100%");



        LayoutDIV.Style.Add("padding", "2");
        LayoutDIV.Controls.Add(LayoutMaster);
        LayoutMaster.EditMode = "layout";
        LayoutMaster.ViewName = previewView;
        LayoutMaster.CellPadding = 2;

        if (Request.Browser.Browser == "IE")
        {
            LayoutMaster.DefaultHeight = "120";
        }
        else
        {
            LayoutMaster.DefaultHeight = "";
        }

        LayoutMaster.DefaultWidth = "";

        LayoutMaster.RenderPortletLayout();


        PropertyContainer.Attributes.Add("src", propertyURL);

        PortletListManager1.SelectedPortList = LayoutMaster.UserSelectedPortletList;
        PortletListManager1.UserRole = userRole;

    }
    // show the layout for random set
    else if (Request["action"] != null && Request["action"].ToString() == "layoutrandom")
    {
        if (!allowAdmin)
        {
            return;
        }

        portletlistManager_Panel.Style.Add("display", "none");

        RightControlPanel.Style.Add("width", "0px");

        PropertyContainer.Style.Add("height", "0px");
        TopPane.Style.Add("height", "100%");

        ContentContainer.Style.Add("width", "100%");

        PropertyContainer.Attributes.Add("src", propertyURL);

        LayoutDIV.Style.Add("width", "100%");

        LayoutDIV.Controls.Add(LayoutMaster);

        LayoutMaster.EditMode = "layout";
        LayoutMaster.ViewName = previewView;
        LayoutMaster.BorderWidth = "0";
        LayoutMaster.DisableAutoDrop = "true";

        LayoutMaster.RenderPortletLayout();

        PortletListManager1.SelectedPortList = LayoutMaster.UserSelectedPortletList;
        PortletListManager1.UserRole = userRole;
    }
    else
    {
        LayoutDIV.Style.Add("overflow", "inherit");
        MasterLayoutControl.Controls.Add(LayoutDIV);

        ContentContainer.Visible = false;
        editorPanel.Visible = false;
        Editorframe.Visible = false;
        hideRightPanel.Visible = false;
        ToggelLefPane.Visible = false;
        portletlistManager_Panel.Visible = false;
        RightZone.Visible = false;

        LayoutDIV.Controls.Add(LayoutMaster);

        LayoutMaster.EditMode = "";
        LayoutMaster.ViewName = view;
        LayoutMaster.BorderWidth = "0";
        LayoutMaster.CellPadding = 0;
        LayoutMaster.DefaultWidth = "";
        LayoutMaster.DefaultHeight = "";
        LayoutMaster.DisableAutoDrop = "true";
        LayoutMaster.LayoutBack = "";

        LayoutMaster.RenderPortletLayout();

        HtmlGenericControl powerHtml = new HtmlGenericControl("div");
        powerHtml.InnerHtml = "<p style=\"vertical-align: bottom;width:100%;font-size:9pt;text-align:center;color:#3F1D89\">Powered by <a href=\"http://www.portal-vendor.example\" target='_new' style=\"color:#E43532;text-decoration: none\">AlviLor</a>&nbsp;&nbsp;</p>";
        Form.Controls.Add(powerHtml);
    }
}
void LoadAdminControl()
{
    Design_PortletListManager PortletListManager = (Design_PortletListManager)LoadControl("~/CommonControl/DesignControl/PortletListManager.ascx");
    PortletListManager.EnableViewState = true;

    PortletListManager.SelectedPortList = LayoutMaster.UserSelectedPortletList;

    CommonControl_DesignControl_SiteMapASTree SiteMapASTree = (CommonControl_DesignControl_SiteMapASTree)LoadControl("CommonControl/DesignControl/SiteMapASTree.ascx");
    SiteMapASTree.EnableViewState = true;
    SiteMapNavigator.Controls.Add(SiteMapASTree);

    CommonControl_DesignControl_LayoutTemplateNavigator LayoutTemplateNavigator = (CommonControl_DesignControl_LayoutTemplateNavigator)LoadControl("CommonControl/DesignControl/LayoutTemplateNavigator.ascx");
    LayoutTemplateNavigator.EnableViewState = true;
    LayoutNavigator.Controls.Add(LayoutTemplateNavigator);
}
public void ProcessContextRequest()
{
    string rawURL = "";
    string RootURL = "";
    string ConfigURL;
    string currentSiteConfigURL = "";
    string currentViewConfigURL = "";

    string PreviewSiteKey = "";



    rawURL = Request.RawUrl;

    _context = this.Context;

    if (System.Configuration.ConfigurationManager.AppSettings["SitesListURL"] != null)
    {
        siteListURL = System.Configuration.ConfigurationManager.AppSettings["SitesListURL"].ToString();
    }


    //Try get site key from special parameters
    if (Request["Site"] != null && Request["Site"].ToString() != "")
    {
        if (Request["Site"].ToString().IndexOf("/") == -1)
            sitekey = Request["Site"].ToString();
        else
            sitekey = Request["Site"].ToString().Substring(0, Request["Site"].ToString().IndexOf("/"));
    }
    else if (Request["SiteName"] == null || Request["SiteName"].ToString() == "")
    {
        if (rawURL.IndexOf("?") >= 0)
        {
            RootURL = rawURL.Substring(0, rawURL.IndexOf("?"));
        }
        else
        {
            RootURL = rawURL;
        }
        sitekey = RootURL.Substring(RootURL.LastIndexOf("/") + 1);


        //missing enoughs information for locating site config!
        if (sitekey == null || sitekey.Length == 0)
        {
            Response.End();
        }
    }
    else if (Request["SiteName"] != null)
    {
        sitekey = Request["SiteName"].ToString();
    }

    // get current enviroment site key
    currentSiteConfigURL = PelsaTia.CommonHelper.SitePublishHelper.GetSiteConfiguration(Server.MapPath(siteListURL), sitekey);

    if (currentSiteConfigURL.Trim() == "")
    {
        Response.Redirect("~/ErrorPage.aspx?Message=There is no such site!");
    }

    RootURL = currentSiteConfigURL.Substring(0, currentSiteConfigURL.LastIndexOf("/") + 1);

    String previewViewConfigURL = "";

    String PreviewSiteName = sitekey + "_Preview";

    siteDoc = new System.Xml.XmlDocument();

    // get preview enviroment site key
    PreviewSiteKey = currentSiteConfigURL.Replace("/" + sitekey + "/", "/" + PreviewSiteName + "/");

    String siteConfigPath = "";


    if ((Request["EditAdmin"] != null && Request["EditAdmin"].ToString() != ""))
    {
        siteConfigPath = Server.MapPath(PreviewSiteKey);
    }
    else
    {
        siteConfigPath = Server.MapPath(currentSiteConfigURL);
    }

    siteDoc.Load(siteConfigPath);

    userID = PelsaTia.CommonHelper.SiteUserHelper.GetUserID(this.Context);



    // check the site manage settings
    string siteStatus = PelsaTia.CommonHelper.SiteUserHelper.GetSiteStatus(siteDoc, siteConfigPath, sitekey, PreviewSiteName, Request["Activation"], userID, Request.UserHostAddress, Request.Browser.Browser, ref pageCahceTime,ref loginValid, ref userRole, ref sessionExpired);

    if (siteStatus != "true")
    {
        targetUrl = "~/ErrorPage.aspx?Message=This site is not activated yet ! plaease activate it from the contact mail !";
        Server.Transfer(targetUrl);
    }


    para = "SiteKey=" + currentSiteConfigURL + "&SiteRootURL=" + RootURL;

    para += "&SiteName=" + sitekey;

    if (Request["SiteURL"] != null && Request["SiteURL"].ToString() != "")
    {
        para += "&SiteURL=" + Request["SiteURL"];
    }
    else
    {
        string requestURL;
        if (rawURL.IndexOf("?") >= 0)
        {
            requestURL = rawURL.Substring(0, rawURL.IndexOf("?"));
        }
        else
            if (Request["Site"] != null && rawURL.IndexOf(Request["Site"].ToString()) != -1)
            {
                requestURL = rawURL.Substring(0, rawURL.IndexOf(Request["Site"].ToString()) + sitekey.Length);
            }
            else
            {
                requestURL = rawURL;
            }

        para += "&SiteURL=" + requestURL;
    }


    String PageNameParameter = "";

    if (Request["Page"] != null && Request["Page"].ToString() != "")
    {
        pageName = Request["Page"].ToString();
    }
    // the other way to choice view is by "view" param
    else if (Request["View"] != null && Request["View"].ToString() != "")
    {
        pageName = Request["View"].ToString();
        PageNameParameter = rawURL.Substring(rawURL.IndexOf(sitekey) + sitekey.Length + 1);
        int endPos = PageNameParameter.LastIndexOf("?");
        if (endPos != -1)
        {
            PageNameParameter = PageNameParameter.Substring(0, endPos);
        }
    }



    ConfigURL = RootURL + PelsaTia.CommonHelper.PageHelper.GetViewConfigURL(siteDoc, sitekey,targetUrl,this.Context, ref isAuthedUser, ref pageAvailable, ref userRole, ref pagelayoutTemplate, ref allowPageCache, ref pageCahceTime, ref pageName, ref PageNameParameter);

    para += "&PreviewSiteName=" + PreviewSiteName;
    para += "&PreviewSiteKey=" + PreviewSiteKey;
    para += "&PreviewSiteRootURL=" + RootURL.Replace("/" + sitekey + "/", "/" + sitekey + "_Preview/");

    previewViewConfigURL = ConfigURL.Replace("/" + sitekey + "/", "/" + PreviewSiteName + "/");

    string viewConfigURL = "";
    if (Request["Preview"] != null && Request["Preview"].ToString() != "")
    {
        viewConfigURL = previewViewConfigURL;
    }
    else
    {
        viewConfigURL = ConfigURL;
    }

    currentViewConfigPath = this.Page.MapPath(viewConfigURL);

    const String PageURLParameterName = "Page";
    const String ViewConfigURLParameterName = "ViewConfig";
    const String UserActionParameterName = "Action";
    const String PortletNameParameterName = "PortletName";
    const String PortletInstanceParameterName = "Instance";
    const String SaveConfigureURLParameterName = "SaveConfigureURL";
    const String PageTemplateURLParameterName = "PageTemplateURL";

    para += "&" + PageURLParameterName + "=" + pageName;
    para += "&" + ViewConfigURLParameterName + "=" + Server.UrlEncode(viewConfigURL);
    para += "&" + SaveConfigureURLParameterName + "=" + Server.UrlEncode(ConfigURL);
    para += "&PreviewViewConfig=" + Server.UrlEncode(previewViewConfigURL);

    if (Request["Action"] != null)
        para += "&" + UserActionParameterName + "=" + Request["Action"].ToString();
    else
        para += "&" + UserActionParameterName + "=";

    if (Request["PortletName"] != null)
        para += "&" + PortletNameParameterName + "=" + Request["PortletName"];
    else
        para += "&" + PortletNameParameterName + "=";

    if (Request["Instance"] != null && Request["Instance"].ToString() != "")
        para += "&" + PortletInstanceParameterName + "=" + Request["Instance"];
    else
        para += "&" + PortletInstanceParameterName + "=";

    if (pagelayoutTemplate != "")
        para += "&" + PageTemplateURLParameterName + "=" + pagelayoutTemplate;


    NameValueCollection coll = Request.QueryString;


    //filter the di parameter from parameter string
    foreach (string key in coll.AllKeys)
    {
        if (key.ToLower() != "sitekey" && key.ToLower() != "siteurl" && key.ToLower() != "sitename" && key.ToLower() != "page" && key.ToLower() != "action" && key.ToLower() != "portletname" && key.ToLower() != "instance" && key.ToLower() != "viewconfig" && key.ToLower() != "pagetemplateurl" && key.ToLower() != "previewviewconfig" && key.ToLower() != "saveconfigureurl" && key.ToLower() != "preview" && key.ToLower() != "view" && key.ToLower() != "siterooturl" && key.ToLower() != "previewsitekey" && key.ToLower() != "previewsiterooturl")
        {
            para += "&" + key + "=" + Server.UrlEncode(coll[key]);
        }
    } // end for

    defaultTarget = true;

    targetUrl = "~/PortalStart.aspx";




    string cacheDIR = Server.MapPath(RootURL + "/PageCache/");

    if (!System.IO.Directory.Exists(cacheDIR))
    {
        try
        {
            System.IO.Directory.CreateDirectory(cacheDIR);
        }
        catch (Exception ex)
        { 
            //do not have auth to create folder, cancel cache
            allowPageCache = "false";
        }
    }


    //get page cache file name and path
    fileUrl = PelsaTia.CommonHelper.PageHelper.GetCachePageLocation(RootURL + "/PageCache/", pageName, PageNameParameter);
    filename = Server.MapPath(fileUrl);


    //session expired
    if (sessionExpired)
    {
        if (Request.Cookies["UserLogin"] != null)
        {
            Response.Cookies["UserLogin"].Expires = System.DateTime.Now.AddDays(-1d);
        }


        Session["UserLogin"] = null;
        AdminSessionTimeOut();
        return;
    }
    else if (loginValid == "false" && Request["action"] != null && Request["action"].ToString().Trim() != "")
    {
        AdminSessionTimeOut();
        return;
    }



    //check if current user has enough authority to use site admin function or assess some secret page
    if (!this.isAuthedUser && userRole.ToLower() != "admin")
    {
        if (Request["action"] != null && Request["action"].ToString().Trim() != "")
        {
            targetUrl = "~/Redirect.aspx?SiteKey=" + sitekey;
            Response.Redirect(targetUrl);
            return;
        }

        targetUrl = "/" + sitekey + noPermissionPage;
        Response.Redirect(targetUrl);
        return;
    }

    // treat differently according to the requested mode
    if (Request["Mode"] != null && Request["Mode"].ToString().ToLower() == "data")
    {
        base.ProcessDataRequest(currentViewConfigPath, userID);
        return;
    }

    if (Request["Mode"] != null && Request["Mode"].ToString().ToLower() == "htm")
    {        
        CheckTransferTarget(Request["Target"].ToString());
        Server.Transfer(Request["Target"].ToString() + "?" + para, false);
        return;
    }

    //Call editor engine to download exist file, and write to response stream
    if (Request["Mode"] != null && Request["Mode"].ToString().ToLower() == "editordownload")
    {
        string editorname = "";
        string downloadURL = "";

        //get editor name from request context
        if (Request["EditorName"] != null)
            editorname = Request["EditorName"].ToString();

        //get file name from request context
        if (Request["DownloadURL"] != null)
            downloadURL = Request["DownloadURL"].ToString();

        //process download request
        Response.Write(ProcessEditorDownload(editorname, downloadURL,userID));

        Response.End();

        return;
    }

    //Call editor engine to rollback file state to saved or default value ,and refresh the display content
    if (Request["Mode"] != null && Request["Mode"].ToString().ToLower() == "editorrollback")
    {
        string editorname = "";
        string downloadURL = "";

        //get editor name from request context
        if (Request["EditorName"] != null)
            editorname = Request["EditorName"].ToString();

        //get source file name from request context
        if (Request["DownloadURL"] != null)
            downloadURL = Request["DownloadURL"].ToString();

        //process rollback request
        Response.Write(ProcessEditorRollback(editorname, downloadURL, userID));

        Response.End();

        return;
    }

    // package, editor text and compile modes change the server: only a role that the site lets use the admin menu may call them
    if (Request["Mode"] != null && Array.IndexOf(new string[] { "packagedownload", "packageuninstall", "packageupdate", "saveeditortext", "compilecode" }, Request["Mode"].ToString().ToLower()) != -1 && !PelsaTia.CommonHelper.SiteUserHelper.AllowSiteEditMode(siteDoc, userRole))
    {
        targetUrl = "~/Redirect.aspx?SiteKey=" + sitekey;
        Response.Redirect(targetUrl);
        return;
    }

    if (Request["Mode"] != null && Request["Mode"].ToString().ToLower() == "packagedownload")
    {
        string packageName = "";
        string packageVersion = "";
        string packageSourceName = "";

        //get package name from request context
        if (Request["PackageName"] != null)
            packageName = Request["PackageName"].ToString();

        //get version from request context
        if (Request["Version"] != null)
            packageVersion = Request["Version"].ToString();

        //get package source from request context
        if (Request["Source"] != null)
            packageSourceName = Request["Source"].ToString();

        String logPath = this.Page.MapPath(SyririoGlobal.packageListURL);
        PelsaTia.CommonHelper.NuGetWebClient client = new PelsaTia.CommonHelper.NuGetWebClient(packageSourceName);
        client.packageLogPath = logPath;

        client.currentUser = userID;

        //process install request
        Response.Write(client.InstallPackage(packageName, packageVersion));

        Response.End();

        return;
    }

    if (Request["Mode"] != null && Request["Mode"].ToString().ToLower() == "packageuninstall")
    {
        string packageName = "";
        string packageVersion = "";
        string packageSourceName = "";

        //get package name from request context
        if (Request["PackageName"] != null)
            packageName = Request["PackageName"].ToString();

        //get version from request context
        if (Request["Version"] != null)
            packageVersion = Request["Version"].ToString();

        //get package source from request context
        if (Request["Source"] != null)
            packageSourceName = Request["Source"].ToString();

        String logPath = this.Page.MapPath(SyririoGlobal.packageListURL);
        PelsaTia.CommonHelper.NuGetWebClient client = new PelsaTia.CommonHelper.NuGetWebClient(packageSourceName);
        client.packageLogPath = logPath;

        client.currentUser = userID;

        //process uninstall request
        Response.Write(client.UnInstallPackage(packageName, packageVersion));

        Response.End();


        return;
    }

    if (Request["Mode"] != null && Request["Mode"].ToString().ToLower() == "packageupdate")
    {
        string packageName = "";
        string packageVersion = "";
        string packageSourceName = "";

        //get package name from request context
        if (Request["PackageName"] != null)
            packageName = Request["PackageName"].ToString();

        //get version from request context
        if (Request["Version"] != null)
            packageVersion = Request["Version"].ToString();

        //get package source from request context
        if (Request["Source"] != null)
            packageSourceName = Request["Source"].ToString();

        String logPath = this.Page.MapPath(SyririoGlobal.packageListURL);
        PelsaTia.CommonHelper.NuGetWebClient client = new PelsaTia.CommonHelper.NuGetWebClient(packageSourceName);
        client.packageLogPath = logPath;

        client.currentUser = userID;

        //process update request
        Response.Write(client.UpdatePackage(packageName, packageVersion));

        Response.End();


        return;
    }

    // set html text from webpage code editor
    if (Request["Mode"] != null && Request["Mode"].ToString().ToLower() == "saveeditortext")
    {
        string propertyName = "";
        string sourceCode = "";
        string fileURL = "";


        //get property name from request context
        if (Request["propertyName"] != null)
            propertyName = Request["propertyName"].ToString();

        //get source code from request context
        if (Request["sourceCode"] != null)
            sourceCode = Request["sourceCode"].ToString();

        //get leading file name from request context
        if (Request["fileURL"] != null)
            fileURL = Request["fileURL"].ToString();


        //process html text save.
        Response.Write(SaveFileContent(sourceCode, fileURL, sitekey, pageName, propertyName, PreviewSiteKey));

        Response.End();

        return;
    }

    // compile source code from webpage code editor
    if (Request["Mode"] != null && Request["Mode"].ToString().ToLower() == "compilecode")
    {
        string sourceCode = "";

        //get source code from request context
        if (Request["sourceCode"] != null)
            sourceCode = Request["sourceCode"].ToString();

        //process code compile.
        Response.Write(CompileCode(sourceCode));

        Response.End();

        return;
    }

    if (Request["Target"] != null && Request["Target"].ToString() != "")
    {
        CheckTransferTarget(Request["Target"].ToString());
        Server.Transfer(Request["Target"].ToString() + "?" + para, true);
    }
    else
    {
        Context.RewritePath((targetUrl), "", para);
    }
}



// append information to master form as hideen field, help the javascript in cleint to work !
void AddPostParameter(string key, string value)
{
    HtmlInputHidden hiddenField = new HtmlInputHidden();
    hiddenField.ClientIDMode = ClientIDMode.Static;
    hiddenField.ID = key;
    hiddenField.Value = Server.UrlEncode(value);
    masterform.Controls.Add(hiddenField);
}


/// <summary>
/// Shows the admin controls for a signed-in role, otherwise hides header and footer.
/// </summary>
/// <param name="userRole"></param>
void SetEditorState(string userRole)
{
    if (Request["EditAdmin"] == null || Request["EditAdmin"].ToString() == "true")
    {
        if (userRole != null && userRole != "")
        {
            allowAdmin = true;

            adminCtl = (SiteAdminMenu)LoadControl("~/CommonControl/NavigationControl/AdminMenu.ascx");
            adminCtl.UserRole = userRole;
            AdminMenuHolder.Controls.Add(adminCtl);

            RightControlPanel.Style.Add("display", "block");

            adminCtl.ViewStateMode = System.Web.UI.ViewStateMode.Enabled;

            SiteMapNavigator1.ViewStateMode = System.Web.UI.ViewStateMode.Enabled;
            LayoutNavigator1.ViewStateMode = System.Web.UI.ViewStateMode.Enabled;
            UserListNavigator.ViewStateMode = System.Web.UI.ViewStateMode.Enabled;

            if (userRole.ToLower() != "admin")
            {
                UserListNavigator.Visible = false;
            }
            if (userRole.ToLower() != "super")
            {
                SiteListTree.Visible = false;
            }
        }

        else
        {
            header.Visible = false;
            footer.Visible = false;
            masterform.Action = "default";
        }
    }
}





protected override void OnPreInit(EventArgs e)
{
    base.OnPreInit(e);

    ProcessContextRequest();
}


protected override void Render(HtmlTextWriter writer)
{
    String htmlText = "";
    StringBuilder sb = new StringBuilder();
    StringWriter sw = new StringWriter(sb);
    HtmlTextWriter htmlWriter = new HtmlTextWriter(sw);


    // pass-through to physical pages
    if (allowPageCache == "file" && PelsaTia.CommonHelper.CacheHelper.GetFileCache(filename, pageCahceTime) && defaultTarget && loginValid!="true")
    {
        Response.TransmitFile(filename);
        return;
    }


    // pass-through to memory cache
    if (allowPageCache == "memory" && PelsaTia.CommonHelper.CacheHelper.GetFileCache(filename, pageCahceTime) && defaultTarget && loginValid != "true")
    {
        String key = filename;

        if (Cache[key] == null)
        {
            htmlText = System.IO.File.ReadAllText(filename);
            CacheDependency dependency = new CacheDependency(filename);

            Cache.Insert(key, htmlText, dependency);
            
        }
        writer.Write(Cache[key].ToString());
        return;
    }



    // here run while no cache generated before and related file is exist
    base.Render(htmlWriter);

    htmlText = sb.ToString();

    writer.Write(htmlText);

    if ((allowPageCache.ToLower() != "no" && !PelsaTia.CommonHelper.CacheHelper.GetFileCache(filename, pageCahceTime)) && loginValid!="true")
    {
        PelsaTia.CommonHelper.CacheHelper.GeneratePageCache(filename, htmlText, defaultTarget,loginValid);
        Response.Cache.SetExpires(DateTime.Now.AddMinutes(double.Parse(pageCahceTime)));
        Response.Cache.SetCacheability(System.Web.HttpCacheability.Public);
    }
}


// a transfer target is the control container or a component page, as the site's own links name them
private void CheckTransferTarget(string target)
{
    if (Server.MapPath(target) != Server.MapPath("~/ControlContainer.aspx"))
        PelsaTia.CommonHelper.SecurityHelper.MapPathInside(target, "~/Component/");
}

// process when session expired and admin resubmiting command
private void AdminSessionTimeOut()
{
    targetUrl = "~/Redirect.aspx?DirectURL=true&SiteKey=" + sitekey;
    Server.Transfer(targetUrl, true);
}
private System.Web.HttpContext _context;
private System.Xml.XmlDocument siteDoc;
private bool sessionExpired;
private bool defaultTarget;
private SiteAdminMenu adminCtl;
private bool allowAdmin;
private CommonControl_DesignControl_PortletLayoutMaster LayoutMaster;

private string pagelayoutTemplate = "";
private string pageCahceTime = "0";
private string allowPageCache = "true";
private string loginValid = "";
private string sitekey = "";
private bool isAuthedUser = true;
private string userRole = "";
private string noPermissionPage = "/NoPermission";

private string targetUrl = "";

private string pageName = "";

private bool pageAvailable = true;

private string filename = "";
private string fileUrl = "";

private string para = "";

private string view = "";
private string previewView = "";
private string propertyURL = "";

private string userID = "";

private int designWindowY = 768;
private string defaultLayout = "~/CommonControl/DesignControl/PortletLayoutMaster.ascx";

private string siteListURL = "";

private string currentSiteConfigPath = "";
private string currentSiteConfigURL = "";

private string currentViewConfigURL = "";
private string currentViewConfigPath = "";


        /// <summary>
        /// RakuHead control.
        /// </summary>
        /// <remarks>
        /// Auto-generated field.
        /// To modify move field declaration from designer file to code-behind file.
        /// </remarks>
        protected global::System.Web.UI.HtmlControls.HtmlHead RakuHead;

        /// <summary>
        /// AdminMenuHolder control.
        /// </summary>
        /// <remarks>
        /// Auto-generated field.
        /// To modify move field declaration from designer file to code-behind file.
        /// </remarks>
        protected global::System.Web.UI.WebControls.PlaceHolder AdminMenuHolder;

        /// <summary>
        /// header control.
        /// </summary>
        /// <remarks>
        /// Auto-generated field.
        /// To modify move field declaration from designer file to code-behind file.
        /// </remarks>
        protected global::System.Web.UI.HtmlControls.HtmlGenericControl header;

        /// <summary>
        /// MasterLayoutControl control.
        /// </summary>
        /// <remarks>
        /// Auto-generated field.
        /// To modify move field declaration from designer file to code-behind file.
        /// </remarks>
        protected global::System.Web.UI.WebControls.PlaceHolder MasterLayoutControl;

        /// <summary>
        /// PortletListManager1 control.
        /// </summary>
        /// <remarks>
        /// Auto-generated field.
        /// To modify move field declaration from designer file to code-behind file.
        /// </remarks>
        protected global::Design_PortletListManager PortletListManager1;

        /// <summary>
        /// portletlistManager_Panel control.
        /// </summary>
        /// <remarks>
        /// Auto-generated field.
        /// To modify move field declaration from designer file to code-behind file.
        /// </remarks>
        protected global::System.Web.UI.WebControls.TableCell portletlistManager_Panel;

        /// <summary>
        /// ToggelLefPane control.
        /// </summary>
        /// <remarks>
        /// Auto-generated field.
        /// To modify move field declaration from designer file to code-behind file.
        /// </remarks>
        protected global::System.Web.UI.WebControls.TableCell ToggelLefPane;

        /// <summary>
        /// LayoutDIV control.
        /// </summary>
        /// <remarks>
        /// Auto-generated field.
        /// To modify move field declaration from designer file to code-behind file.
        /// </remarks>
        protected global::System.Web.UI.WebControls.Panel LayoutDIV;

        /// <summary>
        /// editorPanel control.
        /// </summary>
        /// <remarks>
        /// Auto-generated field.
        /// To modify move field declaration from designer file to code-behind file.
        /// </remarks>
        protected global::System.Web.UI.HtmlControls.HtmlGenericControl editorPanel;

        /// <summary>
        /// Editorframe control.
        /// </summary>
        /// <remarks>
        /// Auto-generated field.
        /// To modify move field declaration from designer file to code-behind file.
        /// </remarks>
        protected global::System.Web.UI.HtmlControls.HtmlGenericControl Editorframe;

        /// <summary>
        /// hideRightPanel control.
        /// </summary>
        /// <remarks>
        /// Auto-generated field.
        /// To modify move field declaration from designer file to code-behind file.
        /// </remarks>
        protected global::System.Web.UI.WebControls.TableCell hideRightPanel;

        /// <summary>
        /// SiteMapNavigator control.
        /// </summary>
        /// <remarks>
        /// Auto-generated field.
        /// To modify move field declaration from designer file to code-behind file.
        /// </remarks>
        protected global::System.Web.UI.WebControls.PlaceHolder SiteMapNavigator;

        /// <summary>
        /// SiteMapNavigator1 control.
        /// </summary>
        /// <remarks>
        /// Auto-generated field.
        /// To modify move field declaration from designer file to code-behind file.
        /// </remarks>
        protected global::CommonControl_DesignControl_SiteMapASTree SiteMapNavigator1;

        /// <summary>
        /// LayoutNavigator control.
        /// </summary>
        /// <remarks>
        /// Auto-generated field.
        /// To modify move field declaration from designer file to code-behind file.
        /// </remarks>
        protected global::System.Web.UI.WebControls.PlaceHolder LayoutNavigator;

        /// <summary>
        /// LayoutNavigator1 control.
        /// </summary>
        /// <remarks>
        /// Auto-generated field.
        /// To modify move field declaration from designer file to code-behind file.
        /// </remarks>
        protected global::CommonControl_DesignControl_LayoutTemplateNavigator LayoutNavigator1;

        /// <summary>
        /// UserListNavigator control.
        /// </summary>
        /// <remarks>
        /// Auto-generated field.
        /// To modify move field declaration from designer file to code-behind file.
        /// </remarks>
        protected global::CommonControl_DesignControl_UserListNavigator UserListNavigator;

        /// <summary>
        /// SiteListTree control.
        /// </summary>
        /// <remarks>
        /// Auto-generated field.
        /// To modify move field declaration from designer file to code-behind file.
        /// </remarks>
        protected global::CommonControl_DesignControl_SiteListTree SiteListTree;

        /// <summary>
        /// TopPane control.
        /// </summary>
        /// <remarks>
        /// Auto-generated field.
        /// To modify move field declaration from designer file to code-behind file.
        /// </remarks>
        protected global::System.Web.UI.HtmlControls.HtmlGenericControl TopPane;

        /// <summary>
        /// PropertyContainer control.
        /// </summary>
        /// <remarks>
        /// Auto-generated field.
        /// To modify move field declaration from designer file to code-behind file.
        /// </remarks>
        protected global::System.Web.UI.HtmlControls.HtmlGenericControl PropertyContainer;

        /// <summary>
        /// BottomPane control.
        /// </summary>
        /// <remarks>
        /// Auto-generated field.
        /// To modify move field declaration from designer file to code-behind file.
        /// </remarks>
        protected global::System.Web.UI.HtmlControls.HtmlGenericControl BottomPane;

        /// <summary>
        /// RightControlPanel control.
        /// </summary>
        /// <remarks>
        /// Auto-generated field.
        /// To modify move field declaration from designer file to code-behind file.
        /// </remarks>
        protected global::System.Web.UI.HtmlControls.HtmlGenericControl RightControlPanel;

        /// <summary>
        /// RightZone control.
        /// </summary>
        /// <remarks>
        /// Auto-generated field.
        /// To modify move field declaration from designer file to code-behind file.
        /// </remarks>
        protected global::System.Web.UI.WebControls.TableCell RightZone;

        /// <summary>
        /// ContentContainer control.
        /// </summary>
        /// <remarks>
        /// Auto-generated field.
        /// To modify move field declaration from designer file to code-behind file.
        /// </remarks>
        protected global::System.Web.UI.WebControls.Table ContentContainer;

        /// <summary>
        /// ErrorMsg control.
        /// </summary>
        /// <remarks>
        /// Auto-generated field.
        /// To modify move field declaration from designer file to code-behind file.
        /// </remarks>
        protected global::System.Web.UI.HtmlControls.HtmlGenericControl ErrorMsg;

        /// <summary>
        /// footer control.
        /// </summary>
        /// <remarks>
        /// Auto-generated field.
        /// To modify move field declaration from designer file to code-behind file.
        /// </remarks>
        protected global::System.Web.UI.HtmlControls.HtmlGenericControl footer;

        /// <summary>
        /// masterform control.
        /// </summary>
        /// <remarks>
        /// Auto-generated field.
        /// To modify move field declaration from designer file to code-behind file.
        /// </remarks>
        protected global::System.Web.UI.HtmlControls.HtmlForm masterform;

        /// <summary>
        /// clientScriptBlock control.
        /// </summary>
        /// <remarks>
        /// Auto-generated field.
        /// To modify move field declaration from designer file to code-behind file.
        /// </remarks>
        protected global::System.Web.UI.WebControls.PlaceHolder clientScriptBlock;
}
