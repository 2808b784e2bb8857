/*
 * Startup window that locates the folder holding the comm DLL, registers an assembly resolver for
 * it and only then initialises Global. When no folder is found, it schedules its own closing. On
 * Loaded it asks the server for existing consent and, if there is any, replaces itself with the
 * matching "already present" window. Otherwise the user picks own or third-party accounts with
 * radio buttons. Each path hides this window, shows the next one modally and then closes this
 * window.
 */
#region Using-Direktiven

using System;
using System.IO;
using System.Reflection;
using System.Windows;
using System.Windows.Input;
using MessageBox = System.Windows.MessageBox;

using Microsoft.Win32;



using Mibelix.Banco.Comm;
using Mibelix.Banco.Option;
using Mibelix;

#endregion Using-Direktiven

namespace TorreDor
{
    /// <summary>
    /// Interaktionslogik für MainWindow.xaml
    /// </summary>
    public partial class MainWindow : Window
    {
        #region Felder
        /// <summary>
        /// Install folder with a trailing backslash; it stays empty when the DLL lies beside the
        /// program, and then the resolver builds bare file names.
        /// </summary>
        private string mBanCoPath = "";
        #endregion Felder

        /// <summary>
        /// Constructor
        /// </summary>
        public MainWindow()
        {
            try
            {
                InitializeComponent();
                // CheckPath must run before Global.Init, because Init creates MibelixComm. That
                // assembly resolves through the handler registered in CheckPath, which depends on
                // mBanCoPath.
                if (CheckPath())
                {
                    Global.Init();
                }
                else
                {
                    // Close is queued on the dispatcher instead of being called directly, so it
                    // runs after the constructor has finished.
                    Dispatcher.BeginInvoke(new Action(Close));
                }

            }
            catch (Exception ex)
            {
                // On an exception the message is shown and the window stays open.
                MessageBox.Show(ex.Message, "TorreDor");
            }

        }

        /// <summary>
        /// Auffinden der benötigten DLL
        /// </summary>
        /// <returns>bool Erfolg</returns>
        private bool CheckPath()
        {
            try
            {
                AppDomain currentDomain = AppDomain.CurrentDomain;
                // The handler is registered before anything touches an Mibelix type. Otherwise
                // loading those assemblies fails outside the BanCo folder.
                currentDomain.AssemblyResolve += new ResolveEventHandler(currentDomain_AssemblyResolve);
                String currentDir = AppDomain.CurrentDomain.BaseDirectory;
                // A DLL beside the program ends the search without reading the registry.
                string fwdll = currentDir + "MibelixComm10.dll";
                if (File.Exists(fwdll))
                    return true;
                // A missing key or a missing Path value under the current user's hive counts as
                // not installed.
                RegistryKey key = Registry.CurrentUser.OpenSubKey("SOFTWARE\\MIBELIX AG\\MIBELIX-BanCo10");
                if (key == null || key.GetValue("Path") == null)
                {
                    MessageBox.Show("MIBELIX-BanCo 10 ist nicht installiert. Die Fernwartung kann deshalb nicht ausgeführt werden.",
                        "Fernwartung");
                    return false;
                }
                string strPath = key.GetValue("Path").ToString();
                // An empty Path value falls back to the program's own folder.
                if (string.IsNullOrEmpty(strPath))
                {
                    strPath = AppDomain.CurrentDomain.BaseDirectory;
                }
                // Example: "D:\Prog" becomes "D:\Prog\", so the later "+ file name" joins give
                // valid paths.
                if (!strPath.EndsWith(@"\"))
                    strPath += @"\";
                if (Directory.Exists(strPath))
                {
                    mBanCoPath = strPath;
                    // Also makes the install folder the process's current directory, so relative
                    // paths resolve there from now on.
                    Directory.SetCurrentDirectory(mBanCoPath);
                    return true;
                }
                MessageBox.Show("MIBELIX-BanCo 10 ist nicht installiert. Die Fernwartung kann deshalb nicht ausgeführt werden.",
                    "Fernwartung");
                return false;
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.ToString(), "CheckPath",
                MessageBoxButton.OK, MessageBoxImage.Error);
                return false;
            }
        }

        /// <summary>
        /// Auffinden der benötigten DLL
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="args"></param>
        /// <returns></returns>
        private Assembly currentDomain_AssemblyResolve(object sender, ResolveEventArgs args)
        {
            string strFile = "";
            Assembly myCurrentAssembly = null;
            // Returning null tells the runtime that this handler does not supply the assembly, so
            // resource lookups for the comm DLL are not redirected.
            if (args.Name.StartsWith("MibelixComm10.resource"))
                return null;
            if (args.Name.StartsWith("MibelixComm"))
            {
                strFile = mBanCoPath + "MibelixComm10.dll";
            }
            else
                strFile = mBanCoPath + args.Name.Substring(0, args.Name.IndexOf(",")) + ".dll";
            // Assembly.LoadFrom throws if the file does not exist, so the failure surfaces at the
            // code that needed the assembly.
            myCurrentAssembly = Assembly.LoadFrom(strFile);
            return myCurrentAssembly;
        }

        /// <summary>
        /// Wähle das Formular für eigene Konten
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void rbEigene_Checked(object sender, RoutedEventArgs e)
        {
            // Hidden while the modal dialog is open; closed once the dialog returns.
            Hide();
            Eigene e2 = new Eigene();
            e2.ShowDialog();
            Close();
        }
        /// <summary>
        /// Wähle das Formular für fremde Konten
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void rbFremde_Checked(object sender, RoutedEventArgs e)
        {
            Hide();
            Fremde e2 = new Fremde();
            e2.ShowDialog();
            Close();
        }
        /// <summary>
        /// Wähle das Formular, wenn bereits eine Zustimmung vorliegt
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            try
            {
                // False for non-customers, for a missing consent or for a failed query; this
                // window then stays open so the user can choose.
                if (Global.SendCommDSGCheck())
                {
                    // When consent exists for both kinds of account, the own-accounts window wins.
                    if (Global.EigeneKonten)
                    {
                        Hide();
                        EigeneVorhanden ev = new EigeneVorhanden();
                        ev.ShowDialog();
                        Close();
                    }
                    else
                    {
                        Hide();
                        FremdeVorhanden fv = new FremdeVorhanden();
                        fv.ShowDialog();
                        Close();

                    }
                }

            } 
            catch (Exception ex)
            {
                // Any failure here, including the rethrow from SendCommDSGCheck, still leads to an
                // attempt to start the maintenance program.
                MessageBox.Show(ex.Message, "TorreDor Load");
                Global.StartFernwartung();
            }

        }

        /// <summary>
        /// Tastenbehandlung
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void Window_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            // Only Escape is handled here; it closes the window without opening any form.
            if (e.Key == Key.Escape)
            {
                Close();
            }
        }

    }
}
