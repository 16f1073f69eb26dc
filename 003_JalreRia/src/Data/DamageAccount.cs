/*
 * Tree node for an operation and its sections, derived from TreeViewItemBase. It holds level,
 * command post, start, leader, task, call sign and communication fields as plain strings. Each
 * node can carry a collection of units and a collection of child nodes of the same type in
 * Abschnitte, which builds a recursive hierarchy. The constructor sets nothing, so both
 * collections stay null until a caller assigns them.
 */
using System.Collections.ObjectModel;
using System.Runtime.CompilerServices;
using System.Windows;
using Wpf = System.Windows.Controls;

namespace JalreRia.Data
{
    /// <summary>
    /// The setters in this class only assign their backing field and raise no events of their own.
    /// </summary>
    public class DamageAccount : TreeViewItemBase
    {
        //Property Name
        public string Name { get; set; }

        //Property _ebene
        private string _ebene;
        public string Ebene
        {
            get { return _ebene; }
            set
            {
                _ebene = value;
            }
        }

        //Property _befehlsstelle
        private string _befehlsstelle;
        public string Befehlsstelle
        {
            get { return _befehlsstelle; }
            set
            {
                _befehlsstelle = value;
            }
        }

        //Property _einsatzbeginn
        private string _einsatzbeginn;
        /// <summary>
        /// The start is kept as a string rather than a date, so no parsing or format check happens
        /// here.
        /// </summary>
        public string Einsatzbeginn
        {
            get { return _einsatzbeginn; }
            set
            {
                _einsatzbeginn = value;
            }
        }

        //Property _leiter
        private string _leiter;
        public string Leiter
        {
            get { return _leiter; }
            set
            {
                _leiter = value;
            }
        }

        //Property _auftrag
        private string _auftrag;
        public string Auftrag
        {
            get { return _auftrag; }
            set
            {
                _auftrag = value;
            }
        }

        //Property _funkrufname
        private string _funkrufname;
        public string Funkrufname
        {
            get { return _funkrufname; }
            set
            {
                _funkrufname = value;
            }
        }

        //Property _tMO4m
        private string _tMO4m;
        /// <summary>
        /// These are named TMO4m, DMO2m and EMail, while AbschnittDetail uses Tmo4m, Dmo2m and
        /// Email. Copying between the two classes by property name will not match these three.
        /// </summary>
        public string TMO4m
        {
            get { return _tMO4m; }
            set
            {
                _tMO4m = value;
            }
        }

        //Property _dMO2m
        private string _dMO2m;
        public string DMO2m
        {
            get { return _dMO2m; }
            set
            {
                _dMO2m = value;
            }
        }

        //Property _telefon
        private string _telefon;
        public string Telefon
        {
            get { return _telefon; }
            set
            {
                _telefon = value;
            }
        }

        //Property _fax
        private string _fax;
        public string Fax
        {
            get { return _fax; }
            set
            {
                _fax = value;
            }
        }

        //Property _mobilTelefon
        private string _mobilTelefon;
        public string MobilTelefon
        {
            get { return _mobilTelefon; }
            set
            {
                _mobilTelefon = value;
            }
        }

        //Property _satTelefon
        private string _satTelefon;
        public string SatTelefon
        {
            get { return _satTelefon; }
            set
            {
                _satTelefon = value;
            }
        }

        //Property _eMail
        private string _eMail;
        public string EMail
        {
            get { return _eMail; }
            set
            {
                _eMail = value;
            }
        }

        //Property IsEinsatzName
        public bool IsEinsatzName { get; set; }

        //Property _imageSource
        private string _imageSource;
        /// <summary>
        /// The public name EAImageSource differs from its backing field _imageSource. The string is
        /// stored as given.
        /// </summary>
        public string EAImageSource
        {
            get { return _imageSource; }
            set
            {
                _imageSource = value;
            }
        }

        //Property DamageAccountUnits
        public ObservableCollection<DamageAccountUnit> DamageAccountUnits { get; set; }

        //Property Abschnitte
        public ObservableCollection<DamageAccount> Abschnitte { get; set; }

        /// <summary>
        /// Code that walks DamageAccountUnits or Abschnitte must check for null or assign the
        /// collections first.
        /// </summary>
        public DamageAccount()
        {

        }
    }
}
