// Stand-in for Esri ArcGIS Runtime 10.2 (local server): there is no local server behind it, so a
// started service offers no address.
using System.Threading.Tasks;

namespace Esri.ArcGISRuntime.LocalServices
{
    public class LocalMapService
    {
        public LocalMapService(string path)
        {
            Path = path;
        }

        internal string Path { get; }

        public string UrlMapService { get; private set; }

        public Task StartAsync()
        {
            return Task.FromResult(0);
        }
    }
}
