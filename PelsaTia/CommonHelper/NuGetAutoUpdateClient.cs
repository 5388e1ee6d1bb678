/*
 * Wraps package install, removal, update and discovery for a web site, and records those actions
 * in an XML log. The constructor resolves the feed URL and maps the site root, then builds one
 * shared WebProjectManager. InstallPackage, UnInstallPackage, UpdatePackage, GetPackageQuery,
 * IsPackageInstalled and IsUpdateAvailable go through that shared instance. NCheck, NUpgrade,
 * Upgrade, Check and the public GetInstalledPackage build a fresh manager from the same feed and
 * root. After each install, uninstall or update, GetPackageFileList overwrites the public messsage
 * field with the package's file paths, while UpdateConfig works apart from the manager and only
 * edits the XML file it is given.
 */
using AutoUpdate;
using AutoUpdate.PackageManager;
using System.Linq;
using System.Collections.Generic;
using NuGet;
using System;
using System.Xml;
using System.IO;
using System.Web;


namespace PelsaTia.CommonHelper
{
    public class NuGetAutoUpdateClient
    {
        /// <summary>
        /// Created once by the constructor and reused by the instance methods that don't call
        /// GetProjectManager.
        /// </summary>
        private AutoUpdate.PackageManager.WebProjectManager manager;

        /// <summary>
        /// Overwritten by GetPackageFileList with one package file path per line, each ending in
        /// CRLF, so it holds the list from the last install, uninstall or update that got that far.
        /// </summary>
        public string messsage = "";
        public string packageLogPath = "";
        public string currentUser = "";
        private string packageSourceName;
        /// <summary>
        /// Set by the constructor and reused by GetProjectManager, so every manager built here
        /// points at the same feed.
        /// </summary>
        private string feedUrl = "";
        private string siteRoot = "";

        private View view;

        public enum View
        {
            Installed,
            Updates,
            Online
        }

        /// <summary>
        /// Builds the installed/update pair for packageId; the private GetInstalledPackage throws
        /// when the package isn't installed.
        /// </summary>
        public void NCheck(string packageId)
        {
            WebProjectManager projectManager = GetProjectManager();

            IPackage installed = GetInstalledPackage(projectManager, packageId);
            IPackage update = projectManager.GetUpdate(installed);

            var installState = new InstallationState { Installed = installed, Update = update };
        }

        /// <summary>
        /// Updates only when GetUpdate returns a package; a package that isn't installed makes the
        /// private GetInstalledPackage throw before any update is tried.
        /// </summary>
        public void NUpgrade(string packageId)
        {
            WebProjectManager projectManager = GetProjectManager();

            IPackage installed = GetInstalledPackage(projectManager, packageId);
            IPackage update = projectManager.GetUpdate(installed);

            if (update != null)
                projectManager.UpdatePackage(update);
        }

        /// <summary>
        /// Same lookup as the private GetInstalledPackage, but a missing package raises an
        /// InvalidOperationException whose message names the id and the App_Data/packages folder.
        /// </summary>
        private IPackage NGetInstalledPackage(WebProjectManager projectManager, string packageId)
        {
            // The Id comparison is exact and case-sensitive, so search results for other ids are
            // dropped.
            IEnumerable<IPackage> result = projectManager.GetInstalledPackages(packageId).Where(p => p.Id == packageId);
            List<IPackage> packages=result.ToList();


            // When several installed entries match, the first one in the result order is used.
            var package = packages.FirstOrDefault();
            if (package == null)
            {
                throw new InvalidOperationException(
                    String.Format("The package for package ID '{0}' is not installed in this website. Copy the package into the App_Data/packages folder.", packageId));
            }

            return package;
        }

        /// <summary>
        /// The package feed is the registered source named packageSourceName (the first one in
        /// SyririoGlobal.packageSourceURL when none is named), and the project root is the site root.
        /// </summary>
        public NuGetAutoUpdateClient(HttpRequest request)
        {
            AlviLor.WebPages.Administration.PackageManager.PackageManagerModule.InitPackageSourceFile();
            feedUrl = AlviLor.WebPages.Administration.PackageManager.Utils.GetPackageSource(packageSourceName).Source;

            // MapPath("~/") turns the application root into a physical path, which becomes the
            // project root for every manager built here.
            siteRoot = request.MapPath("~/");
            manager = new WebProjectManager(feedUrl, siteRoot);
        }


