/*
 * Builds the portlet list panel of the design tools. Page_Load reads the site key (preview key
 * first), the site root URL, the ViewConfig path and an optional keyword from the query string,
 * and ends the response if the site key or root is missing. It attaches client-side click handlers
 * that open the resource browser and modules manager through openEditor. On the first request
 * carrying an action, RendorPageControl passes these settings to PortalControlPanel and renders
 * the filtered list. Search, Reset and Create redirect to redirectURL with action and keyword in
 * the query string, so the filter survives only through the URL.
 */
using System;
using System.Web;
using System.Web.Security;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Web.UI.WebControls.WebParts;
using System.Web.UI.HtmlControls;
using PelsaTia;
using PelsaTia.CommonHelper;
using System.Web.Profile;

public partial class Design_PortletListManager : System.Web.UI.UserControl
{

    /// <summary>
    /// Base URL for the search, reset and create redirects, built in Page_Load only when SiteURL is
    /// present.
    /// </summary>
    string redirectURL = "";
    string editMode = "";
    protected string siteURL = "";
    /// <summary>
    /// Set by the host through Height and Width, and applied in Page_Load only when non-empty. They
    /// must be set before Page_Load and be text Unit can parse, such as "300px".
    /// </summary>
    protected string height = "";
    protected string width = "";
    protected string siteRootURL = "";

    string view;
    string keyword;
    /// <summary>
    /// private portal controler variables
    /// </summary>
    /// 

    string _selectedPortletList="";

    string userRole = ""; 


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
    
