// Stand-in for Esri ArcGIS Runtime 10.2 (geocoding): locator tasks keep their source; the stand-in
// has no network and no locator engine, so a search fails as it would offline.
using System;
using System.Collections.Generic;
using System.Net;
using System.Threading;
using System.Threading.Tasks;
using Esri.ArcGISRuntime.Data;
using Esri.ArcGISRuntime.Geometry;

namespace Esri.ArcGISRuntime.Tasks.Geocoding
{
    /// <summary>
    /// Both locator tasks fail every search with a faulted task, where the real runtime queries its
    /// locator.
    /// </summary>
    public class OnlineLocatorFindParameters
    {
        public OnlineLocatorFindParameters(string text)
        {
        }

        public SpatialReference OutSpatialReference { get; set; }

        public int MaxLocations { get; set; }

        public string SourceCountry { get; set; }
    }

    public class LocatorFindResult
    {
        public Feature Feature { get; }

        public string Name { get; }
    }

    public class OnlineLocatorTask
    {
        /// <summary>
        /// The token is ignored here; the real task sends it with requests.
        /// </summary>
        public OnlineLocatorTask(Uri serviceUri, string token)
        {
            ServiceUri = serviceUri;
        }

        internal Uri ServiceUri { get; }

        public Task<IList<LocatorFindResult>> FindAsync(OnlineLocatorFindParameters parameters, CancellationToken cancellationToken)
        {
            var result = new TaskCompletionSource<IList<LocatorFindResult>>();
            result.SetException(new WebException("The ArcGIS stand-in has no network access: " + ServiceUri));
            return result.Task;
        }
    }

    public class LocalLocatorTask
    {
        public LocalLocatorTask(string path)
        {
            Path = path;
        }

        internal string Path { get; }

        public Task<IList<LocatorFindResult>> FindAsync(OnlineLocatorFindParameters parameters, CancellationToken cancellationToken)
        {
            var result = new TaskCompletionSource<IList<LocatorFindResult>>();
            result.SetException(new NotSupportedException("The ArcGIS stand-in has no locator engine for " + Path));
            return result.Task;
        }
    }
}
