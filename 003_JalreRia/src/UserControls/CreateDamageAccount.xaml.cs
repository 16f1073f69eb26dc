/*
 * Shows a modal window in which the user picks a damage account from a tree of sample incidents.
 * The constructor makes the window its own DataContext and fills EinsatzInfos with three
 * incidents. Each incident holds one root account, and that account's Abschnitte list its
 * sections; in the first incident one section carries two units. A mouse up on the tree stores the
 * selected item in SelectedDamageAccount and turns on the OK button, while a double click stores
 * it and closes the window at once. OK and Cancel raise their events first and then set
 * DialogResult, which closes the dialog.
 */
using System;
using System.Collections.ObjectModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using JalreRia.Data;
using JalreRia.Helpers;

namespace JalreRia.UserControls
{
	/// <summary>
	/// Interaktionslogik für CreateDamageAccount.xaml
	/// </summary>
	public partial class CreateDamageAccount : Window, System.ComponentModel.INotifyPropertyChanged
	{
		/// <summary>
		/// Backing list for the tree: each incident's Abschnitte hold root accounts, whose own
		/// Abschnitte hold the sections.
		/// </summary>
		private ObservableCollection<EinsatzInfo> _einsatzInfos = new ObservableCollection<EinsatzInfo>();

		public CreateDamageAccount()
		{
			InitializeComponent();
			// XAML bindings resolve against the window itself, so the tree can bind to
			// EinsatzInfos and the collection added to below.
			DataContext = this;
			InitializeEinsatzView();
		}

