/*
 * Publishes and reverts a portal site by moving pages, layouts and referenced files between a
 * preview site folder and a production site folder, driven by the Status attributes in the preview
 * site's XML configuration. PublishSiteConfig walks that document: it copies Added or Edited
 * layouts, removes Deleted layouts and pages, and copies Edited or Drafted pages through
 * CopyPortletFile, which marks portlets Published and rewrites site names in .config copies. It
 * then saves the preview document, copies it to production, writes a sitemap from its page list
 * and clears page cache per page or for the whole site. RevertSiteConfig copies selected pages
 * back from production to preview. The remaining members copy a whole site folder, or read and
 * append entries in a site list file.
 */
using System;
using System.IO;
using System.Collections.Generic;
using System.Web;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Xml;


namespace PelsaTia.CommonHelper
{
    /// <summary>
    /// All members are static and work on file system paths and XML configuration files. The
    /// publish and revert methods also read values from the current request and map URLs to
    /// physical paths through the page's Server object.
    /// </summary>
    public class SitePublishHelper
    {
       
        /// <summary>
        /// The SiteMapName 
        /// </summary>
        public static string siteMapName = "SiteMap.xml";

        /// <summary>
        /// The backup folder URL under the portal top URL is fixed when the static fields
        /// initialise, so a later change to portalTopURL does not change this value.
        /// </summary>
        public static string backupRootURL = SyririoGlobal.portalTopURL + "Backup/";

        /// <summary>
        /// 复制站点 复制站点所有页面
        /// </summary>
        /// <param name="SiteFromPath"></param>
        /// <param name="SiteToPath"></param>
        /// <param name="FromSiteName"></param>
        /// <param name="NewSiteName"></param>
        /// <param name="deepCopy">copy the sub folders as well</param>
        /// <param name="deleteSource">delete the source files after copying</param>
        /// <returns></returns>
        public static bool CopyPortletSite(string SiteFromPath, string SiteToPath,string FromSiteName,string NewSiteName, bool deepCopy, bool deleteSource)
        {
            bool IsFinished = true;

            // The target folder is created first so the file copies below can succeed into a new
            // tree. Each recursive call does the same for its own subfolder.
            if (!Directory.Exists(SiteToPath)) Directory.CreateDirectory(SiteToPath);


            DirectoryInfo SiteDir = new DirectoryInfo(SiteFromPath);
            DirectoryInfo SiteToDir = new DirectoryInfo(SiteToPath);

            foreach (FileInfo file in SiteDir.GetFiles())
            {
                string toFile = Path.Combine(SiteToDir.ToString(), file.Name);
                if (File.Exists(toFile))
                {
                    FileInfo aimFileInfo = new FileInfo(toFile);
                    // An existing target is overwritten only when its size or last write time
                    // differs from the source, so unchanged files are left alone. A .config file
                    // is still rewritten below in both cases.
                    if (file.Length != aimFileInfo.Length || file.LastWriteTime != aimFileInfo.LastWriteTime)
                    {
                        file.CopyTo(toFile, true);
                    }
                }
                else
                {
                    file.CopyTo(toFile);
                }

                // Site name paths are rewritten in each copied .config file. With FromSiteName
                // 'Preview' and NewSiteName 'Main', 'Preview/Theme/' becomes 'Main/Theme/' and
                // '/Preview/Page.config' becomes '/Main/Page.config'.
                if (file.Name.EndsWith(".config"))
                {
                    XmlDocument fileDocumet = new XmlDocument();
                    // With no resolver, external DTDs and entities referenced by the file are not
                    // fetched during Load.
                    fileDocumet.XmlResolver = null;
                    fileDocumet.Load(toFile);



                    string innerXML = "";
                    // The Theme and LayoutTemplate replacements need no leading slash, so they
                    // also catch relative paths such as 'Preview/Theme/a.css'. The third
                    // replacement covers any other '/Name/' path segment.
                    innerXML = fileDocumet.InnerXml.Replace(FromSiteName + "/Theme/", NewSiteName + "/Theme/");
                    innerXML = innerXML.Replace(FromSiteName + "/LayoutTemplate/", NewSiteName + "/LayoutTemplate/");
                    innerXML = innerXML.Replace("/" + FromSiteName + "/", "/" + NewSiteName + "/");
                    // Assigning InnerXml reparses the whole text, so the replaced text must still
                    // be well-formed XML or this line throws.
                    fileDocumet.InnerXml = innerXML;
                    fileDocumet.Save(toFile);
                }

            }

            foreach (DirectoryInfo dir in SiteDir.GetDirectories())
            {
                string dirFromPath = dir.FullName;
                string dirToPath = Path.Combine(SiteToPath, dir.Name);

                // Subfolders are visited only when deepCopy is set, and always with deleteSource
                // false, so source files are removed only at the top level.
                if (deepCopy) CopyPortletSite(dir.FullName, dirToPath, FromSiteName, NewSiteName, true, false);
            }

            // Only the files directly in the source folder are deleted. Its subfolders and the
            // folder itself remain.
            if (deleteSource)
            {
                foreach (FileInfo file in SiteDir.GetFiles())
                {
                    file.Delete();
                }
            }
            return IsFinished;
        }

