/*
 * Describes one message file entry and stores it in the messages table of a local database file
 * that is opened anew for each call. DbPath builds that file's location once from the base path
 * setting and caches it. CheckAndCopyDb copies the file from the system path when it is missing
 * there. SaveToDb inserts or overwrites the row for DateiNummer, and MarkAsRead changes only its
 * read flag.
 */
using Mibelix.Banco.Comm;
using Mibelix.Banco.Db;
using Mibelix.Banco.Secure;

namespace Mibelix.Banco.Comm
{
    public class clsFileInfo
    {
        public int	  DateiNummer;	// Dateinummer für Download
        public int    AnzeigeDauer;
        public int    Wichtigkeit;
        public string	DateiName;
        public string Typ;
        public string	VonDatum;
        public string	BisDatum;
        public string Titel;		// überschrift des Eintrags
        public bool   IsRead;
        // keine Datenbankfelder
        public string BankBLZ;
        public string BankName;
        public string BankURL;

        public void	MarkAsRead()		// diese Datei als gelesen markieren
        {
            IsRead = true;
            // The in-memory flag is already set, so it stays true even when no row with this
            // number exists; unlike SaveToDb this does not call CheckAndCopyDb first.
            Connection db = clsSecure.OpenConnection(DbPath);
            RecordSet rs = new RecordSet("SELECT * FROM messages WHERE nr = " + DateiNummer.ToString(),
                                         db);
            if (!rs.EOF)
            {
                rs.SetLong("read", 1);
                rs.Update();
            }
            rs.Close();
            db.Close();
        }

        public bool SaveToDb()
        {
            if (CheckAndCopyDb())
            {
                Connection db = clsSecure.OpenConnection(DbPath);
                RecordSet rs = new RecordSet("SELECT * FROM messages WHERE nr = " + DateiNummer.ToString(),
                                            db);
                // With no row for this number a new one is added; otherwise the existing row is
                // overwritten, so saving twice does not duplicate the entry.
                if (rs.EOF)
                {
                    rs.AddNew();
                }

                rs.SetLong("nr", DateiNummer);
                rs.SetLong("type", 0);
                rs.SetValue("filename", DateiName);
                rs.SetValue("validfrom", VonDatum);
                rs.SetValue("validto", BisDatum);
                rs.SetValue("url", "");
                rs.SetLong("priority", Wichtigkeit);
                rs.SetLong("displaytime", AnzeigeDauer);
                rs.SetValue("headline", Titel);
                rs.SetValue("file", "");
                // Saving always resets the stored read flag to 0, whatever IsRead holds.
                rs.SetLong("read", 0);

                rs.Update();
                rs.Close();
                db.Close();
                return true;
            }
            else
                return false;
        }

        private static string mDbPath = "";

        // Static
        public static string DbPath
        {
            get
            {
                // Computed on first access and cached for the process, so a later change of the
                // base path setting is not picked up.
                if (mDbPath == "")
                {
                    mDbPath = Option.BralaLia.GetSetting(Option.BralaLia.mibelixSettings.alfsBasePath) +
                                              "MibelixCom.ai10";
                }
                return mDbPath;
            }
        }

        public static bool CheckAndCopyDb()
        {
            if (System.IO.File.Exists(DbPath))
            {
                return true;
            }
            else
            {
                string source = Option.BralaLia.GetSetting(Option.BralaLia.mibelixSettings.alfsSystemPath) + "MibelixCom.ai10";
                if (System.IO.File.Exists(source))
                {
                    // File.Copy is called without overwrite; this branch only runs when the target
                    // does not exist.
                    System.IO.File.Copy(source, DbPath);
                    return true;
                }
                else
                {
                    System.Windows.MessageBox.Show("Datei " + source + " nicht gefunden. Bitte installieren Sie MIBELIX-BanCo neu.", "Fehler MibelixComm",
                                                   System.Windows.MessageBoxButton.OK, System.Windows.MessageBoxImage.Hand);
                    return false;
                }
            }
        }
    }
}
