/*
 * Drives the portal's designer over HTTP through the shared site fixture and checks both the
 * rendered HTML and the XML config files that sign-in, arranging, logout and timeout write. Paths
 * under Live hold what visitors see; paths under Preview hold the copy that edits go into, and
 * several asserts check that a change reaches Preview but not Live. The tests share one xUnit
 * collection, so they do not run in parallel with each other while they rewrite the same files.
 * Tests that edit SiteDefault.config by hand restore it in a finally block.
 */
using System;
using System.IO;
using System.Net;
using System.Text.RegularExpressions;
using Xunit;

namespace Portal.Tests
{
    [Collection("site")]
    public class DesignerTests
    {
        private const string Live = "PortletConfig/Sites/Default/";
        private const string Preview = "PortletConfig/Sites/Default_Preview/";
        private readonly SiteFixture site;

        public DesignerTests(SiteFixture site)
        {
            this.site = site;
        }

        /// <summary>
        /// Builds the home URL with Preview and EditAdmin on and the same value for EditMode and
        /// action; extra is appended as is, so it must start with "&amp;". For example, mode
        /// "customize" with extra "&amp;keyword=wizard" gives
        /// /Default/Home?Preview=true&amp;EditAdmin=true&amp;EditMode=customize&amp;action=customize&amp;keyword=wizard.
        /// Null cookies send the request with no sign-in.
        /// </summary>
        private string Mode(CookieContainer cookies, string mode, string extra = "")
        {
            return site.Get("/Default/Home?Preview=true&EditAdmin=true&EditMode=" + mode + "&action=" + mode + extra, cookies).Body;
        }

        [Fact]
        public void SignInChecksThePasswordAndRecordsTheVisitorInLiveAndPreview()
        {
            // The failing attempts come first, and LastSignIn is checked after each one, so each
            // message is tied to its own attempt before the good password returns the cookies used
            // below.
            site.SignIn("admin", "wrong");
            Assert.Contains("UserID/Passowrd isnot correct", site.LastSignIn);
            site.SignIn("admin", "");
            Assert.Contains("Please enter your password", site.LastSignIn);
            CookieContainer cookies = site.SignIn("admin", "admin123");
            Assert.Contains("window.parent.document.location.href='/Default';", site.LastSignIn);
            // The pattern allows only whitespace between the admin User tag and its Valid child
            // with the loopback address. Both the live and the preview SiteDefault.config must
            // record the visitor.
            Assert.Matches("<User Login=\"admin\"[^>]*>\\s*<Valid IP=\"127.0.0.1\"", File.ReadAllText(site.Path2(Live + "SiteDefault.config")));
            Assert.Matches("<User Login=\"admin\"[^>]*>\\s*<Valid IP=\"127.0.0.1\"", File.ReadAllText(site.Path2(Preview + "SiteDefault.config")));
            string home = site.Get("/Default", cookies).Body;
            Assert.Contains(">Default Site</span>", home);
            Assert.Contains("Welcome admin", home);
        }

        [Fact]
        public void AdminMenuShowsUsersToAdminSitesToSuperAndFollowsTheResourceRule()
        {
            // Each role signs in separately and gets its own cookies. For the super user, the
            // absent id is the more specific UserListNavigator_SiteTreeView, not the
            // UserListNavigator text that admin must see.
            string admin = Mode(site.SignIn("admin", "admin123"), "customize");
            Assert.Contains("UserListNavigator", admin);
            Assert.DoesNotContain("SiteListTree_SiteListTree", admin);
            string super = Mode(site.SignIn("super", "super123"), "customize");
            Assert.Contains("SiteListTree_SiteListTree", super);
            Assert.DoesNotContain("UserListNavigator_SiteTreeView", super);
            // An editor's plain page must carry no EditMode link, and even when the editor calls
            // customize directly, no PublishButton may appear.
            string editor = site.Get("/Default/Home", site.SignIn("editor", "editor123")).Body;
            Assert.Contains("Welcome editor", editor);
            Assert.DoesNotContain("EditMode", editor);
            Assert.DoesNotContain("PublishButton", Mode(site.SignIn("editor", "editor123"), "customize"));
        }

