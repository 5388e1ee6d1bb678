/*
 * Styles the PortletLayout control from values a host page sets through write-only properties:
 * AutoDrop picks the DropTD or DisableTD CSS class, and Height and Width, when non-empty, set its
 * size.
 */
using System;
using System.Web;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Web.UI.HtmlControls;
using System.Xml.XPath;
using PelsaTia;
using System.Web.Profile;

public partial class Design_PortletLayout : System.Web.UI.UserControl
{
    private string backImgUrl = "";
    private string cellNbr = "1";
    private string height = "";
    private string width = "";
    private string autoDrop = "true";

    protected void Page_Load( object sender, EventArgs e )
    {
        string css = "";
    }

    /// <summary>
    /// Applies the stored settings only on the first request, so the setters must run before this
    /// handler fires. AutoDrop is compared case-insensitively, so "TRUE" selects DropTD and any
    /// other text selects DisableTD. Sizes are parsed by Unit, for example "300px" or "50%".
    /// </summary>
    protected void PortletLayout_Init(object sender, EventArgs e)
    {
        if (!IsPostBack)
        {
            if (autoDrop.ToLower() == "true")
                this.PortletLayout.CssClass = "DropTD";
            else
                this.PortletLayout.CssClass = "DisableTD";
            
            if (this.height != "")
                this.PortletLayout.Height = new Unit(this.height);

            if (this.width != "")
                this.PortletLayout.Width = new Unit(this.width);
        }
    }

    public string Height
    {
        set { this.height = value; }
    }

    public string Width
    {
        set { this.width = value; }
    }

    public string AutoDrop
    {
        set { this.autoDrop = value; }
    }
}
