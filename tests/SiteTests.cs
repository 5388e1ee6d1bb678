/*
 * End-to-end tests of the site wizard, site list service and publish dialog. They drive the shared
 * SiteFixture host over HTTP and check results by reading config files in the served copy. Each
 * test wraps its work in Restore over the paths it may change, so the copy returns to its prior
 * state for the next test. Create fills the wizard like a browser and solves a shown captcha with
 * ReadCaptcha. SetPreview edits the preview site config directly to set up states, and the mail
 * test relies on StartMailSink listening on local port 25.
 */
using System;
using System.Diagnostics;
using System.Drawing;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Text.RegularExpressions;
using System.Threading;
using System.Xml;
using Xunit;

namespace Portal.Tests
{
    [Collection("site")]
    public class SiteTests
    {
        /// <summary>
        /// Root of the per-site configs, relative to the web copy.
        /// </summary>
        private const string Sites = "PortletConfig/Sites/";
        /// <summary>
        /// Opens the site wizard portlet maximised in HTML mode; tests append &amp;action=addsite,
        /// editsite or deletesite, or nothing, to pick its mode.
        /// </summary>
        private const string Wizard = "?Page=Home&Target=~/Component/PortletServiceProcess.aspx&Mode=html&Max=true&PortletName=sitewizard&Instance=0";
        /// <summary>
        /// URL-encoded ctl02$ctl03$ prefix of the wizard's field names.
        /// </summary>
        private const string F = "ctl02%24ctl03%24";
        /// <summary>
        /// Publish dialog URL; it also serves as the path PostBack resolves the dialog's form
        /// action against.
        /// </summary>
        private const string Publish = "/Default/News?Target=~/Component/SitePublishControl.aspx&Mode=html&Max=true&PortletName=&Page=Home&Instance=0&Design=true";
        /// <summary>
        /// Ends in ActionMode= so tests append copy, paste or delete and then &amp;PageName=...
        /// </summary>
        private const string SiteList = "/Default?Page=Home&Target=~/Component/SiteListService.aspx&Mode=xml&EditAdmin=true&Preview=true&EditMode=customize&action=customize&ActionMode=";
        private readonly SiteFixture site;

        public SiteTests(SiteFixture site)
        {
            this.site = site;
        }

        private string Text(string relative)
        {
            return File.ReadAllText(site.Path2(Sites + relative));
        }

        /// <summary>Sets an attribute of a node of the preview site config and adds the given child elements to it.</summary>
        private void SetPreview(string xpath, string attribute, string value, string children = "")
        {
            // An xpath that matches nothing makes the cast yield null and SetAttribute throw; only
            // the first match is changed.
            string path = site.Path2(Sites + "Default_Preview/SiteDefault.config");
            XmlDocument doc = new XmlDocument();
            doc.Load(path);
            XmlElement node = (XmlElement)doc.SelectSingleNode(xpath);
            node.SetAttribute(attribute, value);
            XmlDocumentFragment fragment = doc.CreateDocumentFragment();
            // children is parsed as XML in the document's context; the default "" appends nothing.
            fragment.InnerXml = children;
            node.AppendChild(fragment);
            doc.Save(path);
        }

        /// <summary>Fills the site wizard of the Default site as a browser does; a shown captcha is read from its image.</summary>
        private Response Create(string name, string password, string mail, CookieContainer cookies, string action = "", string captcha = null)
        {
            // With the default action "" the wizard opens with no action value; "&action=addsite"
            // selects add mode.
            string path = "/Default" + Wizard + action;
            Response form = site.Get(path, cookies, "/Default");
            // A captcha given by the caller, such as "WRONG", is sent as is; when none is given
            // and no image is shown, the null concatenates as an empty field.
            if (captcha == null && form.Body.Contains("alt=\"captcha\""))
                captcha = ReadCaptcha(form.Body);
            // Name, password and captcha go in unescaped while mail is escaped; OwnerID is always
            // "owner" and KeepPreviewFlag is always on, and PostBack adds the page's hidden
            // fields.
            return site.PostBack(form, path, F + "SiteName=" + name + "&" + F + "OwnerID=owner&" + F + "Password=" + password + "&" + F + "ContactMail=" + Uri.EscapeDataString(mail)
                + "&" + F + "KeepPreviewFlag=on&" + F + "CheckCaptcha=" + captcha + "&" + F + "CreateButton=Create", cookies, "/Default");
        }

