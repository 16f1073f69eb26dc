using System;
using EvreNor.Dialogs;

namespace EvreNor.Dialogs.Example
{
    /// <summary>
    /// Opens the folder dialog at the folder given as first argument and prints the folder that comes back.
    /// </summary>
    public static class Program
    {
        [STAThread]
        public static void Main(string[] args)
        {
            Console.WriteLine(new FolderDialog().GetFolder(args.Length > 0 ? args[0] : null));
        }
    }
}
