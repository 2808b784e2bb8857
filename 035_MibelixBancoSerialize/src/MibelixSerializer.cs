/*
 * Loads and saves user settings, all-users settings and colour layouts as UTF-8 XML through
 * XmlSerializer. A constructor or LoginUser sets the file paths and the mode and reads the files
 * at once, and Write later uses the mode to pick which files to save. When a settings file fails
 * to parse, it is renamed with a ".defekt" suffix, replaced by a copy of the fix-data file, and
 * read again. The first card reader in the all-users data is mirrored to and from the
 * "CT-StandardReader" section through BralaLia. Dock bar lookups fall back to the fix-data file
 * and add what they find to the current user's data, so a later Write stores it.
 */
#region using

using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Media;
using System.Windows.Documents;
using System.Xml.Serialization;
using System.IO;
using System.Windows.Controls;
using System.Windows.Markup;
using Mibelix.Banco.Option;

#endregion

namespace Mibelix.Banco.Serialize
{
    #region class definition

    public class MibelixSerializer
    {
        #region Definition
        /// <summary>
        /// Set by the constructors and LoginUser; Write reads it to decide whether the current-user
        /// file is saved or only the all-users file.
        /// </summary>
        private eSerializeModus Modus;
        /// <summary>
        /// CheckVersion compares the stored current-user number with this value and runs the update
        /// only when they differ.
        /// </summary>
        public const int VERSION_NR = 1000;     // fortlaufende Numerierung, max ca 1.000.000.000, da Int32

        #region Private members
        /// <summary>
        /// The read methods treat an empty path as "not configured" and return without touching the
        /// loaded object.
        /// </summary>
        private string mCurUserFile = "";
        private string mAllUsersFile = "";
        private string mColorsFile = "";
        private string mColorsDirectory = "";
        /// <summary>
        /// Only the three-argument LoginUser sets this, for shared layouts; SetLayout builds
        /// non-"EigenesLayout" paths from it.
        /// </summary>
        private string mLayoutDirectory = "";
        /// <summary>
        /// Template file: it is copied over a corrupt settings file, and it is the source of
        /// default dock bars.
        /// </summary>
        private string mFixDataFile = "";

        #endregion

        #region Public members

        /// <summary>
        /// These objects start as fresh defaults, so the accessors return an object even when no
        /// file has been read.
        /// </summary>
        private CurrentUser mibelixCurUser = new CurrentUser();
        private AllUsers mibelixAllUsers = new AllUsers();
        private MibelixColors mibelixColors = new MibelixColors();

        #endregion

        #endregion

        #region Constructors

        /// <summary>
        /// Leaves every path empty and reads nothing; the data stays at its defaults until
        /// LoginUser or the property setters are used.
        /// </summary>
        public MibelixSerializer()
        {

        }

        /// <summary>
        /// The fix-data path is stored before ReadAllUsers because recovery from a corrupt file
        /// copies that file over it.
        /// </summary>
        public MibelixSerializer(string sAllUsersFile, string sFixDatallUsersFile)
        {
            mFixDataFile = sFixDatallUsersFile;
            mAllUsersFile = sAllUsersFile;
            Modus = eSerializeModus.AllUsers;
            mibelixAllUsers = new AllUsers();
            ReadAllUsers();

        }

        /// <summary>
        /// No fix-data path is set here. If the file is corrupt, the copy in ReadCurrentUserCatch
        /// throws on the empty path, and the inner catch leaves the file renamed and the settings
        /// at defaults.
        /// </summary>
        public MibelixSerializer(string sOptFile)
        {
            mCurUserFile = sOptFile;
            Modus = eSerializeModus.CurUser;
            mibelixCurUser = new CurrentUser();
            ReadCurrentUser();
        }

