/*
 * Saves one portlet property, as posted by the PostProtletProperty scripts, and returns
 * PortalPanel's result wrapped in an XML result element. All the work happens in Render, so the
 * XML written to the writer replaces the page's normal markup.
 */
using System;
using System.Web;
using System.Web.Security;
using System.Web.UI;
using System.Web.UI.HtmlControls;
using System.Web.UI.WebControls;
using System.Web.UI.WebControls.WebParts;
using PelsaTia;
using PelsaTia.CommonHelper;

public partial class Component_PortletPropertyService : PropertyEditorPage
{
    protected void Page_Load(object sender, EventArgs e)
    {

    }
    /// <summary>
    /// PortalPanel is configured with the page, both configuration paths and the user ID before
    /// SavePortletProperty is called.
    /// </summary>
    protected override void Render(HtmlTextWriter writer)
    {
        PortalPanel.WebPage = this.Page;
        String viewConfigPath = "";
        String siteConfigPath = "";
        //获取上下文的网站和配置文件客户端请求参数
        if (Request["PreviewSiteKey"] != null)
        {
            // When PreviewSiteKey is absent, siteConfigPath stays empty and is still passed
            // through Server.MapPath below.
            siteConfigPath = Request["PreviewSiteKey"].ToString();
        }
        viewConfigPath = Server.MapPath(Request["PreviewViewConfig"].ToString());
        PortalPanel.SiteConfigurePath = Server.MapPath(siteConfigPath);
        PortalPanel.PortletConfigurePath = viewConfigPath;
        PortalPanel.UserSelectedPortletList = "";
        PortalPanel.UserID = SiteUserHelper.GetUserID(Context);
        String result = "";
        //获取客户端请求参数
        if (Request["Page"] != null && Request["pName"] != null && Request["pInstance"] != null && Request["PropertyName"] != null && Request["PropertyValue"] != null)
        {
            result = PortalPanel.SavePortletProperty(Request["Page"].ToString(), Request["pName"].ToString(), Request["pInstance"].ToString(), Request["PropertyName"].ToString(), Request["PropertyValue"].ToString());
        }
    
        String responseXml = "<?xml version=\"1.0\" encoding=\"utf-8\" ?>";
        // result is inserted as it is, so its text must already be valid XML element content.
        responseXml = responseXml + "<result>"+result+"</result>";
        Response.ContentType = "text/xml";
        //绑定返回给客户端的数据
        writer.Write(responseXml);
    }
}
