/*
 * Folder node in the tactical symbol tree; its child list starts empty, so callers can add items
 * without a null check.
 */
using System.Collections.Generic;
using JalreRia.Models;

namespace JalreRia.Models.TacticalSymbol
{
    class TacticalSymbolDirectoryItem : TacticalSymbolItem
    {
        public List<TacticalSymbolItem> TacticSymbolItems { get; set; }
        public TacticalSymbolDirectoryItem()
        {
            TacticSymbolItems = new List<TacticalSymbolItem>();
        }
    }
}
