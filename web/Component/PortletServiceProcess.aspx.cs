/*
 * Renders one portlet during Page_Load for a service request. It sets the PortalPanel's view
 * config, window state, user ID and role from the query string and the current user. Caching is
 * turned off, and a "format=excel" request gets a spreadsheet content type. Any exception during
 * setup or rendering is caught and its message kept in errormsg rather than propagated.
 */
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

        // Server output caching is disabled, and an Expires of -1 marks the response as already
        // expired, so clients request it again instead of reusing a copy.
        Response.Cache.SetNoServerCaching();
        Response.Expires = -1;
        if (Request["format"] != null && Request["format"].ToString().ToLower() == "excel")
        {
            Response.ContentType = "application/vnd.ms-excel";
        }
        try
        {
            string viewConfigPath = "";

            // A preview site key wins over a live one; with neither, the config path stays empty.
            if (Request["PreviewSiteKey"] != null && Request["PreviewSiteKey"].ToString() != "")
            {
                string siteKey = Request["PreviewSiteKey"].ToString();
                viewConfigPath = Server.MapPath(Request["PreviewViewConfig"].ToString());
            }
            else if (Request["SiteKey"] != null && Request["SiteKey"].ToString() != "")
            {
                string siteKey = Request["SiteKey"].ToString();
                viewConfigPath = Server.MapPath(Request["ViewConfig"].ToString());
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
            PortalPanel.PortletConfigurePath = viewConfigPath;

            PortalPanel.UserID = SiteUserHelper.GetUserID(this.Context);
            // Unlike the Ajax service, the user's role is passed as well as the user ID.
            PortalPanel.UserRole = SiteUserHelper.GetUserRole(this.Context);

            string portlet_Html = PortalPanel.RenderPortlettoXML(PortletContainer, Request["PortletName"].ToString(), Request["Instance"].ToString(), "html");

        }
        catch (Exception ex)
        {
            // Only the message is kept; the exception itself goes no further.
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