		private void InitializeEinsatzView()
		{
			// Fetched once and used to build the image paths of the second incident's sections.
			var pathToTacticalSymbols = AppLocations.Instance.GetPathToTacticalSymbols();
			// Every incident gets an empty Abschnitte collection here, because accounts are added
			// to it later by index. The indexes 0, 1 and 2 used below depend on the order of these
			// Add calls.
			EinsatzInfos.Add(new EinsatzInfo
			{
				Einsatz = "Bus brennt",
				Beginn = "12.05.2017 13:10",
				Abschnitte = new ObservableCollection<DamageAccount>()
			});
			var schadenkonto1 = new DamageAccount()
			{
				Name = "Busbrand",
				IsEinsatzName = true,
				Abschnitte = new ObservableCollection<DamageAccount>()
			};
			// Expanding the root makes its sections visible as soon as the tree is shown.
			schadenkonto1.IsExpanded = true;
			var schadenkonto2 = new DamageAccount()
			{
				Name = @"BR 1 - Rettung       Fischer, Leiter",
				Ebene = "BR 1",
				Befehlsstelle = "Dortmund",
				Einsatzbeginn = "12.05.2017",
				Leiter = "Fischer, Leiter",
				Funkrufname = "Florian 8-11-19123",
				Auftrag = "Rettung",
				TMO4m = "K_CUX_St_123456",
				DMO2m = "TBZ_066-1301234",
				Telefon = "0000 000 00001",
				Fax = "0000 000 00002",
				MobilTelefon = "+49 000 00000000",
				SatTelefon = "+49 000 00000000",
				EMail = "stab@mail.example",
				EAImageSource = "http://static.arcgis.com/images/Symbols/Basic/GreenStickpin.png",
				DamageAccountUnits = new ObservableCollection<DamageAccountUnit>(),
				Abschnitte = new ObservableCollection<DamageAccount>()
			};
			// The total and text are set by hand, not computed. Here the four strengths 1+1+1+1
			// give the total 4.
			var unit1 = new DamageAccountUnit
			{
				Einheit = "Pickup 1,0",
				EinsatzStaeke1 = 1,
				EinsatzStaeke2 = 1,
				EinsatzStaeke3 = 1,
				EinsatzStaeke4 = 1,
				EinsatzStaekeGesamt = 4,
				EinsatzStaekeText = "1/1/1/4",
				EinheitImageSource = "http://static.arcgis.com/images/Symbols/Basic/GreenStickpin.png"
			};
			// Here the strengths give 1+1+1+0 = 3, which matches EinsatzStaekeGesamt.
			var unit2 = new DamageAccountUnit
			{
				Einheit = "Einsatzwagen LF10/00",
				EinsatzStaeke1 = 1,
				EinsatzStaeke2 = 1,
				EinsatzStaeke3 = 1,
				EinsatzStaeke4 = 0,
				EinsatzStaekeGesamt = 3,
				EinsatzStaekeText = "1/1/1/3",
				EinheitImageSource = "http://static.arcgis.com/images/Symbols/Basic/GreenStickpin.png"
			};

			// Units hang on the section account, not on the root, which only groups the sections.
			schadenkonto2.DamageAccountUnits.Add(unit1);
			schadenkonto2.DamageAccountUnits.Add(unit2);

			schadenkonto1.Abschnitte.Add(schadenkonto2);

			// Completes the chain incident → root account → section.
			EinsatzInfos[0].Abschnitte.Add(schadenkonto1);

			EinsatzInfos.Add(new EinsatzInfo()
			{
				Einsatz = "Hubertus-Forst brennt",
				Beginn = "12.06.2017 10:15",
				Abschnitte = new ObservableCollection<DamageAccount>()
			});
			var schadenkonto3 = new DamageAccount()
			{
				Name = "Waldbrand",
				IsEinsatzName = true,
				Abschnitte = new ObservableCollection<DamageAccount>()
			};
			schadenkonto3.IsExpanded = true;
			// Sections may set only a few fields. The ones left out keep their defaults, and the
			// later sections set just a name and an empty Abschnitte list.
			schadenkonto3.Abschnitte.Add(new DamageAccount()
			{
				Name = @"EA 1 - Löschen       Müller, Leiter",
				Ebene = "ER 1",
				Befehlsstelle = "Essen",
				Einsatzbeginn = "12.06.2017",
				Leiter = "Müller, Leiter",
				Auftrag = "Löschen",
				EAImageSource = pathToTacticalSymbols + "/00 Einsatzabschnittssymbole (gelb)/" + "Einsatzabschnitt 01.png",
				Abschnitte = new ObservableCollection<DamageAccount>()
			});
			schadenkonto3.Abschnitte.Add(new DamageAccount()
			{
				Name = @" EA 2 - Rettung       Fischer, Leiter",
				EAImageSource = pathToTacticalSymbols + "/00 Einsatzabschnittssymbole (gelb)/" + "Einsatzabschnitt 02.png",
				Abschnitte = new ObservableCollection<DamageAccount>()
			});
			schadenkonto3.Abschnitte.Add(new DamageAccount()
			{
				Name = @" EA 3 - Rettung       Fischer, Leiter",
				Abschnitte = new ObservableCollection<DamageAccount>()
			});
			EinsatzInfos[1].Abschnitte.Add(schadenkonto3);


			EinsatzInfos.Add(new EinsatzInfo()
			{
				Einsatz = "Unfall A1",
				Beginn = "12.07.2017 13:10",
				Abschnitte = new ObservableCollection<DamageAccount>()
			});

			var schadenkonto4 = new DamageAccount()
			{
				Name = "Feuer",
				IsEinsatzName = true,
				Abschnitte = new ObservableCollection<DamageAccount>()
			};
			schadenkonto4.IsExpanded = true;
			schadenkonto4.Abschnitte.Add(new DamageAccount()
			{
				Name = @" EA 2 - Rettung       Fischer, Müller",
				Ebene = "ER 2",
				Befehlsstelle = "Köln",
				Einsatzbeginn = "12.07.2017",
				Leiter = "Fischer, Müller",
				Auftrag = "Rettung",
				EAImageSource = "http://static.arcgis.com/images/Symbols/Basic/GreenStickpin.png",
				Abschnitte = new ObservableCollection<DamageAccount>()
			});
			schadenkonto4.Abschnitte.Add(new DamageAccount()
			{
				Name = @"EA 2 - Rettung       Fischer, Leiter ",
				Abschnitte = new ObservableCollection<DamageAccount>()
			});
			schadenkonto4.Abschnitte.Add(new DamageAccount()
			{
				Name = @"EA 3 - Rettung       Fischer, Leiter",
				Abschnitte = new ObservableCollection<DamageAccount>()
			});
			EinsatzInfos[2].Abschnitte.Add(schadenkonto4);
		}

		public ObservableCollection<EinsatzInfo> EinsatzInfos
		{
			get { return _einsatzInfos; }
			set { _einsatzInfos = value; }
		}

