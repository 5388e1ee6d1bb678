/*
 * Finds the page configuration a request maps to in an XML site map of Page elements under
 * PageList, and derives paths for cache and preview files. GetViewConfigURL and GetViewFromPageURL
 * both look up a Page, return its View attribute and pass the name, layout and cache settings back
 * through ref parameters. GetViewConfigURL also applies resource and page role rules, effective
 * dates and a redirect, and calls GetPathURL to rebuild a page URL from ancestor titles. Both
 * return "" when any step throws, and ref values set before the failure stay as they are.
 */
using System;
using System.Linq;
using System.Xml;
using System.IO;
using System.Web;
using PelsaTia;

namespace PelsaTia.CommonHelper
{
    public class PageHelper
    {
        /// <summary>
        /// Looks only at Page elements directly under a PageList and matches PageURL exactly. Ref
        /// values change only when the matching attributes exist, so callers pass their defaults
        /// in; a missing View or Name throws and the method returns "".
        /// </summary>
        public static string GetViewFromPageURL(XmlDocument xd, string pageURL,ref string pageName,ref string pagelayoutTemplate,ref string allowPageCache ,ref string pageCahceTime)
        {
            string pageView = "";
            try
            {
                XmlNode pageNode = xd.SelectSingleNode("//PageList/Page[@PageURL=" + XPathLiteral(pageURL) + "]");
                if (pageNode != null)
                {
                    pageView = pageNode.Attributes["View"].Value;
                    pageName = pageNode.Attributes["Name"].Value;
                    if (pageNode.Attributes["LayoutTemplateURL"] != null) pagelayoutTemplate = pageNode.Attributes["LayoutTemplateURL"].Value;
                    if (pageNode.Attributes["AllowPageCache"] != null)
                    {
                        allowPageCache = pageNode.Attributes["AllowPageCache"].Value;
                    }
                    // Caching needs AllowPageCache equal to "true" in any case and a positive
                    // duration. "True" with "60" sets pageCahceTime to "60", while "0" leaves it
                    // unchanged. A non-numeric duration, or a null allowPageCache, throws into the
                    // catch.
                    if (allowPageCache.ToLower() == "true" && pageNode.Attributes["CacheDuration"] != null && int.Parse(pageNode.Attributes["CacheDuration"].Value) > 0)
                    {
                        pageCahceTime = pageNode.Attributes["CacheDuration"].Value;
                    }
                }
            }
            catch (Exception ex)
            {

                return "";
            }
            return pageView;
        }

