/*
 * Drives the running portal over HTTP as a signed-in admin. It covers package and shared-editor
 * installs, the saving and compiling of MVC code, the request checks of the compile service, and
 * the file manager setup. Each test reads the files it will change into strings first, such as the
 * package log, the editor list and the preview configs. A finally block writes them back and
 * deletes whatever the site created, because the "site" collection shares one SiteFixture and its
 * folders. Portlet opens one portlet maximized in design mode, Mode calls a Mode action on the
 * home page, and File2 reads a file below the site root.
 */
using System;
using System.IO;
using System.Net;
using System.Threading;
using Xunit;

namespace Portal.Tests
{
    [Collection("site")]
    public class ModuleTests
    {
        private const string Preview = "PortletConfig/Sites/Default_Preview/";
        private const string Log = "App_Data/Admin/packages.config";
        private const string EditorList = "TypeLibrary/SharedEditorList.config";
        private readonly SiteFixture site;
        /// <summary>
        /// Filled by the admin sign-in in the constructor. xUnit builds a new instance for each
        /// test, so each test signs in again.
        /// </summary>
        private readonly CookieContainer cookies;

        public ModuleTests(SiteFixture site)
        {
            this.site = site;
            cookies = site.SignIn("admin", "admin123");
        }

        private string Portlet(string name, string extra = "")
        {
            // The last argument of Get is sent as the referring page. The compile test shows that
            // the site answers some calls differently when the referer is missing or names another
            // host.
            return site.Get("/Default/Home?Target=~/Component/PortletServiceProcess.aspx&Mode=html&Max=true&PortletName=" + name
                + "&Page=Home&Instance=0&Design=true" + extra, cookies, "/Default/Home").Body;
        }

        private string Mode(string query)
        {
            return site.Get("/Default/Home?Mode=" + query, cookies).Body;
        }

        private string File2(string relative)
        {
            return File.ReadAllText(site.Path2(relative));
        }

        private void Delete(string relative)
        {
            // Directories are removed with their contents. A path that is neither a directory nor
            // a file is left alone, so cleanup still runs when a test failed before creating it.
            if (Directory.Exists(site.Path2(relative)))
                Directory.Delete(site.Path2(relative), true);
            else if (File.Exists(site.Path2(relative)))
                File.Delete(site.Path2(relative));
        }

        /// <summary>Mono restarts the application when a dll in bin changes; waits until it answers again.</summary>
        private void WaitForRestart()
        {
            Thread.Sleep(3000);
            site.Get("/ErrorPage.aspx");
        }

        private void RestorePackages(string log)
        {
            // Writes the saved log back, then deletes the extracted packages and the content files
            // the two sample modules write, so later tests start from the same state.
            File.WriteAllText(site.Path2(Log), log);
            Delete("App_Data/packages");
            Delete("SampleContent/SampleModule.html");
            Delete("SampleContent/PlainModule.html");
        }

