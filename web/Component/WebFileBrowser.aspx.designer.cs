//------------------------------------------------------------------------------
// Controls of ~/Component/WebFileBrowser.aspx that no other file of the partial class declares.
//------------------------------------------------------------------------------

public partial class Component_WebFileBrowser
{
    protected global::CommonControl_DesignControl_SiteFileBrowser SiteFileBrowser1;
}
