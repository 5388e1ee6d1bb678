/*
 * Serves source editing, portal rendering and shared editor upgrades from a page built without
 * server controls. Saves and compiles first require a referrer whose host matches the request
 * host. A save overwrites an existing file, marks its layout template and page in a preview
 * config, and rebuilds a site assembly for .cs files. Portal requests fill a PortalPanel from
 * query values, write its output and end the response. Editor upgrades read an Editor entry from
 * the shared list, download and unpack its package, back up the installed copy, copy the new files
 * in and record the update; rollback copies the backup back.
 */
using System;
using System.Configuration;
using System.Net;
using System.IO;
using System.Linq;
using System.Web;
using System.Xml;
using System.Web.UI;
using System.Web.UI.WebControls;

using PelsaTia.CommonHelper;
using System.Text;

namespace PelsaTia
{
    /// <summary>
    ///  without dependency on server control base
    /// </summary>
    public class SyririoServicePage : System.Web.UI.Page
    {
        /// <summary>
        /// XML list of shared editors. An upgrade reads each Editor element's Name, Download,
        /// IgnoreFiles, InstallTo, BackupLocation and UpdatedDate attributes; a missing one makes
        /// the attribute access throw, and the caller returns a "fail :" message.
        /// </summary>
        protected string editorListURL = "~/TypeLibrary/SharedEditorList.config";
        /// <summary>
        /// Temp download area. Packages are saved here as the editor name plus extension, and each
        /// editor unpacks into a subfolder named after it.
        /// </summary>
        protected string editorTempURL = SyririoGlobal.sitesTempURL + "Download/";

        public SyririoServicePage()
        {
            
        }

        /// <summary>
        ///  rejects direct and cross domain calls before compiling
        /// </summary>
        /// <param name="sourceCode"></param>
        public string CompileCode(string sourceCode)
        {
            string result = "";
            // The null test must come before the host comparison below, which dereferences the
            // referrer.
            if (this.Context.Request.UrlReferrer == null)
            {
                return "direct web service call is not allowed";
            }
            // Only host names are compared, so a referrer on the same host with another port or
            // scheme passes.
            if (this.Context.Request.UrlReferrer.Host != this.Context.Request.Url.Host)
            {
                return "cross domain is not allowed";
            }
            result = PelsaTia.CommonHelper.AssemblyHelper.CompileSourceCode(this.Context, sourceCode, null);
            return result;
        }

        /// <summary>
        ///  rejects direct and cross domain calls before saving
        /// </summary>
        /// <param name="sourceContent"></param>
        public string SaveFileContent(string sourceContent, string fileURL, string siteName, string pageName, string propertyName, string previewSiteConfig)
        {
            string result = "";
            if (this.Context.Request.UrlReferrer == null)
            {
                return "direct web service call is not allowed";
            }
            if (this.Context.Request.UrlReferrer.Host != this.Context.Request.Url.Host)
            {
                return "cross domain is not allowed";
            }

            // The URL is mapped to a physical path, and only a file that already exists is
            // overwritten. A new path returns an empty string and writes nothing.
            string absoluteFilePath = Server.MapPath(fileURL);
            if (File.Exists(absoluteFilePath))
            {
                try
                {
                    File.WriteAllText(absoluteFilePath, sourceContent);
                    // Bookkeeping runs only after a successful write. RecordFileChange swallows
                    // its own errors, so a bad preview config does not change the result.
                    RecordFileChange(pageName, propertyName, previewSiteConfig, fileURL);
                    result = "File saved succefssfully !";
                    // For a .cs path, the success text is replaced by the compile result. For .vb,
                    // CompileCodeToFile compiles nothing and returns an empty string, which
                    // replaces it too.
                    if (fileURL.EndsWith(".cs") || (fileURL.EndsWith(".vb")))
                    {
                        result = this.CompileCodeToFile(siteName, fileURL, sourceContent);
                    }
                }
                catch (Exception e)
                {
                    // Exceptions from writing the file come back as the returned message instead
                    // of being thrown.
                    result = e.Message;
                }
            }
            return result;
        }