        [Fact]
        public void EditModesRenderTheLayoutForASignedInUserAndRefuseAVisitor()
        {
            CookieContainer cookies = site.SignIn("admin", "admin123");
            // The alternation accepts either the portlet name or its welcome text, because the
            // modes differ in which of the two they render.
            foreach (string mode in new[] { "customize", "layouttable", "layoutrandom", "preview", "selectLayout", "normal" })
                Assert.Matches("HomeText|Welcome to the Default site", Mode(cookies, mode));
            Assert.Contains("dragObject(event", Mode(cookies, "customize"));
            // With no cookies, the customize page is expected to answer with a script that sends
            // the top window back to the site.
            Assert.Contains("window.top.location='/Default'", Mode(null, "customize"));
        }

        [Fact]
        public void PaletteListsCategoriesSearchesAndResets()
        {
            CookieContainer cookies = site.SignIn("admin", "admin123");
            string palette = Mode(cookies, "customize");
            Assert.Contains(">System", palette);
            Assert.Contains(">Content", palette);
            Assert.Contains("Target=~/Component/WebFileBrowser.aspx", palette);
            Assert.Contains("PortletName=Nuget_Admin", palette);
            // The keyword narrows the palette: the wizard entry stays, and the "&nbsp;Welcome"
            // entry must disappear.
            string found = Mode(cookies, "customize", "&keyword=wizard");
            Assert.Contains("Page wizard", found);
            Assert.DoesNotContain("&nbsp;Welcome", found);
            // Field names use %24, the URL-encoded "$" of ASP.NET control names. The search button
            // is expected to redirect, with the keyword carried in the Location header.
            Response search = site.Submit("/Default/Home?Preview=true&EditAdmin=true&EditMode=customize&action=customize",
                "PortletListManager1%24searchKeyword=Users&PortletListManager1%24SearchButton=Search", cookies);
            Assert.Contains("keyword=Users", search.Location);
        }

        [Fact]
        public void ArrangingSavesOrderRemovalsAndPositionsInThePreviewOnly()
        {
            CookieContainer cookies = site.SignIn("admin", "admin123");
            string service = "/Default/News?Target=~/Component/PortletListService.aspx&Preview=true&EditAdmin=true";
            // OrderList entries are index:name#instance, separated by "|". Here NewsText instance
            // 1 goes to list 2 and Welcome instance 0 to list 0, which the next asserts find in
            // the preview News.config only, with the page marked Edited.
            Assert.Contains("the result have been saved", site.Post(service, "OrderList=" + Uri.EscapeDataString("2:NewsText#1|0:Welcome#0"), cookies, "/Default/News").Body);
            string view = File.ReadAllText(site.Path2(Preview + "News.config"));
            Assert.Matches("<DefaultLayoutList Index=\"2\">\\s*<LayoutGroup>\\s*<Portlet Name=\"NewsText\"", view);
            Assert.Contains("Name=\"Welcome\"", view);
            Assert.DoesNotContain("Welcome", File.ReadAllText(site.Path2(Live + "News.config")));
            Assert.Contains("Status=\"Edited\"", Regex.Match(File.ReadAllText(site.Path2(Preview + "SiteDefault.config")), "<Page Name=\"News\"[^>]*>").Value);
            string list = site.Path2(Preview + "SiteDefault.config");
            // Replace acts on every closing Category tag, so a portlet whose name holds an
            // apostrophe is listed in each category. This gives the later OrderList and RemoveList
            // calls a quoted name to handle.
            File.WriteAllText(list, File.ReadAllText(list).Replace("</Category>", "<Portlet Name=\"Team's note\" Instance=\"0\" Type=\"PelsaTia.PortletGeneralControl\" /></Category>"));
            Assert.Contains("the result have been saved", site.Post(service, "OrderList=" + Uri.EscapeDataString("2:NewsText#1|0:Welcome#0^Team's note#0"), cookies, "/Default/News").Body);
            Assert.Contains("Name=\"Team's note\"", File.ReadAllText(site.Path2(Preview + "News.config")));
            site.Post(service, "RemoveList=" + Uri.EscapeDataString("Team's note"), cookies, "/Default/News");
            Assert.DoesNotContain("Team's note", File.ReadAllText(list));

            // The .x and .y fields imitate a click on an image button. In
            // "NewsText#1~15px,25px|320px,120px", the pair after "~" becomes Left and Top and the
            // pair after "|" becomes Width and Height, as the next assert reads them back.
            Response preview = site.Submit("/Default/News?Preview=true&EditAdmin=true&EditMode=layouttable&action=layouttable",
                "ctl01%24PreviewButton.x=1&ctl01%24PreviewButton.y=1&PortletPositionList=" + Uri.EscapeDataString("NewsText#1~15px,25px|320px,120px"), cookies);
            Assert.Contains("action=preview", preview.Location);
            Assert.Matches("<Portlet Name=\"NewsText\"[^>]*Height=\"120px\" Width=\"320px\"[^>]*Left=\"15px\" Top=\"25px\"", File.ReadAllText(site.Path2(Preview + "News.config")));
            Assert.Contains("Latest news", site.Get("/Default/News?Preview=true&EditAdmin=true&EditMode=preview&action=preview", cookies).Body);
        }

