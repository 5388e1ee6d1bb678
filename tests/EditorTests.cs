/*
 * Exercises the component editor pages, which open through Target=~/Component/... on a site page,
 * as the signed-in admin, and checks their HTML and the files they write, mostly in the preview
 * site. Target builds the URL, Open fetches it, Submit posts fields to it, and Upload builds a
 * multipart post by hand. Each of them passes "/Default/<page>" as the third argument, because a
 * call without it gets an empty body. xUnit builds a new instance per test, so the constructor
 * signs in again and each test has fresh cookies. Tests that change shared config restore it in a
 * finally block or inside a Restore using block.
 */
using System;
using System.IO;
using System.Net;
using System.Text;
using System.Text.RegularExpressions;
using Xunit;

namespace Portal.Tests
{
    [Collection("site")]
    public class EditorTests
    {
        private const string Preview = "PortletConfig/Sites/Default_Preview/";
        private readonly SiteFixture site;
        private readonly CookieContainer cookies;

        public EditorTests(SiteFixture site)
        {
            this.site = site;
            cookies = site.SignIn("admin", "admin123");
        }

        /// <summary>
        /// The target carries its own parameters after "&amp;", which join the page's query. For
        /// example, page "Team" and target
        /// "EditPortlet.aspx&amp;PortletName=TeamText&amp;Instance=1" give
        /// /Default/Team?EditAdmin=true&amp;Target=~/Component/EditPortlet.aspx&amp;PortletName=TeamText&amp;Instance=1.
        /// </summary>
        private string Target(string page, string target)
        {
            return "/Default/" + page + "?EditAdmin=true&Target=~/Component/" + target;
        }

        private string Open(string page, string target)
        {
            return site.Get(Target(page, target), cookies, "/Default/" + page).Body;
        }

        private Response Submit(string page, string target, string fields)
        {
            return site.Submit(Target(page, target), fields, cookies, "/Default/" + page);
        }

        /// <summary>
        /// Fetches the form first so its hidden fields, HTML-decoded from their attribute text, go
        /// back with the post. Each pair in fields is split at its first "=" and sent without URL
        /// decoding, so callers write "$" and not "%24". The file part, sent as text/plain, comes
        /// last, followed by the closing boundary.
        /// </summary>
        private Response Upload(string page, string target, string fileField, string fileName, string content, string fields)
        {
            string form = site.Get(Target(page, target), cookies, "/Default/" + page).Body;
            string boundary = "----portal" + Guid.NewGuid().ToString("N");
            StringBuilder body = new StringBuilder();
            foreach (Match m in SiteFixture.HiddenFields(form))
                body.Append("--" + boundary + "\r\nContent-Disposition: form-data; name=\"" + m.Groups[1].Value + "\"\r\n\r\n" + WebUtility.HtmlDecode(m.Groups[2].Value) + "\r\n");
            foreach (string pair in fields.Split('&'))
                body.Append("--" + boundary + "\r\nContent-Disposition: form-data; name=\"" + pair.Substring(0, pair.IndexOf('=')) + "\"\r\n\r\n" + pair.Substring(pair.IndexOf('=') + 1) + "\r\n");
            body.Append("--" + boundary + "\r\nContent-Disposition: form-data; name=\"" + fileField + "\"; filename=\"" + fileName + "\"\r\nContent-Type: text/plain\r\n\r\n" + content + "\r\n--" + boundary + "--\r\n");
            // The form's action is HTML-decoded and resolved against the editor URL, so a relative
            // action posts to the right path.
            string action = WebUtility.HtmlDecode(Regex.Match(form, "<form[^>]* action=\"([^\"]*)\"").Groups[1].Value);
            HttpWebRequest request = (HttpWebRequest)WebRequest.Create(new Uri(new Uri(site.BaseUrl + Target(page, target)), action));
            request.Method = "POST";
            request.CookieContainer = cookies;
            request.Referer = site.BaseUrl + "/Default/" + page;
            // Redirects are not followed, so the first response's status and body are returned.
            // Location is not filled in.
            request.AllowAutoRedirect = false;
            request.ContentType = "multipart/form-data; boundary=" + boundary;
            byte[] bytes = Encoding.UTF8.GetBytes(body.ToString());
            using (Stream s = request.GetRequestStream())
                s.Write(bytes, 0, bytes.Length);
            using (HttpWebResponse response = (HttpWebResponse)request.GetResponse())
            using (StreamReader reader = new StreamReader(response.GetResponseStream()))
                return new Response { Status = (int)response.StatusCode, Body = reader.ReadToEnd() };
        }