        [Fact]
        public void ModuleManagerSearchesTheLocalFeedThenInstallsUpdatesAndUninstallsWithALogEntry()
        {
            // Read before the try, so the finally block can restore the log whatever the
            // assertions do.
            string log = File2(Log);
            try
            {
                // Posts the manager portlet's search form with keyword "Module". The field names
                // are the control ids of the rendered form, with $ escaped as %24.
                Response search = site.Submit("/Default/Home?Target=~/Component/PortletServiceProcess.aspx&Mode=html&Max=true&PortletName=Nuget_Admin&Page=Home&Instance=0&Design=true",
                    "ctl02%24ctl03%24keyword=Module&ctl02%24ctl03%24SearchPackage=Search", cookies, "/Default/Home");
                // The search offers SampleModule for install at its newest local version, 1.1.0.
                // It leaves the edition package out and lists PlainModule by name.
                Assert.Contains("<input type='button' source='Local' id='SampleModule_control' version='1.1.0' class='DownloadEditor' title='' value= 'Install' Editor='SampleModule'>", search.Body);
                Assert.DoesNotContain("PelsaTia.Edition_control", search.Body);
                Assert.Contains("<td style='height:45px;'>PlainModule<br>", search.Body);

                // Installing 1.0.0 answers "installed", adds a package entry with an install
                // record by admin from Local, and writes the module's content file.
                Assert.Equal("installed", Mode("packagedownload&PackageName=SampleModule&Version=1.0.0&Source=Local"));
                Assert.Matches("<package id=\"SampleModule\" version=\"1.0.0\">\\s*<install version=\"1.0.0\" updatedate=\"[^\"]+\" updateby=\"admin\" source=\"Local\" />", File2(Log));
                Assert.Contains("Sample module 1.0.0", File2("SampleContent/SampleModule.html"));
                string manager = Portlet("Nuget_Admin");
                // Once installed, the manager offers Uninstall for 1.0.0 and an Update to 1.1.0
                // marked as a new version.
                Assert.Contains("<input type='button' id='SampleModule_control' version='1.0.0' class='RollbackEditor' title='' value= 'Uninstall' Editor='SampleModule'>", manager);
                Assert.Contains("version='1.1.0' class='UpdateEditor' title='' value= 'Update' Editor='SampleModule'></td><td style='color:#299152' id='SampleModule_status'>New version", manager);
                Assert.Equal("installed", Mode("packagedownload&PackageName=PlainModule&Version=1.0.0&Source=Local"));
                Assert.Contains("<input type='button' id='PlainModule_control' version='1.0.0' class='RollbackEditor'", Portlet("Nuget_Admin"));

                // Updating moves the package entry to 1.1.0 and appends an updated record after
                // the install record instead of replacing it.
                Assert.Equal("updated", Mode("packageupdate&PackageName=SampleModule&Version=1.1.0&Source=Local"));
                Assert.Contains("Sample module 1.1.0", File2("SampleContent/SampleModule.html"));
                Assert.Matches("<package id=\"SampleModule\" version=\"1.1.0\">\\s*<install [^>]*/>\\s*<updated version=\"1.1.0\" [^>]*source=\"Local\" />", File2(Log));

                // Uninstall answers "uninstall", drops the whole package entry from the log and
                // removes the content file.
                Assert.Equal("uninstall", Mode("packageuninstall&PackageName=SampleModule&Version=1.1.0&Source=Local"));
                Assert.DoesNotContain("SampleModule", File2(Log));
                Assert.False(File.Exists(site.Path2("SampleContent/SampleModule.html")));
            }
            finally
            {
                RestorePackages(log);
            }
        }

        [Fact]
        public void SiteWizardListsTheNewerVersionsOfTheEditionPackage()
        {
            string wizard = Portlet("sitewizard", "&action=editsite");
            // The wizard reports the installed 1.0.0 and offers only 1.1.0 as an update. The
            // installed version itself is not offered.
            Assert.Contains("Current version : 1.0.0", wizard);
            Assert.Contains("<input type='button' source='Local' id='PelsaTia.Edition_control' version='1.1.0' class='UpdateEditor' title='' value= 'Update' Editor='PelsaTia.Edition'></td><td style='color:#299152' id='PelsaTia.Edition_status'>New version", wizard);
            Assert.DoesNotContain("version='1.0.0' class='UpdateEditor'", wizard);
        }

        [Fact]
        public void PackageLogKeepsUnknownAndUninstalledIdsOutAndIsCreatedWhenMissing()
        {
            string log = File2(Log);
            try
            {
                // An unknown package id gets an empty body. Uninstalling a package that is not
                // installed does not answer "uninstall".
                Assert.Equal("", Mode("packagedownload&PackageName=NoSuchModule&Version=1.0.0&Source=Local"));
                Assert.NotEqual("uninstall", Mode("packageuninstall&PackageName=SampleModule&Version=1.0.0&Source=Local"));
                // Without the admin cookies, the same download is redirected with 302. After all
                // three calls the log text is unchanged.
                Assert.Equal(302, site.Get("/Default/Home?Mode=packagedownload&PackageName=SampleModule&Version=1.0.0&Source=Local").Status);
                Assert.Equal(log, File2(Log));

                // With the log deleted, an install creates a new log whose packages root element
                // holds the entry.
                File.Delete(site.Path2(Log));
                Assert.Equal("installed", Mode("packagedownload&PackageName=SampleModule&Version=1.0.0&Source=Local"));
                Assert.Matches("<packages>\\s*<package id=\"SampleModule\" version=\"1.0.0\">", File2(Log));
            }
            finally
            {
                RestorePackages(log);
            }
        }

