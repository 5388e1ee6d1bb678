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
            string strNewURL="";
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
                        siteRequestURL = rawUrl.Substring(0, rawUrl.IndexOf(".site") + 5);
                    }
                    else if(rawUrl.IndexOf("?") >= 0)
                        siteRequestURL = rawUrl.Substring(0, rawUrl.IndexOf("?"));
                    else
                        siteRequestURL = rawUrl;
                    siteName = siteRequestURL.Substring(siteRequestURL.LastIndexOf("/") + 1);
                    if (siteName == null || siteName.Length == 0) context.Response.End();
                    strSitePath = ConfigurationManager.AppSettings[siteName];
                }
                else
                {
                    siteName = context.Request["SiteName"].ToString();
                    strSitePath = ConfigurationManager.AppSettings[siteName];
                }
                if (strSitePath == null)
                {
                    context.Response.Redirect("~/ErrorPage.aspx");
                }
                string fileRoot = strSitePath.Substring(0,strSitePath.LastIndexOf("/")+1);
                //target page setting
                if (context.Request["Target"] != null && context.Request["Target"].ToString() != "")
                {
                    targetPage = context.Request["Target"].ToString();                
                }
                else
                    targetPage = "PortalStart.aspx";
                strNewURL = "SiteKey=" + strSitePath+"&SiteRootURL="+fileRoot;
                strNewURL = strNewURL + "&SiteName=" + siteName.Replace(".site", "");
                if (context.Request["SiteURL"] != null && context.Request["SiteURL"].ToString() !="")
                    strNewURL = strNewURL + "&SiteURL=" + context.Request["SiteURL"];
                else {
                    if (rawUrl.IndexOf("?") >= 0)
                        siteRequestURL = rawUrl.Substring(0, rawUrl.IndexOf("?"));
                    else
                        siteRequestURL = rawUrl;
                    strNewURL = strNewURL + "&SiteURL=" + siteRequestURL;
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
                    pageURL = context.Request.PathInfo.Substring(1);
                }
                if (pageURL != "")
                    viewConfigURL = fileRoot + GetViewFromPageURL(context.Server.MapPath(strSitePath), pageURL, ref pageName);
                if (viewConfigURL == "" || viewConfigURL == fileRoot)
                    viewConfigURL = fileRoot + GetViewConfigURL(context.Server.MapPath(strSitePath), ref pageName);
                
                preViewViewConfig = GetPreviewView(fileRoot,pageName);
                string saveConfigureURL="";
                if (context.Request["PageConfigURL"] == null)
                {
                    saveConfigureURL = viewConfigURL;
                }
                else
                    if (context.Request["PageConfigURL"] != null && context.Request["PageConfigURL"].ToString() != "")
                    {
                        saveConfigureURL = preViewViewConfig;
                    }
                strNewURL = strNewURL + "&Page="+pageName;
                strNewURL = strNewURL + "&ViewConfig=" + context.Server.UrlEncode(saveConfigureURL);
                strNewURL = strNewURL + "&SaveConfigureURL=" + context.Server.UrlEncode(viewConfigURL);
                strNewURL = strNewURL + "&PreviewViewConfig=" + context.Server.UrlEncode(preViewViewConfig);               
                if (context.Request["menu"] != null)
                    strNewURL = strNewURL + "&Menu=" + context.Request["menu"].ToString();
                else
                    strNewURL = strNewURL + "&Menu=";
                if (context.Request["Action"] != null)
                    strNewURL = strNewURL + "&Action=" + context.Request["Action"].ToString();
                else
                    strNewURL = strNewURL + "&Action=";                
                if (context.Request["PortletName"] != null)
                    strNewURL = strNewURL + "&PortletName=" + context.Request["PortletName"];
                else
                    strNewURL = strNewURL + "&PortletName=";
                if (context.Request["Instance"] != null && context.Request["Instance"].ToString()!="")
                    strNewURL = strNewURL + "&Instance=" + context.Request["Instance"];
                else
                {
                    strNewURL = strNewURL + "&Instance=";
                }
                if(pagelayoutTemplate!="")
                    strNewURL = strNewURL + "&PageTemplateURL=" + pagelayoutTemplate;                
                //pass other redirect parameter
                System.Collections.Specialized.NameValueCollection nameValue =context.Request.QueryString;
                string key;
                foreach (string param in nameValue.AllKeys)
                {
                    key = param;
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
                            strNewURL = strNewURL + "&" + key + "=" + nameValue[key];
                            break;
                    }
                }
                //first 
                context.RewritePath(targetPage, "", strNewURL);
                //second
                context.Server.Execute(targetPage, true);                
            }
            catch (Exception e)
            {
                context.Response.Write(HttpUtility.HtmlEncode(e.Message + "|" + strNewURL));
            }
        }
        public string GetPortletConfig(string site_configur_path ,ref string pageName)
        {
            string fileURL = "";
            XmlDocument elementDoc;
            try
            {
                elementDoc = new XmlDocument();
                elementDoc.Load(site_configur_path);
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
            string relativeRoot=site_configur_path.Substring (0,site_configur_path.LastIndexOf("\\")+1 );
            return relativeRoot+fileURL;
        }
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
                    if(configNode.Attributes["LayoutTemplateURL"]!=null)
                        pagelayoutTemplate=configNode.Attributes["LayoutTemplateURL"].Value;
                }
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
        protected string GetPreviewViews(string sourceConfigure)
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
            string previewViewConfig = "";
            string prefixStr = "";
            previewViewConfig = viewURL + prefixStr + pageName + "_Preview.config";
            return previewViewConfig;
            
        }
        #endregion      
        private string pagelayoutTemplate = "";

	}

}