        /// <summary>
        /// Any mode other than CurUser treats sOptFile as the all-users file.
        /// </summary>
        public MibelixSerializer(string sOptFile, eSerializeModus eMod)
        {
            Modus = eMod;

            if (Modus == eSerializeModus.CurUser)
            {
                mCurUserFile = sOptFile;
                mibelixCurUser = new CurrentUser();
                ReadCurrentUser();
            }
            else
            {
                mAllUsersFile = sOptFile;
                mibelixAllUsers = new AllUsers();
                ReadAllUsers();
            }
        }

        /// <summary>
        /// Reads the file, imports reader data from the ini when the first reader has no name, and
        /// saves without writing the ini back. If the file is missing, the object already held is
        /// written, which creates it.
        /// </summary>
        public void ConvertAllUsers(string sAllUsersFile)
        {
            mAllUsersFile = sAllUsersFile;
            ReadAllUsers();
            CheckBanCoAllini();
            WriteAllUsers(false);
        }

        #endregion

        /// <summary>
        /// With layout "EigenesLayout" colours come from UserLayoutPath, otherwise from the shared
        /// directory, which is also kept for SetLayout. Paths are joined without a separator, so
        /// directories need a trailing backslash. For example, "C:\L\" and layout "Blau" give
        /// "C:\L\Blau.ac10".
        /// </summary>
        public void LoginUser(string sOptFile, string sLayoutDirectory, string UserLayoutPath)
        {
            mCurUserFile = sOptFile;
            Modus = eSerializeModus.CurUser;
            mibelixCurUser = new CurrentUser();
            ReadCurrentUser();
            if (mibelixCurUser.Option.Setting.Layout == "EigenesLayout")
            {
                mColorsDirectory = UserLayoutPath;
            }
            else
            {
                mColorsDirectory = sLayoutDirectory;
                mLayoutDirectory = sLayoutDirectory;
            }
            mColorsFile = mColorsDirectory + mibelixCurUser.Option.Setting.Layout + ".ac10";
            ReadColors();
        }
        /// <summary>
        /// Always loads from sLayoutDirectory and leaves mLayoutDirectory unchanged.
        /// </summary>
        public void LoginUser(string sOptFile, string sLayoutDirectory)
        {
            mCurUserFile = sOptFile;
            Modus = eSerializeModus.CurUser;
            mibelixCurUser = new CurrentUser();
            ReadCurrentUser();
            mColorsDirectory = sLayoutDirectory;
            mColorsFile = mColorsDirectory + mibelixCurUser.Option.Setting.Layout + ".ac10";
            ReadColors();
        }

        /// <summary>
        /// "EigenesLayout" loads from the folder of the current-user file and leaves the stored
        /// Layout setting as it is. Any other name is stored in the settings and loaded from
        /// mLayoutDirectory with a backslash inserted. mColorsDirectory is not updated in that
        /// branch, so the default fallback in ReadColors still uses the earlier directory.
        /// </summary>
        public void SetLayout(string layout)
        {
            if (layout == "EigenesLayout")
            {
                mColorsDirectory = Path.GetDirectoryName(mCurUserFile);
                mColorsFile = mColorsDirectory + "\\EigenesLayout.ac10";
            }
            else
            {
                mibelixCurUser.Option.Setting.Layout = layout;
                mColorsFile = mLayoutDirectory + "\\" + mibelixCurUser.Option.Setting.Layout + ".ac10";
            }
            ReadColors();
        }

        /// <summary>
        /// Must be set before a read for corrupt-file recovery or dock bar fallbacks to work.
        /// Assigning it later does not read anything again.
        /// </summary>
        public string FixData
        {
            get { return mFixDataFile; }
            set { mFixDataFile = value; }
        }

        public MibelixSerializer ShallowCopy()
        {
          // MemberwiseClone copies the field references, so the copy shares the same CurrentUser,
          // AllUsers and colour objects. Only the paths and the mode can then diverge.
          return (MibelixSerializer)this.MemberwiseClone();
        }

        #region Private members

