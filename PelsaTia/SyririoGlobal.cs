using System;
using System.Xml;
using System.Web;
using System.Configuration;
namespace PelsaTia
{
    /// <summary>
    /// all other's modal use static variable  
    /// </summary>
    public static class SyririoGlobal
    {
        /// <summary>
        /// These static fields are shared by every request in the application domain.
        /// </summary>
        public static string siteListURL;
        public static string siteListPath;
        public static XmlDocument siteConfigDoc;
        public static string SiteListURL
        {
            get { return siteListURL; }
            set { siteListURL = value; }
        }
        public static string SiteListPath
        {
            get { return siteListPath; }
            set { siteListPath = value; }
        }
        public static XmlDocument SiteListConfigDoc
        {
            get{ return siteConfigDoc; }
            set{ siteConfigDoc= value; }
        }
        /// <summary>
        ///  all Portet Reference need call this function
        ///  to ensure fit configure site list
        /// </summary>
        /// <param name="context"></param>
        /// <returns></returns>
        public static  bool RegisterSiteListArea(HttpContext context)
         {
             bool isSucced = true;
             try
            {
                // SitesListURL replaces the current value only when that setting is present.
                // Otherwise the earlier value is kept.
                if (ConfigurationManager.AppSettings["SitesListURL"] != null)
                    siteListURL = ConfigurationManager.AppSettings["SitesListURL"];              
                siteListPath = context.Server.MapPath(siteListURL);
                // loaded aside and then swapped in, so readers never see an empty or half-loaded list
                XmlDocument loadedDoc = new XmlDocument();
                loadedDoc.Load(siteListPath);
                siteConfigDoc = loadedDoc;
             }
             catch (Exception e)
             {
                 // On any failure, siteConfigDoc keeps its previous document. siteListPath may
                 // already hold the new path.
                 isSucced = false;
             }
             return isSucced;
         }
       public static string portalTopURL = "~/PortletConfig/";
       /// <summary>
       /// Static initializers run in textual order, so this gives "~/PortletConfig/Sites/" and then
       /// "~/PortletConfig/Sites/Temp/". If the order changes, null is concatenated and the result
       /// is just "Sites/".
       /// </summary>
       public static string sitesTopURL = portalTopURL+"Sites/";
       public static string sitesTempURL = sitesTopURL + "Temp/";
       public static string sitesBackupTopURL = "~/App_Data/backups/";
       public static string packageListURL = "~/App_Data/Admin/packages.config";
       public static string packageSourceURL = "~/App_Data/Admin/PackageSources.config";
    }
}