        [Fact]
        public void SharedEditorDownloadInstallsTheZipKeepsABackupAndRollsBack()
        {
            string list = File2(EditorList);
            try
            {
                string wizard = Portlet("sitewizard", "&action=editsite");
                // Before any download, the wizard shows PlainEditor as still to be installed, with
                // both Download and Rollback buttons.
                Assert.Contains("<input type='button' class='DownloadEditor' title='download from defined url' value= ' Download ' Editor='PlainEditor'></td><td style='color:#299152' id='PlainEditor_status'>To be install</td>", wizard);
                Assert.Contains("<input type='button' class='RollbackEditor' value= ' Rollback ' title='Roll back to previous version' Editor='PlainEditor'>", wizard);

                // With no DownloadURL, the download uses the editor's configured source and
                // installs version 1.0 of its script.
                Assert.Equal("Upgraded", Mode("editordownload&EditorName=PlainEditor"));
                Assert.Contains("PlainEditorVersion = '1.0'", File2("TypeLibrary/Editor/PlainEditor/plaineditor.js"));
                // The editor list must get a non-empty UpdatedDate, and no value in it may end in
                // 00:00 before its closing quote.
                Assert.DoesNotContain("00:00\"", File2(EditorList));
                Assert.DoesNotContain("UpdatedDate=\"\"", File2(EditorList));

                // Points at the 1.1 zip that the site serves itself. The URL is escaped because it
                // travels inside the query string.
                string newer = site.BaseUrl + "/SampleContent/Editors/PlainEditor-1.1.zip";
                Assert.Equal("Upgraded", Mode("editordownload&EditorName=PlainEditor&DownloadURL=" + Uri.EscapeDataString(newer)));
                Assert.Contains("PlainEditorVersion = '1.1'", File2("TypeLibrary/Editor/PlainEditor/plaineditor.js"));
                // The second download leaves the replaced 1.0 script in
                // App_Data/backups/PlainEditor and records the new URL as the editor's Download
                // attribute.
                Assert.Contains("PlainEditorVersion = '1.0'", File2("App_Data/backups/PlainEditor/plaineditor.js"));
                Assert.Contains("Download=\"" + newer + "\"", File2(EditorList));

                // Rollback answers "Rollbacked", and the installed script reads 1.0 again.
                Assert.Equal("Rollbacked", Mode("editorrollback&EditorName=PlainEditor"));
                Assert.Contains("PlainEditorVersion = '1.0'", File2("TypeLibrary/Editor/PlainEditor/plaineditor.js"));
            }
            finally
            {
                // Restores the editor list and removes both the installed editor and its backup,
                // which only the downloads created.
                File.WriteAllText(site.Path2(EditorList), list);
                Delete("TypeLibrary/Editor/PlainEditor");
                Delete("App_Data/backups/PlainEditor");
            }
        }

        [Fact]
        public void SharedEditorDownloadOfTheInstalledVersionAnswersNoNewVersion()
        {
            string list = File2(EditorList);
            try
            {
                Assert.Equal("Upgraded", Mode("editordownload&EditorName=PlainEditor"));
                string updated = File2(EditorList);
                // Downloading the same version again answers "No new version" and leaves the
                // editor list text exactly as the first download wrote it.
                Assert.Equal("No new version", Mode("editordownload&EditorName=PlainEditor"));
                Assert.Equal(updated, File2(EditorList));
            }
            finally
            {
                File.WriteAllText(site.Path2(EditorList), list);
                Delete("TypeLibrary/Editor/PlainEditor");
                Delete("App_Data/backups/PlainEditor");
            }
        }

