// Stand-in for Esri ArcGIS Runtime 10.2 Toolkit (feature data form): a WPF control that holds the
// feature it shows. It draws no fields and takes no input, so it never has edits to apply or reset.
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using Esri.ArcGISRuntime.Data;

namespace Esri.ArcGISRuntime.Toolkit.Controls
{
    public class FeatureDataForm : Control
    {
        public static readonly DependencyProperty GeodatabaseFeatureProperty =
            DependencyProperty.Register(nameof(GeodatabaseFeature), typeof(GeodatabaseFeature), typeof(FeatureDataForm));

        public static readonly DependencyProperty IsReadOnlyProperty =
            DependencyProperty.Register(nameof(IsReadOnly), typeof(bool), typeof(FeatureDataForm));

        public GeodatabaseFeature GeodatabaseFeature
        {
            get { return (GeodatabaseFeature)GetValue(GeodatabaseFeatureProperty); }
            set { SetValue(GeodatabaseFeatureProperty, value); }
        }

        public bool IsReadOnly
        {
            get { return (bool)GetValue(IsReadOnlyProperty); }
            set { SetValue(IsReadOnlyProperty, value); }
        }

        /// <summary>Undoes pending edits; the stand-in never has any.</summary>
        public ICommand ResetCommand { get; } = new RoutedCommand();

#pragma warning disable CS0067 // raised when edits are applied, which the stand-in never takes
        public event EventHandler ApplyCompleted;
#pragma warning restore CS0067
    }
}
