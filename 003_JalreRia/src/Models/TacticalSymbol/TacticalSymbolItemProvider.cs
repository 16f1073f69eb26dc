/*
 * Builds a tree of tactical symbol items by walking a folder recursively. Each subfolder becomes a
 * directory item whose children come from a recursive GetItems call, and each non-.txt file
 * becomes a file item. Display names come from the category dictionary and from the dictionary
 * GraphicsUtil.GetSymbolNameDict returns, falling back to the raw folder or file name.
 */
using System.Collections.Generic;
using System.IO;
using JalreRia.Helpers;

namespace JalreRia.Models.TacticalSymbol
{
    class TacticalSymbolItemProvider
    {
        /// <summary>
        /// Maps a folder's name, not its path, to a display name, so folders with the same name at
        /// any depth get the same label; it may be null.
        /// </summary>
        private Dictionary<string, string> _categoryNameDic;

        public TacticalSymbolItemProvider(Dictionary<string, string> categoryNameDic)
        {
            _categoryNameDic = categoryNameDic;
        }

        public List<TacticalSymbolItem> GetItems(string path)
        {
            List<TacticalSymbolItem> tacticSymbolItems = new List<TacticalSymbolItem>();

            DirectoryInfo directoryInfo = new DirectoryInfo(path);

            // Subfolders are added before files, so in each list all directory items come before
            // the file items.
            foreach (var directoryItem in directoryInfo.GetDirectories())
            {
                string sectionString = directoryItem.Name;

                if (_categoryNameDic != null && _categoryNameDic.ContainsKey(directoryItem.Name))
                {
                    _categoryNameDic.TryGetValue(directoryItem.Name, out sectionString);
                }

                var tacticalSymbolDirectory = new TacticalSymbolDirectoryItem() { 
                    Name = sectionString,
                    Path = directoryItem.FullName,
                    TacticSymbolItems = GetItems(directoryItem.FullName)
                };

                tacticSymbolItems.Add(tacticalSymbolDirectory);
            }

            var symbolNameDict = GraphicsUtil.GetSymbolNameDict(path);

            foreach (var fileItem in directoryInfo.GetFiles())
            {
                // The comparison is exact and case-sensitive, so only files whose extension is
                // lowercase .txt are skipped.
                if (fileItem.Extension == ".txt")
                {
                    continue;
                }
                
                string symbolString = fileItem.Name;

                if (symbolNameDict != null && symbolNameDict.ContainsKey(fileItem.Name))
                {
                    symbolNameDict.TryGetValue(fileItem.Name, out symbolString);
                }

                var tacticalSymbolFile = new TacticalSymbolFileItem() {
                    Name = symbolString,
                    Path = fileItem.FullName,
                    ImageUri = fileItem.FullName
                };

                tacticSymbolItems.Add(tacticalSymbolFile);
            }

            return tacticSymbolItems;
        }
    }
}
