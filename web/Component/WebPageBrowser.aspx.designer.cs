//------------------------------------------------------------------------------
// Controls of ~/Component/WebPageBrowser.aspx that no other file of the partial class declares.
//------------------------------------------------------------------------------

public partial class Component_WebPageBrowser
{
    protected global::CommonControl_DesignControl_SitePageBrowser SitePageBrowser1;
}
