//------------------------------------------------------------------------------
// Controls of ~/CommonControl/DesignControl/SiteLayoutBrowser.ascx that no other file of the partial class declares.
//------------------------------------------------------------------------------

public partial class CommonControl_DesignControl_SiteLayoutBrowser
{
    protected global::Geekees.Common.Controls.ASTreeView SiteLayoutView;
}
