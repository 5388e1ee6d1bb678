/*
 * Emits a startup script that navigates on the client side. With no DirectURL, it calls
 * openModalDialogue to show the permission page. With DirectURL and a SiteKey, the top window goes
 * to SiteKey. Otherwise the current window goes to DirectURL with a random seed parameter. Every
 * branch registers under the key myredirect, so one script is emitted.
 */
using System;
using System.Web;
using System.Web.Security;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Web.UI.WebControls.WebParts;
using System.Web.UI.HtmlControls;



public partial class Redirect : System.Web.UI.Page
{
    protected void Page_Load(object sender, EventArgs e)
    {

        // DirectURL is tested first, so SiteKey is used only when DirectURL is non-empty.
        string directUrl = Request["DirectURL"];

        if (directUrl == null || directUrl == "") // default to permission 
        {
            directUrl = "/PermissionPage.htm";
            string startupScript = "openModalDialogue('Alert','" + directUrl + "','380','380');";
            
            // The final true makes ASP.NET wrap the script in script tags.
            ClientScript.RegisterStartupScript(this.GetType(), "myredirect", startupScript,true);
        }
        else if (Request["SiteKey"] != null)
        {
            // both addresses stay paths on this host: leading slashes are dropped and the rest path-encoded
            string url = "/" + HttpUtility.UrlPathEncode(Request["SiteKey"].ToString().TrimStart('/', '\\'));
            // JavaScriptStringEncode escapes quotes, so the value cannot end the single-quoted
            // literal.
            string startupScript = "window.top.location='" + HttpUtility.JavaScriptStringEncode(url) + "'";

            ClientScript.RegisterStartupScript(this.GetType(), "myredirect", startupScript,true);
        }
        else
        {
            string url = "/" + HttpUtility.UrlPathEncode(Request["DirectURL"].ToString().TrimStart('/', '\\'));
            Random rnd = new Random();
            // /list.aspx?id=3 gets &seed=N appended, while /list.aspx gets ?seed=N, so each
            // redirect yields a distinct URL.
            string startupScript = "window.location.href='" + HttpUtility.JavaScriptStringEncode(url) + (url.Contains("?") ? "&" : "?") + "seed=" + rnd.Next().ToString() + "'";

            ClientScript.RegisterStartupScript(this.GetType(), "myredirect", startupScript,true);
        }
    }
}