        /// <summary>
        /// Copy one file of a site to another site.
        /// Edited portlets of a configuration file are set to published and the site name is replaced in the copy.
        /// When the source file does not exist, the target file is removed.
        /// </summary>
        /// <param name="FileFromPath"></param>
        /// <param name="FileToPath"></param>
        /// <param name="FromSiteName"></param>
        /// <param name="NewSiteName"></param>
        /// <returns></returns>
        public static bool CopyPortletFile(string FileFromPath, string FileToPath, string FromSiteName, string NewSiteName)
        {
            bool IsFinished = true;
            try
            {
                // If the source exists it is copied. Otherwise an existing target is deleted, so a
                // file removed on the source side is also removed on the target side.
                if (File.Exists(FileFromPath))
                {
                    // Paths are split on the platform directory separator, so both arguments must
                    // be physical paths. For example, 'C:\site\a.config' gives the name
                    // 'a.config'.
                    string fromFileName = FileFromPath.Substring(FileFromPath.LastIndexOf(System.IO.Path.DirectorySeparatorChar) + 1);
                    int splitIndex = FileToPath.LastIndexOf(System.IO.Path.DirectorySeparatorChar);
                    // toFolder keeps the trailing separator, so 'toFolder + fromFileName' below
                    // forms a valid path without adding a separator.
                    string toFolder = FileToPath.Substring(0, splitIndex + 1);
                    string toFileName = FileToPath.Substring(splitIndex + 1);
                    if (!Directory.Exists(toFolder)) Directory.CreateDirectory(toFolder);

                    // For .config sources, the source file itself is changed and saved before it
                    // is copied, so the source also ends up with every Edited or Drafted portlet
                    // marked Published.
                    if (FileFromPath.EndsWith(".config"))
                    {
                        XmlDocument fromDocument = new XmlDocument();
                        fromDocument.XmlResolver = null;
                        fromDocument.Load(FileFromPath);

                        //publish edited portlets
                        XmlNodeList portletList = fromDocument.SelectNodes("//Portlet[@Status='Edited' or @Status='Drafted']");
                        for (int i = 0; i < portletList.Count; i++)
                        {
                            portletList[i].Attributes["Status"].Value = "Published";

                            // IconURL takes the backed-up icon unless that is missing or points at
                            // the pencil image; in those cases the default portlet icon is used.
                            // Each such portlet must have an IconURL attribute, or the access
                            // throws and the method returns false.
                            if (portletList[i].Attributes["BKIconURL"] != null && !portletList[i].Attributes["BKIconURL"].Value.Contains("Images/Pencil.png"))
                            {
                                portletList[i].Attributes["IconURL"].Value = portletList[i].Attributes["BKIconURL"].Value;
                            }
                            else
                            {
                                portletList[i].Attributes["IconURL"].Value = "~/Images/Icon/portlet_small.gif";
                            }
                        }
                        fromDocument.Save(FileFromPath);
                    }

                    // When the target name differs from the source name, the copy keeps the source
                    // name inside the target folder. For example, copying 'a.config' to
                    // '...\b.config' writes '...\a.config'.
                    if (fromFileName == toFileName)
                        File.Copy(FileFromPath, FileToPath, true);
                    else
                        File.Copy(FileFromPath, toFolder + fromFileName, true);
                }
                else if (File.Exists(FileToPath))
                {
                    File.Delete(FileToPath);
                }

                // This runs after both branches. A copied .config target gets the same three site
                // name replacements as in CopyPortletSite. In the delete branch the target no
                // longer exists, so the step is skipped.
                if (FileFromPath.EndsWith(".config") && File.Exists(FileToPath))
                {
                    XmlDocument toDocument = new XmlDocument();
                    toDocument.XmlResolver = null;
                    toDocument.Load(FileToPath);

                    string innerXML = "";
                    innerXML = toDocument.InnerXml.Replace(FromSiteName + "/Theme/", NewSiteName + "/Theme/");
                    innerXML = innerXML.Replace(FromSiteName + "/LayoutTemplate/", NewSiteName + "/LayoutTemplate/");
                    innerXML = innerXML.Replace("/" + FromSiteName + "/", "/" + NewSiteName + "/");
                    toDocument.InnerXml = innerXML;
                    toDocument.Save(FileToPath);
                }
            }
            catch (Exception)
            {
                // Any exception, whether from I/O, XML parsing or a missing attribute, shows up
                // only as a false return. Work done before the failure is not undone.
                IsFinished = false;
            }
            return IsFinished;
        }

        /// <summary>
        /// Get the configuration URL of a site from the site list
        /// </summary>
        /// <param name="siteListPath"></param>
        /// <param name="sitekey"></param>
        /// <returns></returns>
        public static string GetSiteConfiguration(string siteListPath, string sitekey)
        {
            string configuration = "";
            try
            {
                XmlDocument siteListDoc = new XmlDocument();
                siteListDoc.XmlResolver = null;
                siteListDoc.Load(siteListPath);
                // SiteUserHelper.XPathLiteral turns the key into an XPath literal before it is
                // joined into the query. The first Site element whose Name matches is used.
                XmlNode siteNode = siteListDoc.SelectSingleNode("//Site[@Name=" + SiteUserHelper.XPathLiteral(sitekey) + "]");
                if (siteNode != null)
                {
                    // The empty catch makes the method return an empty string when the file cannot
                    // be loaded or the matched Site has no Configuration attribute. It also
                    // returns an empty string when no Site matches.
                    configuration = siteNode.Attributes["Configuration"].Value;
                }
            }
            catch (Exception)
            {
            }
            return configuration;
        }

