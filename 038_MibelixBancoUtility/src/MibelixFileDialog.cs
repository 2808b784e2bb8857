/*
 * Shows the Win32 save and open file dialogs and reports the chosen path through ref parameters.
 * Both methods work out the starting folder and suggested file name from an optional start file,
 * falling back to a default folder, then show the dialog modally. The chosen path or paths are
 * written back only when the user confirms.
 */
using Microsoft.Win32;
using System;
using System.IO;
using System.Windows;
using System.Windows.Controls;

namespace Mibelix.Banco.Utility
{
    public static class MibelixFileDialog
    {
        /// <summary>
        /// Filename is written only on confirmation, so after a cancel it keeps whatever the caller
        /// passed in; the return value tells the two cases apart.
        /// </summary>
        public static bool SaveFileDialog(string StartFile, string DefaultName, string Extension, string Filter, string DefaultInitialDir, ref string Filename, bool Overwrite = true, bool ValidateNames = true)
        {
            SaveFileDialog dlg = new SaveFileDialog();
            dlg.DefaultExt = Extension; // Default file extension
            dlg.Filter = Filter; // Filter files by extension
            dlg.OverwritePrompt = Overwrite;
            dlg.ValidateNames = ValidateNames;

            if (!string.IsNullOrEmpty(StartFile))
            {
                string dir = "";
                bool badPath = false;
                try
                {
                    // A root path such as "C:\\" makes GetDirectoryName return null, so TrimEnd
                    // throws and the catch below handles that case too.
                    dir = Path.GetDirectoryName(StartFile).TrimEnd('\\');
                }
                catch
                {
                    // Path.GetDirectoryName throws on illegal path characters, so the fallback is
                    // the roaming AppData folder. It becomes the initial folder when it exists.
                    badPath = true;
                    dir = System.Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData);
                }
                if (!Directory.Exists(dir))
                    dlg.InitialDirectory = Path.GetDirectoryName(DefaultInitialDir);
                else if (badPath)
                    dlg.InitialDirectory = dir;
                else
                {
                    // A start file with "..\\" segments is resolved against the process's current
                    // directory, so the result depends on where the process was started rather
                    // than on the application's own folder.
                    if (StartFile.IndexOf("..\\") > -1)
                    {
                        string full = Path.Combine(Directory.GetCurrentDirectory(), StartFile.Trim());
                        dlg.InitialDirectory = Path.GetFullPath(full);
                    }
                    else
                        dlg.InitialDirectory = Path.GetDirectoryName(StartFile);
                }
                // The start file's name is kept as the suggested name even when its folder was
                // rejected; a start path with illegal characters gets the default name.
                if (badPath)
                    dlg.FileName = DefaultName + Extension;
                else
                    dlg.FileName = Path.GetFileName(StartFile);
            }
            else
                dlg.FileName = DefaultName + Extension;

            bool? result = dlg.ShowDialog();

            // Process save file dialog box results 
            if (result == true)
            {
                Filename = dlg.FileName;
            }

            // This is true only when the user confirmed the dialog; a cancel returns false.
            return result.Value;
        }

        /// <summary>
        /// Single and multiple selection write to different ref outputs, so callers must read
        /// FileNames when MultiSelect is true and Filename otherwise.
        /// </summary>
        public static bool OpenFileDialog(string StartFile, string DefaultName, string Extension, string Filter, string DefaultInitialDir, ref string Filename, ref string[] FileNames, bool MultiSelect = false)
        {
            OpenFileDialog dlg = new OpenFileDialog();
            
            dlg.DefaultExt = Extension; // Default file extension
            dlg.Filter = Filter; // Filter files by extension
            dlg.Multiselect = MultiSelect;

            if (!string.IsNullOrEmpty(StartFile))
            {
                string dir = "";
                bool badPath = false;
                try
                {
                    dir = Path.GetDirectoryName(StartFile).TrimEnd('\\');
                }
                catch
                {
                    badPath = true;
                    dir = System.Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData);
                }
                if (!Directory.Exists(dir))
                    dlg.InitialDirectory = Path.GetDirectoryName(DefaultInitialDir);
                else if (badPath)
                    dlg.InitialDirectory = dir;
                else
                {
                    if (StartFile.IndexOf("..\\") > -1)
                    {
                        string full = Path.Combine(Directory.GetCurrentDirectory(), StartFile.Trim());
                        dlg.InitialDirectory = Path.GetFullPath(full);
                    }
                    else
                        dlg.InitialDirectory = Path.GetDirectoryName(StartFile);
                }
                
                if (badPath)
                    dlg.FileName = DefaultName + Extension;
                else
                    dlg.FileName = Path.GetFileName(StartFile);
            }
            else
                dlg.FileName = DefaultName + Extension;

            bool? result = dlg.ShowDialog();

            // Process open file dialog box results 
            if (result == true)
            {
                // Only the output matching the selection mode is written, so the other ref
                // argument keeps its incoming value.
                if (MultiSelect)
                    FileNames = dlg.FileNames;
                else
                    Filename = dlg.FileName;
            }

            return result.Value;
        }

    }
}
