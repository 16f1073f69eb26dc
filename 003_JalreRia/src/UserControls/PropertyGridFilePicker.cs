/*
 * Acts as a property grid editor for string values that hold file paths, showing the path and a
 * button that opens a file dialog. ResolveEditor binds FilePath to the grid item's Value, two-way
 * unless the item is read-only. The button starts the dialog in the folder of the current path if
 * that folder exists, else in the application's base directory. A chosen file is written back to
 * the item.
 */
using System;
using System.IO;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using Microsoft.Win32;
using Xceed.Wpf.Toolkit.PropertyGrid;
using Xceed.Wpf.Toolkit.PropertyGrid.Editors;

namespace JalreRia.UserControls
{

    public partial class PropertyGridFilePicker : UserControl, ITypeEditor
    {
		/// <summary>
		/// Registered under the name FilePath, which the FilePath property wraps.
		/// </summary>
		public static readonly DependencyProperty ValueProperty =
			DependencyProperty.Register("FilePath", typeof(string), typeof(PropertyGridFilePicker));

		private PropertyItem _propertyItem;

        public PropertyGridFilePicker()
        {
            InitializeComponent();
        }

		public string FilePath
		{
			get { return (string)GetValue(ValueProperty); }
			set { SetValue(ValueProperty, value); }
		}

		public FrameworkElement ResolveEditor(PropertyItem propertyItem)
		{
			_propertyItem = propertyItem;
			var binding = new Binding("Value");
			binding.Source = propertyItem;
			// Read-only items get a one-way binding, so the editor shows the value without pushing
			// edits back.
			binding.Mode = propertyItem.IsReadOnly ? BindingMode.OneWay : BindingMode.TwoWay;
			BindingOperations.SetBinding(this, PropertyGridFilePicker.ValueProperty, binding);
			// Copies the item's current value in at once, so the button can use it before any
			// binding update.
			FilePath = (string)_propertyItem.Value;
			return this;
		}

		private void OpenFileButton_Click(object sender, RoutedEventArgs e)
		{
			OpenFileDialog OpenFileDialog = new OpenFileDialog();
			string initialDir = null;
			try
			{
				if (!string.IsNullOrWhiteSpace(FilePath))
				{
					string newDir = FilePath;
					// Separators are normalised to '/' so one LastIndexOf finds the folder end.
					// For example, C:\data\a.txt becomes C:/data/a.txt, then C:/data, and on
					// Windows C:\data again.
					if (newDir.IndexOf(@"\") > -1)
					{
						newDir = newDir.Replace(@"\", "/");
					}
					if (Path.HasExtension(newDir))
					{
						int lastIndex = newDir.LastIndexOf("/");
						// A slash at index 0 or no slash at all keeps the whole string.
						if (lastIndex > 0)
							newDir = newDir.Substring(0, lastIndex);
					}
					if (!Path.DirectorySeparatorChar.Equals('/'))
					{
						newDir = newDir.Replace("/", @"\");
					}
					if (Directory.Exists(newDir))
					{
						initialDir = newDir;
					}
				}
			}
			catch (Exception)
			{
				initialDir = null;
			}
			if (!string.IsNullOrEmpty(initialDir))
			{
				OpenFileDialog.InitialDirectory = initialDir;
			}
			else
			{
				OpenFileDialog.InitialDirectory = AppDomain.CurrentDomain.BaseDirectory;
			}
			bool? result = OpenFileDialog.ShowDialog();
			if (result == true && (OpenFileDialog.CheckFileExists))
			{
				FilePath = OpenFileDialog.FileName;
				// Writes to the item only when the value differs, avoiding a redundant change on
				// the grid item.
				if ((string)_propertyItem.Value != FilePath)
				{
					_propertyItem.Value = FilePath;
				}
			}

		}
	}
}
