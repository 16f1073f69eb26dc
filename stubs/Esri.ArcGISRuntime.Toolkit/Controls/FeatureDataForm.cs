// Stand-in for Esri ArcGIS Runtime 10.2 Toolkit (feature data form): a WPF control that holds the
// feature it shows. It draws no fields and takes no input, so it never has edits to apply or reset.
using System;
using System.Windows.Controls;
using System.Windows.Input;
using Esri.ArcGISRuntime.Data;

namespace Esri.ArcGISRuntime.Toolkit.Controls
{
    public class FeatureDataForm : Control
    {
        public GeodatabaseFeature GeodatabaseFeature { get; set; }

        public bool IsReadOnly { get; set; }

        /// <summary>Undoes pending edits; the stand-in never has any.</summary>
        public ICommand ResetCommand { get; } = new RoutedCommand();

#pragma warning disable CS0067 // raised when edits are applied, which the stand-in never takes
        public event EventHandler ApplyCompleted;
#pragma warning restore CS0067
    }
}
