/*
 * Static helpers for a site whose state lives in an XML config document: a page-cache freshness
 * check and file writer, HTML mail over SMTP, and login checks. Login state is kept as Valid child
 * nodes under User elements, matched by login, client IP and browser, and as Valid and
 * VisitDateTime attributes on the single Site element. GetSiteStatus reads and refreshes this
 * state, the AllowSite methods test it, and Userlogout removes it from both the site config and
 * its preview copy. Each XPath in this file that includes caller input quotes that input through
 * XPathLiteral. Several methods swallow exceptions and return a default instead of throwing.
 */
using System;


using System.Text;
using System.IO;
using System.Xml;
using System.Net.Mail;
using System.Web;

namespace PelsaTia.CommonHelper
{
    /// <summary>
    /// Share page cache related sub-routines
    /// </summary>
    public class CacheHelper
    {
        /// <summary>
        /// copy stream to stream
        /// </summary>
        /// <param name="src">source stream</param>
        /// <param name="dst">target stream</param>
        public static void Stream2Stream(Stream src, Stream dst)
        {
            // Copies in 4096-byte chunks until Read returns 0, which marks the end of the stream;
            // it starts at the current positions of both streams and neither flushes nor closes
            // dst.
            byte[] bytes = new byte[4096];
            while (true)
            {
                int n = src.Read(bytes, 0, bytes.Length);
                if (n == 0)
                    return;
                dst.Write(bytes, 0, n);
            }
        }
        /// <summary>
        /// get file cache , if target file does not exist return false, else return true
        /// if the time simulation is out of range , return false
        /// </summary>
        /// <param name="filename">target file</param>
        /// <param name="pageCahceTime">time simluation</param>
        /// <returns></returns>
        public static bool GetFileCache(string filename, string pageCahceTime)
        {
            // Any failure is reported as a stale cache (false), including a non-numeric
            // pageCahceTime that makes int.Parse throw.
            try
            {
                if (!File.Exists(filename))
                    return false;

                DateTime modifyday = File.GetLastWriteTime(filename);
                // Both times are local. Example: a file written 12 minutes ago with pageCahceTime
                // "10" gives 12 > 10, so false; with "15" it is still fresh.
                TimeSpan span = System.DateTime.Now - modifyday;
                // "0" means the cache never expires, so only the file's existence is checked.
                if (pageCahceTime != "0")
                {
                    if (span.TotalMinutes > int.Parse(pageCahceTime))
                        return false;
                }

                return true;


            }
            catch
            {
                return false;
            }
        }
        /// <summary>
        /// Writes content as UTF-8 to filename, replacing any existing file, but only for the
        /// default target and only when loginValid is not "true"; errors are swallowed, so a failed
        /// write leaves the page request unaffected.
        /// </summary>
        public static void GeneratePageCache(string filename, string content, bool defaultTarget, string loginValid)
        {
            try
            {
                if (defaultTarget == true && loginValid != "true")
                {

                    string pathdir = Path.GetDirectoryName(filename);
                    // The directory must exist before FileStream can create the file inside it.
                    if (!Directory.Exists(pathdir))
                    {
                        Directory.CreateDirectory(pathdir);
                    }
                    using (FileStream file = new FileStream(filename, FileMode.Create, FileAccess.Write, FileShare.Write))
                    {
                        using (StreamWriter writer = new StreamWriter(file, Encoding.UTF8))
                        {
                            writer.Write(content);
                        }
                    }
                }

            }
            catch (Exception)
            {


            }
        }


    }
    public class MailHelper
    {
        #region Send Mail to host

