using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Web;
using System.Xml;

namespace AlviLor.WebPages.Administration.PackageManager
{
    /// <summary>
    /// Keeps the registered package sources of the site. They are stored in
    /// ~/App_Data/Admin/PackageSources.config as
    /// &lt;sources&gt;&lt;source displayname="..." url="..." filterpreferred="false"/&gt;&lt;/sources&gt;.
    /// </summary>
    public static class PackageManagerModule
    {
        internal const string DefaultSourceName = "NuGet official package source";
        internal const string DefaultSourceUrl = "https://www.nuget.org/api/v2/";

        private static readonly object sourcesLock = new object();
        private static List<WebPackageSource> packageSources = new List<WebPackageSource>();

        /// <summary>
        /// The physical root folder of the web application.
        /// </summary>
        public static string SiteRoot
        {
            get { return HttpRuntime.AppDomainAppPath; }
        }

        // Built from SiteRoot, so it also works outside a request, where Mono's
        // HostingEnvironment.MapPath returns null.
        private static string PackageSourceFilePath
        {
            get { return Path.Combine(SiteRoot, PelsaTia.SyririoGlobal.packageSourceURL.TrimStart('~', '/')); }
        }

        /// <summary>
        /// A copy of the registered sources, so callers may add sources while enumerating it.
        /// </summary>
        public static IEnumerable<WebPackageSource> PackageSources
        {
            get
            {
                lock (sourcesLock)
                {
                    return packageSources.ToList();
                }
            }
        }

        /// <summary>
        /// Reads the sources file; when it does not exist it is created with the official NuGet
        /// feed as the only source.
        /// </summary>
        public static void InitPackageSourceFile()
        {
            lock (sourcesLock)
            {
                string sourceFilePath = PackageSourceFilePath;
                List<WebPackageSource> sources = new List<WebPackageSource>();
                if (File.Exists(sourceFilePath))
                {
                    XmlDocument sourceDoc = new XmlDocument();
                    sourceDoc.Load(sourceFilePath);
                    foreach (XmlNode sourceNode in sourceDoc.SelectNodes("//source"))
                    {
                        string url = sourceNode.Attributes["url"] != null ? sourceNode.Attributes["url"].Value.Trim() : "";
                        if (url == "")
                            continue;
                        string name = sourceNode.Attributes["displayname"] != null && sourceNode.Attributes["displayname"].Value.Trim() != "" ? sourceNode.Attributes["displayname"].Value.Trim() : url;
                        bool filterPreferred = false;
                        if (sourceNode.Attributes["filterpreferred"] != null)
                            bool.TryParse(sourceNode.Attributes["filterpreferred"].Value, out filterPreferred);
                        sources.Add(new WebPackageSource(url, name) { FilterPreferredPackages = filterPreferred });
                    }
                    packageSources = sources;
                }
                else
                {
                    sources.Add(new WebPackageSource(DefaultSourceUrl, DefaultSourceName));
                    packageSources = sources;
                    SavePackageSourceFile(sourceFilePath);
                }
            }
        }

        /// <summary>
        /// Registers the source and saves the sources file. A source whose name or feed is already
        /// registered is left as it is.
        /// </summary>
        public static void AddPackageSource(WebPackageSource source)
        {
            lock (sourcesLock)
            {
                if (packageSources.Any(s => string.Equals(s.Name, source.Name, StringComparison.OrdinalIgnoreCase) || string.Equals(s.Source, source.Source, StringComparison.OrdinalIgnoreCase)))
                    return;
                packageSources.Add(source);
                SavePackageSourceFile(PackageSourceFilePath);
            }
        }

        private static void SavePackageSourceFile(string sourceFilePath)
        {
            XmlDocument sourceDoc = new XmlDocument();
            sourceDoc.AppendChild(sourceDoc.CreateXmlDeclaration("1.0", "utf-8", null));
            XmlElement root = sourceDoc.CreateElement("sources");
            sourceDoc.AppendChild(root);
            foreach (WebPackageSource source in packageSources)
            {
                XmlElement sourceNode = sourceDoc.CreateElement("source");
                sourceNode.SetAttribute("displayname", source.Name);
                sourceNode.SetAttribute("url", source.Source);
                sourceNode.SetAttribute("filterpreferred", source.FilterPreferredPackages ? "true" : "false");
                root.AppendChild(sourceNode);
            }
            Directory.CreateDirectory(Path.GetDirectoryName(sourceFilePath));
            sourceDoc.Save(sourceFilePath);
        }
    }
}
