//------------------------------------------------------------------------------
// Controls of ~/CommonControl/NavigationControl/UserLogin.ascx that no other file of the partial class declares.
//------------------------------------------------------------------------------

public partial class CommonControl_NavigationControl_UserLogin
{
    protected global::System.Web.UI.WebControls.Panel loginForm;
    protected global::System.Web.UI.WebControls.TextBox UserID;
    protected global::System.Web.UI.WebControls.TextBox Password;
    protected global::System.Web.UI.WebControls.Label ErrorMsg;
}
