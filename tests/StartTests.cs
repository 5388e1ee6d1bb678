/*
 * Runs the portal's request routing end to end through a shared site fixture: redirects from the
 * root and from an unknown site, page lookup by URL and by name, the 404 page, expired and
 * role-restricted pages, the file and memory page caches, and the .site handler. A second class
 * runs against its own fixture, with the application mounted under /portal. That class checks that
 * updating the URL rules adds the /portal prefix once and that the error page then stops
 * redirecting. The tests only issue requests and read or write files that Path2 locates under the
 * site folder.
 */
using System.IO;
using System.Threading;
using Xunit;

namespace Portal.Tests
{
    /// <summary>
    /// The "site" collection shares one SiteFixture among the classes that name it, and xUnit runs
    /// the tests of one collection one after another, so their file edits never overlap.
    /// </summary>
    [Collection("site")]
    public class StartTests
    {
        private readonly SiteFixture site;

        public StartTests(SiteFixture site)
        {
            this.site = site;
        }

        [Fact]
        public void RootRedirectsToTheDefaultSiteHomePage()
        {
            // The root answers with a 302 whose Location ends in the default site's name, and the
            // test follows it by hand.
            Response root = site.Get("/");
            Assert.Equal(302, root.Status);
            Assert.EndsWith("/Default", root.Location);
            Response home = site.Get("/Default");
            Assert.Equal(200, home.Status);
            Assert.Contains("Welcome to the Default site", home.Body);
        }

        [Fact]
        public void PagesAreFoundByUrlAndByNameAndUnknownOnesGiveThe404Page()
        {
            Assert.Contains("Our team", site.Get("/Default/team").Body);
            // A Page query value wins over the path: /Default/team with Page=Home still renders
            // the home page.
            Assert.Contains("Welcome to the Default site", site.Get("/Default/team?Page=Home").Body);
            Assert.Contains("this page does not exist", site.Get("/Default/no-such-page").Body);
        }

        [Fact]
        public void AnUnknownSiteGivesTheErrorPage()
        {
            Response r = site.Get("/NoSuchSite");
            Assert.Equal(302, r.Status);
            Assert.Contains("ErrorPage.aspx", r.Location);
            // Only the part of Location from /ErrorPage on is requested, so the fixture's own base
            // address is used; if the text were missing, IndexOf would return -1 and Substring
            // would throw.
            Assert.Contains("There is no such site", site.Get(r.Location.Substring(r.Location.IndexOf("/ErrorPage"))).Body);
        }

        [Fact]
        public void ExpiredAndRestrictedPagesRefuseAnAnonymousVisitor()
        {
            // An expired page is not rendered; it redirects to Redirect.aspx.
            Response expired = site.Get("/Default/offer");
            Assert.Equal(302, expired.Status);
            Assert.Contains("Redirect.aspx", expired.Location);
            Response members = site.Get("/Default/members");
            Assert.DoesNotContain("Members only area", members.Body);
            // The same members URL shows its content only when the editor's sign-in cookies go
            // with the request.
            Assert.Contains("Members only area", site.Get("/Default/members", site.SignIn("editor", "editor123")).Body);
        }

        [Fact]
        public void FileCachedPageIsWrittenOnFirstVisitAndServedFromIt()
        {
            // The first visit writes the cache file. The file is then overwritten with marker text
            // that the second visit must return verbatim, which shows the file is served rather
            // than the page being rendered again.
            string cached = site.Path2("PortletConfig/Sites/Default/PageCache/about.html");
            Assert.Contains("About this portal", site.Get("/Default/about").Body);
            Assert.True(File.Exists(cached));
            File.WriteAllText(cached, "served from the page cache");
            Assert.Equal("served from the page cache", site.Get("/Default/about").Body);
        }

        [Fact]
        public void MemoryCachedPageIsServedFromTheCache()
        {
            Assert.Contains("Latest news", site.Get("/Default/news").Body);
            Assert.True(File.Exists(site.Path2("PortletConfig/Sites/Default/PageCache/news.html")));
            string view = site.Path2("PortletConfig/Sites/Default/News.config");
            // The view config is changed after the first visit, yet the second visit still shows
            // the old text, so the response comes from the cache.
            File.WriteAllText(view, File.ReadAllText(view).Replace("Latest news", "Changed news"));
            Assert.Contains("Latest news", site.Get("/Default/news").Body);
        }

        [Fact]
        public void SiteHandlerServesTheSamePages()
        {
            // The .site form of the path, with or without a page segment, serves the same pages as
            // the plain path.
            Assert.Contains("Welcome to the Default site", site.Get("/Default.site").Body);
            Assert.Contains("About this portal", site.Get("/Default.site/about").Body);
            Assert.Contains("Our team", site.Get("/Default.site/team").Body);
        }
    }
}

namespace Portal.Tests
{
    /// <summary>
    /// This class gets a fixture of its own through IClassFixture rather than joining the "site"
    /// collection; the constructor takes it as a SiteFixture, and every path is under /portal.
    /// </summary>
    public class VirtualDirectoryTests : IClassFixture<VirtualDirectoryFixture>
    {
        private readonly SiteFixture site;

        public VirtualDirectoryTests(VirtualDirectoryFixture site)
        {
            this.site = site;
        }

        [Fact]
        public void UpdateUrlRulePrefixesTheRulesAndErrorPageStopsSendingVisitorsThere()
        {
            // Before the rules are updated, the error page redirects to the UpdateUrlRule page.
            Assert.Equal("/portal/Install/UpdateUrlRule.aspx", site.Get("/portal/ErrorPage.aspx").Location);
            Assert.Contains("Mapping rules have been updated", site.Submit("/portal/Install/UpdateUrlRule.aspx", "Update=Update").Body);
            Assert.Contains("url=\"^/portal/([^/.]+)/?$\"", File.ReadAllText(site.Path2("web.config")));
            Thread.Sleep(3000); // Mono restarts the application for the changed web.config
            Assert.Equal(200, site.Get("/portal/ErrorPage.aspx").Status);
            Assert.Contains("Welcome to the Default site", site.Get("/portal/Default").Body);
            // /portal/ redirects to the default site by a relative path, while /portal without the
            // slash redirects to the absolute base URL plus the slash.
            Assert.Equal("/portal/Default", site.Get("/portal/").Location);
            Assert.Equal(site.BaseUrl + "/portal/", site.Get("/portal").Location);
            // A second update must not prefix the rules again, so no rule ever reads
            // ^/portal/portal/.
            site.Submit("/portal/Install/UpdateUrlRule.aspx", "Update=Update");
            Assert.DoesNotContain("^/portal/portal/", File.ReadAllText(site.Path2("web.config")));
        }
    }
}
