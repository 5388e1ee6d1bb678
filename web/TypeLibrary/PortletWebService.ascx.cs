/*
 * Gives a user control's markup the request's profile, cast to DefaultProfile, and the application
 * instance; its load handler does nothing.
 */
using System;
using System.Web.Security;
using System.Web.Profile;
using System.Web.UI;
using System.Web.UI.WebControls;

using PelsaTia.CommonHelper;

public partial class TypeLibrary_PortletWebService : System.Web.UI.UserControl
{
    protected DefaultProfile Profile
    {
        get { return (DefaultProfile)Context.Profile; }
    }
    protected System.Web.HttpApplication ApplicationInstance
    {
        get
        {
            return Context.ApplicationInstance;
        }
    }
    protected void Page_Load(object sender, EventArgs e)
    {
 
       
    }
}