    /// <summary>
    /// Passed to PortalControlPanel as UserSelectedPortletList, so it must be set before
    /// RendorPageControl runs.
    /// </summary>
    public string SelectedPortList
    {
        set { _selectedPortletList = value; }
        get { return _selectedPortletList; }
    }
    public string Height
    {
        set {  height = value; }
    }
    public string Width
    {
        set { width = value; }
    }
    public string UserRole
    {
        set { userRole = value; }
        get { return userRole; }
    }
    protected void Page_Load(object sender, EventArgs e)
    {
        //if current preview a page, get the preview URL
        if (Request["PreviewSiteKey"] != null && Request["PreviewSiteKey"].ToString() != "")
        {
            siteURL = Request["PreviewsiteKey"].ToString();
        }
        ///else only use the default
        else if (Request["SiteKey"] != null && Request["SiteKey"].ToString() != "")
        {
            siteURL = Request["siteKey"].ToString();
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
        // start gathering conmfig information
        view = SecurityHelper.MapPathInside(Request["ViewConfig"].ToString(), SyririoGlobal.sitesTopURL);

        ///portal pages
        if (Request["keyword"] != null)
            keyword = Request["keyword"].ToString();
        else keyword = "";
        

        // EditMode is carried into redirectURL so the page reopens in the same mode after a
        // search.
        if (Request["EditMode"] != null) editMode = Request["EditMode"].ToString();

        ///URL of the page
        if (Request["SiteURL"] != null)
        {
            // Example: SiteURL "Site.aspx", Page "Home" and EditMode "1" give
            // "Site.aspx?Page=Home&EditAdmin=true&Preview=true&EditMode=1".
            redirectURL = Request["SiteURL"].ToString()+"?Page="+Request["Page"].ToString()+"&EditAdmin=true&Preview=true&EditMode="+editMode;
        }
        string JScript1 = "var url=window.location.href;var ret=window.showModalDialog('" + Request["SiteName"].ToString() + "?Target=~/Component/EditPortlet.aspx&Page="+Request["Page"].ToString()+"&SiteKey=" + siteURL + "&PortletName=_new&Max=true&Instance=','', 'dialogWidth:1200px;dialogHeight:800px;dialogTop=70px;resizable:yes;status:no;scroll:no;help:no;');";
        string JScript2 = "if(ret==true) \t{ \twindow.location.href=url;    \treturn true;}\t\telse\treturn false; ";
        // Returning false from the handler cancels the button's postback, so this click only opens
        // the client-side property dialog for a new portlet named _new.
        CreateButton.Attributes.Add("OnClick", "DisplayPortletProperty('_new','');return false;");

        string SiteName=this.Page.Request["SiteName"].ToString();
        String fileURL="~/"+SiteName+"/"+Request["Page"].ToString()+"?Target=~/Component/WebFileManager.aspx&SiteName="+SiteName+"&action=filemgr";

        fileURL =this.ResolveUrl(fileURL);

        string ViewManagerURL = "~/" + this.Page.Request["SiteName"].ToString() + "/" + this.Page.Request["Page"].ToString();
        ViewManagerURL =  this.ResolveUrl(ViewManagerURL);
        // SelectedPropertyValue, Browser and FileType are sent empty. PreviewSiteRootURL must be
        // present, since ToString on a missing value throws.
        String BrowseURL = ViewManagerURL + "?Target=~/Component/WebFileBrowser.aspx&SiteTopURL=" + this.Page.Request["PreviewSiteRootURL"].ToString() + "&SelectedPropertyValue=&Browser=&FileType=";

        // JavaScriptStringEncode keeps quotes in the URL from ending the single-quoted script
        // literal.
        FileManager.Attributes.Add("onclick", "openEditor('"  + HttpUtility.JavaScriptStringEncode(BrowseURL) + "','Resource Manager')");

        String nugetURL = ViewManagerURL + "?Target=~/Component/PortletServiceProcess.aspx&Mode=html&Max=true&PortletName=Nuget_Admin&Page=Home&Instance=0&Design=true";
        NugetManager.Attributes.Add("onclick", "openEditor('" + HttpUtility.JavaScriptStringEncode(nugetURL) + "','Modules Manager')");


        // The list is rendered only on the first request and only when an action parameter is
        // given. Height and width are applied just before rendering.
        if (!IsPostBack)
        {
            try
            {
                if (Request["action"] != null && Request["action"].ToString() != "")
                {
                    if (height != "")
                        AvailabelPortletContainer.Height = new Unit(height);
                    if (width != "")
                        AdminControl.Width = new Unit(width);
                    RendorPageControl();
                }
            }
            catch (Exception ex)
            {
            }

            // Restores the search box from the keyword parameter after each redirect.
            searchKeyword.Text = keyword;
            
        }
    }
    protected void Search_Click(object sender, EventArgs e)
    {
              // Example: keyword " abc " with action "list" appends "&action=list&keyword=abc" to
              // redirectURL.
              Response.Redirect(redirectURL + "&action=" + Request["action"].ToString() + "&keyword="+searchKeyword.Text.Trim());
    }
    protected void Reset_Click(object sender, EventArgs e)
    {
        Response.Redirect(redirectURL + "&action=" + Request["action"].ToString() + "&keyword=");
    }
    protected void Create_Click(object sender, EventArgs e)
    {
        Response.Redirect(redirectURL + "&action=" + Request["action"].ToString() );
    }

    #region control PortalControlPanel
    /// <summary>
    /// Assigns every PortalControlPanel setting before RenderAllPortletList, which fills
    /// AvailabelPortletContainer with the list filtered by keyword. The site path is resolved
    /// through SecurityHelper.MapPathInside against SyririoGlobal.sitesTopURL.
    /// </summary>
    public void RendorPageControl()
    {
        PortalControlPanel.SiteConfigurePath = SecurityHelper.MapPathInside(siteURL, SyririoGlobal.sitesTopURL);
        PortalControlPanel.WebPage = this.Page;
        PortalControlPanel.PortletConfigurePath = view;
        PortalControlPanel.UserSelectedPortletList = _selectedPortletList;
        PortalControlPanel.UserRole = userRole;
        PortalControlPanel.WindowsState = "min";
        PortalControlPanel.RenderAllPortletList(AvailabelPortletContainer,keyword);
    }
    #endregion
}
