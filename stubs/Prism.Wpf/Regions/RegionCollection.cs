// Small working replacement for Prism: the regions known to one region manager, by name.
using System.Collections.Generic;

namespace Prism.Regions
{
    public class RegionCollection
    {
        private readonly Dictionary<string, IRegion> _regions = new Dictionary<string, IRegion>();

        /// <summary>Throws KeyNotFoundException for a name no region carries.</summary>
        public IRegion this[string regionName]
        {
            get
            {
                RegionManager.CreatePendingRegions();
                return _regions[regionName];
            }
        }

        internal void Add(string regionName, IRegion region)
        {
            _regions[regionName] = region;
        }
    }
}
