/*
 * Leaf node for one symbol image file, adding nothing to its base.
 */
using JalreRia.Models;

namespace JalreRia.Models.TacticalSymbol
{    
    class TacticalSymbolFileItem : TacticalSymbolItem
    {
        public TacticalSymbolFileItem()
        {
        }

    }
}