        /// <summary>Reads the code of the MSCaptcha stand-in's image by drawing each candidate letter as the stand-in does.</summary>
        private static string ReadCaptcha(string html)
        {
            // Candidate letters; a letter's index in this string also sets its vertical offset
            // (index mod 8) when probes are drawn.
            const string chars = "ABCDEFGHJKLMNPQRSTUVWXYZ23456789";
            string code = "";
            // Decodes the first inline PNG data URI in the page as the captcha image.
            byte[] png = Convert.FromBase64String(Regex.Match(html, "data:image/png;base64,([^\"]+)").Groups[1].Value);
            using (Bitmap captcha = new Bitmap(new MemoryStream(png)))
            using (Font font = new Font(FontFamily.GenericSansSerif, 20, FontStyle.Bold))
                for (int i = 0; i < 5; i++)
                {
                    int best = int.MaxValue;
                    char found = '?';
                    foreach (char c in chars)
                        using (Bitmap probe = new Bitmap(140, 40))
                        using (Graphics g = Graphics.FromImage(probe))
                        {
                            g.Clear(Color.WhiteSmoke);
                            // Letters already read are redrawn before the candidate, since their
                            // glyphs can reach into the current slot; for i = 2, code[0] is drawn
                            // at x 8, code[1] at x 33 and c at x 58.
                            for (int j = 0; j <= i; j++)
                            {
                                char letter = j < i ? code[j] : c;
                                // y is 4 plus index mod 8: 'A' (index 0) and 'J' (index 8) both
                                // sit at y 4, 'C' (index 2) at y 6.
                                g.DrawString(letter.ToString(), font, Brushes.DarkSlateBlue, 8 + j * 25, 4 + chars.IndexOf(letter) % 8);
                            }
                            int misses = 0;
                            // Only the current slot is compared, x from 8 + 25i up to 33 + 25i
                            // capped at 140, over all 40 rows; for i = 4 that is x 108 to 132.
                            // Gray captcha pixels never count as misses.
                            for (int x = 8 + i * 25; x < Math.Min(140, 33 + i * 25); x++)
                                for (int y = 0; y < 40; y++)
                                {
                                    int pixel = captcha.GetPixel(x, y).ToArgb();
                                    if (pixel != Color.Gray.ToArgb() && pixel != probe.GetPixel(x, y).ToArgb())
                                        misses++;
                                }
                            // Strict less-than keeps the earliest letter on ties, and since misses
                            // are at most 25 × 40 = 1000, the first candidate always replaces '?'.
                            if (misses < best)
                            {
                                best = misses;
                                found = c;
                            }
                        }
                    code += found;
                }
            return code;
        }

        private static Process StartMailSink(string mailbox)
        {
            Process sink = Process.Start(new ProcessStartInfo("/usr/bin/python3", "-m aiosmtpd -n -l 127.0.0.1:25 -c aiosmtpd.handlers.Mailbox " + mailbox) { UseShellExecute = false });
            for (int i = 0; i < 100; i++)
            {
                try
                {
                    // The probe connection is closed at once; only whether it connects matters.
                    using (new TcpClient("127.0.0.1", 25))
                        return sink;
                }
                catch (SocketException)
                {
                    Thread.Sleep(100);
                }
            }
            return sink;
        }

