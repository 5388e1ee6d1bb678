using System;
using System.Web;

using System.Web.UI;
using System.Web.UI.WebControls;
using System.Web.UI.WebControls.WebParts;
using System.Web.Profile;
using PelsaTia;
using PelsaTia.CommonHelper;

public class Component_PortletServiceProcess : PropertyEditorPage
{
    protected Panel PortletContainer;
    protected PortalPanel PortalPanel;
    protected System.Web.UI.HtmlControls.HtmlForm portletform;
    protected PlaceHolder clientScriptBlock;

    string errormsg = "";
    private string result = "";

    protected void Page_Load(object sender, EventArgs e)
    {

        Response.Cache.SetNoServerCaching();
        Response.Expires = -1;
        if (Request["format"] != null && Request["format"].ToString().ToLower() == "excel")
        {
            Response.ContentType = "application/vnd.ms-excel";
        }
        try
        {
            string site_Path = "";

            if (Request["PreviewSiteKey"] != null && Request["PreviewSiteKey"].ToString() != "")
            {
                string siteKey = Request["PreviewSiteKey"].ToString();
                site_Path = Server.MapPath(Request["PreviewViewConfig"].ToString());
            }
            else if (Request["SiteKey"] != null && Request["SiteKey"].ToString() != "")
            {
                string siteKey = Request["SiteKey"].ToString();
                site_Path = Server.MapPath(Request["ViewConfig"].ToString());
            }


            if (Request["Max"] != null && Request["Max"].ToString().ToLower() == "true")
            {
                PortalPanel.WindowsState = "max";
            }
            else if (Request["Min"] != null && Request["Min"].ToString() == "true")
            {
                PortalPanel.WindowsState = "min";
            }

            PortalPanel.UserSelectedPortletList = "";
            PortalPanel.PortletConfigurePath = site_Path;

            string user_ID = SiteUserHelper.GetUserID(this.Context);
            PortalPanel.UserID = user_ID;
            string user_Role = SiteUserHelper.GetUserRole(this.Context);
            PortalPanel.UserRole = user_Role;

            string portlet_Html = PortalPanel.RenderPortlettoXML(PortletContainer, Request["PortletName"].ToString(), Request["Instance"].ToString(), "html");

        }
        catch (Exception ex)
        {
            errormsg = ex.Message;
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
