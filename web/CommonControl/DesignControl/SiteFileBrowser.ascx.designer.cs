//------------------------------------------------------------------------------
// Controls of ~/CommonControl/DesignControl/SiteFileBrowser.ascx that no other file of the partial class declares.
//------------------------------------------------------------------------------

public partial class CommonControl_DesignControl_SiteFileBrowser
{
    protected global::Geekees.Common.Controls.ASTreeView SiteFileView;
    protected global::System.Web.UI.HtmlControls.HtmlInputHidden currentFileSelectValue;
    protected global::System.Web.UI.WebControls.FileUpload fileUploader;
}