        /// <summary>
        /// A missing or unset file keeps the current object. On a parse failure the reader is
        /// closed before recovery so that the file can be renamed. If recovery throws, the settings
        /// fall back to a new default object.
        /// </summary>
        private void ReadCurrentUser()
        {
            if (mCurUserFile == "") return;

            if (!File.Exists(mCurUserFile)) return;


            // Opening the stream is outside the try, so an error while opening (for example a
            // locked file) reaches the caller.
            StreamReader reader = new StreamReader(mCurUserFile, System.Text.Encoding.UTF8);
            try
            {
                XmlSerializer xmlSerializer = new XmlSerializer(typeof(CurrentUser));
                mibelixCurUser = (CurrentUser)(xmlSerializer.Deserialize(reader));
                reader.Close();
            }
            catch
            {

                try
                {
                    reader.Close();
                    ReadCurrentUserCatch();
                    return;
                }
                catch
                {
                    reader.Close();
                    mibelixCurUser = new CurrentUser();
                }
            }

        }
        /// <summary>
        /// The old ".defekt" copy is deleted first because File.Move fails when the target exists.
        /// The file is then moved, the template is copied into the original path, and that copy is
        /// read. Any exception propagates to ReadCurrentUser.
        /// </summary>
        private void ReadCurrentUserCatch()
        {
            MessageBox.Show("Die Optionendatei '" + mCurUserFile + "' ist beschädigt.\r\n\r\nDie Datei wird umbenannt. Dadurch gehen keine wichtigen Daten verloren.", "MIBELIX-BanCo 10");
            File.Delete(mCurUserFile + ".defekt");
            File.Move(mCurUserFile, mCurUserFile + ".defekt");
            File.Copy(mFixDataFile, mCurUserFile);

            StreamReader reader = new StreamReader(mCurUserFile, System.Text.Encoding.UTF8);
            XmlSerializer xmlSerializer = new XmlSerializer(typeof(CurrentUser));
            mibelixCurUser = (CurrentUser)(xmlSerializer.Deserialize(reader));
            reader.Close();
        }

        /// <summary>
        /// A missing file leaves the current object unchanged. After a successful read,
        /// CheckBanCoAllini may fill the first reader from the ini.
        /// </summary>
        private void ReadAllUsers()
        {
            if (mAllUsersFile == "") return;

            if (!File.Exists(mAllUsersFile))
            {
                return;
                // Falls die AllUsers-Datei nicht existiert, muss diese bereits im Vorfeld erstellt werden.
            }

            StreamReader reader = new StreamReader(mAllUsersFile, System.Text.Encoding.UTF8);

            try
            {

                XmlSerializer xmlSerializer = new XmlSerializer(typeof(AllUsers));
                mibelixAllUsers = (AllUsers)(xmlSerializer.Deserialize(reader));
                reader.Close();
                CheckBanCoAllini();
            }
            catch
            {
                // The reader is closed first so File.Move can rename the file. The recovery steps
                // below are not guarded, so a missing or unreadable fix-data file raises to the
                // caller.
                reader.Close();

                MessageBox.Show("Die Optionendatei '" + mAllUsersFile + "' ist beschädigt.\r\nDie Datei wird umbenannt.", "MIBELIX-BanCo 10");
                File.Delete(mAllUsersFile + ".defekt");
                File.Move(mAllUsersFile, mAllUsersFile + ".defekt");
                File.Copy(mFixDataFile, mAllUsersFile);

                reader = new StreamReader(mAllUsersFile, System.Text.Encoding.UTF8);
                XmlSerializer xmlSerializer = new XmlSerializer(typeof(AllUsers));
                mibelixAllUsers = (AllUsers)(xmlSerializer.Deserialize(reader));
                reader.Close();
                CheckBanCoAllini();
            }
        }