        /// <summary>
        /// Add a site to the site list
        /// </summary>
        /// <param name="siteListPath"></param>
        /// <param name="siteConfigURL"></param>
        /// <param name="siteKey"></param>
        /// <param name="ownerMail"></param>
        /// <returns></returns>
        public static bool AddSiteConfiguration(string siteListPath, string siteConfigURL, string siteKey, string ownerMail)
        {
            bool IsFinished = true;
            try
            {
                XmlDocument siteListDoc = new XmlDocument();
                siteListDoc.XmlResolver = null;
                siteListDoc.Load(siteListPath);
                XmlNode siteListNode = siteListDoc.SelectSingleNode("//SiteList");
                // The new Site gets a fresh GUID as Key, siteKey as Name and an empty Description.
                // Nothing checks for an existing Name, so calling this twice with the same key
                // adds two entries.
                XmlNode siteNode = siteListDoc.CreateNode(XmlNodeType.Element, "Site", "");

                XmlAttribute keyAttribute = siteListDoc.CreateAttribute("Key");
                keyAttribute.Value = Guid.NewGuid().ToString();
                XmlAttribute nameAttribute = siteListDoc.CreateAttribute("Name");
                nameAttribute.Value = siteKey;
                XmlAttribute descriptionAttribute = siteListDoc.CreateAttribute("Description");
                descriptionAttribute.Value = "";
                XmlAttribute configurationAttribute = siteListDoc.CreateAttribute("Configuration");
                configurationAttribute.Value = siteConfigURL;
                XmlAttribute ownerMailAttribute = siteListDoc.CreateAttribute("OwnerMail");
                ownerMailAttribute.Value = ownerMail;

                siteNode.Attributes.Append(keyAttribute);
                siteNode.Attributes.Append(nameAttribute);
                siteNode.Attributes.Append(descriptionAttribute);
                siteNode.Attributes.Append(configurationAttribute);
                siteNode.Attributes.Append(ownerMailAttribute);
                // The entry is appended as the last child of the first SiteList element. If there
                // is no SiteList element, the append throws and the method returns false without
                // saving.
                siteListNode.AppendChild(siteNode);
                siteListDoc.Save(siteListPath);
            }
            catch (Exception)
            {
                IsFinished = false;
            }
            return IsFinished;
        }

