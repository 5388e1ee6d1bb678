/*
 * Checks what each kind of portlet renders on the Default site's gallery page, and how single
 * portlets are served through the container, service, ajax and data modes. The constructor fetches
 * the gallery once per test without signing in, and most tests only search that markup. Alone
 * requests the gallery with extra query text, no cookies and the gallery as referer. Tests that
 * edit sample files or page configs do so inside a Restore block and assert on a fresh request
 * made there.
 */
using System.IO;
using Xunit;

namespace Portal.Tests
{
    [Collection("site")]
    public class PortletTests
    {
        private const string Gallery = "/Default/portlets";
        private readonly SiteFixture site;
        private readonly string page;

        public PortletTests(SiteFixture site)
        {
            this.site = site;
            // Fetched without cookies, so every assertion on it sees what a visitor sees.
            page = site.Get(Gallery).Body;
        }

        private string Alone(string query)
        {
            return site.Get(Gallery + "?" + query, null, Gallery).Body;
        }

        [Fact]
        public void GeneralPortletShowsInlineHtmlTextAndFiles()
        {
            // HTML blocks and HTML files pass their markup through, while inline text and text
            // files come out encoded as &lt;text&gt;.
            Assert.Contains("<b class=\"gallery-html\">Inline HTML block</b>", page);
            Assert.Contains("Inline &lt;text&gt; block", page);
            Assert.Contains("Introduction read from an <b>HTML file</b>", page);
            Assert.Contains("Plain &lt;text&gt; read from a text file", page);
        }

        [Fact]
        public void GeneralPortletFiltersALocalPageAndFetchesAnHttpPage()
        {
            Assert.Contains("<div class=\"news\">Local page item one</div>", page);
            // The local page portlet keeps only the part its filter selects. The http portlet
            // fetches a page from the running site itself.
            Assert.DoesNotContain("left out by the filter", page);
            Assert.Contains("Served over http by the site itself", page);
        }

        [Fact]
        public void FramedAndRawGeneralPortlets()
        {
            // The framed portlet appears as a ControlContainer link carrying its HTMLContent. The
            // raw portlet's text follows the closing div with no window around it.
            Assert.Contains("Target=~/ControlContainer.aspx&amp;HTMLContent=InnerHTML&amp;PortletName=FramedHtml", page);
            Assert.Contains("</div><span id=\"raw-output\">Raw output without window</span>", page);
        }

        [Fact]
        public void ImagePortletShowsTheImageWithSizeLinkAndCaption()
        {
            // A regex, because the control id prefix and the port vary. The image keeps its 32px
            // size and opens the about page through window.open.
            Assert.Matches("<img id=\"[^\"]*PortLetImageContainer\"[^>]*window.open\\(&#39;http://127.0.0.1:\\d+/Default/about[^>]*src=\"../Images/Icon/portlet_small.gif\"[^>]*height:32px;width:32px", page);
            Assert.Contains("<span>A picture caption</span>", page);
        }

        [Fact]
        public void XmlPortletTransformsWithInlineFileAndUrlXslAndBindsATable()
        {
            Assert.Contains("<li>Desk costs 99</li>", page);
            // The same Lamp and Chair list must appear exactly three times on the page.
            Assert.Equal(3, System.Text.RegularExpressions.Regex.Matches(page, "<li>Lamp costs 12</li><li>Chair costs 40</li>").Count);
            Assert.Contains("<tr><td>name</td><td>price</td></tr><tr><td wrap='wrap'>Lamp</td>", page);
            using (new Restore(site, "SampleContent/products.xml", "PortletConfig/Sites/Default/Portlets.config"))
            {
                string xml = site.Path2("SampleContent/products.xml"), config = site.Path2("PortletConfig/Sites/Default/Portlets.config");
                // A product name holding escaped angle brackets must stay encoded in both the XSL
                // list and the bound table. The config edit removes every
                // DefaultNameSpace="xmlns:none" attribute, and the page must still render.
                File.WriteAllText(xml, File.ReadAllText(xml).Replace("<name>Chair</name>", "<name>Chair &lt;oak&gt;</name>"));
                File.WriteAllText(config, File.ReadAllText(config).Replace(" DefaultNameSpace=\"xmlns:none\"", ""));
                string changed = site.Get(Gallery).Body;
                Assert.Contains("<li>Chair &lt;oak&gt; costs 40</li>", changed);
                Assert.Contains("<td wrap='wrap'>Chair &lt;oak&gt;</td>", changed);
            }
        }

