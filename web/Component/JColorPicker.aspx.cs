/*
 * Builds the client scripts for a color picker popup from query values. It reads the id of the
 * opening field from ID and the starting color from Selected_Color, then registers three scripts.
 * The first finds the source field in the PropertyContainer frame and seeds the picker's hex box.
 * The second defines PostProtletProperty, which posts a chosen value to PortletPropertyService,
 * but only when all five property keys are present. The third sets the first jPicker's active
 * color on document ready. Every request value is JavaScript-string-encoded before it is embedded.
 */
#region Using Directives
	using System;
	using System.Web;
	using System.Web.Security;
	using System.Web.UI;
	using System.Web.UI.WebControls;
	using System.Web.UI.WebControls.WebParts;
	using System.Web.UI.HtmlControls;
	using PelsaTia;

#endregion
public partial class Component_JColorPicker : PropertyEditorPage
{		
	// Opener
	private String opener;

	#region Protected Methods

	protected void Page_Load(object sender, EventArgs e)
	{
		// retrieve the origin html object id
		if (Request["ID"] != null)
		{
			opener = Request["ID"].ToString();
		}

		//Body control code
		String popupCode = "";


		// Signal Color
		string selectedColor = "#" + Request["Selected_Color"].ToString();

		String postBackURL = "~/Component/PortletPropertyService.aspx";
		postBackURL = ResolveUrl(postBackURL);

		// This stays empty unless all five keys are present, and in that case an empty startup
		// script is registered under myColorAjax.
		String ajaxPickerScript = "";
		// Get Query String 
		if (Request["PreviewViewConfig"] != null
			&& Request["Page"] != null
			&& Request["PortletName"] != null
			&& Request["Instance"] != null
			&& Request["Property"] != null)
		{
			// The browser supplies only retValue, and the other fields are fixed into the script
			// now; the reply is requested as XML and ignored.
			ajaxPickerScript =
				"function PostProtletProperty(retValue) { $.post('" + HttpUtility.JavaScriptStringEncode(postBackURL) + "', { PreviewViewConfig: '"
				+ HttpUtility.JavaScriptStringEncode(Request["PreviewViewConfig"].ToString()) + "', Page:'"
				+ HttpUtility.JavaScriptStringEncode(Request["Page"].ToString()) + "', pName:'"
				+ HttpUtility.JavaScriptStringEncode(Request["PortletName"].ToString()) + "', pInstance:'"
				+ HttpUtility.JavaScriptStringEncode(Request["Instance"].ToString()) + "', PropertyName:'"
				+ HttpUtility.JavaScriptStringEncode(Request["Property"].ToString()) + "', PropertyValue: retValue },  function (data, textStatus) { }, 'xml');}";
		}

		popupCode = "var sourceObj;var targetObj;";
		popupCode = popupCode
			+ "sourceObj=getIFrameDocument('PropertyContainer').getElementById('" + HttpUtility.JavaScriptStringEncode(opener) + "');";
		popupCode += "targetObj=window.frames['colorpicker'].document.getElementById('hex_val');";
		// The hex box gets a '#' prefix, so Selected_Color FF0000 gives #FF0000. If Selected_Color
		// is absent, calling ToString on null throws.
		popupCode = popupCode + "targetObj.value =\"#" +
			HttpUtility.JavaScriptStringEncode(Request["Selected_Color"].ToString())
			+ "\";";

		String popupColorCode = "$(document).ready(function()"
							  + "      {$.jPicker.List[0].color.active.val('hex', '" + HttpUtility.JavaScriptStringEncode(selectedColor) + "', this);});";

		// Register the popup code
		ClientScript.RegisterStartupScript(
			GetType(), "myColoropen", popupCode, true);

		// Register the PostBack Color popup code
		ClientScript.RegisterStartupScript(
			GetType(), "myColorAjax", ajaxPickerScript, true);

		// This is registered as a client script block, which ASP.NET emits before the startup
		// scripts. The ready handler waits to update the color until the page DOM, including the
		// picker, is loaded.
		ClientScript.RegisterClientScriptBlock(
			GetType(), "myColorSet", popupColorCode, true);
	}
	
	#endregion

}