        /// <summary>
        /// copy layout and page configuration from the preview site to main site
        /// the previewSite configuration file will be modified
        /// </summary>
        /// <param name="prodSiteURL"></param>
        /// <param name="previewSiteURL"></param>
        public static void PublishSiteConfig(System.Web.UI.Page currentPage, string prodSiteURL, string previewSiteURL, string siteName, string previewSiteName, string selectedPageList, string selectedLayoutList, bool copyPageFromTemplate)
        {
            // SiteRootURL, PreviewSiteRootURL and Page must be present in the request. These lines
            // sit outside the try, so a missing value throws before any file is touched.
            string siteRootURL = currentPage.Request["SiteRootURL"].ToString();
            string previewSiteRootURL = currentPage.Request["PreviewSiteRootURL"].ToString();
            string pageContextKey = currentPage.Request["Page"].ToString();


            string prodSiteRootPath = currentPage.Server.MapPath(siteRootURL);
            string previewSiteRootPath = currentPage.Server.MapPath(previewSiteRootURL);

            // Per-page cache files live under this PageCache URL, in folders named after each
            // page's Name.
            string prodSitePageCacheURL = siteRootURL + "/PageCache/";
            string pageCacheClean = "";

            bool IsSiteChanged = false;
            bool IsPageChanged = false;
            bool isTemplatePageChanged = false;
            bool IsLayoutChanged = false;
            try
            {
                XmlDocument previewSiteDoc = new XmlDocument();
                previewSiteDoc.XmlResolver = null;
                //prepare: move the previewSite to the prodSite
                previewSiteDoc.Load(currentPage.Server.MapPath(previewSiteURL));

               //Verify wether it should clear page cache
                XmlNode SiteNode = previewSiteDoc.SelectSingleNode("//Site");
                // PageCacheClean on the first Site element controls cache clearing. 'page' clears
                // the cache for each published page inside the loop, 'site' clears the whole
                // production PageCache folder at the end, and any other value clears nothing.
                if ((SiteNode.Attributes["PageCacheClean"] != null) && (SiteNode.Attributes["PageCacheClean"].Value != ""))
                {
                    pageCacheClean = SiteNode.Attributes["PageCacheClean"].Value;
                }

                // Deleted pages are archived before removal unless ArchivePreview is exactly
                // 'false'.
                bool archivePageWhenCopymainPage = true;
                if ((SiteNode.Attributes["ArchivePreview"] !=null )&&(SiteNode.Attributes["ArchivePreview"].Value == "false"))
                {
                    archivePageWhenCopymainPage = false;
                }
                //modify layout
                XmlNodeList layoutNodeList = previewSiteDoc.SelectNodes("//*/LayoutTemplate[@Status='Added' or @Status='Edited']");
                for (int i = 0; i < layoutNodeList.Count; i++)
                {
                    // A null list selects every layout. Otherwise a layout is taken when its Name
                    // occurs anywhere in the list string; for example, 'Main' is found in
                    // 'MainWide,Side'.
                    if ((selectedLayoutList != null)&&(selectedLayoutList.IndexOf(layoutNodeList[i].Attributes["Name"].Value) == - 1))
                    {
                        continue;
                    }

                    string layoutURL =layoutNodeList[i].Attributes["URL"].Value;
                    string layoutRealPath = currentPage.Server.MapPath(layoutURL);
                    // The production path comes from swapping the '/previewSiteName/' segment for
                    // '/siteName/'. For example, '~/Preview/LayoutTemplate/L1/L1.config' maps to
                    // '~/Main/LayoutTemplate/L1/L1.config'.
                    string toLayoutRealPath = currentPage.Server.MapPath(layoutURL.Replace("/" + previewSiteName + "/", "/" + siteName + "/"));
                    string layoutPath = layoutRealPath.Substring(0, layoutRealPath.LastIndexOf(System.IO.Path.DirectorySeparatorChar));
                    string toLayoutPath =  toLayoutRealPath.Substring(0, toLayoutRealPath.LastIndexOf(System.IO.Path.DirectorySeparatorChar));
                    // layoutName is passed as CopyFolder's ignore list. Files whose names occur
                    // within it, including the layout configuration itself, are skipped there
                    // because CopyPortletFile has already copied that file.
                    string layoutName = layoutURL.Substring( layoutURL.LastIndexOf("/") + 1);

                    //copy layout configuraion
                    SitePublishHelper.CopyPortletFile(layoutRealPath,toLayoutRealPath, previewSiteName, siteName);

                    //copy files under the layout folder (backup zip, js, css)
                    UnZipFile.CopyFolder(layoutPath, toLayoutPath, layoutName);
                    IsLayoutChanged = true;
                    // The status changes only in the in-memory document. It reaches disk when the
                    // document is saved near the end.
                    layoutNodeList[i].Attributes["Status"].Value = "Published";
                }

                //modify layout for delete items
                bool needCheck = true;
                // Each pass takes the first Deleted layout. An unselected layout is marked
                // Cancelled so the next query moves past it, and a processed one is removed from
                // the document. When none remain, the Cancelled marks go back to Deleted, so
                // unselected deletions stay pending for a later publish.
                while (needCheck)
                {
                    XmlNode cNode = previewSiteDoc.SelectSingleNode("//*/LayoutTemplate[@Status='Deleted']");
                    if (cNode != null)
                    {
                        if ((selectedLayoutList != null) && (selectedLayoutList.IndexOf(cNode.Attributes["Name"].Value) == -1))
                        {
                            cNode.Attributes["Status"].Value = "Cancelled";
                            continue; 
                        }

                        string layoutURL = cNode.Attributes["URL"].Value;
                        string layoutRealPath = currentPage.Server.MapPath(layoutURL);
                        string toLayoutRealPath = currentPage.Server.MapPath(layoutURL.Replace("/" + previewSiteName + "/", "/" + siteName + "/"));
                        string layoutPath = layoutRealPath.Substring(0, layoutRealPath.LastIndexOf(System.IO.Path.DirectorySeparatorChar));
                        string toLayoutPath = toLayoutRealPath.Substring(0, toLayoutRealPath.LastIndexOf(System.IO.Path.DirectorySeparatorChar));
                       
                        

                        try
                        {
                            // Both the preview and production layout folders are deleted
                            // recursively. If the preview delete throws, the production delete is
                            // skipped. Either way the error is swallowed and the node is still
                            // removed.
                            System.IO.Directory.Delete(layoutPath, true);
                            System.IO.Directory.Delete(toLayoutPath, true);
                        }
                        catch (Exception ex)
                        { }
                        cNode.ParentNode.RemoveChild(cNode);
                        IsLayoutChanged = true;
                    }
                    else
                    {
                        needCheck = false;
                        XmlNodeList cancelList = previewSiteDoc.SelectNodes("//*/LayoutTemplate[@Status='Cancelled']");
                        for (int j = 0; j < cancelList.Count; j++)
                        {
                            cancelList[j].Attributes["Status"].Value = "Deleted";
                        }
                    }
                }
               
                //Move delete
                needCheck = true;
                // This loop handles Deleted pages with the same Cancelled marking as the layout
                // loop above, so it ends once every selected deletion has been removed from the
                // document.
                while (needCheck)
                {
                    XmlNode cNode = previewSiteDoc.SelectSingleNode("//*/Page[@Status='Deleted']");
                    if (cNode != null)
                    {

                        if ((selectedPageList != null) && (selectedPageList.IndexOf(cNode.Attributes["Name"].Value) == -1))
                        {
                            cNode.Attributes["Status"].Value = "Cancelled";
                            continue; 
                        }

                        // The View attribute is a path relative to the site root and is appended
                        // to both the preview root URL and the production root URL.
                        string previewFilepath = cNode.Attributes["View"].Value;
                        //backup
                        string previewFile = previewSiteRootURL + previewFilepath;
                        string prodFile =siteRootURL+ previewFilepath;
                        try
                        {
                           //Archive html first
                            if (archivePageWhenCopymainPage)
                            {
                                // The archive folder is created on demand under the production
                                // site root. The archived copy keeps the page's View path appended
                                // to that folder.
                                string archivePageFolder = currentPage.Server.MapPath(siteRootURL + "/Archive/");
                                if (!Directory.Exists(archivePageFolder)) Directory.CreateDirectory(archivePageFolder);
                               
                                string archivePageFile = archivePageFolder + previewFilepath;
                                System.IO.File.Copy(currentPage.Server.MapPath(prodFile), archivePageFile);
                            }

                            //Delete preview and yimport file
                            System.IO.File.Delete(currentPage.Server.MapPath(previewFile));
                            System.IO.File.Delete(currentPage.Server.MapPath(prodFile));


                        }
                        catch (Exception ex)
                        { }
                        

                        // The node is removed and the site counted as changed even when the file
                        // operations above failed, because their errors are swallowed.
                        cNode.ParentNode.RemoveChild(cNode);
                        IsSiteChanged = true;
                    }
                    else
                    {
                        needCheck = false;
                        //Restore previous Cancel items to Delete level
                        XmlNodeList cancelList = previewSiteDoc.SelectNodes("//*/Page[@Status='Cancelled']");
                        for (int i = 0; i < cancelList.Count; i++)
                        {
                            cancelList[i].Attributes["Status"].Value = "Deleted";
                        }
                    }
                                       
                }
                                

                string tempOrderConfigString;
                if (currentPage.Request["OrderList"] != null)
                {
                    tempOrderConfigString = currentPage.Request["OrderList"].ToString();
                }


                //Move creat/edit
                XmlNodeList pageToPublish = previewSiteDoc.SelectNodes("//Page[@Status='Edited' or @Status='Drafted']");
                for (int i = 0; i < pageToPublish.Count; i++)
                {
                    if ((selectedPageList != null) && (selectedPageList.IndexOf(pageToPublish[i].Attributes["Name"].Value) == -1))
                    {
                        continue;
                    }

                    string filepath = pageToPublish[i].Attributes["View"].Value;
                    string fromFile = currentPage.Server.MapPath(previewSiteRootURL + filepath);
                    string toFile = siteRootURL + filepath;
                    try
                    {
                        // A page without a Template attribute equal to 'true' is simply copied. A
                        // template page is copied the same way, and with copyPageFromTemplate the
                        // pages built from it are also regenerated and published.
                        if(null == pageToPublish[i].Attributes["Template"] || pageToPublish[i].Attributes["Template"].Value.ToLower()!="true")
                        {
                            SitePublishHelper.CopyPortletFile(fromFile, currentPage.Server.MapPath(toFile),previewSiteName,siteName);
                        }
                        else
                        {
                            //create special page
                            SitePublishHelper.CopyPortletFile(fromFile, currentPage.Server.MapPath(toFile),previewSiteName,siteName);

                            if (copyPageFromTemplate)
                            {
                                // A PortalPanel, pointed at the optional PreviewViewConfig portlet
                                // path, regenerates in preview the pages built from this template.
                                // CopyTemplatePage then copies every page whose ReferPage names it
                                // to production.
                                PortalPanel panel = new PortalPanel();
                                string PreviewViewConfigurePath = "";
                                if (currentPage.Request["PreviewViewConfig"] != null)
                                    PreviewViewConfigurePath = currentPage.Request["PreviewViewConfig"].ToString();

                                if (PreviewViewConfigurePath != "")
                                    panel.PortletConfigurePath = currentPage.Server.MapPath(PreviewViewConfigurePath);

                                panel.Page = currentPage;
                                panel.UpdatePageFromTemplate(previewSiteURL,"", pageToPublish[i].Attributes["Name"].Value);
                                CopyTemplatePage(previewSiteDoc, pageToPublish[i].Attributes["Name"].Value, previewSiteRootPath, prodSiteRootPath,previewSiteName,siteName);
                            }
                        }


                        //Copy referenced file
                        bool hasReferenced = true;
                        // Each ToPublish child names a referenced file. The file is copied from
                        // preview to production and the child is removed, so the loop ends when
                        // none remain and a later publish does not copy the file again.
                        while (hasReferenced)
                        {
                            XmlNode toPublishNode = pageToPublish[i].SelectSingleNode("ToPublish");
                            if (toPublishNode != null)
                            {

                                string referencedFileURL = toPublishNode.Attributes["URL"].Value;
                                string referencedFileRealPath = currentPage.Server.MapPath(referencedFileURL);
                                string toReferencedFileRealPath = currentPage.Server.MapPath(referencedFileURL.Replace("/" + previewSiteName + "/", "/" + siteName + "/"));

                                SitePublishHelper.CopyPortletFile(referencedFileRealPath, toReferencedFileRealPath, previewSiteName, siteName);

                                toPublishNode.ParentNode.RemoveChild(toPublishNode);
                                IsLayoutChanged = true;

                            }
                            else
                            {
                                hasReferenced = false;
                            }
                        }


                        // This is reached only when the copies above did not throw. A failure
                        // leaves the page Edited or Drafted, because the catch below swallows it,
                        // so the page is tried again on the next publish.
                        pageToPublish[i].Attributes["Status"].Value = "Published";
                        IsPageChanged = true;

                      
                        if (pageCacheClean == "page")
                        {
                            
                            string filePageName = "";
                            // The cache file name uses PageURL when it is set and not blank.
                            // Otherwise PageHelper.GetPathURL builds it from the page's Name and
                            // Title.
                            if (pageToPublish[i].Attributes["PageURL"] != null && pageToPublish[i].Attributes["PageURL"].Value.Trim() != "")
                                filePageName = pageToPublish[i].Attributes["PageURL"].Value;
                            else
                                filePageName = PageHelper.GetPathURL(previewSiteDoc, pageToPublish[i].Attributes["Name"].Value, pageToPublish[i].Attributes["Title"].Value);

                            string dataFileName = PageHelper.GetCachePageLocation(
                                prodSitePageCacheURL, pageToPublish[i].Attributes["Name"].Value, filePageName);
                            string dataFileRealPath = currentPage.Server.MapPath(dataFileName);
                            if (System.IO.File.Exists(dataFileRealPath))
                                System.IO.File.Delete(dataFileRealPath);

                            //Set page cache folder clear 
                            string pageCacheFolderPath = currentPage.Server.MapPath(prodSitePageCacheURL + pageToPublish[i].Attributes["Name"].Value);
                            // Besides the single cache file removed above, everything inside the
                            // page's own cache folder is cleared.
                            SitePublishHelper.CleanupPageCache(pageCacheFolderPath);
                        }
                    }
                    catch (Exception ex)
                    {
                        
                    }
                }

                bool containsUnpublishedPortlet = false;
                // Unpublished portlets under any Category force the save and copy below, even when
                // no page or layout changed.
                XmlNodeList unpublishedPortlets = previewSiteDoc.SelectNodes("//Category/Portlet[@Status!='Published']");
                if (unpublishedPortlets.Count > 0)
                {
                    containsUnpublishedPortlet = true;
                }
                
                if (IsSiteChanged || IsPageChanged || IsLayoutChanged || isTemplatePageChanged || containsUnpublishedPortlet)
                {
                    // The preview document is written to disk first because the copy below reads
                    // the saved file, not the in-memory document.
                    previewSiteDoc.Save(currentPage.Server.MapPath(previewSiteURL));
                    //Copy config to prod
                    SitePublishHelper.CopyPortletFile(currentPage.Server.MapPath(previewSiteURL), currentPage.Server.MapPath(prodSiteURL), previewSiteName, siteName);

                    //generate sitemap file
                    XmlNode pageListNode = previewSiteDoc.SelectSingleNode("//PageList");
                    // The sitemap is built from the preview document's page list after this
                    // publish's changes and is written into the production config folder.
                    GenerateSiteMap(currentPage, siteName, currentPage.Server.MapPath(prodSiteURL), pageListNode);

                    XmlNode portletListNode = previewSiteDoc.SelectSingleNode("//PortletList");
                    if (portletListNode != null)
                    {
                        // previewSiteDoc is reused to load the shared portlet list named by
                        // ShareListLink. Only Edited portlets there are marked Published; Drafted
                        // ones are left as they are.
                        string shareViewConfigPath = portletListNode.Attributes["ShareListLink"].Value;
                        previewSiteDoc.Load(currentPage.Server.MapPath(shareViewConfigPath));

                        //clear edited status
                        XmlNodeList pledited = previewSiteDoc.SelectNodes("//Portlet[@Status='Edited']");
                        for (int i = 0; i < pledited.Count; i++)
                        {
                            pledited[i].Attributes["Status"].Value = "Published";

                            if (pledited[i].Attributes["BKIconURL"] != null && !pledited[i].Attributes["BKIconURL"].Value.Contains("Images/Pencil.png"))
                            {
                                pledited[i].Attributes["IconURL"].Value = pledited[i].Attributes["BKIconURL"].Value;
                            }
                            else
                            {
                                pledited[i].Attributes["IconURL"].Value = "~/Images/Icon/portlet_small.gif";
                            }
                        }
                        previewSiteDoc.Save(currentPage.Server.MapPath(shareViewConfigPath));

                    }
                }

                
               
               
            }
            catch (Exception ex)
            {
                // Errors inside the try are rethrown, so the site-wide cache clear below runs only
                // after a publish that did not throw.
                throw;
            }
            
            //Set site cache clear 
            if (pageCacheClean == "site")
            {
                string prodCachePath = currentPage.Server.MapPath(prodSitePageCacheURL);
                SitePublishHelper.CleanupPageCache(prodCachePath);
                                          
            }

        }