        [Fact]
        public void VisitorCreatesASiteFromTheTemplateThatOpensOnceActivatedFromTheMail()
        {
            string mailbox = Path.Combine(Path.GetTempPath(), "site-mail-" + Guid.NewGuid().ToString("N"));
            Process sink = StartMailSink(mailbox);
            using (new Restore(site, Sites + "PortalSiteList.config", Sites + "Shop"))
            {
                try
                {
                    // A visitor with no cookies creates Shop in the wizard's plain mode; Create
                    // solves the captcha if one is shown.
                    Assert.Contains("You will recevie a notice mail shortly", Create("Shop", "shoppass", "owner@example.org", null).Body);
                    string config = Text("Shop/SiteShop.config");
                    Assert.Contains("<Site Name=\"Shop\"", config);
                    Assert.Contains("Active=\"false\"", config);
                    Assert.Contains("PageCacheTime=\"0\" SessionTimeout=\"5\"", config);
                    // The owner's password is stored as this encoded value and not as the posted
                    // "shoppass".
                    Assert.Contains("<User Login=\"owner\" Password=\"/1lS+ODgn9UM+xVPVJREQ5gfSfYBh4uNruOlHOm8rAn=\"", config);
                    // The template's layout URL is rewritten to point into the new Shop folder.
                    Assert.Contains("URL=\"~/PortletConfig/Sites/Shop/LayoutTemplate/TwoColumn/TwoColumn.ascx\"", config);
                    Assert.True(File.Exists(site.Path2(Sites + "Shop/Home.config")));
                    Assert.Matches("<Site [^>]*Name=\"Shop\"[^>]*Configuration=\"~/PortletConfig/Sites/Shop/SiteShop.config\" OwnerMail=\"owner@example.org\"", Text("PortalSiteList.config"));
                    // Until activation the site answers with a not-activated page.
                    Assert.Contains("not activated", site.Get("/Shop").Body);

                    // Takes the first message file in the Maildir's new folder; if none has
                    // arrived yet, [0] throws and the test fails.
                    string mail = File.ReadAllText(Directory.GetFiles(Path.Combine(mailbox, "new"))[0]);
                    Assert.Contains("To: owner@example.org", mail);
                    // The link carries this fixture's BaseUrl, which holds only because the
                    // fixture rewrote the default address in the copied configs.
                    string link = Regex.Match(mail, "href='" + site.BaseUrl + "(/Shop\\?Activation=[^']+)'").Groups[1].Value;
                    // The Activation value is the stored password attribute URL-encoded: "/" as
                    // %2f, "+" as %2b and "=" as %3d.
                    Assert.Equal("/Shop?Activation=%2f1pL%2bGPyc8HE%2bzYKTJLMC0jtPyJSq6fCiwNjHSs9tFk%3d", link);
                    // Following the link flips Active to true; the response itself is not checked.
                    site.Get(link);
                    Assert.Contains("Active=\"true\"", Text("Shop/SiteShop.config"));
                    string home = site.Get("/Shop").Body;
                    Assert.Contains("Welcome to your new site", home);
                    Assert.Contains("<table class=\"TwoColumnLayout\"", home);
                }
                finally
                {
                    // The sink is stopped and its Maildir removed even when an assertion above
                    // fails.
                    SiteFixture.Run("kill", "-TERM " + sink.Id);
                    sink.WaitForExit(5000);
                    SiteFixture.Run("rm", "-rf " + mailbox);
                }
            }
        }

