//------------------------------------------------------------------------------
// Controls of ~/CommonControl/DesignControl/PortletListManager.ascx that no other file of the partial class declares.
//------------------------------------------------------------------------------

public partial class Design_PortletListManager
{
    protected global::System.Web.UI.WebControls.Panel AdminControl;
    protected global::System.Web.UI.WebControls.TextBox searchKeyword;
    protected global::System.Web.UI.WebControls.Button CreateButton;
    protected global::System.Web.UI.HtmlControls.HtmlInputButton FileManager;
    protected global::System.Web.UI.HtmlControls.HtmlInputButton NugetManager;
    protected global::System.Web.UI.WebControls.Panel AvailabelPortletContainer;
    protected global::PelsaTia.PortalPanel PortalControlPanel;
}
