/*
 * Loads an image file fully into memory, exposes it and its size for binding, and closes the
 * hosting window after a set number of seconds. The constructor starts a DispatcherTimer whose
 * tick calls CloseDlg, so CloseDlg must be set before the first tick. If loading fails, the timer
 * is stopped and the exception rethrown. Dispose only stops the timer.
 */
using System;
using System.ComponentModel;
using System.IO;
using System.Windows.Threading;
using System.Windows.Media.Imaging;

namespace Elronex.Camera
{
	public class ShowImageVM : INotifyPropertyChanged, IDisposable
	{
		#region Data
		private readonly DispatcherTimer stopTimer = new DispatcherTimer();
		private BitmapImage bitmap;
		private int windowWidth;
		private int windowHeight;
		#endregion
		#region Commands
		#endregion
		#region Constructors
		/// <summary>
		/// View model BitmapView view
		/// </summary>
		/// <param name="seconds">Duration in seconds</param>
		/// <param name="imageFile">Image file name</param>
		public ShowImageVM(int seconds, string imageFile)
		{
			stopTimer.Stop();
			// Arguments are days, hours, minutes, seconds, so 5 gives a five-second display.
			stopTimer.Interval = new TimeSpan(0, 0, 0, seconds);
			stopTimer.Tick += CloseDialog;
			stopTimer.Start();

			//Display image
			try
			{
			using (Stream imageStreamSource = File.OpenRead(imageFile))
			using (MemoryStream memoryStream = new MemoryStream())
			{
				// SetLength sizes the buffer so GetBuffer can take the whole file; the position
				// stays at 0, so the bitmap reads from the start.
				memoryStream.SetLength(imageStreamSource.Length);
				imageStreamSource.Read(memoryStream.GetBuffer(), 0, (int)imageStreamSource.Length);
				memoryStream.Flush();
				imageStreamSource.Close();

				BitmapImage bitmap = new BitmapImage();

				bitmap.BeginInit();
				bitmap.StreamSource = memoryStream;
				bitmap.CreateOptions = BitmapCreateOptions.PreservePixelFormat;
				// OnLoad decodes during EndInit, which lets the memory stream be closed right
				// after.
				bitmap.CacheOption = BitmapCacheOption.OnLoad;
				bitmap.EndInit();

				this.bitmap = bitmap;
				// Width and Height are in device-independent units and are truncated to int.
				windowHeight = (int)bitmap.Height;
				windowWidth = (int)bitmap.Width;
				memoryStream.Close();
			}
			}
			catch
			{
				// Stops the timer so a failed construction never later fires a close.
				stopTimer.Stop();
				throw;
			}

		}
		#endregion
		#region Functions
		#endregion
		#region Properties
		private Action closeDlg = null;
		public Action CloseDlg
		{
			set { closeDlg = value; }
			get { return closeDlg; }
		}

		public BitmapImage Bitmap
		{
			get { return bitmap; }
			set
			{
				// Equal values return early, so no redundant change notification is raised.
				if (bitmap == value)
					return;
				bitmap = value;
				DoPropertyChanged("Bitmap");
			}
		}

		public int WindowHeight
		{
			get { return windowHeight; }
			set
			{
				if (windowHeight == value)
					return;
				windowHeight = value;
				DoPropertyChanged("WindowHeight");
			}
		}
		public int WindowWidth
		{
			get { return windowWidth; }
			set
			{
				if (windowWidth == value)
					return;
				windowWidth = value;
				DoPropertyChanged("WindowWidth");
			}
		}
		#endregion
		#region INotifyPropertyChanged
		public event PropertyChangedEventHandler PropertyChanged;
		void DoPropertyChanged(string propertyName)
		{
			if (PropertyChanged != null)
			{
				PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
			}
		}
		#endregion

		/// <summary>
		/// Close window, and close stop timer
		/// </summary>
		/// <param name="sender"></param>
		/// <param name="e"></param>
		private void CloseDialog(object sender, EventArgs e)
		{
			stopTimer.Stop();
			// Throws if no close action was assigned.
			CloseDlg();
		}

		#region IDisposable Members

		public void Dispose()
		{
			stopTimer.Stop();
		}

		#endregion
	}
}