        [Fact]
        public void EditSiteSavesTheSettingsInThePreviewConfig()
        {
            // Only the preview config is snapshotted: the update must land there and leave the
            // live config unchanged.
            using (new Restore(site, Sites + "Default_Preview/SiteDefault.config"))
            {
                CookieContainer admin = site.SignIn("admin", "admin123");
                string path = "/Default" + Wizard + "&action=editsite";
                Response form = site.Get(path, admin, "/Default");
                Assert.Contains("value=\"  Update  \"", form.Body);
                // The regex uses a literal $ because the page writes field names unencoded; the
                // Password field's current value is read and posted back escaped.
                string hash = Regex.Match(form.Body, "name=\"ctl02\\$ctl03\\$Password\" id=\"[^\"]*\" value=\"([^\"]*)\"").Groups[1].Value;
                Response saved = site.PostBack(form, path, F + "SiteTitle=Shop+window&" + F + "Description=Edited&" + F + "OwnerID=admin&" + F + "Password=" + Uri.EscapeDataString(hash)
                    + "&" + F + "ContactMail=boss%40example.org&" + F + "SiteActiveFlag=on&" + F + "HtmlEditorList=~%2FComponent%2FCKEditor.aspx&" + F + "ScriptEditorList=~%2FComponent%2FSourceCodeEditor.aspx&"
                    + F + "ColorEditorList=~%2FComponent%2FJColorPicker.aspx&" + F + "ImageEditorList=~%2FComponent%2FAviaryImageEditor.aspx&" + F + "SessionTimeout=30&" + F + "PageCacheTime=10&"
                    + F + "PageCacheClean=page&" + F + "CreateButton=Update", admin, "/Default");
                Assert.Contains("Site configuration has been updated", saved.Body);
                // Only the opening <Site> tag is searched, so attributes of other elements cannot
                // satisfy the checks.
                string tag = Regex.Match(Text("Default_Preview/SiteDefault.config"), "<Site [^>]*>").Value;
                // ArchivePreview is expected as "false" even though the post sends no field for
                // it.
                foreach (string attribute in new[] { "Name=\"Default\"", "Title=\"Shop window\"", "Description=\"Edited\"", "Password=\"JAqkNYh9LaBensWQ1m2rkzXV1+ppjOcQsLTSi9HKYZe=\"",
                    "Mail=\"boss@example.org\"", "Active=\"true\"", "HTMLEditor=\"~/Component/CKEditor.aspx\"", "ScriptEditor=\"~/Component/SourceCodeEditor.aspx\"",
                    "PageCacheTime=\"10\"", "PageCacheClean=\"page\"", "SessionTimeout=\"30\"", "ArchivePreview=\"false\"" })
                    Assert.Contains(attribute, tag);
                // The live config still has its original title, so the update touched only the
                // preview.
                Assert.Contains("Title=\"Default Site\"", Text("Default/SiteDefault.config"));
            }
        }

        [Fact]
        public void SiteListCopiesPastesAndDeletesSitesForTheSuperRole()
        {
            using (new Restore(site, Sites + "PortalSiteList.config", Sites + "Club", Sites + "ClubClone"))
            {
                CookieContainer super = site.SignIn("super", "super123");
                // Signed in with action=addsite, the wizard answers with a link to the new site
                // instead of a mail notice, and mail is left empty.
                Assert.Contains("please click the link to visit : Club", Create("Club", "clubpass", "", super, "&action=addsite").Body);
                // The site tree in customize mode must show Club with an edit link and add and
                // delete buttons that all open the wizard portlet with the matching action.
                string tree = site.Get("/Default/Home?Preview=true&EditAdmin=true&EditMode=customize&action=customize", super).Body;
                Assert.Contains("data-value=\"Club\"", tree);
                Assert.Matches("openEditor\\(&#39;/Club\\?[^\"]*PortletName=sitewizard[^\"]*action=editsite", tree);
                Assert.Matches("id=\"SiteListTree_AddSiteButton\"[^>]*PortletName=sitewizard[^>]*action=addsite", tree);
                Assert.Matches("id=\"SiteListTree_DeleteSiteButton\"[^>]*PortletName=sitewizard[^>]*action=deletesite", tree);

                // copy echoes the chosen name HTML-encoded, so R%26D arrives as R&D and shows as
                // R&amp;D; the paste below clones Club, so the later copy is the one used.
                Assert.Contains("<div>R&amp;D</div>", site.Get(SiteList + "copy&PageName=R%26D", super).Body);
                Assert.Contains("<div>Club</div>", site.Get(SiteList + "copy&PageName=Club", super).Body);
                // Pasting onto Default creates ClubClone, listed as Added, with layout paths moved
                // into the new folder while the config keeps the SiteClub.config name.
                Assert.Contains("/Default/ClubClone?Preview=true", site.Get(SiteList + "paste&PageName=Default", super).Body);
                Assert.Matches("Name=\"ClubClone\"[^>]*Configuration=\"~/PortletConfig/Sites/ClubClone/SiteClub.config\"[^>]*Status=\"Added\"", Text("PortalSiteList.config"));
                Assert.Contains("URL=\"~/PortletConfig/Sites/ClubClone/LayoutTemplate/TwoColumn/TwoColumn.ascx\"", Text("ClubClone/SiteClub.config"));
                Assert.True(File.Exists(site.Path2(Sites + "ClubClone/LayoutTemplate/TwoColumn/TwoColumn.ascx")));

                // delete keeps the ClubClone entry and marks it Deleted rather than removing it.
                Assert.Contains("/Default/ClubClone?Preview=true", site.Get(SiteList + "delete&PageName=ClubClone", super).Body);
                Assert.Matches("Name=\"ClubClone\"[^>]*Status=\"Deleted\"", Text("PortalSiteList.config"));
                // Deleting Default answers with an empty CDATA, and Default's entry gets no
                // Deleted status.
                Assert.Contains("<div><![CDATA[]]></div>", site.Get(SiteList + "delete&PageName=Default", super).Body);
                Assert.DoesNotContain("Deleted", Regex.Match(Text("PortalSiteList.config"), "<Site [^>]*Name=\"Default\"[^>]*>").Value);
            }
        }