        /// <summary>
        /// Deletes every file directly in the folder and every subfolder recursively, leaving the
        /// folder itself. A missing folder or a locked item ends the method quietly, and items
        /// after the failing one stay in place.
        /// </summary>
        public static void CleanupPageCache(string pageCacheRootPath)
        {
                       
            try
            {
                //clean Page file
                string[] cacheFileNameList = Directory.GetFiles(pageCacheRootPath);
                for (int j = 0; j < cacheFileNameList.Length; j++)
                {
                    string cacheFileName = cacheFileNameList[j];
                    System.IO.File.Delete(cacheFileName);
                }

                //delete the cache folders
                cacheFileNameList = Directory.GetDirectories(pageCacheRootPath);
                for (int j = 0; j < cacheFileNameList.Length; j++)
                {
                    string cacheFileName = cacheFileNameList[j];
                    System.IO.Directory.Delete(cacheFileName, true);
                }
            }
            catch (Exception ex)
            {                
            }
                 

        }

        

        /// <summary>
        /// Writes a sitemap file named siteMapName next to the production config. The page list is
        /// cloned, each visible non-template Page gets its attributes replaced by loc, lastmod and
        /// title children, invisible pages are dropped, and element names are switched to url by
        /// text replacement.
        /// </summary>
        private static void GenerateSiteMap(Page currentPage, string siteName, string prodConfiguPath, XmlNode pageListNode)
        {
            XmlDocument siteMap = new XmlDocument();

            // The clone is a separate document, so the edits below do not touch the preview
            // configuration passed in.
            siteMap.LoadXml(pageListNode.OuterXml);

            string fileName = prodConfiguPath.Substring(0, prodConfiguPath.LastIndexOf(System.IO.Path.DirectorySeparatorChar) + 1) + siteMapName;

            //copy page information
            XmlNodeList pages = pageListNode.SelectNodes("//*/Page[@Visible='True' and @Template='False']");
            XmlNodeList siteMapPages = siteMap.SelectNodes("//*/Page[@Visible='True' and @Template='False']");
            for (int i = 0; i < pages.Count; i++)
            {
                // Removing the attributes leaves only the child elements: any nested Page elements
                // plus the ones appended below.
                siteMapPages[i].Attributes.RemoveAll();
                XmlAttributeCollection pageAttributes = pages[i].Attributes;
                string pageFullURL = "";

                //generate true url
                if (pageAttributes["PageURL"].Value != "")
                    pageFullURL = currentPage.ResolveUrl("~/" + siteName + "/" + pageAttributes["PageURL"].Value);
                else
                    pageFullURL = currentPage.ResolveUrl("~/" + siteName + "/" + pageAttributes["Title"].Value);

                //add URL
                XmlNode urlNode = siteMap.CreateNode(XmlNodeType.Element, "loc", "");
                if (currentPage.Request.Url.Port == 80)
                    pageFullURL = currentPage.Request.Url.Scheme + "://" + currentPage.Request.Url.Host + pageFullURL;
                else
                    pageFullURL = currentPage.Request.Url.Scheme + "://" + currentPage.Request.Url.Host + ":" + currentPage.Request.Url.Port + pageFullURL;
                urlNode.InnerText = pageFullURL;
                siteMapPages[i].AppendChild(urlNode);

                //add lastmod
                XmlNode lastmodNode = siteMap.CreateNode(XmlNodeType.Element, "lastmod", "");
                string lastmod = pageAttributes["UpdateDate"].Value;
                // UpdateDate must contain a space after its date part, or this Substring throws. A
                // value shaped like 'yyyy/M/d h:mm' becomes 'yyyy-M-d'.
                lastmod = lastmod.Substring(0, lastmod.IndexOf(" "));
                lastmod = lastmod.Replace("/", "-");
                lastmodNode.InnerText = lastmod;
                siteMapPages[i].AppendChild(lastmodNode);

                //add CustomTitle
                XmlNode customTitleNode = siteMap.CreateNode(XmlNodeType.Element, "title", "");
                customTitleNode.InnerText = pageAttributes["Title"].Value;
                siteMapPages[i].AppendChild(customTitleNode);

            }
            //remove invisible pages
            siteMapPages = siteMap.SelectNodes("//*/Page[@Visible='False']");
            for (int i = 0; i < siteMapPages.Count; i++)
            {
                siteMapPages[i].ParentNode.RemoveChild(siteMapPages[i]);
            }

            string sitemapXml = "<?xml version=\"1.0\" encoding=\"UTF-8\"?><urlset xmlns=\"http://www.sitemaps.org/schemas/sitemap/0.9\">"
                + siteMap.InnerXml + "</urlset>";
            // The PageList tags must be removed before the '<Page' replacement, or '<PageList>'
            // would turn into '<urlList>'.
            sitemapXml = sitemapXml.Replace("<PageList>", "");
            sitemapXml = sitemapXml.Replace("</PageList>", "");

            // Replacing '<Page' handles both bare '<Page>' tags and opening tags that still carry
            // attributes. Being textual, it renames nested pages as well.
            sitemapXml = sitemapXml.Replace("<Page", "<url");
            sitemapXml = sitemapXml.Replace("<Page", "<url");
            sitemapXml = sitemapXml.Replace("</Page>", "</url>");

            // Any existing sitemap file is overwritten.
            File.WriteAllText(fileName, sitemapXml);
        }

