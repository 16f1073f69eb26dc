/*
 * Holds the contact details of a section leader as plain string properties: name, radio call sign
 * and seven communication channels. Category and DisplayName attributes from System.ComponentModel
 * group them under the headings "1." and "2." for editors that read these attributes. The
 * constructor calls ResetDetail, which clears only the two leader fields.
 */
using System;
using System.ComponentModel;
using System.Runtime.CompilerServices;
using NLog;

namespace JalreRia.Data
{
    [Serializable]
    public class AbschnittDetail
    {
        private static Logger _logger = LogManager.GetCurrentClassLogger();

        //Property Leiter
        [Category("1. Leiter / Führer")]
        [DisplayName("a. Name, Dienstgrad")]
        public string Leiter { get; set; }

        //Property Funkrufname
        [Category("1. Leiter / Führer")]
        [DisplayName("b. Funkrufname")]
        public string Funkrufname { get; set; }

        //Property Tmo4m
        [Category("2. Kommunikation")]
        [DisplayName("a. TMO / 4m")]
        public string Tmo4m { get; set; }

        //Property Dmo2m
        [Category("2. Kommunikation")]
        [DisplayName("b. DMO / 2m")]
        public string Dmo2m { get; set; }

        //Property Telefon
        [Category("2. Kommunikation")]
        [DisplayName("c. Tel.")]
        public string Telefon { get; set; }

        //Property Fax
        [Category("2. Kommunikation")]
        [DisplayName("d. Fax")]
        public string Fax { get; set; }

        //Property MobilTelefon
        [Category("2. Kommunikation")]
        [DisplayName("e. Mobiltelefon")]
        public string MobilTelefon { get; set; }

        //Property SatTelefon
        [Category("2. Kommunikation")]
        [DisplayName("f. SAT-Telefon")]
        public string SatTelefon { get; set; }

        //Property Email
        [Category("2. Kommunikation")]
        [DisplayName("g. E-Mail")]
        public string Email { get; set; }


        public AbschnittDetail()
        {
            // A new instance and a reset instance start from the same state.
            ResetDetail();
        }

        /// <summary>
        /// Only Leiter and Funkrufname are set to null. The seven communication properties are not
        /// touched, so on a filled instance they keep their values after a reset.
        /// </summary>
        public void ResetDetail()
        {
            Leiter = null;
            Funkrufname = null;

        }

    }
}