        /// <summary>
        /// A missing layout file falls back to "MIBELIX-BanCo10.ac10" in the same directory. If
        /// that is missing too, the colours already loaded stay unchanged. Load errors are only
        /// shown, never thrown.
        /// </summary>
        private void ReadColors()
        {
            try
            {
                // An unset path returns before the default fallback is tried.
                if (mColorsFile == "") return;

                if (!File.Exists(mColorsFile))
                {
                    mColorsFile = mColorsDirectory + "\\MIBELIX-BanCo10.ac10";  // Ausweichen auf Standardfile
                    if (!File.Exists(mColorsFile)) return;
                }

                StreamReader   reader = new StreamReader(mColorsFile, System.Text.Encoding.UTF8);
                XmlSerializer xmlSerializer = new XmlSerializer(typeof(MibelixColors));
                // The colour object is replaced only after deserialization succeeds, so on failure
                // the previous colours remain.
                mibelixColors = (MibelixColors)(xmlSerializer.Deserialize(reader));
                reader.Close();
            }
           catch (Exception ex)
            {
                // The message names the stored layout setting, not the file path that failed.
                System.Windows.MessageBox.Show("Das Layout '" + mibelixCurUser.Option.Setting.Layout + "' kann nicht geladen werden\n" + ex.Message, "ReadColors");

            }
        }

        /// <summary>
        /// Only the current-user version number is checked. The update receives all three objects
        /// by ref and may replace them. The new number is saved only when Write runs afterwards.
        /// </summary>
        private void CheckVersion()
        {
           
            if (mibelixCurUser.Version.Nummer != VERSION_NR)
            {
                MibelixUpdate.UpdateSerializer(ref mibelixAllUsers, ref mibelixCurUser, ref mibelixColors);
                // Nach erfolgreichem Update für die Zukunft die Serializerversion anheben:
                mibelixCurUser.Version.Nummer = VERSION_NR;
            }
        }
        /// <summary>
        /// In AllUsers mode only the all-users file and the ini are written. Otherwise the user
        /// file is written, and also the all-users file when its path is known, so shared values
        /// such as the last user are kept.
        /// </summary>
        public void Write()
        {
            if (Modus == eSerializeModus.AllUsers) WriteAllUsers(true);
            else
            {
                WriteCurrentUser();
                if(!string.IsNullOrEmpty(mAllUsersFile)) WriteAllUsers(true);
            }
        }
        /// <summary>
        /// Overwrites LayoutPath + layout + ".ac10" and makes that the current colours file.
        /// LayoutPath needs a trailing separator.
        /// </summary>
        public void WriteColors(string LayoutPath)
        {
            XmlSerializer xmlSerializer = new XmlSerializer(typeof(MibelixColors));
            mColorsFile = LayoutPath + mibelixCurUser.Option.Setting.Layout + ".ac10";
            using (TextWriter writer = new StreamWriter(mColorsFile, false, System.Text.Encoding.UTF8))
            {
                xmlSerializer.Serialize(writer, mibelixColors);
            }
        }
        /// <summary>
        /// The null check comes before the StreamWriter is created, so an existing file is not
        /// emptied when there is nothing to write.
        /// </summary>
        private void WriteCurrentUser()
        {
            XmlSerializer xmlSerializer = new XmlSerializer(typeof(CurrentUser));
            if (mibelixCurUser == null)
            {
                System.Windows.MessageBox.Show("Ein Fehler ist aufgetreten", "Fehler beim Schreiben der Einstellungsdatei: Einstellungen sind leer");
                return;
            }
            using (TextWriter writer = new StreamWriter(mCurUserFile, false, System.Text.Encoding.UTF8))
            {
                xmlSerializer.Serialize(writer, mibelixCurUser);
            }
        }

        /// <summary>
        /// Passing false skips mirroring to the ini, as ConvertAllUsers does.
        /// </summary>
        private void WriteAllUsers(bool bAllIni = true)
        {
            // Auch wenn wir im Benutzermodus sind, können einzelne Elemente in den Allusers geschrieben werden. Z.B. Lastuser oder Lastsection
            XmlSerializer xmlSerializer = new XmlSerializer(typeof(AllUsers));
            using (TextWriter writer = new StreamWriter(mAllUsersFile, false, System.Text.Encoding.UTF8))
            {
                xmlSerializer.Serialize(writer, mibelixAllUsers);
            }
            if(bAllIni) WriteBanCoAllini();
        }