        private static void IterateNode(XmlNode node)
        {
            foreach (XmlNode childNode in node.SelectNodes("Page"))
            {
                IterateNode(childNode);
            }
        }

        /// <summary>
        /// Copies from preview to production every page whose ReferPage equals templateName, and
        /// recurses into such pages that are themselves templates, so chains of templates are
        /// followed. An exception for one page marks that page's Status as Error and makes the
        /// result false, while the remaining pages are still processed.
        /// </summary>
        private static bool CopyTemplatePage(XmlDocument siteDoc, string templateName, string previewSiteRootPath, string prodSiteRootPath, string previewSiteName, string siteName)
        {
            bool rtn = true;
            // collect page that current page is templatePage
            XmlNodeList templatedPageNodeList = siteDoc.SelectNodes("//*/Page[@ReferPage=" + SiteUserHelper.XPathLiteral(templateName) + "]");
            for (int i = 0; i < templatedPageNodeList.Count; i++)
            {               
                string filepath = templatedPageNodeList[i].Attributes["View"].Value; 
                
                string fromFile = previewSiteRootPath + filepath;
                string toFile = prodSiteRootPath + filepath;
                try
                {
                    CopyPortletFile(fromFile, toFile, previewSiteName, siteName);
                    if (templatedPageNodeList[i].Attributes["Template"] !=null  && templatedPageNodeList[i].Attributes["Template"].Value .ToLower()=="true")
                    {
                        CopyTemplatePage(siteDoc,templatedPageNodeList[i].Attributes["Name"].Value,previewSiteRootPath,
                        prodSiteRootPath, previewSiteName,siteName);
                    }
                }
                catch (Exception ex)
                {
                    templatedPageNodeList[i].Attributes["Status"].Value = "Error";
                    rtn = false;
                }                
            }

            return rtn; 
        }

