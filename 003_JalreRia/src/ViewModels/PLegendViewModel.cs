/*
 * Holds the scale and layer sequence that a legend view binds to. Both are plain bindable
 * properties that raise change notification through SetProperty and are assigned from outside this
 * class.
 */
using Esri.ArcGISRuntime.Layers;
using Prism.Mvvm;
using System.Collections;
using System.Collections.Generic;

namespace JalreRia.ViewModels
{
    public class PLegendViewModel : BindableBase
    {
        private double _pLegendScale;
        public double PLegendScale
        {
            get { return _pLegendScale; }
            set { SetProperty(ref _pLegendScale, value); }
        }

        private IEnumerable<Layer> _pLegendMapLayers;
        public IEnumerable<Layer> PLegendMapLayers
        {
            get { return _pLegendMapLayers; }
            set { SetProperty(ref _pLegendMapLayers, value); }
        }
        
        public PLegendViewModel()
        {
        }
    }
}
