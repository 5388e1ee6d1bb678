/*
 * Applies a portlet layout change posted by the client and answers with a fixed XML
 * acknowledgement. SavePortletLayoutConfiguration points PortalPanel at the site and view
 * configuration files mapped from the request. It then either saves an order list or removes
 * portlets, never both in one request.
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

public partial class Component_PortletListService : PropertyEditorPage
{
    protected void Page_Load(object sender, EventArgs e)
    {
        //保存已编辑的Portlet文档到存储中
        SavePortletLayoutConfiguration();
        // The same acknowledgement is written even when PreviewViewConfig is missing and nothing
        // was saved.
        String result = "<?xml version=\"1.0\" encoding=\"utf-8\" ?>";
        result = result + "<div>the result have been saved</div>";
        Response.Write(result);

        
    }

    protected void SavePortletLayoutConfiguration()
    {
        // PortalPanel's page, paths and user ID are set before either save call, which depends on
        // them. Without PreviewViewConfig the method returns and nothing changes.
        if (Request["PreviewViewConfig"] != null)
        {
            PortalPanel.WebPage = this.Page;
            String siteConfigPath = Server.MapPath(Request["PreviewSiteKey"].ToString());
            String viewConfigPath = Server.MapPath(Request["PreviewViewConfig"].ToString());

            PortalPanel.SiteConfigurePath = siteConfigPath;
            PortalPanel.PortletConfigurePath = viewConfigPath;
            PortalPanel.UserID = SiteUserHelper.GetUserID(Context);
        }
        else
        {
            return;
        }

        // OrderList takes precedence: when it is non-empty, RemoveList is ignored.
        if (Request["OrderList"] != null && Request["OrderList"].ToString() != "")
        {
            String portletListXML = Request["OrderList"].ToString();
            // HtmlDecode turns entities such as &lt; back into markup characters before the text
            // is passed on as XML. A value that is only whitespace after decoding is skipped.
            portletListXML = Server.HtmlDecode(portletListXML);
            if (portletListXML.Trim() != "")
            {
                PortalPanel.SavePortletLayout(portletListXML);
            }
        }
        else if (Request["RemoveList"] != null && Request["RemoveList"].ToString() != "")
        {
            String portletRemoveListXML = Request["RemoveList"].ToString();
            portletRemoveListXML = Server.HtmlDecode(portletRemoveListXML);
            if (portletRemoveListXML.Trim() != "")
            {
                PortalPanel.RemovePortletFromConfiguration(portletRemoveListXML);
            }
        }

    }


}
