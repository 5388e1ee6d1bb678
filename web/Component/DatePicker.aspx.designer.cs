//------------------------------------------------------------------------------
// Controls of ~/Component/DatePicker.aspx that no other file of the partial class declares.
//------------------------------------------------------------------------------

public partial class Component_DatePicker
{
    protected global::System.Web.UI.WebControls.Calendar CalendarControl;
}
