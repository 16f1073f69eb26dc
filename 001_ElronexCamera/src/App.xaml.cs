using System;
using System.Windows;

namespace Elronex.Camera
{
	/// <summary>
	/// Starts the camera dialog (CynoVel [parameter file]) or the timed image
	/// (CynoVel --show image file seconds), and disposes its view model on exit.
	/// </summary>
	public partial class App : Application
	{
		private IDisposable viewModel;

		protected override void OnStartup(StartupEventArgs e)
		{
			base.OnStartup(e);
			Window window;
			if (e.Args.Length == 3 && e.Args[0] == "--show")
			{
				ShowImageVM showImageVM = new ShowImageVM(int.Parse(e.Args[2]), e.Args[1]);
				window = new ShowImage { DataContext = showImageVM };
				showImageVM.CloseDlg = window.Close;
				viewModel = showImageVM;
			}
			else
			{
				CameraViewModel cameraViewModel = new CameraViewModel(e.Args.Length > 0 ? e.Args[0] : null);
				window = new MainWindow { DataContext = cameraViewModel };
				// OK and Cancel call CloseDlg from a pool thread.
				cameraViewModel.CloseDlg = () => window.Dispatcher.BeginInvoke((Action)window.Close);
				viewModel = cameraViewModel;
			}
			window.Show();
		}

		protected override void OnExit(ExitEventArgs e)
		{
			viewModel.Dispose();
			base.OnExit(e);
		}
	}
}
