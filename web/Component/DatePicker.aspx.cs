/*
 * A date-picker popup. On every load it copies the value of an element in the 'PropertyContainer'
 * iframe into the calendar control, and on the first load it can preselect a date from the query.
 * Saving writes the chosen date back into that element and hides the editor frame. The save script
 * relies on the global sourceObj defined by the "myopen" script.
 */
using System;
using System.Web;
using System.Web.Security;
using System.Web.UI;
using System.Web.UI.HtmlControls;
using System.Web.UI.WebControls;
using System.Web.UI.WebControls.WebParts;
using PelsaTia;

public partial class Component_DatePicker : PropertyEditorPage
{
    protected void Page_Load(object sender, EventArgs e)
    {
        String opener = "";
        String pickdateStr = "";

        // Without an ID there is no element to bind to, so the response is ended before any script
        // is built.
        if (Request["ID"] != null)
        {
            opener = Request["ID"].ToString();
        }
        else
        {
            Response.End();
        }
        String scriptStr = "";
        scriptStr = "var sourceObj;var targetObj;";
        // The ID is JavaScript-encoded because it is placed inside a single-quoted string literal.
        scriptStr = scriptStr + "sourceObj=getIFrameDocument('PropertyContainer').getElementById('" + HttpUtility.JavaScriptStringEncode(opener) + "');";
        scriptStr = scriptStr + "targetObj=window.document.getElementById('" + CalendarControl.ClientID + "');";
        scriptStr += "targetObj.value=sourceObj.value;";
        ClientScript.RegisterStartupScript(this.GetType(), "myopen", scriptStr, true);

        // This runs only on the first request, so a postback keeps the user's calendar selection.
        if (!IsPostBack && Request["pickdate"] != null)
        {
            pickdateStr = Request["pickdate"].ToString();
            if (pickdateStr != "")
            {
                // DateTime.Parse uses the server's current culture, and a value it cannot parse
                // throws.
                CalendarControl.SelectedDate = DateTime.Parse(pickdateStr);
            }
        }

    }
    protected void SaveButton_Click(object sender, EventArgs e)
    {



        String results = CalendarControl.SelectedDate.ToShortDateString();
        String showLayoutScript = "var targetLayout=window.parent.document.getElementById('LayoutDIV');targetLayout.style.display = 'block';";
        String newScriptStr = "";
        // sourceObj resolves because Page_Load registers the "myopen" script on this postback as
        // well, before the click handler runs.
        newScriptStr = "sourceObj.value = '" + results + "';var targetFrame = window.parent.document.getElementById('Editorframe');targetFrame.style.display = 'none';" + showLayoutScript;

        ClientScript.RegisterStartupScript(this.GetType(), "myclose", newScriptStr, true);
    }
}
