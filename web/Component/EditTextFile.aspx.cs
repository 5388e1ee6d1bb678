/*
 * Serves a browser editor for one text file on the server, named by the path parameter: the first
 * GET loads the file into the richeditor textarea, and buttons post back to save, create, upload
 * into or close it. The page also answers AJAX posts from the script it emits: RemoteSave writes
 * the text to a sibling _Preview file, RemoteDelete removes it, and an iframe is pointed at that
 * preview. Page_Load runs on every request and fills the path and site fields that the later click
 * handlers depend on. Saving writes the real file, deletes the preview, records the change in the
 * preview site's XML config, and for .cs files rebuilds an assembly.
 */
using System;
using System.Web;
using System.Web.Services;
using System.Web.Security;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Web.UI.WebControls.WebParts;
using System.Web.UI.HtmlControls;
using System.Xml;
using System.Xml.Xsl;
using System.IO;
using System.Text;
using System.CodeDom.Compiler;
using PelsaTia.CommonHelper;

public partial class Component_EditTextFile : PelsaTia.PropertyEditorPage
{
    /// <summary>
    /// These fields start empty on every request, because each request gets a new page object;
    /// Page_Load fills them before any click handler runs, so the handlers see values taken from
    /// the current request.
    /// </summary>
    private string requestFilePath = "";
    private string previewFileURL = "";
    private string redirectURL = "";
    private string previewURL = "";
    private string previewSiteURL = "";
    private string prodSiteURL = "";
    private string siteName = "";
    private string pageName = "";
    private string previewSiteName = "";
    private string selectedPageList = "";
    private string fileExtension = "";

