//------------------------------------------------------------------------------
// Controls of ~/Component/PortletPropertyService.aspx that no other file of the partial class declares.
//------------------------------------------------------------------------------

public partial class Component_PortletPropertyService
{
    protected global::PelsaTia.PortalPanel PortalPanel;
}
