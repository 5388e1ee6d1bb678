/*
 * Sends every request for this page to the ~/Default route and ends the response.
 */
using System;
using System.Web;
using System.Web.UI;
using System.Web.UI.WebControls;

public class _Default : System.Web.UI.Page, System.Web.SessionState.IRequiresSessionState
{
    protected void Page_Load(object sender, EventArgs e)
    {
        Response.Redirect("~/Default", true);
    }
}
