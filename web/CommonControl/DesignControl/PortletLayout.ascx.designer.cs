//------------------------------------------------------------------------------
// Controls of ~/CommonControl/DesignControl/PortletLayout.ascx that no other file of the partial class declares.
//------------------------------------------------------------------------------

public partial class Design_PortletLayout
{
    protected global::System.Web.UI.WebControls.Panel PortletLayout;
    protected global::System.Web.UI.WebControls.Panel ControlContainer;
}
