/*
 * Shows the failing URL and a message taken from the request. When the site runs in a virtual
 * directory, it also checks that web.config has rewrite rules for that directory, and sends the
 * visitor to the rule update page if none are found.
 */
using System;
using System.Linq;
using System.Web;
using System.Web.Security;
using System.Web.UI;
using System.Web.UI.HtmlControls;
using System.Web.UI.WebControls;
using System.Web.UI.WebControls.WebParts;

public class ErrorPage : System.Web.UI.Page, System.Web.SessionState.IRequiresSessionState
{
    protected HtmlGenericControl Div1;
    protected Label ErrorURL;
    protected HtmlGenericControl Div2;
    protected Label ErroMsg;
    protected HtmlGenericControl message;
    protected HtmlForm form1;

    protected void Page_Load(object sender, EventArgs e)
    {
        if (Request["ErrorFrom"] != null)//错误链接
        {
            // Label text is rendered as raw HTML, so the URL is encoded here.
            ErrorURL.Text = HttpUtility.HtmlEncode(Request["ErrorFrom"].ToString());
        }
        if (Request["Message"] != null)//链接信息
        {
            // InnerText is encoded when rendered, so no manual encoding is needed.
            message.InnerText = Request["Message"].ToString();
        }

        if (Request.ApplicationPath != "/")//如果不是根目录，则需要判断该目录下的url规则，是否完整。
        {
            // The file is read as plain text and searched, not parsed as configuration.
            string filePath = Server.MapPath(this.ResolveUrl("~/web.config"));

            string webConfigCont = System.IO.File.ReadAllText(filePath);

            // Drops the leading slash, leaving only the directory name.
            string applicationPath = Request.ApplicationPath.Substring(1).Trim();


            // The rewrite rules must contain a url pattern starting with this directory name, e.g.
            // "/forum" gives url="^/forum/"; otherwise visitors are sent to rebuild the rules.
            if (!(webConfigCont.Contains("url=\"^/" + applicationPath + "/")))
            {
                // This overload ends the response, so the error page is not rendered.
                Response.Redirect("~/Install/UpdateUrlRule.aspx");
            }
        }
    }
} 
