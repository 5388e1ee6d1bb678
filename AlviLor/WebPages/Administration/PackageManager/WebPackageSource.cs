using NuGet;

namespace AlviLor.WebPages.Administration.PackageManager
{
    /// <summary>
    /// A package feed registered in the sources file: Source is the feed URL or folder, Name its
    /// display name.
    /// </summary>
    public class WebPackageSource : PackageSource
    {
        public WebPackageSource(string source, string name)
            : base(source, name)
        {
        }

        /// <summary>
        /// When true, the feed's listings keep only the preferred packages (see
        /// Utils.FilterPreferredPackages).
        /// </summary>
        public bool FilterPreferredPackages { get; set; }
    }
}