        /// <summary>
        /// Undoes pending changes for selected items by copying production files back over the
        /// preview files and resetting their statuses in the preview configuration. Every exception
        /// is swallowed, so a failure leaves the configuration unsaved.
        /// </summary>
        public static void RevertSiteConfig(System.Web.UI.Page currentPage, string prodSiteURL, string previewSiteURL, string siteName, string previewSiteName, string selectedPageList, string selectedLayoutList)
        {
            string siteRootURL = currentPage.Request["SiteRootURL"].ToString();
            string previewSiteRootURL = currentPage.Request["PreviewSiteRootURL"].ToString();
            string pageContextKey = currentPage.Request["Page"].ToString();

            bool IsPageChanged = false;

            bool IsLayoutChanged = false;
            bool IsPageDeleted = false;

            try
            {
                XmlDocument previewSiteDoc = new XmlDocument();
                previewSiteDoc.XmlResolver = null;
                previewSiteDoc.Load(currentPage.Server.MapPath(previewSiteURL));

                //restore layout deleted
                XmlNodeList restorePageList = previewSiteDoc.SelectNodes("//*/LayoutTemplate[@Status='Deleted']");
                // Deleted layouts go back to Published only in the document. No layout files are
                // copied or restored.
                for (int i = 0; i < restorePageList.Count; i++)
                {
                    if ((selectedLayoutList != null) && (selectedLayoutList.IndexOf(restorePageList[i].Attributes["Name"].Value) == -1))
                    {
                        continue;
                    }

                    IsLayoutChanged = true;
                    restorePageList[i].Attributes["Status"].Value = "Published";
                }

                 //restore deleted and created and edited
                restorePageList = previewSiteDoc.SelectNodes("//Page[@Status='Deleted' or @Status='Edited' or @Status='Drafted']");
                for (int i = 0; i < restorePageList.Count; i++)
                {
                    string filepath = restorePageList[i].Attributes["View"].Value;
                    string previewFile = currentPage.Server.MapPath(previewSiteRootURL + filepath);
                    string prodFile = currentPage.Server.MapPath(siteRootURL + filepath);

                    // Unlike publishing, an empty list selects nothing here. A page is taken when
                    // its Name occurs anywhere in the list string.
                    if ((selectedPageList != "") && (selectedPageList.IndexOf(restorePageList[i].Attributes["Name"].Value) != -1))
                    {
                        // The status follows production. A page that still exists there becomes
                        // Published. A page that exists only in preview stays Deleted, and
                        // CopyPortletFile then removes its preview file because the production
                        // source is missing.
                        if (System.IO.File.Exists(prodFile))
                            restorePageList[i].Attributes["Status"].Value = "Published";
                        else
                            restorePageList[i].Attributes["Status"].Value = "Deleted";

                        //restore
                        SitePublishHelper.CopyPortletFile(prodFile, previewFile, previewSiteName, siteName);
                        IsPageChanged = true;

                        //Copy referenced file
                        bool hasReferenced = true;
                        while (hasReferenced)
                        {
                            XmlNode toPublishNode = restorePageList[i].SelectSingleNode("ToPublish");
                            if (toPublishNode != null)
                            {

                                string referencedFileURL = toPublishNode.Attributes["URL"].Value;
                                string referencedFileRealPath = currentPage.Server.MapPath(referencedFileURL);
                                string toReferencedFileRealPath = currentPage.Server.MapPath(referencedFileURL.Replace("/" + previewSiteName + "/", "/" + siteName + "/"));

                                // Referenced files are copied in reverse, from the production path
                                // back to the preview path, and each ToPublish child is dropped as
                                // in publishing.
                                SitePublishHelper.CopyPortletFile(toReferencedFileRealPath, referencedFileRealPath, previewSiteName, siteName);

                                toPublishNode.ParentNode.RemoveChild(toPublishNode);
                                IsLayoutChanged = true;

                            }
                            else
                            {
                                hasReferenced = false;
                            }
                        }

                    }
                }

                

                if (IsPageChanged || IsLayoutChanged || IsPageDeleted)
                {
                    // The preview configuration is saved only when a layout or page was actually
                    // reverted.
                    previewSiteDoc.Save(currentPage.Server.MapPath(previewSiteURL));
                }
            }
            catch (Exception ex)
            { }
        }

        /// <summary>
        /// Save portlet layout configuration
        /// </summary>
        /// <param name="_context"></param>
        /// <param name="orderList"></param>
        /// <returns></returns>
        public static void SavePortletLayoutConfiguration(HttpContext _context, string orderList, string prodSiteURL)
        {
            // A blank order list does nothing. Otherwise a PortalPanel, pointed at the production
            // site config and the optional PreviewViewConfig portlet path, saves the new portlet
            // order.
            if (orderList.Trim() != "")
            {
                PortalPanel panel = new PortalPanel();
                string PreviewViewConfigurePath = "";
                if (_context.Request["PreviewViewConfig"] != null)
                    PreviewViewConfigurePath = _context.Request["PreviewViewConfig"].ToString();

                if (PreviewViewConfigurePath != "")
                    panel.PortletConfigurePath = _context.Server.MapPath(PreviewViewConfigurePath);

                panel.SiteConfigurePath = _context.Server.MapPath(prodSiteURL);
                panel.SavePortletLayout(orderList);
            }
        }

        public static void BackupSite(string siteConfigPath, string backupRootPath, string siteName, string backupName, string version, string userID)
        {
          
           
        }



        

    }
}