		/// <summary>
		/// Raised by the button handlers just before DialogResult is set, so subscribers run while
		/// the window is still open.
		/// </summary>
		public event EventHandler OKFunction;

		public event EventHandler CancelFunction;

		/// <summary>
		/// Raises PropertyChanged only when there is a subscriber; with none the call does nothing.
		/// </summary>
		protected void OnPropertyChanged(string propertyName)
		{
			if (PropertyChanged != null)
			{
				PropertyChanged(this, new System.ComponentModel.PropertyChangedEventArgs(propertyName));
			}
		}

		public event System.ComponentModel.PropertyChangedEventHandler PropertyChanged;

		private void OKButton_Click(object sender, RoutedEventArgs e)
		{
			if (OKFunction != null)
			{
				OKFunction(this, new EventArgs());
			}
			// Setting DialogResult closes the window and is valid only when it was opened with
			// ShowDialog.
			DialogResult = true;
		}

		private void CancelButton_Click(object sender, RoutedEventArgs e)
		{
			if (CancelFunction != null)
			{
				CancelFunction(this, new EventArgs());
			}
			DialogResult = false;
		}

		/// <summary>
		/// A three-state toggle whose IsChecked is null leaves the filter area as it is. Checked
		/// gives a 1-pixel border, a visible panel and a bottom margin of 5; unchecked removes the
		/// border, collapses the panel and drops the bottom margin to 0.
		/// </summary>
		private void FilterButton_Click(object sender, RoutedEventArgs e)
		{
			var button = e.Source as System.Windows.Controls.Primitives.ToggleButton;
			if (button != null)
			{
				if (button.IsChecked.HasValue)
				{
					if (button.IsChecked.Value == true)
					{
						FilterGroupBox.BorderThickness = new Thickness(1);
						FilterPanel.Visibility = Visibility.Visible;
						FilterGroupBox.Margin = new Thickness(0, 5, 5, 5);
					}
					else
					{
						FilterGroupBox.BorderThickness = new Thickness(0);
						FilterPanel.Visibility = Visibility.Collapsed;
						FilterGroupBox.Margin = new Thickness(0, 5, 5, 0);
					}
				}
			}
		}

		/// <summary>
		/// Selection is read on mouse up. OK is enabled only while the tree has a selected item,
		/// and a mouse up with nothing selected turns it off again.
		/// </summary>
		private void AbschnittTreeView_MouseUp(object sender, System.Windows.Input.MouseButtonEventArgs e)
		{
			var treeView = sender as TreeView;
			if (treeView != null)
			{
				if (treeView.SelectedItem != null)
				{
					// SelectedItem may be an incident rather than an account, in which case the
					// as-cast stores null.
					var item = treeView.SelectedItem as DamageAccount;
					SelectedDamageAccount = item;
					OKButton.IsEnabled = true;
				}
				else
				{
					OKButton.IsEnabled = false;
				}
			}
		}

		private DamageAccount _selectedDamageAccount;
		public DamageAccount SelectedDamageAccount
		{
			get { return _selectedDamageAccount; }
			set { _selectedDamageAccount = value; }
		}

		/// <summary>
		/// Depth-first search: each child is tested before its own subtree, so the first match in
		/// that order wins. Null comes back when no element of type T has the given name.
		/// </summary>
		private T FindVisualChild<T>(DependencyObject obj, string name)
		   where T : DependencyObject
		{
			for (int i = 0; i < VisualTreeHelper.GetChildrenCount(obj); i++)
			{
				DependencyObject child = VisualTreeHelper.GetChild(obj, i);
				if (child != null && child is T && ((FrameworkElement)child).Name.Equals(name))
				{
					return (T)child;
				}
				T childOfChild = FindVisualChild<T>(child, name);
				if (childOfChild != null)
					return childOfChild;
			}
			return null;
		}

		/// <summary>
		/// Double click closes the dialog with a positive result directly, so the OK button and the
		/// OKFunction event are bypassed.
		/// </summary>
		private void AbschnittTreeView_MouseDoubleClick(object sender, System.Windows.Input.MouseButtonEventArgs e)
		{
			var treeView = sender as TreeView;
			if (treeView != null)
			{
				if (treeView.SelectedItem != null)
				{
					var item = treeView.SelectedItem as DamageAccount;
					SelectedDamageAccount = item;
					DialogResult = true;
				}
			}
		}
	}
}
