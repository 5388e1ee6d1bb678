/*
 * Runs the portal site as a real process for integration tests and gives the tests an HTTP client
 * for it. The constructor finds the project folder and copies web/ to a fresh temp folder. It
 * picks a loopback port, writes that port into the copy's .config and .xml files, launches
 * start.sh with PORT, WEB_ROOT and APP_PATH, then polls ErrorPage.aspx until the site answers.
 * Get, Post, Submit and PostBack all go through Send, and SignIn builds on Submit. Dispose stops
 * the host and deletes the copy, while Restore snapshots paths inside that copy so a test can undo
 * its own file changes.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading;
using Xunit;

namespace Portal.Tests
{
    /// <summary>Starts the site with start.sh over a temporary copy of web/ on a free port.</summary>
    public class SiteFixture : IDisposable
    {
        /// <summary>
        /// Folder holding Portal.csproj, found by walking up from the test binaries' folder;
        /// start.sh and web/ are read from here.
        /// </summary>
        public readonly string Root;
        /// <summary>
        /// Temp copy of web/ that the host serves and the tests read and modify; a GUID in its name
        /// keeps each fixture's copy apart.
        /// </summary>
        public readonly string WebRoot;
        /// <summary>
        /// Scheme, loopback address and chosen port with no trailing slash, so every request path
        /// must begin with '/'.
        /// </summary>
        public readonly string BaseUrl;
        private readonly Process host;

        public SiteFixture() : this("/")
        {
        }

        /// <summary>
        /// appPath is the application's virtual path, "/" by default and "/portal" for
        /// VirtualDirectoryFixture; it is passed as APP_PATH and prefixes the readiness probe.
        /// </summary>
        protected SiteFixture(string appPath)
        {
            Root = AppDomain.CurrentDomain.BaseDirectory;
            // TrimEnd('/') drops the trailing separator of BaseDirectory, so GetDirectoryName
            // yields the parent rather than the same folder; if no Portal.csproj exists up to the
            // root, GetDirectoryName returns null and Path.Combine throws.
            while (!File.Exists(Path.Combine(Root, "Portal.csproj")))
                Root = Path.GetDirectoryName(Root.TrimEnd('/'));
            WebRoot = Path.Combine(Path.GetTempPath(), "portal-test-" + Guid.NewGuid().ToString("N"));
            Run("cp", "-r " + Path.Combine(Root, "web") + " " + WebRoot);
            // Binding to port 0 lets the OS pick a free port, and the listener is stopped at once
            // so the host can bind that port itself.
            TcpListener listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            int port = ((IPEndPoint)listener.LocalEndpoint).Port;
            listener.Stop();
            BaseUrl = "http://127.0.0.1:" + port;
            foreach (string file in Directory.GetFiles(WebRoot, "*.*", SearchOption.AllDirectories))
                if (file.EndsWith(".config") || file.EndsWith(".xml"))
                    File.WriteAllText(file, File.ReadAllText(file).Replace("http://127.0.0.1:8080", BaseUrl));

            // UseShellExecute must be false for the EnvironmentVariables below to reach the child
            // process.
            ProcessStartInfo info = new ProcessStartInfo("bash", Path.Combine(Root, "start.sh")) { UseShellExecute = false };
            info.EnvironmentVariables["PORT"] = port.ToString();
            info.EnvironmentVariables["WEB_ROOT"] = WebRoot;
            info.EnvironmentVariables["APP_PATH"] = appPath;
            host = Process.Start(info);
            // Up to 240 tries with 500 ms pauses, about two minutes on top of each request's own
            // timeout; WebException, raised here only when no response arrives, is swallowed and
            // retried.
            for (int i = 0; i < 240; i++)
            {
                try
                {
                    // Any status below 500 counts as ready. With appPath "/portal" the probe is
                    // /portal/ErrorPage.aspx; with "/" TrimEnd leaves "", so it is
                    // /ErrorPage.aspx.
                    if (Get(appPath.TrimEnd('/') + "/ErrorPage.aspx").Status < 500)
                        return;
                }
                catch (WebException) { }
                Thread.Sleep(500);
            }
            throw new Exception("the site did not start");
        }

        /// <summary>
        /// Blocks until the program exits and ignores its exit code; used for cp, mv, rm and kill.
        /// </summary>
        public static void Run(string file, string args)
        {
            using (Process p = Process.Start(new ProcessStartInfo(file, args) { UseShellExecute = false }))
                p.WaitForExit();
        }

        public string Path2(string relative)
        {
            // For example, "PortletConfig/Sites/Default" maps to
            // WebRoot/PortletConfig/Sites/Default.
            return Path.Combine(WebRoot, relative);
        }

        public Response Get(string path, CookieContainer cookies = null, string referer = null)
        {
            return Send("GET", path, null, cookies, referer);
        }

        public Response Post(string path, string form, CookieContainer cookies = null, string referer = null)
        {
            return Send("POST", path, form, cookies, referer);
        }

        /// <summary>Posts the form of the page at path back with its hidden fields and the given ones.</summary>
        public Response Submit(string path, string fields, CookieContainer cookies = null, string referer = null)
        {
            // Both requests share the cookies, so a session started by the GET carries into the
            // POST.
            return PostBack(Get(path, cookies, referer), path, fields, cookies, referer);
        }

        /// <summary>Posts a fetched page's form back with its hidden fields and the given ones; its action is resolved against path.</summary>
        public Response PostBack(Response page, string path, string fields, CookieContainer cookies = null, string referer = null)
        {
            string hidden = "";
            // A hidden field is skipped when "name=" already occurs anywhere in fields, so caller
            // values win. Kept values are HTML-decoded from the markup and then URL-escaped for
            // the body.
            foreach (Match m in HiddenFields(page.Body))
                if (!fields.Contains(m.Groups[1].Value + "="))
                    hidden += m.Groups[1].Value + "=" + Uri.EscapeDataString(WebUtility.HtmlDecode(m.Groups[2].Value)) + "&";
            // Takes the first form tag's action; with no match the group is empty, and resolving
            // "" against the page URL posts back to path itself.
            string action = WebUtility.HtmlDecode(Regex.Match(page.Body, "<form[^>]* action=\"([^\"]*)\"").Groups[1].Value);
            // Resolves a relative action against BaseUrl + path the way a browser does and keeps
            // only the path and query for Send.
            return Post(new Uri(new Uri(BaseUrl + path), action).PathAndQuery, hidden + fields, cookies, referer);
        }

        /// <summary>The ASP.NET hidden fields (__VIEWSTATE and the like) of a page: name in group 1, value in group 2.</summary>
        public static MatchCollection HiddenFields(string body)
        {
            // Matches only inputs whose attributes appear in exactly this order and whose name is
            // two underscores plus capitals, e.g. __VIEWSTATE or __EVENTVALIDATION.
            return Regex.Matches(body, "<input type=\"hidden\" name=\"(__[A-Z]+)\" id=\"[^\"]*\" value=\"([^\"]*)\"");
        }

        /// <summary>Signs in on the Login page's UserLogin control and returns the session's cookies.</summary>
        public CookieContainer SignIn(string login, string password, CookieContainer cookies = null)
        {
            // A caller's container is reused so the sign-in cookie lands where its later requests
            // will look.
            cookies = cookies ?? new CookieContainer();
            // Field names carry the ctl02$ prefix, encoded as %24; login and password are appended
            // without escaping.
            Response r = Submit("/Default?Page=Login&Target=~/ControlContainer.aspx&Control=~/CommonControl/NavigationControl/UserLogin.ascx&PortletName=Login&Instance=1",
                "ctl02%24UserID=" + login + "&ctl02%24Password=" + password + "&ctl02%24LoginButton=Login", cookies);
            LastSignIn = r.Body;
            return cookies;
        }

        /// <summary>
        /// Body of the latest SignIn response, overwritten by each call and shared by all tests on
        /// this fixture.
        /// </summary>
        public string LastSignIn;

        /// <summary>
        /// Redirects are not followed, so 3xx answers come back with Location set; without a
        /// container a new empty one is used, so such requests carry no session.
        /// </summary>
        public Response Send(string method, string path, string form, CookieContainer cookies, string referer)
        {
            HttpWebRequest request = (HttpWebRequest)WebRequest.Create(BaseUrl + path);
            request.Method = method;
            request.AllowAutoRedirect = false;
            request.Timeout = 120000;
            request.CookieContainer = cookies ?? new CookieContainer();
            request.UserAgent = "Mozilla/5.0 (X11; Linux x86_64) Chrome/120.0 Safari/537.36";
            if (referer != null)
                request.Referer = referer.StartsWith("http") ? referer : BaseUrl + referer;
            if (form != null)
            {
                // Form strings are expected to be URL-encoded already and are sent as UTF-8 bytes
                // with an explicit length.
                byte[] body = Encoding.UTF8.GetBytes(form);
                request.ContentType = "application/x-www-form-urlencoded";
                request.ContentLength = body.Length;
                using (Stream s = request.GetRequestStream())
                    s.Write(body, 0, body.Length);
            }
            HttpWebResponse response;
            try
            {
                response = (HttpWebResponse)request.GetResponse();
            }
            catch (WebException e)
            {
                // HTTP error statuses raise WebException with a Response, which is returned like a
                // success so tests can check 4xx and 5xx bodies; failures with no response are
                // rethrown.
                if (e.Response == null)
                    throw;
                response = (HttpWebResponse)e.Response;
            }
            // The body is read fully before the response is disposed, so the returned object holds
            // no open stream.
            using (response)
            using (StreamReader reader = new StreamReader(response.GetResponseStream()))
                return new Response
                {
                    Status = (int)response.StatusCode,
                    Location = response.Headers["Location"],
                    ContentType = response.ContentType,
                    Body = reader.ReadToEnd()
                };
        }

        public void Dispose()
        {
            // SIGTERM goes to the bash process that ran start.sh; the ten-second wait's result is
            // not checked before the copy is deleted.
            Run("kill", "-TERM " + host.Id);
            host.WaitForExit(10000);
            Run("rm", "-rf " + WebRoot);
        }
    }

    /// <summary>
    /// Result of Send: numeric status, Location header (null when absent), content type and the
    /// whole body as text.
    /// </summary>
    public class Response
    {
        public int Status;
        public string Location;
        public string ContentType;
        public string Body;
    }

    /// <summary>Keeps copies of files and folders of the test site and puts them back (or removes what was absent).</summary>
    public sealed class Restore : IDisposable
    {
        /// <summary>
        /// Maps each watched absolute path to a temp snapshot path; the mapping is recorded even
        /// when nothing was copied, and the missing snapshot then marks the item as absent.
        /// </summary>
        private readonly Dictionary<string, string> copies = new Dictionary<string, string>();

        public Restore(SiteFixture site, params string[] relatives)
        {
            foreach (string relative in relatives)
            {
                string path = site.Path2(relative.TrimEnd('/'));
                string copy = Path.Combine(Path.GetTempPath(), "site-restore-" + Guid.NewGuid().ToString("N"));
                // cp -a copies folders recursively and keeps modes and times; a missing path is
                // not copied, so Dispose will just delete whatever the test created there.
                if (File.Exists(path) || Directory.Exists(path))
                    SiteFixture.Run("cp", "-a " + path + " " + copy);
                // A relative listed twice keeps only the later snapshot path.
                copies[path] = copy;
            }
        }

        public void Dispose()
        {
            foreach (KeyValuePair<string, string> item in copies)
            {
                // The current state is deleted first, so mv puts the snapshot at the path itself
                // and not inside a folder that still exists there.
                SiteFixture.Run("rm", "-rf " + item.Key);
                if (File.Exists(item.Value) || Directory.Exists(item.Value))
                    SiteFixture.Run("mv", item.Value + " " + item.Key);
            }
        }
    }

    public class VirtualDirectoryFixture : SiteFixture
    {
        public VirtualDirectoryFixture() : base("/portal")
        {
        }
    }

    /// <summary>
    /// Tests in the "site" collection share one SiteFixture instance, so one host serves them all
    /// and xUnit runs them one after another.
    /// </summary>
    [CollectionDefinition("site")]
    public class SiteCollection : ICollectionFixture<SiteFixture>
    {
    }
}
