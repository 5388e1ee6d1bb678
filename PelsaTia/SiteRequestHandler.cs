/*
 * HTTP handler that maps a site request to a portal page. It resolves the site name, looks up that
 * site's configuration file in app settings, and picks a page and its view configuration. It then
 * rewrites the request to the target page with a rebuilt query string and executes it, with
 * preserveForm true so that page sees the rewritten values. GetViewFromPageURL and
 * GetViewConfigURL read the site configuration XML, update the page name by reference and store
 * any LayoutTemplateURL in pagelayoutTemplate, which ProcessRequest reads afterwards. Any
 * exception in ProcessRequest is written as an HTML-encoded message followed by the query string
 * built so far.
 */
using System;
using System.Web;
using System.IO;
using System.Xml;
using System.Configuration;

namespace PelsaTia
{
	public class SiteRequestHandler :IHttpHandler, System.Web.SessionState.IRequiresSessionState
	{
        #region IHttpHandler Members
        /// <summary>
        /// False makes ASP.NET create a new handler for each request, so the pagelayoutTemplate
        /// field never carries over between requests.
        /// </summary>
        public bool IsReusable
		{
                       get{return false;}
		}        
        public void ProcessRequest(HttpContext context)
        {            
            string rawUrl;
            string redirectURL="";
            string siteRequestURL = "";
            string strSitePath,siteName;
            string targetPage = "";
            string newQueryString="";
            string preViewViewConfig = "";
            string viewConfigURL = "";
            string pageName="";
            try
            {
               
                rawUrl = context.Request.RawUrl;
                //get site name
                if (context.Request["SiteName"] == null || context.Request["SiteName"].ToString()=="")
                {
                    //set redirect URL
                    if (rawUrl.IndexOf(".site") >= 0)
                    {
                        // Example: "/portal/demo.site/home?x=1" keeps "/portal/demo.site", so
                        // siteName becomes "demo.site". Without ".site" the query is cut off and
                        // the last path segment is used.
                        siteRequestURL = rawUrl.Substring(0, rawUrl.IndexOf(".site") + 5);
                    }
                    else if(rawUrl.IndexOf("?") >= 0)
                        siteRequestURL = rawUrl.Substring(0, rawUrl.IndexOf("?"));
                    else
                        siteRequestURL = rawUrl;
                    siteName = siteRequestURL.Substring(siteRequestURL.LastIndexOf("/") + 1);
                    // A URL ending in "/" yields an empty name and ends the response.
                    if (siteName == null || siteName.Length == 0) context.Response.End();
                    // The app setting keyed by the site name, e.g. "demo.site", holds the virtual
                    // path of the site configuration.
                    strSitePath = ConfigurationManager.AppSettings[siteName];
                }
                else
                {
                    siteName = context.Request["SiteName"].ToString();
                    strSitePath = ConfigurationManager.AppSettings[siteName];
                }
                if (strSitePath == null)
                {
                    // A site name with no app setting redirects to the error page.
                    context.Response.Redirect("~/ErrorPage.aspx");
                }
                // Keeps the directory part with its trailing slash: "~/Sites/demo/site.config"
                // gives "~/Sites/demo/". View paths from the configuration are relative to it.
                string fileRoot = strSitePath.Substring(0,strSitePath.LastIndexOf("/")+1);
                //target page setting
                if (context.Request["Target"] != null && context.Request["Target"].ToString() != "")
                {
                    targetPage = context.Request["Target"].ToString();                
                }
                else
                    targetPage = "PortalStart.aspx";
                newQueryString = "SiteKey=" + strSitePath+"&SiteRootURL="+fileRoot;
                // SiteName is forwarded without ".site", e.g. "demo".
                newQueryString = newQueryString + "&SiteName=" + siteName.Replace(".site", "");
                if (context.Request["SiteURL"] != null && context.Request["SiteURL"].ToString() !="")
                    newQueryString = newQueryString + "&SiteURL=" + context.Request["SiteURL"];
                else {
                    // Without a SiteURL parameter, the request path minus its query string is
                    // forwarded.
                    if (rawUrl.IndexOf("?") >= 0)
                        siteRequestURL = rawUrl.Substring(0, rawUrl.IndexOf("?"));
                    else
                        siteRequestURL = rawUrl;
                    newQueryString = newQueryString + "&SiteURL=" + siteRequestURL;
                }
                //parameter passDown
                if (context.Request["Page"] != null && context.Request["Page"].ToString() != "")
                {
                    pageName = context.Request["Page"].ToString();
                    
                }
                string pageURL;
                if (context.Request.PathInfo.Length == 0)
                {
                    pageURL = "";
                }
                else
                {
                    // PathInfo "/home" gives "home", which is matched against the PageURL
                    // attribute.
                    pageURL = context.Request.PathInfo.Substring(1);
                }
                if (pageURL != "")
                    viewConfigURL = fileRoot + GetViewFromPageURL(context.Server.MapPath(strSitePath), pageURL, ref pageName);
                // Fallback when no PageURL matched: GetViewFromPageURL returned "", so
                // viewConfigURL equals fileRoot, and the page is then chosen by name or as the
                // first Page element.
                if (viewConfigURL == "" || viewConfigURL == fileRoot)
                    viewConfigURL = fileRoot + GetViewConfigURL(context.Server.MapPath(strSitePath), ref pageName);
                
                // With fileRoot "~/Sites/demo/" and page "home" this gives
                // "~/Sites/demo/home_Preview.config"; it follows both lookups so pageName is
                // final.
                preViewViewConfig = GetPreviewView(fileRoot,pageName);
                string activeConfigURL="";
                // An absent PageConfigURL selects the saved view and a non-empty one selects the
                // preview; a present but empty value leaves ViewConfig empty.
                if (context.Request["PageConfigURL"] == null)
                {
                    activeConfigURL = viewConfigURL;
                }
                else
                    if (context.Request["PageConfigURL"] != null && context.Request["PageConfigURL"].ToString() != "")
                    {
                        activeConfigURL = preViewViewConfig;
                    }
                newQueryString = newQueryString + "&Page="+pageName;
                // The three configuration paths are URL-encoded, while other values are appended
                // as received.
                newQueryString = newQueryString + "&ViewConfig=" + context.Server.UrlEncode(activeConfigURL);
                newQueryString = newQueryString + "&SaveConfigureURL=" + context.Server.UrlEncode(viewConfigURL);
                newQueryString = newQueryString + "&PreviewViewConfig=" + context.Server.UrlEncode(preViewViewConfig);               
                if (context.Request["menu"] != null)
                    newQueryString = newQueryString + "&Menu=" + context.Request["menu"].ToString();
                else
                    newQueryString = newQueryString + "&Menu=";
                if (context.Request["Action"] != null)
                    newQueryString = newQueryString + "&Action=" + context.Request["Action"].ToString();
                else
                    newQueryString = newQueryString + "&Action=";                
                if (context.Request["PortletName"] != null)
                    newQueryString = newQueryString + "&PortletName=" + context.Request["PortletName"];
                else
                    newQueryString = newQueryString + "&PortletName=";
                if (context.Request["Instance"] != null && context.Request["Instance"].ToString()!="")
                    newQueryString = newQueryString + "&Instance=" + context.Request["Instance"];
                else
                {
                    newQueryString = newQueryString + "&Instance=";
                }
                // Set by whichever lookup found the page, so this must follow them.
                if(pagelayoutTemplate!="")
                    newQueryString = newQueryString + "&PageTemplateURL=" + pagelayoutTemplate;                
                //pass other redirect parameter
                System.Collections.Specialized.NameValueCollection nameValue =context.Request.QueryString;
                foreach (string key in nameValue.AllKeys)
                {
                    // Keys already written above are skipped, compared case-insensitively; any
                    // other key, including PageConfigURL and Target, is forwarded. A query item
                    // without a name has a null key, and its ToLower throws into the error output.
                    switch (key.ToLower())
                    {
                        case "sitekey":
                        case "siteurl":
                        case "sitename":
                        case "page":
                        case "menu":
                        case "action":
                        case "portletname":
                        case "instance":
                            break;
                        default:
                            newQueryString = newQueryString + "&" + key + "=" + nameValue[key];
                            break;
                    }
                }
                //first 
                context.RewritePath(targetPage, "", newQueryString);
                //second
                context.Server.Execute(targetPage, true);                
            }
            catch (Exception e)
            {
                // Both the message and the partial query string are HTML-encoded, so neither is
                // rendered as markup.
                context.Response.Write(HttpUtility.HtmlEncode(e.Message + "|" + newQueryString));
            }
        }
        /// <summary>
        /// Like GetViewConfigURL, but with no name given it prefers a page marked Default='True'.
        /// It returns the view joined to the configuration file's directory, split at the last
        /// backslash, so siteConfigurePath is a physical path.
        /// </summary>
        public string GetPortletConfig(string siteConfigurePath ,ref string pageName)
        {
            string fileURL = "";
            XmlDocument elementDoc;
            try
            {
                elementDoc = new XmlDocument();
                elementDoc.Load(siteConfigurePath);
                XmlNodeList listNode= elementDoc.SelectNodes("//PageList/Page");
                XmlNode configNode;
                if (pageName != null && pageName !="")
                {
                    configNode = elementDoc.DocumentElement.SelectSingleNode("//Page[@Name=" + CommonHelper.SiteUserHelper.XPathLiteral(pageName) + "]");                
                }
                else
                {
                    configNode = elementDoc.DocumentElement.SelectSingleNode("//Page[@Default='True']");
                    if (configNode == null)
                        configNode = elementDoc.DocumentElement.SelectSingleNode("//Page");
                }
                if (configNode != null)
                {
                    fileURL = configNode.Attributes.GetNamedItem("View").Value.ToString();
                    if (pageName == null ||pageName =="")
                    {
                        pageName = configNode.Attributes.GetNamedItem("Name").Value.ToString();
                    }
                }
                if (fileURL == "")
                {
                    // When no page was resolved, a name with no match included, the first
                    // PageList/Page is used and a caller-supplied pageName is kept. An empty list
                    // throws and the method returns "".
                    fileURL = listNode[0].Attributes.GetNamedItem("View").Value.ToString();
                    if (pageName == null || pageName == "")
                    {
                        pageName = listNode[0].Attributes.GetNamedItem("Name").Value.ToString(); 
                    }
                }
            }
            catch (Exception e)
            {
                return "";
            }
            // E.g. C:\site\demo\site.config with View "home.config" gives
            // C:\site\demo\home.config.
            string relativeRoot=siteConfigurePath.Substring (0,siteConfigurePath.LastIndexOf("\\")+1 );
            return relativeRoot+fileURL;
        }
        /// <summary>
        /// Returns the View attribute as written, relative to the site folder, and fills pageName
        /// by reference only when it was empty. Any failure, such as an unreadable file or a
        /// missing View attribute, yields "".
        /// </summary>
        public string GetViewConfigURL(string siteConfigurePath,ref string pageName)
        {
            string fileURL = "";
            try
            { 
                XmlDocument elementDoc = new XmlDocument();
                elementDoc.Load(siteConfigurePath);
                XmlNodeList listNode = elementDoc.SelectNodes("//PageList/Page");
                XmlNode configNode;
                if (pageName != null && pageName != "")
                {
                    configNode = elementDoc.DocumentElement.SelectSingleNode("//Page[@Name=" + CommonHelper.SiteUserHelper.XPathLiteral(pageName) + "]");
                }
                else
                {
                    configNode = elementDoc.DocumentElement.SelectSingleNode("//Page");
                }
                if (configNode != null)
                {
                    fileURL = configNode.Attributes.GetNamedItem("View").Value.ToString();
                    if (pageName == null || pageName == "")
                    {
                        pageName = configNode.Attributes.GetNamedItem("Name").Value.ToString();
                    }
                    // Stored in the instance field for ProcessRequest to forward as
                    // PageTemplateURL.
                    if(configNode.Attributes["LayoutTemplateURL"]!=null)
                        pagelayoutTemplate=configNode.Attributes["LayoutTemplateURL"].Value;
                }
                // Same fallback as in GetPortletConfig: the first PageList/Page when the named
                // page is missing.
                if (fileURL == "")
                {
                    fileURL = listNode[0].Attributes.GetNamedItem("View").Value.ToString();
                    if (pageName == null || pageName == "")
                    {
                        pageName = listNode[0].Attributes.GetNamedItem("Name").Value.ToString();
                    }
                }
            }
            catch (Exception e)
            {
                return "";
            }
            return fileURL;
        }
        /// <summary>
        /// Copies the given configuration over PreviewPage.config in the same directory, split at
        /// the last backslash, creating an empty file first if it is absent. Failures are ignored,
        /// and the target path is returned either way.
        /// </summary>
        protected string CopyToPreviewPageConfig(string sourceConfigure)
        {
            string savedConfigure="";
            try
            {
                
                savedConfigure=sourceConfigure.Substring(0,sourceConfigure.LastIndexOf("\\")+1) + "PreviewPage.config";
                if (!File.Exists(savedConfigure))
                {
                    FileStream fileStream = File.Create(savedConfigure);
                    fileStream.Close();
                }
                File.Copy(sourceConfigure, savedConfigure, true);
 
            }
            catch (Exception e)
            {
            }
            return savedConfigure;
        }
        /// <summary>
        /// Finds the page by its PageURL attribute and, on a match, overwrites pageName with that
        /// page's Name. No match or any failure returns "".
        /// </summary>
        public string GetViewFromPageURL(string siteConfigurePath, string pageURL, ref string pageName)
        {
            string fileURL = "";            
            try
            {
                XmlDocument elementDoc = new XmlDocument();
                elementDoc.Load(siteConfigurePath);
                XmlNode configNode = elementDoc.SelectSingleNode("//Page[@PageURL=" + CommonHelper.SiteUserHelper.XPathLiteral(pageURL) + "]");
                if (configNode != null )
                {
                    fileURL = configNode.Attributes["View"].Value;
                    pageName = configNode.Attributes["Name"].Value;    
                    if(configNode.Attributes["LayoutTemplateURL"]!=null)
                        pagelayoutTemplate=configNode.Attributes["LayoutTemplateURL"].Value;
                }
            }
            catch (Exception e)
            {
                return "";
            }
            return fileURL;
        }
        protected string GetPreviewView(string viewURL, string pageName)
        {
            return viewURL + pageName + "_Preview.config";
            
        }
        #endregion      
        /// <summary>
        /// Per-request layout template URL; while empty, no PageTemplateURL is forwarded.
        /// </summary>
        private string pagelayoutTemplate = "";

	}

}
