/*
 * Page picker for a property value. After InitJavascript, it preselects the current value in
 * SitePageBrowser1.
 */
using System;
using System.Web;
using System.Web.Security;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Web.UI.WebControls.WebParts;
using System.Web.UI.HtmlControls;
using PelsaTia.Container;

	public partial class Component_SelectFromPage : PelsaTia.Container.EditorPage ,  System.Web.SessionState.IRequiresSessionState
	{
		protected void Page_Load(object sender, EventArgs e)
		{
			this.InitJavascript();

			// The incoming SelectedPropertyValue becomes the browser's selected URL and is matched
			// by the Name key. Without it, nothing is preselected.
			if (Request["SelectedPropertyValue"]!=null )
				{ 
					this.SitePageBrowser1.SelectedURL = Request["SelectedPropertyValue"].ToString();
					this.SitePageBrowser1.SelectedKey = "Name";
				}

		}

		protected System.Web. Profile. DefaultProfile Profile {
			get {
				return ( System.Web. Profile. DefaultProfile) this. Context. Profile;
			}
		}
	

		protected  PelsaTia.Global ApplicationInstance {
			get {
				return ( PelsaTia.Global) this. Context. ApplicationInstance;
			}
		}
	}