        /// <summary>
        /// Only the first reader is mirrored, and only when it has a driver or a reader name.
        /// Booleans become "1" or "0", Port is always "1", SPE feeds both SecurePIN flags, and the
        /// reader name goes to both Cardreader and usePCSCReader.
        /// </summary>
        private void WriteBanCoAllini()
        {
            if (mibelixAllUsers.Readers.Reader.Count > 0)
            {
                if (!string.IsNullOrEmpty(mibelixAllUsers.Readers.Reader[0].Driver) || !string.IsNullOrEmpty(mibelixAllUsers.Readers.Reader[0].Reader))
                {
                    BralaLia.WriteIni("CT-StandardReader", "Driver", mibelixAllUsers.Readers.Reader[0].Driver, true);
                    BralaLia.WriteIni("CT-StandardReader", "Port", "1", true);
                    BralaLia.WriteIni("CT-StandardReader", "UseSecurePIN", mibelixAllUsers.Readers.Reader[0].UseSPE ? "1" : "0", true);
                    BralaLia.WriteIni("CT-StandardReader", "HasSecurePIN", mibelixAllUsers.Readers.Reader[0].SPE?"1": "0", true);
                    BralaLia.WriteIni("CT-StandardReader", "HasPCSCSecurePIN", mibelixAllUsers.Readers.Reader[0].SPE ? "1" : "0", true);
                    BralaLia.WriteIni("CT-StandardReader", "usePCSC", mibelixAllUsers.Readers.Reader[0].UsePCSC ? "1" : "0", true);
                    BralaLia.WriteIni("CT-StandardReader", "Cardreader", mibelixAllUsers.Readers.Reader[0].Reader, true);
                    BralaLia.WriteIni("CT-StandardReader", "usePCSCReader", mibelixAllUsers.Readers.Reader[0].Reader, true);
                    BralaLia.WriteIni("CT-StandardReader", "Timeout1", mibelixAllUsers.Readers.Reader[0].Timeout1.ToString(), true);
                    BralaLia.WriteIni("CT-StandardReader", "Timeout2", mibelixAllUsers.Readers.Reader[0].Timeout2.ToString(), true);
                    BralaLia.WriteIni("CT-StandardReader", "IsSecoder", mibelixAllUsers.Readers.Reader[0].IsSecoder ? "1" : "0", true);
                    BralaLia.WriteIni("CT-StandardReader", "Manufacturer", mibelixAllUsers.Readers.Reader[0].Manufacturer, true);
                    BralaLia.WriteIni("CT-StandardReader", "LogActive", mibelixAllUsers.Setting.ChipcardLog ? "1" : "0", true);
                }
            }
        }
        /// <summary>
        /// Inverse of WriteBanCoAllini: it imports only when the first reader has no name and the
        /// ini has a driver. Exceptions are swallowed, so a missing reader list or ini does not
        /// stop loading.
        /// </summary>
        private void CheckBanCoAllini()
        {
            try
            {
                if (mibelixAllUsers.Readers.Reader.Count > 0)
                {
                    string sReader = mibelixAllUsers.Readers.Reader[0].Reader;
                    string driver = BralaLia.ReadIni("CT-StandardReader", "Driver", true);
                    if (string.IsNullOrEmpty(sReader) && !string.IsNullOrEmpty(driver))
                    {
                        mibelixAllUsers.Readers.Reader[0].Driver = BralaLia.ReadIni("CT-StandardReader", "Driver", true);
                        mibelixAllUsers.Readers.Reader[0].Port = 1;
                        mibelixAllUsers.Readers.Reader[0].SPE = BralaLia.ReadIni("CT-StandardReader", "HasSecurePIN", true) == "1";
                        // PCSCSPE follows SPE because the ini's HasPCSCSecurePIN value is also
                        // written from SPE.
                        mibelixAllUsers.Readers.Reader[0].PCSCSPE = mibelixAllUsers.Readers.Reader[0].SPE;
                        mibelixAllUsers.Readers.Reader[0].UseSPE = BralaLia.ReadIni("CT-StandardReader", "UseSecurePIN", true) == "1";
                        mibelixAllUsers.Readers.Reader[0].UsePCSC = BralaLia.ReadIni("CT-StandardReader", "usePCSC", true) == "1";
                        mibelixAllUsers.Readers.Reader[0].Reader = BralaLia.ReadIni("CT-StandardReader", "Cardreader", true); 
                        // TryParse sets i to 0 when it fails, so a missing or non-numeric timeout
                        // such as "abc" is stored as 0.
                        int i = 0;
                        int.TryParse(BralaLia.ReadIni("CT-StandardReader", "Timeout1", true), out i);
                        mibelixAllUsers.Readers.Reader[0].Timeout1 = i;
                        int.TryParse(BralaLia.ReadIni("CT-StandardReader", "Timeout2", true), out i);
                        mibelixAllUsers.Readers.Reader[0].Timeout2 = i;
                        mibelixAllUsers.Readers.Reader[0].Manufacturer = BralaLia.ReadIni("CT-StandardReader", "Manufacturer", true);
                    }
                }
            }
            catch { }
        }
        #endregion

