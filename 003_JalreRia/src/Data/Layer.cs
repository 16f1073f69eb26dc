/*
 * Defines the data objects and WPF property-grid editors behind the user's map configuration.
 * Layer holds a name, a service URL or shapefile path and a color, and raises PropertyChanged on
 * every set so a bound grid refreshes. UserConfigBasemaps and UserConfigLayers are lists of such
 * entries that deep-clone item by item and compare position by position on their fields. The
 * editor classes implement the Xceed ITypeEditor contract: the grid calls ResolveEditor for a
 * property and gets back a TextBox or PasswordBox, in most cases bound to the PropertyItem's
 * Value. Each control gets a background color that marks its role or status.
 */
using System.ComponentModel;
using System.Runtime.CompilerServices;
using System.Windows.Media;
using Xceed.Wpf.Toolkit.PropertyGrid.Attributes;
using System;
using System.Collections.Generic;
using System.Linq;

namespace JalreRia.Data
{
    /// <summary>
    /// Attributes drive the Xceed property grid: DisplayName sets the captions, and PropertyOrder
    /// sets the row order of Name, URI and BaseColor.
    /// </summary>
    [Serializable()]
    [DisplayName("Layer")]
    public class Layer : ICloneable, INotifyPropertyChanged
    {
        //Layertitle
        private string _name;
        [DisplayName("Name")]
        [PropertyOrder(1)]
        public string Name {
            get { return _name; }
            // Raises PropertyChanged on every assignment, even when the value is unchanged, so a
            // grid bound to Name re-reads it each time.
            set { _name = value; NotifyPropertyChanged("Name"); }
        }

        //Service-URL oder .shp-Pfad
        private string _uRI;
        [DisplayName("Service-URL oder .shp-Pfad")]
        [PropertyOrder(2)]
        public string URI
        {
            get { return _uRI; }
            set { _uRI = value; NotifyPropertyChanged("URI"); }
        }

        //Farbe
        private Color _baseColor;
        /// <summary>
        /// The grid edits this color with the toolkit's color picker instead of a text field; per
        /// its caption it only matters for shapefile sources.
        /// </summary>
        [DisplayName("Farbe (nur bei .shp-Datei)")]
        [PropertyOrder(3)]
        [Editor(typeof(ColorPickerEditor), typeof(ColorPickerEditor))]
        public Color BaseColor
        {
            get { return _baseColor; }
            set { _baseColor = value; NotifyPropertyChanged("BaseColor"); }
        }

        /// <summary>
        /// Starts with no name or source and a transparent color; the setters fire PropertyChanged
        /// here, but a fresh object has no subscribers yet.
        /// </summary>
        public Layer()
        {
            Name = null;
            URI = null;
            BaseColor = Colors.Transparent;
        }

        /// <summary>
        /// A layer with a null name is listed as "Neu"; an empty name is returned as is, so it
        /// shows as blank.
        /// </summary>
        public override string ToString()
        {
            return (Name == null ? "Neu" : Name);
        }

        /// <summary>
        /// Copies the three values into a new Layer; Color is a struct, so the copy's color is
        /// independent, and handlers attached to PropertyChanged stay with the original only.
        /// </summary>
        public object Clone()
        {
            return new Layer() { Name = this.Name, URI = this.URI, BaseColor = this.BaseColor };
        }

        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// Does nothing when no handler is attached; otherwise it passes on the property name,
        /// which each setter supplies explicitly.
        /// </summary>
        private void NotifyPropertyChanged([CallerMemberName] string propertyName = "")
        {
            if (PropertyChanged != null)
            {
                PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
            }
        }
    }

    /// <summary>
    /// A list of Basemap entries whose Clone is deep: each item is cloned through its own Clone, so
    /// edits to the copy leave the source list untouched.
    /// </summary>
    [Serializable]
    public class UserConfigBasemaps : List<Basemap>, ICloneable, IEquatable<UserConfigBasemaps>
    {
        public object Clone()
        {
            UserConfigBasemaps c = new UserConfigBasemaps();
            foreach (Basemap basemap in this)
            {
                c.Add((Basemap)basemap.Clone());
            }
            return c;
        }

