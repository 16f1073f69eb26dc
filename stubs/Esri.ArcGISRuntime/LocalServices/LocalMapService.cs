// Stand-in for Esri ArcGIS Runtime 10.2 (local server): there is no local server behind it, so a
// started service offers no address.
using System.Threading.Tasks;

namespace Esri.ArcGISRuntime.LocalServices
{
    public class LocalMapService
    {
        public LocalMapService(string path)
        {
        }

        public string UrlMapService { get; }

        public Task StartAsync()
        {
            return Task.FromResult(0);
        }
    }
}