        [Fact]
        public void PublishSendsTheCheckedPreviewPagesToTheLiveSite()
        {
            using (new Restore(site, Sites + "Default", Sites + "Default_Preview", "PortletConfig/SharedPortletList.config"))
            {
                CookieContainer admin = site.SignIn("admin", "admin123");
                // Reorders the preview News page's portlets through the portlet list service; the
                // same call in NothingCheckedPublishesNothing leaves News with Status Edited in
                // preview.
                site.Post("/Default/News?Target=~/Component/PortletListService.aspx&Preview=true&EditAdmin=true", "OrderList=" + Uri.EscapeDataString("2:NewsText#1|0:Welcome#0"), admin, "/Default/News");
                // Visiting about fills the live page cache, so the publish can be seen to clear
                // it.
                site.Get("/Default/about");
                Assert.True(File.Exists(site.Path2(Sites + "Default/PageCache/about.html")));
                Response dialog = site.Get(Publish, admin, "/Default/News");
                Assert.Matches("value=\"\\d+\" checked=\"checked\" /><img class=\"ast-icon\" alt=\"\" src=\"[^\"]*Pencil.png\" /><a [^>]*>News<", dialog.Body);

                // Posting only PublishButton publishes the pre-checked News page, and the reply
                // script sends the top window back to /Default/News.
                Assert.Contains("window.top.location='/Default/News'", site.PostBack(dialog, Publish, "PublishButton=Publish", admin, "/Default/News").Body);
                Assert.Contains("<Portlet Name=\"Welcome\"", Text("Default/News.config"));
                Assert.Contains("Status=\"Published\"", Regex.Match(Text("Default/SiteDefault.config"), "<Page Name=\"News\"[^>]*>").Value);
                // The sitemap URL is lowercase and carries this fixture's port.
                Assert.Contains("<loc>" + site.BaseUrl + "/Default/news</loc>", Text("Default/SiteMap.xml"));
                Assert.False(File.Exists(site.Path2(Sites + "Default/PageCache/about.html")));
                Assert.Contains("Hello from the Default site", site.Get("/Default/news").Body);

                // A publish that fails on the way (here the shared portlet list is missing) is not answered as done.
                site.Post("/Default/News?Target=~/Component/PortletListService.aspx&Preview=true&EditAdmin=true", "OrderList=" + Uri.EscapeDataString("0:Welcome#0|2:NewsText#1"), admin, "/Default/News");
                // The dialog is fetched before the shared list is deleted, so only the publish
                // step itself meets the missing file.
                dialog = site.Get(Publish, admin, "/Default/News");
                File.Delete(site.Path2("PortletConfig/SharedPortletList.config"));
                Assert.DoesNotContain("window.top.location", site.PostBack(dialog, Publish, "PublishButton=Publish", admin, "/Default/News").Body);
            }
        }

