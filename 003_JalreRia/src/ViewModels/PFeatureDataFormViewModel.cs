using Esri.ArcGISRuntime.Data;
using Esri.ArcGISRuntime.Layers;
using Esri.ArcGISRuntime.Toolkit.Controls;
using NLog;
using Prism.Commands;
using Prism.Mvvm;
using System;
using System.Linq;
using System.Windows;

namespace JalreRia.ViewModels
{
    /// <summary>
    /// Shows the attributes of one tapped map object in a single read-only form and keeps that
    /// object selected on its layer.
    /// </summary>
    public class PFeatureDataFormViewModel : BindableBase
    {
        private static Logger _logger = LogManager.GetCurrentClassLogger();

        private FeatureLayer _editedLayer;
        private GeodatabaseFeature _editedFeature;
        private FeatureDataForm _pFeatureDataFormContent;
        public FeatureDataForm PFeatureDataFormContent
        {
            get { return _pFeatureDataFormContent; }
            set
            {
                SetProperty(ref _pFeatureDataFormContent, value);
            }
        }

        private Visibility _pFeatureDataFormVisibility = Visibility.Hidden;
        public Visibility PFeatureDataFormVisibility
        {
            get { return _pFeatureDataFormVisibility; }
            set { SetProperty(ref _pFeatureDataFormVisibility, value); }
        }

        public DelegateCommand<string> PButtonCommand { get; private set; }

        public PFeatureDataFormViewModel()
        {
            // The form is created once here and reused for every tap.
            _pFeatureDataFormContent = new FeatureDataForm();
            _pFeatureDataFormContent.IsReadOnly = true;
            _pFeatureDataFormContent.ApplyCompleted += FeatureDataForm_ApplyCompleted;
            // Ansonsten wird nur ein weißer Hintergrund angezeigt.
            _pFeatureDataFormContent.Background = Application.Current.FindResource("OpaqueGridBackground") as System.Windows.Media.Brush;

            PButtonCommand = new DelegateCommand<string>(ButtonAction);
        }

        private void ButtonAction(string action)
        {
            switch (action)
            {
                case "start":
                    break;

                case "abort":
                    break;

                case "close":
                    PFeatureDataFormVisibility = Visibility.Hidden;
                    break;
            }
        }

        /// <summary>
        /// empfängt MapView mit MapViewInputEventArgs, Punkt und Flächenobjekt werden angezeigt
        /// </summary>
        public async void MapViewTapped(PThematicMapViewModel pThematicMapViewModel, object sender, Esri.ArcGISRuntime.Controls.MapViewInputEventArgs e)
        {
            // The form is reset and the previous selection cleared first, so an earlier object is
            // neither shown nor selected when the new tap hits nothing.
            try
            {
                // Zurücksetzen des FeatureDataForms
                if (_pFeatureDataFormContent.ResetCommand.CanExecute(null))
                {
                    _pFeatureDataFormContent.ResetCommand.Execute(null);
                }
                _pFeatureDataFormContent.GeodatabaseFeature = null;

                // Selektion zurücksetzen für die alte ausgewählte Ebene 
                _editedLayer?.ClearSelection();

                // Reverse damit die vorne im Inhaltsverzeichnis aufgeführten Ebenen zuerst abgefragt werden.
                foreach (var layer in pThematicMapViewModel.GetLayerCollection().OfType<FeatureLayer>().Reverse())
                {
                    // Hidden layers are skipped. The hit area is 10 by 10 with its top-left corner
                    // at the tap position, so it reaches right and down from the tap. At most one
                    // ID is requested per layer.
                    if (!layer.IsVisible)
                        continue;

                    // Nach topmost sortiert, aber hier nur eine Ebene mit einem Objekt an dieser Stelle.
                    // Gibt aber auch [] zurück, wenn in diesem Layer kein Treffer ist, andere Ebenen haben aber evtl. ein Objekt an dieser Stelle.
                    long[] foundFeatures = await pThematicMapViewModel.FeatureLayerHitTestAsync(layer, new Rect(e.Position, new Size(10, 10)), 1);
                    // A null or empty result means this layer has no object there, and the next
                    // layer is tried.
                    if (foundFeatures == null || foundFeatures.Count() == 0)
                        continue;

                    // Abfrage auf die ID des Objekts, dann kommen die Attribute
                    var geodatabaseFeature = await layer.FeatureTable.QueryAsync(foundFeatures[0]);

                    PFeatureDataFormVisibility = Visibility.Visible;
                    // The cast gives null if the query returns another feature type;
                    // ApplyCompleted then does nothing.
                    _editedFeature = geodatabaseFeature as GeodatabaseFeature;
                    _editedLayer = layer;

                    // Selektiert das Objekt
                    _editedLayer.SelectFeatures(new long[] { foundFeatures[0] });
                    // Das soeben ausgewählte Objekt mit einer Ebene wird angezeigt.
                    _pFeatureDataFormContent.GeodatabaseFeature = _editedFeature;

                    return; // nach dem 1. Objekt brechen wir ab, evtl. können auch andere Objekte an dieser Stelle übereinander liegen z.B.Mast
                }

                // Reached only when no visible feature layer had a hit. Collapsed frees the form's
                // layout space, unlike the Hidden start state.
                PFeatureDataFormVisibility = Visibility.Collapsed;
            }
            catch (Exception ex)
            {
                _logger.Error(ex, "Ein Klick auf die Karte konnte nicht verarbeitet werden [FeatureDataForm_MapViewTapped]"); ;
            }
        }

        /// <summary>
        /// Die Selektion des Kartenobjektes soll aufgehoben werden.
        /// </summary>
        public void ClearSelection()
        {
            // The layer and feature fields are kept, so a later ApplyCompleted still writes to the
            // last tapped object.
            PFeatureDataFormVisibility = Visibility.Collapsed;
            _editedLayer?.ClearSelection();
        }

        /// <summary>
        /// validiert die GeodatabaseFeature
        /// </summary>
        private async void FeatureDataForm_ApplyCompleted(object sender, EventArgs e)
        {
            try
            {
                // Nothing is written before the first hit. Otherwise the form's changes go back to
                // the feature table of the layer they came from, and the selection is then
                // cleared.
                if (_editedLayer == null || _editedFeature == null)
                    return;

                // Attribute werden aktualisiert
                await _editedLayer.FeatureTable.UpdateAsync(_editedFeature);
                _editedLayer.ClearSelection();
            }
            catch (Exception ex)
            {
                _logger.Error(ex, "Die Daten konnten nicht aktualisiert werden [DataForm_ApplyCompleted]"); ;
            }
        }



        /// <summary>
        /// FeatureDataForm wird geschlossen und die LayerID, sowie die Selektion auf der Karte werden gelöscht
        /// </summary>
        private void LayerDataFormCloseButton_Click(object sender, RoutedEventArgs e)
        {
            // Zurücksetzen des FeatureDataForms
            if (_pFeatureDataFormContent.ResetCommand.CanExecute(null))
            {
                _pFeatureDataFormContent.ResetCommand.Execute(null);
            }
            _pFeatureDataFormContent.GeodatabaseFeature = null;

            // Selektion zurücksetzen für die aktuelle ausgewählte Ebene 
            _editedLayer?.ClearSelection();

            PFeatureDataFormVisibility = Visibility.Collapsed;
        }

    }
}