        #region Public members
        /// <summary>
        /// Setters replace the held objects, and Write serializes whatever is assigned at that
        /// time.
        /// </summary>
        public AllUsers AllUsers
        {
            get { return mibelixAllUsers; }
            set { mibelixAllUsers = value; }
        }

        public CurrentUser CurUser
        {
            get { return mibelixCurUser; }
            set { mibelixCurUser = value; }
        }
        public MibelixColors Colors
        {
            get { return mibelixColors; }
            set { mibelixColors = value; }
        }
        #endregion

        //-------------------------------------------------------
        // Dockbar _#Dockbar
        //-------------------------------------------------------
        #region Dockbar ausgelagert  10.0.0.0

        /// <summary>
        /// Liefert eine gespeicherte DockBar 
        /// </summary>
        /// <param name="sDockBarPage">Die Seite des Bars (z.B. des DialogTabs), muss mit dem der Datei übereinstimmen</param>
        /// <param name="sDockBar">Der entsprechende Hauptname der DockBar (z.B. "DockBarÜberweisung")</param>
        /// <returns>Die DockBar, oder Null, wenn sie nicht gefunden wird</returns>
        public DockBar DockBar(string sDockBarPage, string sDockBar)
        {
            // The user's own bar wins. Otherwise the fix-data file is read again on each call, and
            // null is returned when it is unset or missing. Read errors are rethrown with a
            // "GetDockBar:" prefix.
            DockBar dbReturn = this.mibelixCurUser.DockBar(sDockBarPage, sDockBar);

            if (dbReturn == null)
            {
                CurrentUser curFix = new CurrentUser();
                try
                {
                    if (mFixDataFile == "") return null;

                    if (!File.Exists(mFixDataFile))
                    {
                        return null;
                    }


                    StreamReader reader = new StreamReader(mFixDataFile, System.Text.Encoding.UTF8);
                    XmlSerializer xmlSerializer = new XmlSerializer(typeof(CurrentUser));
                    curFix = (CurrentUser)(xmlSerializer.Deserialize(reader));
                    reader.Close();

                }
                catch (Exception ex)
                {
                    throw new Exception("GetDockBar:\n" + ex.ToString(), ex);
                }
                DockBar dbFix = null;
                DockPage dP = curFix.GetDockPage(sDockBarPage);
                if (dP != null)
                {
                    dbFix = dP.GetDockBar(sDockBarPage, sDockBar);
                    // The whole template page is added to the user's data, so the next lookup
                    // finds it there and Write saves it.
                    if (dbFix != null) this.mibelixCurUser.DockBars.Add(dP);
                }
                return dbFix;
            }
            else
                return dbReturn;
        }

