/*
 * Edits a PropagationClub in a dialog: its settings are copied into the controls when the dialog
 * is built, checked again after each edit to enable or disable OK, and written back into the same
 * object when OK is pressed. The wind direction can be typed, picked by clicking the compass
 * scale, or taken from the view model's selected wind when linking is checked. Number fields
 * accept a comma or a dot as the decimal mark and are read in the invariant culture. Parse
 * failures become -1 or leave a value unchanged instead of throwing.
 */
using Esri.ArcGISRuntime.Geometry;
using Esri.ArcGISRuntime.Symbology;
using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using JalreRia.Models;
using JalreRia.Data;
using JalreRia.Views;
using Prism.Regions;
using NLog;

namespace JalreRia.UserControls
{
    /// <summary>
    /// Interaction logic for PropagationClubDialog.xaml
    /// </summary>
    public partial class PropagationClubDialog
    {
        /// <summary>
        /// Used for the compass angle calculation and for reading the currently selected wind
        /// direction.
        /// </summary>
        PropagationClubViewModel _propagationClubVM;
        /// <summary>
        /// The club being edited; GetData writes into this same object, so the caller sees the
        /// changes on the instance it passed in.
        /// </summary>
        PropagationClub _propagationClub;
        /// <summary>
        /// InitializeComponent has to run before SetData, because SetData writes into the named
        /// controls it creates.
        /// </summary>
        public PropagationClubDialog(PropagationClubViewModel propagationClubVM, PropagationClub propagationClub)
        {
            InitializeComponent();
            _propagationClubVM = propagationClubVM;
            _propagationClub = propagationClub;
            SetData(_propagationClub);
        }
        #region WPF binding
        public event EventHandler OKFunction;
        public event EventHandler CancelFunction;
        /// <summary>
        /// GetData runs before OKFunction is raised, so its handlers already see the updated club
        /// values.
        /// </summary>
        private void OKButton_Click(object sender, RoutedEventArgs e)
        {
            GetData(_propagationClub);
            if (OKFunction != null)
            {
                OKFunction(this, new EventArgs());
            }
            DialogResult = true;
        }