    protected void Page_Load(object sender, EventArgs e)
    {
        this.Errormsg.Text = "";
        string iPanelJsContent = "";
        string thisPageURL = "~/Component/EditTextFile.aspx";
        string jsContent = "";


        // Expiring the response at once makes the browser fetch the page again rather than show a
        // cached copy of the file text.
        Response.Cache.SetExpires(System.DateTime.Now);

        thisPageURL = ResolveUrl(thisPageURL);
        if (Request["Page"] != null)
        {
            pageName = Request["Page"].ToString();
        }

        if (Request["PreviewViewConfig"] != null)
        {
            previewURL = Request["PreviewViewConfig"].ToString();
        }

        if ((Request["PreviewSiteKey"] != null) && (Request["PreviewSiteKey"].ToString() != null))
        {
            previewSiteURL = Request["PreviewSiteKey"].ToString();
            SecurityHelper.MapPathInside(previewSiteURL, PelsaTia.SyririoGlobal.sitesTopURL); // the site key stays inside the sites folder
        }

        if ((Request["SiteKey"] != null) && (Request["SiteKey"].ToString() != null))
        {
            prodSiteURL = Request["SiteKey"].ToString();
        }

        if ((Request["SiteName"] != null) && (Request["SiteName"].ToString() != null))
        {
            siteName = Request["SiteName"].ToString();
            previewSiteName = siteName + "_Preview";
        }

        if (Request["path"] != null)
        {
            requestFilePath = Request["path"].ToString();
            // Every dot in the path becomes "_Preview.", so "~/Skin/site.css" gives
            // "~/Skin/site_Preview.css"; this sibling file holds unsaved text for the preview
            // frame.
            previewFileURL = requestFilePath.Replace(".", "_Preview.");
            SecurityHelper.MapPathInside(requestFilePath, "~/"); // the file and its preview stay inside the application
            SecurityHelper.MapPathInside(previewFileURL, "~/");
        }

        // Both keys must be present for a save; these AJAX posts still run the rest of Page_Load
        // afterwards.
        if ((Request["RemoteSave"] != null) && (Request["FileValue"] != null))
        {
            SavePreviewFile(Request["FileValue"].ToString()); //save file temporarily for preview
        }
        else if (Request["RemoteDelete"] != null)
        {
            Remove_PreviewFile();
        }

        //JSON format to avoid verified failed in IE9, 
        string requestURLValue = "";
        // Layout templates (.ascx under a LayoutTemplate path) are previewed by reloading the page
        // that opened the editor, not through Redirect.aspx.
        if ((requestFilePath.IndexOf("LayoutTemplate") != -1) && (requestFilePath.EndsWith(".ascx")))
        {
            // The hidden field keeps the first referrer, so later postbacks, whose referrer may be
            // this page itself, still return to the original caller.
            if (requestURL.Value != "")
            {
                requestURLValue = requestURL.Value;
            }
            else
            {
                requestURLValue = Request.UrlReferrer != null ? Request.UrlReferrer.AbsoluteUri : Request.RawUrl;
                requestURL.Value = requestURLValue;
            }

            redirectURL = requestURLValue.Split('?')[0] + "?action=selectLayout&PreviewPageTemplateURL=" + previewFileURL + "&EditAdmin=false";
            // PostProtletProperty posts the edited text back here as RemoteSave, then points
            // InlineFrame at the preview; values put into the script are
            // JavaScript-string-encoded.
            jsContent = "function PostProtletProperty(retValue) {$.post('" + thisPageURL + "', { path: '" + HttpUtility.JavaScriptStringEncode(requestFilePath) + "', RemoteSave:'FileEdit', FileValue: retValue },  function (data, textStatus) { }, 'json');try {document.getElementById('InlineFrame').src='" + HttpUtility.JavaScriptStringEncode(redirectURL) + "';} catch(e){}}";

            // The trailing try block sits outside both functions, so it runs once when the startup
            // script executes and blanks the frame.
            jsContent = jsContent + "function PostDeletePreview(){$.post('" + thisPageURL + "', { path: '" + HttpUtility.JavaScriptStringEncode(requestFilePath) + "', RemoteDelete:'FileDelete' },  function (data, textStatus) { }, 'json');};try {document.getElementById('InlineFrame').src='';} catch(e){}";
        }
        else
        {
            // Other files are previewed by sending the frame through Redirect.aspx with the
            // preview file's URL.
            redirectURL = ResolveUrl("~/Redirect.aspx?DirectURL=" + previewFileURL);
            jsContent = "function PostProtletProperty(retValue) {$.post('" + thisPageURL + "', { path: '" + HttpUtility.JavaScriptStringEncode(requestFilePath) + "', RemoteSave:'FileEdit', FileValue: retValue },  function (data, textStatus) {window.status=data.result; }, 'json');try {document.getElementById('InlineFrame').src='" + HttpUtility.JavaScriptStringEncode(redirectURL) + "';} catch(e){}};";

            // Here the delete callback shows the server's result in an alert, and the save
            // callback writes it to the status bar.
            jsContent = jsContent + "function PostDeletePreview(){$.post('" + thisPageURL + "', { path: '" + HttpUtility.JavaScriptStringEncode(requestFilePath) + "', RemoteDelete:'FileDelete' },  function (data, textStatus) { alert(data.result)}, 'json');};try {document.getElementById('InlineFrame').src='';}catch(e){}";
        }

        // The syntax value "Basic" is a placeholder that the extension switch below replaces by
        // exact text match, so its spelling must stay in step with the Replace calls.
        iPanelJsContent = @" try {
            editAreaLoader.init({
    	      id: ""richeditor""		// id of the textarea to transform		
			, start_highlight: true	// if start with highlight
			, allow_resize: ""both""
			, font_size: ""9""
			, font_family: ""arail,verdana,helvetica""
			, allow_toggle: false
			, word_wrap: false
			, language: ""en""
			, show_line_colors: true
			, toolbar: ""search, go_to_line, |, undo, redo, |, select_font, |, syntax_selection, |, change_smooth_selection, highlight, reset_highlight, |, help""
			, syntax: ""Basic""
    	    });
            } catch(e) {}
            ";

