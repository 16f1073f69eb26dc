/*
 * Debounces resizing: every SizeChanged restarts a one-shot one-second timer, so the inner content
 * is sized to the root grid only after resizing pauses.
 */
using System.Timers;
using System.Windows;
using System.Windows.Controls;

namespace JalreRia.Views
{
    /// <summary>
    /// Interaction logic for PThematicMapView.xaml
    /// </summary>
    public partial class PThematicMapView : UserControl
    {
        private Timer timer;
        public PThematicMapView()
        {
            InitializeComponent();
            timer = new Timer(1000);
            timer.AutoReset = false;
            timer.Elapsed += delegate (object o, ElapsedEventArgs e)
            {
                // Elapsed runs off the UI thread, so the size copy is queued on the Dispatcher.
                Dispatcher.BeginInvoke(new System.Action(() => { _innerContent.Width = _rootGrid.ActualWidth; _innerContent.Height = _rootGrid.ActualHeight; }), null);
            };

            SizeChanged += delegate (object o, SizeChangedEventArgs e)
            {
                timer.Stop();
                timer.Start();
            };
        }
    }
}
