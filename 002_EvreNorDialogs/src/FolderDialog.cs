/*
 * Lets the user pick an existing folder in the WinForms folder browser, opening at the given path
 * or, when that is blank, at the application's base directory.
 */
using System;
using System.Windows.Forms;

namespace EvreNor.Dialogs
{
    public class FolderDialog
    {
        public FolderDialog()
        {
        }

        public string GetFolder(string sPath)
        {
            string sFolder = sPath;
            FolderBrowserDialog dlg = new FolderBrowserDialog();
            dlg.ShowNewFolderButton = false;
            if (!String.IsNullOrWhiteSpace(sPath))
            {
                dlg.SelectedPath = sPath;
            }
            else
            {
                dlg.SelectedPath = AppDomain.CurrentDomain.BaseDirectory;
            }
            // If the user cancels or closes the dialog, the original sPath is returned, which may
            // be null or blank.
            if (dlg.ShowDialog() == DialogResult.OK)
            {
                sFolder = dlg.SelectedPath;
            }
            return sFolder;
        }
    }
}
