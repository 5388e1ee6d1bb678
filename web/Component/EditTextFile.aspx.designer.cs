//------------------------------------------------------------------------------
// Controls of ~/Component/EditTextFile.aspx that no other file of the partial class declares.
//------------------------------------------------------------------------------

public partial class Component_EditTextFile
{
    protected global::System.Web.UI.HtmlControls.HtmlInputHidden requestURL;
    protected global::System.Web.UI.HtmlControls.HtmlTextArea richeditor;
    protected global::System.Web.UI.WebControls.FileUpload uploadedFile;
    protected global::System.Web.UI.WebControls.Button SaveButton;
    protected global::System.Web.UI.WebControls.Label Errormsg;
    protected global::System.Web.UI.HtmlControls.HtmlGenericControl CompileErrorList;
}