        [Fact]
        public void LogoutClearsTheSessionAndTheVisitorsValidRecords()
        {
            CookieContainer cookies = site.SignIn("admin", "admin123");
            // Posting __EVENTTARGET with the logout button's name raises its postback event
            // without a click. The response is expected to redirect to the same page.
            Response logout = site.Submit("/Default/Home", "__EVENTTARGET=ctl01%24LogoutButton", cookies);
            Assert.Equal("/Default/Home", logout.Location);
            Assert.DoesNotContain("<Valid IP", File.ReadAllText(site.Path2(Live + "SiteDefault.config")));
            Assert.DoesNotContain("<Valid IP", File.ReadAllText(site.Path2(Preview + "SiteDefault.config")));
            Assert.DoesNotContain("Welcome admin", site.Get("/Default/Home", cookies).Body);
        }

        [Fact]
        public void IdleSessionTimesOutAndSendsTheBrowserBackToTheSiteSignedOut()
        {
            string config = site.Path2(Live + "SiteDefault.config");
            string original = File.ReadAllText(config);
            try
            {
                CookieContainer cookies = site.SignIn("admin", "admin123");
                // A file time 30 minutes in the past, written as its decimal number.
                string stale = DateTime.Now.AddMinutes(-30).ToFileTime().ToString();
                // The Regex only changes SessionTimeout when it is exactly "0". The Replace puts
                // the stale time into VisitDateTime and renames the old value to Old, so each
                // element keeps a single VisitDateTime. For example, VisitDateTime="X" becomes
                // VisitDateTime="stale" Old="X".
                File.WriteAllText(config, Regex.Replace(File.ReadAllText(config), "SessionTimeout=\"0\"", "SessionTimeout=\"5\"")
                    .Replace("VisitDateTime=\"", "VisitDateTime=\"" + stale + "\" Old=\""));
                // The first request is expected to return the sign-out redirect script, and the
                // second shows the session no longer greets the user.
                Assert.Contains("window.top.location='/Default'", site.Get("/Default/Home", cookies).Body);
                Assert.DoesNotContain("Welcome admin", site.Get("/Default/Home", cookies).Body);
            }
            finally
            {
                File.WriteAllText(config, original);
            }
        }
    }
}