        /// <summary>
        /// Send mail
        /// </summary>
        /// <param name="mailTo">To</param>
        /// <param name="mailSubject">Mail Title</param>
        /// <param name="mailBody">Mail Content</param>
        /// <param name="attachmentURL">Attachment Path</param>
        public static void SendMail(string mailFrom, string mailTo, string mailSubject, string mailBody, string attachmentURL)
        {
            //mail settings
            MailMessage MyMail = new MailMessage();

            // The message is sent as HTML; exceptions from address parsing or from Send reach the
            // caller, unlike the cache helpers.
            MyMail.To.Add(mailTo);
            MyMail.IsBodyHtml = true;

            MailAddress MyAddress = new MailAddress(mailFrom);
            MyMail.From = MyAddress;

            //Title
            MyMail.Subject = mailSubject;

            //Content
            MyMail.Body = mailBody;

            //Attachment
            if (!attachmentURL.Equals("") && attachmentURL != null)
            {
            }

            //Host
            SmtpClient client = new SmtpClient();
            // This overload always relays through an SMTP server on the local machine.
            client.Host = "localhost";
            client.Send(MyMail);    // Send Mail
        }
        public static void SendMail(string mailHost, string mailFrom, string mailTo, string mailSubject, string mailBody, string attachmentURL)
        {
            //mail settings
            MailMessage MyMail = new MailMessage();

            MyMail.To.Add(mailTo);
            MyMail.IsBodyHtml = true;

            MailAddress MyAddress = new MailAddress(mailFrom);
            MyMail.From = MyAddress;

            //Title
            MyMail.Subject = mailSubject;

            //Content
            MyMail.Body = mailBody;

            //Attachment
            if (!attachmentURL.Equals("") && attachmentURL != null)
            {
            }

            //Host
            SmtpClient client = new SmtpClient();
            // Same as the other overload except that the caller supplies the SMTP host.
            client.Host = mailHost;
            client.Send(MyMail);    // Send Mail
        }

        #endregion

    }
    