        /// <summary>
        /// Decodes %XX escapes one position at a time. A valid escape becomes its character and the
        /// index jumps past all three characters; otherwise the character is copied and the index
        /// moves by one. For "a%20b", position 1 yields a space and jumps to 4, giving "a b". An
        /// incomplete escape such as a trailing "%2" is copied unchanged.
        /// </summary>
        public static string UnEscape(string str)
        {
            System.Text.StringBuilder builder = new System.Text.StringBuilder();
            int len = str.Length;
            int pos = 0;
            while (pos != len)
            {
                if (Uri.IsHexEncoding(str, pos))
                    builder.Append(Uri.HexUnescape(str, ref pos));
                else
                    builder.Append(str[pos++]);
            }
            return builder.ToString();
        }

        /// <summary>
        /// Marks a changed file and its page in the preview site config. A LayoutTemplate whose URL
        /// is the request path with a leading "~", and a Page with the given name, get the same
        /// treatment. An existing Status becomes "Edited", and a missing one is added as "Drafted".
        /// A ToPublish child for the property is then created or updated with Name, URL and the
        /// current time. Any error, including a missing config file, is swallowed.
        /// </summary>
        private void RecordFileChange(string pageName, string propertyName, string previewSiteURL, string requestFilePath)
        {
            XmlDocument doc = new XmlDocument();
            try
            {
                doc.Load(Server.MapPath(previewSiteURL));

                // For fileURL "/Sites/a.ascx" this looks for URL='~/Sites/a.ascx'; the ToPublish
                // URL set below is stored without the "~".
                XmlNode fileNode = doc.SelectSingleNode("//LayoutTemplate[@URL='~"+requestFilePath+"']");
                if (fileNode != null)
                {
                    if (fileNode.Attributes["Status"] != null)
                    {
                        fileNode.Attributes["Status"].Value = "Edited";
                    }
                    else
                    {
                        XmlAttribute statusAttr = doc.CreateAttribute("Status");
                        statusAttr.Value = "Drafted";
                        fileNode.Attributes.Append(statusAttr);
                    }

                    // There is one ToPublish element per property name, so repeated saves of the
                    // same property update it in place instead of adding another.
                    XmlNode contentNode = fileNode.SelectSingleNode("ToPublish[@Name='" + propertyName + "']");
                    if (null == contentNode)
                    {
                        contentNode = doc.CreateNode(XmlNodeType.Element, "ToPublish", "");
                        fileNode.AppendChild(contentNode);
                    }
                    // A newly created element has no Name yet, so it is added here; an existing
                    // one is rewritten with the same value.
                    if (contentNode.Attributes["Name"] == null)
                    {
                        XmlAttribute nameAttr = doc.CreateAttribute("Name");
                        nameAttr.Value = propertyName;
                        contentNode.Attributes.Append(nameAttr);
                    }
                    else
                        contentNode.Attributes["Name"].Value = propertyName;

                    if (contentNode.Attributes["URL"] == null)
                    {
                        XmlAttribute filePathAttr = doc.CreateAttribute("URL");
                        filePathAttr.Value = requestFilePath;
                        contentNode.Attributes.Append(filePathAttr);
                    }
                    else
                    {
                        contentNode.Attributes["URL"].Value = requestFilePath;
                    }
                    if (contentNode.Attributes["UpdateDate"] == null)
                    {
                        XmlAttribute updatedDateAttr = doc.CreateAttribute("UpdateDate");
                        updatedDateAttr.Value = DateTime.Now.ToString("yyyy/MM/dd hh:mm:ss");
                        contentNode.Attributes.Append(updatedDateAttr);
                    }
                    else
                    {
                        contentNode.Attributes["UpdateDate"].Value = DateTime.Now.ToString("yyyy/MM/dd hh:mm:ss");
                    }
                }

                // process page node
                XmlNode pageNode = doc.SelectSingleNode("//Page[@Name=" + SiteUserHelper.XPathLiteral(pageName) + "]");
                if (null != pageNode)
                {
                    if (pageNode.Attributes["Status"] != null)
                    {
                        pageNode.Attributes["Status"].Value = "Edited";
                    }
                    else
                    {
                        XmlAttribute statusAttr = doc.CreateAttribute("Status");
                        statusAttr.Value = "Drafted";
                        pageNode.Attributes.Append(statusAttr);
                    }

                    XmlNode contentNode = pageNode.SelectSingleNode("ToPublish[@Name='" + propertyName + "']");
                    if (null == contentNode)
                    {
                        contentNode = doc.CreateNode(XmlNodeType.Element, "ToPublish", "");
                        pageNode.AppendChild(contentNode);
                    }
                    if (contentNode.Attributes["Name"] == null)
                    {
                        XmlAttribute nameAttr = doc.CreateAttribute("Name");
                        nameAttr.Value = propertyName;
                        contentNode.Attributes.Append(nameAttr);
                    }
                    else
                        contentNode.Attributes["Name"].Value = propertyName;

                    if (contentNode.Attributes["URL"] == null)
                    {
                        XmlAttribute filePathAttr = doc.CreateAttribute("URL");
                        filePathAttr.Value = requestFilePath;
                        contentNode.Attributes.Append(filePathAttr);
                    }
                    else
                    {
                        contentNode.Attributes["URL"].Value = requestFilePath;
                    }
                    if (contentNode.Attributes["UpdateDate"] == null)
                    {
                        XmlAttribute updatedDateAttr = doc.CreateAttribute("UpdateDate");
                        updatedDateAttr.Value = DateTime.Now.ToString("yyyy/MM/dd hh:mm:ss");
                        contentNode.Attributes.Append(updatedDateAttr);
                    }
                    else
                    {
                        contentNode.Attributes["UpdateDate"].Value = DateTime.Now.ToString("yyyy/MM/dd hh:mm:ss");
                    }

                    // This single save covers changes to both nodes. The else branch saves when
                    // only the template node changed, and nothing is written when neither matched.
                    doc.Save(Server.MapPath(previewSiteURL));
                }
                else if (fileNode != null)
                    doc.Save(Server.MapPath(previewSiteURL));
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// Renders one portlet as data and writes it as the whole response. The window state comes
        /// from Max=true (any case) first, then Min=true (exact case), and a non-empty ActionMode
        /// overrides both. A non-empty PortletAlias selects by alias. Otherwise PortletName and
        /// Instance must both be present, since ToString on a missing value throws.
        /// </summary>
        public void ProcessDataRequest(string currentViewConfigPath, string userID)
        {
            PortalPanel portal = new PortalPanel();
            portal.PortletConfigurePath = currentViewConfigPath;
            portal.UserSelectedPortletList = "";
            if (this.Page.Request["Max"] != null && this.Page.Request["Max"].ToString().ToLower() == "true")
            {
                portal.WindowsState = "max";
            }
            else if (this.Context.Request["Min"] != null && this.Page.Request["Min"].ToString() == "true")
                portal.WindowsState = "min";

            if (this.Page.Request["ActionMode"] != null && this.Page.Request["ActionMode"].ToString() != "")
                portal.WindowsState = this.Page.Request["ActionMode"].ToString();

            portal.UserID = userID;

            string result = "";
            if (Request["PortletAlias"] != null && Request["PortletAlias"].ToString() != "")
                result = portal.RenderPortlettoXML(null, this.Page.Request["PortletAlias"].ToString(), "data");
            else
                result = portal.RenderPortlettoXML(null, this.Page.Request["PortletName"].ToString(), this.Page.Request["Instance"].ToString(), "data");
            if (this.Page.Request["format"] != null && this.Page.Request["format"].ToString().ToLower() != "")
            {
            }
            Response.Write(result);
            // Response.End stops the request here, so nothing else is written after the portlet
            // output.
            Response.End();
        }

        /// <summary>
        /// Handles requests the same way as ProcessDataRequest but renders "html". It also passes
        /// the site config and this page to the panel, and it does not read ActionMode.
        /// </summary>
        public void ProcessHtmlRequest(string currentSiteConfigPath, string currentViewConfigPath, string userID)
        {
            PortalPanel portal = new PortalPanel();

            portal.PortletConfigurePath = currentViewConfigPath;
            portal.SiteConfigurePath = currentSiteConfigPath;
            portal.UserSelectedPortletList = "";

            if (this.Page.Request["Max"] != null && this.Page.Request["Max"].ToString().ToLower() == "true")
            {
                portal.WindowsState = "max";
            }
            else if (this.Context.Request["Min"] != null && this.Page.Request["Min"].ToString() == "true")
                portal.WindowsState = "min";

            portal.UserID = userID;

            portal.WebPage = this.Page;
            string result = "";
            if (Request["PortletAlias"] != null && Request["PortletAlias"].ToString() != "")
                result = portal.RenderPortlettoXML(null, Request["PortletAlias"].ToString(), "html");
            else
                result = portal.RenderPortlettoXML(null, Request["PortletName"].ToString(), Request["Instance"].ToString(), "html");

            Response.Write(result);
            Response.End();
        }

        /// <summary>
        /// Upgrades one shared editor. It returns "Upgraded", "No new version", "No write
        /// permission", or "fail :" plus a message, and an empty string when no Editor entry has
        /// the given name. An empty downloadURL uses the entry's Download attribute; otherwise the
        /// given URL is used and written back to the entry on success. The steps run in a fixed
        /// order: unpack, prune, compare, back up the current install, copy the new files, then
        /// save the list and clear the temp folder.
        /// </summary>
        protected string ProcessEditorDownload(string editorName,string downloadURL, string userID)
        {
            string result = "";
            string remotePath = "";
            string ignorefiles = "";
            // download remote file, unzip, merge and stage to SharedEditor folder
            try
            {
                XmlDocument doc = new XmlDocument();
                string absolutePath = this.Context.Server.MapPath(editorListURL);
                doc.Load(absolutePath);
                XmlNode node = doc.SelectSingleNode("//Editor[@Name='" + editorName + "']");
                if (node != null)
                {
                    if (downloadURL == ""  )
                        remotePath = node.Attributes["Download"].Value;
                    else remotePath = downloadURL;
                    ignorefiles = node.Attributes["IgnoreFiles"].Value;
                    // DownloadWebFile returns an empty string on any failure. The DirectoryInfo
                    // below then throws, and the catch reports "fail :".
                    string downloadedFolder = DownloadWebFile(editorName, remotePath);
                    string installTo = this.Context.Server.MapPath(node.Attributes["InstallTo"].Value);

                    // find exactly dir of the installer file
                    string updatedInstallerFolder = "";
                    DirectoryInfo downloadedDir = new DirectoryInfo(downloadedFolder);
                    // When exactly one top-level folder name contains the editor name, it becomes
                    // the installer root; otherwise the unzip folder itself is used.
                    DirectoryInfo[] editorDirs = downloadedDir.GetDirectories("*" + editorName + "*", SearchOption.TopDirectoryOnly);
                    if (editorDirs.Length == 1)
                    {
                        updatedInstallerFolder = editorDirs[0].FullName + @"\";
                    }
                    else
                        updatedInstallerFolder = downloadedFolder;

                    // remove .htaccess dummy file
                    string htaccessFile = updatedInstallerFolder + ".htaccess";
                    // The path is built by concatenation, so the installer folder must end with a
                    // separator.
                    if (File.Exists(htaccessFile))
                        File.Delete(htaccessFile);

                    // remove sample and documents directories
                    DirectoryInfo installerDir = new DirectoryInfo(updatedInstallerFolder);
                    // Wildcards match substrings of folder names, so "*doc*" also removes folders
                    // such as "docs" or "documents". Only the top-level folders of the installer
                    // root are searched.
                    DirectoryInfo[] removableDirs = installerDir.GetDirectories("*sample*");
                    foreach (var item in removableDirs)
                    {
                        Directory.Delete(item.FullName, true);
                    }
                    removableDirs = installerDir.GetDirectories("*example*");
                    foreach (var item in removableDirs)
                    {
                        Directory.Delete(item.FullName, true);
                    }
                    removableDirs = installerDir.GetDirectories("*doc*");
                    foreach (var item in removableDirs)
                    {
                        Directory.Delete(item.FullName, true);
                    }
                    removableDirs = installerDir.GetDirectories("*source*");
                    foreach (var item in removableDirs)
                    {
                        Directory.Delete(item.FullName, true);
                    }
                    removableDirs = installerDir.GetDirectories("*demo*");
                    foreach (var item in removableDirs)
                    {
                        Directory.Delete(item.FullName, true);
                    }
                    
                    // Pruning runs first, so the package is compared in the same shape it would be
                    // installed in. A match deletes the download and stops before any backup or
                    // copy.
                    if (Directory.Exists(installTo) && FolderIsEqual(new DirectoryInfo(updatedInstallerFolder), new DirectoryInfo(installTo)))
                    {
                        Directory.Delete(downloadedFolder, true);
                        result = "No new version";
                        return result;
                    }

                    // check, only back up for current editor
                    if (! Directory.Exists(installTo))
                    {
                        Directory.CreateDirectory(installTo);
                    }
                    // Backups go to a folder named after the editor under BackupLocation. The
                    // current install is copied there before being overwritten, so
                    // ProcessEditorRollback can restore it. No ignore list is applied, and older
                    // backup files that are not in the current install remain.
                    string backupTo = this.Context.Server.MapPath(node.Attributes["BackupLocation"].Value)+editorName + @"\";
                    if (backupTo != null)
                    {
                        if (!Directory.Exists(backupTo))
                            Directory.CreateDirectory(backupTo);
                        CopyFolder(installTo, backupTo, "");
                    }

                    // copy to shared editor directory
                    if (!Directory.Exists(installTo))
                        Directory.CreateDirectory(installTo);
                    // IgnoreFiles entries are not copied, so installed files with those names keep
                    // their current content.
                    CopyFolder(updatedInstallerFolder, installTo, ignorefiles);

                    // The Download attribute changes only when a different URL was supplied and
                    // used.
                    if (downloadedFolder != "" && downloadURL != "" && downloadURL != node.Attributes["Download"].Value)
                    {
                        // update config file with download URL
                        node.Attributes["Download"].Value = downloadURL;                        
                    }
                    // update config file with download date
                    node.Attributes["UpdatedDate"].Value = System.DateTime.Now.ToShortDateString() + " " + System.DateTime.Now.ToShortTimeString();
                    // UpdatedDate is written as local short date and time text before the list is
                    // saved.
                    doc.Save(absolutePath);

                    // clear download cache
                    Directory.Delete(downloadedFolder, true);
                    result = "Upgraded";
                }
            }
            catch (UnauthorizedAccessException)
            {
                // Permission failures anywhere in the file work, including the backup or install
                // copy, get this fixed message. By then the install may already be partly
                // overwritten.
                result = "No write permission";
            }
            catch (Exception e)
            {
                result = "fail :"+e.Message;
            }

            return result;
        }

        /// <summary>
        /// Restores an editor by copying its backup folder over the install location, overwriting
        /// files of the same name; files that exist only in the install are kept. Returns
        /// "Rollbacked" whenever the entry exists, even if either folder is missing and nothing is
        /// copied. Returns an empty string when no entry matches.
        /// </summary>
        protected string ProcessEditorRollback(string editorName, string downloadURL, string userID)
        {
            string result = "";
            string remotePath = "";
            try
            {
                XmlDocument doc = new XmlDocument();
                string absolutePath = this.Context.Server.MapPath(editorListURL);
                doc.Load(absolutePath);
                XmlNode node = doc.SelectSingleNode("//Editor[@Name='" + editorName + "']");
                if (node != null)
                {
                    if (downloadURL == "")
                        remotePath = node.Attributes["Download"].Value;
                    else remotePath = downloadURL;

                    string installTo = this.Context.Server.MapPath(node.Attributes["InstallTo"].Value);
                    // Must build the same backup path as ProcessEditorDownload (mapped
                    // BackupLocation plus the editor name), or the backup is not found.
                    string backupTo = this.Context.Server.MapPath(node.Attributes["BackupLocation"].Value) + editorName + @"\";

                    if (backupTo != null)
                    {
                        if (Directory.Exists(installTo) == true && Directory.Exists(backupTo) == true)
                        {
                            CopyFolder(backupTo, installTo,"");
                        }
                    }
                    result = "Rollbacked";
                }
            }
            catch (Exception e)
            {
                result = "fail :" + e.Message;
            }

            return result;
        }

        /// <summary>
        /// Downloads a package into the temp folder and returns the folder it was unpacked to, or
        /// an empty string on any failure.
        /// </summary>
        protected string DownloadWebFile(string editorName,string url)
        {
            string filePath = "";
            try
            {
                WebClient wcDownLoad = new WebClient();
                // An empty or missing ProxyAddress setting leaves the client's default proxy in
                // place.
                string proxyAddress = ConfigurationManager.AppSettings["ProxyAddress"] ?? "";
                if (proxyAddress.Trim() != "")
                    wcDownLoad.Proxy = new WebProxy(proxyAddress);
                byte[] fileData = wcDownLoad.DownloadData(url);

                string tempPath = this.Context.Server.MapPath(editorTempURL);
                if (!Directory.Exists(tempPath))
                {
                    Directory.CreateDirectory(tempPath);
                }

                // Takes the last dot and the next three characters, so a URL ending in editor.zip
                // gives ".zip". A URL whose final dot has fewer than three characters after it
                // throws, and the method returns an empty string.
                string fileExt = url.Substring(url.LastIndexOf("."), 4);
                string zipPath = tempPath + editorName+fileExt;
                // The file is named after the editor, so a later download of the same editor
                // overwrites it.
                StreamWriter sw = new StreamWriter(zipPath);
                BinaryWriter sm = new BinaryWriter(sw.BaseStream);
                sm.Write(fileData);
                sm.Close();

                // zip file has to unzip to different place to compare it to target dir
                string unzipFolder = this.Context.Server.MapPath(editorTempURL + editorName + "/");
                // An existing unzip folder is deleted, so files from an earlier unpack are not
                // compared or installed.
                if (Directory.Exists(unzipFolder))
                {
                    // delete update folder
                    Directory.Delete(unzipFolder, true);
                }
                else
                {
                    // create directory
                    Directory.CreateDirectory(unzipFolder);
                }

                // unzip to dir
                if (fileExt == ".zip")
                {
                    // Only a .zip package is unpacked; for other extensions the returned folder
                    // gets nothing from the download.
                    UnZipFile.UnZip(zipPath, unzipFolder);
                }

                filePath = unzipFolder;

            }
            catch (Exception)
            {
                filePath = "";
            }
            return filePath;
        }
        /// <summary>
        /// Fetches a remote file and saves its bytes as the editor name plus .zip in the temp
        /// folder. It also returns the body, decoded with the system default encoding, as a string.
        /// Failures, including a missing temp folder, return an error element holding the exception
        /// text instead of throwing.
        /// </summary>
        protected string GetInternetFile(string editorName,string remoteURL)
        {
            string fileContent = "";
            StringBuilder strContent = new StringBuilder(10000000);

            string proxyAddress = ConfigurationManager.AppSettings["ProxyAddress"] ?? "";
            WebProxy myProxy = null;
            if (proxyAddress.Trim() != "")
                myProxy = new WebProxy(proxyAddress);

            if (remoteURL.StartsWith("/"))
            {
                remoteURL = Context.Request.Url.Scheme + "://" + Context.Request.Url.Host + ":" + Context.Request.Url.Port + remoteURL;
                proxyAddress = "";
            }
            Uri Url = new System.Uri(remoteURL);   //建立url物件
            Char[] readBuff = new Char[4096];   //宣告緩衝區 
            try
            {
                System.Net.HttpWebRequest req = (System.Net.HttpWebRequest)System.Net.WebRequest.Create(Url);
                if (proxyAddress.Trim() != "")
                {
                    req.Proxy = myProxy;  //設置Proxy
                }
                req.ContentType = "application/zip";
                req.Method = "GET";  // 設置使用的WebRequest Method
                // 10 × 60 × 1000 milliseconds gives a ten-minute timeout.
                req.Timeout = 10 * 60 * 1000; //設置Timeout時間
                req.AllowAutoRedirect = true;

                // GetResponse throws on HTTP error statuses, and the catch turns that into the
                // error element.
                System.Net.HttpWebResponse webResponse = (HttpWebResponse)req.GetResponse();
                if (webResponse != null)
                {
                    Stream ReceiveStream = webResponse.GetResponseStream();
                    MemoryStream ms = new MemoryStream();
                    ReceiveStream.CopyTo(ms);

                    fileContent = Encoding.Default.GetString(ms.ToArray());
                    string downloadZipPath = this.Context.Server.MapPath(editorTempURL)+editorName + ".zip";
                    // Bytes are written from the buffer, not from the decoded string, so binary
                    // content is saved unchanged.
                    File.WriteAllBytes(downloadZipPath, ms.ToArray());
                }

            }
            catch (Exception e)
            {
                fileContent = "<error><message>" + e.Message + "</message></error>";
            }

            return fileContent;
        }
        

        #region support method
        /// <summary>
        /// Recursively copies files and subfolders, creating each destination folder (empty ones
        /// included) and overwriting existing files. Nothing in the destination is deleted.
        /// </summary>
        public void CopyFolder(string sourceFolder, string destFolder, string ignoreFileList)
        {
            if (!Directory.Exists(destFolder))
                Directory.CreateDirectory(destFolder);

            string[] srcFiles = Directory.GetFiles(sourceFolder);
            foreach (string srcFile in srcFiles)
            {
                string fileName = System.IO.Path.GetFileName(srcFile);
                string destFilePath = Path.Combine(destFolder, fileName);
                // Skipping is a substring test against the whole list, so with the list
                // "config.js,skin.css" a file named "fig.js" is skipped as well as "config.js". An
                // empty list disables skipping.
                if (ignoreFileList != "" && ignoreFileList.Contains(fileName)) { }
                else
                    File.Copy(srcFile, destFilePath, true);
            }

            string[] sourceFolders = Directory.GetDirectories(sourceFolder);
            foreach (string sFolder in sourceFolders)
            {
                string folderName = System.IO.Path.GetFileName(sFolder);
                string destFolderPath = Path.Combine(destFolder, folderName);
                CopyFolder(sFolder, destFolderPath,ignoreFileList);
            }
        }

        /// <summary>
        /// deletes all files below the folder, keeping the folders themselves
        /// </summary>
        /// <param name="sourceFolder"></param>
        public void DeleteFilesInFolder(string sourceFolder)
        {
            // A missing folder returns without error; otherwise files are removed level by level
            // while every folder stays.
            if (!Directory.Exists(sourceFolder))
                return;

            string[] srcFiles = Directory.GetFiles(sourceFolder);
            foreach (string srcFile in srcFiles)
            {
                File.Delete(srcFile);
            }

            string[] sourceFolders = Directory.GetDirectories(sourceFolder);
            foreach (string sFolder in sourceFolders)
            {
                DeleteFilesInFolder(sFolder);
            }
        }

        /// <summary>
        /// Compares only the top level: the counts of files and subfolders, then each file's length
        /// and name, paired by position in GetFiles order. File contents and subfolder contents are
        /// not read, and equal sets listed in a different order count as different.
        /// </summary>
        public bool FolderIsEqual(DirectoryInfo dir1, DirectoryInfo dir2)
        {
            if (dir1.GetFiles().Length != dir2.GetFiles().Length)
            {
                return false;
            }
            if (dir1.GetDirectories().Length != dir2.GetDirectories().Length)
            {
                return false;
            }

            // if zip contain different file, check names
            bool result = true;
            for (int i = 0; i < dir1.GetFiles().Length && i <dir2.GetFiles().Length; i++)
            {
                result &= (dir1.GetFiles()[i].Length == dir2.GetFiles()[i].Length);
                result &= (dir1.GetFiles()[i].Name == dir2.GetFiles()[i].Name);
            }

            return result;
        }
        #endregion

        private string CompileCodeToFile(string siteName, string requestFilePath, string sourceCode)
        {
            string result = "";
            string fileExt = requestFilePath.Substring(requestFilePath.LastIndexOf("."));
            if (requestFilePath.Trim() != "")
            {
                try
                {
                    if (fileExt.ToLower() == ".cs")
                    {
                        // The folder keeps everything up to the last "/". For site "Foo",
                        // "/Sites/Foo/Models/Item.cs" builds "FooSite_Model.dll" from
                        // "/Sites/Foo/Models/". Paths under neither folder pass an empty assembly
                        // name.
                        string folderPath = requestFilePath.Substring(0, requestFilePath.LastIndexOf("/") + 1);
                        string assemblyFileName = "";
                        // /Models/ is tested first, so a path containing both folders builds the
                        // model assembly.
                        if (requestFilePath.Contains("/Models/"))
                            assemblyFileName = siteName + "Site_Model.dll";
                        else if (requestFilePath.Contains("/Controllers/"))
                            assemblyFileName = siteName + "Site_Controllers.dll";
                        result = PelsaTia.CommonHelper.AssemblyHelper.GenerateBinAssembly(this.Context, folderPath, null,assemblyFileName);
                    }
                }
                catch (Exception e)
                {
                    // Compile exceptions come back as their message, which SaveFileContent returns
                    // as its result.
                    result = e.Message;
                }
            }
            return result;
        }

    }
}
