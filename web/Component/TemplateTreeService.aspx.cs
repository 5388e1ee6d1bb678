/*
 * Serves layout-template actions for a site editor as an XML reply. Render reads the site key,
 * site root and action from the query string, preferring the preview keys. It then copies, deletes
 * or pastes a LayoutTemplate entry in the site XML file. Copy stores the template name in the
 * session under CurrentSelectedLayoutTemplate so a later paste can clone it. Delete and paste
 * answer with an editor URL that includes TabSelect=1, or an empty one on failure, wrapped in
 * CDATA. The XML is written only when Mode is xml; otherwise the normal page renders.
 */
#region Using Directives
		using System;
		using System.IO;
		using System.Xml;
		using System.Web;
		using System.Web.Security;
		using System.Web.UI;
		using System.Web.UI.WebControls;
		using System.Web.UI.WebControls.WebParts;
		using System.Web.UI.HtmlControls;
		using PelsaTia;
		using PelsaTia.CommonHelper;
#endregion

public partial class Component_TemplateTreeService : PropertyEditorPage
{
	/// <summary>
	/// Per-request values that Render sets and the helpers read, rather than being passed as
	/// arguments.
	/// </summary>
	private string result = "";
	private string view = "";
	private string site = "";
	private string action = "";
	private string page = "";
	private string siteRootPath = "";
	private string PageResult = "";

	protected void Page_Load(object sender, EventArgs e)
	{
	}

	#region Protected Methods

	/// <summary>
	/// Render is overridden so the XML reply can replace the page output. A missing or unknown
	/// ActionMode leaves PageResult empty, so the reply is just the XML declaration.
	/// </summary>
	protected override void Render(HtmlTextWriter writer)
	{
		//Retrieve process information
		if (Request["PreviewSiteKey"] != null && Request["PreviewSiteKey"].ToString() != "")
		{
			site = Request["PreviewSiteKey"].ToString();
			view = this.Server.MapPath(Request["PreviewViewConfig"].ToString());
			siteRootPath = SecurityHelper.MapPathInside(Request["PreviewSiteRootURL"].ToString(), SyririoGlobal.sitesTopURL);
		}
		else if (Request["SiteKey"] != null && Request["SiteKey"].ToString() != "")
		{
			site = Request["SiteKey"].ToString();
			view = this.Server.MapPath(Request["ViewConfig"].ToString());
			siteRootPath = SecurityHelper.MapPathInside(Request["SiteRootURL"].ToString(), SyririoGlobal.sitesTopURL);
		}
		if (Request["ActionMode"] != null)
		{
			action = Request["ActionMode"].ToString();
		}
		if (Request["PageName"] != null)
		{
			page = Request["PageName"].ToString();
		}
		if (action == "copy")
		{
			// copy mode just copy the page to common memory
			Session["CurrentSelectedLayoutTemplate"] = page;
			// Escaping keeps the reply well-formed when the name contains markup characters.
			PageResult = "<div>" + System.Security.SecurityElement.Escape(page) + "</div>";
		}
		else if (action == "delete")
		{
			// delete mode just delete the selected page (except first page)
			page = DeleteSelectedTemplate(page);
			String postBackURL = "";
			// The name comes back empty when the template may not be deleted, which leaves the URL
			// empty.
			if (page != "")
			{
				if (Request["EditMode"] != null)
				{
					postBackURL = "~/" + Request["SiteName"].ToString() + "/" + page + "?Preview=true&TabSelect=1&EditAdmin=true&EditMode=" + Request["EditMode"].ToString() + "&action=" + Request["EditMode"].ToString();
				}
				else
				{
					postBackURL = "~/" + Request["SiteName"].ToString() + "/" + page + "?Preview=true&TabSelect=1&EditAdmin=true&EditMode=" + Request["action"].ToString() + "&action=" + Request["action"].ToString();
				}
				postBackURL = ResolveUrl(postBackURL);
			}
			else
			{
				postBackURL = "";
			}
			// A "]]>" in the URL is split across two CDATA sections, so the section ends only at
			// its own closing marker.
			PageResult = "<div><![CDATA[" + postBackURL.Replace("]]>", "]]]]><![CDATA[>") + "]]></div>";
		}
		else if (action == "paste")
		{
			// paste mode just paste the page to target page
			page = PasteSelectedTemplate(page);
			String postBackURL = "";
			if (page != "")
			{
				if (Request["EditMode"] != null)
				{
					postBackURL = "~/" + Request["SiteName"].ToString() + "/" + page + "?Preview=true&TabSelect=1&EditAdmin=true&EditMode=" + Request["EditMode"].ToString() + "&action=" + Request["EditMode"].ToString();
				}
				else
				{
					postBackURL = "~/" + Request["SiteName"].ToString() + "/" + page + "?Preview=true&TabSelect=1&EditAdmin=true&EditMode=" + Request["action"].ToString() + "&action=" + Request["action"].ToString();
				}
				postBackURL = ResolveUrl(postBackURL);
			}
			else
			{
				postBackURL = "";
			}
			PageResult = "<div><![CDATA[" + postBackURL.Replace("]]>", "]]]]><![CDATA[>") + "]]></div>";
		}
		if (Request["Mode"] != null && Request["Mode"].ToString().ToLower() == "xml")
		{
			result = "<?xml version=\"1.0\" encoding=\"utf-8\" ?>";
			result += PageResult;
			this.Response.ContentType = "text/xml";
			writer.Write(result);
		}
		else
		{
			base.Render(writer);
		}
	}
	
