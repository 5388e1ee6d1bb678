/*
 * Manages a site's packages through a project manager bound to one package feed, and logs
 * installs, updates and uninstalls into an XML file; it also generates MVC area registration files
 * and compiles C# source at run time with CodeDom. A NuGetWebClient picks or registers a feed in
 * its constructor and builds its manager once. Each successful install, update or uninstall then
 * finds the package, acts on it, fills messsage with the package's file list and calls
 * UpdateConfig with packageLogPath and currentUser, which callers set beforehand. AssemblyHelper
 * is static: its compile methods read a reference list from AssemblyRefList.config under the
 * portal root, add Bin dlls to it, compile, and report compiler errors as HTML table rows.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Web;
using System.IO;
using System.Xml;
using System.CodeDom.Compiler;
using NuGet;

namespace PelsaTia.CommonHelper
{
    #region " BaseClass "

    /// <summary>
    /// messsage is overwritten by every install, uninstall and update, so it only reflects the
    /// latest of those operations on this instance.
    /// </summary>
    public class NuGetWebClient
    {

        #region "enum"

        /// <summary>
        /// Selects which query GetPackageQuery and GetPackageList run; Installed, Local and any
        /// value without its own case fall to the installed-package search.
        /// </summary>
        public enum View
        {
            Installed,
            // Installed packages, as Installed.
            Local,
            /// <summary>
            /// Installed packages that have a newer version on the feed; GetPackageList filters
            /// these like Online when the source asks for preferred packages.
            /// </summary>
            Updates,
            // The feed versions of one package id (the search term) newer than the installed one.
            Last_,
            // The gallery search of the selected feed, as Online.
            NuGetOrgWithLocal,
            Online
        }

        #endregion

        #region "private var"

        private HttpRequest hr;

        /// <summary>
        /// Written as the source attribute of each log entry. The default constructor fills it
        /// through GetPackageSource and the named constructor from its argument, while the URL
        /// constructor leaves it unset.
        /// </summary>
        private string packageSourceName;
        /// <summary>
        /// The feed this client works against; its FilterPreferredPackages flag decides whether
        /// GetPackageList filters Updates and Online results.
        /// </summary>
        private AlviLor.WebPages.Administration.PackageManager.WebPackageSource packageSource;
        /// <summary>
        /// Built once per client on the feed's Source and the module's site root; every package
        /// operation here except Upgrade and Check goes through it.
        /// </summary>
        private AlviLor.WebPages.Administration.PackageManager.WebProjectManager manager;
        private View view;

        /// <summary>
        /// Newline-separated file paths of the last package installed, uninstalled or updated,
        /// written by GetPackageFileList.
        /// </summary>
        public string messsage = "";
        /// <summary>
        /// Path of the XML log that UpdateConfig loads, or creates when missing, and saves after
        /// each successful install, uninstall or update; set it before calling those methods.
        /// </summary>
        public string packageLogPath = "";
        /// <summary>
        /// Written into the updateby attribute of each history entry the log receives.
        /// </summary>
        public string currentUser = "";

        private string feedUrl = "";
        private string siteRoot = "";

        #endregion

        #region "constructor"

        public NuGetWebClient()
        {
            // Loads the stored package source list before it is read; the loop then registers each
            // listed source again with AddPackageSource.
            AlviLor.WebPages.Administration.PackageManager.PackageManagerModule.InitPackageSourceFile();
            foreach (AlviLor.WebPages.Administration.PackageManager.WebPackageSource Item in AlviLor.WebPages.Administration.PackageManager.PackageManagerModule.PackageSources)
                AlviLor.WebPages.Administration.PackageManager.PackageManagerModule.AddPackageSource(Item);
            // Must run before the lookup below, otherwise packageSourceName would still be null
            // when the source is resolved.
            GetPackageSource();
            packageSource = AlviLor.WebPages.Administration.PackageManager.Utils.GetPackageSource(packageSourceName);
            // The manager comes last because it needs the resolved source's URL.
            manager = new AlviLor.WebPages.Administration.PackageManager.WebProjectManager(packageSource.Source, AlviLor.WebPages.Administration.PackageManager.PackageManagerModule.SiteRoot);
        }

        public NuGetWebClient(string name)
        {
            packageSourceName = name;
            AlviLor.WebPages.Administration.PackageManager.PackageManagerModule.InitPackageSourceFile();
            foreach (AlviLor.WebPages.Administration.PackageManager.WebPackageSource Item in AlviLor.WebPages.Administration.PackageManager.PackageManagerModule.PackageSources)
                AlviLor.WebPages.Administration.PackageManager.PackageManagerModule.AddPackageSource(Item);
            packageSource = AlviLor.WebPages.Administration.PackageManager.Utils.GetPackageSource(name);
            manager = new AlviLor.WebPages.Administration.PackageManager.WebProjectManager(packageSource.Source, AlviLor.WebPages.Administration.PackageManager.PackageManagerModule.SiteRoot);
        }

        public NuGetWebClient(string sourceURL, string name)
        {
            AlviLor.WebPages.Administration.PackageManager.PackageManagerModule.InitPackageSourceFile();
            // The source is built from the given URL and name rather than looked up, registered
            // with the module, and then used directly.
            AlviLor.WebPages.Administration.PackageManager.WebPackageSource Item = new AlviLor.WebPages.Administration.PackageManager.WebPackageSource(sourceURL, name);
            AlviLor.WebPages.Administration.PackageManager.PackageManagerModule.AddPackageSource(Item);
            packageSource = Item;
            manager = new AlviLor.WebPages.Administration.PackageManager.WebProjectManager(packageSource.Source, AlviLor.WebPages.Administration.PackageManager.PackageManagerModule.SiteRoot);
        }

        #endregion

        #region "public method"

        /// <summary>
        /// After the loop packageSourceName holds the Source value of the last listed source; with
        /// no sources it keeps its previous value. The default constructor then passes it to the
        /// source lookup.
        /// </summary>
        public void GetPackageSource()
        {
            foreach (AlviLor.WebPages.Administration.PackageManager.WebPackageSource packageSourceModel in AlviLor.WebPages.Administration.PackageManager.PackageManagerModule.PackageSources)
            {
                packageSourceName= packageSourceModel.Source;

            }
        }
        public IEnumerable<AlviLor.WebPages.Administration.PackageManager.WebPackageSource> GetPackageSources()
        {
            return AlviLor.WebPages.Administration.PackageManager.PackageManagerModule.PackageSources;
        }


        /// <summary>
        /// Looks the package up on the feed, installs it, fills messsage and logs an install entry.
        /// Returns installed on success, an empty string when the feed has no such package, or the
        /// exception message on any failure, including a version string that SemanticVersion.Parse
        /// rejects.
        /// </summary>
        public string InstallPackage(string packageId, string version)
        {
            string status = "";
            try
            {
                // A null version string is passed on as a null version instead of being parsed.
                NuGet.IPackage package = manager.SourceRepository.FindPackage(packageId, version != null ? NuGet.SemanticVersion.Parse(version) : null);
                if (package!=null)
                {
                    manager.InstallPackage(package);
                    GetPackageFileList(package);
                    // The log action is install, which becomes the history element's name; the
                    // caller receives installed instead.
                    status = "install";
                    UpdateConfig(packageLogPath,packageId,package.Version.ToString(),currentUser,status,packageSourceName);
                    status = "installed";
                }
               
            }
            catch (Exception ex)
            {
                status = ex.Message;
            }
            return status;
        }

        /// <summary>
        /// Finds the package in the local repository, uninstalls it with the flag set to true,
        /// fills messsage and logs an uninstall, which deletes the package's element from the log
        /// file. Returns uninstall on success or the exception message.
        /// </summary>
        public string UnInstallPackage(string packageId, string version)
        {
            string status = "";
            try
            {
                NuGet.IPackage package = manager.LocalRepository.FindPackage(packageId, version != null ? NuGet.SemanticVersion.Parse(version) : null);
                manager.UninstallPackage(package, true);
                GetPackageFileList(package);
                status = "uninstall";
                UpdateConfig(packageLogPath, packageId, package.Version.ToString(), currentUser, status, packageSourceName);
            }
            catch (Exception ex)
            {
                status = ex.Message;
            }
            return status;
        }

        /// <summary>
        /// Uses the feed's copy of the package: updates when that package is installed, otherwise
        /// installs it, then logs a history entry named updated. Returns updated or the exception
        /// message.
        /// </summary>
        public string UpdatePackage(string packageId, string version)
        {
            string status = "";
            try
            {
                NuGet.IPackage package = manager.SourceRepository.FindPackage(packageId, version != null ? NuGet.SemanticVersion.Parse(version) : null);
                if (manager.IsPackageInstalled(package))
                    manager.UpdatePackage(package);
                else
                    manager.InstallPackage(package);
                GetPackageFileList(package);
                status = "updated";
                UpdateConfig(packageLogPath, packageId, package.Version.ToString(), currentUser, status, packageSourceName);
            }
            catch (Exception ex)
            {
                status = ex.Message;
            }
            return status;
        }

        /// <summary>
        /// Same selection as GetPackageList but returns the query unexecuted and without the
        /// preferred-package filter; any exception while building it yields null. Last_ has no case
        /// here, so it searches installed packages.
        /// </summary>
        public IQueryable<NuGet.IPackage> GetPackageQuery(View view, string searchTerms)
        {
            try
            {
                IQueryable<NuGet.IPackage> packages;
                   switch (view)
                {
                    case View.Updates:
                        packages = manager.GetPackagesWithUpdates(searchTerms);
                        break;
                    case View.Online:
                        packages = manager.GetRemotePackages(searchTerms);
                        break;
                    default:
                        packages = manager.GetInstalledPackages(searchTerms);
                        break;
                }

                return packages;
            }
            catch (Exception ex)
            {
                return null;
            }
        }

        /// <summary>
        /// Runs the view's query, applies the source's preferred-package filter to Updates and
        /// Online only, and returns the materialised list with its count in numOfPackages.
        /// Exceptions reach the caller.
        /// </summary>
        public List<NuGet.IPackage> GetPackageList(View view, string searchTerms, out int numOfPackages)
        {
            try
            {
                IQueryable<NuGet.IPackage> packages;
                switch (view)
                {
                    case View.Updates:
                        packages = manager.GetPackagesWithUpdates(searchTerms);
                        break;
                    case View.Online:
                        packages = manager.GetRemotePackages(searchTerms);
                        break;
                    case View.Last_:
                        // One id is asked for, so the preferred-package filter below is not applied.
                        NuGet.IPackage installedPackage = manager.LocalRepository.FindPackage(searchTerms);
                        // Example: installed 1.2 and feed versions 1.0, 1.3 and 2.0 give 2.0 then
                        // 1.3; when the id is not installed, every feed version is listed, newest
                        // first.
                        packages = manager.SourceRepository.FindPackagesById(searchTerms).Where(p => installedPackage == null || p.Version > installedPackage.Version).OrderByDescending(p => p.Version).AsQueryable();
                        break;
                    default:
                        packages = manager.GetInstalledPackages(searchTerms);
                        break;
                }

                if (packageSource.FilterPreferredPackages && (view == View.Updates || view == View.Online))
                {
                    packages = AlviLor.WebPages.Administration.PackageManager.Utils.FilterPreferredPackages(packages);
                }

                // numOfPackages counts the same filtered query that is then turned into the
                // returned list.
                numOfPackages = packages.Count();
                return packages.ToList();
            }
            catch (Exception ex)
            {
                throw ex;
            }

        }

        /// <summary>
        /// As the three-argument GetPackageList; with latestOnly only the highest version of each
        /// package id is kept, so a feed holding several versions of a package lists it once.
        /// </summary>
        public List<NuGet.IPackage> GetPackageList(View view, string searchTerms, out int numOfPackages, bool latestOnly)
        {
            // With latestOnly false, the count from the inner call is returned unchanged.
            List<NuGet.IPackage> packages = GetPackageList(view == View.NuGetOrgWithLocal ? View.Online : view, searchTerms, out numOfPackages);
            if (latestOnly)
            {
                // Example: results A 1.0, a 2.0 and B 1.1 group ignoring case into A and B,
                // leaving a 2.0 and B 1.1 and a count of 2.
                packages = packages.GroupBy(p => p.Id, StringComparer.OrdinalIgnoreCase).Select(g => g.OrderByDescending(p => p.Version).First()).ToList();
                numOfPackages = packages.Count;
            }
            return packages;
        }

        #region "dynamic method"

        /// <summary>
        /// Used by Upgrade and Check with their own manager; the id match here is exact and
        /// case-sensitive, unlike the public overload.
        /// </summary>
        private NuGet.IPackage GetInstalledPackage(AlviLor.WebPages.Administration.PackageManager.WebProjectManager projectManager, string packageId)
        {
            // The id narrows the search; First throws when none has the requested id.
            var packages = from p in projectManager.GetInstalledPackages(packageId) where p.Id == packageId select p;
            return packages.ToList().First();
        }

        /// <summary>
        /// When several installed versions match, the one returned is the last in the order the
        /// installed query yields them.
        /// </summary>
        public NuGet.IPackage GetInstalledPackage(string packageId)
        {
            NuGet.IPackage nPackage = null;
            try
            {
                // The id is passed as a search term and then matched exactly (ignoring case). Any
                // failure, including no match, returns null.
                nPackage = this.manager.GetInstalledPackages(packageId).Where(p => string.Equals(p.Id, packageId, StringComparison.OrdinalIgnoreCase)).Last();
            }
            catch (Exception ex)
            {
            }
            return nPackage;
        }

        /// <summary>
        /// Each call creates a separate manager instance from the one the constructors stored.
        /// </summary>
        private AlviLor.WebPages.Administration.PackageManager.WebProjectManager GetProjectManager()
        {
            // Built on the same feed and site root as the manager the constructors create.
            return new AlviLor.WebPages.Administration.PackageManager.WebProjectManager(packageSource.Source, AlviLor.WebPages.Administration.PackageManager.PackageManagerModule.SiteRoot);
        }

        /// <summary>
        /// Updates an installed package to the feed's newer version through a fresh manager; an id
        /// that is not installed throws, because the private lookup uses First.
        /// </summary>
        public void Upgrade(string packageId)
        {
            AlviLor.WebPages.Administration.PackageManager.WebProjectManager projectManager = this.GetProjectManager();
            NuGet.IPackage oldPackage = this.GetInstalledPackage(projectManager, packageId);
            // GetUpdate returns null when no newer version exists, and then nothing is updated.
            NuGet.IPackage newPackage = projectManager.GetUpdate(oldPackage);
            if (newPackage != null)
                projectManager.UpdatePackage(newPackage);
        }

        public bool IsPackageInstalled(NuGet.IPackage package)
        {
            return this.manager.IsPackageInstalled(package);
        }

        /// <summary>
        /// Returns the newer package the feed offers rather than a flag, or whatever GetUpdate
        /// returns when there is none.
        /// </summary>
        public NuGet.IPackage IsUpdateAvailable(NuGet.IPackage package)
        {
            return this.manager.GetUpdate(package);
        }

        /// <summary>
        /// Replaces messsage with every path in the package, each followed by CR LF; for example,
        /// files lib\a.dll and Views\x.cshtml give lib\a.dll, CR LF, Views\x.cshtml, CR LF, and a
        /// package with no files leaves an empty string.
        /// </summary>
        public void GetPackageFileList(NuGet.IPackage package)
        {
             messsage = "";
            foreach (NuGet.IPackageFile file in package.GetFiles())
            {
                messsage = messsage + file.Path + "\r\n";
            }
        }

        #endregion

        #region "utility method"

        /// <summary>
        /// Returns true only when the feed offers a newer version than the installed package.
        /// </summary>
        public bool Check(string packageId)
        {
            // Same lookup as Upgrade, so an id that is not installed throws instead of returning
            // false.
            bool updateAvailable = false;
            string latestVersionNum = "";
            AlviLor.WebPages.Administration.PackageManager.WebProjectManager projectManager = this.GetProjectManager();
            NuGet.IPackage oldPackage = this.GetInstalledPackage(projectManager, packageId);
            NuGet.IPackage newPackage = projectManager.GetUpdate(oldPackage);
            if (newPackage != null && newPackage.Version.ToString()!="")
            {
                updateAvailable = true;
                latestVersionNum = newPackage.Version.ToString();
            }
            return updateAvailable;
        }

        /// <summary>
        /// Keeps one package element per id, matched ignoring case, under the packages root of the
        /// XML log, sets its version, and appends a history child named after the action; an
        /// uninstall removes the element instead. A missing file starts from an empty packages
        /// document.
        /// </summary>
        public void UpdateConfig(string packageConfigFile,string packageid,string packageversion,string user,string action,string packagesource)
        {
            System.Xml.XmlDocument xDoc = new System.Xml.XmlDocument();
                if(System.IO.File.Exists(packageConfigFile))
                    xDoc.Load(packageConfigFile);
                else
                    xDoc.LoadXml("<packages/>");

                System.Xml.XmlNode node = null;
                // The first matching element is used; later elements with the same id are left
                // untouched.
                foreach (System.Xml.XmlNode packageNode in xDoc.SelectNodes("//package"))
                {
                    if (packageNode.Attributes["id"] != null && string.Equals(packageNode.Attributes["id"].Value, packageid, StringComparison.OrdinalIgnoreCase))
                    {
                        node = packageNode;
                        break;
                    }
                }
                if (node == null)
                {
                    // A new element goes under the first packages element with id and version
                    // attributes, so the version assignment below finds its attribute on new
                    // nodes.
                    System.Xml.XmlNode newNode = xDoc.CreateNode(System.Xml.XmlNodeType.Element, "package", "");
                    xDoc.SelectSingleNode("//packages").AppendChild(newNode);

                    System.Xml.XmlAttribute idAttribute = xDoc.CreateAttribute("id", "");
                    idAttribute.Value = packageid;
                    System.Xml.XmlAttribute versionAttribute = xDoc.CreateAttribute("version", "");
                    versionAttribute.Value = packageversion;
                    newNode.Attributes.Append(idAttribute);
                    newNode.Attributes.Append(versionAttribute);

                    node = newNode;
                }

                if (node != null)
                {
                    node.Attributes["version"].Value = packageversion;
                    try
                    {
                        // Example: an install of 2.0 by user u from source s adds a child named
                        // install with version 2.0, updatedate set to the server's short date for
                        // now, updateby u and source s, and the package's own version becomes 2.0.
                        if (action != "uninstall")
                        {
                            System.Xml.XmlNode historyNode = xDoc.CreateNode(System.Xml.XmlNodeType.Element, action, "");
                            node.AppendChild(historyNode);

                            System.Xml.XmlAttribute versionAttribute = xDoc.CreateAttribute("version");
                            versionAttribute.Value = packageversion;
                            historyNode.Attributes.Append(versionAttribute);

                            System.Xml.XmlAttribute dateAttribute = xDoc.CreateAttribute("updatedate");
                            dateAttribute.Value = System.DateTime.Now.ToShortDateString();
                            historyNode.Attributes.Append(dateAttribute);

                            System.Xml.XmlAttribute updatedByAttribute = xDoc.CreateAttribute("updateby");
                            updatedByAttribute.Value = user;
                            historyNode.Attributes.Append(updatedByAttribute);

                            System.Xml.XmlAttribute sourceAttribute = xDoc.CreateAttribute("source");
                            sourceAttribute.Value = packagesource;
                            historyNode.Attributes.Append(sourceAttribute);
                        }
                        else
                        {
                            // An uninstall drops the element with its whole history, so a later
                            // install starts a fresh element.
                            node.ParentNode.RemoveChild(node);
                        }

                        // Failures in the history edits or the save are swallowed, so the calling
                        // install, update or uninstall still reports success.
                        xDoc.Save(packageConfigFile);
                    }
                    catch (Exception ex)
                    {

                    }
                }//End node Not null
        }

        #endregion

        #endregion

    }

    #region "Code Provider"
    /// <summary>
    /// Static helpers for portal code generation: area registration files from a template, and
    /// CodeDom compilation of either one source string or a folder of .cs files into Bin.
    /// </summary>
    public class AssemblyHelper
    {
        /// <summary>
        /// Passed as the CompilerVersion provider option by both compile methods.
        /// </summary>
        public static string frameworkVersion = "v4.0";
        private static string mvcCodeRootURL = SyririoGlobal.portalTopURL;
        /// <summary>
        /// Static initializers run in text order, so mvcCodeRootURL is set before this
        /// concatenation; with the two declarations swapped, the null root would leave only
        /// AssemblyRefList.config.
        /// </summary>
        private static string refAssemblyURL = mvcCodeRootURL + "AssemblyRefList.config";

        #region "public method"

        /// <summary>
        /// Writes two area registration classes, one for areaName and one for areaName_Preview,
        /// both into the preview area's Controllers folder, from the SiteAreaRegistration.csource
        /// template. Example: Shop gives Sites/Shop_Preview/Controllers/ShopAreaRegistration.cs and
        /// Shop_PreviewAreaRegistration.cs under the portal root. Files that already exist are
        /// kept.
        /// </summary>
        public static void GenerateMVCArea(HttpContext context, string areaName)
        {
            string previewAreaName = areaName + "_Preview";
            string registerAreaFilesURL = context.Server.MapPath(mvcCodeRootURL + "SiteAreaRegistration.csource");

            string registerAreaCodeURL = mvcCodeRootURL + "Sites/" + previewAreaName.Trim() + "/Controllers/";
            string registerWebAreaCodeURL = registerAreaCodeURL + areaName.Trim() + "AreaRegistration.cs";
            string registerWebAreaCodeFilesURL = context.Server.MapPath(registerWebAreaCodeURL);

            string registerPreviewAreaCodeURL = registerAreaCodeURL + previewAreaName.Trim() + "AreaRegistration.cs";
            string registerPreviewAreaCodeFilesURL = context.Server.MapPath(registerPreviewAreaCodeURL);

            string sitesRootPath = context.Server.MapPath(mvcCodeRootURL + "Sites/");
            string areaCodePath = context.Server.MapPath(registerAreaCodeURL);
            // The area name becomes part of folder and file paths, so all three mapped paths must
            // stay under Sites; a name that resolves elsewhere raises ArgumentException before
            // anything is created.
            if (!IsUnderFolder(areaCodePath, sitesRootPath)
                || !IsUnderFolder(registerWebAreaCodeFilesURL, areaCodePath)
                || !IsUnderFolder(registerPreviewAreaCodeFilesURL, areaCodePath))
            {
                throw new ArgumentException("Invalid area name.", "areaName");
            }

            if (!Directory.Exists(context.Server.MapPath(registerAreaCodeURL)))
            {
                Directory.CreateDirectory(context.Server.MapPath(registerAreaCodeURL));
            }

            string assemblyData;
            //Generate Web site site
            if (!File.Exists(registerWebAreaCodeFilesURL))
            {
                assemblyData = File.ReadAllText(registerAreaFilesURL);
                // Every occurrence of Template, matched case-sensitively, becomes the area name.
                assemblyData = assemblyData.Replace("Template", areaName);
                File.WriteAllText(registerWebAreaCodeFilesURL, assemblyData);
            }

            //Generate preview site
            if (!File.Exists(registerPreviewAreaCodeFilesURL))
            {
                assemblyData = File.ReadAllText(registerAreaFilesURL);
                // The preview copy substitutes the _Preview name, so its text differs from the web
                // copy only where Template appeared.
                assemblyData = assemblyData.Replace("Template", previewAreaName);
                File.WriteAllText(registerPreviewAreaCodeFilesURL, assemblyData);
            }
        }

        /// <summary>
        /// Appends one separator to the normalised base so a sibling such as Sites2 does not pass
        /// as lying under Sites; for example, base C:\web\Sites becomes C:\web\Sites\, which
        /// C:\web\Sites2\a.cs does not start with. The comparison ignores case.
        /// </summary>
        private static bool IsUnderFolder(string path, string baseFolder)
        {
            string basePath = Path.GetFullPath(baseFolder).TrimEnd(Path.DirectorySeparatorChar, Path.AltDirectorySeparatorChar) + Path.DirectorySeparatorChar;
            return Path.GetFullPath(path).StartsWith(basePath, StringComparison.OrdinalIgnoreCase);
        }

        /// <summary>
        /// Copies the source file into App_Code/siteName, overwriting any copy, only when compileOk
        /// is true. Returns false only when the copy throws; with compileOk false nothing is copied
        /// and true is returned. The folder is created either way.
        /// </summary>
        public static Boolean CopyAssembly(HttpContext context, Boolean compileOk, string sourceName, string siteName)
        {
            Boolean retVal = true;
            string appCodeSiteFolder = "";

            FileInfo sourceInfo = new FileInfo(sourceName);

            appCodeSiteFolder = context.Server.MapPath("/App_Code/" + siteName);
            if (!Directory.Exists(appCodeSiteFolder)) Directory.CreateDirectory(appCodeSiteFolder);

            string targetSourceFile = appCodeSiteFolder + "\\" + sourceInfo.Name;


            //Copy Web pages site model file 
            if (compileOk)
            {
                try
                {
                    File.Copy(sourceName, targetSourceFile, true);
                }
                catch (Exception ex)
                {
                    retVal = false;
                }
            }

            return retVal;
        }

        /// <summary>
        /// Returns compiler errors as HTML table rows, or an empty string when compilation
        /// succeeds. A failure outside compilation is returned as an Exception row.
        /// </summary>
        public static string CompileSourceCode(HttpContext context, string sourceCode, XmlNode assemblyReferNode)
        {
            string descriptionText = "";

            string tempAssemblyPathURL = SyririoGlobal.sitesTempURL;

            string binAssemblyURL = context.Server.MapPath("/bin/");

            try
            {
                descriptionText = "";

                #region "Compile source code"

                CodeDomProvider provider = null;

                // The CompilerVersion option ties the compiler to frameworkVersion.
                provider = new Microsoft.CSharp.CSharpCodeProvider(new Dictionary<string, string>() { { "CompilerVersion", frameworkVersion } });

                #region "design refer"

                if (provider != null)
                {
                    CompilerParameters cp = new CompilerParameters();
                    // Without a supplied list, the references come from AssemblyRefList.config
                    // plus every Bin dll whose name lacks System.; a supplied node is used as
                    // given.
                    if (assemblyReferNode == null)
                    {
                        XmlDocument referXML = new XmlDocument();
                        referXML.Load(context.Server.MapPath(refAssemblyURL));
                        assemblyReferNode = referXML.SelectSingleNode("//AssemblyList");

                        DirectoryInfo directoryInfo = new DirectoryInfo(binAssemblyURL);
                        FileInfo[] Files = directoryInfo.GetFiles("*.dll");
                        foreach (FileInfo nextFile in Files)
                        {
                            if (!nextFile.Name.Contains("System."))
                            {
                                // The stored names are "~/bin/x.dll", but the lookup compares
                                // against the bare file name. A Bin dll listed in the config with
                                // that prefix is therefore added again.
                                XmlNode compareNode = assemblyReferNode.SelectSingleNode("//AssemblyName[@Name='" + nextFile.Name + "']");
                                if (compareNode == null)
                                {
                                    compareNode = referXML.CreateNode(XmlNodeType.Element, "AssemblyName", "");
                                    XmlAttribute nameAttribute = referXML.CreateAttribute("Name");
                                    nameAttribute.Value = "~/bin/" + nextFile.Name;
                                    compareNode.Attributes.Append(nameAttribute);
                                    assemblyReferNode.AppendChild(compareNode);
                                }
                            }
                        }
                    }

                    // The // path searches the whole document that owns the node, not just its
                    // subtree, so with a supplied node every AssemblyList/AssemblyName in that
                    // document is referenced.
                    XmlNodeList keyRefer = assemblyReferNode.SelectNodes("//AssemblyList/AssemblyName");
                    for (int i = 0; i < keyRefer.Count; i++)
                    {
                        string rName = keyRefer[i].Attributes["Name"].Value;
                        // Names without a slash, such as framework assembly names, go to the
                        // compiler unchanged; app-relative names like ~/bin/x.dll are mapped to
                        // physical paths.
                        if (!rName.Contains("/"))
                            cp.ReferencedAssemblies.Add(keyRefer[i].Attributes["Name"].Value);
                        else
                            cp.ReferencedAssemblies.Add(context.Server.MapPath(keyRefer[i].Attributes["Name"].Value));
                    }


                    cp.WarningLevel = 3;
                    cp.TreatWarningsAsErrors = false;
                    cp.GenerateExecutable = false;
                    // Compiles in memory only to check the source, so nothing is written to Bin;
                    // temp files go to the sites temp folder and are marked not to be kept.
                    cp.GenerateInMemory = true;
                    cp.IncludeDebugInformation = false;

                    string tempAssemblyPath = context.Server.MapPath(tempAssemblyPathURL);
                    if (!Directory.Exists(tempAssemblyPath)) Directory.CreateDirectory(tempAssemblyPath);
                    cp.TempFiles = new TempFileCollection(context.Server.MapPath(tempAssemblyPathURL), false);

                    CompilerResults cr = provider.CompileAssemblyFromSource(cp, new[] { sourceCode });

                    if (cr.Errors.Count > 0)
                    {
                        foreach (CompilerError e in cr.Errors)
                        {
                            if (!e.IsWarning)
                            {
                                // Only the part after the last separator is shown, so
                                // C:\temp\abc.0.cs shows as abc.0.cs; warnings produce no row.
                                string ErrorFileName = e.FileName.Substring(e.FileName.LastIndexOf(System.IO.Path.DirectorySeparatorChar) + 1);
                                descriptionText += "<tr width='100%'>";
                                descriptionText += "<td width='200'>" + ErrorFileName + "</td>";
                                descriptionText += "<td width='100'>" + e.Line + "</td>";
                                descriptionText += "<td width='500'>" + e.ErrorText + "</td>";
                                descriptionText += "</tr>";
                            }
                        }
                    }
                }

                #endregion



                #endregion
            }
            catch (Exception ex)
            {
                // Any failure outside the compiler, such as a missing config file, adds a two-cell
                // Exception row instead.
                descriptionText += "<tr>";
                descriptionText += "<td>Exception</td>";
                descriptionText += "<td>" + ex.Message + "</td>";
                descriptionText += "</tr>";
            }

            return descriptionText;
        }

        /// <summary>
        /// Compiles every .cs file in sourceRootURL into dllName, or into one dll per file when the
        /// reference list's CompileSingleAssembly attribute is false, then moves the resulting dlls
        /// from the source folder into Bin. Returns an empty string on success or HTML error rows;
        /// retVal only gates the move step.
        /// </summary>
        public static string GenerateBinAssembly(HttpContext context, string sourceRootURL, XmlNode assemblyReferNode, string dllName)
        {
            Boolean retVal = true;

            Boolean compileSingleAssembly = true;

            string descriptionText = "";

            string[] ArrSource = null;

            string binAssemblyURL = context.Server.MapPath("/bin/");

            string sourceFilesURL = context.Server.MapPath(sourceRootURL);
            string oldBinDllPath = context.Server.MapPath("/bin/") + dllName;
            string outFilesURL = sourceFilesURL + dllName;

            // Temp files go to a Temp folder beside the source folder, which is emptied at the end
            // of a run.
            string tempAssemblyPathURL = context.Server.MapPath(sourceRootURL + "../Temp/");

            try
            {
            descriptionText = "";

            #region "Add Code source"

            DirectoryInfo directory = new DirectoryInfo(sourceFilesURL);
            // Files is reused later for per-file compiles and to find per-file dlls in Bin.
            var Files = directory.GetFiles("*.cs");
            ArrSource = new string[Files.Length];
            int j = 0;
            foreach (FileInfo nextFile in Files)
            {
                ArrSource[j] = nextFile.FullName;
                j++;
            }

            #endregion

            #region "Compile source code"

            CodeDomProvider provider = null;
            provider = new Microsoft.CSharp.CSharpCodeProvider(new Dictionary<string, string>() { { "CompilerVersion", frameworkVersion } });

            CompilerParameters cp = null;
            if (provider != null)
            {
                cp = new CompilerParameters();

                cp.GenerateExecutable = false;
                cp.OutputAssembly = outFilesURL;
                cp.GenerateInMemory = true;
                cp.IncludeDebugInformation = false;

                if (!Directory.Exists(tempAssemblyPathURL)) Directory.CreateDirectory(tempAssemblyPathURL);
                cp.TempFiles = new TempFileCollection(tempAssemblyPathURL, false);

                // Add reference 

                #region "design refer"

                if (assemblyReferNode == null)
                {
                    // Same reference discovery as CompileSourceCode: the config list plus Bin dlls
                    // whose names lack System.
                    XmlDocument referXML = new XmlDocument();
                    referXML.Load(context.Server.MapPath(refAssemblyURL));
                    assemblyReferNode = referXML.SelectSingleNode("//AssemblyList");

                    DirectoryInfo directoryInfo = new DirectoryInfo(binAssemblyURL);
                    FileInfo[] binFiles = directoryInfo.GetFiles("*.dll");
                    foreach (FileInfo nextFile in binFiles)
                    {
                        if (!nextFile.Name.Contains("System."))
                        {
                            XmlNode compareNode = assemblyReferNode.SelectSingleNode("//AssemblyName[@Name='" + nextFile.Name + "']");
                            if (compareNode == null)
                            {
                                compareNode = referXML.CreateNode(XmlNodeType.Element, "AssemblyName", "");
                                XmlAttribute nameAttribute = referXML.CreateAttribute("Name");
                                nameAttribute.Value = "~/bin/" + nextFile.Name;
                                compareNode.Attributes.Append(nameAttribute);
                                assemblyReferNode.AppendChild(compareNode);
                            }
                        }
                    }
                }

                #endregion

                #region "Compile Single Assembly Or Each File"

                // Only the value false, in any case, selects per-file compilation; a missing
                // attribute or any other value compiles one assembly.
                if (assemblyReferNode.Attributes["CompileSingleAssembly"] != null && assemblyReferNode.Attributes["CompileSingleAssembly"].Value.ToLower() == "false")
                {
                    compileSingleAssembly = false;
                }
                else
                {
                    compileSingleAssembly = true;
                }

                #endregion

                // The relative path reads only direct AssemblyName children of the node, unlike
                // the // search in CompileSourceCode.
                XmlNodeList keyRefer = assemblyReferNode.SelectNodes("AssemblyName");
                for (int i = 0; i < keyRefer.Count; i++)
                {
                    string rName = keyRefer[i].Attributes["Name"].Value;
                    if (!rName.Contains("/"))
                        cp.ReferencedAssemblies.Add(keyRefer[i].Attributes["Name"].Value);
                    else
                        cp.ReferencedAssemblies.Add(context.Server.MapPath(keyRefer[i].Attributes["Name"].Value));
                }

                cp.WarningLevel = 3;
                cp.CompilerOptions = @"/optimize";
                cp.TreatWarningsAsErrors = false;
                cp.IncludeDebugInformation = false;

                CompilerResults cr = null;
                if (compileSingleAssembly)
                {
                    // All files compile together, so their types may refer to each other across
                    // files.
                    cr = provider.CompileAssemblyFromFile(cp, ArrSource);

                    if (cr.Errors.Count > 0)
                    {
                        foreach (CompilerError e in cr.Errors)
                        {
                            if (!e.IsWarning)
                            {
                                string ErrorFileName = e.FileName.Substring(e.FileName.LastIndexOf(System.IO.Path.DirectorySeparatorChar) + 1);
                                descriptionText += "<tr width='100%'>";
                                descriptionText += "<td width='200'>" + ErrorFileName + "</td>";
                                descriptionText += "<td width='100'>" + e.Line + "</td>";
                                descriptionText += "<td width='500'>" + e.ErrorText + "</td>";
                                descriptionText += "</tr>";
                                retVal = false;
                            }
                        }
                    }
                }
                else
                {
                    foreach (FileInfo nextFile in Files)
                    {
                        cp.OutputAssembly = sourceFilesURL + nextFile.Name.Replace(".cs", ".dll");
                        cr = provider.CompileAssemblyFromFile(cp, new[] { nextFile.FullName });

                        if (cr.Errors.Count > 0)
                        {
                            foreach (var e in cr.Errors)
                            {
                                var error = (CompilerError)e;
                                if (!error.IsWarning)
                                {
                                    string ErrorFileName = error.FileName.Substring(error.FileName.LastIndexOf(System.IO.Path.DirectorySeparatorChar) + 1);
                                    descriptionText += "<tr width='100%'>";
                                    descriptionText += "<td width='200'>" + ErrorFileName + "</td>";
                                    descriptionText += "<td width='100'>" + error.Line + "</td>";
                                    descriptionText += "<td width='500'>" + error.ErrorText + "</td>";
                                    descriptionText += "</tr>";
                                    retVal = false;
                                }
                            }
                        }
                    }
                }


                #region "Out compiled Files"
                // Bin is changed only when no file produced an error.
                if (retVal)
                {
                    try
                    {
                        // Both the single-assembly dll and any per-file dlls from earlier runs are
                        // removed from Bin first, so switching between modes leaves no older copy
                        // there.
                        if (System.IO.File.Exists(oldBinDllPath))
                            System.IO.File.Delete(oldBinDllPath);

                        foreach (FileInfo nextFile in Files)
                        {
                            string staleDllPath = context.Server.MapPath("/bin/") + nextFile.Name.Replace(".cs", ".dll");
                            if (System.IO.File.Exists(staleDllPath))
                                System.IO.File.Delete(staleDllPath);
                        }

                        // Every dll in the source folder is moved into Bin, overwriting, including
                        // any left there by an earlier run.
                        var dllFiles = directory.GetFiles("*.dll");

                        string targetDllPath = "";
                        foreach (FileInfo nextFileInfo in dllFiles)
                        {
                            targetDllPath = context.Server.MapPath("/bin/") + nextFileInfo.Name;
                            System.IO.File.Copy(nextFileInfo.FullName, targetDllPath, true);
                            System.IO.File.Delete(nextFileInfo.FullName);
                        }
                    }

                    catch (Exception ex)
                    {
                        descriptionText += "<tr>";
                        descriptionText += "<td>Exception</td>";
                        descriptionText += "<td>" + ex.Message + "</td>";
                        descriptionText += "<td></td>";
                        descriptionText += "</tr>";
                    }
                }
                #endregion

                #region "Delete Temp files"

                // Runs after both a clean compile and compile errors; only top-level files in Temp
                // are deleted.
                foreach (string recfile in System.IO.Directory.EnumerateFiles(tempAssemblyPathURL))
                {
                    System.IO.File.Delete(recfile);
                }

                #endregion
            }
            #endregion
            }
            catch (Exception ex)
            {
                // An exception before the cleanup, such as a missing source folder or config file,
                // skips the move and the cleanup and adds a two-cell Exception row.
                retVal = false;

                descriptionText += "<tr>";
                descriptionText += "<td>Exception</td>";
                descriptionText += "<td>" + ex.Message + "</td>";
                descriptionText += "</tr>";
            }

            return descriptionText;
        }

        #endregion

    }//End class
    #endregion
 
    #endregion
}
