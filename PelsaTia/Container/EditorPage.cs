/*
 * Base page for editor pop-ups whose InitJavascript method adds script references to the page head
 * and registers two startup scripts built from request values. Nothing in this class calls
 * InitJavascript, so a derived page has to call it itself. The first script finds the target
 * element named by editorID in this page and the source element named by ID. Depending on EditMode
 * and Opener, it looks for the source in a frame's document or in the parent window. The second
 * script, defined only when all five preview parameters are present, declares PostProtletProperty,
 * which posts an edited value back to the property service. Request values are escaped with
 * JavaScriptStringEncode before being placed inside quoted JavaScript literals.
 */
using System;
using System.Web;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Web.UI.WebControls.WebParts;
using System.Web.UI.HtmlControls;

namespace PelsaTia.Container
{
    /// <summary>
    /// Its internal fields are filled by InitJavascript, so a derived page can read script and
    /// ajaxScript after calling it.
    /// </summary>
    public class EditorPage : Page
    {
        /// <summary>
        /// Element ID of the source element, taken from the ID request value.
        /// </summary>
        internal string opener;
        internal string script = "";
        internal string script2 = "";
        /// <summary>
        /// Stays empty unless all five preview parameters are supplied; even then an empty script
        /// is still registered under the myAjax key.
        /// </summary>
        internal string ajaxScript = "";
        /// <summary>
        /// App-relative path that InitJavascript overwrites with its resolved client URL before
        /// embedding it in the post call.
        /// </summary>
        internal string ajaxURL = "~/Component/PortletPropertyService.aspx";
        public EditorPage()
            : base()
        {
        }
        /// <summary>
        /// All the work runs inside a catch-all block. Any failure, such as the page having no
        /// server-side head, leaves the page without these scripts and without an error.
        /// </summary>
        protected void InitJavascript()
        {
            try
            {             
                ajaxURL = this.ResolveUrl(ajaxURL);
                
                string editorID = "";
                HtmlGenericControl mainScript = new HtmlGenericControl("script");
                mainScript.Attributes["type"] = "text/javascript";
                // These src paths are relative to the current page URL and are not passed through
                // ResolveUrl. They only resolve correctly when the editor page sits one folder
                // below the folder holding Component and TypeLibrary.
                mainScript.Attributes["src"] = "../Component/js/MainScript.js";
                // Scripts are appended in this order, MainScript first and jQuery next, and the
                // browser loads them in the same order.
                this.Page.Header.Controls.Add(mainScript);

                HtmlGenericControl jqueryScript = new HtmlGenericControl("script");
                jqueryScript.Attributes["type"] = "text/javascript";
                jqueryScript.Attributes["src"] = "../TypeLibrary/JSLibrary/JQuery/js/new-jquery.min.js";
                this.Page.Header.Controls.Add(jqueryScript);

                HtmlGenericControl jqueryUiScript = new HtmlGenericControl("script");
                jqueryUiScript.Attributes["type"] = "text/javascript";
                jqueryUiScript.Attributes["src"] = "../TypeLibrary/JSLibrary/JQuery/js/new-jquery-ui.custom.min.js";
                this.Page.Header.Controls.Add(jqueryUiScript);

                HtmlGenericControl prettyPhotoScript = new HtmlGenericControl("script");
                prettyPhotoScript.Attributes["type"] = "text/javascript";
                prettyPhotoScript.Attributes["src"] = "../TypeLibrary/JSLibrary/JQuery/plugin/prettyPhoto/js/jquery.prettyPhoto.js";
                this.Page.Header.Controls.Add(prettyPhotoScript);

                if (Request["editorID"] != null)
                    editorID = Request["editorID"].ToString();

                if (Request["ID"] != null)
                    opener = Request["ID"].ToString();
                // If any of the five values is missing, PostProtletProperty is not defined at all.
                if (Request["PreviewViewConfig"] != null && Request["Page"] != null && Request["PortletName"] != null && Request["Instance"] != null && Request["Property"] != null)
                {
                    // retValue is passed as a JavaScript value, so jQuery form-encodes it rather
                    // than it being written into the script text; the success callback ignores the
                    // response.
                    this.ajaxScript = "function PostProtletProperty(retValue) { $.post('" + this.ajaxURL + "', { PreviewViewConfig: '" + HttpUtility.JavaScriptStringEncode(Request["PreviewViewConfig"].ToString()) + "', Page:'" + HttpUtility.JavaScriptStringEncode(Request["Page"].ToString()) + "', pName:'" + HttpUtility.JavaScriptStringEncode(Request["PortletName"].ToString()) + "', pInstance:'" + HttpUtility.JavaScriptStringEncode(Request["Instance"].ToString()) + "', PropertyName:'" + HttpUtility.JavaScriptStringEncode(Request["Property"].ToString()) + "', PropertyValue: retValue },  function (data, textStatus) { }, 'xml');}";
                }

                // The generated code is wrapped in a client-side try/catch, so a missing frame or
                // element fails silently in the browser.
                this.script = "try {var sourceObj;var targetObj;";
                this.script = this.script + "targetObj=window.document.getElementById('" + HttpUtility.JavaScriptStringEncode(editorID) + "');";

                // Three cases are handled. With no EditMode and no Opener, the script looks in the
                // PropertyContainer frame. With no EditMode but an Opener, it looks in the frame
                // that Opener names. With any EditMode, it looks in window.parent's document; for
                // example, EditMode=direct&ID=box1 gives
                // sourceObj=window.parent.document.getElementById('box1').
                if (Request["EditMode"] == null && Request["Opener"] == null)
                {
                    this.script = this.script + "sourceObj=getIFrameDocument('PropertyContainer').getElementById('" + HttpUtility.JavaScriptStringEncode(opener) + "');";
                }
                else if (Request["EditMode"] == null && Request["Opener"] != null)
                {
                    this.script = (this.script + "sourceObj=getIFrameDocument('") + HttpUtility.JavaScriptStringEncode(Request["Opener"].ToString()) + "').getElementById('" + HttpUtility.JavaScriptStringEncode(opener) + "');";
                }
                else
                {
                    this.script = this.script + "sourceObj=window.parent.document.getElementById('" + HttpUtility.JavaScriptStringEncode(opener) + "');";
                }
                this.script = this.script + "}catch(e){}";
                // The distinct keys myopen and myAjax keep the two registrations separate;
                // ClientScriptManager ignores a repeat registration with the same type and key.
                ClientScript.RegisterStartupScript(this.GetType(), "myopen", this.script, true);
                ClientScript.RegisterStartupScript(this.GetType(), "myAjax", this.ajaxScript, true);
            }
            catch (Exception)
            {
            }
        }
    }
}