        /// <summary>
        /// Compares entries position by position on Name, URI and URLType, so the same basemaps in
        /// another order count as different: [A, B] against [B, A] fails at index 0.
        /// </summary>
        public bool Equals(UserConfigBasemaps other)
        {
            if (other == null) return true;
            if (this.Count != other.Count) return false;

            for (var n = 0; n < this.Count; n++)
            {
                Basemap base1 = this.ElementAt(n);
                Basemap base2 = other.ElementAt(n);
                if (!String.Equals(base1.Name, base2.Name) ||
                    !String.Equals(base1.URI, base2.URI) ||
                    base1.URLType != base2.URLType)
                {
                    return false;
                }
            }
            return true;
        }

        /// <summary>
        /// Matches by exact, case-sensitive name; a null name matches an entry whose name is also
        /// null.
        /// </summary>
        public bool ContainsBasemapWithName(string name)
        {
            foreach (Basemap b in this)
            {
                if (String.Equals(b.Name, name))
                {
                    return true;
                }
            }
            return false;
        }
    }


    /// <summary>
    /// Same pattern as UserConfigBasemaps, for Layer items: a deep clone per item and ordered,
    /// field-by-field equality.
    /// </summary>
    [Serializable]
    public class UserConfigLayers : List<Layer>, ICloneable, IEquatable<UserConfigLayers>
    {
        public object Clone()
        {
            UserConfigLayers c = new UserConfigLayers();
            foreach (Layer layer in this)
            {
                c.Add((Layer)layer.Clone());
            }
            return c;
        }

        /// <summary>
        /// Lists are equal when each pair at the same index has equal Name, URI and BaseColor; the
        /// count check comes first so ElementAt never runs past the end of other.
        /// </summary>
        public bool Equals(UserConfigLayers other)
        {
            if (other == null) return true;
            if (this.Count != other.Count) return false;

            for (var n = 0; n < this.Count; n++)
            {
                Layer base1 = this.ElementAt(n);
                Layer base2 = other.ElementAt(n);
                if (!String.Equals(base1.Name, base2.Name) ||
                    !String.Equals(base1.URI, base2.URI) ||
                    !Color.Equals(base1.BaseColor, base2.BaseColor))
                {
                    return false;
                }
            }
            return true;
        }

        /// <summary>
        /// Looks for a layer with the same values rather than the same instance, so a clone of an
        /// entry is found; a null argument yields false.
        /// </summary>
        public bool ContainsLayer(Layer l)
        {
            if (l == null) return false;
            foreach (Layer b in this)
            {
                if (String.Equals(b.Name, l.Name) &&
                    String.Equals(b.URI, l.URI) &&
                    Color.Equals(b.BaseColor, l.BaseColor))
                {
                    return true;
                }
            }
            return false;
        }
    }


    /// <summary>
    /// Builds a light blue TextBox bound to the PropertyItem's Value. The binding is two-way unless
    /// the property is read-only, so edits flow straight back to the object, and errors from
    /// exceptions or IDataErrorInfo show on the box.
    /// </summary>
    public class NamedUserNameEditor : Xceed.Wpf.Toolkit.PropertyGrid.Editors.ITypeEditor
    {
        public System.Windows.FrameworkElement ResolveEditor(Xceed.Wpf.Toolkit.PropertyGrid.PropertyItem propertyItem)
        {
            System.Windows.Controls.TextBox textBox = new System.Windows.Controls.TextBox();
            textBox.Background = new System.Windows.Media.SolidColorBrush(System.Windows.Media.Colors.LightBlue);

            var DescriptionBinding = new System.Windows.Data.Binding("Value");
            DescriptionBinding.Source = propertyItem;
            DescriptionBinding.ValidatesOnExceptions = true;
            DescriptionBinding.ValidatesOnDataErrors = true;
            DescriptionBinding.Mode = propertyItem.IsReadOnly ? System.Windows.Data.BindingMode.OneWay : System.Windows.Data.BindingMode.TwoWay;
            System.Windows.Data.BindingOperations.SetBinding(textBox, System.Windows.Controls.TextBox.TextProperty, DescriptionBinding);


            return textBox;
        }
    }