        /// <summary>
        /// Reads a file given relative to the site root.
        /// </summary>
        private string File2(string relative)
        {
            return File.ReadAllText(site.Path2(relative));
        }

        [Fact]
        public void EditPortletShowsTheGridByCategoryAndSavesIntoThePreviewPage()
        {
            // The grid opens on the Content category, which shows InnerHTML but not Title. Posting
            // the category list as __EVENTTARGET with Basic selected switches to a grid that does
            // show Title.
            string grid = Open("Team", "EditPortlet.aspx&PortletName=TeamText&Instance=1");
            Assert.Contains("<option selected=\"selected\" value=\"Content\">Content</option>", grid);
            Assert.Contains("PropertyName=\"InnerHTML\"", grid);
            Assert.DoesNotContain("PropertyName=\"Title\"", grid);
            Assert.Contains("PropertyName=\"Title\"", Submit("Team", "EditPortlet.aspx&PortletName=TeamText&Instance=1", "EditPortletAttributes1%24CategoryList=Basic&__EVENTTARGET=EditPortletAttributes1%24CategoryList").Body);
            Submit("Team", "EditPortlet.aspx&PortletName=TeamText&Instance=1", "EditPortletAttributes1%24InnerHTML=" + Uri.EscapeDataString("<p>Edited team</p>") + "&EditPortletAttributes1%24SaveButton.x=1&EditPortletAttributes1%24SaveButton.y=1");
            // The saved HTML must appear entity-escaped inside the attribute in the preview
            // Team.config, and the live copy must stay unchanged.
            Assert.Matches("<Portlet Name=\"TeamText\"[^>]*InnerHTML=\"&lt;p&gt;Edited team&lt;/p&gt;\"[^>]*Status=\"Edited\"", File2(Preview + "Team.config"));
            Assert.DoesNotContain("Edited team", File2("PortletConfig/Sites/Default/Team.config"));
            Assert.Contains("window.returnValue=false;window.close();", Submit("Team", "EditPortlet.aspx&PortletName=TeamText&Instance=1", "EditPortletAttributes1%24CLoseButton=Close").Body);
        }

        [Fact]
        public void EditPortletCreatesAPortletOfAListedTypeAndRemovesIt()
        {
            string config = site.Path2(Preview + "SiteDefault.config");
            string original = File.ReadAllText(config);
            try
            {
                // PortletName=_new with an empty Instance opens the creation form, which lists the
                // portlet types.
                Assert.Contains("value=\"PelsaTia.PortletXmlControl\">XML and XSL</option>", Open("Home", "EditPortlet.aspx&PortletName=_new&Instance="));
                // Name is "Sam%27s", a name that decodes to hold an apostrophe. The first save
                // leaves out Title and is expected to be refused with a prompt; the second adds
                // "Notice+board", where "+" decodes to a space.
                string fields = "EditPortletAttributes1%24PortletTypeList=PelsaTia.PortletGeneralControl&EditPortletAttributes1%24CategoryList=Basic&EditPortletAttributes1%24Category=Content"
                    + "&EditPortletAttributes1%24Instance=0&EditPortletAttributes1%24Type=PelsaTia.PortletGeneralControl&EditPortletAttributes1%24Name=Sam%27s";
                Assert.Contains("Please input portlet title", Submit("Home", "EditPortlet.aspx&PortletName=_new&Instance=", fields + "&EditPortletAttributes1%24SaveButton.x=1&EditPortletAttributes1%24SaveButton.y=1").Body);
                Submit("Home", "EditPortlet.aspx&PortletName=_new&Instance=", fields + "&EditPortletAttributes1%24Title=Notice+board&EditPortletAttributes1%24SaveButton.x=1&EditPortletAttributes1%24SaveButton.y=1");
                // Newlines are removed because "." does not match them without Singleline. The
                // tempered pattern (?:(?!</Category>).)* then keeps the match inside the Content
                // category.
                Assert.Matches("<Category Name=\"Content\">(?:(?!</Category>).)*<Portlet Type=\"PelsaTia.PortletGeneralControl\"[^>]*Name=\"Sam's\" Title=\"Notice board\"", File.ReadAllText(config).Replace("\n", ""));
                Assert.Contains("Portlet has been removed", Submit("Home", "EditPortlet.aspx&PortletName=Sam's&Instance=0", "EditPortletAttributes1%24RemoveButton=Remove").Body);
                Assert.DoesNotContain("Name=\"Sam's\"", File.ReadAllText(config));
            }
            finally
            {
                File.WriteAllText(config, original);
            }
        }