        [Fact]
        public void CaptchaIsAskedFromVisitorsOnlyAndAnAdminGetsAnActiveSiteWithItsLink()
        {
            using (new Restore(site, Sites + "PortalSiteList.config", Sites + "Club"))
            {
                // Passing "WRONG" skips ReadCaptcha, so the visitor's post fails the check and no
                // site folder is created.
                Assert.Contains("Please input correct captcha", Create("Club", "clubpass", "owner@example.org", null, "", "WRONG").Body);
                Assert.False(Directory.Exists(site.Path2(Sites + "Club")));

                CookieContainer admin = site.SignIn("admin", "admin123");
                // A signed-in admin gets no captcha image, so Create sends an empty captcha field.
                Assert.DoesNotContain("alt=\"captcha\"", site.Get("/Default" + Wizard + "&action=addsite", admin, "/Default").Body);
                // The link ../Club is relative to the wizard page under /Default, and the new site
                // is active at once.
                Assert.Contains("<a id=\"ctl02_ctl03_NewSiteLink\" href=\"../Club\">", Create("Club", "clubpass", "", admin, "&action=addsite").Body);
                Assert.Contains("Active=\"true\"", Text("Club/SiteClub.config"));
                Assert.Contains("Welcome to your new site", site.Get("/Club").Body);
            }
        }

        [Fact]
        public void ATakenNameIsRefusedAndAFailedCopyLeavesNoSite()
        {
            using (new Restore(site, Sites + "PortalSiteList.config", Sites + "Club", Sites + "Template/Site.config"))
            {
                CookieContainer admin = site.SignIn("admin", "admin123");
                // Default is an existing site, so the wizard refuses the name.
                Assert.Contains("Same Site already existed", Create("Default", "pw", "", admin, "&action=addsite").Body);
                // Deleting the template's Site.config makes the copy fail, and the error text
                // names that file; Restore brings it back afterwards.
                File.Delete(site.Path2(Sites + "Template/Site.config"));
                Assert.Contains("Site.config", Create("Club", "clubpass", "", admin, "&action=addsite").Body);
                // A failed create leaves neither a folder nor a list entry.
                Assert.False(Directory.Exists(site.Path2(Sites + "Club")));
                Assert.DoesNotContain("Name=\"Club\"", Text("PortalSiteList.config"));
            }
        }

        [Fact]
        public void SessionTimeoutBelowFiveMinutesOrBlankIsSavedAsFive()
        {
            using (new Restore(site, Sites + "Default_Preview/SiteDefault.config"))
            {
                CookieContainer admin = site.SignIn("admin", "admin123");
                string path = "/Default" + Wizard + "&action=editsite";
                // Runs with "2" and with a blank value; both must be stored as 5.
                foreach (string minutes in new[] { "2", "" })
                {
                    Response form = site.Get(path, admin, "/Default");
                    string hash = Regex.Match(form.Body, "name=\"ctl02\\$ctl03\\$Password\" id=\"[^\"]*\" value=\"([^\"]*)\"").Groups[1].Value;
                    site.PostBack(form, path, F + "OwnerID=admin&" + F + "Password=" + Uri.EscapeDataString(hash) + "&" + F + "ContactMail=admin%40localhost&" + F + "SiteActiveFlag=on&"
                        + F + "SessionTimeout=" + minutes + "&" + F + "PageCacheTime=10&" + F + "CreateButton=Update", admin, "/Default");
                    Assert.Contains("SessionTimeout=\"5\"", Text("Default_Preview/SiteDefault.config"));
                    // Resets the stored value to 0 so the blank round cannot pass only because 5
                    // is left over from the "2" round.
                    SetPreview("//Site", "SessionTimeout", "0");
                }
            }
        }

        [Fact]
        public void WizardDeletesItsOwnSiteButNotTheDefaultSite()
        {
            using (new Restore(site, Sites + "PortalSiteList.config", Sites + "Club", Sites + "Club_Preview"))
            {
                CookieContainer admin = site.SignIn("admin", "admin123");
                // Admin creates Club so that owner/clubpass exists in its config.
                Create("Club", "clubpass", "", admin, "&action=addsite");
                // Deleting through the Default site's wizard is refused.
                Assert.Contains("This site can not be deleted", site.Submit("/Default" + Wizard + "&action=deletesite", F + "CreateButton=Delete", admin, "/Default").Body);

                // The owner signs in on Club's own login page with a fresh container, since SignIn
                // targets Default.
                CookieContainer owner = new CookieContainer();
                site.Submit("/Club?Page=Login&Target=~/ControlContainer.aspx&Control=~/CommonControl/NavigationControl/UserLogin.ascx&PortletName=Login&Instance=1",
                    "ctl02%24UserID=owner&ctl02%24Password=clubpass&ctl02%24LoginButton=Login", owner);
                Response form = site.Get("/Club" + Wizard + "&action=deletesite", owner, "/Club");
                Assert.Contains("value=\"  Delete  \"", form.Body);
                Assert.Contains("Site has been deleted : Club", site.PostBack(form, "/Club" + Wizard + "&action=deletesite", F + "CreateButton=Delete", owner, "/Club").Body);
                Assert.Matches("Name=\"Club\"[^>]*Status=\"Deleted\"", Text("PortalSiteList.config"));
                Assert.DoesNotContain("Deleted", Regex.Match(Text("PortalSiteList.config"), "<Site [^>]*Name=\"Default\"[^>]*>").Value);
            }
        }