        //##setting appropriate syntax for different file extension, javascript,css etc.
        if ((requestFilePath.Trim() != "") && (requestFilePath.LastIndexOf(".") != -1))
        {
            // The extension includes the dot and is lowercased for matching, so "~/js/App.JS"
            // selects "JS"; extensions not listed keep "Basic".
            fileExtension = requestFilePath.Substring(requestFilePath.LastIndexOf("."));
            switch (fileExtension.ToLower())
            {
                case ".js":
                    iPanelJsContent = iPanelJsContent.Replace("syntax: \"Basic\"", "syntax: \"JS\"");
                    break;
                case ".css":
                    iPanelJsContent = iPanelJsContent.Replace("syntax: \"Basic\"", "syntax: \"CSS\"");
                    break;
                case ".sql":
                    iPanelJsContent = iPanelJsContent.Replace("syntax: \"Basic\"", "syntax: \"SQL\"");
                    break;
                case ".html":
                    iPanelJsContent = iPanelJsContent.Replace("syntax: \"Basic\"", "syntax: \"HTML\"");
                    break;
                case ".ascx":
                    iPanelJsContent = iPanelJsContent.Replace("syntax: \"Basic\"", "syntax: \"HTML\"");
                    break;
                case ".htm":
                    iPanelJsContent = iPanelJsContent.Replace("syntax: \"Basic\"", "syntax: \"HTML\"");
                    break;
                case ".xml":
                    iPanelJsContent = iPanelJsContent.Replace("syntax: \"Basic\"", "syntax: \"XML\"");
                    break;
                case ".xsl":
                    iPanelJsContent = iPanelJsContent.Replace("syntax: \"Basic\"", "syntax: \"XML\"");
                    break;
                case ".xslt":
                    iPanelJsContent = iPanelJsContent.Replace("syntax: \"Basic\"", "syntax: \"XML\"");
                    break;
                case ".php":
                    iPanelJsContent = iPanelJsContent.Replace("syntax: \"Basic\"", "syntax: \"Php\"");
                    break;
                default:
                    break;
            }

            //File is cs
            if (fileExtension.ToLower() == ".cs")
            {
                // A .cs file runs the client-side compileSourceCode first; if it returns false,
                // the postback to SaveButton_Click does not happen.
                this.SaveButton.OnClientClick = "javascript:return compileSourceCode();";
            }
        }


        //#Load file
        if (!IsPostBack)
        {
            // Loading only on the first GET keeps the user's edits in the textarea across
            // postbacks; reloading would overwrite them with the disk copy.
            this.LoadFile();
        }

