// Stand-in for Esri ArcGIS Runtime 10.2 (editor): a draw or edit request stays active until it is
// completed or cancelled. The stand-in takes no drawing input, so Complete returns the geometry
// handed to an edit unchanged and a shape request can only be cancelled.
using System;
using System.Threading.Tasks;
using System.Windows.Input;

namespace Esri.ArcGISRuntime.Controls
{
    public enum DrawShape
    {
        Point,
        Envelope,
        Rectangle,
        Polyline,
        Polygon,
        Freehand,
        Arrow,
        Triangle,
        Ellipse,
        Circle,
        LineSegment
    }

    public class EditorConfiguration
    {
        /// <summary>
        /// These flags are only stored here and nothing reads them. The real editor uses them to
        /// limit what the user may change while editing.
        /// </summary>
        public bool AllowAddVertex { get; set; }

        public bool AllowDeleteVertex { get; set; }

        public bool AllowMoveGeometry { get; set; }

        public bool AllowMoveVertex { get; set; }

        public bool AllowRotateGeometry { get; set; }

        public bool AllowScaleGeometry { get; set; }

        public bool MaintainAspectRatio { get; set; }
    }

    public class Editor
    {
        private TaskCompletionSource<Geometry.Geometry> _request;
        private Geometry.Geometry _geometry;

        public Editor()
        {
            Complete = new Command(() => _request != null && _geometry != null, () =>
            {
                var geometry = _geometry;
                End(r => r.TrySetResult(geometry));
            });
            Cancel = new Command(() => _request != null, () => End(r => r.TrySetCanceled()));
        }

        public bool IsActive => _request != null;

        public ICommand Complete { get; }

        public ICommand Cancel { get; }

        public EditorConfiguration EditorConfiguration { get; } = new EditorConfiguration();

        public Task<Geometry.Geometry> RequestShapeAsync(DrawShape shape)
        {
            // The shape argument is ignored here. The real editor lets the user draw that shape on
            // the map and returns it.
            return Begin(null);
        }

        public Task<Geometry.Geometry> EditGeometryAsync(Geometry.Geometry geometry)
        {
            return Begin(geometry);
        }

        /// <summary>A new request cancels the one still running.</summary>
        private Task<Geometry.Geometry> Begin(Geometry.Geometry geometry)
        {
            _request?.TrySetCanceled();
            _request = new TaskCompletionSource<Geometry.Geometry>();
            _geometry = geometry;
            return _request.Task;
        }

        private void End(Action<TaskCompletionSource<Geometry.Geometry>> finish)
        {
            var request = _request;
            _request = null;
            _geometry = null;
            finish(request);
        }

        private sealed class Command : ICommand
        {
            private readonly Func<bool> _canExecute;
            private readonly Action _execute;

            public Command(Func<bool> canExecute, Action execute)
            {
                _canExecute = canExecute;
                _execute = execute;
            }

            // Nothing listens: the callers ask CanExecute before they execute.
            public event EventHandler CanExecuteChanged
            {
                add { }
                remove { }
            }

            public bool CanExecute(object parameter)
            {
                return _canExecute();
            }

            public void Execute(object parameter)
            {
                if (_canExecute())
                {
                    _execute();
                }
            }
        }
    }
}