        [Fact]
        public void MvcCodeOfAPortletIsSavedIntoThePreviewSiteCompiledIntoBinAndServedAtItsAreaUrl()
        {
            // Both preview configs are kept as strings so the finally block can write them back
            // after the edit form and the compiles.
            string page = File2(Preview + "Members.config");
            string siteConfig = File2(Preview + "SiteDefault.config");
            string modelURL = "~/PortletConfig/Sites/Default_Preview/Models/HelloModel.cs";
            try
            {
                // One compile for each request: the model file is there already and its code is saved as EditTextFile does.
                File.WriteAllText(site.Path2(Preview + "Members.config"), page.Replace("    </LayoutGroup>",
                    "      <Portlet Name=\"HelloMvc\" Instance=\"1\" Type=\"~/TypeLibrary/MvcPortlet.ascx\" Title=\"Hello\" ControllerName=\"Hello\" ActionName=\"Index\" SaveToFile=\"true\" ModelCode=\"" + modelURL + "\" />\n    </LayoutGroup>"));
                Directory.CreateDirectory(site.Path2(Preview + "Models"));
                File.WriteAllText(site.Path2(Preview + "Models/HelloModel.cs"), "");
                // The controller puts 6 * 7 into ViewBag, so the area page can only show "Hello
                // 42" if this code was compiled and run.
                string controller = "using System.Web.Mvc;\nnamespace Default_Preview.Controllers\n{\n    public class HelloController : Controller\n    {\n        public ActionResult Index() { ViewBag.Greeting = \"Hello \" + 6 * 7; return View(); }\n    }\n}";
                string model = "namespace Default.Models\n{\n    public class HelloModel { public string Greeting = \"Hello\"; }\n}";
                // The compile into bin restarts the application at once, so the answer may be lost.
                try
                {
                    // Posts the HelloMvc edit form with SaveToFile on, the view markup, the model
                    // path and the controller source. The .x/.y pair posts a click on the image
                    // save button.
                    site.Submit("/Default/Members?EditAdmin=true&Target=~/Component/EditPortlet.aspx&PortletName=HelloMvc&Instance=1",
                        "EditPortletAttributes1%24ControllerName=Hello&EditPortletAttributes1%24ActionName=Index&EditPortletAttributes1%24SaveToFile=true"
                        + "&EditPortletAttributes1%24ActionView=" + Uri.EscapeDataString("<p>@ViewBag.Greeting from the area</p>") + "&EditPortletAttributes1%24ModelCode=" + Uri.EscapeDataString(modelURL)
                        + "&EditPortletAttributes1%24ControllerCode=" + Uri.EscapeDataString(controller)
                        + "&EditPortletAttributes1%24SaveButton.x=1&EditPortletAttributes1%24SaveButton.y=1", cookies, "/Default/Members");
                }
                catch (WebException) { }
                // After the restart, the view and controller code sit in files under the preview
                // site, and the portlet's attributes hold those file paths instead of the code.
                WaitForRestart();
                Assert.Equal("<p>@ViewBag.Greeting from the area</p>", File2(Preview + "Views/Hello/Index.cshtml"));
                Assert.Equal(controller, File2(Preview + "Controllers/Hello.cs"));
                Assert.Matches("<Portlet Name=\"HelloMvc\"[^>]* ActionView=\"~/PortletConfig/Sites/Default_Preview/Views/Hello/Index.cshtml\"[^>]* ControllerCode=\"~/PortletConfig/Sites/Default_Preview/Controllers/Hello.cs\"", File2(Preview + "Members.config"));
                // An area registration is generated for both Default and Default_Preview, and the
                // latter routes Default_Preview/{controller}/{action}/{id}. The controllers end up
                // in bin/DefaultSite_Controllers.dll.
                Assert.Contains("public class DefaultAreaRegistration : AreaRegistration", File2(Preview + "Controllers/DefaultAreaRegistration.cs"));
                Assert.Contains("\"Default_Preview/{controller}/{action}/{id}\"", File2(Preview + "Controllers/Default_PreviewAreaRegistration.cs"));
                Assert.True(File.Exists(site.Path2("bin/DefaultSite_Controllers.dll")));

                // Mono's browser data reports no cookie support, so the sign-in lives in the session, which the restart drops
                site.SignIn("admin", "admin123", cookies);
                // Saving the model through the editor service compiles it into its own
                // bin/DefaultSite_Model.dll, which restarts the application again.
                site.Post("/Default/Home", "Mode=saveeditortext&propertyName=ModelCode&fileURL=" + Uri.EscapeDataString(modelURL) + "&sourceCode=" + Uri.EscapeDataString(model), cookies, "/Default/Members");
                WaitForRestart();
                Assert.Equal(model, File2(Preview + "Models/HelloModel.cs"));
                Assert.True(File.Exists(site.Path2("bin/DefaultSite_Model.dll")));
                // After both restarts the public home page still renders, and the area URL runs
                // the compiled controller, so the view prints "Hello 42".
                Assert.Contains("Welcome to the Default site", site.Get("/Default/Home").Body);
                Response area = site.Get("/Default_Preview/Hello/Index");
                Assert.Equal(200, area.Status);
                Assert.Equal("<p>Hello 42 from the area</p>", area.Body.Trim());
            }
            finally
            {
                // Removing the dlls from bin restarts the application once more, so the final wait
                // keeps the next test from hitting the restart.
                File.WriteAllText(site.Path2(Preview + "Members.config"), page);
                File.WriteAllText(site.Path2(Preview + "SiteDefault.config"), siteConfig);
                Delete(Preview + "Controllers");
                Delete(Preview + "Models");
                Delete(Preview + "Views");
                Delete("bin/DefaultSite_Controllers.dll");
                Delete("bin/DefaultSite_Model.dll");
                WaitForRestart();
            }
        }

