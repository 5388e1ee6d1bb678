//------------------------------------------------------------------------------
// Controls of ~/Component/SitePublishControl.aspx that no other file of the partial class declares.
//------------------------------------------------------------------------------

public partial class Component_SitePublishControl
{
    protected global::CommonControl_DesignControl_SitePageBrowser SitePageBrowser1;
    protected global::CommonControl_DesignControl_SiteLayoutBrowser SiteLayoutBrowser1;
    protected global::System.Web.UI.WebControls.CheckBox copyRelatedPage;
    protected global::System.Web.UI.WebControls.Button PublishButton;
    protected global::System.Web.UI.WebControls.Button RevertButton;
}