        [Fact]
        public void RevertCopiesTheLiveStateBackOverTheCheckedPreviewPages()
        {
            using (new Restore(site, Sites + "Default", Sites + "Default_Preview", "PortletConfig/SharedPortletList.config"))
            {
                CookieContainer admin = site.SignIn("admin", "admin123");
                // Changing the preview News page makes it differ from the live one.
                site.Post("/Default/News?Target=~/Component/PortletListService.aspx&Preview=true&EditAdmin=true", "OrderList=" + Uri.EscapeDataString("0:Welcome#0"), admin, "/Default/News");
                Assert.NotEqual(Text("Default/News.config"), Text("Default_Preview/News.config"));

                Response reverted = site.PostBack(site.Get(Publish, admin, "/Default/News"), Publish, "RevertButton=Revert", admin, "/Default/News");
                // Revert sends the top window to the page with Preview=false, out of preview mode.
                Assert.Contains("window.top.location='/Default/News?EditAdmin=true&Preview=false", reverted.Body);
                Assert.Equal(Text("Default/News.config"), Text("Default_Preview/News.config"));
                // Revert also marks the preview News page Published.
                Assert.Contains("Status=\"Published\"", Regex.Match(Text("Default_Preview/SiteDefault.config"), "<Page Name=\"News\"[^>]*>").Value);
            }
        }

        [Fact]
        public void ADeletedPageLeavesTheLiveSiteForTheArchive()
        {
            using (new Restore(site, Sites + "Default", Sites + "Default_Preview", "PortletConfig/SharedPortletList.config"))
            {
                CookieContainer admin = site.SignIn("admin", "admin123");
                // Marks Team Deleted in the preview config directly instead of through the UI.
                SetPreview("//Page[@Name='Team']", "Status", "Deleted");

                // Publishing moves live Team.config into Default/Archive, removes both copies and
                // its live page entry, and the page then shows not-found text.
                site.PostBack(site.Get(Publish, admin, "/Default/News"), Publish, "PublishButton=Publish", admin, "/Default/News");
                Assert.False(File.Exists(site.Path2(Sites + "Default/Team.config")));
                Assert.False(File.Exists(site.Path2(Sites + "Default_Preview/Team.config")));
                Assert.True(File.Exists(site.Path2(Sites + "Default/Archive/Team.config")));
                Assert.DoesNotContain("Name=\"Team\"", Text("Default/SiteDefault.config"));
                Assert.Contains("Sorry, this page does not exist", site.Get("/Default/team").Body);
            }
        }

        [Fact]
        public void NothingCheckedPublishesNothing()
        {
            using (new Restore(site, Sites + "Default", Sites + "Default_Preview", "PortletConfig/SharedPortletList.config"))
            {
                CookieContainer admin = site.SignIn("admin", "admin123");
                site.Post("/Default/News?Target=~/Component/PortletListService.aspx&Preview=true&EditAdmin=true", "OrderList=" + Uri.EscapeDataString("0:Welcome#0"), admin, "/Default/News");
                // The live files are captured now so they can be compared as text after the
                // publish.
                string live = Text("Default/SiteDefault.config"), news = Text("Default/News.config");

                // Unlike posting only PublishButton, which published the pre-checked News page,
                // posting both views empty selects nothing, yet the dialog still reports success.
                Response published = site.PostBack(site.Get(Publish, admin, "/Default/News"), Publish, "SitePageBrowser1%24SitePageView=&SiteLayoutBrowser1%24SiteLayoutView=&PublishButton=Publish", admin, "/Default/News");
                Assert.Contains("window.top.location='/Default/News'", published.Body);
                Assert.Equal(live, Text("Default/SiteDefault.config"));
                Assert.Equal(news, Text("Default/News.config"));
                // News keeps Status Edited in preview because it was not published.
                Assert.Contains("Status=\"Edited\"", Regex.Match(Text("Default_Preview/SiteDefault.config"), "<Page Name=\"News\"[^>]*>").Value);
            }
        }