	#endregion

	#region DeleteSelectedTemplate
	/// <summary>
	/// Sets Status to Deleted, adding the attribute if needed, rather than removing the node.
	/// Returns empty only when AllowDelete reads "false" in any letter case. Otherwise it returns
	/// the given name, even when the node is missing or an error was swallowed.
	/// </summary>
	private string DeleteSelectedTemplate(string targetTemplateName)
	{
		try
		{
			String path = SecurityHelper.MapPathInside(site, SyririoGlobal.sitesTopURL);
			XmlDocument document = new XmlDocument();
			document.Load(path);
			XmlNode node = document.SelectSingleNode("//LayoutTemplate[@Name=" + SiteUserHelper.XPathLiteral(targetTemplateName) + "]");

			if (node != null)
			{
				if (node.Attributes["AllowDelete"] != null && node.Attributes["AllowDelete"].Value.ToLower() == "false")
				{
					return "";
				}

				if (node.Attributes["Status"] != null)
				{
					node.Attributes["Status"].Value = "Deleted";
				}
				else
				{
					XmlAttribute attribute = document.CreateAttribute("Status");
					attribute.Value = "Deleted";
					node.Attributes.Append(attribute);
				}
				document.Save(path);
			}
		}
		catch (Exception)
		{ }

		return targetTemplateName;
	}
	#endregion

	#region PasteSelectedTemplate
	/// <summary>
	/// Clones the session's CurrentSelectedLayoutTemplate entry as a new template with a Clone
	/// suffix and Status Added, inserts it after the target, and copies its file. Returns the new
	/// name, or empty if the session is unset, either node is missing, or anything throws.
	/// </summary>
	private string PasteSelectedTemplate(string targetTemplateName)
	{
		String newTemplateName = "";
		String sourceTemplateName = "";

		String path = SecurityHelper.MapPathInside(site, SyririoGlobal.sitesTopURL);
		try
		{
			if (Session["CurrentSelectedLayoutTemplate"] != null)
			{
				sourceTemplateName = Session["CurrentSelectedLayoutTemplate"].ToString();
				XmlDocument document = new XmlDocument();
				document.Load(path);
				XmlNode source = document.SelectSingleNode("//LayoutTemplate[@Name=" + SiteUserHelper.XPathLiteral(sourceTemplateName) + "]");
				XmlNode target = document.SelectSingleNode("//LayoutTemplate[@Name=" + SiteUserHelper.XPathLiteral(targetTemplateName) + "]");

				if (source != null && target != null)
				{
					// Clone node
					XmlNode cloned = source.CloneNode(false);
					newTemplateName = source.Attributes["Name"].Value + "Clone";

					// Set Clone information
					cloned.Attributes["Name"].Value = newTemplateName;
					cloned.Attributes["Title"].Value = source.Attributes["Title"].Value + "Clone";
					// Every dot in URL gets the suffix, so ~/Layouts/Main.master becomes
					// ~/Layouts/MainClone.master.
					cloned.Attributes["URL"].Value = source.Attributes["URL"].Value.Replace(".", "Clone.");
					
					if (cloned.Attributes["Status"] != null)
					{
						cloned.Attributes["Status"].Value = "Added";
					}
					else
					{
						XmlAttribute attribute = document.CreateAttribute("Status");
						attribute.Value = "Added";
						cloned.Attributes.Append(attribute);
					}

					// Check duplicated node
					XmlNode toDelete = document.SelectSingleNode("//LayoutTemplate[@Name=" + SiteUserHelper.XPathLiteral(newTemplateName) + "]");
					
					// Insert paste information
					if (toDelete != null)
					{
						// toDelete was found before the clone was inserted, so it is an earlier
						// entry with the same name, and the new clone replaces it.
						target.ParentNode.InsertAfter(cloned, target);
						toDelete.ParentNode.RemoveChild(toDelete);
					}
					else
						target.ParentNode.InsertAfter(cloned, target);
								
					// Copy view files
					String sourceFile = Server.MapPath(source.Attributes["URL"].Value);
					// Template files are mapped from the URL attribute against the application
					// root, not against siteRootPath.
					String targetFile = Server.MapPath(cloned.Attributes["URL"].Value);
					
					// The copy overwrites the target file. It runs before Save, so a failed copy
					// leaves the XML unchanged.
					File.Copy(sourceFile, targetFile, true);
				
					document.Save(path);
				}
			}
		}
		catch (Exception) { newTemplateName = ""; }

		return newTemplateName;
	}
	#endregion
}