    /// <summary>
    /// Shows and edits a password that is stored encrypted: ResolveEditor decrypts the stored value
    /// into a PasswordBox, and OnLostFocus encrypts the box's text back into the property. The two
    /// fields hold the item and box from the latest ResolveEditor call, which OnLostFocus relies
    /// on.
    /// </summary>
    public class CipherPasswordEditor : Xceed.Wpf.Toolkit.PropertyGrid.Editors.ITypeEditor
    {
        private Xceed.Wpf.Toolkit.PropertyGrid.PropertyItem _propertyItem;
        private System.Windows.Controls.PasswordBox _passwordBox;
        public System.Windows.FrameworkElement ResolveEditor(Xceed.Wpf.Toolkit.PropertyGrid.PropertyItem propertyItem)
        {
            _propertyItem = propertyItem;
            JalreRia.Helpers.Cipher cipher = new JalreRia.Helpers.Cipher();

            // Lade das PasswordBox-Steuerelement
            _passwordBox = new System.Windows.Controls.PasswordBox();

            // Entschlüssele das geladene Passwort und ...
            // setze es in das PasswordBox-Steuerelement

            string encryptedPassword = (string)propertyItem.Value;
            // A null or empty stored value skips Decrypt and leaves the box empty.
            if (!string.IsNullOrEmpty(encryptedPassword))
            {
                _passwordBox.Password = cipher.Decrypt(encryptedPassword);
            }
            else
            {
                _passwordBox.Password = "";
            }

            // Verschlüssele das Passwort, sobald der Focus verloren geht.
            _passwordBox.LostFocus += OnLostFocus;

            // Passe das Aussehen entsprechend der Benutzung innerhalb eines PropertyGrids an.
            _passwordBox.Background = new System.Windows.Media.SolidColorBrush(System.Windows.Media.Colors.LightPink);

            return _passwordBox;
        }

        /// <summary>
        /// Writes back only when the box loses focus, not on each keystroke.
        /// </summary>
        private void OnLostFocus(object sender, System.Windows.RoutedEventArgs e)
        {
            // Liefere das Cipher-Helferobjekt
            JalreRia.Helpers.Cipher cipher = new JalreRia.Helpers.Cipher();

            // Verschlüssele das im PasswordBox enthaltene Passwort
            string encryptedPassword = (string)_propertyItem.Value;

            // The box holds the plain text, so it is compared with the decrypted stored value.
            string storedPassword = string.IsNullOrEmpty(encryptedPassword) ? "" : cipher.Decrypt(encryptedPassword);

            // Because plain texts are compared, leaving the box without an edit assigns nothing
            // and the grid sees no change; an edited password is encrypted and stored in Value.
            if (!_passwordBox.Password.Equals(storedPassword)) _propertyItem.Value = cipher.Encrypt(_passwordBox.Password);
        }
    }

    /// <summary>
    /// Shows a read-only TextBox for an expiry date string, colored by its state: orange when
    /// empty, magenta when it can't be parsed, red once the current time is past the date, and
    /// light green otherwise.
    /// </summary>
    public class LicenseValidEditor : Xceed.Wpf.Toolkit.PropertyGrid.Editors.ITypeEditor
    {
        public System.Windows.FrameworkElement ResolveEditor(Xceed.Wpf.Toolkit.PropertyGrid.PropertyItem propertyItem)
        {
            System.Windows.Controls.TextBox textBox = new System.Windows.Controls.TextBox();
            textBox.IsReadOnly = true;

            var expiry = (string)propertyItem.Value;
            if (string.IsNullOrEmpty(expiry))
            {
                textBox.Background = new System.Windows.Media.SolidColorBrush(System.Windows.Media.Colors.Orange);
            }
            else
            {
                try
                {
                    // Parsing uses the current culture, and any exception falls through to the
                    // magenta case. A date-only value parses to midnight, so from 00:00 of that
                    // day on Compare(now, expiry) is above zero and the box turns red.
                    DateTime expirationDate = DateTime.Parse(expiry);
                    if (DateTime.Compare(DateTime.Now, expirationDate) > 0)
                    {
                        textBox.Background = new System.Windows.Media.SolidColorBrush(System.Windows.Media.Colors.Red);
                    }
                    else
                    {
                        textBox.Background = new System.Windows.Media.SolidColorBrush(System.Windows.Media.Colors.LightGreen);
                    }
                }
                catch (Exception)
                {
                    textBox.Background = new System.Windows.Media.SolidColorBrush(System.Windows.Media.Colors.Magenta);
                }
            }

            // The color is picked once when the editor is built; the binding keeps the text in
            // step with Value, but the color is not re-evaluated if Value changes later.
            var DescriptionBinding = new System.Windows.Data.Binding("Value");
            DescriptionBinding.Source = propertyItem;
            DescriptionBinding.ValidatesOnExceptions = true;
            DescriptionBinding.ValidatesOnDataErrors = true;
            DescriptionBinding.Mode = propertyItem.IsReadOnly ? System.Windows.Data.BindingMode.OneWay : System.Windows.Data.BindingMode.TwoWay;
            System.Windows.Data.BindingOperations.SetBinding(textBox, System.Windows.Controls.TextBox.TextProperty, DescriptionBinding);

            return textBox;
        }
    }