        /// <summary>
        /// isAuthedUser and pageAvailable are only ever set to false here, so callers must pass
        /// them in as true.
        /// </summary>
        public static string GetViewConfigURL(XmlDocument xd, string siteKey,string targetUrl, HttpContext  context,ref bool isAuthedUser, ref bool pageAvailable, ref string userRole,ref string pagelayoutTemplate,ref string allowPageCache,ref string pageCahceTime,ref string pageName, ref string pageURL)
        {
            string pageView = "";
            try
            {
                // Kept for the fallback at the end, which uses the first Page directly under a
                // PageList.
                XmlNodeList rootPages = xd.SelectNodes("//PageList/Page");
                XmlNode pageNode=null;
               
                // Lookup order is by Name anywhere in the document; else, with a blank URL, the
                // first Page in document order as the home page; then by exact PageURL; then the
                // page named 404. A null pageURL throws at Trim and the method returns "".
                if (pageName != null && pageName != "")
                {
                    pageNode = xd.DocumentElement.SelectSingleNode("//Page[@Name=" + XPathLiteral(pageName) + "]");
                }
                else if (pageURL.Trim() == "")
                {
                    //for home page
                     pageNode = xd.DocumentElement.SelectSingleNode("//Page");
                }
                //for normal page.
                if (pageNode == null && pageURL.Trim()!="")
                {
                    //no name passed. use URL
                    pageNode = xd.DocumentElement.SelectSingleNode("//Page[@PageURL=" + XPathLiteral(pageURL) + "]");
                    if (pageNode != null)
                        pageName = pageNode.Attributes["Name"].Value;
                    else //if Normal Live URL is not found, Display Not Found.
                    {
                        // Preview and EditAdmin requests skip the 404 page, so an unknown URL
                        // there falls through to the first-page fallback.
                        if ( (context.Request["Preview"] == null) && (context.Request["EditAdmin"] == null))
                        {
                            pageNode = xd.DocumentElement.SelectSingleNode("//Page[@Name='404']");
                            if (pageNode != null)
                                pageName = "404";
                        }
                    }
                }
               
                if (pageNode != null)
                {
                    pageView = pageNode.Attributes.GetNamedItem("View").Value.ToString();
                    if (pageName == null || pageName == "")
                    {
                        pageName = pageNode.Attributes.GetNamedItem("Name").Value.ToString();
                    }

                    //layout
                     if (pageNode.Attributes["LayoutTemplateURL"] != null) pagelayoutTemplate = pageNode.Attributes["LayoutTemplateURL"].Value;
                       
                     //allow cache
                    if (pageNode.Attributes["AllowPageCache"] != null)
                    {
                        allowPageCache = pageNode.Attributes["AllowPageCache"].Value;
                    }
                    // Unlike the other two cache checks, any AllowPageCache value except "no" (in
                    // any case) allows caching, and a blank duration is skipped instead of
                    // throwing. So "false" with "30" still sets pageCahceTime to "30".
                    if (allowPageCache.ToLower() != "no" && pageNode.Attributes["CacheDuration"] != null && pageNode.Attributes["CacheDuration"].Value.Trim() != "" && int.Parse(pageNode.Attributes["CacheDuration"].Value) > 0)
                    {
                        pageCahceTime = pageNode.Attributes["CacheDuration"].Value;
                    }

                    // resource check
                    XmlNodeList allResourcesNode = xd.SelectNodes("//ResourcesList/Resource");
                    XmlNode allowNode;
                    // Each Resource whose URL occurs as a substring of targetUrl or the raw URL
                    // must list the role in an Allow child. The first one that doesn't clears
                    // isAuthedUser and ends the loop; owner and admin get no exemption here.
                    foreach (XmlNode resourceNode in allResourcesNode)
                    {
                        if (targetUrl.Contains(resourceNode.Attributes["URL"].Value) ||
                       context.Request.RawUrl.Contains(resourceNode.Attributes["URL"].Value)
                       )
                        {
                            allowNode = resourceNode.SelectSingleNode("Allow[@Name=" + XPathLiteral(userRole) + "]");
                            if (allowNode == null)
                            {
                                isAuthedUser = false;
                                break;
                            }
                        }
                    }

                    // Effective Date Logic
                    // Check EffectiveFrom
                    DateTime today = DateTime.Today;
                    DateTime effectiveFrom;
                    // DateTime.Parse uses the server culture and throws on bad text, sending the
                    // method to its catch. A date-only EffectiveFrom equal to today is already in
                    // effect, since today is compared at midnight.
                    if ((pageNode.Attributes["EffectiveFrom"] != null) && (pageNode.Attributes["EffectiveFrom"].Value.Trim() != ""))
                    {
                        effectiveFrom = DateTime.Parse(pageNode.Attributes["EffectiveFrom"].Value);
                        if (today < effectiveFrom)
                        {
                            pageAvailable = false;
                        }
                    }
                    // Check EffectiveTo
                    DateTime effectiveTo;
                    // A date-only EffectiveTo parses to midnight of that day and today is also
                    // midnight, so the page stays available through its last day.
                    if ((pageNode.Attributes["EffectiveTo"] != null) && (pageNode.Attributes["EffectiveTo"].Value.Trim() != ""))
                    {
                        effectiveTo = DateTime.Parse(pageNode.Attributes["EffectiveTo"].Value);
                        if (today > effectiveTo)
                        {
                            pageAvailable = false;
                        }
                    }                     
                    //Redirect Logic
                    //Not in effective date, No User, Redirect
                    if (userRole == "" && !pageAvailable)
                    {
                        // With no RedirectTo, the target is the site's 404 page via Redirect.aspx,
                        // and a value starting with http (so https too) is used as is. Anything
                        // else is appended after the site key, so siteKey "main" with RedirectTo
                        // "Home" gives "~/Redirect.aspx?directURL=true&SiteKey=main/Home".
                        if (pageNode.Attributes["RedirectTo"] == null || pageNode.Attributes["RedirectTo"].Value == "")
                        {
                            targetUrl = "~/Redirect.aspx?directURL=true&SiteKey=" + siteKey + "/404";
                        }
                        else if (pageNode.Attributes["RedirectTo"].Value != "" && pageNode.Attributes["RedirectTo"].Value.StartsWith("http"))
                        {
                            targetUrl = pageNode.Attributes["RedirectTo"].Value;
                        }
                        else
                        {
                            targetUrl = "~/Redirect.aspx?directURL=true&SiteKey=" + siteKey + "/" + pageNode.Attributes["RedirectTo"].Value;
                        }
                        // Response.Redirect(string) ends the response by raising
                        // ThreadAbortException, which the catch below can't absorb because the
                        // runtime rethrows it at the end of the catch.
                        context.Response.Redirect(targetUrl);
                    }

                    // page role check
                    if (userRole.ToLower() != "owner" && userRole.ToLower() != "admin")
                    {
                        // Owner and admin, in any case, skip this check. A page without Allow
                        // children is open to every role; otherwise the role must equal an Allow
                        // Name exactly, case included.
                        if (pageNode.SelectSingleNode("Allow") != null)
                        {
                            allowNode = pageNode.SelectSingleNode("Allow[@Name=" + XPathLiteral(userRole) + "]");
                            if (allowNode == null) isAuthedUser = false;
                        }
                    }

                    //URL page
                    if (pageNode.Attributes["PageURL"] != null && pageNode.Attributes["PageURL"].Value.Trim() != "")
                        pageURL = pageNode.Attributes["PageURL"].Value;
                    else
                        pageURL = PageHelper.GetPathURL(xd, pageName, pageNode.Attributes["Title"].Value);

                }

                // Also reached when the matched page has an empty View. It falls back to the first
                // Page under a PageList, and here caching again needs "true". An empty list makes
                // rootPages[0] null and the method returns "".
                if (pageView == "")
                {   //no page name is catched. for default page
                    pageView = rootPages[0].Attributes.GetNamedItem("View").Value.ToString();
                    if (pageName == null || pageName == "")
                    {
                        pageName = rootPages[0].Attributes.GetNamedItem("Name").Value.ToString();
                    }
                    //allow cache
                    if (rootPages[0].Attributes["AllowPageCache"] != null)
                    {
                        allowPageCache = rootPages[0].Attributes["AllowPageCache"].Value;
                    }
                    if (allowPageCache.ToLower() == "true" && rootPages[0].Attributes["CacheDuration"] != null && int.Parse(rootPages[0].Attributes["CacheDuration"].Value) > 0)
                    {
                        pageCahceTime = rootPages[0].Attributes["CacheDuration"].Value;
                    }
                    
                }
            }
            catch (Exception ex)
            {

                return "";
            }
            return pageView;
        }

