//------------------------------------------------------------------------------
// Controls of ~/ControlContainer.aspx that no other file of the partial class declares.
//------------------------------------------------------------------------------

public partial class ControlContainerPage
{
    protected global::System.Web.UI.WebControls.PlaceHolder ControlContainer;
}
