/*
 * Signs a user in against the User elements of a site XML file and records the visit. Page_Load
 * reads SiteKey into siteURL. On first load with integrated auth, it takes the Windows account
 * name and calls the login handler itself. LoginButton_Click runs AllowSiteAdmin on the site file,
 * then queues a script that moves the parent window to the site or RedirectPage. It then copies
 * the site into its preview location if missing and calls SetLoginState. SetLoginState repeats the
 * lookup in the preview file and stores login and role in protected cookies or the session.
 * UserAuth, LoginMethod and RedirectPage are exposed as editable portlet settings.
 */
using System;
using System.Web;
using System.Web.Security;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Web.UI.WebControls.WebParts;
using System.Web.UI.HtmlControls;
using System.Xml;
using PelsaTia;
using PelsaTia.CommonHelper;


public partial class CommonControl_NavigationControl_UserLogin : System.Web.UI.UserControl
{
    /// <summary>
    /// Target for the parent window after login. It starts as the resolved site root from SiteName
    /// and may have RedirectPage appended.
    /// </summary>
    private string postBackURL = "";
    private string previewSiteURL = "";
    /// <summary>
    /// Site XML path from SiteKey, read by AllowSiteAdmin.
    /// </summary>
    private string siteURL="";

    private string userAuth = "";

    /// <summary>
    /// With "integrated", the password is ignored and the Windows account name is matched as the
    /// login.
    /// </summary>
    [PortletControlType("dropdownlist", "form|integrated")]
    [PortletEditableAttribute("Display behavior", "true")]
       public string UserAuth
    {
        get { return this.userAuth; }
        set { this.userAuth = value; }
    }


    private string loginMethod = "";
    /// <summary>
    /// Empty or "cookie" stores the login in cookies when the browser supports them. Anything else
    /// uses the session.
    /// </summary>
    [PortletControlType("dropdownlist", "cookie|session")]
    [PortletEditableAttribute("Display behavior", "true")]
    [PropertyDescription("define how user login info are stored")]
    public string LoginMethod
    {
        get { return this.loginMethod; }
        set { this.loginMethod = value; }
    }

    private string redirectPage = "";
    /// <summary>
    /// A relative page name is appended to the site root, and a value starting with "http" is used
    /// as is.
    /// </summary>
    [PropertyDescription("Redirect page after login ")]
    [PortletEditableAttribute("Display behavior", "true")]
    [PortletControlType("selectpage", "single")]
    public string RedirectPage
    {
        get { return this.redirectPage; }
        set { this.redirectPage = value; }
    }

    protected void Page_Load(object sender, EventArgs e)
    {
        // SiteName must be in the request, or ToString throws.
        this.postBackURL = "~/"+ Request["SiteName"].ToString() ;
        postBackURL = this.ResolveUrl(postBackURL );


        if (Request["SiteKey"] != null) siteURL =  Request["SiteKey"].ToString();
        
        if (!IsPostBack)
        {
            if (userAuth == "integrated")
            {
                try
                {
                    
                    string uid = HttpContext.Current.User.Identity.Name;
                    int slashIndex = uid.IndexOf("\\");
                    if (slashIndex > 0)
                    {
                        uid = uid.Substring(slashIndex+1);
                    }
                    this.UserID.Text = uid;
                    if (uid != null && uid != "")
                    {
                        // Logs in without the form. The handler does not read sender or e, so
                        // nulls are passed.
                        this.loginForm.Visible = false;
                        LoginButton_Click(null, null);
                    }
                }
                catch (Exception )
                {
                    //no login found
                }
            }
        }

    }

    /// <summary>
    /// Same quoting as in the admin control: single quotes, else double quotes, else a concat() for
    /// values holding both.
    /// </summary>
    private static string XPathLiteral(string value)
    {
        if (value == null) value = "";
        if (!value.Contains("'"))
            return "'" + value + "'";
        if (!value.Contains("\""))
            return "\"" + value + "\"";
        return "concat('" + value.Replace("'", "', \"'\", '") + "')";
    }