        /// <summary>
        /// Returns "installed" on success, "" when the feed has no match, or the exception message
        /// for any failure, including a version string that SemanticVersion.Parse rejects.
        /// </summary>
        public string InstallPackage(string packageId, string version)
        {
            string message = "";
            try
            {
                // A null version finds the latest; when no package is found the message stays "".
                IPackage package = manager.SourceRepository.FindPackage(packageId, version == null ? null : SemanticVersion.Parse(version));
                if (package != null)
                {
                    manager.InstallPackage(package);
                    // Runs after the install so messsage lists the files of the package just
                    // installed.
                    GetPackageFileList(package);
                    message = "installed";
                }
            }
            catch (Exception ex)
            {
                message = ex.Message;
            }

            return message;
        }

        /// <summary>
        /// Looks the package up in the local repository rather than the feed, so only installed
        /// versions are found; any failure comes back as the exception text instead of a throw.
        /// </summary>
        public string UnInstallPackage(string packageId, string version)
        {
            string message = "";

            try
            {
                IPackage package = manager.LocalRepository.FindPackage(packageId, version == null ? null : SemanticVersion.Parse(version));
                manager.UninstallPackage(package, true);
                GetPackageFileList(package);
                message = "uninstalled";
            }
            catch (Exception ex)
            {
                message = ex.Message;
            }
            return message;
        }
        /// <summary>
        /// Finds the package on the feed, then updates it when installed or installs it otherwise,
        /// so it also covers first-time setup; it returns "updated" in both cases.
        /// </summary>
        public string UpdatePackage(string packageId, string version)
        {
            string message = "";

            try
            {
                IPackage package = manager.SourceRepository.FindPackage(packageId, version == null ? null : SemanticVersion.Parse(version));

                if (manager.IsPackageInstalled(package))
                    manager.UpdatePackage(package);
                else
                    manager.InstallPackage(package);
                GetPackageFileList(package);

                message = "updated";
            }
            catch (Exception ex)
            {
                message = ex.Message;
            }

            return message;
        }

        /// <summary>
        /// Updates and Online go to the update and remote searches; Installed and any other value
        /// fall to the installed list. Any exception makes it return null, so callers must check
        /// for null before querying.
        /// </summary>
        public IQueryable<IPackage> GetPackageQuery(View view, string searchTerms)
        {
            try
            {
                switch (view)
                {
                    case View.Updates:
                        return manager.GetPackagesWithUpdates(searchTerms);
                    case View.Online:
                        return manager.GetRemotePackages(searchTerms);
                    default:
                        return manager.GetInstalledPackages(searchTerms);
                }
            }
            catch (Exception ex)
            {
                return null;
            }
        }

        /// <summary>
        /// Used by NCheck, NUpgrade, Upgrade and Check, which therefore throw when packageId isn't
        /// installed.
        /// </summary>
        private IPackage GetInstalledPackage(WebProjectManager projectManager, string packageId)
        {
            // The id narrows the search, and First throws when none has this Id.
            IEnumerable<IPackage> packages = projectManager.GetInstalledPackages(packageId).Where(p => p.Id == packageId).ToList();
            
            return packages.First();
        }

        /// <summary>
        /// Non-throwing lookup: it takes the last exact-Id match rather than the first, and returns
        /// null when nothing matches or any step fails.
        /// </summary>
        public IPackage GetInstalledPackage (string packageId)
        {
            IPackage package = null;
            try
            {
                WebProjectManager projectManager = GetProjectManager();
                package = (projectManager.GetInstalledPackages(packageId)).Where(p => p.Id == packageId).Last();
            }
            catch (Exception ex)
            {

            }
            return package;
        }

        /// <summary>
        /// Built from the feedUrl and siteRoot that the constructor set.
        /// </summary>
        private WebProjectManager GetProjectManager()
        {
            return new WebProjectManager(feedUrl,siteRoot);
        }

        /// <summary>
        /// Same steps as NUpgrade: a fresh manager, a throw if the package isn't installed, and an
        /// update only when GetUpdate returns a package.
        /// </summary>
        public void Upgrade(string packageId)
        {
            WebProjectManager projectManager = GetProjectManager();

            IPackage installed = GetInstalledPackage(projectManager, packageId);
            IPackage update = projectManager.GetUpdate(installed);

            if (update != null)
                projectManager.UpdatePackage(update);
        }
        public bool IsPackageInstalled (IPackage package)
        {
            return manager.IsPackageInstalled(package);
        }
        /// <summary>
        /// Returns the newer package rather than a flag; null means no update, which is how
        /// NUpgrade and Check read it.
        /// </summary>
        public IPackage IsUpdateAvailable(IPackage package)
        {
            return manager.GetUpdate(package);
        }
        /// <summary>
        /// Rebuilds messsage from scratch; for files lib/a.dll and content/b.js it becomes
        /// "lib/a.dll\r\ncontent/b.js\r\n".
        /// </summary>
        public void GetPackageFileList(IPackage package)
        {
            messsage = "";
            foreach (IPackageFile f in  package.GetFiles())
            {
                messsage += f.Path + "\r\n";
            }
        }

       

