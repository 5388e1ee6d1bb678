public partial class CommonControl_DesignControl_SitePageBrowser {
    
    /// <summary>
    /// SitePageView control.
    /// </summary>
    /// <remarks>
    /// Auto-generated field.
    /// To modify move field declaration from designer file to code-behind file.
    /// </remarks>
    protected global::Geekees.Common.Controls.ASTreeView SitePageView;
    
    /// <summary>
    /// currentPageSelectValue control.
    /// </summary>
    /// <remarks>
    /// Auto-generated field.
    /// To modify move field declaration from designer file to code-behind file.
    /// </remarks>
    protected global::System.Web.UI.HtmlControls.HtmlInputHidden currentPageSelectValue;
    
    /// <summary>
    /// view control.
    /// </summary>
    /// <remarks>
    /// Auto-generated field.
    /// To modify move field declaration from designer file to code-behind file.
    /// </remarks>
    protected string view;
}
