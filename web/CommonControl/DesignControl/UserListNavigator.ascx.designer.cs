//------------------------------------------------------------------------------
// Controls of ~/CommonControl/DesignControl/UserListNavigator.ascx that no other file of the partial class declares.
//------------------------------------------------------------------------------

public partial class CommonControl_DesignControl_UserListNavigator
{
    protected global::System.Web.UI.WebControls.Image AddUserButton;
    protected global::System.Web.UI.WebControls.Image AddGroupButton;
    protected global::Geekees.Common.Controls.ASTreeView SiteTreeView;
}
