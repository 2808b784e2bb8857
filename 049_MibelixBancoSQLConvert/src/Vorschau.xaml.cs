/*
 * Wizard page that runs the whole database conversion when Plausi is called and writes progress
 * lines into the list box lst. It exports the open database Global.gDB to an Access .mdb file
 * through MibelixADOExport, then runs the external MibelixDbKonverter.exe to move that file to SQL
 * Server, then rewrites text columns in the Daten, Auswertungen and Benutzer tables and renames
 * several columns. Each stage starts only after the previous one succeeded; a failure adds a
 * message and makes Plausi return false.
 */
using System;
using System.Data;
using System.Diagnostics;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media.Effects;
using System.Windows.Shapes;
using Mibelix.Banco.Controls;
using Microsoft.Win32;
using System.IO;
using Mibelix.Banco;
using Mibelix.Banco.Db;
using Mibelix.Banco.Export;
using Mibelix.Banco.Wizard;
using Mibelix.Banco.Option;
using Mibelix.Banco.SQLConvert;

namespace Mibelix.Banco.SQLConvert
{
    /// <summary>
    /// Interaktionslogik für Vorschau.xaml
    /// </summary>
    public partial class Vorschau : MibelixWizardPage
    {

        // Returns the grid of current page.
        public System.Windows.Controls.Grid GetGrid()
        {
            return grd;
        }


        public Vorschau()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Nothing is prepared on load; all work happens in Plausi.
        /// </summary>
        public override bool OnLoad()
        {
            return true;
        }

