/*
 * Sets up the file browser editor. After loading the shared scripts, it passes the site root and
 * current value from the query string to the browser control, and it can limit the listing to one
 * extension.
 */
#region Using Directives

using System;
using System.Web;
using System.Web.Security;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Web.UI.WebControls.WebParts;
using System.Web.UI.HtmlControls;
using PelsaTia.Container;
	
#endregion

public partial class Component_WebFileBrowser : EditorPage
{
	#region Protected Methods

	protected void Page_Load(object sender, EventArgs e)
	{
		// Initialize basic Javascript libraries
		InitJavascript();

		// Check if attributes are inserted to query string
		if (Request["SiteTopURL"] != null && Request["SiteTopURL"].ToString().Trim() != ""
			&& Request["SelectedPropertyValue"] != null)
		{
			// Set the value to file browser
			SiteFileBrowser1.SiteRootURL = Request["SiteTopURL"].ToString();
			SiteFileBrowser1.SelectedURL = Request["SelectedPropertyValue"].ToString();

			// Retrieving the filetype 
			String fileType = "";
			// FileType must be present once this branch runs. The text from its last dot onward
			// becomes the filter, so "photo.jpg" gives ".jpg" and "jpg" sets no filter.
			if (Request["FileType"].ToString() != "")
			{
				fileType = Request["FileType"].ToString();
				int dotIndex = fileType.LastIndexOf(".");
				if (dotIndex != -1)
				{
					fileType = fileType.Substring(fileType.LastIndexOf("."));
					SiteFileBrowser1.FileFilter = fileType;
				}
			}
		}
	}	
	
	#endregion
}
