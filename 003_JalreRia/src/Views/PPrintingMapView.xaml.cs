using Esri.ArcGISRuntime.Geometry;
using Microsoft.Win32;
using System;
using System.IO;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using JalreRia.Helpers;
using JalreRia.ViewModels;

namespace JalreRia.Views
{
    /// <summary>
    /// Shows the printing map on a page of the chosen size, and prints it or writes it to a PNG
    /// file.
    /// </summary>
    public partial class PPrintingMapView : UserControl
    {
        /// <summary>
        /// The extent the page shows, taken when the preview is activated.
        /// </summary>
        private Envelope _printExtent;

        public PPrintingMapView()
        {
            InitializeComponent();
            PreviewSizeComboBox.SelectedIndex = 0;
        }

        /// <summary>
        /// Sizes the page to the chosen preview size and keeps the extent the printing map shows
        /// now, so UpdateExtentAsync can fit it into the page.
        /// </summary>
        public void ActivatePrintPreview(object sender, RoutedEventArgs e)
        {
            PreviewSize previewSize = PreviewSizeComboBox.SelectedItem as PreviewSize;
            if (previewSize != null)
            {
                PrintArea.Width = previewSize.Width;
                PrintArea.Height = previewSize.Height;
            }
            PPrintingMapViewModel viewModel = DataContext as PPrintingMapViewModel;
            if (viewModel != null)
            {
                _printExtent = viewModel.GetExtent();
            }
        }

        public async Task UpdateExtentAsync()
        {
            PPrintingMapViewModel viewModel = DataContext as PPrintingMapViewModel;
            if (viewModel != null && _printExtent != null)
            {
                // The page has to have its new size before the extent is fitted into it.
                UpdateLayout();
                await viewModel.SetMapViewAsync(_printExtent);
            }
        }

        public void DoPrint()
        {
            try
            {
                PrintDialog printDialog = new PrintDialog();
                if (printDialog.ShowDialog() == true)
                {
                    printDialog.PrintVisual(PrintArea, "Lagekarte");
                }
            }
            catch (Exception ex)
            {
                ErrorMessage.Instance.Show("Die Karte konnte nicht gedruckt werden", "DoPrint", ex);
            }
        }

        public void DoExportPNG()
        {
            SaveFileDialog dlg = new SaveFileDialog();
            dlg.Title = "Karte als PNG-Datei speichern";
            dlg.DefaultExt = ".png";
            dlg.Filter = "PNG-Datei (*.png)|*.png";
            dlg.InitialDirectory = AppLocations.Instance.FileChooserPath;
            dlg.CheckPathExists = true;
            if (dlg.ShowDialog() == true)
            {
                try
                {
                    RenderTargetBitmap bitmap = new RenderTargetBitmap((int)PrintArea.ActualWidth, (int)PrintArea.ActualHeight, 96, 96, PixelFormats.Pbgra32);
                    bitmap.Render(PrintArea);
                    PngBitmapEncoder encoder = new PngBitmapEncoder();
                    encoder.Frames.Add(BitmapFrame.Create(bitmap));
                    using (FileStream stream = File.Create(dlg.FileName))
                    {
                        encoder.Save(stream);
                    }
                }
                catch (Exception ex)
                {
                    ErrorMessage.Instance.Show("Die Karte konnte nicht als PNG-Datei gespeichert werden", "DoExportPNG", ex, dlg.FileName);
                }
            }
        }

        private async void PreviewSizeComboBox_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            ActivatePrintPreview(sender, e);
            await UpdateExtentAsync();
        }
    }
}
