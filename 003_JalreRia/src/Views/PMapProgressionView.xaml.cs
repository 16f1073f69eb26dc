/*
 * Forwards the list selection and context-menu clicks of the map progression view to its
 * PMapProgressionViewModel. Each handler casts DataContext to that view model. When the cast
 * fails, for example before DataContext is set, the handler does nothing.
 */
using System.Windows;
using System.Windows.Controls;
using JalreRia.ViewModels;

namespace JalreRia.Views
{
    /// <summary>
    /// Interaction logic for PMapProgressionView.xaml
    /// </summary>
    public partial class PMapProgressionView : UserControl
    {
        public PMapProgressionView()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Hands the selected image to the view model's selection command.
        /// </summary>
        private void MapProgressionListView_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            (DataContext as PMapProgressionViewModel)?.PListViewSelectedItemChangedCommand.Execute(MapProgressionListView.SelectedItem);
        }

        /// <summary>
        /// The sender and event arguments are passed on unchanged, so the view model handles the
        /// click itself.
        /// </summary>
        private void MenuItemImageDelete_Click(object sender, RoutedEventArgs e)
        {
            (DataContext as PMapProgressionViewModel)?.MenuItemImageDelete_Click(sender, e);
        }

        private void MenuItemImageCopyToViewer_Click(object sender, RoutedEventArgs e)
        {
            (DataContext as PMapProgressionViewModel)?.MenuItemImageCopyToViewer_Click(sender, e);
        }
    }
}
