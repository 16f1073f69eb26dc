// Stand-in for Esri ArcGIS Runtime 10.2 (portal): there is no portal to connect to, so creating one
// fails; its information would carry the licence.
using System;
using System.Threading.Tasks;

namespace Esri.ArcGISRuntime.Portal
{
    public class ArcGISPortalInfo
    {
        public LicenseInfo LicenseInfo { get; }
    }

    public class ArcGISPortal
    {
        private ArcGISPortal()
        {
        }

        public ArcGISPortalInfo ArcGISPortalInfo { get; }

        public static Task<ArcGISPortal> CreateAsync(Uri portalUri)
        {
            var result = new TaskCompletionSource<ArcGISPortal>();
            result.SetException(new InvalidOperationException("The ArcGIS Runtime stand-in cannot connect to the portal " + portalUri + "."));
            return result.Task;
        }
    }
}
