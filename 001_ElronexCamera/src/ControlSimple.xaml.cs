using System.Windows;
using System.Windows.Controls;

namespace Elronex.Camera
{
	/// <summary>
	/// Interaction logic for ControlSimple.xaml
	/// </summary>
	public partial class ControlSimple : UserControl
	{
		/// <summary>
		/// Loads the empty grid from ControlSimple.xaml; the control has no behaviour of its own.
		/// </summary>
		public ControlSimple()
		{
			InitializeComponent();
		}
	}
}