    /// <summary>
    /// Share site user related sub-routines
    /// </summary>
    public class SiteUserHelper
    {
        /// <summary>
        /// Build a quoted XPath string literal for the given value
        /// </summary>
        public static string XPathLiteral(string value)
        {
            // A null value is treated as empty and yields ''.
            if (value == null)
                value = "";
            // XPath 1.0 literals have no escape character, so the quote kind absent from the value
            // is used: O'Brien becomes "O'Brien".
            if (!value.Contains("'"))
                return "'" + value + "'";
            if (!value.Contains("\""))
                return "\"" + value + "\"";
            // With both quote kinds present, the value is split at each ' and joined with concat:
            // a'b"c becomes concat('a',"'",'b"c').
            return "concat('" + value.Replace("'", "',\"'\",'") + "')";
        }
        /// <summary>
        /// Get User ID from Context
        /// </summary>
        /// <param name="context"></param>
        /// <returns></returns>
        public static string GetUserID(HttpContext context)
        {
            // Returns "" when neither the cookie nor the session holds a login, or when decoding
            // or unprotecting fails, because the catch discards the error.
            string userID = "";
            try
            {
                // the cookie holds the login protected by UserLogin.ascx; a changed value fails to unprotect
                if(context.Request.Cookies["UserLogin"] != null)
                    userID = Encoding.UTF8.GetString(System.Web.Security.MachineKey.Unprotect(HttpServerUtility.UrlTokenDecode(context.Request.Cookies["UserLogin"].Value), "UserLogin"));
                else if (context.Session["UserLogin"] != null)
                    userID = context.Session["UserLogin"].ToString();
            }
            catch (Exception )
            {
            }
            return userID;
        }
        /// <summary>
        /// Get User role from Context
        /// </summary>
        /// <param name="context"></param>
        /// <returns></returns>
        public static string GetUserRole(HttpContext context)
        {
            // Works like GetUserID: the protected UserRole cookie wins over the session value, and
            // any failure leaves "".
            string userRole = "";
            try
            {
                // The purpose string "UserRole" passed to Unprotect must match the one used when
                // the cookie was protected, or unprotecting fails.
                if (context.Request.Cookies["UserRole"] != null)
                    userRole = Encoding.UTF8.GetString(System.Web.Security.MachineKey.Unprotect(HttpServerUtility.UrlTokenDecode(context.Request.Cookies["UserRole"].Value), "UserRole"));
                else if (context.Session["UserRole"] != null)
                    userRole = context.Session["UserRole"].ToString();
            }
            catch (Exception )
            {
            }
            return userRole;
        }
        /// <summary>
        /// Get the site or user node valid for the client
        /// </summary>
        /// <param name="siteDoc"></param>
        /// <param name="userID"></param>
        /// <param name="clientIP"></param>
        /// <param name="browserName"></param>
        /// <returns></returns>
        public static XmlNode GetSiteUserNode(XmlNode siteDoc, string userID, string clientIP, string browserName)
        {
            // Returns the Site element when the client IP equals its Valid attribute. Otherwise it
            // returns the User element that owns a Valid child matching login, IP and browser. It
            // returns null when siteDoc is null or nothing matches.
            XmlNode resuleNode = null;
            if (siteDoc != null)
            {
                // Requires a Site element with a Valid attribute; otherwise the next line throws,
                // and nothing here catches it.
                XmlNode siteNode = siteDoc.SelectSingleNode("//Site");
                if (siteNode.Attributes["Valid"].Value != clientIP)
                {
                    XmlNode userNode = siteDoc.SelectSingleNode("//User[@Login=" + XPathLiteral(userID) + "]/Valid[@IP=" + XPathLiteral(clientIP) + " and @Browser=" + XPathLiteral(browserName) + "]");
                    if (userNode != null)
                    {
                        // The XPath matches the Valid child, so its parent gives the User element
                        // itself.
                        resuleNode = userNode.ParentNode;
                    }
                }
                else
                {
                    resuleNode = siteNode;
                }
            }
            return resuleNode;
        }
        /// <summary>
        /// Get site status and cache time
        /// </summary>
        /// <param name="siteDoc"></param>
        /// <param name="siteConfigPath"></param>
        /// <param name="siteKey"></param>
        /// <param name="previewSiteName"></param>
        /// <param name="siteActivation"></param>
        /// <param name="userID"></param>
        /// <param name="clientIP"></param>
        /// <param name="browserName"></param>
        /// <param name="pageCahceTime"></param>
        /// <returns></returns>
        public static string GetSiteStatus(XmlDocument siteDoc, string siteConfigPath, string siteKey, string previewSiteName, string siteActivation, string userID, string clientIP, string browserName, ref string pageCahceTime, ref string loginValid, ref string userRole, ref bool sessionExpired)
        {
            // Defaults to "true". Every failure below is caught, so an error before Active is read
            // leaves this default, and the ref values keep whatever was set before the error.
            string siteActive = "true";
            string sessionTimeout = "";
            try
            {
                if (siteDoc != null)
                {
                    XmlNode siteNode = siteDoc.SelectSingleNode("//Site");

                    // A non-empty siteActivation equal to the Site's Password attribute marks the
                    // site active, adding the attribute if it is absent. The document is saved to
                    // siteConfigPath at once and sessionExpired is set.
                    if(siteActivation !=null && siteActivation != "")
                    {
                       if (siteNode.Attributes["Password"].Value == siteActivation)
                        {
                            if (siteNode.Attributes["Active"] != null)
                            {
                                siteNode.Attributes["Active"].Value = "true";
                            }
                            else
                            {
                                XmlAttribute activeAttr = siteDoc.CreateAttribute("Active");
                                activeAttr.Value = "true";
                                siteNode.Attributes.Append(activeAttr);
                            }

                            siteDoc.Save(siteConfigPath);

                            sessionExpired = true;
                        }
                    }
                    
                    
                   

                   // Requires an Active attribute; if it is missing, the throw lands in the catch
                   // and the method returns "true".
                   siteActive =  siteNode.Attributes["Active"].Value.ToLower();
                    
                    // pageCahceTime is replaced only by a positive PageCacheTime, so a zero,
                    // negative or missing value keeps the caller's value.
                    if (siteNode.Attributes["PageCacheTime"] != null && int.Parse(siteNode.Attributes["PageCacheTime"].Value) > 0)
                        pageCahceTime = siteNode.Attributes["PageCacheTime"].Value;

                    string visitTime = "";

                    XmlNode userNode = null;

                    // A matching Valid child means the visitor is logged in: its User parent
                    // supplies the role and the child supplies the last visit time.
                    userNode = siteDoc.SelectSingleNode("//User[@Login=" + XPathLiteral(userID) + "]/Valid[@IP=" + XPathLiteral(clientIP) + " and @Browser=" + XPathLiteral(browserName) + "]");

                    if (userNode != null)
                    {
                        loginValid = "true";
                        userRole = userNode.ParentNode.Attributes["Role"].Value;
                        visitTime = userNode.Attributes["VisitDateTime"].Value;

                    }
                    // userRole is a ref parameter, so a role passed in by the caller also enters
                    // this branch without a matching Valid node; in that case the visit time comes
                    // from the Site element.
                    if (userRole != "")
                    {
                        if (siteNode.Attributes["SessionTimeout"] != null && int.Parse(siteNode.Attributes["SessionTimeout"].Value) > 0)
                        {
                            sessionTimeout = siteNode.Attributes["SessionTimeout"].Value;
                            if (userNode == null)
                                visitTime = siteNode.Attributes["VisitDateTime"].Value;
                            // Visit times are stored as Windows file times. Example: with
                            // SessionTimeout "20", a last visit 25 minutes ago expires the
                            // session, 5 minutes ago refreshes the stamp, and 30 seconds ago
                            // changes nothing.
                            TimeSpan span =  System.DateTime.Now -System.DateTime.FromFileTime(long.Parse(visitTime));

                            if(span.TotalMinutes > int.Parse(sessionTimeout))
                            {
                                // On expiry the stored login is dropped and the file is saved:
                                // either the user's Valid node is removed, or the Site's
                                // VisitDateTime and Valid are cleared.
                                sessionExpired = true;
                                if(userNode !=null)
                                {
                                    userNode.ParentNode.RemoveChild(userNode);
                                    siteDoc.Save(siteConfigPath);
                                }
                                else
                                {
                                    siteNode.Attributes["VisitDateTime"].Value = "";
                                    siteNode.Attributes["Valid"].Value = "";

                                    siteDoc.Save(siteConfigPath);
                                }
                            }else if(span.TotalMinutes >=1)
                            {
                                // The stamp is refreshed only once at least a minute has passed,
                                // so requests within the same minute do not rewrite the config
                                // file.
                                if (userNode != null)
                                {
                                    userNode.Attributes["VisitDateTime"].Value = System.DateTime.Now.ToFileTime().ToString();
                                }
                                else
                                {
                                    siteNode.Attributes["VisitDateTime"].Value = System.DateTime.Now.ToFileTime().ToString();
                                }
                                siteDoc.Save(siteConfigPath);
                            }
                        }

                    }
                    else if (userID == "")
                    {
                        // With no role and no login, the visitor is reported as logged out.
                        loginValid = "false";
                        userRole = "";
                    }

                }


            }
            catch (Exception)
            {

            }

            return siteActive;
        }
        /// <summary>
        /// Grants access when the Site's Valid and Name attributes match the IP and site name.
        /// Failing that, it grants access when any User has a Valid entry for this IP, whatever the
        /// login or browser. Without a Site element the result is false.
        /// </summary>
        public static bool AllowSiteAdmin(XmlDocument xDoc, string siteName, string clientIP)
        {
            bool result = false;
            XmlNode siteNode = xDoc.SelectSingleNode("//Site");
            if(siteNode !=null)
            {
                if (siteNode.Attributes["Valid"].Value == clientIP && siteNode.Attributes["Name"].Value == siteName)
                {
                    result = true;
                }
                else
                {
                    XmlNode userNode = xDoc.SelectSingleNode("//User/Valid[@IP=" + XPathLiteral(clientIP) + "]");
                    if (userNode != null)
                    {
                        result = true;
                    }
                    else
                        result = false;
                }
            }
            return result;
        }
        /// <summary>
        /// Works like the three-argument check, but needs a non-empty userID and matches the Valid
        /// entry on that login and IP, ignoring the browser.
        /// </summary>
        public static bool AllowSiteAdmin(XmlDocument xDoc, string siteName, string userID, string clientIP)
        {
            bool result = false;
            if (userID != "")
            {
                XmlNode siteNode = xDoc.SelectSingleNode("//Site");
                if (siteNode != null)
                {
                    if (siteNode.Attributes["Valid"].Value == clientIP && siteNode.Attributes["Name"].Value == siteName)
                    {
                        result = true;
                    }
                    else
                    {
                        XmlNode userNode = xDoc.SelectSingleNode("//User[@Login=" + XPathLiteral(userID) + "]/Valid[@IP=" + XPathLiteral(clientIP) + "]");
                        if (userNode != null)
                        {
                            result = true;
                        }
                        else
                            result = false;
                    }
                }
            }
            return result;
        }
        /// <summary>
        /// True only if a Resource element with URL 'AdminMenu.ascx' has an Allow child whose Name
        /// equals userRole.
        /// </summary>
        public static bool AllowSiteEditMode(XmlDocument xDoc, string userRole)
        {
            bool result = false;
            XmlNode resourceNode = xDoc.SelectSingleNode("//Resource[@URL='AdminMenu.ascx']");
            if (resourceNode != null)
            {
                XmlNode allowNode = resourceNode.SelectSingleNode("Allow[@Name=" + XPathLiteral(userRole) + "]");
                if (allowNode != null)
                    result = true;
            }
            return result;
        }


       