        /// <summary>
        /// True only when GetUpdate returns a package whose version text is non-empty; like the
        /// others, it throws when packageId isn't installed.
        /// </summary>
        public bool Check(string packageId)
        {
            bool check = false;
            string version = "";

            WebProjectManager projectManager = GetProjectManager();

            IPackage installed = GetInstalledPackage(projectManager, packageId);
            IPackage update = projectManager.GetUpdate(installed);
            if (update != null)
            {
                if (update.Version.ToString() != "")
                {
                    check = true;
                    version = update.Version.ToString();
                }
            }

            return check;
        }
        

       

        /// <summary>
        /// XPath string literals have no escape character. With no apostrophe, the value is wrapped
        /// in single quotes; with an apostrophe but no double quote, it is wrapped in double
        /// quotes; with both, it is split into a concat. For a'b"c the result is
        /// concat('a',"'",'b"c'). Null is treated as empty.
        /// </summary>
        private static string XPathLiteral(string value)
        {
            if (value == null) value = "";
            if (!value.Contains("'")) return "'" + value + "'";
            if (!value.Contains("\"")) return "\"" + value + "\"";
            return "concat('" + value.Replace("'", "',\"'\",'") + "')";
        }

        /// <summary>
        /// Records one action in the file at packageConfigFile. It ensures a packages root, finds
        /// or adds the package element and sets its version. It then appends a child element named
        /// by action that carries version, date, user and source, and saves.
        /// </summary>
        public void UpdateConfig(string packageConfigFile, string packageid, string packageversion, string user, string action,string packagesource)
        {
            XmlDocument packages = new XmlDocument();
            // A missing file starts an empty document, which the next check gives a packages root.
            if (File.Exists(packageConfigFile))
                packages.Load(packageConfigFile);
            if (packages.DocumentElement == null)
                packages.AppendChild(packages.CreateElement("packages"));

            // The id is matched case-insensitively; new nodes store it as given.
            XmlNode package = packages.SelectSingleNode("//package[translate(@id,'ABCDEFGHIJKLMNOPQRSTUVWXYZ','abcdefghijklmnopqrstuvwxyz')=" + XPathLiteral(packageid.ToLower()) + "]");

            // A new node gets its id, as given, and a version here; the version is set again below
            // on both paths.
            if (package == null)
            {
                XmlNode newPackageNode = packages.CreateNode(XmlNodeType.Element, "package", "");
                // Appended to the first packages element in the document.
                packages.SelectSingleNode("//packages").AppendChild(newPackageNode);
                XmlAttribute idAttribute = packages.CreateAttribute("id", "");
                idAttribute.Value = packageid;
                 XmlAttribute versionAttribute = packages.CreateAttribute("version", "");
                 versionAttribute.Value = packageversion;
                 newPackageNode.Attributes.Append(idAttribute);
                newPackageNode.Attributes.Append(versionAttribute);
                package = newPackageNode;
                 }
            
            // An existing package element must already have a version attribute; otherwise the
            // indexer returns null and this assignment throws outside the try, so nothing is
            // saved.
            if (package != null)
                {
                    package.Attributes["version"].Value = packageversion;

                    try
                    {
                        // action becomes the element name, so it must be a valid XML name;
                        // otherwise CreateNode throws, the catch swallows it and the file isn't
                        // saved.
                        XmlNode actionNode = packages.CreateNode(XmlNodeType.Element, action, "");
                        package.AppendChild(actionNode);
                        XmlAttribute versionAttribute = packages.CreateAttribute("version");
                        versionAttribute.Value = packageversion;
                        XmlAttribute dateAttribute = packages.CreateAttribute("updatedate");
                        // The short date uses the server's current culture format.
                        dateAttribute.Value = DateTime.Now.ToShortDateString();
                        XmlAttribute updatedByAttribute = packages.CreateAttribute("updateby");
                        updatedByAttribute.Value = user;
                        XmlAttribute sourceAttribute = packages.CreateAttribute("source");
                        sourceAttribute.Value = packagesource;

                        actionNode.Attributes.Append(versionAttribute);
                        actionNode.Attributes.Append(dateAttribute);
                        actionNode.Attributes.Append(updatedByAttribute);
                        actionNode.Attributes.Append(sourceAttribute);
                        // Saving happens only inside the try, so any failure above leaves the file
                        // on disk untouched.
                        packages.Save(packageConfigFile);
                    }
                    catch (Exception ex)
                    {
                    }
                }

        }
    }
}
