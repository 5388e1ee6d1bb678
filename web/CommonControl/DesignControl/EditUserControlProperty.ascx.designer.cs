//------------------------------------------------------------------------------
// Controls of ~/CommonControl/DesignControl/EditUserControlProperty.ascx that no other file of the partial class declares.
//------------------------------------------------------------------------------

public partial class Design_EditUserControlProperty
{
    protected global::System.Web.UI.WebControls.Table PropertyTable;
    protected global::System.Web.UI.WebControls.Label SaveResult;
    protected global::PelsaTia.PortalPanel PortalPanel;
}
