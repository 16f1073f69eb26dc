/*
 * WPF binding whose source is fixed to the user configuration object in the settings, in two-way
 * mode, so XAML writes back to it.
 */
using System.Windows;
using System.Windows.Data;
using System.Windows.Controls;
using JalreRia.Properties;
using NLog;


namespace JalreRia.Data
{
    //https://stackoverflow.com/questions/2850532/binding-to-the-properties-of-a-wpf-user-control/2852959#2852959

    public class SettingBindingExtension : Binding
    {
        public SettingBindingExtension()
        {
            Initialize();
        }

        public SettingBindingExtension(string path)
            : base(path)
        {
            Initialize();
        }

        /// <summary>
        /// Both constructors run this after base setup. Source holds the object present at that
        /// moment, so a later replacement of UserConfig is not followed.
        /// </summary>
        private void Initialize()
        {
            this.Source = Settings.Default.UserConfig;
            this.Mode = BindingMode.TwoWay;
        }
    }
}
