//------------------------------------------------------------------------------
// Controls of ~/Component/SiteMapNavigator.aspx that no other file of the partial class declares.
//------------------------------------------------------------------------------

public partial class Component_SiteMapNavigator
{
    protected global::System.Web.UI.WebControls.PlaceHolder SiteMapNavigator;
    protected global::System.Web.UI.WebControls.PlaceHolder LayoutNavigator;
}