        /// <summary>
        /// Prefixes the given title with each ancestor's Title up to the PageList, so title "Team"
        /// under a Page titled "About" gives "About/Team". The page must sit under a PageList,
        /// since climbing to the document node throws when reading its Title. An unknown name
        /// returns "".
        /// </summary>
        public static string GetPathURL(XmlDocument pageDoc, string pageName, string pageTitle)
        {
            string pagePathURL = "";
            XmlNode pageNode = pageDoc.DocumentElement.SelectSingleNode("//Page[@Name=" + XPathLiteral(pageName) + "]");
            if (pageNode != null)
            {
                XmlNode pageListNode = pageDoc.DocumentElement.SelectSingleNode("//PageList");
                pagePathURL = pageTitle ;
                while (pageNode.ParentNode != null && pageNode.ParentNode != pageListNode)
                { 
                     pagePathURL = pageNode.ParentNode.Attributes["Title"].Value+ "/" + pagePathURL;
                     pageNode = pageNode.ParentNode;
                }
            }
            return pagePathURL;
        }

        /// <summary>
        /// With root "/cache/" and name "home", a blank pattern gives "/cache/home.html",
        /// "news/item" gives "/cache/news/item.html" and "news/" gives "/cache/news/home.html".
        /// Parts are joined with no separator, so the root must end in one, and a null pattern
        /// throws.
        /// </summary>
        public static string GetCachePageLocation(string CacheRootURL, string pageName, string pagePatternURL)
        {
            string cachePageLocation = "";
            if (pagePatternURL == "")
            {
                cachePageLocation = (CacheRootURL + pageName + ".html");
            }
            else
            {

                if (!pagePatternURL.EndsWith("/"))
                {
                    cachePageLocation = (CacheRootURL + pagePatternURL + ".html");
                }
                else
                {
                    cachePageLocation = (CacheRootURL + pagePatternURL + pageName + ".html");
                }


            }
            return cachePageLocation;
        }

