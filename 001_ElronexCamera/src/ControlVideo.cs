using System.Windows.Forms;
using System.Windows.Forms.Integration;

namespace Elronex.Camera
{
	/// <summary>
	/// Shows the live image: a Windows Forms panel gives the window handle that the camera draws into.
	/// </summary>
	public class ControlVideo : WindowsFormsHost
	{
		private readonly Panel panel = new Panel();

		public ControlVideo()
		{
			Child = panel;
		}

		/// <summary>
		/// Draws the camera's active image into the panel.
		/// </summary>
		public void DisplayImage()
		{
			CameraViewModel cameraViewModel = DataContext as CameraViewModel;
			if (cameraViewModel != null)
			{
				cameraViewModel.DisplayImage(panel.Handle.ToInt32());
			}
		}
	}
}