        [Fact]
        public void EditPortletUploadsAFileIntoThePreviewSite()
        {
            // The first upload sends an empty file name and content, and no empty URL entry may
            // then be recorded in the preview SiteDefault.config.
            Upload("News", "EditPortlet.aspx&PortletName=NewsText&Instance=1", "EditPortletAttributes1$InnerHTMLFile", "", "", "EditPortletAttributes1$SaveButton.x=1&EditPortletAttributes1$SaveButton.y=1");
            Assert.DoesNotContain("Name=\"InnerHTMLFile\" URL=\"\"", File2(Preview + "SiteDefault.config"));
            Upload("News", "EditPortlet.aspx&PortletName=NewsText&Instance=1", "EditPortletAttributes1$InnerHTMLFile", "story.html", "<p>Uploaded story</p>",
                "EditPortletAttributes1$SaveButton.x=1&EditPortletAttributes1$SaveButton.y=1");
            Match file = Regex.Match(File2(Preview + "News.config"), "InnerHTMLFile=\"([^\"]*story.html)\"");
            Assert.True(file.Success);
            // The recorded path is app-relative. TrimStart removes any leading "~" and "/"
            // characters, so "~/x/story.html" becomes "x/story.html" for Path2.
            Assert.Equal("<p>Uploaded story</p>", File.ReadAllText(site.Path2(file.Groups[1].Value.TrimStart('~', '/'))));
        }

        [Fact]
        public void PropertyServiceSavesOnePropertyAsEveryEditorDoes()
        {
            // One property is posted by portlet name and instance. The reply is an empty result
            // document, and the preview About.config gets the new Title with Status Edited.
            Response r = site.Post(Target("About", "PortletPropertyService.aspx"), "pName=AboutText&pInstance=1&PropertyName=Title&PropertyValue=About+us", cookies, "/Default/About");
            Assert.Equal("<?xml version=\"1.0\" encoding=\"utf-8\" ?><result></result>", r.Body);
            Assert.Matches("<Portlet Name=\"AboutText\"[^>]*Title=\"About us\"[^>]*Status=\"Edited\"", File2(Preview + "About.config"));
            // Each editor page must embed the same jQuery post to the property service, naming the
            // preview config, page, portlet, instance and property. The color picker's
            // Selected_Color rides inside the target string before "&PortletName".
            foreach (string editor in new[] { "TinyMCEEditor.aspx", "CKEditor.aspx", "JColorPicker.aspx&Selected_Color=00ff00" })
                Assert.Contains("$.post('/Component/PortletPropertyService.aspx', { PreviewViewConfig: '~/PortletConfig/Sites/Default_Preview/About.config', Page:'About', pName:'AboutText', pInstance:'1', PropertyName:'InnerHTML'",
                    Open("About", editor + "&PortletName=AboutText&Instance=1&ID=x&Property=InnerHTML"));
            Assert.Contains("function closeCKEditor()", Open("About", "CKEditor.aspx&ID=x"));
        }

