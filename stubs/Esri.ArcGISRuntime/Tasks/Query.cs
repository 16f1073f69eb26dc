// Stand-in for Esri ArcGIS Runtime 10.2 (query task parameters): the list of fields a query asks for.
using System.Collections.ObjectModel;

namespace Esri.ArcGISRuntime.Tasks.Query
{
    public class OutFields : Collection<string>
    {
        public static OutFields All { get; } = new OutFields { "*" };
    }
}