        [Fact]
        public void CompileAnswersErrorsAsTextAndRefusesCallsWithoutASameHostReferer()
        {
            // The reference list is saved because the test deletes it to make the compile fail
            // with an exception.
            string siteConfig = File2(Preview + "SiteDefault.config");
            string refList = File2("PortletConfig/AssemblyRefList.config");
            string broken = "class Broken { int count = \"none\"; }";
            try
            {
                // Compiler errors come back as plain text in the body, and code that compiles gets
                // an empty body.
                Assert.Contains("Cannot implicitly convert type `string' to `int'", site.Post("/Default/Home", "Mode=compilecode&sourceCode=" + Uri.EscapeDataString(broken), cookies, "/Default/Home").Body);
                Assert.Equal("", site.Post("/Default/Home", "Mode=compilecode&sourceCode=" + Uri.EscapeDataString("class Fine { }"), cookies, "/Default/Home").Body);
                // The same call is refused as cross domain when the referer names localhost
                // instead of 127.0.0.1. With no referer at all, it is refused as a direct call.
                Assert.Equal("cross domain is not allowed", site.Post("/Default/Home", "Mode=compilecode&sourceCode=" + Uri.EscapeDataString("class Fine { }"), cookies, site.BaseUrl.Replace("127.0.0.1", "localhost") + "/Default/Home").Body);
                Assert.Equal("direct web service call is not allowed", site.Post("/Default/Home", "Mode=compilecode&sourceCode=" + Uri.EscapeDataString("class Fine { }"), cookies).Body);
                File.Delete(site.Path2("PortletConfig/AssemblyRefList.config"));
                // Without AssemblyRefList.config the service answers an exception table instead of
                // compiler output.
                Assert.Contains("<td>Exception</td>", site.Post("/Default/Home", "Mode=compilecode&sourceCode=" + Uri.EscapeDataString("class Fine { }"), cookies, "/Default/Home").Body);
                File.WriteAllText(site.Path2("PortletConfig/AssemblyRefList.config"), refList);
                // Without cookies the call is redirected with 302, even with a same-host referer.
                Assert.Equal(302, site.Post("/Default/Home", "Mode=compilecode&sourceCode=" + Uri.EscapeDataString("class Fine { }"), null, "/Default/Home").Status);

                Directory.CreateDirectory(site.Path2(Preview + "Models"));
                File.WriteAllText(site.Path2(Preview + "Models/Broken.cs"), "");
                string answer = site.Post("/Default/Home", "Mode=saveeditortext&propertyName=Code&fileURL=" + Uri.EscapeDataString("~/PortletConfig/Sites/Default_Preview/Models/Broken.cs")
                    + "&sourceCode=" + Uri.EscapeDataString(broken), cookies, "/Default/Home").Body;
                Assert.Contains("<td width='200'>Broken.cs</td><td width='100'>1</td><td width='500'>Cannot implicitly convert", answer);
                Assert.Equal(broken, File2(Preview + "Models/Broken.cs"));
                Assert.False(File.Exists(site.Path2("bin/DefaultSite_Model.dll")));
            }
            finally
            {
                File.WriteAllText(site.Path2(Preview + "SiteDefault.config"), siteConfig);
                File.WriteAllText(site.Path2("PortletConfig/AssemblyRefList.config"), refList);
                Delete(Preview + "Models");
            }
        }

        [Fact]
        public void FileManagerPointsTheExtplorerHomeDirAtTheSiteFolder()
        {
            // Saved because opening the file manager rewrites this PHP config.
            string conf = File2("SharedLibrary/eXtplorer/config/conf.php");
            try
            {
                Assert.Contains("FileManagerFrame", site.Get("/Default/Home?Target=~/Component/WebFileManager.aspx&SiteName=Default&action=filemgr", cookies, "/Default/Home").Body);
                // The home_dir assignment must hold the absolute path of the Default site folder,
                // followed by CRLF before the closing PHP tag.
                Assert.Contains("$GLOBALS[\"home_dir\"]='" + site.Path2("PortletConfig/Sites/Default/") + "'\r\n?>", File2("SharedLibrary/eXtplorer/config/conf.php"));
            }
            finally
            {
                File.WriteAllText(site.Path2("SharedLibrary/eXtplorer/config/conf.php"), conf);
            }
        }
    }
}