        /// <summary>
        /// Does the conversion itself; true means every stage finished, false means a stage stopped
        /// with a message in lst.
        /// </summary>
        public override bool Plausi()
        {
            string cPath;
            string cSqlPath;
            string cLogPath;
            int iExit = 0;

            try
            {
                // Reset first, so any early return or exception leaves the result at 0; it becomes
                // 1 only at the very end.
                Global.gResult = 0;

                // All three paths sit next to the current database file, e.g. D:\x\Kasse.db gives
                // D:\x\Kasse.mdb, D:\x\Kasse.alfsql10 and D:\x\AdoExport.log.
                cPath = System.IO.Path.GetDirectoryName(Global.gDB.DBPath()) + @"\" + System.IO.Path.GetFileNameWithoutExtension(Global.gDB.DBPath()) + ".mdb";
                cSqlPath = System.IO.Path.GetDirectoryName(Global.gDB.DBPath()) + @"\" + System.IO.Path.GetFileNameWithoutExtension(Global.gDB.DBPath()) + ".alfsql10";
                cLogPath = System.IO.Path.GetDirectoryName(Global.gDB.DBPath()) + @"\AdoExport.log";

                lst.Visibility = Visibility.Visible;
                lst.Items.Add("Ihre Datenbank wird in das Access-Format konvertiert");

                // ShowDialog blocks until the export dialog closes, so ResultString is read only
                // after the export has ended.
                MibelixADOExport adoExport = new MibelixADOExport(Global.gDB, cPath, Global.pwdSql);
                adoExport.ShowDialog();

                string text = adoExport.ResultString;

                // An empty ResultString means the export succeeded; any text is shown as the error
                // and the conversion stops.
                if (text != "")
                {
                    lst.Items.Add(text);
                    return false;
                }
                else
                {
                    lst.Items.Add("Die Konvertierung in das Access-Format wurde erfolgreich abgeschlossen");

                    lst.Items.Add("Die Access-Datenbank wird auf den SQL-Server übertragen"); 
                    
                    try
                    {
                        // The setting value is joined directly to the file name, so it must
                        // already end with a path separator.
                        string program = BralaLia.GetSetting(BralaLia.mibelixSettings.MIBELIX) + "MibelixDbKonverter.exe";

                        ProcessStartInfo info = new ProcessStartInfo();
                        info.FileName = program;
                        // Each path is wrapped in quotes so paths containing spaces reach the
                        // converter as single arguments, e.g. -mdbpath "D:\x\Kasse.mdb"
                        // -dbserverpath "D:\x\Kasse.alfsql10" -logpath "D:\x\AdoExport.log".
                        info.Arguments = "-mdbpath " + "\"" + cPath + "\"" +
                                        " -dbserverpath " + "\"" + cSqlPath + "\"" +
                                        " -logpath " + "\"" + cLogPath + "\"";

                        Process proc = Process.Start(info);
                     
                        int processId = proc.Id;
                        Process p = Process.GetProcessById(processId);
                        // Blocks until the converter exits; ExitCode can only be read after the
                        // process has ended.
                        p.WaitForExit();

                        iExit = proc.ExitCode;
                    }
                    catch (Exception ex)
                    {
                        // A failure to start the converter, such as a missing executable, ends the
                        // conversion here rather than in the outer handler.
                        lst.Items.Add(ex.Message);
                        return false;
                    }

                    // Only an exit code of 1 or higher counts as success; 0 or a negative code is
                    // reported as a cancel.
                    if (iExit < 1)
                    {
                        lst.Items.Add("SQL-Konverter wurde abgebrochen");
                        return false;
                    }
                    else
                    {
                        lst.Items.Add("Die Übertragung auf den SQL-Server wurde erfolgreich abgeschlossen");

                        lst.Items.Add("Die Daten werden auf dem SQL-Server bearbeitet");
                        // Opens the SQL Server database the converter produced, through the same
                        // .alfsql10 path passed as -dbserverpath.
                        Mibelix.Banco.Db.Connection cn = new Mibelix.Banco.Db.Connection(cSqlPath);

                        Mibelix.Banco.Db.RecordSet rs = new Mibelix.Banco.Db.RecordSet("Select * from Daten", cn);
                        rs.MoveFirst();
                        string cData = "";
                        long nTyp = 0;

                        while (!rs.EOF)
                        {
                            nTyp = rs.GetLong("Typ");

                            // Only rows of these list types are rewritten; rows of any other type
                            // stay unchanged.
                            if (nTyp == (long)MibelixDbManager.ListenTyp.ltBeleg |
                                nTyp == (long)MibelixDbManager.ListenTyp.ltAuftrag |
                                nTyp == (long)MibelixDbManager.ListenTyp.ltBestellung |
                                nTyp == (long)MibelixDbManager.ListenTyp.ltKatalog |
                                nTyp == (long)MibelixDbManager.ListenTyp.ltRegler)
                            {
                                cData = rs.GetValue("Daten");
                                // In each of the three columns, '§' becomes a tab and '#' becomes
                                // the NUL character, e.g. "a§b#" turns into "a", tab, "b", NUL.
                                cData = cData.Replace('§', '\x09');
                                cData = cData.Replace('#', '\x0000');
                                rs.SetValue("Daten", cData);

                                cData = rs.GetValue("SQLBefehl");
                                cData = cData.Replace('§', '\x09');
                                cData = cData.Replace('#', '\x0000');
                                rs.SetValue("SQLBefehl", cData);

                                cData = rs.GetValue("Schluessel");
                                cData = cData.Replace('§', '\x09');
                                cData = cData.Replace('#', '\x0000');
                                rs.SetValue("Schluessel", cData);


                                // Update writes the changed row back before the cursor moves on.
                                rs.Update();
                            }

                            rs.MoveNext();
                        }

                        rs.Close();

                        rs = new RecordSet("Select * from Auswertungen", cn);
                        rs.MoveFirst();
                        cData = "";
                        nTyp = 0;

                        while (!rs.EOF)
                        {
                            nTyp = rs.GetLong("Typ");

                            // Same rewrite as for Daten, but filtered by report types instead of
                            // list types.
                            if (nTyp == (long)MibelixDbManager.ReportType.ltFibu |
                                nTyp == (long)MibelixDbManager.ReportType.ltNotizen |
                                nTyp == (long)MibelixDbManager.ReportType.ltStamm |
                                nTyp == (long)MibelixDbManager.ReportType.ltKatalog |
                                nTyp == (long)MibelixDbManager.ReportType.ltRegler |
                                nTyp == (long)MibelixDbManager.ReportType.ltBestellung |
                                nTyp == (long)MibelixDbManager.ReportType.ltDefault)
                            {
                                cData = rs.GetValue("Daten");
                                cData = cData.Replace('§', '\x09');
                                cData = cData.Replace('#', '\x0000');
                                rs.SetValue("Daten", cData);

                                cData = rs.GetValue("SQLBefehl");
                                cData = cData.Replace('§', '\x09');
                                cData = cData.Replace('#', '\x0000');
                                rs.SetValue("SQLBefehl", cData);

                                cData = rs.GetValue("Schluessel");
                                cData = cData.Replace('§', '\x09');
                                cData = cData.Replace('#', '\x0000');
                                rs.SetValue("Schluessel", cData);

                                rs.Update();
                            }

                            rs.MoveNext();
                        }

                        rs.Close();

                        rs = new RecordSet("Select * from Benutzer", cn);
                        rs.MoveFirst();
                        cData = "";
                        nTyp = 0;

                        // Unlike the two loops above, every Benutzer row is rewritten, and only
                        // its Rechte column.
                        while (!rs.EOF)
                        {
                            cData = rs.GetValue("Rechte");
                            cData = cData.Replace('§', '\x09');
                            cData = cData.Replace('#', '\x0000');
                            rs.SetValue("Rechte", cData);

                            rs.Update();

                            rs.MoveNext();
                        }

                        // The renames must come after the loops, because those loops still address
                        // the columns by their old names SQLBefehl and Schluessel.
                        lst.Items.Add("Die Datenbank Spalten werden bearbeitet");
                        // sp_rename with 'COLUMN' renames table.column in the dbo schema in place.
                        cn.Execute("sp_rename 'dbo.Auswertungen.SQLBefehl', 'SQL', 'COLUMN';");
                        cn.Execute("sp_rename 'dbo.Auswertungen.Schluessel', 'Key', 'COLUMN';");

                        cn.Execute("sp_rename 'dbo.Aufträge.MibelixMemo', 'Memo', 'COLUMN';");
                        cn.Execute("sp_rename 'dbo.Aufträge.TANNummer', 'TAN', 'COLUMN'");

                        cn.Execute("sp_rename 'dbo.Bankdaten.TANNummer', 'TAN', 'COLUMN'");
                        cn.Execute("sp_rename 'dbo.Bestand.MibelixMemo', 'Memo', 'COLUMN';");

                        cn.Execute("sp_rename 'dbo.Daten.SQLBefehl', 'SQL', 'COLUMN';");
                        cn.Execute("sp_rename 'dbo.Daten.Schluessel', 'Key', 'COLUMN';");

                        cn.Execute("sp_rename 'dbo.Empfänger.MibelixMemo', 'Memo', 'COLUMN';");

                        cn.Execute("sp_rename 'dbo.Kategorien.Anzahl', 'Count', 'COLUMN';");

                        cn.Execute("sp_rename 'dbo.Optionen.Konvert', 'Convert', 'COLUMN';");
                    }


                }
            }
            catch (Exception ex)
            {
                // Any exception from the export, the record set work or the renames ends up here:
                // the short message goes to lst, the full exception text goes to a message box,
                // and gResult stays 0.
                lst.Items.Add("Ein Fehler ist aufgetreten:");
                lst.Items.Add(ex.Message);

                MessageBox.Show("Ein Fehler ist aufgetreten:\r\n" + ex.ToString(), "Konvert Datenbank nach SQL-Server", MessageBoxButton.OK, MessageBoxImage.Error);

                return false;
            }

            lst.Items.Add("Konvertierung erfolgreich");
            // The source database is closed only after a complete run; gResult 1 marks the
            // success.
            Global.gDB.Close();
            Global.gResult = 1;

            return true;
        }
    }
}
