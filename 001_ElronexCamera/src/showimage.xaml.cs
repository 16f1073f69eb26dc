using System.CodeDom.Compiler;
using System.ComponentModel;
using System.Diagnostics;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;
using System.Windows.Input;
using System.Windows.Markup;
using System;
using System.Windows;

namespace Elronex.Camera
{
	[ComVisible(false)]
	[GeneratedCode("PresentationBuildTasks", "4.0.0.0")]
	public class ShowImage : Window, IComponentConnector
	{
		private bool _contentLoaded;

		public ShowImage()
		{
			InitializeComponent();
		}

		private void Window_MouseDown(object sender, MouseButtonEventArgs e)
		{
			Close();
		}

		[DebuggerNonUserCode]
		public void InitializeComponent()
		{
			if (_contentLoaded)
			{
				return;
			}
			_contentLoaded = true;
			Uri resourceLocator = new Uri("/CynoVel;component/showimage.xaml", UriKind.Relative);
			Application.LoadComponent(this, resourceLocator);
		}

		[DebuggerNonUserCode]
		[EditorBrowsable(EditorBrowsableState.Never)]
		void IComponentConnector.Connect(int connectionId, object target)
		{
			if (connectionId == 1)
			{
				((ShowImage)target).MouseDown += Window_MouseDown;
			}
			else
			{
				_contentLoaded = true;
			}
		}
	}
}
