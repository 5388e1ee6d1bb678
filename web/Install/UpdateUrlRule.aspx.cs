/*
 * Rewrites the url attributes in the site's web.config so each pattern starting with ^/ also
 * carries the application's virtual directory when the site runs below the server root, then links
 * to the site top.
 */
using System;
using System.Web;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Text.RegularExpressions;
using System.Xml;

public class Install_UpdateUrlRule : System.Web.UI.Page
{
    protected System.Web.UI.WebControls.Button Update;
    protected System.Web.UI.HtmlControls.HtmlForm form1;

    protected void Page_Load(object sender, EventArgs e)
    { 
    }

    /// <summary>
    /// Update Url rewrite rule
    /// </summary>
    protected void Update_Click(object sender, EventArgs e)
    { 
        try
        {
            string fileName = Server.MapPath("~/web.config");
            XmlDocument doc = new XmlDocument();
            doc.Load(fileName);
            string xml = doc.InnerXml;
            // Drops the leading slash, so an application at the root gives an empty name and
            // nothing is changed or saved.
            string appname = Request.ApplicationPath.Substring(1).Trim();
            if (appname != "")
            {
                // The lookahead skips patterns that already have the prefix, so a second run
                // changes nothing; with app "shop", url="^/list.aspx" becomes
                // url="^/shop/list.aspx".
                xml = Regex.Replace(xml, "url=\"\\^/(?!" + Regex.Escape(appname) + "/)", "url=\"^/" + appname + "/");
                doc.InnerXml = xml;
                doc.Save(fileName);

                string Url = ResolveUrl("~/");
                string Link = "<a href='" + Url + "'>here</a> to visit website top";


                Response.Write("<br><div style='font-weight:bold;color:#11921C;'>Mapping rules have been updated ,please click " + Link +
                    "</div><hr style='background:#11921C'>");
            }

        }
        catch (Exception ex)
        {

            // Load or save failures show only their message text.
            Response.Write("<br><br>"+ex.Message); 
        }
    }
}
