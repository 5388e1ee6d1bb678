//------------------------------------------------------------------------------
// Controls of ~/CommonControl/DesignControl/SiteListTree.ascx that no other file of the partial class declares.
//------------------------------------------------------------------------------

public partial class CommonControl_DesignControl_SiteListTree
{
    protected global::System.Web.UI.WebControls.Image AddSiteButton;
    protected global::System.Web.UI.WebControls.Image DeleteSiteButton;
    protected global::Geekees.Common.Controls.ASTreeView SiteListTree;
}
