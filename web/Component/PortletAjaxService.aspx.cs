/*
 * Renders one portlet on demand for client-side requests. It picks the view config, window state
 * and user from the query string, then hands the embedded PortalPanel the container to fill. All
 * of this runs in Render rather than Page_Load. In "xml" mode the portlet HTML is wrapped in a
 * CDATA section inside an XML document. In "data" mode only the text between the first data tags
 * is written and the request ends. Otherwise the whole page renders as usual.
 */
using System;

using System.Web;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Web.UI.WebControls.WebParts;

using System.Web.Profile;
using PelsaTia;
using PelsaTia.CommonHelper;

public class Component_PortletAjaxService : PropertyEditorPage
{
    protected PortalPanel PortalPanel;
    protected Panel PortletContainer;
    protected Button CloseButton;
    protected System.Web.UI.HtmlControls.HtmlForm form1;

    private string result = "";

    protected DefaultProfile Profile
    {
        get
        {
            return (DefaultProfile)this.Context.Profile;
        }
    }

    protected PelsaTia.Global ApplicationInstance
    {
        get
        {
            return (PelsaTia.Global)this.Context.ApplicationInstance;
        }
    }

    protected void Page_Load(object sender, EventArgs e)
    {

    }

    /// <summary>
    /// An empty override skips ASP.NET's check that controls render inside a server form, so
    /// controls can be rendered outside form1 without an exception.
    /// </summary>
    public override void VerifyRenderingInServerForm(Control control)
    {

    }

    protected override void Render(HtmlTextWriter writer)
    {
        PortalPanel.WebPage = this.Page;
        string viewConfigPath = "";

        // A preview site key takes precedence over a live one; if neither is set, viewConfigPath
        // stays empty.
        if (Request["PreviewSiteKey"] != null && Request["PreviewSiteKey"].ToString() != "")
        {
            string siteKey = Request["PreviewSiteKey"].ToString();
            viewConfigPath = Server.MapPath(Request["PreviewViewConfig"].ToString());
        }
        else if (Request["SiteKey"] != null && Request["SiteKey"].ToString() != "")
        {
            string siteKey = Request["SiteKey"].ToString();
            viewConfigPath = Server.MapPath(Request["ViewConfig"].ToString());
        }

        // Max is matched case-insensitively, while Min must be exactly "true".
        if (Request["Max"] != null && Request["Max"].ToString().ToLower() == "true")
        {
            PortalPanel.WindowsState = "max";
        }
        else if (Request["Min"] != null && Request["Min"].ToString() == "true")
        {
            PortalPanel.WindowsState = "min";
        }

        if (Request["Design"] != null && Request["Design"] == "true")
        {
            CloseButton.Visible = true;
        }
        else
        {
            CloseButton.Visible = false;
        }

        PortalPanel.PortletConfigurePath = viewConfigPath;
        PortalPanel.UserSelectedPortletList = "";

        // This runs after the Max and Min checks, so a non-empty ActionMode overrides whichever
        // state they set.
        if (Request["ActionMode"] != null && Request["ActionMode"].ToString() != "")
        {
            PortalPanel.WindowsState = Request["ActionMode"].ToString();
        }

        PortalPanel.UserID = SiteUserHelper.GetUserID(this.Context);

        string portlet_Html = PortalPanel.RenderPortlettoXML(PortletContainer, Request["PortletName"].ToString(), Request["Instance"].ToString(), "html");

        if (Request["Mode"] != null && Request["Mode"].ToString().ToLower() == "xml")
        {
            // Any "]]>" inside the HTML would close the CDATA early, so it is split across two
            // sections: "a]]>b" becomes "a]]]]><![CDATA[>b", which an XML parser reads back as
            // "a]]>b".
            portlet_Html = "<div id=\"PortletContainer\"><![CDATA["
            + portlet_Html.Replace("]]>", "]]]]><![CDATA[>") + "]]></div>";
            result = "<?xml version=\"1.0\" encoding=\"utf-8\" ?>";
            result += portlet_Html;

            Response.ContentType = "text/xml";
            writer.Write(result);
            return;
        }
        else if (Request["Mode"] != null && Request["Mode"].ToString().ToLower() == "data")
        {
            int idata_start = portlet_Html.IndexOf("<data>");
            int idata_end = portlet_Html.IndexOf("</data>");
            if (idata_start != -1 && idata_end != -1)
            {
                // Six is the length of "<data>". For "x<data>42</data>", start is 1 and end is 9,
                // giving Substring(7, 2), which is "42".
                portlet_Html = portlet_Html.Substring(idata_start + 6, idata_end - idata_start - 6);
                Response.Write(portlet_Html);
                // Response.End stops the request here, so base rendering adds nothing to the
                // output.
                Response.End();
                return;
            }
            else
            {
                // Without both tags the full HTML is returned unchanged.
                Response.Write(portlet_Html);
                Response.End();
                return;
            }
        }

        base.Render(writer);
    }
}
