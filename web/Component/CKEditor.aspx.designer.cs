//------------------------------------------------------------------------------
// Controls of ~/Component/CKEditor.aspx that no other file of the partial class declares.
//------------------------------------------------------------------------------

public partial class Component_CKEditor
{
    protected global::System.Web.UI.HtmlControls.HtmlInputHidden requestURL;
}