        [Fact]
        public void RssPortletShowsTheFeedThroughItsXsl()
        {
            Assert.Contains("<h4>Portal news</h4>", page);
            Assert.Contains("Portal started</a>: The portal runs on Mono.", page);
            using (new Restore(site, "SampleContent/feed.xml"))
            {
                string feed = site.Path2("SampleContent/feed.xml");
                // The edited feed text shows on the next request, with its entity still encoded.
                File.WriteAllText(feed, File.ReadAllText(feed).Replace("The portal runs on Mono.", "Pages keep their &lt;title&gt; tag."));
                Assert.Contains("Portal started</a>: Pages keep their &lt;title&gt; tag.", site.Get(Gallery).Body);
            }
        }

        [Fact]
        public void HeadPortletsAddMetaStylesAndScripts()
        {
            // Head portlets add meta tags, style links, inline styles and scripts, and include
            // portlets paste the contents of their files into the page.
            Assert.Contains("<meta name=\"keywords\" content=\"portal,portlets\"/>", page);
            Assert.Contains("href=\"../SampleContent/gallery.css\"", page);
            Assert.Contains(".gallery-inline{color:#f00}", page);
            Assert.Contains("<script type=\"text/javascript\" src=\"/SampleContent/gallery.js\"></script><script type=\"text/javascript\">var galleryInline=3</script>", page);
            Assert.Contains(".gallery-include { color: blue; }", page);
            Assert.Contains("var galleryIncluded = true;", page);
        }

        [Fact]
        public void ObjectAndUserControlPortletsSetDependencyValues()
        {
            Assert.Contains("<span style=\"color:Green;\">Label made by the object portlet</span>", page);
            Assert.Contains("Target=~/ControlContainer.aspx&amp;Control=~/Navigation/MenuNavigation.ascx&amp;PortletName=FramedMenu", page);
            // Requested on its own, the framed menu carries the text-align:right style.
            Assert.Contains("text-align:right;", Alone("Target=~/ControlContainer.aspx&Control=~/Navigation/MenuNavigation.ascx&PortletName=FramedMenu&Instance=1"));
        }

        [Fact]
        public void MenuListsVisibleTopPagesAndTheSecondLevelOfTheCurrentOne()
        {
            // On the About page the current top item is selected and its second-level Team page is
            // linked. Login stays out of the menu, and Home, a different current page, shows no
            // Team link.
            string about = site.Get("/Default/about").Body;
            Assert.Contains("<li class=\"selectedItem\"><a href=\"/Default/about\">About</a></li>", about);
            Assert.Contains("<a href='/Default/team' class='TabA'>Team</a>", about);
            Assert.DoesNotContain("/Default/Login\"", about);
            Assert.DoesNotContain("<a href='/Default/team'", site.Get("/Default/Home").Body);
            Response framed = site.Get(Gallery + "?Target=~/ControlContainer.aspx&Control=~/Navigation/MenuNavigation.ascx&PortletName=SiteMenu&Instance=1", null, Gallery);
            // PostBack resubmits the framed menu's form, and the answer still marks Portlets as
            // selected.
            Assert.Contains("<li class=\"selectedItem\"><a href=\"/Default/portlets\">Portlets</a></li>", site.PostBack(framed, Gallery, "", null, Gallery).Body);
        }

        [Fact]
        public void TitleBarButtonsOpenTheMaxAndHelpPages()
        {
            Assert.Contains("minPortlet(", page);
            // The maximize link carries the page, site key, portlet name and instance. The help
            // button opens PortletAbout, which names the portlet.
            Assert.Contains("/Default?Page=Portlets&amp;Target=~/Component/PortletServiceProcess.aspx&amp;Mode=html&amp;SiteKey=~/PortletConfig/Sites/Default/SiteDefault.config&amp;PortletName=HtmlBlock&amp;Max=true&amp;Instance=1", page);
            Assert.Contains("Target=~/Component/PortletAbout.aspx", page);
            Assert.Contains("Portlet: HtmlBlock", Alone("Page=Portlets&Target=~/Component/PortletAbout.aspx&Mode=html&PortletName=HtmlBlock&instance=1"));
        }

        [Fact]
        public void ServiceProcessShowsOnePortletAndExcel()
        {
            Assert.Contains("Inline HTML block", Alone("Target=~/Component/PortletServiceProcess.aspx&Mode=html&PortletName=HtmlBlock&Instance=1&Max=true"));
            Response excel = site.Get(Gallery + "?Target=~/Component/PortletServiceProcess.aspx&Mode=html&PortletName=XmlFile&Instance=1&Max=true&format=excel", null, Gallery);
            // format=excel switches the content type to Excel while the body still holds the
            // rendered XML portlet.
            Assert.Equal("application/vnd.ms-excel", excel.ContentType);
            Assert.Contains("Lamp costs 12", excel.Body);
        }

