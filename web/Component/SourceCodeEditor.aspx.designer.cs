//------------------------------------------------------------------------------
// Controls of ~/Component/SourceCodeEditor.aspx that no other file of the partial class declares.
//------------------------------------------------------------------------------

public partial class Component_SourceCodeEditor
{
    protected global::System.Web.UI.HtmlControls.HtmlInputHidden page_name;
    protected global::System.Web.UI.HtmlControls.HtmlInputHidden property_name;
    protected global::System.Web.UI.HtmlControls.HtmlInputHidden fileURL;
    protected global::System.Web.UI.HtmlControls.HtmlTextArea codeEditor;
}