        /// <summary>
        /// Nothing is written back on cancel, so the club keeps the values it had when the dialog
        /// opened.
        /// </summary>
        private void CancelButton_Click(object sender, RoutedEventArgs e)
        {
            if(CancelFunction != null)
            {
                CancelFunction(this, new EventArgs());
            }

            DialogResult = false;
        }
        #endregion
        #region Initialisation
        /// <summary>
        /// Copies the club into the controls, taking the aperture, explosion flag, danger radius
        /// and explosion distance from Parts[0], so Parts must contain at least one entry.
        /// </summary>
        private void SetData(PropagationClub propagationClub)
        {
            //link to wind
            LinkToWindDirectionCheckBox.IsChecked = propagationClub.LinkToWind;
            //wind direction
            double windDirection = propagationClub.AngleDirection;
            SetWindDirection(windDirection);
            //angle
            //get angle aperture
            //find index of value
            //parts aperture should be equal in all parts
            double apertureAngle = propagationClub.Parts[0].AngleAperture;
            // If the aperture matches one of the combo's items, that item's text is shown;
            // otherwise the value rounded to one decimal is shown, e.g. 37.25 appears as 37.3
            // (banker's rounding).
            int apertureIndex = AngelComboBox.Items.IndexOf(apertureAngle);
            if (apertureIndex == -1)
            {
                AngelComboBox.Text = Math.Round(apertureAngle, 1).ToString();
            }
            else
            {
                AngelComboBox.Text = AngelComboBox.Items[apertureIndex].ToString();
            }
            //complete circle logical value
            ShowAsCircleCheckBox.IsChecked = propagationClub.CompleteCircle;

            //Set the All explosions Part
            ShowExplosionCheckBox.IsChecked = null;
            // Clearing the value to null first means this assignment always changes it, so the
            // checkbox's Checked or Unchecked event fires even when the stored flag equals the
            // current state.
            ShowExplosionCheckBox.IsChecked = propagationClub.Parts[0].Enabled;
            // The "0.###" format drops trailing zeros and keeps at most three decimals, e.g.
            // 12.34567 shows as "12.346" and 5.0 as "5".
            edtRadiusDanger.Text = string.Format("{0:0.###}", propagationClub.Parts[0].InnerRadius);
            edtRadiusExplosion.Text = string.Format("{0:0.###}", propagationClub.Parts[0].Distance);

            // The high, medium and low parts are found by casting PropagationPart values to
            // indexes into Parts.
            edtRadiusInner.Text = string.Format("{0:0.###}", propagationClub.Parts[(int)PropagationPart.PropagationHigh].Distance);
            edtRadiusMiddle.Text = string.Format("{0:0.###}", propagationClub.Parts[(int)PropagationPart.PropagationMedium].Distance);
            edtRadiusOuter.Text = string.Format("{0:0.###}", propagationClub.Parts[(int)PropagationPart.PropagationLow].Distance);

        }
        #endregion

        
        #region Data Get
        /// <summary>
        /// Returns the typed direction rounded to one decimal. Text that does not parse comes back
        /// from ConvertDegreeToNumeric as -1 and is returned as -1.
        /// </summary>
        double GetWindDirection()
        {
            double direction;
            try
            {
                string numericString = WindDirectionComboBox.Text;
                // A null combo text yields direction 0.
                if (numericString == null)
                    return 0;

                direction = Math.Round(ConvertDegreeToNumeric(numericString), 1);
                // Rounding can push a value just under 360 up to it, e.g. 359.96 becomes 360.0,
                // and that case is mapped to 0.
                if (direction >= 360)
                {
                    direction = 0;
                }
            }
            catch (Exception exp)
            {
                direction = 0;
            }


            return direction;
        }
        /// <summary>
        /// Accepts a plain number or a number followed by a degree sign, with comma or dot as the
        /// decimal mark, e.g. "45,5°" becomes 45.5. A null string, a lone "°" or any other
        /// unparseable text gives -1.
        /// </summary>
        double ConvertDegreeToNumeric(string iText)
        {
            double numeric;
            try
            {
                string text = iText.Replace(",", ".");
                int deg_pos = text.IndexOf('°');
                if (deg_pos == -1)
                {
                    numeric = double.Parse(text, System.Globalization.CultureInfo.InvariantCulture);
                }
                else
                {
                    // Only the text before the first degree sign is parsed, so anything after it
                    // is ignored.
                    numeric = Convert.ToDouble(text.Substring(0, deg_pos), System.Globalization.CultureInfo.InvariantCulture);
                }
            }
            catch (Exception exp)
            {
                numeric = -1;
            }
            // Whole turns are removed, e.g. 725 becomes 365 and then 5. Negative results,
            // including the -1 failure value, pass through unchanged.
            while (numeric >= 360)
                numeric -= 360;
            return numeric;
        }
        /// <summary>
        /// Returns -1 for null or unparseable text. UpdateButton depends on this: -1 fails every
        /// radius check.
        /// </summary>
        double ParseToNumeric(string numericString)
        {
            double result = -1;
            if (numericString != null)
            {
                try
                {
                    result = double.Parse(numericString.Replace(",", "."), System.Globalization.CultureInfo.InvariantCulture);
                }
                catch (Exception exp)
                {
                    result = -1;
                }
            }
            return result;
        }
        /// <summary>
        /// Writes the controls back into the club in place. Each IsChecked.Value read expects the
        /// checkbox to hold true or false, not null.
        /// </summary>
        private void GetData(PropagationClub propagationClub)
        {
            bool linkToWind = LinkToWindDirectionCheckBox.IsChecked.Value;
            propagationClub.LinkToWind = linkToWind;

            //complete circle
            bool diplayCircleLogial = ShowAsCircleCheckBox.IsChecked.Value;
            propagationClub.CompleteCircle = diplayCircleLogial;
            //wind direction
            propagationClub.AngleDirection = GetWindDirection();

            // The typed aperture is applied only when the full-circle box is unchecked, and then
            // every part gets the same value, so a full circle keeps the parts' previous
            // apertures.
            if (diplayCircleLogial == false)
            {
                //parse input text
                for (int i = 0; i < propagationClub.Parts.Count; ++i)
                {
                    propagationClub.Parts[i].AngleAperture = ConvertDegreeToNumeric(AngelComboBox.Text);
                }
            }

            //Radao
            for (int i = 0; i < propagationClub.Parts.Count; ++i)
            {
                double val;
                // Parses like ParseToNumeric (comma or dot, invariant culture). The danger radius
                // becomes every part's InnerRadius, and text that does not parse leaves them all unchanged.
                if (Double.TryParse(edtRadiusDanger.Text.Replace(",", "."), System.Globalization.NumberStyles.Float, System.Globalization.CultureInfo.InvariantCulture, out val))
                {
                    propagationClub.Parts[i].InnerRadius = val;
                }
            }
            // Only Parts[0] carries the explosion flag that is read and written here.
            propagationClub.Parts[0].Enabled = ShowExplosionCheckBox.IsChecked.Value;

            double val_distance;




            // Each distance is written only if its text parses; otherwise that part keeps the
            // distance it had.
            if (Double.TryParse(edtRadiusExplosion.Text.Replace(",", "."), System.Globalization.NumberStyles.Float, System.Globalization.CultureInfo.InvariantCulture, out val_distance))
            {
                propagationClub.Parts[(int)PropagationPart.PropagationExplosion].Distance = val_distance;
            }
            if (Double.TryParse(edtRadiusInner.Text.Replace(",", "."), System.Globalization.NumberStyles.Float, System.Globalization.CultureInfo.InvariantCulture, out val_distance))
            {
                propagationClub.Parts[(int)PropagationPart.PropagationHigh].Distance = val_distance;
            }
            if (Double.TryParse(edtRadiusMiddle.Text.Replace(",", "."), System.Globalization.NumberStyles.Float, System.Globalization.CultureInfo.InvariantCulture, out val_distance))
            {
                propagationClub.Parts[(int)PropagationPart.PropagationMedium].Distance = val_distance;
            }
            if (Double.TryParse(edtRadiusOuter.Text.Replace(",", "."), System.Globalization.NumberStyles.Float, System.Globalization.CultureInfo.InvariantCulture, out val_distance))
            {
                propagationClub.Parts[(int)PropagationPart.PropagationLow].Distance = val_distance;
            }

        }
        #endregion

