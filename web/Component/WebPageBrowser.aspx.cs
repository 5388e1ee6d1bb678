/*
 * Editor page that loads the shared scripts and, when SelectedPropertyValue is given, hands it to
 * the page browser control as its selected URL.
 */
#region Using Directives

using System;
using System.Web;
using System.Web.Security;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Web.UI.WebControls.WebParts;
using System.Web.UI.HtmlControls;
using PelsaTia.Container;

#endregion

public partial class Component_WebPageBrowser : EditorPage
{
	#region Protected Methods

	protected void Page_Load(object sender, EventArgs e)
	{
		// Initialize basic Javascript libraries
		InitJavascript();

		if (Request["SelectedPropertyValue"] != null)
		{
			SitePageBrowser1.SelectedURL = Request["SelectedPropertyValue"].ToString();
		}
	}
	
	#endregion
}
