//------------------------------------------------------------------------------
// Controls of ~/Component/PortletListService.aspx that no other file of the partial class declares.
//------------------------------------------------------------------------------

public partial class Component_PortletListService
{
    protected global::PelsaTia.PortalPanel PortalPanel;
}