        /// <summary>
        /// Logs the client out of the site config and of the config file with the same name in
        /// previewSitePath, then deletes preview files that are no longer referenced. Any error
        /// silently stops the remaining steps.
        /// </summary>
        public static void Userlogout( string siteConfig, string previewSitePath, string clientIP, string broswerName)
        {
            try
            {
                XmlDocument siteDoc = new XmlDocument();
                siteDoc.Load(siteConfig);
                XmlNode siteNode = siteDoc.SelectSingleNode("//Site");
                if (siteNode != null)
                {
                    // The site-level Valid is cleared whichever IP it holds.
                    siteNode.Attributes["Valid"].Value = "";

                    // Every Valid entry for this IP and browser is removed, whatever login it
                    // belongs to.
                    XmlNodeList userNodes = siteDoc.SelectNodes("//User/Valid[@IP=" + XPathLiteral(clientIP) + " and @Browser=" + XPathLiteral(broswerName) + "]");


                    for (int i = 0; i < userNodes.Count; i++)
                    {
                        userNodes[i].ParentNode.RemoveChild(userNodes[i]);
                    }


                    // The document is saved only when a Site element exists; the preview cleanup
                    // below runs either way.
                    siteDoc.Save(siteConfig);
                }

                string siteConfigFileName = Path.GetFileName(siteConfig);
                // siteDoc is reused: from here on it holds the preview copy, so the file check
                // below reads the preview document.
                siteDoc.Load(Path.Combine(previewSitePath, siteConfigFileName));
                foreach (XmlNode previewValid in siteDoc.SelectNodes("//User/Valid[@IP=" + XPathLiteral(clientIP) + " and @Browser=" + XPathLiteral(broswerName) + "]"))
                    previewValid.ParentNode.RemoveChild(previewValid);
                siteDoc.Save(Path.Combine(previewSitePath, siteConfigFileName));
                DirectoryInfo directorInfo = new DirectoryInfo(previewSitePath);
                FileInfo[] files = directorInfo.GetFiles();
                // Each file directly in the preview folder is kept only if some Page element's
                // View attribute names it or it is the config file itself; all other files are
                // deleted.
                foreach (FileInfo file in files)
                {
                    XmlNode pageNode = siteDoc.SelectSingleNode("//*/Page[@View=" + XPathLiteral(file.Name) + "]");
                    if (pageNode == null && siteConfigFileName != file.Name)
                    {
                        file.Delete();
                    }
                }
            }
            catch (Exception)
            {

            }


        }


    }
}