        private void WindDirectionComboBox_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {

        }
        #region Activating buttons
        private void WindDirectionComboBox_TextChanged(object sender, RoutedEventArgs e)
        {
            UpdateButton();
        }

        /// <summary>
        /// Recomputes the OK state from the current text of every field. It is called after
        /// wind-direction text edits, radius edits, explosion toggling and compass clicks, and it
        /// also moves the needle to the typed direction.
        /// </summary>
        private void UpdateButton()
        {
            


            //update needle
            double angle = GetWindDirection();
            PropagationClubCompassRoseNeedle.Value = angle;
            //activate Accept button
            //accept if Angle is valid
            double angleAperture = ConvertDegreeToNumeric(AngelComboBox.Text);
            // Apertures are valid from just above 0 up to 180, e.g. 180 passes and 0 or 190 fail.
            // An unparseable aperture gives -1 and fails.
            bool anglelOk = angleAperture > 0 && angleAperture <= 180;

            bool radiusOk = true;
            bool enableRadiusNumeric = ShowAsCircleCheckBox.IsChecked.Value;

            double dangerRadius = ParseToNumeric(edtRadiusDanger.Text);
            double innerRadius = ParseToNumeric(edtRadiusInner.Text);
            double middleRadius = ParseToNumeric(edtRadiusMiddle.Text);
            double outerRadius = ParseToNumeric(edtRadiusOuter.Text);
            double explosionRadius = ParseToNumeric(edtRadiusExplosion.Text);

            // The radii have to rise in order, e.g. danger 10, inner 50, middle 100 and outer 200
            // pass. An inner radius of 0, a danger radius above the inner one, or any field that
            // does not parse (which makes it -1) fails.
            radiusOk = innerRadius > 0
                        && dangerRadius >= 0 && dangerRadius <= innerRadius
                        && innerRadius <= middleRadius
                        && middleRadius <= outerRadius
                        ;
            // When the full-circle box is checked, the aperture check is skipped, so an invalid
            // aperture does not block OK.
            OKButton.IsEnabled = (anglelOk || enableRadiusNumeric) && radiusOk;

            if (OKButton.IsEnabled)
            {
                // With the explosion part shown, its radius also has to exceed the danger radius,
                // e.g. 8 against a danger radius of 10 disables OK. It is not compared with the
                // other radii.
                if (ShowExplosionCheckBox.IsChecked.Value)
                    OKButton.IsEnabled = (explosionRadius > dangerRadius);
            }
        }
        /// <summary>
        /// Runs the same validation as the other field handlers.
        /// </summary>
        private void edtRadius_SelectionChanged(object sender, RoutedEventArgs e)
        {

            UpdateButton();

        }
        #endregion