        /// <summary>
        /// Liefert die gespeicherten DockBars einer Seite
        /// </summary>
        /// <param name="sDockBarPage">Die Seite des Bars (z.B. des DialogTabs), muss mit dem der Datei übereinstimmen</param>
        /// <returns>Die DockBars der Seite (Null, wenn die Fixdatei fehlt)</returns>
        public List<DockBar> DockBars(string sDockBarPage)
        {
            // Errors from the user lookup are ignored and null is treated as empty, so both lead
            // to the template fallback.
            List<DockBar> listDBReturn = new List<DockBar>(); 

            try
            {
               listDBReturn = this.mibelixCurUser.PageDockBars(sDockBarPage);
            } catch { }
            if(listDBReturn == null) listDBReturn = new List<DockBar>();
            if (listDBReturn.Count < 1)
            {

                // The user's existing page, if there is one, is reused and gets the template list
                // below.
                DockPage dockP = this.mibelixCurUser.GetDockPage(sDockBarPage);

                CurrentUser curFix = new CurrentUser();
                try
                {
                    if (mFixDataFile == "") return null;

                    if (!File.Exists(mFixDataFile))
                    {
                        return null;
                    }


                    StreamReader reader = new StreamReader(mFixDataFile, System.Text.Encoding.UTF8);
                    XmlSerializer xmlSerializer = new XmlSerializer(typeof(CurrentUser));
                    curFix = (CurrentUser)(xmlSerializer.Deserialize(reader));
                    reader.Close();

                }
                catch (Exception ex)
                {
                    throw new Exception("GetDockBar:\n" + ex.ToString(), ex);
                }
                // When the template has no bars for the page, null is returned and nothing is
                // added.
                listDBReturn = curFix.PageDockBars(sDockBarPage);
                if (listDBReturn != null)
                {
                    if (dockP == null)
                    {
                        // Without an existing page, a new one keyed by the page name holds the
                        // template bars.
                        dockP = new DockPage();
                        dockP.Key = sDockBarPage;
                    }
                    dockP.PageDockBars = listDBReturn;
                    this.mibelixCurUser.DockBars.Add(dockP);
                }
                return listDBReturn;
            }                    
            else
                return listDBReturn;
        }
        #endregion Dockbar ausgelagert

        //-------------------------------------------------------
        // GridTable _#GridTable
        //-------------------------------------------------------

        #region Gridtable ausgelagert
        public GridTable Grid(string sGrid)
        {
            // Returns null when no user settings object is held.
            if (mibelixCurUser == null) return null;
            return this.mibelixCurUser.Grid.Table(sGrid);
        }
        public void AddGrid(GridTable gt)
        {
            if (mibelixCurUser == null) return;
            // Appends without checking for a table of the same name.
            this.mibelixCurUser.Grid.Tables.Add(gt);
        }

        #endregion

        public Form WPFWindow(string Key)
        {
            // Returns a new empty Form rather than null when no user settings object is held.
            if (mibelixCurUser == null) return new Form();
            return this.mibelixCurUser.GetWindow(Key);
        }
        /// <summary>
        /// Returns the rate of the first entry whose Währung matches exactly (case-sensitive), or 0
        /// when there is none or no all-users data. For example, entries "USD" 1.1 and "usd" 1.2
        /// with input "usd" return 1.2.
        /// </summary>
        public double Kurs(string Währung)
        {
            if (mibelixAllUsers == null) return 0;
            foreach (MibelixUmKurs a in mibelixAllUsers.UmrechnungKurse.Kurs)
            {
                if (a.Währung == Währung)
                {
                    return a.Kurs;
                }
            }
            return 0;
        }
    }
    /// <summary>
    /// Both members start as new instances, so reading Flag or Setting yields an object even when
    /// the XML has no such element, since XmlSerializer builds the object through the parameterless
    /// constructor.
    /// </summary>
    public class Options
    {
        public Flags Flag = new Flags();
        public Settings Setting = new Settings();

        public Options()
        {
        }
    }
    #endregion  // Ausgelagerte Procedures 
}
