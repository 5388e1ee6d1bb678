/*
 * A code-editor popup that drives the client-side editAreaLoader over the codeEditor textarea. In
 * file mode (a path is given), the server reads the file into the textarea on the first load and
 * writes the posted text back on a postback. For layout templates and static pages,
 * PostProtletProperty also saves through EditTextFile.aspx and reloads the preview frame. Without
 * a path, the editor works on the value or innerHTML of an opener element. Page_Load emits one
 * script block and three startup scripts, which define sourceObj, saveCodeEditor and
 * PostProtletProperty on the client.
 */
using System;
using System.Web;
using System.Web.Security;
using System.Web.UI;
using System.Web.UI.HtmlControls;
using System.Web.UI.WebControls;
using System.Web.UI.WebControls.WebParts;
using System.IO;
using PelsaTia;

public partial class Component_SourceCodeEditor : PropertyEditorPage
{
    private String content = "";
    private String requestFilePath = "";
    private String previewFileURL = "";
    private String redirectURL = "";
    private String previewURL = "";
    private String previewSiteURL = "";
    private String prodSiteURL = "";
    private String siteName = "";
    private String pageName = "";
    private String previewSiteName = "";
    private String selectedPageList = "";
    private String filename = "";
    private String propertyName = "";
    private String opener = "";
    protected void Page_Load(object sender, EventArgs e)
    {
        if (Request["Page"] != null)
        {

            pageName = Request["Page"].ToString();
            page_name.Value = pageName;
        }
        if (Request["PreviewViewConfig"] != null)
        {
            previewURL = Request["PreviewViewConfig"].ToString();

        }
        if (Request["PreviewSiteKey"] != null && Request["PreviewSiteKey"].ToString() != null)
        {

            previewSiteURL = Request["PreviewSiteKey"].ToString();

        }
        if (Request["SiteKey"] != null && Request["SiteKey"].ToString() != null)
        {

            prodSiteURL = Request["SiteKey"].ToString();

        }
        if (Request["SiteName"] != null && Request["SiteName"].ToString() != null)
        {

            siteName = Request["SiteName"].ToString();
            previewSiteName = siteName + "_Preview";


        }

        if (Request["path"] != null)
        {

            requestFilePath = Request["path"].ToString();
            // Every '.' in the path gets the suffix, e.g. "~/Layouts/Main.ascx" becomes
            // "~/Layouts/Main_Preview.ascx".
            previewFileURL = requestFilePath.Replace(".", "_Preview.");

        }
        if (Request["Property"] != null)
        {

            propertyName = Request["Property"].ToString();
            property_name.Value = propertyName;


        }
        if (Request["ID"] != null)
        {
            opener = Request["ID"].ToString();
        }
        //渲染文本编辑样式
        String strType = "";
        if (Request["CodeType"] != null && Request["CodeType"].ToString() != "")
        {
            strType = Request["CodeType"].ToString();
        }


        String serviceURL = "~/Component/PortletPropertyService.aspx";
        serviceURL = ResolveUrl(serviceURL);
        String fileServiceURL = ResolveUrl("~/Component/EditTextFile.aspx");
        //关闭时保存编辑结果的Ajax接口
        String callbackScript = "";
        // This default callback posts to PortletPropertyService. The file-type branches below
        // overwrite it, whether or not it was set.
        if (Request["PreviewViewConfig"] != null && Request["Page"] != null && Request["PortletName"] != null && Request["Instance"] != null && Request["Property"] != null)
        {
            callbackScript = "function PostProtletProperty(retValue) { $.post('" + serviceURL + "', { PreviewViewConfig: '" + HttpUtility.JavaScriptStringEncode(Request["PreviewViewConfig"].ToString()) + "', Page:'" + HttpUtility.JavaScriptStringEncode(Request["Page"].ToString()) + "', pName:'" + HttpUtility.JavaScriptStringEncode(Request["PortletName"].ToString()) + "', pInstance:'" + HttpUtility.JavaScriptStringEncode(Request["Instance"].ToString()) + "', PropertyName:'" + HttpUtility.JavaScriptStringEncode(Request["Property"].ToString()) + "', PropertyValue: retValue },  function (data, textStatus) { }, 'xml');}";
        }


        String referrerUrl = "";
        // A layout-template path needs a request referrer that has a query string. The redirect
        // keeps the referrer's address up to "?" and replaces the query with selectLayout pointing
        // at the preview copy of the file.
        if (requestFilePath.IndexOf("LayoutTemplate") != -1 && requestFilePath.EndsWith(".ascx"))
        {
            referrerUrl = Request.UrlReferrer.AbsoluteUri;
            redirectURL = referrerUrl.Substring(0, referrerUrl.IndexOf("?")) + "?action=selectLayout&PreviewPageTemplateURL=" + previewFileURL + "&EditAdmin=false";
            // The text is posted to EditTextFile with RemoteSave=FileEdit, and a JSON reply is
            // expected. InlineFrame is redirected right after the request is sent, without waiting
            // for the reply, and errors from setting src are swallowed.
            callbackScript = "function PostProtletProperty(retValue) {$.post('" + fileServiceURL + "', { path: '" + HttpUtility.JavaScriptStringEncode(requestFilePath) + "', RemoteSave:'FileEdit', FileValue: retValue },  function (data, textStatus) { }, 'json');try {document.getElementById('InlineFrame').src='" + HttpUtility.JavaScriptStringEncode(redirectURL) + "';} catch(e){}}";

        }
        else if (requestFilePath.EndsWith(".asp") || requestFilePath.EndsWith(".htm") || requestFilePath.EndsWith(".html") || requestFilePath.EndsWith(".xml"))
        {
            // Static pages and XML are shown directly in the preview frame. The post's success
            // handler copies data.result into window.status.
            redirectURL = ResolveUrl(requestFilePath);

            callbackScript = "function PostProtletProperty(retValue) {$.post('" + fileServiceURL + "', { path: '" + HttpUtility.JavaScriptStringEncode(requestFilePath) + "', RemoteSave:'FileEdit', FileValue: retValue },  function (data, textStatus) {window.status=data.result; }, 'json');try {document.getElementById('InlineFrame').src='" + HttpUtility.JavaScriptStringEncode(redirectURL) + "';} catch(e){}};";
        }



        // The default configuration uses the Basic syntax. The switch below swaps the exact text
        // 'syntax: "Basic"', so that literal must stay unchanged here.
        String clientScript = " try {\r\n            editAreaLoader.init({\r\n    \t      id: \"codeEditor\"\t// id of the textarea to transform\t\t\r\n\t\t\t, start_highlight: true\t// if start with highlight\r\n\t\t\t, allow_resize: \"both\"\r\n\t\t\t, font_size: \"9\"\r\n\t\t\t, font_family: \"arail,verdana,helvetica\"\r\n\t\t\t, allow_toggle: false\r\n\t\t\t, word_wrap: false\r\n\t\t\t, language: \"en\"\r\n\t\t\t, show_line_colors: true\r\n\t\t\t, toolbar: \"search, go_to_line, |, undo, redo, |, select_font, |, syntax_selection, |, change_smooth_selection, highlight, reset_highlight, |, help\"\r\n\t\t\t, syntax: \"Basic\"\r\n    \t    });\r\n            } catch(e) {}\r\n            ";
        if (strType != "")
        {
            // Matching ignores case. "js" and any type not listed keep the Basic syntax.
            switch (strType.ToLower())
            {

                case "js":
                    break;
                case "css":
                    clientScript = clientScript.Replace("syntax: \"Basic\"", "syntax: \"CSS\"");
                    break;
                case "sql":
                    clientScript = clientScript.Replace("syntax: \"Basic\"", "syntax: \"SQL\"");
                    break;
                case "html":
                    clientScript = clientScript.Replace("syntax: \"Basic\"", "syntax: \"HTML\"");
                    break;
                case "htm":
                    clientScript = clientScript.Replace("syntax: \"Basic\"", "syntax: \"HTML\"");
                    break;
                case "xml":
                    clientScript = clientScript.Replace("syntax: \"Basic\"", "syntax: \"XML\"");
                    break;
                case "xsl":
                    clientScript = clientScript.Replace("syntax: \"Basic\"", "syntax: \"XML\"");
                    break;
                case "xslt":
                    clientScript = clientScript.Replace("syntax: \"Basic\"", "syntax: \"XML\"");
                    break;
                case "php":
                    clientScript = clientScript.Replace("syntax: \"Basic\"", "syntax: \"Php\"");
                    break;             

            }



        }
        // A script block is emitted near the start of the form, ahead of the startup scripts
        // registered below.
        ClientScript.RegisterClientScriptBlock(this.GetType(), "clientEditor", clientScript, true);
        //打开编辑工具设置客户端编辑区的Client脚本及修改后保存到原网页值脚本
        String scriptStr = "";
        String scriptCloseStr = "";
        scriptStr = "var sourceObj;var targetObj;";
        // Without EditMode the opener lives in the PropertyContainer iframe; with EditMode it is
        // in the parent window's document.
        if (Request["EditMode"] == null)
        {
            scriptStr = scriptStr + "sourceObj=getIFrameDocument('PropertyContainer').getElementById('" + HttpUtility.JavaScriptStringEncode(opener) + "');";
        }
        else
        {
            scriptStr = scriptStr + "sourceObj=window.parent.document.getElementById('" + HttpUtility.JavaScriptStringEncode(opener) + "');";
        }
        scriptStr = scriptStr + "targetObj=window.document.getElementById('codeEditor');";
        // File mode takes precedence, and in it the textarea is filled from the file rather than
        // from sourceObj.
        if (requestFilePath.Trim() != "")
        {
            // ResolveUrl turns a "~/" path into an application-absolute one before it is mapped. A
            // file that does not exist is neither read nor written, but fileURL is still set.
            requestFilePath = ResolveUrl(requestFilePath);
            if (File.Exists(Server.MapPath(requestFilePath)))
            {

                if (IsPostBack)
                {
                    // saveCodeEditor copies the editor text into the textarea and submits the
                    // form. The resulting postback lands here, and the file is overwritten during
                    // Page_Load.
                    File.WriteAllText(Server.MapPath(requestFilePath), codeEditor.Value);
                }
                else
                {
                    codeEditor.Value = File.ReadAllText(Server.MapPath(requestFilePath));
                }
            }
            fileURL.Value = requestFilePath;
            scriptCloseStr = "function saveCodeEditor() { document.getElementById('codeEditor').value = editAreaLoader.getValue('codeEditor');document.forms[0].submit();}";
        }
        else if (Request["EditMode"] == null)
        {

            scriptStr += "targetObj.value=sourceObj.value;";
            // Value mode: the editor text goes back into the opener's value and is then passed to
            // saveEditor.
            scriptCloseStr = "function saveCodeEditor() { sourceObj.value = editAreaLoader.getValue('codeEditor');saveEditor(editAreaLoader.getValue('codeEditor'));}";
        }
        else
        {

            // EditMode: the editor works on the opener's markup, so innerHTML is read and written
            // instead of value.
            scriptStr += "targetObj.value=sourceObj.innerHTML;";
            scriptCloseStr = "function saveCodeEditor()  { sourceObj.innerHTML = editAreaLoader.getValue('codeEditor');saveEditor(editAreaLoader.getValue('codeEditor'));}";
        }
        ClientScript.RegisterStartupScript(this.GetType(), "myopen", scriptStr, true);
        ClientScript.RegisterStartupScript(this.GetType(), "closeScript", scriptCloseStr, true);
        // callbackScript may still be empty here, in which case the page defines no
        // PostProtletProperty.
        ClientScript.RegisterStartupScript(this.GetType(), "myAjax", callbackScript, true);




    }
}