        [Fact]
        public void CodeEditorsSaveTheFileAndPostPreviewsToEditTextFile()
        {
            // The file is seeded with markup so that Open can show it HTML-escaped. mirror and
            // area are two editors of the same file.
            File.WriteAllText(site.Path2("SampleContent/code.html"), "Code <before>");
            string mirror = "CodeMirrorEditor.aspx&path=/SampleContent/code.html&ID=x", area = "SourceCodeEditor.aspx&path=/SampleContent/code.html&ID=x";
            string preview = "function PostProtletProperty(retValue) {$.post('/Component/EditTextFile.aspx', { path: '/SampleContent/code.html', RemoteSave:'FileEdit'";
            string mirrorOk = "function saveCodeEditor() {document.getElementById('SaveButton').click();}";
            string page = Open("Portlets", mirror);
            Assert.Contains("Code &lt;before&gt;", page);
            Assert.Contains(mirrorOk, page);
            // CodeMirror posts the text as "code" together with SaveButton. EditArea posts only
            // "codeEditor" and is still expected to save. In both posts "+" decodes to a space,
            // and both result pages must carry the preview post to EditTextFile.
            page = Submit("Portlets", mirror, "code=Saved+by+CodeMirror&SaveButton=Save").Body;
            Assert.Equal("Saved by CodeMirror", File2("SampleContent/code.html"));
            Assert.Contains(mirrorOk, page);
            Assert.Contains(preview, page);
            Assert.Contains("function saveCodeEditor()", Open("Portlets", area));
            page = Submit("Portlets", area, "codeEditor=Saved+by+EditArea").Body;
            Assert.Equal("Saved by EditArea", File2("SampleContent/code.html"));
            Assert.Contains("document.forms[0].submit();}", page);
            Assert.Contains(preview, page);
        }

        [Fact]
        public void EditTextFileSavesPreviewsUploadsCreatesAndRefusesServerScript()
        {
            File.WriteAllText(site.Path2("SampleContent/edit.css"), ".before{}");
            string edit = "EditTextFile.aspx&path=/SampleContent/edit.css";
            // The preview file takes "_Preview" before the extension, so edit.css pairs with
            // edit_Preview.css.
            Assert.Contains(".src='/Redirect.aspx?DirectURL=/SampleContent/edit_Preview.css'", Open("Portlets", edit));
            // RemoteSave writes only the preview file, and RemoteDelete removes it again.
            site.Post(Target("Portlets", edit), "RemoteSave=FileEdit&FileValue=" + Uri.EscapeDataString(".preview{}"), cookies, "/Default/Portlets");
            Assert.Equal(".preview{}", File2("SampleContent/edit_Preview.css"));
            site.Post(Target("Portlets", edit), "RemoteDelete=FileDelete", cookies, "/Default/Portlets");
            Assert.False(File.Exists(site.Path2("SampleContent/edit_Preview.css")));
            Assert.Contains("File was saved successfully", Submit("Portlets", edit, "richeditor=" + Uri.EscapeDataString(".saved{}") + "&SaveButton=Save").Body);
            Assert.Equal(".saved{}", File2("SampleContent/edit.css"));
            // Both a runat server script block and an inline <% %> block are expected to be
            // refused, and the file must keep its last saved text.
            Assert.Contains("server side code can not be used in template", Submit("Portlets", edit, "richeditor=" + Uri.EscapeDataString("<script runat=\"server\">x</script>") + "&SaveButton=Save").Body);
            Assert.Contains("server side code can not be used in template", Submit("Portlets", edit, "richeditor=" + Uri.EscapeDataString("<%= DateTime.Now %>") + "&SaveButton=Save").Body);
            Assert.Equal(".saved{}", File2("SampleContent/edit.css"));
            Assert.Contains(".uploaded{}", Upload("Portlets", edit, "uploadedFile", "up.css", ".uploaded{}", "UploadButton=Upload").Body);
            // ButtonCreate writes a new file; "%7B%7D" decodes to "{}".
            Submit("Portlets", "EditTextFile.aspx&path=/SampleContent/made.css", "richeditor=.made%7B%7D&ButtonCreate=Create");
            Assert.Equal(".made{}", File2("SampleContent/made.css"));
            // Creating an .aspx file with server script is refused, and no file may be left
            // behind.
            Assert.Contains("server side code can not be used in template", Submit("Portlets", "EditTextFile.aspx&path=/SampleContent/run.aspx", "richeditor=" + Uri.EscapeDataString("<script runat='server'>x</script>") + "&ButtonCreate=Create").Body);
            Assert.False(File.Exists(site.Path2("SampleContent/run.aspx")));
            // Opening a layout template is expected to offer a selectLayout link to the _Preview
            // copy of that .ascx.
            string layout = Open("Home", "EditTextFile.aspx&path=~/" + Preview + "LayoutTemplate/TwoColumn/TwoColumn.ascx");
            Assert.Contains("/Default/Home?action=selectLayout&PreviewPageTemplateURL=~/" + Preview + "LayoutTemplate/TwoColumn/TwoColumn_Preview.ascx", layout);
        }

