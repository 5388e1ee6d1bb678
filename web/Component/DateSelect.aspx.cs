/*
 * An inline date-selection popup built on a client-side calendarsPicker. On the first load it
 * seeds the picker from the opener element's value using the yyyy/mm/dd format. When all five
 * portlet context parameters are present, it also defines PostProtletProperty, which posts a value
 * to PortletPropertyService.aspx. The emitted scripts call getIFrameDocument and jQuery's $, which
 * must already exist on the client page.
 */
using System;
using System.Web;
using System.Web.Security;
using System.Web.UI;
using System.Web.UI.HtmlControls;
using System.Web.UI.WebControls;
using System.Web.UI.WebControls.WebParts;
using PelsaTia;

public partial class Component_DateSelect : PropertyEditorPage
{
    protected void Page_Load(object sender, EventArgs e)
    {
        String opener = "";
        if (Request["ID"] != null)
        {
            opener = Request["ID"].ToString();
        }
        else
        {
            Response.End();
        }
        if (Request["pickdate"] != null)
        {
            Request["pickdate"].ToString();
        }
        String serviceURL = "~/Component/PortletPropertyService.aspx";
        serviceURL = ResolveUrl(serviceURL);
        String callbackScript = "";
        // All five parameters must be present. Otherwise callbackScript stays empty and the page
        // defines no PostProtletProperty function.
        if (Request["PreviewViewConfig"] != null && Request["Page"] != null && Request["PortletName"] != null && Request["Instance"] != null && Request["Property"] != null)
        {
            // Each value is JavaScript-encoded because it lands in a single-quoted literal. The
            // service reads them as pName, pInstance and PropertyName, which differ from this
            // page's query names. The post asks for an XML reply, and its success handler does
            // nothing.
            callbackScript = "function PostProtletProperty(retValue) { $.post('" + serviceURL + "', { PreviewViewConfig: '" + HttpUtility.JavaScriptStringEncode(Request["PreviewViewConfig"].ToString()) + "', Page:'" + HttpUtility.JavaScriptStringEncode(Request["Page"].ToString()) + "', pName:'" + HttpUtility.JavaScriptStringEncode(Request["PortletName"].ToString()) + "', pInstance:'" + HttpUtility.JavaScriptStringEncode(Request["Instance"].ToString()) + "', PropertyName:'" + HttpUtility.JavaScriptStringEncode(Request["Property"].ToString()) + "', PropertyValue: retValue },  function (data, textStatus) { }, 'xml');}";

        }
        String scriptStr = "";
        scriptStr = "var sourceObj;var targetObj;";
        scriptStr = scriptStr + "sourceObj=getIFrameDocument('PropertyContainer').getElementById('" + HttpUtility.JavaScriptStringEncode(opener) + "');";
        scriptStr = scriptStr + "targetObj=window.document.getElementById('inlineDatepicker');";
        // Both scripts are registered only on the first load, so a postback response defines
        // neither sourceObj nor PostProtletProperty.
        if (!IsPostBack)
        {

            // The format option and setDate run in the same ready handler, after the first part of
            // scriptStr has assigned sourceObj.
            scriptStr += "$(document).ready(function() { $('#inlineDatepicker').calendarsPicker('option',{ dateFormat:'yyyy/mm/dd' });";
            scriptStr += "$('#inlineDatepicker').calendarsPicker('setDate',sourceObj.value);});";

            ClientScript.RegisterStartupScript(this.GetType(), "myopen", scriptStr, true);
            ClientScript.RegisterStartupScript(this.GetType(), "myAjax", callbackScript, true);
        }

    }
}
