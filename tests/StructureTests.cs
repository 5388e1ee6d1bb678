/*
 * Drives the portal's site designer over HTTP as a signed-in admin and checks what it writes into
 * the preview site's configuration. Portlet builds the URL that hosts a named system portlet
 * inside PortletServiceProcess, Wizard and Layouts build on that for the page and layout wizards,
 * and Open, PostBack and Send fetch a form and post it back. Tree edits are simulated in three
 * steps: Nodes parses the rendered tree, Structure computes the structure a client would post, and
 * TreeSave packs it with the Save button's click. Each test wraps its changes in a Restore over
 * the files it touches, then reads SiteDefault.config back through Config and Node.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Text.RegularExpressions;
using PelsaTia.CommonHelper;
using Xunit;

namespace Portal.Tests
{
    [Collection("site")]
    public class StructureTests
    {
        /// <summary>
        /// Paths relative to the site folder, in the form Path2 takes them. Live holds the site as
        /// it is served, and Preview holds the copy the designer writes its edits to.
        /// </summary>
        private const string Live = "PortletConfig/Sites/Default/";
        private const string Preview = "PortletConfig/Sites/Default_Preview/";
        /// <summary>
        /// The designer page in preview and customize mode. Its body renders the page, layout and
        /// user trees, and the tree Saves are submitted to this same URL.
        /// </summary>
        private const string Designer = "/Default/Home?Preview=true&EditAdmin=true&EditMode=customize&action=customize";
        /// <summary>
        /// Passed as the PortletName of the users portlet and the roles portlet.
        /// </summary>
        private const string Users = "5842ec35-6f01-4083-aa8c-66bff5ea8462";
        private const string Roles = "4df32344-33f3-4a42-b677-a2c0033c84ac";
        /// <summary>
        /// The layout URL in the application-relative form that LayoutTemplateURL stores.
        /// </summary>
        private const string TwoColumn = "~/PortletConfig/Sites/Default_Preview/LayoutTemplate/TwoColumn/TwoColumn.ascx";
        // the fields of a system portlet's control inside PortletServiceProcess
        private const string W = "ctl02%24ctl03%24";
        private readonly SiteFixture site;

        public StructureTests(SiteFixture site)
        {
            this.site = site;
        }

        private static string Portlet(string name, string page, string query)
        {
            // Every request asks for the portlet alone: html mode, maximised, instance 0, design
            // on. Extra parameters follow the trailing ampersand; for example,
            // Portlet("CreatePageWizard", "Home", "action=addpage") ends in
            // Design=true&action=addpage.
            return "/Default/Home?Page=" + page + "&Target=~/Component/PortletServiceProcess.aspx&Mode=html&Max=true&PortletName=" + name + "&Instance=0&Design=true&" + query;
        }

        private static string Wizard(string page, string action)
        {
            // Besides the action, the page wizard needs EditAdmin and the customize edit mode;
            // page names the page the wizard acts on.
            return Portlet("CreatePageWizard", page, "action=" + action + "&EditAdmin=true&EditMode=customize");
        }

        private static string Layouts(string query)
        {
            // The layout wizard gets an empty Page, and SiteKey points it at the preview's
            // SiteDefault.config.
            return "/Default/Home?Page=&Target=~/Component/PortletServiceProcess.aspx&Mode=html&SiteKey=~/PortletConfig/Sites/Default_Preview/SiteDefault.config&Max=true&PortletName=LayoutWizard&Instance=0&Design=true&" + query;
        }

        private Response Open(string path, CookieContainer cookies)
        {
            // Every GET carries the session cookies and passes /Default/Home as the fixture's
            // third argument.
            return site.Get(path, cookies, "/Default/Home");
        }

        /// <summary>Posts a component page's form back with its hidden fields; the page posts to itself under ~/Component/.</summary>
        private Response PostBack(Response page, string fields, CookieContainer cookies)
        {
            return site.PostBack(page, "/Component/", fields, cookies, "/Default/Home");
        }

        private Response Send(string path, string fields, CookieContainer cookies)
        {
            // The form is fetched first because the post-back needs that page's hidden fields.
            return PostBack(Open(path, cookies), fields, cookies);
        }

        private static string Message(Response r)
        {
            // Returns the text of the wizard's ErrorMsg span, which carries success messages as
            // well as errors. Singleline lets the message span lines. When the span is missing,
            // the unmatched group's Value is empty.
            return Regex.Match(r.Body, "<span id=\"ctl02_ctl03_ErrorMsg\">(.*?)</span>", RegexOptions.Singleline).Groups[1].Value;
        }

        /// <summary>The name of the checkbox of a CheckBoxList item (the browser posts the item's value).</summary>
        private static string Box(Response form, string value)
        {
            // Finds the input whose value attribute equals the item's value, allowing a checked
            // attribute in between, and escapes its name for use as a form key. For example,
            // Box(form, "AdminMenu") + "=AdminMenu" ticks the AdminMenu item.
            return Uri.EscapeDataString(Regex.Match(form.Body, "name=\"([^\"]*)\" (?:checked=\"checked\" )?value=\"" + value + "\"").Groups[1].Value);
        }

        /// <summary>A tree service's answer, as the tree's context menu asks for it.</summary>
        private string Service(string service, string action, string name, CookieContainer cookies)
        {
            // Calls the service in xml mode, with the action in ActionMode and the page in
            // PageName; the caller must URL-escape name. The XML declaration is stripped so the
            // answer compares as bare markup, such as <div>Home</div> for a copy.
            return Open("/Default/Home?Page=Home&Target=~/Component/" + service + "&Mode=xml&EditAdmin=true&Preview=true&EditMode=customize&action=customize&ActionMode=" + action + "&PageName=" + name, cookies).Body
                .Replace("<?xml version=\"1.0\" encoding=\"utf-8\" ?>", "");
        }

        private string Config(string folder = Preview)
        {
            // Reads the preview config by default; Config(Live) reads the live one.
            return File.ReadAllText(site.Path2(folder + "SiteDefault.config"));
        }

        private static string Node(string xml, string element, string name)
        {
            // Returns only the opening tag of the first element whose Name or Login matches. The
            // name goes into the pattern as written, so callers pass the XML form stored in the
            // file, such as R&amp;D's team.
            return Regex.Match(xml, "<" + element + " (?:Name|Login)=\"" + name + "\"[^>]*>").Value;
        }

        /// <summary>The nodes of a rendered tree in document order: id, value, parent id.</summary>
        private static List<string[]> Nodes(string body, string tree)
        {
            // The tree's markup runs from its id attribute up to its _state field. If the tree is
            // not in the body, IndexOf gives -1 and Substring throws.
            int start = body.IndexOf("id=\"" + tree + "\"");
            string part = body.Substring(start, body.IndexOf(tree + "_state", start) - start);
            List<string[]> nodes = new List<string[]>();
            Stack<string> open = new Stack<string>();
            // A stack of open li ids, seeded with "0" as the parent of top-level nodes. Each
            // opening li takes the id on top as its parent and pushes its own id; each closing li
            // pops.
            open.Push("0");
            foreach (Match m in Regex.Matches(part, "<li data-id=\"(\\d+)\" data-value=\"([^\"]*)\"|</li>"))
                if (m.Value == "</li>")
                    open.Pop();
                else
                {
                    // For example, <li data-id="3" data-value="Home"><li data-id="4"
                    // data-value="Team"></li></li> yields [3, Home, 0] and [4, Team, 3]. Values
                    // are HTML-decoded so they compare with plain names such as Bob's.
                    nodes.Add(new[] { m.Groups[1].Value, WebUtility.HtmlDecode(m.Groups[2].Value), open.Peek() });
                    open.Push(m.Groups[1].Value);
                }
            return nodes;
        }

        private static string Id(List<string[]> nodes, string value)
        {
            // Returns the id of the first node with that value. If none matches, Find returns null
            // and the indexing throws a NullReferenceException.
            return nodes.Find(n => n[1] == value)[0];
        }

        /// <summary>The tree's posted structure after the client drops a node (with its children) and drags a
        /// childless node to be the first child of another.</summary>
        private static string Structure(List<string[]> nodes, string drop, string move, string under)
        {
            // Nodes arrive in document order, so a parent is always seen before its children.
            // Dropping a node marks its id as gone, and any node whose parent is gone is marked
            // too, so the whole subtree is dropped. The moved node is left out here and
            // re-inserted below. Kept nodes post as id.parentId.
            HashSet<string> gone = new HashSet<string>();
            List<string> parts = new List<string>();
            foreach (string[] n in nodes)
                if (n[1] == drop || gone.Contains(n[2]))
                    gone.Add(n[0]);
                else if (n[1] != move)
                    parts.Add(n[0] + "." + n[2]);
            // A null move skips the insert, so the call only drops nodes.
            if (move != null)
                parts.Insert(parts.IndexOf(Id(nodes, under) + "." + nodes.Find(n => n[1] == under)[2]) + 1, Id(nodes, move) + "." + Id(nodes, under));
            // For example: n=1.0,5.0,7.5,6.5
            return "n=" + string.Join(",", parts);
        }

        /// <summary>The fields of a tree's Save: the tree's posted changes and the image button's click.</summary>
        private static string TreeSave(string control, string state, string button)
        {
            // The whole state is escaped as one field value. The button's click is posted as .x
            // and .y coordinates, which is how a browser submits an image input.
            return control + "%24SiteTreeView=" + Uri.EscapeDataString(state) + "&" + control + "%24" + button + ".x=1&" + control + "%24" + button + ".y=1";
        }

        private void Edit(string file, string from, string to)
        {
            // Asserting the old text first makes the test fail at the edit itself if the fixture's
            // config no longer holds it. Replace changes every occurrence.
            Assert.Contains(from, File.ReadAllText(site.Path2(file)));
            File.WriteAllText(site.Path2(file), File.ReadAllText(site.Path2(file)).Replace(from, to));
        }

        // ---- one test per job ----

        [Fact]
        public void PageTreeSaveWritesOrderNestingRenamesAndDeletions()
        {
            CookieContainer cookies = site.SignIn("admin", "admin123");
            using (new Restore(site, Preview + "SiteDefault.config", Preview + "Team.config"))
            {
                // The tree will show OfferClone, which the save below renames to a name containing
                // a quote.
                Edit(Preview + "SiteDefault.config", "<Page Name=\"Offer\"", "<Page Name=\"OfferClone\"");
                List<string[]> nodes = Nodes(site.Get(Designer, cookies).Body, "SiteMapNavigator1_SiteTreeView");
                // The t= part lists id:text pairs for renamed nodes, separated by commas. The n=
                // part drops Team with its children and moves News to be About's first child.
                string state = "t=" + Id(nodes, "Portlets") + ":Gallery," + Id(nodes, "OfferClone") + ":" + Uri.EscapeDataString("Bob's offer") + "&" + Structure(nodes, "Team", "News", "About");
                Response saved = site.Submit(Designer, TreeSave("SiteMapNavigator1", state, "SaveSiteButton"), cookies);
                // Each save redirects with the tab it came from: 0 for pages, 1 for layouts, 2 for
                // users.
                Assert.Contains("TabSelect=0", saved.Location);
                string config = Config();
                Assert.Matches("<Page Name=\"About\"[^>]*>\\s*<Page Name=\"News\"", config);
                // The rename of Portlets changes only its Title and marks it Edited, while
                // OfferClone takes the new text as both Name and Title.
                Assert.Contains("Title=\"Gallery\"", Node(config, "Page", "Portlets"));
                Assert.Contains("Status=\"Edited\"", Node(config, "Page", "Portlets"));
                Assert.Contains("<Page Name=\"Bob's offer\" Title=\"Bob's offer\"", config);
                Assert.DoesNotContain("Name=\"Team\"", config);
                // Dropping a page from the tree also removes its view file.
                Assert.False(File.Exists(site.Path2(Preview + "Team.config")));
                // A page that stays keeps its Allow entries through the save.
                Assert.Matches("<Page Name=\"Members\"[^>]*>\\s*<Allow Name=\"Editor\" Action=\"Access\" />", config);
            }
        }

        [Fact]
        public void PageTreeServiceCopiesPastesDeletesAndRevertsPages()
        {
            CookieContainer cookies = site.SignIn("admin", "admin123");
            using (new Restore(site, Preview + "SiteDefault.config", Preview + "HomeClone.config", Preview + "News.config", Live + "News.config"))
            {
                // A copy answers with the page name in a div. The paste at Login then creates
                // HomeClone after Login, with a copy of Home's view file, and answers with the new
                // page's preview URL.
                Assert.Equal("<div>Home</div>", Service("PageTreeService.aspx", "copy", "Home", cookies));
                Assert.Contains("/Default/HomeClone?Preview=true", Service("PageTreeService.aspx", "paste", "Login", cookies));
                string config = Config();
                Assert.Matches("<Page Name=\"HomeClone\" Title=\"HomeClone\"[^>]* View=\"HomeClone.config\"[^>]*Status=\"Edited\"", config);
                Assert.True(config.IndexOf("<Page Name=\"HomeClone\"") > config.IndexOf("<Page Name=\"Login\""));
                Assert.Equal(File.ReadAllText(site.Path2(Preview + "Home.config")), File.ReadAllText(site.Path2(Preview + "HomeClone.config")));

                // A delete only marks the page as Deleted. The preview view file is then
                // overwritten so the revert has to restore it: the revert sets Published and
                // copies the live view file back over the preview one.
                Service("PageTreeService.aspx", "delete", "News", cookies);
                Assert.Contains("Status=\"Deleted\"", Node(Config(), "Page", "News"));
                File.WriteAllText(site.Path2(Preview + "News.config"), "<PortletManager PortletList=\"SiteDefault.config\" />");
                Assert.Contains("/Default/News?Preview=true", Service("PageTreeService.aspx", "revert", "News", cookies));
                Assert.Contains("Status=\"Published\"", Node(Config(), "Page", "News"));
                Assert.Equal(File.ReadAllText(site.Path2(Live + "News.config")), File.ReadAllText(site.Path2(Preview + "News.config")));

                // A name with & and an apostrophe is stored with &amp; and a literal quote. The
                // copy answer escapes both, using &apos; for the quote, and the request sends the
                // name URL-escaped.
                Edit(Preview + "SiteDefault.config", "<Page Name=\"Team\" ", "<Page Name=\"R&amp;D's team\" ");
                Assert.Equal("<div>R&amp;D&apos;s team</div>", Service("PageTreeService.aspx", "copy", Uri.EscapeDataString("R&D's team"), cookies));
                Service("PageTreeService.aspx", "delete", Uri.EscapeDataString("R&D's team"), cookies);
                Assert.Contains("Status=\"Deleted\"", Node(Config(), "Page", "R&amp;D's team"));
            }
        }

        [Fact]
        public void PageWizardAddsEditsAndDeletesAPage()
        {
            CookieContainer cookies = site.SignIn("admin", "admin123");
            using (new Restore(site, Preview + "SiteDefault.config", Preview + "Products.config"))
            {
                // With no copy source, the new view holds an empty PortletManager that lists
                // SiteDefault.config, and the page is placed after Home, the page the wizard was
                // opened on.
                Assert.Contains("New page has been created", Message(Send(Wizard("Home", "addpage"),
                    W + "PageKey=Products&" + W + "Title=Products&" + W + "VisibleCheckBox=on&" + W + "AllowPageCache=no&" + W + "SaveButton=Create+Page", cookies)));
                string config = Config();
                Assert.Matches("<Page Name=\"Products\" Title=\"Products\"[^>]* View=\"Products.config\"", config);
                Assert.True(config.IndexOf("<Page Name=\"Products\"") > config.IndexOf("<Page Name=\"Home\""));
                Assert.Contains("<PortletManager PortletList=\"SiteDefault.config\">", File.ReadAllText(site.Path2(Preview + "Products.config")));

                // The edit form is fetched on its own so that Box can read the Editor checkbox's
                // name from it before posting.
                Response form = Open(Wizard("Products", "editpage"), cookies);
                // VisibleCheckBox is not posted, which is how a browser sends an unchecked box, so
                // Visible becomes False. The memory cache time of 30 is stored as CacheDuration,
                // and the dates keep their posted yyyy/MM/dd form.
                Assert.Contains("Page configuration has been updated", Message(PostBack(form, W + "Title=Our+products&" + W + "PageURL=our-products&" + W + "AllowPageCache=memory&" + W + "PageCacheTime=30&" +
                    W + "EffectiveFrom=2026%2F01%2F01&" + W + "EffectiveTo=2030%2F12%2F31&" + W + "RedirectTo=%2FDefault%2FHome&" + W + "LayoutTemplateList=" + Uri.EscapeDataString(TwoColumn) + "&" +
                    Box(form, "Editor") + "=Editor&" + W + "SaveButton=Change+Page", cookies)));
                string page = Regex.Match(Config(), "<Page Name=\"Products\".*?</Page>", RegexOptions.Singleline).Value;
                foreach (string attribute in new[] { "Title=\"Our products\"", "PageURL=\"our-products\"", "Visible=\"False\"", "AllowPageCache=\"memory\"", "CacheDuration=\"30\"",
                    "EffectiveFrom=\"2026/01/01\"", "EffectiveTo=\"2030/12/31\"", "RedirectTo=\"/Default/Home\"", "LayoutTemplateURL=\"" + TwoColumn + "\"", "UpdateBy=\"admin\"", "<Allow Name=\"Editor\" Action=\"Access\" />" })
                    Assert.Contains(attribute, page);

                // A wizard delete also only marks the page as Deleted.
                Assert.Contains("Page has been deleted", Message(Send(Wizard("Products", "deletepage"), W + "SaveButton=Delete+Page", cookies)));
                Assert.Contains("Status=\"Deleted\"", Node(Config(), "Page", "Products"));

                // a page named with a quote and without PageURL, and a typed URL for a page without one
                Edit(Preview + "SiteDefault.config", "<Page Name=\"Portlets\" Title=\"Portlets\" Description=\"\" View=\"Portlets.config\" PageURL=\"portlets\" ", "<Page Name=\"Bob's\" Title=\"Portlets\" Description=\"\" View=\"Portlets.config\" ");
                Edit(Preview + "SiteDefault.config", "View=\"Team.config\" PageURL=\"team\" ", "View=\"Team.config\" ");
                form = Open(Wizard("Bob's", "editpage"), cookies);
                Assert.Contains("Page=Bob\\u0027s", form.Body);
                // With AutomaticURL on and no PageURL posted, the title, quote and space included,
                // becomes the PageURL. The success message's link HTML-encodes the quote as &#39;.
                string message = Message(PostBack(form, W + "Title=Bob%27s+page&" + W + "AutomaticURL=on&" + W + "AllowPageCache=no&" + W + "SaveButton=Change+Page", cookies));
                Assert.Contains("Page configuration has been updated", message);
                Assert.Contains("/Default/Bob&#39;s?EditAdmin=true&amp;", message);
                Assert.Contains("PageURL=\"Bob's page\"", Node(Config(), "Page", "Bob's"));
                // A typed PageURL is stored for a page that had none.
                Assert.Contains("Page configuration has been updated", Message(Send(Wizard("Team", "editpage"), W + "Title=Team&" + W + "PageURL=our-team&" + W + "AllowPageCache=no&" + W + "SaveButton=Change+Page", cookies)));
                Assert.Contains("PageURL=\"our-team\"", Node(Config(), "Page", "Team"));
            }
        }

        [Fact]
        public void StandAloneNavigatorSavesThePageTreeAndTheOldNavigatorOpensTheWizard()
        {
            CookieContainer cookies = site.SignIn("admin", "admin123");
            using (new Restore(site, Preview + "SiteDefault.config"))
            {
                Edit(Preview + "SiteDefault.config", "PageURL=\"team\" LayoutTemplateURL=\"\" Template=\"False\"", "PageURL=\"team\" LayoutTemplateURL=\"\"");
                Response navigator = Open("/Default/Home?Target=~/Component/SiteMapNavigator.aspx&Preview=true&EditAdmin=true&EditMode=customize&action=customize", cookies);
                // The stand-alone navigator's body also lists the TwoColumn layout as a node
                // value.
                Assert.Contains("data-value=\"TwoColumn\"", navigator.Body);
                // Its tree is posted under ctl02. Nothing is dropped, and Offer moves to be Home's
                // first child.
                Response saved = PostBack(navigator, TreeSave("ctl02", Structure(Nodes(navigator.Body, "ctl02_SiteTreeView"), null, "Offer", "Home"), "SaveSiteButton"), cookies);
                Assert.Contains("TabSelect=0", saved.Location);
                Assert.Matches("<Page Name=\"Home\"[^>]*>\\s*<Page Name=\"Offer\"", Config());
                // Team keeps its place under About after the save.
                Assert.Matches("<Page Name=\"About\"[^>]*>\\s*<Page Name=\"Team\"", Config());

                // The old portlet's body is HTML-decoded so its links and script can be matched as
                // plain text.
                string old = WebUtility.HtmlDecode(Open(Portlet("SiteMapNavigator", "Home", "EditAdmin=true"), cookies).Body);
                Assert.Contains(">Old offer</a>", old);
                // The edit button's wizard URL is taken from the 'src' argument in its markup, and
                // it must not carry EditMode.
                string edit = Regex.Match(old, "EditPageButton\"[^>]*?'src','([^']*)'").Groups[1].Value;
                Assert.DoesNotContain("EditMode", edit);
                // With a parentURL given, About's link reads /Default/Home?Page=About&aa=Home.
                Assert.Contains("href=\"/Default/Home?Page=About&aa=Home\"", WebUtility.HtmlDecode(Open(Portlet("SiteMapNavigator", "Home", "EditAdmin=true&parentURL=" + Uri.EscapeDataString("/Default/Home?Page=Home")), cookies).Body));
                // For an unknown page, the navigator links to the CreatePageWizard with an empty
                // Page.
                Assert.Contains("PortletName=CreatePageWizard&Page=&Instance", WebUtility.HtmlDecode(Open(Portlet("SiteMapNavigator", "Nope", "EditAdmin=true"), cookies).Body));
                // The extracted URL is relative, so it is appended to /Default/Home and posted
                // like any wizard form.
                Response changed = Send("/Default/Home" + edit, W + "Title=Home+page&" + W + "AllowPageCache=no&" + W + "SaveButton=Change+Page", cookies);
                Assert.Contains("Page configuration has been updated", Message(changed));
                Assert.Contains("Title=\"Home page\"", Node(Config(), "Page", "Home"));
            }
        }

        [Fact]
        public void LayoutTemplatesAreAddedCopiedRenamedAndRemovedInThePreview()
        {
            CookieContainer cookies = site.SignIn("admin", "admin123");
            // The layout wizard creates this folder, and the Restore below is given only the
            // config file, so the folder is deleted in finally.
            string folder = site.Path2(Preview + "LayoutTemplate/Wide");
            try
            {
                using (new Restore(site, Preview + "SiteDefault.config"))
                {
                    // A new layout starts as a copy of TwoColumn's .ascx in a folder of its own
                    // and is recorded with Status Added.
                    Assert.Contains("New Layout is created", Message(Send(Layouts("action=addpage"),
                        W + "LayoutName=Wide&" + W + "LayoutTitle=Wide+page&" + W + "Description=One+column&" + W + "CreateButton=Save", cookies)));
                    Assert.Contains("<LayoutTemplate Name=\"Wide\" Title=\"Wide page\" Description=\"One column\" URL=\"~/PortletConfig/Sites/Default_Preview/LayoutTemplate/Wide/Wide.ascx\" Status=\"Added\" />", Config());
                    Assert.Equal(File.ReadAllText(site.Path2(Preview + "LayoutTemplate/TwoColumn/TwoColumn.ascx")), File.ReadAllText(folder + "/Wide.ascx"));
                    // Adding the same name again is refused, and no second element is written.
                    Assert.Contains("already exists", Message(Send(Layouts("action=addpage"), W + "LayoutName=Wide&" + W + "LayoutTitle=Again&" + W + "CreateButton=Save", cookies)));
                    Assert.Equal(1, Regex.Matches(Config(), "<LayoutTemplate Name=\"Wide\"").Count);

                    Assert.Equal("<div>Wide</div>", Service("TemplateTreeService.aspx", "copy", "Wide", cookies));
                    // Pasting Wide creates WideClone.ascx inside Wide's own folder.
                    Service("TemplateTreeService.aspx", "paste", "Wide", cookies);
                    Assert.Contains("URL=\"~/PortletConfig/Sites/Default_Preview/LayoutTemplate/Wide/WideClone.ascx\" Status=\"Added\"", Node(Config(), "LayoutTemplate", "WideClone"));
                    Assert.True(File.Exists(folder + "/WideClone.ascx"));

                    List<string[]> nodes = Nodes(site.Get(Designer, cookies).Body, "LayoutNavigator1_SiteTreeView");
                    // Renames Wide's title and drops WideClone; a null move means no node is
                    // moved.
                    string state = "t=" + Id(nodes, "Wide") + ":" + Uri.EscapeDataString("Wide layout") + "&" + Structure(nodes, "WideClone", null, null);
                    Assert.Contains("TabSelect=1", site.Submit(Designer, TreeSave("LayoutNavigator1", state, "SaveSiteButton"), cookies).Location);
                    string config = Config();
                    Assert.Contains("Title=\"Wide layout\"", Node(config, "LayoutTemplate", "Wide"));
                    Assert.Contains("Status=\"Deleted\"", Node(config, "LayoutTemplate", "WideClone"));
                    // After the save, TwoColumn is marked Published.
                    Assert.Contains("Status=\"Published\"", Node(config, "LayoutTemplate", "TwoColumn"));

                    // A layout name with & and a quote goes through copy and delete in the same
                    // escaped forms as a page name.
                    Edit(Preview + "SiteDefault.config", "<LayoutTemplate Name=\"Wide\" ", "<LayoutTemplate Name=\"R&amp;D's wide\" ");
                    Assert.Equal("<div>R&amp;D&apos;s wide</div>", Service("TemplateTreeService.aspx", "copy", Uri.EscapeDataString("R&D's wide"), cookies));
                    Service("TemplateTreeService.aspx", "delete", Uri.EscapeDataString("R&D's wide"), cookies);
                    Assert.Contains("Status=\"Deleted\"", Node(Config(), "LayoutTemplate", "R&amp;D's wide"));
                }
            }
            finally
            {
                if (Directory.Exists(folder))
                    Directory.Delete(folder, true);
            }
        }

        [Fact]
        public void UsersAndRolesAreAddedEditedMovedAndDeletedInThePreview()
        {
            CookieContainer cookies = site.SignIn("admin", "admin123");
            using (new Restore(site, Preview + "SiteDefault.config"))
            {
                // The role form is opened first so that Box can find the AdminMenu checkbox name.
                // Ticking it adds an Edit Allow for the new role under the AdminMenu resource.
                Response roleForm = Open(Portlet(Roles, "Home", "action=addrole"), cookies);
                Assert.Contains("New useris added", Message(PostBack(roleForm, W + "RoleName=Writer&" + W + "Description=Writes+pages&" + W + "ActiveFlag=on&" + Box(roleForm, "AdminMenu") + "=AdminMenu&" + W + "ActionButton=Add", cookies)));
                // UserRoleList=Writer places the new user element inside the Writer role element.
                Assert.Contains("New useris added", Message(Send(Portlet(Users, "Home", "action=adduser"),
                    W + "Login=wendy&" + W + "Password=wendy123&" + W + "Password2=wendy123&" + W + "Mail=wendy%40localhost&" + W + "UserRoleList=Writer&" + W + "ActiveFlag=on&" + W + "ActionButton=Add", cookies)));
                string config = Config();
                Assert.Contains("<Role Name=\"Writer\" Description=\"Writes pages\" Active=\"true\">", config);
                // The stored password is SecurityHelper.GenerateHash of the plain text, so the
                // expected value is computed the same way and regex-escaped.
                Assert.Matches("<Role Name=\"Writer\"[^>]*>\\s*<User Login=\"wendy\" Password=\"" + Regex.Escape(SecurityHelper.GenerateHash("wendy123")) + "\" Mail=\"wendy@localhost\" Role=\"Writer\" Active=\"true\" />", config);
                Assert.Matches("<Resource Name=\"AdminMenu\"[^>]*>(\\s*<Allow [^>]*/>)*\\s*<Allow Name=\"Writer\" Action=\"Edit\" />", config);

                // ActiveFlag is not posted, so Active becomes false. Changing UserRoleList to
                // Editor moves the user element under the Editor role.
                Assert.Contains("User is updated", Message(Send(Portlet(Users, "Home", "action=edituser&login=wendy"), W + "Password=secret1&" + W + "Mail=w%40example.org&" + W + "UserRoleList=Editor&" +
                    W + "HtmlEditorList=" + Uri.EscapeDataString("~/Component/CKEditor.aspx") + "&" + W + "DefaultEditMode=layouttable&" + W + "ActionButton=Update", cookies)));
                string wendy = Node(Config(), "User", "wendy");
                foreach (string attribute in new[] { "Password=\"" + SecurityHelper.GenerateHash("secret1") + "\"", "Mail=\"w@example.org\"", "Role=\"Editor\"", "Active=\"false\"",
                    "HTMLEditor=\"~/Component/CKEditor.aspx\"", "DefaultEditorMode=\"layouttable\"" })
                    Assert.Contains(attribute, wendy);
                Assert.Contains("<User Login=\"wendy\"", Regex.Match(Config(), "<Role Name=\"Editor\".*?</Role>", RegexOptions.Singleline).Value);

                Edit(Preview + "SiteDefault.config", "<User Login=\"editor\"", "<User Login=\"ed's\"");
                string designer = site.Get(Designer, cookies).Body;
                Assert.Contains("login=ed\\u0027s", designer);
                List<string[]> nodes = Nodes(designer, "UserListNavigator_SiteTreeView");
                // Moving wendy under Writer in the user tree rewrites both the element's place and
                // its Role attribute.
                Assert.Contains("TabSelect=2", site.Submit(Designer, TreeSave("UserListNavigator", Structure(nodes, null, "wendy", "Writer"), "SaveUserButton"), cookies).Location);
                Assert.Matches("<Role Name=\"Writer\"[^>]*>\\s*<User Login=\"wendy\"[^>]*Role=\"Writer\"", Config());
                Assert.Matches("<Role Name=\"Editor\"[^>]*>\\s*<User Login=\"ed's\"", Config());

                // Deleting a user or a role removes the element outright, unlike pages and
                // layouts, which stay marked Deleted.
                Assert.Contains("User is deleted", Message(Send(Portlet(Users, "Home", "action=edituser&login=wendy"), W + "DeleteButton=Delete", cookies)));
                Assert.Contains("Roleser is deleted", Message(Send(Portlet(Roles, "Home", "action=editrole&RoleName=Writer"), W + "DeleteButton=Delete", cookies)));
                Assert.DoesNotContain("wendy", Config());
                Assert.DoesNotContain("Writer", Config());
            }
        }

        // ---- the rules those jobs rest on ----

        [Fact]
        public void NewPageCopiesAChosenPageATemplatePageOrASharedTemplateAndAnExistingFileIsRefused()
        {
            CookieContainer cookies = site.SignIn("admin", "admin123");
            using (new Restore(site, Preview + "SiteDefault.config", Preview + "Copied.config", Preview + "Derived.config", Preview + "Shared.config"))
            {
                // Marking About as a template page is what lets PageTemplateList=About select it
                // below.
                Edit(Preview + "SiteDefault.config", "View=\"About.config\" PageURL=\"about\" LayoutTemplateURL=\"" + TwoColumn + "\" Template=\"False\"",
                    "View=\"About.config\" PageURL=\"about\" LayoutTemplateURL=\"" + TwoColumn + "\" Template=\"True\"");
                // The shared fields end with PageKey=, so each call appends the page name and then
                // its source field.
                string add = W + "AllowPageCache=no&" + W + "SaveButton=Create+Page&" + W + "Title=New&" + W + "PageKey=";

                // copyPageFrom copies the chosen page's view file unchanged.
                Assert.Contains("New page has been created", Message(Send(Wizard("Home", "addpage"), add + "Copied&" + W + "copyPageFrom=Team", cookies)));
                Assert.Equal(File.ReadAllText(site.Path2(Preview + "Team.config")), File.ReadAllText(site.Path2(Preview + "Copied.config")));

                // A page built from a template page gets About's portlets with their content, and
                // the counts must match, so every portlet carries ReferPage="About".
                Assert.Contains("New page has been created", Message(Send(Wizard("Home", "addpage"), add + "Derived&" + W + "PageTemplateList=About", cookies)));
                string derived = File.ReadAllText(site.Path2(Preview + "Derived.config"));
                Assert.Contains("InnerHTML=\"&lt;p&gt;About this portal", derived);
                Assert.Equal(Regex.Matches(derived, "<Portlet ").Count, Regex.Matches(derived, "ReferPage=\"About\"").Count);

                // A shared template is copied from the PageTemplate folder unchanged.
                Assert.Contains("New page has been created", Message(Send(Wizard("Home", "addpage"), add + "Shared&" + W + "ShareTemplateList=" + Uri.EscapeDataString("~/PageTemplate/Article.config"), cookies)));
                Assert.Equal(File.ReadAllText(site.Path2("PageTemplate/Article.config")), File.ReadAllText(site.Path2(Preview + "Shared.config")));

                string before = Config();
                // The name News already has a view file, so the request is refused and the config
                // is left exactly as it was.
                Assert.Contains("Same File exists", Message(Send(Wizard("Home", "addpage"), add + "News", cookies)));
                Assert.Equal(before, Config());
            }
        }

        [Fact]
        public void SharedPageTemplatesAreSavedFromAPageAndDeletedFromTheList()
        {
            CookieContainer cookies = site.SignIn("admin", "admin123");
            using (new Restore(site, "PageTemplate/HomeCopy.config"))
            {
                // Saving a template copies the page's view into PageTemplate, and saving again
                // under the same name is refused.
                string save = W + "TemplateName=HomeCopy&" + W + "AllowPageCache=no&" + W + "SaveTemplateButton=Save+template";
                Assert.Equal("Page template has been saved !", Message(Send(Wizard("Home", "editpage"), save, cookies)));
                Assert.Equal(File.ReadAllText(site.Path2(Preview + "Home.config")), File.ReadAllText(site.Path2("PageTemplate/HomeCopy.config")));
                Assert.Equal("Page template already exist !", Message(Send(Wizard("Home", "editpage"), save, cookies)));

                string chosen = W + "AllowPageCache=no&" + W + "ShareTemplateList=" + Uri.EscapeDataString("~/PageTemplate/HomeCopy.config");
                // Posting __EVENTTARGET selects the template as the list's own post-back would.
                // The delete button is then posted from that response's form with the same choice.
                Response selected = Send(Wizard("Home", "addpage"), "__EVENTTARGET=" + W + "ShareTemplateList&" + chosen, cookies);
                Assert.Equal("HomeCopy.config is deleted !", Message(PostBack(selected, "__EVENTTARGET=" + W + "DeleteTemplateButton&" + chosen, cookies)));
                Assert.False(File.Exists(site.Path2("PageTemplate/HomeCopy.config")));
            }
        }

        [Fact]
        public void PagesRolesAndUsersMarkedNotToBeDeletedKeepTheirDeleteClosed()
        {
            CookieContainer cookies = site.SignIn("admin", "admin123");
            using (new Restore(site, Preview + "SiteDefault.config"))
            {
                // With AllowDelete false, the delete service answers with an empty CDATA div and
                // leaves the page's node unchanged, and the wizard renders its Delete Page button
                // disabled.
                Edit(Preview + "SiteDefault.config", "<Page Name=\"News\" ", "<Page Name=\"News\" AllowDelete=\"false\" ");
                string news = Node(Config(), "Page", "News");
                Assert.Equal("<div><![CDATA[]]></div>", Service("PageTreeService.aspx", "delete", "News", cookies));
                Assert.Equal(news, Node(Config(), "Page", "News"));
                Assert.Matches("<input type=\"submit\" name=\"ctl02\\$ctl03\\$SaveButton\" value=\"Delete Page\"[^>]*disabled=\"disabled\"", Open(Wizard("News", "deletepage"), cookies).Body);

                // The Admin role and the admin user show no delete button, while the Editor role
                // and the editor user do.
                Assert.DoesNotContain("DeleteButton", Open(Portlet(Roles, "Home", "action=editrole&RoleName=Admin"), cookies).Body);
                Assert.Contains("DeleteButton", Open(Portlet(Roles, "Home", "action=editrole&RoleName=Editor"), cookies).Body);
                Assert.DoesNotContain("DeleteButton", Open(Portlet(Users, "Home", "action=edituser&login=admin"), cookies).Body);
                Assert.Contains("DeleteButton", Open(Portlet(Users, "Home", "action=edituser&login=editor"), cookies).Body);
            }
        }

        [Fact]
        public void WizardShowsTheLayoutsPreviewImageAndLinksAChosenTemplatePageForEditing()
        {
            CookieContainer cookies = site.SignIn("admin", "admin123");
            using (new Restore(site, Preview + "SiteDefault.config"))
            {
                // The wizard's layoutIcon image takes its source from the layout's previewURL
                // attribute.
                Edit(Preview + "SiteDefault.config", "<LayoutTemplate Name=\"TwoColumn\" ", "<LayoutTemplate Name=\"TwoColumn\" previewURL=\"~/Images/Site.png\" ");
                Edit(Preview + "SiteDefault.config", "View=\"About.config\" PageURL=\"about\" LayoutTemplateURL=\"" + TwoColumn + "\" Template=\"False\"",
                    "View=\"About.config\" PageURL=\"about\" LayoutTemplateURL=\"" + TwoColumn + "\" Template=\"True\"");
                Response form = Open(Wizard("Home", "addpage"), cookies);
                Assert.Matches("<img id=\"ctl02_ctl03_layoutIcon\"[^>]* src=\"[^\"]*Images/Site.png\"", form.Body);

                // Choosing a template page by post-back adds an edit link to that page, ending in
                // &Page=About.
                Response chosen = PostBack(form, "__EVENTTARGET=" + W + "PageTemplateList&" + W + "PageTemplateList=About&" + W + "AllowPageCache=no", cookies);
                string link = WebUtility.HtmlDecode(Regex.Match(chosen.Body, "<a id=\"ctl02_ctl03_PageEditink\" href=\"([^\"]*)\"").Groups[1].Value);
                Assert.Contains("Action=editpage", link);
                Assert.EndsWith("&Page=About", link);
            }
        }

        [Fact]
        public void LayoutWizardFillsItsFormToEditAndDeleteATemplate()
        {
            CookieContainer cookies = site.SignIn("admin", "admin123");
            string folder = site.Path2(Preview + "LayoutTemplate/Wide");
            try
            {
                // This Restore is also given the LayoutTemplate folder.
                using (new Restore(site, Preview + "SiteDefault.config", Preview + "LayoutTemplate"))
                {
                    Send(Layouts("action=addpage"), W + "LayoutName=Wide&" + W + "LayoutTitle=Wide&" + W + "Description=One+column&" + W + "CreateButton=Save", cookies);
                    Response form = Open(Layouts("action=editpage&LayoutName=Wide"), cookies);
                    // The edit form is filled from the stored element, and LayoutName is rendered
                    // disabled.
                    Assert.Contains("value=\"Wide\" name=\"ctl02$ctl03$LayoutName\" disabled=\"disabled\"", form.Body);
                    Assert.Contains("value=\"~/PortletConfig/Sites/Default_Preview/LayoutTemplate/Wide/Wide.ascx\" name=\"ctl02$ctl03$URL\"", form.Body);
                    Assert.Contains("value=\"One column\" name=\"ctl02$ctl03$Description\"", form.Body);
                    Assert.Contains("value=\"Wide\" name=\"ctl02$ctl03$LayoutTitle\"", form.Body);
                    // An update changes the title and description and marks the layout Edited.
                    Assert.Contains("Layout template is updated", Message(PostBack(form, W + "LayoutTitle=Wide+layout&" + W + "Description=Single+column&" + W + "CreateButton=Save", cookies)));
                    Assert.Contains("Title=\"Wide layout\" Description=\"Single column\" URL=\"~/PortletConfig/Sites/Default_Preview/LayoutTemplate/Wide/Wide.ascx\" Status=\"Edited\"", Node(Config(), "LayoutTemplate", "Wide"));

                    // A delete marks the element Deleted and removes its .ascx. The element stays,
                    // so adding the name again is still refused.
                    Assert.Contains("Layout template is deleted", Message(Send(Layouts("action=deletepage&LayoutName=Wide"), W + "CreateButton=Save", cookies)));
                    Assert.Contains("Status=\"Deleted\"", Node(Config(), "LayoutTemplate", "Wide"));
                    Assert.False(File.Exists(folder + "/Wide.ascx"));
                    Assert.Contains("already exists", Message(Send(Layouts("action=addpage"), W + "LayoutName=Wide&" + W + "LayoutTitle=Wide&" + W + "CreateButton=Save", cookies)));
                    Assert.Equal(1, Regex.Matches(Config(), "<LayoutTemplate Name=\"Wide\"").Count);

                    // A layout name with a quote is posted URL-escaped both when it is added and
                    // when it is looked up for editing.
                    Send(Layouts("action=addpage"), W + "LayoutName=Ann%27s&" + W + "LayoutTitle=Ann&" + W + "CreateButton=Save", cookies);
                    Assert.Contains("Layout template is updated", Message(Send(Layouts("action=editpage&LayoutName=Ann%27s"), W + "LayoutTitle=Ann+layout&" + W + "CreateButton=Save", cookies)));
                    Assert.Contains("Title=\"Ann layout\"", Node(Config(), "LayoutTemplate", "Ann's"));
                }
            }
            finally
            {
                if (Directory.Exists(folder))
                    Directory.Delete(folder, true);
            }
        }

        [Fact]
        public void RoleRenameReachesItsUsersAndEveryAllowAndReservedOrTakenNamesAreRefused()
        {
            CookieContainer cookies = site.SignIn("admin", "admin123");
            using (new Restore(site, Preview + "SiteDefault.config"))
            {
                Response form = Open(Portlet(Roles, "Home", "action=editrole&RoleName=Editor"), cookies);
                // Renaming a role rewrites its users' Role attributes and every Allow that names
                // it, so no quoted "Editor" remains. ActiveFlag is not posted, so Active becomes
                // false.
                Assert.Contains("Role is updated", Message(PostBack(form, W + "RoleName=Author&" + W + "Description=Writes+articles&" + Box(form, "AdminMenu") + "=AdminMenu&" + W + "ActionButton=Update", cookies)));
                string config = Config();
                Assert.Contains("<Role Name=\"Author\" Description=\"Writes articles\" Active=\"false\"", config);
                Assert.Contains("Role=\"Author\"", Node(config, "User", "editor"));
                Assert.Matches("<Page Name=\"Members\"[^>]*>\\s*<Allow Name=\"Author\" Action=\"Access\" />", config);
                Assert.Matches("<Resource Name=\"AdminMenu\"[^>]*>(\\s*<Allow [^>]*/>)*\\s*<Allow Name=\"Author\" Action=\"Edit\" />", config);
                Assert.DoesNotContain("\"Editor\"", config);

                // Owner is refused as a new role name with its own message, and Admin is refused
                // as a name already taken; neither request changes the config.
                Assert.Equal("Please select new role name ", Message(Send(Portlet(Roles, "Home", "action=addrole"), W + "RoleName=Owner&" + W + "ActionButton=Add", cookies)));
                Assert.Equal("Role already existes , please input new one !", Message(Send(Portlet(Roles, "Home", "action=addrole"), W + "RoleName=Admin&" + W + "ActionButton=Add", cookies)));
                Assert.Equal(config, Config());

                // Once Active is removed by hand, an update writes AllowDelete="true" before
                // Active.
                Edit(Preview + "SiteDefault.config", "Description=\"Writes articles\" Active=\"false\"", "Description=\"Writes articles\"");
                Assert.Contains("Role is updated", Message(Send(Portlet(Roles, "Home", "action=editrole&RoleName=Author"), W + "RoleName=Author%27s+team&" + W + "Description=Writes&" + W + "ActiveFlag=on&" + W + "ActionButton=Update", cookies)));
                Assert.Contains("Description=\"Writes\" AllowDelete=\"true\" Active=\"true\"", Node(Config(), "Role", "Author's team"));
                // The edit form HTML-encodes the quote in the role name as &#39;.
                Assert.Contains("value=\"Author&#39;s team\"", Open(Portlet(Roles, "Home", "action=editrole&RoleName=Author%27s+team"), cookies).Body);
                Assert.Equal("Role already existes , please input new one !", Message(Send(Portlet(Roles, "Home", "action=addrole"), W + "RoleName=Author%27s+team&" + W + "ActionButton=Add", cookies)));
            }
        }

        [Fact]
        public void UserFormRefusesTakenLoginsAndUnequalPasswordsAndANewPasswordReachesTheLiveSite()
        {
            CookieContainer cookies = site.SignIn("admin", "admin123");
            using (new Restore(site, Preview + "SiteDefault.config", Live + "SiteDefault.config"))
            {
                string add = W + "Password=abc&" + W + "Mail=&" + W + "UserRoleList=Editor&" + W + "ActionButton=Add&" + W + "Login=";
                // A taken login and unequal passwords are each refused with their own message, and
                // neither adds the user.
                Assert.Equal("Login already existes , please input new one !", Message(Send(Portlet(Users, "Home", "action=adduser"), add + "editor&" + W + "Password2=abc", cookies)));
                Assert.Equal("Password doesnot match", Message(Send(Portlet(Users, "Home", "action=adduser"), add + "newbie&" + W + "Password2=abd", cookies)));
                Assert.DoesNotContain("newbie", Config());

                Assert.Contains("User is updated", Message(Send(Portlet(Users, "Home", "action=edituser&login=editor"),
                    W + "Password=changed1&" + W + "Mail=editor%40localhost&" + W + "UserRoleList=Editor&" + W + "ActiveFlag=on&" + W + "ActionButton=Update", cookies)));
                // The new password's hash must appear in both the preview and the live config.
                string hash = "Password=\"" + SecurityHelper.GenerateHash("changed1") + "\"";
                Assert.Contains(hash, Node(Config(), "User", "editor"));
                Assert.Contains(hash, Node(Config(Live), "User", "editor"));
            }
        }
    }
}
