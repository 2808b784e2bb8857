/*
 * Converts the user data and settings of an earlier installation into the current version 10
 * layout, driven from a WPF window. The constructor builds BanCoNeu, the conversion target, from
 * the current settings. It then fills the version combo box with earlier installations found
 * through registry keys and per-version paths.ini files, with USB entries and a USB placeholder
 * added as well. Clicking Start passes the selected entry to DoConvert. DoConvert creates a fresh
 * user database from a template and handles each old user row in turn: it copies or renames the
 * user's database, converts or copies the options file, and writes a matching new row. After the
 * users, it copies rates, bank parameters, keys, license and layout files. Progress is written
 * through Out, which feeds both the text box and Log.
 */
#region Using Directives

using Mibelix;
using Mibelix.Banco.Option;
using ConvertTo7;
using Microsoft.Win32;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Windows;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using System.Windows.Threading;
using Banco = Mibelix.Banco;

#endregion

namespace ConvertTo
{
    public partial class MainWindow : Window
    {
        /// <summary>
        /// Rates database names for source versions 7, 8 and 9. ConvertKurse copies the one
        /// matching the source version to Kurse.ai10 in the new AllUser folder.
        /// </summary>
        private const string KURSE_DB_7 = "Kurse.ai7";
        private const string KURSE_DB_8 = "Kurse.ai8";
        private const string KURSE_DB_9 = "Kurse.ai9";

        /// <summary>
        /// Target installation. GetBanCoPaths(10) fills it in the constructor, cmdPfade_Click may
        /// change its user folders, and DoConvert writes every output file below its CurUser,
        /// AllUser and FixDaten paths.
        /// </summary>
        BanCoTyp BanCoNeu;
        /// <summary>
        /// Describes one installation. It is a struct boxed into cboVersion.Items, so casting
        /// SelectedItem yields a copy, and changes to that copy must be stored back into the list
        /// to take effect.
        /// </summary>
        struct BanCoTyp
        {
            /// <summary>
            /// Major version number. The USB placeholder uses 0 until a folder has been chosen and
            /// CheckUSB7 or CheckUSBAb8 has set the real number.
            /// </summary>
            public int Version;
            /// <summary>
            /// Root folder with a trailing backslash. Relative database, ini and export paths of
            /// this installation are resolved against it.
            /// </summary>
            public string RootPath;
            /// <summary>
            /// Full path of the user database whose UserDaten table lists every user with database
            /// path, options file, active flag and user type.
            /// </summary>
            public string UserDat;
            /// <summary>
            /// Per-user settings folder. When GetSettings fills it, it always ends with a
            /// backslash, because file names such as Remind.dat are appended to it directly.
            /// </summary>
            public string CurUser;
            public string AllUser;
            /// <summary>
            /// Folder with fixed data. For the target it must hold the templates Userdat10.new and
            /// Options.aop10, which DoConvert and ConvertIniDatei copy.
            /// </summary>
            public string FixDaten;
            /// <summary>
            /// License file path, copied by ConvertLicenseFile only when the source version is 8 or
            /// higher.
            /// </summary>
            public string LizFile;
            /// <summary>
            /// Marks an installation on a stick. Such entries show the USB path panel and must have
            /// an existing RootPath before converting.
            /// </summary>
            public Boolean IsUSBVersion { get; set; }
            /// <summary>
            /// Marks the version 10 installation on this PC, which is offered as a source only when
            /// running as the USB build.
            /// </summary>
            public Boolean IsLocalVersion { get; set; }

            /// <summary>
            /// Display text of the combo box entry. A USB entry with Version 0 shows no number, a
            /// local entry adds a local marker, and every other entry shows the product name plus
            /// the version, e.g. 9.
            /// </summary>
            public override string ToString()
            {
                if (IsUSBVersion)
                {
                    if (Version > 0)
                    {
                        return "MIBELIX-BanCo " + Version.ToString() + " USB-Version";
                    }
                    else
                        return "MIBELIX-BanCo USB-Version";
                }
                else if (IsLocalVersion)
                {
                    return "MIBELIX-BanCo " + Version.ToString() + " (lokale Version)";
                }
                else
                    return ("MIBELIX-BanCo " + Version.ToString());
            }
        }


        #region Constructor

        /// <summary>
        /// The order of steps matters: BanCoNeu must be filled before the current directory is
        /// changed, and the list must be complete before it is shown.
        /// </summary>
        public MainWindow(string param)
        {
            // Exceptions that escape later UI event handlers are logged and shown by
            // OnDispatcherUnhandledException instead of ending the process.
            this.Dispatcher.UnhandledException += new DispatcherUnhandledExceptionEventHandler(OnDispatcherUnhandledException);

            InitializeComponent();

            Log.Clear();

            Log.Add("CurrentDir: " + Directory.GetCurrentDirectory());

            // Runs before the registry scan so the local version 10 entry, if any, is placed first
            // in the list. It only adds an entry when running as the USB build.
            GetLocalBanCoPathsForUSB(10);

            // Counts from 10 down to 5. Version 10 fills BanCoNeu rather than adding an item, and
            // older versions are appended in descending order, so the newest earlier installation
            // comes first.
            for (int version = 10; version > 4; version--)
            {
                GetBanCoPaths(version);
            }

            Log.Add("BanCoNeu.RootPath: " + BanCoNeu.RootPath);

            // Depends on GetBanCoPaths(10) having set BanCoNeu.RootPath. Relative file operations
            // that follow resolve against the new installation's root.
            System.IO.Directory.SetCurrentDirectory(BanCoNeu.RootPath);

            Log.Add("CurrentDir: " + Directory.GetCurrentDirectory());

            // Preselects the first entry found so far, which is the newest detected installation
            // or the local entry.
            cboVersion.SelectedIndex = 0;

            //Das USB-Feature immer anbieten, auch wenn keine Vorversion installiert ist
            BanCoTyp banco = new BanCoTyp();
            // Placeholder offered even with nothing installed. With Version 0 and a null RootPath,
            // cmdStart_Click rejects it until btnPfadUSB_Click has stored a chosen folder in it.
            banco.Version = 0;
            banco.IsUSBVersion = true;
            cboVersion.Items.Add(banco);

            Log.Add("Load Image");
            BitmapImage bi = new BitmapImage();
            bi.BeginInit();
            // The banner image URI comes from the settings library, so the window shows whichever
            // image that setting names.
            bi.UriSource = new Uri(Banco.Option.BralaLia.GetSetting(Banco.Option.BralaLia.mibelixSettings.BannerKonvertImage));
            bi.EndInit();

            imgBack.Source = bi;
            imgBack.Stretch = Stretch.Fill;

            Log.Add("Image loaded");

            // The greeting uses the product name from the same settings library.
            lblTitel.Text = "Herzlich Willkommen zu " + Banco.Option.BralaLia.GetSetting(Banco.Option.BralaLia.mibelixSettings.Banco);

            // Default hint for the installed build. The USB branch below replaces it, because
            // there the target folder is fixed on the stick.
            tbPfade.Text = "Bei Bedarf können Sie die Pfade, in denen die Einstellungen von Version " + 10.ToString() + " gespeichert werden, vor der Konvertierung anpassen:";

            // In the USB build the target settings folder cannot be changed, so the path button is
            // hidden and the actual folder is shown instead.
            if (Banco.Option.BralaLia.IsUSBVersion)
            {
                Log.Add("Is USB");
                tbPfade.Text = "Die Einstellungen werden auf dem Stick in folgendem Verzeichnis gespeichert:\n" + BanCoNeu.CurUser;
                cmdPfade.Visibility = Visibility.Hidden;
                lblTitel.Text += " USB-Version";
            }
        }


        #endregion


        #region Events

        /// <summary>
        /// Validates the selected entry and runs the conversion. The window closes only when
        /// DoConvert reports success.
        /// </summary>
        private void cmdStart_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                Log.Add("Start Click");
                // Unboxes a copy of the selected entry. Any cast failure or other exception is
                // shown by the catch below.
                BanCoTyp banco = (BanCoTyp)cboVersion.SelectedItem;
                Log.Add("IsUSBVersion = " + banco.IsUSBVersion);

                if (banco.IsUSBVersion)
                {
                    // A USB entry needs a root path of at least five characters that exists. The
                    // untouched placeholder with a null RootPath stops here with a hint.
                    if (banco.RootPath == null || banco.RootPath.Length < 5 || !Directory.Exists(banco.RootPath))
                    {
                        MessageBox.Show("Bitte wählen Sie einen gültigen Pfad für die USB-Version.", "Konvertierung", MessageBoxButton.OK, MessageBoxImage.Information);
                        return;
                    }
                }