        [Fact]
        public void DateAndColorPickersHandTheValueBack()
        {
            // The pickdate value, given as year/month/day, must come back as month/day/year in the
            // script that fills sourceObj.value.
            Assert.Contains("sourceObj.value = '12/24/2026'", Submit("News", "DatePicker.aspx&ID=x&pickdate=2026/12/24", "SaveButton=Save").Body);
            Assert.Contains("inlineDatepicker", Open("News", "DateSelect.aspx&ID=x"));
            Assert.Contains("00ff00", Open("News", "JColorPicker.aspx&ID=x&Selected_Color=00ff00"));
        }

        [Fact]
        public void RoleSelectEditorWritesAllowRoles()
        {
            // UserRoleList$0 is the first check box of the role list. Newlines are removed so the
            // tempered pattern stays inside the TextBlock portlet element.
            Submit("Portlets", "RoleSelectEditor.aspx&PortletName=TextBlock&Instance=1&RoleControlID=x", "UserRoleControl1%24UserRoleList%240=Admin&ReturnButton=OK");
            Assert.Matches("<Portlet Name=\"TextBlock\"(?:(?!</Portlet>).)*<Allow Name=\"Admin\" Action=\"Access\"", File2(Preview + "Portlets.config").Replace("\n", ""));
            using (new Restore(site, Preview + "Portlets.config"))
            {
                // Inside the Restore block, the HtmlFile portlet is renamed to a name with an
                // apostrophe. In the query that follows, "+" decodes to a space.
                File.WriteAllText(site.Path2(Preview + "Portlets.config"), File2(Preview + "Portlets.config").Replace("Name=\"HtmlFile\"", "Name=\"Tom's file\""));
                Submit("Portlets", "RoleSelectEditor.aspx&PortletName=Tom's+file&Instance=1&RoleControlID=x", "UserRoleControl1%24UserRoleList%240=Admin&ReturnButton=OK");
                Assert.Matches("<Portlet Name=\"Tom's file\"(?:(?!</Portlet>).)*<Allow Name=\"Admin\" Action=\"Access\"", File2(Preview + "Portlets.config").Replace("\n", ""));
            }
        }

        [Fact]
        public void FileBrowserListsTheSiteUploadsAndDeletes()
        {
            // The tree must list .ascx files but no .config files. Each entry carries a numeric
            // data-id, and the TwoColumn folder's id is read from it.
            string browser = "WebFileBrowser.aspx&SiteTopURL=~/PortletConfig/Sites/Default_Preview/&SelectedPropertyValue=&Browser=&FileType=";
            string tree = Open("Home", browser);
            Assert.Contains(">TwoColumn.ascx</a>", tree);
            Assert.DoesNotContain(".config</a>", tree);
            string folder = Regex.Match(tree, "<li data-id=\"(\\d+)\" data-value=\"[^\"]*/TwoColumn\"").Groups[1].Value;
            // Upload does not encode fields, so SiteFileView goes out as "s=<id>". The uploaded
            // file is expected in both the preview and the live folder, and a second upload of the
            // same name must overwrite the live copy.
            Upload("Home", browser, "SiteFileBrowser1$fileUploader", "note.txt", "uploaded note", "SiteFileBrowser1$SiteFileView=s=" + folder + "&SiteFileBrowser1$UploadButton=Upload");
            Assert.Equal("uploaded note", File2(Preview + "LayoutTemplate/TwoColumn/note.txt"));
            Assert.Equal("uploaded note", File2("PortletConfig/Sites/Default/LayoutTemplate/TwoColumn/note.txt"));
            Upload("Home", browser, "SiteFileBrowser1$fileUploader", "note.txt", "second note", "SiteFileBrowser1$SiteFileView=s=" + folder + "&SiteFileBrowser1$UploadButton=Upload");
            Assert.Equal("second note", File2("PortletConfig/Sites/Default/LayoutTemplate/TwoColumn/note.txt"));
            string file = Regex.Match(Open("Home", browser), "<li data-id=\"(\\d+)\" data-value=\"[^\"]*/note.txt\"").Groups[1].Value;
            // Submit takes encoded form data, so the "s=<id>" value is escaped and its "=" becomes
            // %3D. Only the preview copy is checked for deletion.
            Submit("Home", browser, "SiteFileBrowser1%24SiteFileView=" + Uri.EscapeDataString("s=" + file) + "&SiteFileBrowser1%24DeleteButton=Delete");
            Assert.False(File.Exists(site.Path2(Preview + "LayoutTemplate/TwoColumn/note.txt")));
        }