    protected void LoginButton_Click(object sender, EventArgs e)
    {
        string siteKey = "";
        string siteName = "";
        string previewSiteName = "";

        if (Request["SiteKey"] != null && Request["SiteKey"].ToString()  != null)
        {
            siteKey  = Request["SiteKey"].ToString();
        }
        if (Request["SiteName"] != null && Request["SiteName"].ToString() != null)
        {
            siteName = Request["SiteName"].ToString();
            previewSiteName = siteName + "_Preview";
        }

        // Checks the typed UserID and Password against the site file first. Redirect, preview copy
        // and login state happen only on success.
        if (AllowSiteAdmin())
        {
            if (this.redirectPage.Trim() != "")
            {
                // E.g. postBackURL "/app/shop" with "home.aspx" gives "/app/shop/home.aspx".
                if (!this.redirectPage.StartsWith("http"))
                    this.postBackURL = this.postBackURL + "/" + this.redirectPage;
                else
                    this.postBackURL = this.redirectPage;
            }
             // The encoding keeps quotes in the URL from ending the JavaScript string. The startup
             // script moves the parent window, not this frame.
             String javaScript ="window.parent.document.location.href='"+HttpUtility.JavaScriptStringEncode(postBackURL)+"';";
             this.Page.ClientScript.RegisterStartupScript(this.GetType(), "mylogin", javaScript, true);

            // Must run before SetLoginState, which loads the preview file this may create.
            PreparePreviewSite();

            this.SetLoginState();
        }
        else
        {
            this.ErrorMsg.Text = "UserID/Passowrd isnot correct";
        }
        
    }

    private void SetLoginState()
    {
        // previewSiteURL stays empty if PreviewSiteKey is absent.
        if (Request["PreviewSiteKey"] != null && Request["PreviewSiteKey"].ToString() != null)
        {
            previewSiteURL = Request["PreviewSiteKey"].ToString();
        }

        XmlDocument siteDoc = new XmlDocument();
        siteDoc.Load(Server.MapPath(previewSiteURL));
        XmlNode userNode;
        // Integrated auth matches only the all-lowercase or all-uppercase form, e.g. "User1"
        // matches "user1" or "USER1" but not "User1". Form auth matches Login and the hash of the
        // trimmed password.
        if (userAuth == "integrated")
            userNode = siteDoc.SelectSingleNode("//User[@Login=" + XPathLiteral(UserID.Text.Trim().ToLower()) + " or @Login=" + XPathLiteral(UserID.Text.Trim().ToUpper()) + " ]");
        else
            userNode = siteDoc.SelectSingleNode("//User[@Login=" + XPathLiteral(UserID.Text.Trim()) + " and @Password=" + XPathLiteral(SecurityHelper.GenerateHash(Password.Text.Trim())) + "]");

        if (userNode != null)
        {
            // One Valid child per IP and browser pair. A new pair gets a new element, and a known
            // pair only has its VisitDateTime refreshed.
            XmlNode valid = userNode.SelectSingleNode("Valid[@IP='"+ this.Parent .Page .Request.UserHostAddress+ "' and @Browser='" + this.Parent.Page.Request.Browser.Browser + "']");
            if (valid == null)
            {
                valid = siteDoc.CreateNode(XmlNodeType.Element, "Valid","");
                XmlAttribute ipAtt = siteDoc.CreateAttribute("IP");
                ipAtt.Value = this.Parent.Page.Request.UserHostAddress;
                valid.Attributes.Append(ipAtt);
                XmlAttribute browserAtt = siteDoc.CreateAttribute("Browser");
                browserAtt.Value = Request.Browser.Browser;  
                valid.Attributes.Append(browserAtt);
                XmlAttribute visitTimeAtt = siteDoc.CreateAttribute("VisitDateTime");
                // Stored as Windows file time, a count of 100-nanosecond ticks, written as a
                // decimal string.
                visitTimeAtt.Value = DateTime.Now.ToFileTime().ToString();
                valid.Attributes.Append(visitTimeAtt);

                userNode.AppendChild(valid);

            }
            else
            {
                valid.Attributes["VisitDateTime"].Value = DateTime.Now.ToFileTime().ToString();
            }

            siteDoc.Save(Server.MapPath(previewSiteURL));
            if (Request.Browser.Cookies && (this.loginMethod == "" || this.loginMethod =="cookie" ))
            {
                // login and role are kept signed and encrypted with the machine key, so a client cannot change them
                HttpCookie cookie = new HttpCookie("UserLogin");
                // UrlTokenEncode makes the protected bytes cookie-safe. Reading the value back
                // needs the same purpose string, "UserLogin".
                cookie.Value = HttpServerUtility.UrlTokenEncode(MachineKey.Protect(System.Text.Encoding.UTF8.GetBytes(userNode.Attributes["Login"].Value), "UserLogin"));
                Response.Cookies.Add(cookie);

                // The role cookie is written only when the user element has a Role attribute.
                if (userNode.Attributes["Role"] != null)
                {
                    HttpCookie cookieRole = new HttpCookie("UserRole");
                    cookieRole.Value = HttpServerUtility.UrlTokenEncode(MachineKey.Protect(System.Text.Encoding.UTF8.GetBytes(userNode.Attributes["Role"].Value), "UserRole"));
                    Response.Cookies.Add(cookieRole);
                }

            }
            else
            {
                // The session keeps plain values because they never reach the client.
                Session["UserLogin"] = userNode.Attributes["Login"].Value;
                if (userNode.Attributes["Role"] != null)
                {
                    Session["UserRole"] = userNode.Attributes["Role"].Value;

                }


            }
        }
    }

