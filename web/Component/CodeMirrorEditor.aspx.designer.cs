//------------------------------------------------------------------------------
// Controls of ~/Component/CodeMirrorEditor.aspx that no other file of the partial class declares.
//------------------------------------------------------------------------------

public partial class Component_CodeMirrorEditor
{
    protected global::System.Web.UI.HtmlControls.HtmlInputHidden page_name;
    protected global::System.Web.UI.HtmlControls.HtmlInputHidden property_name;
    protected global::System.Web.UI.HtmlControls.HtmlInputHidden fileURL;
    protected global::System.Web.UI.HtmlControls.HtmlTextArea code;
}
