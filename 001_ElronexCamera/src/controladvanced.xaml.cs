using System.CodeDom.Compiler;
using System.ComponentModel;
using System.Diagnostics;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Markup;
using System;

namespace Elronex.Camera
{
	[GeneratedCode("PresentationBuildTasks", "4.0.0.0")]
	[ComVisible(false)]
	public class ControlAdvanced : UserControl, IComponentConnector
	{
		internal TabItem tabSize;

		internal TabItem tabOrientation;

		private bool _contentLoaded;

		public ControlAdvanced()
		{
			InitializeComponent();
		}

		[DebuggerNonUserCode]
		public void InitializeComponent()
		{
			if (_contentLoaded)
			{
				return;
			}
			_contentLoaded = true;
			Uri resourceLocator = new Uri("/CynoVel;component/controladvanced.xaml", UriKind.Relative);
			Application.LoadComponent(this, resourceLocator);
		}

		[EditorBrowsable(EditorBrowsableState.Never)]
		[DebuggerNonUserCode]
		void IComponentConnector.Connect(int connectionId, object target)
		{
			switch (connectionId)
			{
			case 1:
				tabSize = (TabItem)target;
				break;
			case 2:
				tabOrientation = (TabItem)target;
				break;
			default:
				_contentLoaded = true;
				break;
			}
		}
	}
}