        [Fact]
        public void PublishCopiesEditedLayoutsAndTheFilesAPageListsToPublish()
        {
            using (new Restore(site, Sites + "Default", Sites + "Default_Preview", "PortletConfig/SharedPortletList.config"))
            {
                CookieContainer admin = site.SignIn("admin", "admin123");
                // Marks the TwoColumn layout and News as Edited, giving News a ToPublish child
                // that names a file to copy; that file and a layout change are then written into
                // preview.
                SetPreview("//LayoutTemplate[@Name='TwoColumn']", "Status", "Edited");
                SetPreview("//Page[@Name='News']", "Status", "Edited", "<ToPublish Name=\"Picture\" URL=\"~/PortletConfig/Sites/Default_Preview/Images/picture.txt\" UpdateDate=\"\" />");
                Directory.CreateDirectory(site.Path2(Sites + "Default_Preview/Images"));
                File.WriteAllText(site.Path2(Sites + "Default_Preview/Images/picture.txt"), "a picture");
                File.AppendAllText(site.Path2(Sites + "Default_Preview/LayoutTemplate/TwoColumn/TwoColumn.ascx"), "<!-- edited layout -->");

                // Publish copies the layout and the listed file to the same relative places under
                // Default, strips ToPublish from preview and marks the layout Published in live.
                site.PostBack(site.Get(Publish, admin, "/Default/News"), Publish, "PublishButton=Publish", admin, "/Default/News");
                Assert.Contains("<!-- edited layout -->", Text("Default/LayoutTemplate/TwoColumn/TwoColumn.ascx"));
                Assert.Equal("a picture", Text("Default/Images/picture.txt"));
                Assert.DoesNotContain("ToPublish", Text("Default_Preview/SiteDefault.config"));
                Assert.Contains("TwoColumn.ascx\" Status=\"Published\"", Text("Default/SiteDefault.config"));
            }
        }

        [Fact]
        public void PageCleanModeRemovesOnlyThePublishedPagesCache()
        {
            using (new Restore(site, Sites + "Default", Sites + "Default_Preview", "PortletConfig/SharedPortletList.config"))
            {
                CookieContainer admin = site.SignIn("admin", "admin123");
                site.Post("/Default/News?Target=~/Component/PortletListService.aspx&Preview=true&EditAdmin=true", "OrderList=" + Uri.EscapeDataString("0:Welcome#0"), admin, "/Default/News");
                // With PageCacheClean="page" in preview, publishing removes only the published
                // page's cache file.
                SetPreview("//Site", "PageCacheClean", "page");
                site.Get("/Default/about");
                site.Get("/Default/news");
                Assert.True(File.Exists(site.Path2(Sites + "Default/PageCache/news.html")));
                Assert.True(File.Exists(site.Path2(Sites + "Default/PageCache/about.html")));

                Response dialog = site.Get(Publish, admin, "/Default/News");
                // Reads the value of the checked News box; if it were "3", the post below would
                // carry SitePageView$chk=3 as the only checked page.
                string news = Regex.Match(dialog.Body, "value=\"(\\d+)\" checked=\"checked\" /><img [^>]*/><a [^>]*>News<").Groups[1].Value;
                site.PostBack(dialog, Publish, "SitePageBrowser1%24SitePageView=&SitePageBrowser1%24SitePageView%24chk=" + news + "&SiteLayoutBrowser1%24SiteLayoutView=&PublishButton=Publish", admin, "/Default/News");
                Assert.False(File.Exists(site.Path2(Sites + "Default/PageCache/news.html")));
                Assert.True(File.Exists(site.Path2(Sites + "Default/PageCache/about.html")));
            }
        }
    }
}
