/*
 * Portlet editing page whose only server work is to keep its response from being cached.
 */
using System;
using System.Web;
using System.Web.Security;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Web.UI.WebControls.WebParts;
using System.Web.UI.HtmlControls;
using PelsaTia;
using PelsaTia.Container;

	public partial class Component_EditPortlet : PelsaTia.PropertyEditorPage ,  System.Web.SessionState.IRequiresSessionState
	{
		protected void Page_Load(object sender, EventArgs e)
		{
			// Turns off server-side output caching and sets Expires to -1 minutes, so browsers
			// treat the page as already expired and fetch it again each time.
			Response.Cache.SetNoServerCaching();
			Response.Expires = -1;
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
