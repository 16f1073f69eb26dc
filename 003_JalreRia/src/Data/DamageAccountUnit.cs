/*
 * Serializable record of one unit: a name, an image source string, four strength values, a total
 * and a text form. The total and the text are stored independently of the four parts, so the
 * caller keeps them consistent. Doubles start at 0.0 and strings at null.
 */
using System;
using System.Runtime.CompilerServices;
using System.Xaml;

namespace JalreRia.Data
{
    /// <summary>
    /// Every field is a string or a double, and both types are themselves serializable, so the
    /// attribute covers the whole object.
    /// </summary>
    [Serializable]
    public class DamageAccountUnit
    {
        //Property _einheit
        private string _einheit;
        public string Einheit
        {
            get { return _einheit; }
            set
            {
                _einheit = value;
            }
        }

        //Property _einheitImageSource
        private string _einheitImageSource;
        public string EinheitImageSource
        {
            get { return _einheitImageSource; }
            set
            {
                _einheitImageSource = value;
            }
        }

        //Property _einsatzStaeke1
        private double _einsatzStaeke1;
        /// <summary>
        /// The four strengths are separate doubles with no range check, so negative or NaN values
        /// are stored as given.
        /// </summary>
        public double EinsatzStaeke1
        {
            get { return _einsatzStaeke1; }
            set
            {
                _einsatzStaeke1 = value;
            }
        }

        //Property _einsatzStaeke2
        private double _einsatzStaeke2;
        public double EinsatzStaeke2
        {
            get { return _einsatzStaeke2; }
            set
            {
                _einsatzStaeke2 = value;
            }
        }

        //Property _einsatzStaeke3
        private double _einsatzStaeke3;
        public double EinsatzStaeke3
        {
            get { return _einsatzStaeke3; }
            set
            {
                _einsatzStaeke3 = value;
            }
        }

        //Property _einsatzStaeke4
        private double _einsatzStaeke4;
        public double EinsatzStaeke4
        {
            get { return _einsatzStaeke4; }
            set
            {
                _einsatzStaeke4 = value;
            }
        }

        //Property _einsatzStaekeGesamt
        private double _einsatzStaekeGesamt;
        /// <summary>
        /// This total is not derived. With parts 1, 2, 6 and 9 it stays 0.0 until the caller sets
        /// it to 18.
        /// </summary>
        public double EinsatzStaekeGesamt
        {
            get { return _einsatzStaekeGesamt; }
            set
            {
                _einsatzStaekeGesamt = value;
            }
        }

        //Property _einsatzStaekeText
        private string _einsatzStaekeText;
        /// <summary>
        /// This text is not updated when the numeric values change.
        /// </summary>
        public string EinsatzStaekeText
        {
            get { return _einsatzStaekeText; }
            set
            {
                _einsatzStaekeText = value;
            }
        }
    }
}