    /// <summary>
    /// Ignores the property value and reads the ArcGIS Runtime license level when the editor is
    /// built. It shows a fixed label and color for the Developer, Lite and Basic levels, and
    /// "Unknown" in magenta for any other level.
    /// </summary>
    public class LicenseLevelEditor : Xceed.Wpf.Toolkit.PropertyGrid.Editors.ITypeEditor
    {
        public System.Windows.FrameworkElement ResolveEditor(Xceed.Wpf.Toolkit.PropertyGrid.PropertyItem propertyItem)
        {
            System.Windows.Controls.TextBox textBox = new System.Windows.Controls.TextBox();
            textBox.IsReadOnly = true;

            switch(Esri.ArcGISRuntime.ArcGISRuntimeEnvironment.License.Level)
            {
                case Esri.ArcGISRuntime.LicenseLevel.Developer:
                    textBox.Text = "Developer";
                    textBox.Background = new System.Windows.Media.SolidColorBrush(System.Windows.Media.Colors.Red);
                    break;
                case Esri.ArcGISRuntime.LicenseLevel.Lite:
                    textBox.Text = "Basic";
                    textBox.Background = new System.Windows.Media.SolidColorBrush(System.Windows.Media.Colors.Orange);
                    break;
                case Esri.ArcGISRuntime.LicenseLevel.Basic:
                    textBox.Text = "Standard";
                    textBox.Background = new System.Windows.Media.SolidColorBrush(System.Windows.Media.Colors.LightGreen);
                    break;
                default:
                    textBox.Text = "Unknown";
                    textBox.Background = new System.Windows.Media.SolidColorBrush(System.Windows.Media.Colors.Magenta);
                    break;
            }

            return textBox;
        }
    }

    /// <summary>
    /// A gray TextBox the user can't type into; its binding still follows the property's read-only
    /// flag, so Value changes made elsewhere appear in the box.
    /// </summary>
    public class ReadOnlyTextEditor : Xceed.Wpf.Toolkit.PropertyGrid.Editors.ITypeEditor
    {
        public System.Windows.FrameworkElement ResolveEditor(Xceed.Wpf.Toolkit.PropertyGrid.PropertyItem propertyItem)
        {
            System.Windows.Controls.TextBox textBox = new System.Windows.Controls.TextBox();
            textBox.Background = new System.Windows.Media.SolidColorBrush(System.Windows.Media.Colors.LightGray);
            textBox.IsReadOnly = true;

            var DescriptionBinding = new System.Windows.Data.Binding("Value");
            DescriptionBinding.Source = propertyItem;
            DescriptionBinding.ValidatesOnExceptions = true;
            DescriptionBinding.ValidatesOnDataErrors = true;
            DescriptionBinding.Mode = propertyItem.IsReadOnly ? System.Windows.Data.BindingMode.OneWay : System.Windows.Data.BindingMode.TwoWay;
            System.Windows.Data.BindingOperations.SetBinding(textBox, System.Windows.Controls.TextBox.TextProperty, DescriptionBinding);


            return textBox;
        }
    }
}
