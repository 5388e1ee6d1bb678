using System;
using System.Collections.Generic;
using System.Linq;
using NuGet;

namespace AlviLor.WebPages.Administration.PackageManager
{
    public static class Utils
    {
        // Packages made for this portal carry this tag.
        private const string PreferredPackageTag = "alvilor";

        /// <summary>
        /// Finds a registered source by display name or by feed. An empty or unknown key gives the
        /// first registered source, or the official NuGet feed when none is registered.
        /// </summary>
        public static WebPackageSource GetPackageSource(string key)
        {
            List<WebPackageSource> sources = PackageManagerModule.PackageSources.ToList();
            WebPackageSource source = sources.FirstOrDefault(s => string.Equals(s.Name, key, StringComparison.OrdinalIgnoreCase) || string.Equals(s.Source, key, StringComparison.OrdinalIgnoreCase));
            if (source == null)
                source = sources.FirstOrDefault();
            if (source == null)
                source = new WebPackageSource(PackageManagerModule.DefaultSourceUrl, PackageManagerModule.DefaultSourceName);
            return source;
        }

        /// <summary>
        /// Keeps the packages tagged for this portal.
        /// </summary>
        public static IQueryable<IPackage> FilterPreferredPackages(IQueryable<IPackage> packages)
        {
            return packages.Where(p => p.Tags != null && p.Tags.ToLower().Contains(PreferredPackageTag));
        }
    }
}
