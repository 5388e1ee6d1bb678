using NuGet;

namespace AutoUpdate
{
    /// <summary>
    /// The installed version of a package and its available update (null when there is none).
    /// </summary>
    public class InstallationState
    {
        public IPackage Installed { get; set; }
        public IPackage Update { get; set; }
    }
}

namespace AutoUpdate.PackageManager
{
    /// <summary>
    /// The site package manager as NuGetAutoUpdateClient uses it.
    /// </summary>
    public class WebProjectManager : AlviLor.WebPages.Administration.PackageManager.WebProjectManager
    {
        public WebProjectManager(string remoteSource, string siteRoot)
            : base(remoteSource, siteRoot)
        {
        }
    }
}
