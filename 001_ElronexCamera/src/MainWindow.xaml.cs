using System.CodeDom.Compiler;
using System.ComponentModel;
using System.Diagnostics;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;
using System.Windows;
using System.Windows.Interop;
using System.Windows.Markup;
using System;

namespace Elronex.Camera
{
	[GeneratedCode("PresentationBuildTasks", "4.0.0.0")]
	[ComVisible(false)]
	public class MainWindow : Window, IComponentConnector
	{
		internal ControlVideo Video;

		private bool _contentLoaded;

		public MainWindow()
		{
			InitializeComponent();
		}

		protected override void OnSourceInitialized(EventArgs e)
		{
			base.OnSourceInitialized(e);
			CameraViewModel cameraViewModel = (CameraViewModel)base.DataContext;
			HwndSource hwndSource = PresentationSource.FromVisual(this) as HwndSource;
			if (hwndSource != null)
			{
				hwndSource.AddHook(WndProc);
			}
			if (cameraViewModel != null && cameraViewModel.Eye != null)
			{
				IntPtr handle = new WindowInteropHelper(this).Handle;
				int windowHandle = handle.ToInt32();
				if (windowHandle != 0)
				{
					cameraViewModel.Eye.EnableMessage.Enable(0, windowHandle);
				}
			}
		}

		private IntPtr WndProc(IntPtr hwnd, int msg, IntPtr wparam, IntPtr lparam, ref bool handled)
		{
			if (msg == 0x500)
			{
				int eventId = wparam.ToInt32();
				if (eventId == 0)
				{
					Video.DisplayImage();
				}
				handled = true;
			}
			return IntPtr.Zero;
		}

		[DebuggerNonUserCode]
		public void InitializeComponent()
		{
			if (_contentLoaded)
			{
				return;
			}
			_contentLoaded = true;
			Uri resourceLocator = new Uri("/CynoVel;component/mainwindow.xaml", UriKind.Relative);
			Application.LoadComponent(this, resourceLocator);
		}

		[DebuggerNonUserCode]
		internal Delegate _CreateDelegate(Type delegateType, string handler)
		{
			return Delegate.CreateDelegate(delegateType, this, handler);
		}

		[DebuggerNonUserCode]
		[EditorBrowsable(EditorBrowsableState.Never)]
		void IComponentConnector.Connect(int connectionId, object target)
		{
			if (connectionId == 1)
			{
				Video = (ControlVideo)target;
			}
			else
			{
				_contentLoaded = true;
			}
		}
	}
}