        [Fact]
        public void AjaxServiceAnswersHtmlXmlAndData()
        {
            string target = "Target=~/Component/PortletAjaxService.aspx&PortletName=XmlInline&Instance=1&Mode=";
            Assert.Contains("PortLetContainer", Alone(target + "html"));
            Assert.Contains("<![CDATA[", Alone(target + "xml"));
            using (new Restore(site, "SampleContent/intro.html"))
            {
                // The text a[b[0]]>1 contains "]]>", which would end a CDATA section. The xml
                // answer must still parse and give the text back unchanged.
                File.WriteAllText(site.Path2("SampleContent/intro.html"), "<p>if (a[b[0]]>1)</p>");
                System.Xml.XmlDocument xml = new System.Xml.XmlDocument();
                xml.LoadXml(Alone("Target=~/Component/PortletAjaxService.aspx&PortletName=HtmlFile&Instance=1&Mode=xml"));
                Assert.Contains("<p>if (a[b[0]]>1)</p>", xml.DocumentElement.InnerText);
            }
            // Data mode answers only the transformed markup, without the PortLetContainer wrapper.
            Assert.Equal("<ul class=\"products\"><li>Desk costs 99</li></ul>", Alone(target + "data").Trim());
        }

        [Fact]
        public void DataModeAnswersByNameAliasAndPathAndOnlyToTheSameSite()
        {
            string data = "<ul class=\"products\"><li>Desk costs 99</li></ul>";
            // The same markup comes by name and instance, by alias, and by the path forms
            // /Portlets/XmlInline/1 and /Portlets/xmldata.
            Assert.Equal(data, Alone("Mode=data&PortletName=XmlInline&Instance=1"));
            Assert.Equal(data, Alone("Mode=data&PortletAlias=xmldata"));
            Assert.Equal(data, site.Get("/Default/Portlets/XmlInline/1?Mode=data&Max=true", null, Gallery).Body);
            Assert.Equal(data, site.Get("/Default/Portlets/xmldata?Mode=data", null, Gallery).Body);
            // Without the gallery as referer, the data request answers an empty body.
            Assert.Equal("", site.Get(Gallery + "?Mode=data&PortletAlias=xmldata").Body);
        }

        [Fact]
        public void ControlContainerHostsHtmlContentAndControls()
        {
            Assert.Contains("<i>HTML shown in a frame</i>", Alone("Target=~/ControlContainer.aspx&HTMLContent=InnerHTML&PortletName=FramedHtml&Instance=1"));
            Assert.Contains("<li class=\"selectedItem\"><a href=\"/Default/portlets\">Portlets</a></li>", Alone("Target=~/ControlContainer.aspx&Control=~/Navigation/MenuNavigation.ascx&PortletName=SiteMenu&Instance=1"));
        }

        [Fact]
        public void ExpiredAndRoleRestrictedPortletsAreHiddenFromVisitors()
        {
            // Visitors see neither the expired note nor the editors' note, while a signed-in
            // editor sees the latter.
            Assert.DoesNotContain("An expired note", page);
            Assert.DoesNotContain("A note for editors", page);
            Assert.Contains("A note for editors", site.Get(Gallery, site.SignIn("editor", "editor123")).Body);
        }

        [Fact]
        public void PortletFileCacheIsWrittenAndServed()
        {
            // The cache file already holds the rendered note. Overwriting it and finding the new
            // text on the next request shows that the page is served from the file.
            string cached = site.Path2("PortletConfig/Sites/Default/PageCache/PortletCache/Portlets/CachedNote1_CachedContent.html");
            Assert.Contains("A cached note", File.ReadAllText(cached));
            File.WriteAllText(cached, "<div>note from the portlet cache</div>");
            Assert.Contains("note from the portlet cache", site.Get(Gallery).Body);
            using (new Restore(site, "PortletConfig/Sites/Default/Portlets.config", "PortletConfig/Sites/Default/Team.config"))
            {
                string gallery = site.Path2("PortletConfig/Sites/Default/Portlets.config"), team = site.Path2("PortletConfig/Sites/Default/Team.config");
                // With memory caching and the same portlet copied onto Team with other text, the
                // gallery still shows the file text. Team shows its own note on both requests, so
                // the two pages do not share a cached copy.
                File.WriteAllText(gallery, File.ReadAllText(gallery).Replace("AllowCache=\"file\"", "AllowCache=\"memory\""));
                string note = System.Text.RegularExpressions.Regex.Match(File.ReadAllText(gallery), "<Portlet Name=\"CachedNote\"[^>]*>").Value;
                File.WriteAllText(team, File.ReadAllText(team).Replace("</LayoutGroup>", note.Replace("A cached note", "A team note") + "</LayoutGroup>"));
                Assert.Contains("note from the portlet cache", site.Get(Gallery).Body);
                Assert.Contains("A team note", site.Get("/Default/team").Body);
                Assert.Contains("A team note", site.Get("/Default/team").Body);
            }
        }
    }
}