        /// <summary>
        /// Always returns the preview config path, so viewURL "~/views/" and page "home" give
        /// "~/views/home_Preview.config". Only an EditAdmin=true request copies the live config
        /// there, and only when the preview file is missing, so a preview that already exists is
        /// kept.
        /// </summary>
        public static string GetPreviewView(HttpContext _context,string viewURL, string pageName)
        {
                    string designCachePageName = viewURL + pageName + "_Preview.config";
                    string cachePagePath = viewURL + pageName + ".config";
                    string designCachePagePath = _context.Server.MapPath(designCachePageName);
                   
                    if (_context.Request["EditAdmin"] != null && _context.Request["EditAdmin"].ToString()=="true")
                    {
                        if (!File.Exists(designCachePagePath))
                        {
                            //copy the file
                            File.Copy(_context.Server.MapPath(cachePagePath), designCachePagePath, true);
                        }
                    }
                    return designCachePageName;
        }

        /// <summary>
        /// Every occurrence of siteName in the root path gets "_Preview" appended, so "/sites/abc/"
        /// with "abc" becomes "/sites/abc_Preview/". The page config is copied only when the
        /// preview copy is missing and the live one exists, and the preview root is returned either
        /// way.
        /// </summary>
        public static string SetPreviewView(string siteRootPath, string siteName, string pageName)
        {
            string siteCacheDesignKey = siteName + "_Preview";
            string siteRootCachePath = siteRootPath.Replace(siteName, siteCacheDesignKey);
            //check whether layout file is made.
            string designCache = siteRootCachePath + pageName + ".config";
            string siteLayout = siteRootPath + pageName + ".config";
            if (!File.Exists(designCache))
            {
                if (File.Exists(siteLayout))
                {
                    // create preview file
                    SitePublishHelper.CopyPortletFile(siteLayout, designCache, siteName, siteCacheDesignKey);
                }


            }

            return siteRootCachePath;
        }
        /// <summary>
        /// Same quoting as NuGetAutoUpdateClient.XPathLiteral: single quotes, else double quotes,
        /// else a concat of pieces. Every value placed into an XPath in this class goes through it.
        /// </summary>
        private static string XPathLiteral(string value)
        {
            if (value == null) value = "";
            if (!value.Contains("'")) return "'" + value + "'";
            if (!value.Contains("\"")) return "\"" + value + "\"";
            return "concat('" + value.Replace("'", "',\"'\",'") + "')";
        }

        /// <summary>
        /// Overwrites the attribute or adds it when absent; portletDoc must own portletNode,
        /// because an attribute created by another document can't be appended to it.
        /// </summary>
        public static void CreateAttribute(XmlDocument portletDoc, XmlNode portletNode, string attributeName, string attributeValue)
        {
            if (portletNode.Attributes[attributeName] != null)
            {
                portletNode.Attributes[attributeName].Value = attributeValue;
            }
            else
            {
                XmlAttribute newAttribute = portletDoc.CreateAttribute(attributeName);
                newAttribute.Value = attributeValue;
                portletNode.Attributes.Append(newAttribute);
            }
        }

    }
}
