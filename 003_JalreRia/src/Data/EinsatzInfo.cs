/*
 * Top-level operation record with a name, a start stored as a string and the section tree as
 * DamageAccount nodes, which is null until assigned.
 */
using System.Runtime.CompilerServices;
using System.Windows;
using System.Collections.ObjectModel;
using Wpf = System.Windows.Controls;

namespace JalreRia.Data
{
    public class EinsatzInfo
    {
        //Collection für Abschnitte
        public ObservableCollection<DamageAccount> Abschnitte { get; set; }

        //Property Einsatz
        public string Einsatz { get; set; }

        //Property Beginn
        public string Beginn { get; set; }
    }
}