                // Entries with Version 0 or 1 do nothing. Versions 7 and up are converted, and
                // versions 2 to 6 only get instructions to convert through version 7 first.
                if (banco.Version > 1)
                {
                    if (banco.Version >= 7)
                    {
                        if (DoConvert(banco)) Close();
                    }
                    else
                    {
                        MessageBox.Show("Eine Konvertierung aus Version " + banco.Version + " ist leider nicht direkt möglich." + Environment.NewLine + Environment.NewLine +
                            "Bitte installieren Sie MIBELIX-BanCo 7 und starten Sie diese Version als kostenlose Test-Version." + Environment.NewLine +
                            "Sollte der Testzeitraum durch frühere Tests bereits abgelaufen sein, wenden Sie sich bitte an den Support." + Environment.NewLine + Environment.NewLine +
                            "Version 7 bitte komplett starten - inklusive Login in die Datenbank. Dann wird die Datenbank konvertiert." + Environment.NewLine + Environment.NewLine +
                            "Starten Sie dann bitte nochmal die Konvertierung und übernehmen Sie die Daten aus Version 7.", "Konvertierung");
                    }

                }
            }
            catch (Exception ex)
            {
                // Only the exception message is shown, and the window stays open.
                MessageBox.Show(ex.Message);
            }
        }


        #endregion


        #region Start Convert

        /// <summary>
        /// Performs the whole conversion from Old into BanCoNeu and returns true only after every
        /// step. Any exception thrown directly in here is written to the log with its stack trace,
        /// shown as a message, and turned into false, so the window stays open.
        /// </summary>
        private Boolean DoConvert(BanCoTyp Old)
        {
            try
            {
                // Default folder for converted user databases. For example, a CurUser of
                // "E:\\Settings\\" gives "E:\\Settings\\Daten\\".
                string DBPath = BanCoNeu.CurUser + @"Daten\";
                // Disables Start and swaps the option panel for the progress panel, so the Out
                // lines below are visible while the conversion runs.
                cmdStart.IsEnabled = false;
                spMain.Visibility = Visibility.Hidden;
                spProgress.Visibility = Visibility.Visible;

                Out("-------------------------");
                Out("Konvertierung starten");
                Out("Daten konvertieren aus Version " + Old.Version.ToString());

                Out("Alte Daten  CurUser = " + Old.CurUser);
                Out("Alte Daten  AllUser = " + Old.AllUser);
                Out("Neue Daten  CurUser = " + BanCoNeu.CurUser);
                Out("Neue Daten  AllUser = " + BanCoNeu.AllUser);
                // Points the settings library at the new folders before the new user database is
                // opened and options serializers are created.
                Banco.Option.BralaLia.SetSettingPaths(BanCoNeu.AllUser, BanCoNeu.CurUser);

                // An existing target user database is replaced only after the user agrees.
                // Answering No returns false and leaves the file untouched.
                if (File.Exists(BanCoNeu.UserDat))
                {
                    Out("UserDat existiert");
                    if (MessageBox.Show("Die Benutzer-Datenbank\n" + BanCoNeu.UserDat + "\nexistiert bereits.\n\nVermutlich haben Sie bereits konvertiert oder " + Banco.Option.BralaLia.GetSetting(Banco.Option.BralaLia.mibelixSettings.Banco) + " gestartet.\n\nSoll die Datei überschrieben und die Konvertierung fortgesetzt werden?", "Konvertierung", MessageBoxButton.YesNo, MessageBoxImage.Question) == MessageBoxResult.No) return false;
                    File.Delete(BanCoNeu.UserDat);
                    Out("  neu konvertieren");
                }
                Out("UserDat kopieren: " + BanCoNeu.UserDat);
                // The new user database always starts as a copy of the template. Copying without
                // overwrite works here because any existing file was deleted above.
                File.Copy(BanCoNeu.FixDaten + "Userdat10.new", BanCoNeu.UserDat);

                Out("Neue UserDat öffnen: " + BanCoNeu.UserDat);
                // RecordSet on the new database receives one row per old user through AddNew, Set
                // calls and Update.
                Banco.Db.Connection NewConnection = Banco.Secure.clsSecure.OpenUserDb(BanCoNeu.UserDat);
                Banco.Db.RecordSet RecordSet = new Banco.Db.RecordSet("SELECT * FROM UserDaten", NewConnection);
                Out("Alte UserDat öffnen: " + Old.UserDat);
                // Sources older than 7 stop here with false. cmdStart_Click already filters them,
                // but DoConvert checks again before opening the old file.
                if (Old.Version < 7) { return false; }
                Banco.Db.Connection OldConnection = Banco.Secure.clsSecure.OpenUserDb(Old.UserDat);
                Banco.Db.RecordSet Recordset1 = new Banco.Db.RecordSet("SELECT * FROM UserDaten", OldConnection);
                // Starts at the first old user. The loop below handles one row per pass until EOF.
                Recordset1.MoveFirst();

                //Verzeichnis konvertieren
                Out("Konvertiere Datenbanken");

                // Creates the default database folder first, so copies into DBPath cannot fail for
                // a missing directory.
                if (!Directory.Exists(DBPath))
                {
                    Out("Erzeuge DB-Pfad " + DBPath);
                    Directory.CreateDirectory(DBPath);
                }
                Out("  Pfad für Datenbanken: " + DBPath);

                int DbIdx = 0;

                while (!Recordset1.EOF)
                {
                    DbIdx++;
                    Out("  Benutzer # " + DbIdx.ToString());

                    // UserId and Name are carried over unchanged, as are the active flag and user
                    // type later on.
                    int Userid = Recordset1.GetLong("UserId");
                    string UserName = "";
                    Boolean IsLimitedUser = false;

                    UserName = Recordset1.GetValue("Name");
                    // User type 1 marks a limited user. For such a user an existing target
                    // database is kept without asking.
                    if (Recordset1.GetLong("Benutzertyp") == 1)
                    {
                        IsLimitedUser = true;
                    }

                    if (IsLimitedUser)
                    {
                        Out("  Eingeschränkter Benutzer " + UserName);
                    }
                    else
                    {
                        Out("  Benutzer " + UserName);
                    }

                    string ConvertDBOld = "";
                    ConvertDBOld = Recordset1.GetValue("Pfad");
                    // The stored Pfad may be relative to the old root. GetFullPath turns it into a
                    // full path before any existence check.
                    ConvertDBOld = Banco.Option.BralaLia.GetFullPath(Old.RootPath, ConvertDBOld);
                    Out("    DbOld=" + ConvertDBOld);

                    string ConvertDBNew;
                    //Datei umbenennen
                    if (File.Exists(ConvertDBOld))
                    {
                        // Database extensions of versions 7 to 9 are raised to 10, e.g.
                        // "Smith.alfdb8" becomes "Smith.alfdb10" and "Smith.alfsql9" becomes
                        // "Smith.alfsql10". Any other name is kept.
                        string ConvertDBName = Path.GetFileName(ConvertDBOld);
                        if (ConvertDBName.EndsWith(".alfdb7") || ConvertDBName.EndsWith(".alfdb8") || ConvertDBName.EndsWith(".alfdb9"))
                        {
                            ConvertDBName = Path.GetFileNameWithoutExtension(ConvertDBName) + ".alfdb10";
                        }
                        else if (ConvertDBName.EndsWith(".alfsql7") || ConvertDBName.EndsWith(".alfsql8") || ConvertDBName.EndsWith(".alfsql9"))
                        {
                            ConvertDBName = Path.GetFileNameWithoutExtension(ConvertDBName) + ".alfsql10";
                        }

                        //feststellen, ob es ein spezieller Pfad gewesen ist

                        string OldDBRoot = Directory.GetDirectoryRoot(ConvertDBOld);
                        Out("    Old DB Root = " + OldDBRoot);
                        // Outside the USB build, a database on a drive other than the old root's
                        // drive, and not on C:\, stays in its own folder under the new name.
                        // Example: root "C:\\App\\", database "D:\\Data\\x.alfdb9" becomes
                        // "D:\\Data\\x.alfdb10".
                        if (Banco.Option.BralaLia.IsUSBVersion == false && OldDBRoot != Directory.GetDirectoryRoot(Old.RootPath) && OldDBRoot.ToUpper() != "C:\\")
                        {
                            Out("     war spezieller Pfad");
                            ConvertDBNew = Path.Combine(Path.GetDirectoryName(ConvertDBOld), ConvertDBName);
                        }
                        else
                        {
                            // All other databases, including every one in the USB build, go into
                            // the new default folder.
                            ConvertDBNew = DBPath + ConvertDBName;
                        }
                        Out("    DbNew=" + ConvertDBNew);
                        //falls es die selbe Datei ist- kopieren unterlassen

                        if (ConvertDBNew == ConvertDBOld)
                        {
                            // Paths match only when the name kept its extension and the file stays
                            // in place. Copying onto itself is skipped and the file is registered
                            // as it is.
                            Out("   DbNew == DbOld - nicht kopieren");
                        }
                        //ansonsten prüfen, ob die neue Datei bereits existiert
                        else
                        {
                            // An existing target is never overwritten silently. Limited users keep
                            // it, and other users are asked.
                            if (File.Exists(ConvertDBNew))
                            {
                                if (IsLimitedUser)
                                {
                                    Out("    Datenbank existiert - nicht kopieren");
                                }
                                else
                                {
                                    Out("    Datenbank existiert");
                                    // Yes replaces the file with the old database. No keeps the
                                    // existing file, and the new row still points to it.
                                    if (MessageBox.Show("Die Datenbank für Benutzer " + UserName + " existiert bereits:\n" + ConvertDBNew + "\nMöchten Sie die Datei überschreiben?", "Konvertierung", MessageBoxButton.YesNo) == MessageBoxResult.Yes)
                                    {
                                        File.Delete(ConvertDBNew);
                                        File.Copy(ConvertDBOld, ConvertDBNew);
                                    }
                                }
                            }
                            else
                            {
                                Out("    Datenbank kopieren");
                                // Reached only when the target does not exist yet, so copying
                                // without overwrite is enough.
                                File.Copy(ConvertDBOld, ConvertDBNew);
                            }
                        }
                    }
                    else
                    {
                        Out("    Datenbank für Benutzer " + UserName + " nicht gefunden: ");
                        Out(ConvertDBOld);
                        // A missing old database is not an error. The new row keeps the old full
                        // path, so the reference is preserved.
                        ConvertDBNew = ConvertDBOld;
                    }

                    string IniOld;
                    string IniFile = Recordset1.GetValue("INIDatei");
                    // A relative options path is combined with the old root and normalized. A
                    // rooted path is used as it is.
                    if (!Path.IsPathRooted(IniFile))
                    {
                        IniFile = Path.Combine(Old.RootPath, IniFile);
                        IniFile = Path.GetFullPath(IniFile);
                    }
                    Out("    Alte Optionen-Datei: " + IniFile);

                    // Converted options always land in the new CurUser with the old base name,
                    // e.g. "Options\\Smith.ini" becomes CurUser + "Smith.aop10".
                    string IniNew = BanCoNeu.CurUser + Path.GetFileNameWithoutExtension(IniFile) + ".aop10";
                    Out("    Neue Optionen-Datei: " + IniNew);

                    IniOld = IniFile;

                    // Version 7 settings are ini files and are converted field by field. Versions
                    // 8 and 9 already use the options format and are copied over any existing
                    // target under the .aop10 name.
                    if (Old.Version < 8)
                    {
                        ConvertIniDatei(Old, IniOld, IniNew);
                    }
                    else
                    {
                        if (File.Exists(IniNew))
                        {
                            Out("    Neu Optionen-Datei existierte - löschen");
                            File.Delete(IniNew);
                        }

                        if (File.Exists(IniOld))
                        {
                            Out("    Optionen-Datei kopieren");
                            File.Copy(IniOld, IniNew);
                        }
                        else
                        {
                            Out("    Alte Optionen-Datei existiert nicht");
                        }
                    }

                    // Both paths are stored relative to the new root, as GetRelativePath returns
                    // them, which keeps the user table independent of the install location.
                    string IniDatei = Banco.Option.BralaLia.GetRelativePath(IniNew, BanCoNeu.RootPath);
                    string DbDatei = Banco.Option.BralaLia.GetRelativePath(ConvertDBNew, BanCoNeu.RootPath);

                    // Adds the new user row. Aktiv and Benutzertyp are taken straight from the
                    // current old row.
                    RecordSet.AddNew();
                    RecordSet.SetLong("UserId", Userid);
                    RecordSet.SetValue("Name", UserName);
                    RecordSet.SetValue("Pfad", DbDatei);
                    RecordSet.SetValue("INIDatei", IniDatei);
                    RecordSet.SetBool("Aktiv", Recordset1.GetBool("Aktiv"));
                    RecordSet.SetLong("Benutzertyp", Recordset1.GetLong("Benutzertyp"));
                    RecordSet.Update();

                    // Advances the old record set. Without this call EOF would never be reached.
                    Recordset1.MoveNext();
                    Out("  ");
                }

                // Both databases are closed once every user row has been written.
                NewConnection.Close();
                OldConnection.Close();

                Out("--------------");

                // ConvertKurse catches its own errors, so a failed rates copy does not stop the
                // remaining steps.
                ConvertKurse(Old);

                Out("Bankparameter kopieren");
                // Bank parameter files get a BPD_ prefix unless they already have it, e.g.
                // "Bank1.bpd" becomes "BPD_Bank1.bpd" and "BPD_Bank1.bpd" stays as it is.
                CopyFiles(Old.CurUser, BanCoNeu.CurUser, "*.bpd", "BPD_");

                //Zugangs-Keys kopieren
                Out("Schlüssel-Dateien kopieren: ");
                // With an empty prefix every name matches StartsWith, so key files keep their
                // names and replace existing ones.
                CopyFiles(Old.CurUser, BanCoNeu.CurUser, "*.key", "");

                // Remind.dat is optional. If present, it replaces any file of that name in the new
                // CurUser.
                if (File.Exists(Old.CurUser + "Remind.dat"))
                {
                    if (File.Exists(BanCoNeu.CurUser + "Remind.dat"))
                    {
                        Out("Remind.dat existiert bereits");
                        File.Delete(BanCoNeu.CurUser + "Remind.dat");
                    }
                    File.Copy(Old.CurUser + "Remind.dat", BanCoNeu.CurUser + "Remind.dat");
                    Out("Remind.dat kopiert");
                }

                // The shared BanCoAll.ini moves from the old to the new AllUser folder and
                // replaces any existing copy.
                if (File.Exists(Old.AllUser + "BanCoAll.ini"))
                {
                    Out("BanCoAll.ini kopieren");
                    if (File.Exists(BanCoNeu.AllUser + "BanCoAll.ini")) { File.Delete(BanCoNeu.AllUser + "BanCoAll.ini"); }
                    File.Copy(Old.AllUser + "BanCoAll.ini", BanCoNeu.AllUser + "BanCoAll.ini");
                }

                //AllUsers kopieren
                if (Old.Version >= 8)
                {
                    // The shared user file is named after its version, e.g. "AllUsers.au9" becomes
                    // "AllUsers.au10". Only sources from version 8 onward have it.
                    if (File.Exists(Old.AllUser + "AllUsers.au" + Old.Version))
                    {
                        Out("AllUsers kopieren");
                        if (File.Exists(BanCoNeu.AllUser + "AllUsers.au10")) { File.Delete(BanCoNeu.AllUser + "AllUsers.au10"); }
                        File.Copy(Old.AllUser + "AllUsers.au" + Old.Version, BanCoNeu.AllUser + "AllUsers.au10");
                    }
                }

                //key.ini kopieren
                if (File.Exists(Old.CurUser + "Key.ini"))
                {
                    // Key.ini from the old user folder replaces any Key.ini in the new one.
                    Out("Key.ini kopieren");
                    if (File.Exists(BanCoNeu.CurUser + "Key.ini")) { File.Delete(BanCoNeu.CurUser + "Key.ini"); }
                    File.Copy(Old.CurUser + "Key.ini", BanCoNeu.CurUser + "Key.ini");
                }

                //Lizenzdatei konvertieren
                Out("Alte Lizenzdatei: " + Old.LizFile);
                // ConvertLicenseFile checks existence again and copies only for sources from
                // version 8 on. A version 7 license is just logged.
                if (File.Exists(Old.LizFile))
                {
                    Out("Alte Lizenzdatei existiert");
                    ConvertLicenseFile(Old);
                    Out("  nach : " + BanCoNeu.LizFile);
                }

                //Layout-Datei (Symbolleiste)
                if (Old.Version >= 8)
                {
                    // The layout file carries the old version in its extension, e.g.
                    // "EigenesLayout.ac9". Unlike the files above, an existing new layout is kept
                    // rather than replaced.
                    string oldRibbonFile = Old.CurUser + "EigenesLayout.ac" + Old.Version;
                    if (File.Exists(oldRibbonFile))
                    {
                        Out("EigenesLayout existiert");
                        string newRibbonFile= BanCoNeu.CurUser + "EigenesLayout.ac10";
                        if (!File.Exists(newRibbonFile))
                        {
                            Out("EigenesLayout kopieren");
                            File.Copy(oldRibbonFile, newRibbonFile);
                        }
                    }
                }

                // Reached only when every step above completed without an exception escaping to
                // this method's catch.
                MessageBox.Show("Die Konvertierung wurde erfolgreich durchgeführt.", "Konvertierung");

                return true;
            }
            catch (Exception ex)
            {
                // The log gets the full exception with its stack trace, while the user sees only
                // the message.
                Out("Exception: " + ex.ToString());
                MessageBox.Show(ex.Message, "Fehler bei der Konvertierung");
                return false;
            }
        }


        #endregion


        #region GetBanCoPaths

        /// <summary>
        /// Collects the installation of one version. For 10 it fills the target BanCoNeu; for older
        /// versions it appends list entries read from the registry.
        /// </summary>
        private void GetBanCoPaths(int Version)
        {
            try
            {
                // Cleared once the USB entry has been added through a "USB" root, so the USB check
                // at the end does not add the same stick twice.
                Boolean checkUsb = true;
                Log.Add("GetBanCoPaths : " + Version.ToString());
                if (Version == 10)
                {
                    BanCoNeu = new BanCoTyp();
                    GetSettingsAktuell(ref BanCoNeu);
                    // The target database name is fixed. cmdPfade_Click recomputes it when CurUser
                    // changes.
                    BanCoNeu.UserDat = BanCoNeu.CurUser + "Userdat10.udb";
                    BanCoNeu.LizFile = BanCoNeu.FixDaten + BanCoKonstanten.LIZ_FILE;   // where 043 FirstInit creates it and 012 LicFile reads it
                }
                else
                {
                    RegistryKey regKey;
                    // Each older version has its own Path key under the local machine hive. A
                    // missing key means the version is not installed, and nothing is added.
                    regKey = Registry.LocalMachine.OpenSubKey(@"Software\MIBELIX AG\MIBELIX-BanCo" + Version.ToString() + @"\Path");
                    if (regKey == null)
                    {
                        Log.Add("  regKey = null");
                        return;
                    }

                    string pathRoot;

                    // Without a Root value the version is skipped entirely, including any USB
                    // value.
                    pathRoot = (string)regKey.GetValue("Root");
                    if (string.IsNullOrEmpty(pathRoot))
                    {
                        Log.Add("  Root = null or empty");
                        return; 
                    }
                    // A "USB" root means the program runs from a stick. The stick entry comes from
                    // the "USB" value, and then the "Local" value is checked like a normal root.
                    if (pathRoot == "USB")
                    {
                        Log.Add("Root=USB");
                        string pathUsb = (string)regKey.GetValue("USB");
                        AddUSBVersion(pathUsb,Version);
                        checkUsb = false;
                        pathRoot = (string)regKey.GetValue("Local");
                    }
                    
                    // Adds the trailing separator, since all derived paths append names directly
                    // to the root.
                    if (!pathRoot.EndsWith(@"\")) { pathRoot += "\\"; }
                   
                    Log.Add("  Root = " + pathRoot);

                    // Only roots that exist on disk become entries. A stale registry path is
                    // skipped silently.
                    if (System.IO.Directory.Exists(pathRoot))
                    {
                        Log.Add("    exists");
                        BanCoTyp banco = new BanCoTyp();
                        banco.Version = Version;
                        banco.RootPath = pathRoot;
                        // With false, versions from 7 on read paths.ini from the per-version
                        // common application data folder, and older versions read it from the
                        // root.
                        GetSettings(ref banco, false);

                        // The user database name depends on the version: 6 gives "UserDat6.dat",
                        // and 9 gives "UserDat9.udb".
                        if (Version < 7) banco.UserDat = banco.CurUser + @"UserDat" + Version.ToString() + ".dat";
                        else banco.UserDat = banco.CurUser + @"UserDat" + Version.ToString() + ".udb";
                        banco.FixDaten = banco.RootPath + @"Daten\";
                        // Older versions keep the license in AllUser, e.g. "BanCo9.dat" for
                        // version 9.
                        banco.LizFile = banco.AllUser + "BanCo" + Version.ToString() + ".dat";

                        cboVersion.Items.Add(banco);
                    }

                    if(checkUsb)
                    {
                        // A normal installation may also name a stick in its "USB" value. That
                        // stick is offered as a separate entry after the local one.
                        string pathUsb = (string)regKey.GetValue("USB");

                        if (!string.IsNullOrEmpty(pathUsb))
                        {
                            AddUSBVersion(pathUsb, Version);
                        }
                    }

                }
            }
            catch (Exception ex)
            {
                // Errors are logged and shown. The constructor loop still goes on to the next
                // lower version.
                Log.Add("Exception bei GetBanCoPaths " + Version.ToString());
                Log.Add(ex.ToString());
                MessageBox.Show("Fehler bei GetBanCoPaths " + Version.ToString() + "\n\n" + ex.ToString(), "Konvertierung");
            }
        }

        /// <summary>
        /// Used only by the USB build. It reads the "Local" root of the given version from the
        /// current user hive, which the constructor passes as 10, and adds that PC installation as
        /// a source marked IsLocalVersion.
        /// </summary>
        private void GetLocalBanCoPathsForUSB(int Version)
        {
            try
            {
                if (Banco.Option.BralaLia.IsUSBVersion)
                {
                    RegistryKey regKey;
                    regKey = Registry.CurrentUser.OpenSubKey(@"Software\MIBELIX AG\MIBELIX-BanCo" + Version.ToString());
                    // No key for the current user means no local installation is known, and no
                    // entry is added.
                    if (regKey == null)
                    {
                        Log.Add("  regKey = null");
                        return;
                    }

                    string pathRoot;

                    pathRoot = (string)regKey.GetValue("Local");
                    if (string.IsNullOrEmpty(pathRoot))
                    {
                        Log.Add("  Local = null or empty");
                        return;
                    }

                    if (!pathRoot.EndsWith(@"\")) { pathRoot += "\\"; }

                    Log.Add("  Local = " + pathRoot);

                    // The local entry is offered only when its root folder exists.
                    if (System.IO.Directory.Exists(pathRoot))
                    {
                        Log.Add("    exists");
                        BanCoTyp banco = new BanCoTyp();
                        banco.Version = Version;
                        banco.RootPath = pathRoot;
                        banco.IsLocalVersion = true;
                        // Reads paths.ini from the per-version common application data folder,
                        // because the entry is not flagged as USB here.
                        GetSettings(ref banco, false);

                        // Always ".udb", since only versions from 7 on use that format and this
                        // entry is version 10.
                        banco.UserDat = banco.CurUser + @"UserDat" + Version.ToString() + ".udb";
                        banco.FixDaten = banco.RootPath + @"Daten\";
                        banco.LizFile = banco.RootPath + @"FixData\" + BanCoKonstanten.LIZ_FILE;   // version 10 keeps it in FixData

                        cboVersion.Items.Add(banco);
                    }
                }
            }
            catch (Exception ex)
            {
                Log.Add("Exception bei GetBanCoPaths " + Version.ToString());
                Log.Add(ex.ToString());
                MessageBox.Show("Fehler bei GetBanCoPaths " + Version.ToString() + "\n\n" + ex.ToString(), "Konvertierung");
            }
        }

        /// <summary>
        /// Builds a USB entry for a stick root. The entry is added whatever the folder's state, and
        /// cmdStart_Click checks that the folder exists before converting.
        /// </summary>
        private void AddUSBVersion(string usb,int version)
        {
            if (!usb.EndsWith(@"\")) { usb += "\\"; }

            Log.Add("  USB-Pfad = " + usb);

            Log.Add("    exists");
            BanCoTyp banco = new BanCoTyp();
            banco.Version = version;
            banco.RootPath = usb;
            banco.IsUSBVersion = true;
            // With true, paths.ini is read from the stick root, so the user folders resolve
            // relative to the stick.
            GetSettings(ref banco, true);

            // The same naming rule as for installed versions: before 7 ".dat", from 7 on ".udb".
            if (version < 7) banco.UserDat = banco.CurUser + @"UserDat" + version + ".dat";
            else banco.UserDat = banco.CurUser + @"UserDat" + version + ".udb";
            banco.FixDaten = banco.RootPath + @"Daten\";
            banco.LizFile = banco.AllUser + "BanCo" + version + ".dat";

            cboVersion.Items.Add(banco);
        }

        #endregion


        #region Get Settings


        /// <summary>
        /// Fills AllUser and CurUser of BanCo from its paths.ini, or from per-version default
        /// folders. RootPath and Version must be set before the call.
        /// </summary>
        private void GetSettings(ref BanCoTyp BanCo, Boolean isUSBVersion)
        {
            try
            {
                Log.Add("  GetSettings " + BanCo.Version.ToString());
                string IniFile;

                // Versions below 7 and every USB entry keep paths.ini in their root. Newer
                // installed versions keep it in a per-version folder under common application
                // data.
                if(BanCo.Version < 7 | isUSBVersion)
                {
                    IniFile = BanCo.RootPath + @"paths.ini";
                }
                else
                {
                    IniFile = Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData) + "\\MIBELIXBanCo" + BanCo.Version.ToString() + "\\paths.ini";
                }

                Log.Add("  paths.ini = " + IniFile);

                if (File.Exists(IniFile))
                {
                    Log.Add("    exists");
                    // Both values come from the [Paths] section and may be relative. GetFullPath
                    // resolves them against the root.
                    string UserPath = clsINIFile.ReadIniValue(IniFile, "Paths", "AllUser");
                    string CurUserPath = clsINIFile.ReadIniValue(IniFile, "Paths", "CurUser");
                    BanCo.AllUser = Banco.Option.BralaLia.GetFullPath(BanCo.RootPath, UserPath);
                    BanCo.CurUser = Banco.Option.BralaLia.GetFullPath(BanCo.RootPath, CurUserPath);

                    // A blank or nonexistent folder falls back to the per-version default folder,
                    // so each field always ends up with some path.
                    if (String.IsNullOrWhiteSpace(UserPath) || !Directory.Exists(BanCo.AllUser))
                    {
                        BanCo.AllUser = Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData) + "\\MIBELIXBanCo" + BanCo.Version.ToString();
                    }
                    if (String.IsNullOrWhiteSpace(CurUserPath) || !Directory.Exists(BanCo.CurUser))
                    {
                        BanCo.CurUser = Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData) + "\\MIBELIXBanCo" + BanCo.Version.ToString();
                    }
                }
                else
                {
                    // Without paths.ini both folders use the defaults: common application data for
                    // AllUser and roaming application data for CurUser.
                    BanCo.AllUser = Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData) + "\\MIBELIXBanCo" + BanCo.Version.ToString();
                    BanCo.CurUser = Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData) + "\\MIBELIXBanCo" + BanCo.Version.ToString();
                }

                // Ensures the trailing separator that every caller relies on when appending file
                // names.
                if (!BanCo.CurUser.EndsWith(@"\")) BanCo.CurUser += @"\";
                if (!BanCo.AllUser.EndsWith(@"\")) BanCo.AllUser += @"\";

                Log.Add("  AllUser = " + BanCo.AllUser);
                Log.Add("  CurUser = " + BanCo.CurUser);
            }
            catch (Exception ex)
            {
                // Errors are shown in a message. The entry keeps whatever fields were already set.
                MessageBox.Show("Fehler beim Auslesen der Einstellungen von MIBELIX-BanCo " + BanCo.Version.ToString() + "\n\n" + ex.ToString(), "Konvertierung");
            }
        }

        /// <summary>
        /// Takes the target folders straight from the settings library. Unlike GetSettings, no
        /// separator is appended, so names are later appended to these values exactly as returned.
        /// </summary>
        private void GetSettingsAktuell(ref BanCoTyp BanCo)
        {
            BanCo.CurUser = Banco.Option.BralaLia.GetSetting(Banco.Option.BralaLia.mibelixSettings.BankUsersPath);
            BanCo.AllUser = Banco.Option.BralaLia.GetSetting(Banco.Option.BralaLia.mibelixSettings.BankPath);
            BanCo.RootPath = Banco.Option.BralaLia.GetSetting(Banco.Option.BralaLia.mibelixSettings.RootPath);
            BanCo.FixDaten = Banco.Option.BralaLia.GetSetting(Banco.Option.BralaLia.mibelixSettings.FixPath);
        }


        #endregion


        #region Diverse Methoden

        /// <summary>
        /// Writes one progress line to the text box and to Log. Invoke is synchronous, so the line
        /// is in the box before the caller goes on, and any exception is swallowed so logging never
        /// stops the conversion.
        /// </summary>
        private void Out(string Text)
        {
            try
            {
                txtOut.Dispatcher.Invoke((Action)delegate
                {
                    txtOut.AppendText(Text + "\n");
                    txtOut.Focus();
                    // Moving the caret to the end and scrolling keeps the newest line visible
                    // while text grows.
                    txtOut.CaretIndex = txtOut.Text.Length;
                    txtOut.ScrollToEnd();
                }, System.Windows.Threading.DispatcherPriority.Render);
                Log.Add(Text);
            }
            catch
            {
            }
        }

        /// <summary>
        /// Lets the user change the target user and shared folders through a dialog. The button is
        /// hidden in the USB build.
        /// </summary>
        private void cmdPfade_Click(object sender, RoutedEventArgs e)
        {
            frmPfade frmP = new frmPfade();

            frmP.CurUser = BanCoNeu.CurUser;
            frmP.AllUser = BanCoNeu.AllUser;
            frmP.ShowDialog();

            // Values are applied only when the dialog reports a result. Closing it otherwise keeps
            // the previous paths.
            if (frmP.Result)
            {
                BanCoNeu.CurUser = frmP.CurUser;
                BanCoNeu.AllUser = frmP.AllUser;
                // The target user database follows the chosen CurUser. FixDaten and LizFile are
                // left as they were.
                BanCoNeu.UserDat = frmP.CurUser + "Userdat10.udb";
            }
        }

        #endregion


        #region Kurse

        /// <summary>
        /// Copies the rates database of a version 7, 8 or 9 source to Kurse.ai10. Any other version
        /// copies nothing, and these lines go only to Log, not to the text box.
        /// </summary>
        private void ConvertKurse(BanCoTyp Old)
        {
            try
            {
                Out("Kurse konvertieren");
                if (Old.Version == 7)
                {
                    if (File.Exists(Old.AllUser + KURSE_DB_7))
                    {
                        Log.Add("   Kurse.ai7 existiert");
                        // Copying without overwrite makes an existing Kurse.ai10 throw. The catch
                        // below shows the message, and DoConvert continues.
                        File.Copy(Old.AllUser + KURSE_DB_7, BanCoNeu.AllUser + "Kurse.ai10");
                        Log.Add("   nach Kurse.ai10 kopiert");
                    }
                    else
                    {
                        Log.Add("   Kurse.ai7 existiert nicht");
                    }
                }
                else if (Old.Version == 8)
                {
                    if (File.Exists(Old.AllUser + KURSE_DB_8))
                    {
                        Log.Add("   Kurse.ai8 existiert");
                        File.Copy(Old.AllUser + KURSE_DB_8, BanCoNeu.AllUser + "Kurse.ai10");
                        Log.Add("   nach Kurse.ai10 kopiert");
                    }
                    else
                    {
                        Log.Add("   Kurse.ai8 existiert nicht");
                    }
                }
                else if (Old.Version == 9)
                {
                    if (File.Exists(Old.AllUser + KURSE_DB_9))
                    {
                        Log.Add("   Kurse.ai9 existiert");
                        File.Copy(Old.AllUser + KURSE_DB_9, BanCoNeu.AllUser + "Kurse.ai10");
                        Log.Add("   nach Kurse.ai10 kopiert");
                    }
                    else
                    {
                        Log.Add("   Kurse.ai9 existiert nicht");
                    }
                }
            }
            catch (Exception ex)
            {
                // The error is reported to both the text box and a message box, but it is not
                // rethrown.
                Out(ex.Message);
                MessageBox.Show(ex.Message, "Fehler bei Konvertierung");
            }
        }

        #endregion


        #region Einstellungen

        /// <summary>
        /// Builds a new options file from the template and fills it with values read from an old
        /// ini file. Nothing is written when IniOld does not exist.
        /// </summary>
        private void ConvertIniDatei(BanCoTyp Old, string IniOld, String aopNew)
        {
            try
            {
                Out("Einstellungen konvertieren");
                Out("    Ini-Datei: " + IniOld);
                Out("    Aop-Datei: " + aopNew);
              
                if (File.Exists(IniOld))
                {
                    Out("   IniOld existiert");
                    if (File.Exists(aopNew))
                    {
                        Out("   Aop löschen");
                        File.Delete(aopNew);
                    }
                    //Neue Einstellungen mit Default-Werten anlegen
                    File.Copy(BanCoNeu.FixDaten + "Options.aop10", aopNew);
                    // The serializer works on the fresh copy of the template, so any value not
                    // assigned below keeps the template's default.
                    Banco.Serialize.MibelixSerializer ser = new Banco.Serialize.MibelixSerializer(aopNew);
                    Banco.Serialize.Settings setting = ser.CurUser.Option.Setting;
                    Banco.Serialize.Flags flags = ser.CurUser.Option.Flag;

                    //Homebanking
                    setting.AktivKontoID = clsINIFile.ReadIniValue(IniOld, "Homebanking", "AktivKontoID");
                    // Folder settings go through GetPath, which re-bases relative folders onto the
                    // new root, while plain values are copied as text.
                    setting.PdfPath = GetPath(Old, IniOld, "Homebanking", "PdfPath");
                    setting.StartSeite = clsINIFile.ReadIniValue(IniOld, "Homebanking", "StartSeite");
                    setting.UmsVorZeitraum = clsINIFile.ReadIniValue(IniOld, "Homebanking", "UmsVorZeitraum");
                    setting.Skonto = clsINIFile.ReadIniValue(IniOld, "Homebanking", "Skonto");
                    setting.MenuFavs = clsINIFile.ReadIniValue(IniOld, "Menu", "Favs");

                    // Only old grid font sizes from 10 to 15 are taken, each raised by 2, e.g. 12
                    // becomes 14. Other values keep the template size.
                    int size = Banco.Procs.MibelixProcs.StringToInt(clsINIFile.ReadIniValue(IniOld, "Homebanking", "GridFontSize"));
                    if (size > 9 && size < 16)
                    {
                        setting.GridFontSize = size + 2;
                    }
                      
                    // GetFlag maps "1" and "0" and uses the given default otherwise. A flag
                    // without a third argument defaults to false.
                    flags.OffAuftrFragen = GetFlag(IniOld, "Homebanking", "OffAuftrFragen", true);
                    flags.ShowAuftragNeu = GetFlag(IniOld, "Homebanking", "ShowAuftragNeu");
                    flags.SaldoAbrufDatum = GetFlag(IniOld, "Homebanking", "ShowSaldoAbrufDatum");
                    flags.CheckCardInserted = GetFlag(IniOld, "Homebanking", "CheckCardInserted", true);
                    flags.DruckBeleg = GetFlag(IniOld, "Homebanking", "BelegDruck", true);
                    flags.DruckBelegLast = GetFlag(IniOld, "Homebanking", "BelegDruckLast", true);
                    flags.BelegSammelDetails = GetFlag(IniOld, "Homebanking", "BelegSammelDetails", true);
                    flags.DruckUmsKatFull = GetFlag(IniOld, "Homebanking", "DruckUmsKatFull");
                    flags.UmsNeuShow = GetFlag(IniOld, "Homebanking", "UmsNeuShow", true);
                    flags.DruckSdoUmsDetails = GetFlag(IniOld, "Homebanking", "DruckSdoUmsDetails", true);
                    flags.UmsNeuRead = GetFlag(IniOld, "Homebanking", "UmsNeuRead");
                    flags.UmsNeuIfExist = GetFlag(IniOld, "Homebanking", "UmsNeuShowIfExist");
                    flags.AuszgAbrufEKP = GetFlag(IniOld, "Homebanking", "AuszugAbrufEKP");
                    flags.AuszgKundenInfos = GetFlag(IniOld, "Homebanking", "AuszugDruckKundenInfos", true);
                    flags.AuszgUseSubDir = GetFlag(IniOld, "Homebanking", "AuszugUseSubDir");
                    flags.AuszugInDB = GetFlag(IniOld, "Homebanking", "AuszugInDB");

                    flags.ZahlAutoComplete = GetFlag(IniOld, "Zahlung", "AutoComplete", true);
                    flags.ZahlSaveEmpf = GetFlag(IniOld, "Zahlung", "SaveEmpf", true);
                    flags.ZahlEmpfBetrag = GetFlag(IniOld, "Zahlung", "EmpfBetrag", true);
                    flags.ZahlShowCtrlWin = GetFlag(IniOld, "Zahlung", "ShowCtrlWin");
                    flags.ZahlUseDefaultKonto = GetFlag(IniOld, "Zahlung", "UseDefaultKonto", true);
                    flags.ZahlNeuStop = GetFlag(IniOld, "Zahlung", "NeuStop");
                    flags.ZahlAutoEPay = GetFlag(IniOld, "Zahlung", "AutoEPay", true);
                    flags.ZahlSaveAllEmpfZahl = GetFlag(IniOld, "Zahlung", "SaveAllEmpfZahlungen");
                    flags.ZahlShowOfflineWin = GetFlag(IniOld, "Zahlung", "ShowOfflineWin", true);
                    flags.ZahlSkontoInVwz = GetFlag(IniOld, "Zahlung", "SkontoInVwz");
                    flags.ZahlShowSendCtlWin = GetFlag(IniOld, "Zahlung", "SendShowCtrlWin");
                    flags.ZahlEmpfVwz = GetFlag(IniOld, "Zahlung", "EmpfVwz", true);

                    flags.OnlShowConnWin = GetFlag(IniOld, "Online", "ShowConnWin", true);
                    flags.SendAskReq = GetFlag(IniOld, "Online", "AskBeforeSend");
                    flags.ShowInsertMedium = GetFlag(IniOld, "Online", "ShowInsertMedium", true);
                    flags.OnlAbrufSofortSnd = GetFlag(IniOld, "Online", "AbrufSofortSenden", true);
                    flags.SendAutoSdo = GetFlag(IniOld, "Online", "AutoSaldo", true);
                    flags.SendAutoUms = GetFlag(IniOld, "Online", "AutoUmsatz", true);
                    flags.SaldoCheck = GetFlag(IniOld, "Online", "SaldoCheck", true);
                    flags.ShowTan = GetFlag(IniOld, "Online", "ShowTan");
                    flags.OnlAbrufMaxTage = GetFlag(IniOld, "Online", "AbrufMaxTage");

                    setting.LogZeitraum = clsINIFile.ReadIniValue(IniOld, "Online", "LogZeitraum");

                    flags.UmsDruckEndToEndId = GetFlag(IniOld, "Umsaetze", "DruckEndToEndId");
                    // Assigns UmsNeuRead again, this time from the Umsaetze section, replacing the
                    // value taken from Homebanking a few lines above.
                    flags.UmsNeuRead = GetFlag(IniOld, "Umsaetze", "NeuReadManual");
                    flags.UmsCheckLas = GetFlag(IniOld, "Umsaetze", "CheckLast", true);
                    flags.UmsShowMT942 = GetFlag(IniOld, "Umsaetze", "ShowMT942", true);
                    flags.UmsShowOffen = GetFlag(IniOld, "Umsaetze", "ShowOffen");
                    flags.UmsPayPalShowAll = GetFlag(IniOld, "Umsaetze", "PayPalShowAll");
                    flags.UmsRegelAssAuto = GetFlag(IniOld, "Umsaetze", "RegelAssAuto", true);

                    setting.UmsZahlVWZHinzu = clsINIFile.ReadIniValue(IniOld, "Umsaetze", "ZahlVWZHinzu");
                    setting.UmsZahlBetragAb = clsINIFile.ReadIniValue(IniOld, "Umsaetze", "ZahlungBetrag");
                    setting.UmsRegelAnwAuf = clsINIFile.ReadIniValue(IniOld, "Umsaetze", "RegelAnwendenAuf");

                    flags.UmsBelegRelativ = GetFlag(IniOld, "Umsaetze", "BelegRelativ");
                    flags.UmsDruckSaldo = GetFlag(IniOld, "Umsaetze", "DruckSaldo", true);

                    setting.DruckBereich = clsINIFile.ReadIniValue(IniOld, "Druck", "Bereich");
                    setting.DruckDarstellung = clsINIFile.ReadIniValue(IniOld, "Druck", "Darstellung");
                    setting.DruckLayout = clsINIFile.ReadIniValue(IniOld, "Druck", "Layout");

                    setting.PathBackup = GetPath(Old, IniOld, "Backup", "Path");
                    setting.BackupAnz = clsINIFile.ReadIniValue(IniOld, "Backup", "Anzahl");
                    // The backup warning days are read from the Homebanking section, not from
                    // Backup.
                    setting.BackupWarn = clsINIFile.ReadIniValue(IniOld, "Homebanking", "WarnTage");
                    setting.PathBackupMan = GetPath(Old, IniOld, "Homebanking", "PathManuell");

                    flags.ExAutoADO = GetFlag(IniOld, "Export", "AutoADO");
                    flags.ExAutoPrgEnd = GetFlag(IniOld, "Export", "AutoExportPrgEnd");
                    flags.ExMT940Warnung = GetFlag(IniOld, "Export", "MT940Warnung", true);

                    setting.ExADOPath = GetPath(Old, IniOld, "Export", "ADOPath");
                    setting.ExCSVPath = GetPath(Old, IniOld, "Export", "CSVPath");
                    setting.ExMT940Path = GetPath(Old, IniOld, "Export", "MT940Path");
                    setting.ExQIFPath = GetPath(Old, IniOld, "Export", "QIFPath");
                    setting.ExDepotPath = GetPath(Old, IniOld, "Export", "DepotPath");
                    setting.ExADOAutoPath = GetPath(Old, IniOld, "Export", "ADOAutoPath");
                    setting.ExPathArchiv = GetPath(Old, IniOld, "Export", "ArchivPath");
                    setting.ExOFXPath = GetPath(Old, IniOld, "Export", "OFXPath");
                    setting.ExDATEVPath = GetPath(Old, IniOld, "Export", "DATEVPath");
                    setting.ExXMLPath = GetPath(Old, IniOld, "Export", "XMLPath");

                    setting.ExCSVTrennz = clsINIFile.ReadIniValue(IniOld, "Export", "CSVTrennz");
                    setting.ExCSVFile = clsINIFile.ReadIniValue(IniOld, "Export", "CsvFile");
                    setting.ExMT940File = clsINIFile.ReadIniValue(IniOld, "Export", "MT940File");
                    setting.ExQIFFile = clsINIFile.ReadIniValue(IniOld, "Export", "QifFile");
                    setting.ExDATEVFile = clsINIFile.ReadIniValue(IniOld, "Export", "DatevFile");
                    setting.ExCamtFile = clsINIFile.ReadIniValue(IniOld, "Export", "CamtFile");
                    setting.ExExcelFile = clsINIFile.ReadIniValue(IniOld, "Export", "ExcelFile");
                    setting.ExExcelPath = GetPath(Old, IniOld, "Export", "ExcelPath");

                    flags.ImVariant = GetFlag(IniOld, "Import", "Variant");
                    flags.ImFormat = GetFlag(IniOld, "Import", "Format");
                    flags.ImKonto = GetFlag(IniOld, "Import", "Konto");

                    setting.ImXMLFile = clsINIFile.ReadIniValue(IniOld, "Import", "XmlFile");
                    setting.ImQIFFile = clsINIFile.ReadIniValue(IniOld, "Import", "QifFile");
                    setting.ImMT940File = clsINIFile.ReadIniValue(IniOld, "Import", "MT940File");
                    setting.ImCSVFile = clsINIFile.ReadIniValue(IniOld, "Import", "CsvFile");
                    setting.ImCAMTFile = clsINIFile.ReadIniValue(IniOld, "Import", "CamtFile");

                    flags.ImXMLPassThrough = GetFlag(IniOld, "Import", "XmlPassThrough");
                    flags.ImXMLDeleteAfterImport = GetFlag(IniOld, "Import", "XmlDelete");
                    flags.ImXMLCopyAfterImport = GetFlag(IniOld, "Import", "XmlCopy");

                    setting.ImXMLCopyPath = clsINIFile.ReadIniValue(IniOld, "Import", "XmlCopyPath");

                    flags.ImXMLOneSammel = GetFlag(IniOld, "Import", "XmlOneSammel");
                    flags.ImZahlEinzel = GetFlag(IniOld, "Import", "ZahlEinzel");
                    flags.ImZahlSammel = GetFlag(IniOld, "Import", "ZahlSammel");
                    flags.ImZahlSent = GetFlag(IniOld, "Import", "ZahlSent");
                    flags.ImZahlMultiPay = GetFlag(IniOld, "Import", "ZahlMultiPay");
                    flags.ImZahlSaveEmpf = GetFlag(IniOld, "Import", "ZahlSaveEmpf");
                    flags.ImSaveProfile = GetFlag(IniOld, "Import", "SaveProfile");

                    flags.AnzOptExpert = GetFlag(IniOld, "Anzeige", "OptExpert");

                    flags.BackupAuto = GetFlag(IniOld, "Backup", "Auto", true);
                    flags.BackupWarn = GetFlag(IniOld, "Backup", "Warnung", true);
                    flags.BackupAutoAsk = GetFlag(IniOld, "Backup", "AutoAsk", true);

                    flags.SammelEinzelbuchung = GetFlag(IniOld, "Sammel", "Einzelbuchung");
                    flags.SammelCheckDoppel = GetFlag(IniOld, "Sammel", "CheckDoppel", true);

                    setting.AutoAbrufArt = clsINIFile.ReadIniValue(IniOld, "Sonstiges", "AutoAbrufArt");
                    setting.AutoAbrufTurnus = clsINIFile.ReadIniValue(IniOld, "Sonstiges", "AutoAbrufTurnus");

                    flags.AutoAbrufShow = GetFlag(IniOld, "AutoAbruf", "ShowForm");
                    flags.AutoAbrufFirstShown = GetFlag(IniOld, "AutoAbruf", "FirstShown");
                    flags.AutoAbrufAskSend = GetFlag(IniOld, "AutoAbruf", "AskSend");

                    flags.EbicsAbrufZugang = GetFlag(IniOld, "EBICS", "AbrufZugang");

                    setting.EbicsMT940Pfad = clsINIFile.ReadIniValue(IniOld, "EBICS", "MT940Pfad");
                    setting.EbicsMT940Format = clsINIFile.ReadIniValue(IniOld, "EBICS", "MT940Format");

                    flags.EbicsMT940Save = GetFlag(IniOld, "EBICS", "MT940Save");
                    flags.EbicsMT940Replace = GetFlag(IniOld, "EBICS", "MT940ReplaceFields");
                    flags.EbicsVmk = GetFlag(IniOld, "EBICS", "Vmk");
                    flags.EbicsUmlauteErsetzen = GetFlag(IniOld, "EBICS", "UmlauteErsetzen");

                    // Old grid names are mapped to index strings by GetStartGrid. Unknown names
                    // give an empty string.
                    setting.StartGrid1 = GetStartGrid(clsINIFile.ReadIniValue(IniOld, "StartSeite", "GridDaten1"));
                    setting.StartGrid2 = GetStartGrid(clsINIFile.ReadIniValue(IniOld, "StartSeite", "GridDaten2"));

                    // The start page account numbers are converted to integers by StringToInt.
                    setting.StartKonto1 = Banco.Procs.MibelixProcs.StringToInt(clsINIFile.ReadIniValue(IniOld, "StartSeite", "GridKonto1"));
                    setting.StartKonto2 = Banco.Procs.MibelixProcs.StringToInt(clsINIFile.ReadIniValue(IniOld, "StartSeite", "GridKonto2"));

                    flags.MenuMinimized = GetFlag(IniOld, "Menu", "Minimized");

                    // Runs before Write, so the dock positions taken from the ini are part of the
                    // written file.
                    ConvertStartseite(IniOld, ser);
                   
                    Out("   Schreibe neue Einstellungen");
                    // Persists everything assigned above into aopNew.
                    ser.Write();
                }
            }
            catch (Exception ex)
            {
                // Errors are only logged. DoConvert goes on and still registers the new options
                // path for this user.
                Out("Fehler bei Konvertierung der Ini-Datei:");
                Out(ex.ToString());
            }
        }


        /// <summary>
        /// Translates an old start page grid name into the new index, e.g. "UmsNeu" becomes "1" and
        /// "UmsMonate" becomes "5". Any other name, including null, gives "".
        /// </summary>
        private string GetStartGrid(String key)
        {
            switch (key)
            {
                case "Aufträge":
                    return "3";
                case "Lastschrift":
                    return "4";
                case "UmsNeu":
                    return "1";
                case "UmsVor":
                    return "2";
                case "Ums":
                    return "0";
                case "UmsMonate":
                    return "5";
                default:
                    return "";
            }
        }

        /// <summary>
        /// Copies the old dock bar layout of the overview page into the serializer's dock bars.
        /// Missing bars or keys leave the template layout unchanged.
        /// </summary>
        private void ConvertStartseite(string IniOld, Banco.Serialize.MibelixSerializer ser)
        {
            try
            {

                Out("   Startseite konvertieren");
                // Without an "Uebersicht" dock bar list there is nothing to map, so the method
                // returns after logging.
                List<Banco.Serialize.DockBar> dbs = ser.DockBars("Uebersicht");
                if (dbs == null) { Log.Add("  Dockbars = null"); return;  }

                // Each new dock key is paired with its old ini key. DockByKey returns null for an
                // absent bar, and GetDockElement then ignores it.
                GetDockElement(DockByKey(dbs,"Konten")    , "Start5Konten", IniOld);
                GetDockElement(DockByKey(dbs,"Grafik")    , "Start5Auswertung", IniOld);
                GetDockElement(DockByKey(dbs,"Zahlung")   , "Start5Zahl", IniOld);
                GetDockElement(DockByKey(dbs,"Daten1")    , "Start5Grid", IniOld);
                GetDockElement(DockByKey(dbs,"Daten2")    , "Start5Grid2", IniOld);
                GetDockElement(DockByKey(dbs,"Hinweise")  , "Start5Hinweise", IniOld);

                Out("   Startseite konvertiert");
            }
            catch (Exception ex)
            {
                Out("Fehler bei Konvertierung der Ini-Datei:");
                Out(ex.ToString());
            }
        }

        /// <summary>
        /// Returns the first dock bar whose Key matches, or null if none does.
        /// </summary>
        public Banco.Serialize.DockBar DockByKey(List<Banco.Serialize.DockBar> dbs,string key)
        {
            var dock= dbs.Where(it => it.Key == key).FirstOrDefault();

            return dock;
        }

        /// <summary>
        /// Reads one ini value as a flag. Exactly "1" gives true and exactly "0" gives false;
        /// empty, missing or other text gives standard.
        /// </summary>
        private Boolean GetFlag(string iniFile, string section, string key, Boolean standard = false)
        {
            string val = clsINIFile.ReadIniValue(iniFile, section, key);

            if (val == "1")
            {
                return true;
            }
            else if (val == "0")
            {
                return false;
            }
            else
            {
                return standard;
            }
        }

        /// <summary>
        /// Returns an old folder setting in the form the new installation stores. Empty gives "",
        /// and a rooted path is returned as it is.
        /// </summary>
        private string GetPath(BanCoTyp old, string iniFile, string section, string key)
        {
            string value = clsINIFile.ReadIniValue(iniFile, section, key);

            if (string.IsNullOrEmpty(value))
            {
                return "";
            }
            else if (Path.IsPathRooted(value))
            {
                return value;
            }
            else
            {
                // A relative value is first resolved against the old root, to test whether the
                // folder really exists.
                string path = Banco.Option.BralaLia.GetFullPath(old.RootPath, value);
                if (Directory.Exists(path))
                {
                    value = Banco.Option.BralaLia.GetRelativePath(path, BanCoNeu.RootPath);
                    // An empty relative path, or one starting with a backslash, is replaced by the
                    // new CurUser folder.
                    if (String.IsNullOrWhiteSpace(value) || value.StartsWith(@"\"))
                    {
                        return BanCoNeu.CurUser;
                    }
                    else
                        return value;
                }
                else
                {
                    // A relative folder that does not exist under the old root is returned
                    // unchanged, still relative.
                    return value;
                }
            }
        }

        /// <summary>
        /// Applies one old dock setting of the form "pos:align:state:height", which needs at least
        /// four parts. Each part is applied only when it falls in range, otherwise the template
        /// value stays.
        /// </summary>
        private void GetDockElement(Banco.Serialize.DockBar dock,string key, string iniFile)
        {
            if(dock != null)
            {
                string str = clsINIFile.ReadIniValue(iniFile, "DockBar",key);
                if (!string.IsNullOrEmpty(str))
                {
                    string[] values = str.Split(':');
                    if(values.Length > 3)
                    {
                        int pos = Banco.Procs.MibelixProcs.StringToInt(values[0]);
                        // Positions 1 to 6 are taken as they are.
                        if(pos > 0 && pos < 7)
                        {
                            dock.Pos = pos;
                        }

                        // The old alignment counts from 1 and the new one from 0, so 1 to 3 become
                        // 0 to 2.
                        int align = Banco.Procs.MibelixProcs.StringToInt(values[1]) - 1;
                        if (align >= 0 && align < 3)
                        {
                            dock.Align = align;
                        }

                        int state = Banco.Procs.MibelixProcs.StringToInt(values[2]);
                        if (state >= 0 && state < 3)
                        {
                            // States 0 and 1 swap meaning between the formats, and 2 is kept. For
                            // example, an old 0 becomes 1.
                            if (state == 0)
                                dock.State = 1;
                            else if (state == 1)
                                dock.State = 0;
                            else
                                dock.State = 2;

                        }

                        int height = Banco.Procs.MibelixProcs.StringToInt(values[3]);
                        if (height > 300)
                        {
                            // Old heights above 300 are scaled by integer division by 30, e.g. 450
                            // becomes 15. Smaller values keep the template height.
                            dock.Height = height / 30;
                        }
                    }
                }
            }
        }

        #endregion


        /// <summary>
        /// Logs and shows any exception escaping a UI handler. Setting Handled lets the application
        /// keep running.
        /// </summary>
        private void OnDispatcherUnhandledException(object sender, DispatcherUnhandledExceptionEventArgs e)
        {
            Log.Add("Unhandled Exception: " + e.Exception.ToString());
            string mes = "Ein Fehler ist aufgetreten:\n" + e.Exception.ToString();
            MessageBox.Show(mes, "Fehler - Convert", MessageBoxButton.OK, MessageBoxImage.Error);
            e.Handled = true;
        }

        private void cmdCancel_Click(object sender, RoutedEventArgs e)
        {
            // Closes without converting. No file has been changed before Start is clicked.
            Close();
        }

        /// <summary>
        /// Asks for a stick folder and detects which version lives there. banco is updated in place
        /// and true is returned only when a version was recognized.
        /// </summary>
        private Boolean GetPathUSB(ref BanCoTyp banco)
        {
            Log.Add("GetPathUSB: Start");
            System.Windows.Forms.FolderBrowserDialog fdb = new System.Windows.Forms.FolderBrowserDialog();
            fdb.SelectedPath = banco.RootPath;
            fdb.Description = "Bitte wählen Sie den Pfad der USB-Version, aus der die Daten übernommen werden sollen";

            if (fdb.ShowDialog() == System.Windows.Forms.DialogResult.Cancel)
            { 
                Log.Add("GetPathUSB: Cancel");
                return false;
            }

            banco.RootPath = fdb.SelectedPath;
            Log.Add("GetPathUSB: RootPath =" + banco.RootPath);
            // Adds the trailing separator before the checks, because they append file names
            // directly.
            if (!banco.RootPath.EndsWith(@"\")) banco.RootPath += @"\";

            if (Directory.Exists(banco.RootPath))
            {
                // Checks the layout from version 8 on first. If that fails, CheckUSB7 sets
                // FixDaten back to the older Daten folder and tries again.
                if (CheckUSBAb8(ref banco))
                {
                    System.Windows.MessageBox.Show("Im gewählten Verzeichnis wurde die USB-Version von MIBELIX-BanCo " + banco.Version.ToString() + " gefunden.", "USB-Version", System.Windows.MessageBoxButton.OK, System.Windows.MessageBoxImage.Information);
                    return true;
                }
                else if (CheckUSB7(ref banco))
                {
                    System.Windows.MessageBox.Show("Im gewählten Verzeichnis wurde die USB-Version von MIBELIX-BanCo " + banco.Version.ToString() + " gefunden.", "USB-Version", System.Windows.MessageBoxButton.OK, System.Windows.MessageBoxImage.Information);
                    return true;
                }
                else
                { 
                    System.Windows.MessageBox.Show("Im gewählten Verzeichnis konnte keine gültige USB-Version gefunden werden", "USB-Version", System.Windows.MessageBoxButton.OK, System.Windows.MessageBoxImage.Warning);
                    return false;
                }

            }
            else
            {
                // A folder chosen in the dialog may still not exist, e.g. when the stick was
                // removed.
                System.Windows.MessageBox.Show("Das gewählte Verzeichnis existiert nicht");
                return false;
            }
        }


        /// <summary>
        /// Detects an older stick layout by Daten\\BanCoAll.ini, whose [Update] Version must be
        /// longer than four characters.
        /// </summary>
        private Boolean CheckUSB7(ref BanCoTyp banco)
        {
            Log.Add("Check USB-Version 7");
            banco.FixDaten = banco.RootPath + @"Daten\";
            GetSettings(ref banco, true);
            if (System.IO.File.Exists(banco.FixDaten + "BanCoAll.ini"))
            {
                Log.Add("GetPathUSB: BanCoAll.ini existiert");
                string Version = clsINIFile.ReadIniValue(banco.FixDaten + "BanCoAll.ini", "Update", "Version");
                Log.Add("GetPathUSB: version=" + Version);
                if (Version.Length > 4)
                {
                    // Only the first character is read as the version, e.g. "7.0.12" gives 7. A
                    // result below 2 is treated as 7, since that is the oldest convertible
                    // version.
                    banco.Version = int.Parse(Version.Substring(0, 1));
                    // Wird ab 7 unterstützt
                    if (banco.Version < 2) banco.Version = 7;
                    // File names follow the same rule as installed versions, with the user
                    // database below CurUser and the license in AllUser.
                    if (banco.Version < 7) banco.UserDat = banco.CurUser + "UserDat" + banco.Version + ".dat";
                    else banco.UserDat = banco.CurUser + "UserDat" + banco.Version + ".udb";
                    Log.Add("GetPathUSB: UserDat=" + banco.UserDat);
                    banco.LizFile = banco.AllUser + "BanCo" + banco.Version + ".dat";
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Detects a stick from version 8 on by FixData\\Version.ini together with USB.ini in the
        /// root.
        /// </summary>
        private Boolean CheckUSBAb8(ref BanCoTyp banco)
        {
            Log.Add("Check USB-Version ab 8");
            banco.FixDaten = banco.RootPath + @"FixData\";
            GetSettings(ref banco, true);
            if (File.Exists(banco.FixDaten + "Version.ini") && File.Exists(banco.RootPath + "USB.ini"))
            {
                Log.Add("GetPathUSB: Version.ini + USB.ini existiert");
                string Version = clsINIFile.ReadIniValue(banco.FixDaten + "Version.ini", "Version", "Version");
                Log.Add("CheckUSB: version=" + Version);
                // The major version is the text before the first dot, which must be at index 1 to
                // 3. For example, "9.1.2" gives 9 and "10.0.5" gives 10.
                int pos = Version.IndexOf(@".");
                Log.Add("CheckUSB: Pos=" + pos);
                if (Version.Length > 4 && pos > 0 && pos < 4)
                {
                    banco.Version = Banco.Procs.MibelixProcs.StringToInt(Version.Substring(0, pos));
                    // A parsed version below 2 is not accepted, and the caller falls back to
                    // CheckUSB7.
                    if (banco.Version < 2)
                    { 
                        Log.Add(" Exit: Version = " + banco.Version);
                        return false;
                    }
                    banco.UserDat = banco.CurUser + @"UserDat" + banco.Version.ToString() + ".udb";

                    Log.Add("CheckUSB8: UserDat=" + banco.UserDat);
                    banco.LizFile = banco.Version < 10 ? banco.AllUser + "BanCo" + banco.Version + ".dat" : banco.FixDaten + BanCoKonstanten.LIZ_FILE;   // version 10 keeps it in FixData
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Copies every file matching wildcard from fromDir to toDir, overwriting targets. Names
        /// not starting with AddToFileName get it as a prefix. Errors are shown and logged but not
        /// rethrown.
        /// </summary>
        private void CopyFiles(string fromDir, string toDir, string wildcard, string AddToFileName = "")
        {
            try
            {
                string[] files = System.IO.Directory.GetFiles(fromDir, wildcard);
                foreach (string s in files)
                {
                        string fileName = System.IO.Path.GetFileName(s);

                    // With an empty prefix every name matches, so files keep their names. With
                    // "BPD_" only names already starting with it keep theirs.
                    if (fileName.StartsWith(AddToFileName))
                    {
                        System.IO.File.Copy(System.IO.Path.Combine(fromDir, fileName), System.IO.Path.Combine(toDir, fileName), true);
                    }
                    else
                    {
                        System.IO.File.Copy(System.IO.Path.Combine(fromDir, fileName), System.IO.Path.Combine(toDir, AddToFileName + fileName), true);
                    }

                }
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.ToString(), "CopyFiles");
                Out("Fehler: " + ex.ToString());
            }
        }

        /// <summary>
        /// Copies the old license to BanCoNeu.LizFile, replacing any existing one, for sources from
        /// version 8 on. A version 7 license is left alone and only logged.
        /// </summary>
        private void ConvertLicenseFile(BanCoTyp old)
        {
            Out("Alte Lizenzdatei: " + old.LizFile);
            if (File.Exists(old.LizFile))
            {
                Out("Alte Lizenzdatei existiert");
                if (old.Version >= 8)
                {
                    if (File.Exists(BanCoNeu.LizFile))
                    {
                        Out("  Delete: " + BanCoNeu.LizFile);
                        File.Delete(BanCoNeu.LizFile);
                    }
                    Out("Datei Kopieren: " + old.LizFile + " nach " + BanCoNeu.LizFile);
                    File.Copy(old.LizFile, BanCoNeu.LizFile);
                }
                else
                {
                    Log.Add("Lizenzdatei aus Version 7 nicht konvertieren.");
                }
            }
        }

        /// <summary>
        /// Updates the USB path panel and the info text for the newly selected entry.
        /// </summary>
        private void cboVersion_SelectionChanged(object sender, System.Windows.Controls.SelectionChangedEventArgs e)
        {
            // Without a selection there is nothing to cast or show.
            if (cboVersion.SelectedItem == null) return;
            BanCoTyp banco = (BanCoTyp)cboVersion.SelectedItem;
            // USB entries show their current root in the path box. The info text is left as it
            // was.
            if (banco.IsUSBVersion)
            {
                spPfadUSB.Visibility = Visibility.Visible;
                txtPfadUSB.Text = banco.RootPath;
            }
            else
            {
                spPfadUSB.Visibility = Visibility.Collapsed;
                // A local entry explains that data moves from the PC into the stick, and version 7
                // warns about data it cannot carry over.
                if (banco.IsLocalVersion)
                {
                    tbInfo.Visibility = Visibility.Visible;
                    tbInfo.Text = "Die Daten werden aus der aktuell lokal auf dem PC installierten Version in die USB-Version übernommen.";
                }
                else if (banco.Version == 7)
                {
                    tbInfo.Visibility = Visibility.Visible;
                    tbInfo.Text = "WICHTIG: Aus Version 7 können leider keine in der Datenbank gespeicherten Kontoauszüge oder Ihre Freischalt-Daten übernommen werden. Falls Sie elektronische Kontoauszüge in der Datenbank gespeichert haben, können Sie ggf. erst auf Version 9 umsteigen (als kostenlose Testversion) und dann nochmal aus Version 9 konvertieren.";
                }
                else
                {
                    tbInfo.Visibility = Visibility.Collapsed;
                }
            }
        }

        /// <summary>
        /// Lets the user pick the stick folder for the selected USB entry and stores the detected
        /// installation back in the list.
        /// </summary>
        private void btnPfadUSB_Click(object sender, System.Windows.RoutedEventArgs e)
        {
            BanCoTyp banco = (BanCoTyp)cboVersion.SelectedItem;
            if (GetPathUSB(ref banco))
            {
                int index = cboVersion.SelectedIndex;
                // The cast produced a copy, so the updated entry must replace the list item.
                // Reselecting the index keeps it selected and shown.
                cboVersion.Items[index] = banco;
                cboVersion.SelectedIndex = index;
                txtPfadUSB.Text = banco.RootPath;
            }
        }
    }
}
