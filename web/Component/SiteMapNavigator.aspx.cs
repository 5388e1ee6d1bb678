/*
 * On every load, builds the navigator page by loading two user controls from their .ascx paths. It
 * adds the site map tree to the SiteMapNavigator container and the layout template browser to
 * LayoutNavigator.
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
using PelsaTia.Container;

#endregion

public partial class Component_SiteMapNavigator : PropertyEditorPage
{
	#region Protected Methods
	
	protected void Page_Load(object sender, EventArgs e)
	{
		// Invoke Component 
		{
			// Load Site Map Control
			LoadSiteMapControl();
		}
	}
	
	#endregion

	#region Private Methods
	/// <summary>
	/// LoadControl returns a plain Control, so each cast throws if its .ascx file yields a
	/// different class. There is no postback check, so both controls are recreated on every
	/// request.
	/// </summary>
	private void LoadSiteMapControl()
	{
		// Load a site file browser
		CommonControl_DesignControl_SiteMapASTree SitemapControlObj =
				(CommonControl_DesignControl_SiteMapASTree)LoadControl("~/CommonControl/DesignControl/SiteMapASTree.ascx");
		SiteMapNavigator.Controls.Add(SitemapControlObj);

		//Load a layout Template Browser 
		CommonControl_DesignControl_LayoutTemplateNavigator LayoutObj =
				(CommonControl_DesignControl_LayoutTemplateNavigator)LoadControl("~/CommonControl/DesignControl/LayoutTemplateNavigator.ascx");
		LayoutNavigator.Controls.Add(LayoutObj);
	}
	#endregion

}
