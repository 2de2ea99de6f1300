using System;
using System.Linq;
using AltaRo.Common;
using AltaRo.Communication.WebApi;
using GarvoNia.Updates.Objects;

namespace AltaRo.Framework.ViewModel
{
    /// <summary>
    /// Behind the About dialog: the installed version, and the update check that asks the update
    /// service (ServiceUrl) for newer releases of the program.
    /// </summary>
    public class AboutUsViewModel : ExtendedViewModelBase
    {
        private static readonly string ProductName = typeof(AboutUsViewModel).Assembly.GetName().Name;

        public AboutUsViewModel(MainViewModel mainViewModel)
        {
            Version = typeof(AboutUsViewModel).Assembly.GetName().Version;
        }

        public Version Version { get; }

        /// <summary>
        /// True when the service lists a release newer than currentVersion; update is the newest.
        /// No answer from the service counts as no update.
        /// </summary>
        public static bool TryScanSoftwareUpdate(Version currentVersion, out ProductUpdateDetail update)
        {
            update = null;
            var response = ApiRequest.GetHttpResponse<ProductUpdate, ProductUpdateResponse>(
                new ProductUpdate { Product = ProductName, NewestVersionOnly = true }, ApiRequest.EApiRequest.Get);
            if (currentVersion == null || response?.ProductUpdates == null)
                return false;

            update = response.ProductUpdates.Where(p => ToVersion(p) > currentVersion)
                .OrderByDescending(ToVersion).FirstOrDefault();
            return update != null;
        }

        private static Version ToVersion(ProductUpdateDetail detail)
        {
            return new Version(detail.MajorVersion, detail.MinorVersion, detail.PatchVersion, detail.BuildNumber ?? 0);
        }
    }
}
