//------------------------------------------------------------------------------
// Controls of ~/Component/SelectFromPage.aspx that no other file of the partial class declares.
//------------------------------------------------------------------------------

public partial class Component_SelectFromPage
{
    protected global::CommonControl_DesignControl_SitePageBrowser SitePageBrowser1;
}
