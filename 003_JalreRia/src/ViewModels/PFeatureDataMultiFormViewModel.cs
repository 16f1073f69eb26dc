using Esri.ArcGISRuntime.Data;
using Esri.ArcGISRuntime.Layers;
using Esri.ArcGISRuntime.Toolkit.Controls;
using EO.Wpf;
using NLog;
using Prism.Mvvm;
using System.Linq;
using System.Windows;
using System.Windows.Media;
using JalreRia.Helpers;

namespace JalreRia.ViewModels
{
    /// <summary>
    /// Shows every object hit by a tap, with one tab per visible feature layer, each holding its
    /// own read-only form.
    /// </summary>
    internal class PFeatureDataMultiFormViewModel : BindableBase
    {
        private static Logger _logger = LogManager.GetCurrentClassLogger();

        private readonly System.Collections.Generic.List<FeatureLayer> _selectedLayers = new System.Collections.Generic.List<FeatureLayer>();

        private bool _isWindowVisible = true;
        public bool IsWindowVisible
        {
            get { return _isWindowVisible; }
            set { SetProperty(ref _isWindowVisible, value); }
        }

        private TabControl _pFeatureDataMultiFormContent;
        public TabControl PFeatureDataMultiFormContent
        {
            get { return _pFeatureDataMultiFormContent; }
            set { SetProperty(ref _pFeatureDataMultiFormContent, value); }
        }

        public PFeatureDataMultiFormViewModel()
        {
            PFeatureDataMultiFormContent = new TabControl();
            PFeatureDataMultiFormContent.TabItemOverflowStrategy = TabItemOverflowStrategy.StretchFixed;
            PFeatureDataMultiFormContent.DropDownMenuMode = DropDownMenuMode.Always;
            PFeatureDataMultiFormContent.Background = System.Windows.Media.Brushes.Transparent;
            PFeatureDataMultiFormContent.Foreground = System.Windows.Media.Brushes.Black;
        }


        /// <summary>
        /// empfängt MapView mit MapViewInputEventArgs, Punkt und Flächenobjekt werden angezeigt
        /// </summary>
        public async void MapViewTapped(PThematicMapViewModel pThematicMapViewModel, object sender, Esri.ArcGISRuntime.Controls.MapViewInputEventArgs e)
        {
            try
            {
                // Die Collection für die Content muss leer sein.
                while (PFeatureDataMultiFormContent.HasItems)
                {
                    PFeatureDataMultiFormContent.Items.RemoveAt(0);
                }

                // Reverse damit die vorne im Inhaltsverzeichnis aufgeführten Ebenen zuerst abgefragt werden.
                foreach (var layer in pThematicMapViewModel.GetLayerCollection().OfType<FeatureLayer>().Reverse())
                {
                    // Selection is cleared on every feature layer, hidden ones included, before
                    // the visibility check, so no selection from an earlier tap survives.
                    layer.ClearSelection();

                    // Resultierende [] ist leer, daher Abfrage, ob IsVisible zutrifft
                    if (!layer.IsVisible)
                        continue;

                    // Nach topmost sortiert, aber hier nur eine Ebene mit einem Objekt an dieser Stelle.
                    // Gibt aber auch [] zurück, wenn in diesem Layer kein Treffer ist, andere Ebenen haben aber evtl. ein Objekt an dieser Stelle.
                    long[] foundFeatures = await pThematicMapViewModel.FeatureLayerHitTestAsync(layer, new System.Windows.Rect(e.Position, new System.Windows.Size(10, 10)), 1);
                    // Layers without a hit add no tab. Unlike the single form, the loop continues
                    // after a hit, so objects stacked on several layers each get a tab.
                    if (foundFeatures == null || foundFeatures.Count() == 0)
                        continue;

                    // Abfrage auf die ID des Objekts, dann kommen die Attribute
                    GeodatabaseFeature geodatabaseFeature = ((await layer.FeatureTable.QueryAsync(foundFeatures[0])) as GeodatabaseFeature);

                    // Selektiert das Objekt
                    layer.SelectFeatures(new long[] { foundFeatures[0] });
                    _selectedLayers.Add(layer);

                    // Each tab gets a new form, since each tab shows a different object.
                    FeatureDataForm featureDataForm = new FeatureDataForm();
                    if (featureDataForm.ResetCommand.CanExecute(null))
                    {
                        featureDataForm.ResetCommand.Execute(null);
                    }
                    featureDataForm.GeodatabaseFeature = null;

                    featureDataForm.IsReadOnly = true;
                    featureDataForm.Background = Application.Current.FindResource("OpaqueGridBackground") as System.Windows.Media.Brush;

                    featureDataForm.GeodatabaseFeature = geodatabaseFeature;

                    // Tabs are added in loop order, so the first tab belongs to the layer listed
                    // first in the table of contents.
                    PFeatureDataMultiFormContent.Items.Add(new EO.Wpf.TabItem() { Header = layer.DisplayName, Content = featureDataForm, Foreground = Brushes.Black });
                }

                // Opens the first tab, which belongs to the topmost layer with a hit.
                PFeatureDataMultiFormContent.SelectedIndex = 0;
            }
            catch (System.Exception ex)
            {
                // Unlike the single form, failures are shown to the user, not only logged.
                ErrorMessage.Instance.Show("Ein Klick auf die Karte konnte nicht verarbeitet werden", "FeatureDataMultiForm_MapViewTapped", ex);
            }
        }

        /// <summary>
        /// Die Selektion des Kartenobjektes soll aufgehoben werden.
        /// </summary>
        public void ClearSelection()
        {
            _selectedLayers.ForEach(layer => layer.ClearSelection());
            _selectedLayers.Clear();
        }
    }
}