        //#register iPanelJScript In EditAreaReady for FF4
        this.ClientScript.RegisterClientScriptBlock(this.GetType(), "clientEditor", iPanelJsContent, true);
        // A startup script is emitted at the end of the form, so the InlineFrame element exists
        // when the trailing try block runs.
        this.ClientScript.RegisterStartupScript(this.GetType(), "myAjax", jsContent, true);
    }

    private void LoadFile()
    {
        if (requestFilePath.Trim() != "")
        {
            // ResolveUrl changes the stored field, so everything after this point in the same
            // request sees the resolved path.
            requestFilePath = ResolveUrl(requestFilePath);
            if (System.IO.File.Exists(Server.MapPath(requestFilePath)))
            {
                // A missing file leaves the editor empty; creating it is ButtonCreate_Click's job.
                this.richeditor.Value = System.IO.File.ReadAllText(Server.MapPath(requestFilePath));
            }
        }
    }

    /// <summary>
    /// Only overwrites an existing file, and refuses text that HasServerScript flags; any exception
    /// is shown in Errormsg rather than thrown.
    /// </summary>
    private void SaveFile()
    {
        if (requestFilePath.Trim() != "")
        {
            try
            {
                if (System.IO.File.Exists(Server.MapPath(requestFilePath)))
                {
                    //#Add Validation For Server side code
                    if (HasServerScript())
                    {
                        this.Errormsg.Text = "server side code can not be used in template ~";
                        return;
                    }

                    System.IO.File.WriteAllText(Server.MapPath(requestFilePath), richeditor.Value);
                    this.Errormsg.Text = "File was saved successfully";

                    //if file is cs
                    if (fileExtension.ToLower() == ".cs")
                    {
                        // Keeps everything up to and including the last slash, e.g.
                        // "~/Sites/Demo/Models/User.cs" gives "~/Sites/Demo/Models/".
                        string assemblyDir = requestFilePath.Substring(0, requestFilePath.LastIndexOf("/") + 1);

                        string assemblyPath = "";

                        // With siteName "Demo", a Models path gives "DemoSite_Model.dll" and a
                        // Controllers path gives "DemoSite_Controllers.dll"; other folders pass an
                        // empty name.
                        if (requestFilePath.Contains("/Models/"))
                        {
                            assemblyPath = siteName + "Site_Model.dll";
                        }
                        else if (requestFilePath.Contains("/Controllers/"))
                        {
                            assemblyPath = siteName + "Site_Controllers.dll";
                        }

                        string errorlist = AssemblyHelper.GenerateBinAssembly(this.Context, assemblyDir, null, assemblyPath);
                        // A non-empty return is treated as the build error text and is put into
                        // the page as HTML.
                        if (errorlist != "")
                        {
                            this.CompileErrorList.InnerHtml = errorlist;
                            this.Errormsg.Text = "There are errors when build assembly";
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                this.Errormsg.Text = ex.Message;
            }
        }
    }

    private bool HasServerScript()
    {
        // Matches a script tag with runat=server (quoted or not, any case) or "<%" not followed by
        // @, $ or --, so "<%= x %>" is rejected while "<%@ Control %>" and "<%-- note --%>" pass.
        return System.Text.RegularExpressions.Regex.IsMatch(richeditor.Value, @"<script\b[^>]*\brunat\s*=\s*[""']?server|<%(?![@$]|--)", System.Text.RegularExpressions.RegexOptions.IgnoreCase);
    }

    [WebMethod]
    public static string CompileSourCode()
    {
        string retStr = "";
        
        return retStr;
    }

    //this method will save preview content
    private void SavePreviewFile(string fileValue)
    {
        if (requestFilePath.Trim() != "")
        {
            // FileMode.Create truncates an existing preview, so each RemoteSave replaces it fully;
            // opening the stream sits outside the try, so a failure here is not caught.
            FileStream fs = new FileStream(Server.MapPath(previewFileURL), FileMode.Create);
            StreamWriter sw = new StreamWriter(fs);

            try
            {
                // Write errors are swallowed, and finally always flushes and closes the writer,
                // which releases the file.
                sw.Write(fileValue);
            }
            catch (Exception ex)
            { }
            finally
            { sw.Flush(); sw.Close(); }
        }
    }

    /// <summary>
    /// The preview is deleted only after the real file is written, and the config is updated last;
    /// each step runs whatever the outcome of the one before.
    /// </summary>
    public void SaveEditContent()
    {
        //#Save file to disk
        SaveFile();

        //#Remove preview file from disk.
        Remove_PreviewFile();

        //#record file for publish after review
        RecordFileChange();
    }


    //#Recorde file which is edited during the preview.
    private void RecordFileChange()
    {
        string nodeName = "";

        XmlDocument myconfigxml = new XmlDocument();
        try
        {
            // The config path comes from the PreviewSiteKey parameter; if loading or any later
            // step throws, the catch below discards all changes and nothing is saved.
            myconfigxml.Load(Server.MapPath(previewSiteURL));
            //Find LayoutTemplate
            XmlNode selectedNode = myconfigxml.SelectSingleNode("//LayoutTemplate[@URL=" + SiteUserHelper.XPathLiteral("~" + requestFilePath) + "]");
            if (selectedNode != null)
            {
                //Mark status
                if (selectedNode.Attributes["Status"] != null)
                {
                    // A node that already has a Status becomes "Edited"; one without gets
                    // "Drafted", so the first edit leaves "Drafted" and the next one "Edited".
                    selectedNode.Attributes["Status"].Value = "Edited";
                }
                else
                {
                    XmlAttribute drafted = myconfigxml.CreateAttribute("Status");
                    drafted.Value = "Drafted";
                    selectedNode.Attributes.Append(drafted);
                }

                // Find ToPublish
                XmlNode ToPublish = selectedNode.SelectSingleNode("ToPublish[@Name=" + SiteUserHelper.XPathLiteral(nodeName) + "]");
                if (ToPublish == null)
                {
                    ToPublish = myconfigxml.CreateNode(XmlNodeType.Element, "ToPublish", "");
                    selectedNode.AppendChild(ToPublish);
                }

                //Set Attribute
                if (ToPublish.Attributes["Name"] == null)
                {
                    XmlAttribute ToPublishNameAttribute = myconfigxml.CreateAttribute("Name");
                    ToPublishNameAttribute.Value = nodeName;
                    ToPublish.Attributes.Append(ToPublishNameAttribute);
                }
                else
                {
                    ToPublish.Attributes["Name"].Value = nodeName;
                }

                if (ToPublish.Attributes["URL"] == null)
                {
                    XmlAttribute ToPublishURLAttribute = myconfigxml.CreateAttribute("URL");
                    ToPublishURLAttribute.Value = requestFilePath;
                    ToPublish.Attributes.Append(ToPublishURLAttribute);
                }
                else
                {
                    ToPublish.Attributes["URL"].Value = requestFilePath;
                }
                if (ToPublish.Attributes["UpdateDate"] == null)
                {
                    XmlAttribute updateDateAtt = myconfigxml.CreateAttribute("UpdateDate");
                    // "hh" is a 12-hour clock with no AM/PM marker, so 3 pm and 3 am both write
                    // "03".
                    updateDateAtt.Value = System.DateTime.Now.ToString("yyyy/MM/dd hh:mm:ss");
                    ToPublish.Attributes.Append(updateDateAtt);
                }
                else
                {
                    ToPublish.Attributes["UpdateDate"].Value = System.DateTime.Now.ToString("yyyy/MM/dd hh:mm:ss");
                }
            }

            //Find page,because user edite the file belong to a page, so need to mark related page in preview config as 'Edited'
            XmlNode selectedPageNode = myconfigxml.SelectSingleNode("//Page[@Name=" + SiteUserHelper.XPathLiteral(pageName) + "]");
            if (selectedPageNode != null)
            {
                //Mark status
                if (selectedPageNode.Attributes["Status"] != null)
                {
                    selectedPageNode.Attributes["Status"].Value = "Edited";
                }
                else
                {
                    XmlAttribute drafted = myconfigxml.CreateAttribute("Status");
                    drafted.Value = "Drafted";
                    selectedPageNode.Attributes.Append(drafted);
                }

                if (Request["Property"] != null)
                {
                    // Unlike the template entry above, the page entry is keyed by the Property
                    // parameter, or "" when it is absent.
                    nodeName = Request["Property"].ToString();
                }

                // Find ToPublish
                XmlNode ToPublish = selectedPageNode.SelectSingleNode("ToPublish[@Name=" + SiteUserHelper.XPathLiteral(nodeName) + "]");
                if (ToPublish == null)
                {
                    ToPublish = myconfigxml.CreateNode(XmlNodeType.Element, "ToPublish", "");
                    selectedPageNode.AppendChild(ToPublish);
                }

                //Set Attribute
                if (ToPublish.Attributes["Name"] == null)
                {
                    XmlAttribute ToPublishNameAttribute = myconfigxml.CreateAttribute("Name");
                    ToPublishNameAttribute.Value = nodeName;
                    ToPublish.Attributes.Append(ToPublishNameAttribute);
                }
                else
                {
                    ToPublish.Attributes["Name"].Value = nodeName;
                }

                if (ToPublish.Attributes["URL"] == null)
                {
                    XmlAttribute ToPublishURLAttribute = myconfigxml.CreateAttribute("URL");
                    ToPublishURLAttribute.Value = requestFilePath;
                    ToPublish.Attributes.Append(ToPublishURLAttribute);
                }
                else
                {
                    ToPublish.Attributes["URL"].Value = requestFilePath;
                }
                if (ToPublish.Attributes["UpdateDate"] == null)
                {
                    XmlAttribute updateDateAtt = myconfigxml.CreateAttribute("UpdateDate");
                    updateDateAtt.Value = System.DateTime.Now.ToString("yyyy/MM/dd hh:mm:ss");
                    ToPublish.Attributes.Append(updateDateAtt);
                }
                else
                {
                    ToPublish.Attributes["UpdateDate"].Value = System.DateTime.Now.ToString("yyyy/MM/dd hh:mm:ss");
                }

                // The config is saved once at the end, whether the page node, the template node or
                // both were found; with neither, the file is left untouched.
                myconfigxml.Save(Server.MapPath(previewSiteURL));
            }
            else if (selectedNode != null)
                myconfigxml.Save(Server.MapPath(previewSiteURL));
        }
        catch (Exception ex)
        { }
    }

    protected void CloseButton_Click(object sender, EventArgs e)
    {
        Remove_PreviewFile();
        // Ending the response stops processing, so nothing after this handler runs and no page
        // markup is sent.
        Response.End();
    }

    protected void Remove_PreviewFile()
    {
        // Deletes only if the preview exists, so calling it twice, or before any RemoteSave, is
        // harmless.
        if (System.IO.File.Exists(Server.MapPath(previewFileURL)))
        {
            System.IO.File.Delete(Server.MapPath(previewFileURL));
        }
    }

    protected void UploadButton_Click(object sender, EventArgs e)
    {
        CheckUpload();
    }

    /// <summary>
    /// Puts the uploaded file's text into the editor only; nothing reaches disk until Save or
    /// Create is clicked.
    /// </summary>
    private void CheckUpload()
    {
        //Process upload file and do some limitations
        int fileSize = this.uploadedFile.PostedFile.ContentLength;
        string fileName = this.uploadedFile.PostedFile.FileName;
        string contentType = this.uploadedFile.PostedFile.ContentType;//得到文件类型

        string filePath = Server.MapPath("../") + "\\Recycle\\";

        try
        {
            // Keeps only the part after the last backslash, in case the browser sent a full client
            // path such as "C:\dir\a.css".
            fileName = fileName.Substring(fileName.LastIndexOf("\\") + 1);
            filePath += fileName;

            StreamReader sr = new StreamReader(this.uploadedFile.FileContent);

            StringBuilder sb = new StringBuilder();
            string line = "";
            // Reading line by line and using AppendLine turns every line ending into
            // Environment.NewLine and adds one after the last line.
            while ((line = sr.ReadLine()) != null)
            {
                sb.AppendLine(line);
            }

            this.richeditor.Value = sb.ToString();
        }
        catch (Exception ex)
        {
            this.Errormsg.Text = ex.Message;
        }
    }

    protected void SaveButton_Click(object sender, EventArgs e)
    {
        SaveEditContent();
    }

    protected void ButtonCreate_Click(object sender, EventArgs e)
    {
        // Create only writes a file that does not exist yet; for an existing file it does nothing
        // and shows no message, and saving stays with SaveButton.
        if (HasServerScript())
            this.Errormsg.Text = "server side code can not be used in template ~";
        else if (requestFilePath.Trim() != "" && !System.IO.File.Exists(Server.MapPath(requestFilePath)))
        {
            System.IO.File.WriteAllText(Server.MapPath(requestFilePath), richeditor.Value);
            this.Errormsg.Text = "File was created successfully";
        }
    }
}
