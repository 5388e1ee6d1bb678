/*
 * Applies a host-supplied width and height to the portletDivContainer panel. Width and Height are
 * write-only strings that default to "100%". Page_Load turns them into Units on the first,
 * non-postback request only, so a host must set them before Load for them to take effect.
 */
using System;
using System.Web;
using System.Web.Security;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Web.UI.WebControls.WebParts;
using System.Web.UI.HtmlControls;

public partial class CommonControl_DesignControl_PortletDivLayout : System.Web.UI.UserControl
{
    protected System.Web.Profile.DefaultProfile Profile
    {
        get
        {
            return this.Context.Profile as System.Web.Profile.DefaultProfile;
        }
    }

    protected HttpApplication ApplicationInstance
    {
        get
        {
            return this.Context.ApplicationInstance;
        }
    }

    private string width = "100%";
    private string height = "100%";

    public string Height
    {
        set
        {
            this.height = value;
        }
    }

    public string Width
    {
        set
        {
            this.width = value;
        }
    }

    protected void Page_Load(object sender, EventArgs e)
    {
        // Unit parses strings such as "100%" or "250px"; a string it cannot parse throws during
        // Load.
        if (!IsPostBack)
        {
            //resize container according main container!
            portletDivContainer.Height = new Unit(height);
            portletDivContainer.Width = new Unit(width);
        }
    }
}