    /// <summary>
    /// Makes sure the preview copy exists. If the preview root folder is missing, the whole site
    /// root is copied. Otherwise only the site file is copied when it is missing.
    /// PreviewSiteRootURL and SiteRootURL must be in the request, and errors from the copy are
    /// ignored.
    /// </summary>
    private void PreparePreviewSite()
    {
        string siteName = "";
        string previewSiteName="";
        string previewSiteKey = "";
        string siteKey = "";
        if (Request["PreviewSiteKey"] != null && Request["PreviewSiteKey"].ToString() != null)
        {
            previewSiteKey = Request["PreviewSiteKey"].ToString();
        }
        if (Request["SiteKey"] != null && Request["SiteKey"].ToString() != null)
        {
            siteKey = Request["SiteKey"].ToString();
        }
        if (Request["SiteName"] != null && Request["SiteName"].ToString() != null)
        {
            siteName = Request["SiteName"].ToString();
            previewSiteName = siteName + "_Preview";
        }

        /// check preview site
        string previewRootPath = Server.MapPath(Request["PreviewSiteRootURL"].ToString());
        string siteRootPath = Server.MapPath(Request["SiteRootURL"].ToString());
        string previewSitePath = Server.MapPath(previewSiteKey);
        string sitePath = Server.MapPath(siteKey);
        try
        {
            if (!System.IO.Directory.Exists(previewRootPath))
            {
                PelsaTia.CommonHelper.SitePublishHelper.CopyPortletSite(siteRootPath, previewRootPath, siteName, previewSiteName, true, false);
            }

            // This is checked after the folder copy, so a freshly copied root that already holds
            // the file is not copied again.
            if ( !System.IO.File.Exists(previewSitePath))
            {
                PelsaTia.CommonHelper.SitePublishHelper.CopyPortletFile(sitePath, previewSitePath, siteName, previewSiteName);
            }
        }
        catch (Exception)
        {
            //site preview maynot exists
        }

    }

    /// <summary>
    /// Returns true when the site file has a matching user, using the same match as SetLoginState,
    /// so the user must exist in both files. On success it also records the IP and browser visit
    /// and saves the site file.
    /// </summary>
    private bool AllowSiteAdmin()
    {
        bool returnValue=false;
        if (siteURL != null)
        {
            XmlDocument siteDoc = new XmlDocument();
            siteDoc.Load(Server.MapPath(siteURL));

            XmlNode userNode;
            if (userAuth == "integrated")
                userNode = siteDoc.SelectSingleNode("//User[@Login=" + XPathLiteral(UserID.Text.Trim().ToLower()) + " or @Login=" + XPathLiteral(UserID.Text.Trim().ToUpper()) + " ]");
            else
                userNode = siteDoc.SelectSingleNode("//User[@Login=" + XPathLiteral(UserID.Text.Trim()) + " and @Password=" + XPathLiteral(SecurityHelper.GenerateHash(Password.Text.Trim())) + "]");
            if (userNode != null)
            {

                XmlNode valid = userNode.SelectSingleNode("Valid[@IP='" + this.Parent.Page.Request.UserHostAddress + "' and @Browser='" + this.Parent.Page.Request.Browser.Browser + "']");
                if (valid == null)
                {
                    valid = siteDoc.CreateNode(XmlNodeType.Element, "Valid", "");
                    XmlAttribute ipAtt = siteDoc.CreateAttribute("IP");
                    ipAtt.Value = this.Parent.Page.Request.UserHostAddress;
                    valid.Attributes.Append(ipAtt);
                    XmlAttribute browserAtt = siteDoc.CreateAttribute("Browser");
                    browserAtt.Value = Request.Browser.Browser;
                    valid.Attributes.Append(browserAtt);
                    XmlAttribute visitTimeAtt = siteDoc.CreateAttribute("VisitDateTime");
                    visitTimeAtt.Value = DateTime.Now.ToFileTime().ToString();
                    valid.Attributes.Append(visitTimeAtt);

                    userNode.AppendChild(valid);

                }
                else
                {
                    valid.Attributes["VisitDateTime"].Value = DateTime.Now.ToFileTime().ToString();
                }


                siteDoc.Save(Server.MapPath(siteURL));
                returnValue = true;
            }
        }
        return returnValue;
    }
    
    
}