        [Fact]
        public void PageBrowsersPickAPageUrlOrName()
        {
            // WebPageBrowser offers page URLs as data-value, while SelectFromPage offers bare page
            // names.
            Assert.Contains("data-value=\"/Default/About\"", Open("Home", "WebPageBrowser.aspx&ID=x&SelectedPropertyValue="));
            Assert.Contains("data-value=\"About\"", Open("Home", "SelectFromPage.aspx&ID=copyPageFrom&SelectedPropertyValue=&Opener=Editorframe"));
        }

        [Fact]
        public void ControlPropertyEditorSavesDependencyValues()
        {
            string edit = "EditControlProperty.aspx&path=~/Navigation/MenuNavigation.ascx&PortletName=SiteMenu&Instance=1";
            // The editor renders one form field per property of the .ascx control, and saving
            // writes them as attributes of a Dependency element in the preview About.config.
            Assert.Contains("name=\"EditUserControlProperty1$MenuAlign\"", Open("About", edit));
            Submit("About", edit, "EditUserControlProperty1%24MenuAlign=center&EditUserControlProperty1%24SaveButton=Save");
            Assert.Matches("<Dependency Name=\"~/Navigation/MenuNavigation.ascx\" Type=\"Attribute\" MenuAlign=\"center\"", File2(Preview + "About.config"));
        }

        [Fact]
        public void ImageEditorPageOpensForASignedInEditorFromTheSite()
        {
            // Only the status code is checked.
            Assert.Equal(200, site.Get(Target("Portlets", "AviaryImageEditor.aspx"), cookies, "/Default/Portlets").Status);
        }

        [Fact]
        public void EditorPagesRefuseCallsWithoutTheSiteAsReferer()
        {
            // Without the site as the third argument, the editor page is expected to return an
            // empty body.
            Assert.Equal("", site.Get(Target("Home", "EditPortlet.aspx&PortletName=HomeText&Instance=1"), cookies).Body);
        }

        [Fact]
        public void SaveEditorTextSavesTheFileRecordsItToPublishAndRefusesDirectCalls()
        {
            string config = site.Path2(Preview + "SiteDefault.config");
            string original = File.ReadAllText(config);
            try
            {
                File.WriteAllText(site.Path2("SampleContent/saved.html"), "<p>before</p>");
                // With EditAdmin and the site as the third argument, the file is written, and a
                // ToPublish entry naming the property and URL becomes the first child of the Home
                // page element.
                Response saved = site.Post("/Default/Home?Mode=saveeditortext&EditAdmin=true", "fileURL=/SampleContent/saved.html&propertyName=InnerHTMLFile&sourceCode=" + Uri.EscapeDataString("<p>Saved text</p>"), cookies, "/Default/Home");
                Assert.Equal("File saved succefssfully !", saved.Body);
                Assert.Equal("<p>Saved text</p>", File2("SampleContent/saved.html"));
                Assert.Matches("<Page Name=\"Home\"[^>]*>\\s*<ToPublish Name=\"InnerHTMLFile\" URL=\"/SampleContent/saved.html\"", File.ReadAllText(config));
                // Without EditAdmin, the call is refused with a message. With EditAdmin but no
                // cookies, a redirect status is expected.
                Assert.Equal("direct web service call is not allowed", site.Post("/Default/Home?Mode=saveeditortext", "fileURL=/SampleContent/saved.html&sourceCode=x", cookies).Body);
                Assert.Equal(302, site.Post("/Default/Home?Mode=saveeditortext&EditAdmin=true", "fileURL=/SampleContent/saved.html&propertyName=InnerHTMLFile&sourceCode=x", null, "/Default/Home").Status);
            }
            finally
            {
                File.WriteAllText(config, original);
            }
        }
    }
}
