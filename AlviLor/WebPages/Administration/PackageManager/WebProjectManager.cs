using System.Collections.Generic;
using System.IO;
using System.Linq;
using NuGet;

namespace AlviLor.WebPages.Administration.PackageManager
{
    /// <summary>
    /// Installs packages from a feed into the site. Installed packages are kept in
    /// App_Data/packages under the site root, and the content files of each package are copied
    /// into the site root.
    /// </summary>
    public class WebProjectManager
    {
        private readonly NuGet.PackageManager packageManager;
        private readonly string siteRoot;

        public WebProjectManager(string remoteSource, string siteRoot)
        {
            this.siteRoot = siteRoot;
            // A source starting with "~/" is a folder of the site, such as ~/App_Data/PackageFeed.
            if (remoteSource.StartsWith("~/"))
                remoteSource = Path.Combine(siteRoot, remoteSource.Substring(2));
            SourceRepository = PackageRepositoryFactory.Default.CreateRepository(remoteSource);
            IFileSystem packagesFileSystem = new PhysicalFileSystem(Path.Combine(siteRoot, "App_Data", "packages"));
            DefaultPackagePathResolver pathResolver = new DefaultPackagePathResolver(packagesFileSystem);
            LocalRepository = new LocalPackageRepository(pathResolver, packagesFileSystem);
            packageManager = new NuGet.PackageManager(SourceRepository, pathResolver, packagesFileSystem, LocalRepository);
            // Dependencies go through the same events, so their content files are handled too.
            packageManager.PackageInstalled += (sender, e) => CopyContentFiles(e.Package);
            packageManager.PackageUninstalling += (sender, e) => DeleteContentFiles(e.Package);
        }

        public IPackageRepository SourceRepository { get; private set; }

        public IPackageRepository LocalRepository { get; private set; }

        /// <summary>
        /// Installs the package and its dependencies. The site holds one version of a package, so
        /// other installed versions of the same id are removed first.
        /// </summary>
        public void InstallPackage(IPackage package)
        {
            foreach (IPackage installed in LocalRepository.FindPackagesById(package.Id).Where(p => p.Version != package.Version).ToList())
                packageManager.UninstallPackage(installed, true, false);
            packageManager.InstallPackage(package, false, !package.IsReleaseVersion());
        }

        /// <summary>
        /// Replaces the installed version of the package's id by the given version.
        /// </summary>
        public void UpdatePackage(IPackage package)
        {
            InstallPackage(package);
        }

        /// <summary>
        /// Removes the package and its content files; with removeDependencies, also the
        /// dependencies that no other installed package needs.
        /// </summary>
        public void UninstallPackage(IPackage package, bool removeDependencies)
        {
            packageManager.UninstallPackage(package, false, removeDependencies);
        }

        /// <summary>
        /// True when this exact id and version is installed.
        /// </summary>
        public bool IsPackageInstalled(IPackage package)
        {
            return LocalRepository.Exists(package);
        }

        /// <summary>
        /// The newest feed version of the package's id above the given version, or null.
        /// </summary>
        public IPackage GetUpdate(IPackage package)
        {
            return SourceRepository.GetUpdates(new IPackageName[] { package }, !package.IsReleaseVersion(), false, null, null).FirstOrDefault();
        }

        public IQueryable<IPackage> GetInstalledPackages(string searchTerms)
        {
            return LocalRepository.Search(searchTerms, true);
        }

        public IQueryable<IPackage> GetRemotePackages(string searchTerms)
        {
            return SourceRepository.Search(searchTerms, false);
        }

        /// <summary>
        /// The newest feed versions of the installed packages that match the search terms and have
        /// a newer version.
        /// </summary>
        public IQueryable<IPackage> GetPackagesWithUpdates(string searchTerms)
        {
            List<IPackage> installed = GetInstalledPackages(searchTerms).ToList();
            return SourceRepository.GetUpdates(installed, false, false, null, null).AsQueryable();
        }

        private void CopyContentFiles(IPackage package)
        {
            foreach (IPackageFile file in package.GetContentFiles())
            {
                string filePath = Path.Combine(siteRoot, file.EffectivePath);
                Directory.CreateDirectory(Path.GetDirectoryName(filePath));
                using (Stream source = file.GetStream())
                using (Stream target = File.Create(filePath))
                {
                    source.CopyTo(target);
                }
            }
        }

        private void DeleteContentFiles(IPackage package)
        {
            foreach (IPackageFile file in package.GetContentFiles())
            {
                string filePath = Path.Combine(siteRoot, file.EffectivePath);
                if (File.Exists(filePath))
                    File.Delete(filePath);
            }
        }
    }
}
