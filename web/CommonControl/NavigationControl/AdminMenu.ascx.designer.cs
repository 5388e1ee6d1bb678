public partial class SiteAdminMenu
{
    protected System.Web.UI.WebControls.Label SiteTitle;
    protected System.Web.UI.WebControls.DropDownList EditMode;
    protected System.Web.UI.WebControls.ImageButton EditButton;
    protected System.Web.UI.WebControls.ImageButton PreviewButton;
    protected System.Web.UI.WebControls.ImageButton PublishButton;
    protected System.Web.UI.WebControls.PlaceHolder AdminControPanel;
    protected System.Web.UI.WebControls.Label UserLogin;
    protected System.Web.UI.WebControls.LinkButton ProfileButton;
    protected System.Web.UI.WebControls.LinkButton LoginButton;
    protected System.Web.UI.WebControls.LinkButton LogoutButton;
    protected System.Web.UI.WebControls.LinkButton AdminButton;
    protected System.Web.UI.WebControls.Table menudiv;
    protected PelsaTia.PortalPanel PortalControlPanel;
}