        /// <summary>
        /// The explosion radius can be edited only while the explosion part is shown, and the OK
        /// state is checked again because the explosion rule depends on this flag.
        /// </summary>
        private void ShowExplosionCheckBox_Checked(object sender, RoutedEventArgs e)
        {
            edtRadiusExplosion.IsEnabled = ShowExplosionCheckBox.IsChecked.Value;
            UpdateButton();
        }

        /// <summary>
        /// Turns a click on the compass into a direction: it takes the angle from the grid's center
        /// to the click point, shifts it by 90 degrees so 0 points up (north), shows it on the
        /// needle and writes it to the combo as whole degrees.
        /// </summary>
        private void CircularScale_MouseDown(object sender, MouseButtonEventArgs e)
        {
            Point center = new Point(CircularScaleGrid.ActualWidth / 2.0, CircularScaleGrid.ActualHeight / 2.0);
            Point point = e.GetPosition(CircularScaleGrid);
            double angle = _propagationClubVM.AngleBetween(center, point);

            //make angle up from north and clockwise
            angle += 90;
            // A single subtraction wraps the shifted value, e.g. 350 + 90 = 440 becomes 80.
            if (angle >= 360)
                angle -= 360;


            //update needle
            PropagationClubCompassRoseNeedle.Value = angle;
            //update combobox
            WindDirectionComboBox.Text = string.Format("{0:F0}", angle);
            //activate accept button

            UpdateButton();
        }
        #region Direction methods
        /// <summary>
        /// While linked, the direction cannot be typed. A selected wind other than -1 is shown,
        /// unless it equals Wind.WINDSTILL, in which case the field is left as it is. With no
        /// selected wind, the club's stored direction is shown, but only if the club was not
        /// already linked.
        /// </summary>
        private void LinkToWindDirectionCheckBox_Checked(object sender, RoutedEventArgs e)
        {
            WindDirectionComboBox.IsEnabled = false;
            double windDirection = _propagationClubVM.GetSelectedWindDirection();
            if (windDirection != -1)
            {
                if (windDirection == Wind.WINDSTILL)
                    return;
                SetWindDirection(windDirection);
                return;
            }
            if (!_propagationClub.LinkToWind)
            {
                double angleDirection = _propagationClub.AngleDirection;
                SetWindDirection(angleDirection);
            }
        }
        /// <summary>
        /// When linking is removed, typing is allowed again. A club that was not linked gets its
        /// stored direction back, and a club that was linked starts from 0.
        /// </summary>
        private void LinkToWindDirectionCheckBox_Unchecked(object sender, RoutedEventArgs e)
        {
            WindDirectionComboBox.IsEnabled = true;
            if (!_propagationClub.LinkToWind)
            {
                double angleDirection = _propagationClub.AngleDirection;
                SetWindDirection(angleDirection);
                return;
            }
            SetWindDirection(0);
        }
        /// <summary>
        /// Wraps the angle below 360 using its one-decimal rounding, e.g. 725.04 becomes 365.0 and
        /// then 5.0. Then it shows either the matching combo item or the value rounded to one
        /// decimal.
        /// </summary>
        private void SetWindDirection(double angleDirection)
        {
            while (Math.Round(angleDirection, 1) >= 360)
                angleDirection = Math.Round(angleDirection, 1) - 360;

            // An angle that was already below 360 is looked up unrounded, so a value like 90.04
            // does not match an item of 90 and is shown as text.
            int directionIndex = WindDirectionComboBox.Items.IndexOf(angleDirection);
            if (directionIndex == -1)
            {
                WindDirectionComboBox.Text = Math.Round(angleDirection, 1).ToString();
            }
            else
            {
                WindDirectionComboBox.Text = WindDirectionComboBox.Items[directionIndex].ToString();
            }
        }
        #endregion
    }
}
