//------------------------------------------------------------------------------
// Controls of ~/DesignControl/NuGetAdmin.ascx that no other file of the partial class declares.
//------------------------------------------------------------------------------

public partial class DesignControl_NuGetAdmin
{
    protected global::System.Web.UI.WebControls.DropDownList PackageList;
    protected global::System.Web.UI.WebControls.TextBox keyword;
    protected global::System.Web.UI.HtmlControls.HtmlGenericControl listContainer;
    protected global::System.Web.UI.HtmlControls.HtmlGenericControl InstalledDiv;
}
