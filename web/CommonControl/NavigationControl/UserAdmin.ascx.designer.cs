//------------------------------------------------------------------------------
// Controls of ~/CommonControl/NavigationControl/UserAdmin.ascx that no other file of the partial class declares.
//------------------------------------------------------------------------------

public partial class CommonControl_NavigationControl_UserAdmin
{
    protected global::System.Web.UI.WebControls.TextBox Login;
    protected global::System.Web.UI.WebControls.TextBox Password;
    protected global::System.Web.UI.WebControls.TextBox Password2;
    protected global::System.Web.UI.WebControls.TextBox Mail;
    protected global::System.Web.UI.WebControls.DropDownList UserRoleList;
    protected global::System.Web.UI.WebControls.CheckBox ActiveFlag;
    protected global::System.Web.UI.WebControls.DropDownList HtmlEditorList;
    protected global::System.Web.UI.WebControls.DropDownList ScriptEditorList;
    protected global::System.Web.UI.WebControls.DropDownList ColorEditorList;
    protected global::System.Web.UI.WebControls.DropDownList ImageEditorList;
    protected global::System.Web.UI.WebControls.DropDownList DefaultEditMode;
    protected global::System.Web.UI.WebControls.Button ActionButton;
    protected global::System.Web.UI.WebControls.Button DeleteButton;
    protected global::System.Web.UI.WebControls.Label ErrorMsg;
}
