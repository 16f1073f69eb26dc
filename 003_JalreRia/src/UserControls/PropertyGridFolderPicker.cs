/*
 * Acts as a property grid editor for string values that hold folder paths, showing the path and a
 * button that opens a folder dialog. ResolveEditor binds FolderPath to the grid item's Value,
 * two-way unless the item is read-only. The button derives a start folder from the current path,
 * accepted only if it exists, passes it to FolderDialog and copies any changed result back to the
 * item.
 */
using System;
using System.IO;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using EvreNor.Dialogs;
using Xceed.Wpf.Toolkit.PropertyGrid;
using Xceed.Wpf.Toolkit.PropertyGrid.Editors;

namespace JalreRia.UserControls
{

    public partial class PropertyGridFolderPicker : UserControl, ITypeEditor
    {
		/// <summary>
		/// Registered under the name FolderPath, which the FolderPath property wraps.
		/// </summary>
		public static readonly DependencyProperty ValueProperty =
			DependencyProperty.Register("FolderPath", typeof(string), typeof(PropertyGridFolderPicker));

		private PropertyItem _propertyItem;

        public PropertyGridFolderPicker()
        {
            InitializeComponent();           
        }

		public string FolderPath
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
			BindingOperations.SetBinding(this, PropertyGridFolderPicker.ValueProperty, binding);
			FolderPath = (string)_propertyItem.Value;
			return this;
		}

		private void PickFolderButton_Click(object sender, RoutedEventArgs e)
		{
			string initialDir = null;
			try
			{
				if (!string.IsNullOrWhiteSpace(FolderPath))
				{
					string newDir = FolderPath;
					// Separators are normalised to '/' so LastIndexOf can strip a file name. For
					// example, D:\maps\a.shp becomes D:/maps, then D:\maps on Windows; a path with
					// no extension is kept whole.
					if(newDir.IndexOf(@"\") > -1)
					{
						newDir = newDir.Replace(@"\","/");
					}
					if (Path.HasExtension(newDir))
					{
						int lastIndex = newDir.LastIndexOf("/");
						if (lastIndex > 0)
							newDir = newDir.Substring(0, lastIndex);
					}
					if(!Path.DirectorySeparatorChar.Equals('/'))
					{
						newDir = newDir.Replace("/", @"\");
					}                   
					// A start folder that does not exist is dropped, so the dialog gets null.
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
            FolderDialog folderDialog = new FolderDialog();
			// Cancelling returns the start folder unchanged (null when there is none), so only
			// another folder is taken and a cancel keeps the stored path.
			string chosenFolder = folderDialog.GetFolder(initialDir);
			if (chosenFolder != initialDir)
			{
				FolderPath = chosenFolder;
			}
			// Runs after the dialog whether or not a new folder was chosen, but writes to the item
			// only when its value differs from FolderPath.
			if((string)_propertyItem.Value != FolderPath)
			{
				_propertyItem.Value = FolderPath; 
			}
		}

	}
}
