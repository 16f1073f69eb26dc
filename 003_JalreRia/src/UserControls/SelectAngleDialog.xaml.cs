/*
 * A dialog that lets the user pick one of twelve fixed angles and a rotation direction, and
 * reports the choice to the caller through its properties and the OK or Cancel events.
 */
using Esri.ArcGISRuntime.Geometry;
using Esri.ArcGISRuntime.Symbology;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Windows;
using System.Windows.Controls;
using JalreRia.Models;
using JalreRia.Data;
using JalreRia.Views;
using Prism.Regions;
using NLog;

namespace JalreRia.UserControls
{
    /// <summary>
    /// Interaction logic for SelectAngleDialog.xaml
    /// </summary>
    public partial class SelectAngleDialog : Window
    {
        /// <summary>
        /// Fixed choices from 15 to 180 in steps of 15, exposed to the markup through AngleItems.
        /// </summary>
        ObservableCollection<double> _items = new ObservableCollection<double> { 15, 30, 45, 60, 75, 90, 105, 120, 135, 150, 165, 180 };
        public SelectAngleDialog()
        {
            InitializeComponent();
            // Using the dialog itself as DataContext lets its markup bind to AngleItems.
            this.DataContext = this;
        }

        public event EventHandler OKFunction;
        public event EventHandler CancelFunction;
        public System.Collections.IEnumerable AngleItems
        {
            get { return _items; }
        }


        /// <summary>
        /// The choice is not stored here; handlers and callers read SelectedAngle and
        /// IsAnticlockwise afterwards.
        /// </summary>
        private void OKButton_Click(object sender, RoutedEventArgs e)
        {
            if (OKFunction != null)
            {
                OKFunction(this, new EventArgs());
            }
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
        /// Returns -1 when nothing is selected. Otherwise the selected item is unboxed as a double,
        /// so it has to be a double value.
        /// </summary>
        public double SelectedAngle
        {
            get
            {
                if (AngleComboBox.SelectedItem != null)
                    return (double)AngleComboBox.SelectedItem;
                else
                    return -1;
            }

        }
        /// <summary>
        /// Reads the checkbox's Value, so it expects the box to be true or false rather than null.
        /// </summary>
        public bool IsAnticlockwise
        {
            get
            {
                return DirectionCheckBox.IsChecked.Value;
            }
        }
        
    }
}
