/*
 * Copies the tables of the open source database (Global.gDB) into a new .mdb file made from the
 * HbLeer10.mdb template. A progress window and the list box lst report each table, and a log named
 * AdoExport.log beside the target records the results. Window_Loaded runs the export as soon as
 * the window loads, then closes it, choosing the plain copy or the server variant by
 * Global.gbADOSql. Both variants read each source table row by row, rename a few columns to the
 * target's names, convert values by a column type code and commit with Update. The server variant
 * also rebuilds Optionen, re-encrypts listed columns and appends marker rows to Daten. Progress,
 * cancel checks and results flow through the shared prg field and Global.gsInfo, which
 * ResultString exposes once the window has closed.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.IO;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Input;
using System.Windows.Shapes;
using Mibelix.Banco.Controls;
using Mibelix.Banco.Db;
using Mibelix.Banco.Option;
using Mibelix.Banco.Procs;

namespace Mibelix.Banco.Export 
  {
  /// <summary>
  /// Interaction logic for ADOExport.xaml
  /// </summary>

  public partial class MibelixADOExport : Window
    {
    // 2015-02-24 Erweiterung
    MibelixProgress prg;

    /// <summary>
    /// Full path of the target file. The template is copied here, and AdoExport.log is written into
    /// the same directory, replacing any earlier log.
    /// </summary>
    string mADOFile = "";
    /// <summary>
    /// Password applied to the target file with ChangePassword right after the file is created;
    /// only the first constructor assigns it.
    /// </summary>
    string mPassword = "";

    /// <summary>
    /// Plain export: sets only the two fields, so the run mode and the source connection come from
    /// whatever Global already holds.
    /// </summary>
    public MibelixADOExport( String Password, String sFile )
      {
      InitializeComponent( );

      mPassword = Password;
      mADOFile = sFile;
      }

    /// <summary>
    /// Server export: stores the source connection and the SQL password in Global and sets
    /// Global.gbADOSql, which makes Window_Loaded pick DoADOExportForSQLServer.
    /// </summary>
    public MibelixADOExport(Connection db, String sFile, String pwdSql)
      {
      InitializeComponent();

      Global.gDB      = db;
      mADOFile        = sFile;
      Global.gbADOSql = true;
      Global.pwdSql   = pwdSql;
      }

    /// <summary>
    /// Returns Global.gsInfo. The export methods fill it with the last table error or, via
    /// doCancel, with the cancel notice, so read it after the window has closed.
    /// </summary>
    public string ResultString
      {
      get { return Global.gsInfo; }
      }

    /// <summary>
    /// The export runs synchronously inside Loaded. The window closes itself when the chosen method
    /// returns, whether the export finished, was canceled or stopped early on a failed file copy.
    /// </summary>
    private void Window_Loaded( object sender, RoutedEventArgs e )
      {
      if( Global.gbADOSql) DoADOExportForSQLServer( );
      else                 DoADOExport( );
      this.Close( );
      }

    /// <summary>
    /// Plain copy: each source table except sqlite_sequence and Benutzer is read into a recordset,
    /// and its rows are added one by one to a recordset on the same table in the target, then
    /// committed with one Update per table. Daten and Auswertungen drop rows whose Typ is 3 or 15.
    /// Umsätze drops rows with KontoID 0 or EditStatus above 20, and Aufträge drops rows with an
    /// empty Kennung.
    /// </summary>
    private void DoADOExport( )
      {
      Connection          db        = null;
      String              sDate     = "";
      String              sValue    = "";  
      // The log is opened before anything else and overwritten on every run; both exit paths of
      // this method close it.
      StreamWriter        log       = new StreamWriter( System.IO.Path.GetDirectoryName( mADOFile ) + "\\AdoExport.log", false );

      int                 iTable, iCnt, iI, iMax, iCount;
      String              sInfo, sText, sInf1;
      RecordSet           dbOpt = null, dbAdo = null, dbSql = null;
      List<String>        lTables;

      // ADO-Datendatei in die mdb mit sqllib erstellen
      try
        {
        lst.Items.Add("Datenbank " + Global.gDB.DBPath() + " in ACCESS Format exportieren" );
        log.WriteLine("Datenbank " + Global.gDB.DBPath( ) + " in ACCESS Format exportieren" );

        // The target starts as a copy of the empty template in the application path; File.Copy
        // with overwrite set to true replaces an existing file at mADOFile.
        String sLeer = BralaLia.GetSetting( BralaLia.mibelixSettings.mibelixAppPath ) + "HbLeer10.mdb";
        File.Copy( sLeer, mADOFile, true );
        db = new Connection( mADOFile, "", false );

        lst.Items.Add( "Datenbankdatei " + mADOFile + " wurde erstellt" );
        log.WriteLine( "Datenbankdatei " + mADOFile + " wurde erstellt" );

        // If copying, opening or changing the password fails, the catch shows and logs the error
        // and returns before the progress window exists, so prg is not touched on that path.
        db.ChangePassword( mPassword );
        }
      catch( Exception err )
        {
        MessageBox.Show("Ein Fehler ist aufgetreten: " + Environment.NewLine 
                         + err.Message, "Datenbank in ACCESS Format exportieren", MessageBoxButton.OK, MessageBoxImage.Error );
        log.WriteLine("Ein Fehler ist aufgetreten: " + err.Message );
        log.Close( );
        return;
        }

      // NewProgress has to run before the table loop, because the loop reads prg.Canceled and
      // calls SetProgress, and both use prg.
      NewProgress( "Datenbank in ACCESS Format exportieren", "Start", false );

      iTable = 0;
      iCnt   = 0;
      iCount = 0;
      iMax   = 0;

      sInfo  = "";
      sText  = "";
      sInf1  = "";
      
      dbOpt   = null;
      dbAdo   = null;
      dbSql   = null;
       
      
      // Table names come from the source connection. iTable counts all of them, including those
      // the loop skips, and is the denominator of the progress percentage.
      lTables = Global.gDB.Tables();
      List<string> lAdoCols = new List<string>();

      iTable = lTables.Count;
      foreach (String sTable in lTables)
         {
         // sqlite_sequence is SQLite's internal table; it is skipped before iCnt is raised, so it
         // does not advance the table counter.
         if (sTable == "sqlite_sequence") continue; 

         iCnt++;
         try
            {
            // Benutzer is skipped inside the try after iCnt has already been raised, so it still
            // counts toward the progress percentage.
            if (sTable == "Benutzer") continue;

            //  table optionen abfrage ohne wo klausel (ohne order by clause ebenfalls optimieren)             
            if(sTable == "Optionen") dbOpt = new RecordSet("Select * from [" + sTable  + "]", Global.gDB);
            else                     dbOpt = new RecordSet("Select * from [" + sTable  + "] order by ID", Global.gDB);

            // Optionen is read without ordering and every other table is read ordered by ID.
            // Reading starts at the first row, and RecordCount feeds the "n of m" progress text.
            dbOpt.MoveFirst();
            iCount = dbOpt.RecordCount;
            // The progress text is refreshed every iMax rows: a table with 1200 rows refreshes
            // every 100 rows, and one with 300 rows every 10 rows.
            iMax = iCount > 500 ? 100 : 10;
            iI = 0;

            // 2015-02-11 Mit SqlLib die Daten in der Datei anlegen
            dbAdo = new RecordSet( "Select * from [" + sTable + "]", db );  // db == Ziel
            // The column list comes from the source's cached schema and decides which values are
            // copied; the target recordset dbAdo opened just above only receives them.
            lAdoCols  = Global.gDB.Columns( sTable );  // Jetzt aus dem Cache die Spalten lesen

            sInfo = "Exportiere " + sTable + ": ";
            lst.Items.Add(sInfo);
            lst.ScrollIntoView(lst.Items[lst.Items.Count - 1]);
            // The percentage uses integer division: the 3rd of 12 tables gives 3*100/12 = 25.
            SetProgress(iCnt * 100 / iTable, "Exportiere " + sTable);
            
            if (sTable == "Daten" || sTable == "Auswertungen")
               {
               while (!dbOpt.EOF)
                  {
                  int iTyp = dbOpt.GetLong("Typ");
                  // Rows whose Typ is 3 or 15 are not written and do not raise iI, so the running
                  // count covers only copied rows.
                  if (iTyp != 3 && iTyp != 15)
                     {
                     iI++;
                     dbAdo.AddNew();
                     foreach (String col in lAdoCols)  // hier werden die Spalten gemappt
                        {
                        try
                           {
                           // The type code is read from the target recordset under the source
                           // column name. iTyp is reused here, which is harmless because the row
                           // filter above has already been applied.
                           iTyp = dbAdo.GetTyp(col);
                           // 2015-02-10: Diese Mimik ist nötig, well die beiden Bibliotheken andere Namen bzw. Typen 
                           // für die Spalte vorsehen, also muss reingeschrieben werden in den ANderen Namen
                           switch (col)
                              {
                              // Six columns have different names in the target. For example,
                              // source Count is written to target Anzahl and Key to Schluessel;
                              // every other column keeps its name. The same mapping is repeated in
                              // every copy loop below.
                              case "Count":
                                 sInf1 = "Anzahl";
                                 break;
                              case "Memo":
                                 sInf1 = "MibelixMemo";
                                 break;
                              case "Convert":
                                 sInf1 = "Konvert";
                                 break;
                              case "SQL":
                                 sInf1 = "SQLBefehl";
                                 break;
                              case "TAN":
                                 sInf1 = "TANNummer";
                                 break;
                              case "Key":
                                 sInf1 = "Schluessel";
                                 break;
                              default:
                                 sInf1 = col;
                                 break;
                              }

                           // Type code 1 is copied as a long and 2 as a bool, and 3 is the date
                           // case. Any other code copies the value as a string.
                           switch (iTyp)
                              {
                              case 1:
                                 dbAdo.SetLong(sInf1, dbOpt.GetLong(col));
                                 break;
                              case 2:
                                 dbAdo.SetBool(sInf1, dbOpt.GetBool(col));
                                 break;
                              case 3:   // Date Time
                                 sDate = dbOpt.GetValue(col);
                                 // An empty date becomes today's short date string. A value
                                 // holding '.' or ':' is taken as already formatted and passed
                                 // through; anything else goes through ConvHbci2DateString.
                                 if (sDate == "")
                                    sText = DateTime.Now.ToShortDateString();
                                 else
                                    {
                                    if (sDate.IndexOf('.') > -1)
                                       sText = sDate;
                                    else if (sDate.IndexOf(':') > -1)
                                       sText = sDate;
                                    else
                                       sText = sDate.ConvHbci2DateString();
                                    }

                                 dbAdo.SetValue(sInf1, sText);
                                 break;
                              /* 2015-02-10: etwas umständlich, Strings werden aber in SqlLib anders behandelt als in ADOLib, 
                               daher wird die Verarbeitung hier komplett neu behandelt */
                              default:  
                                 sValue = dbOpt.GetValue(col);
                                 // In the Daten, SQL and KEY columns, tabs become '§' and NUL
                                 // characters become '#' before the string is written.
                                 if (col == "Daten" || col =="SQL" || col == "KEY")
                                    {
                                    sValue = sValue.Replace('\t', '§');
                                    sValue = sValue.Replace('\0', '#');
                                    }
                                 dbAdo.SetValue(sInf1, sValue);
                                 break;
                              }
                           }
                        catch (Exception ee )
                           {
                           // A failing column is logged with the table name and skipped; the row
                           // is still added with the other columns.
                           log.WriteLine(sTable + ": " + ee.Message);
                           continue;
                           }
                        }
                     }
               
                  // The cursor advances before the cancel check. A cancel breaks out of the row
                  // loop, but the Update below still commits the rows added so far.
                  dbOpt.MoveNext();

                  if (prg.Canceled)
                     break;

                  // iI grows only for copied rows, so a run of skipped rows repeats the same
                  // refresh whenever iI already sits on a multiple of iMax, including 0 at the
                  // start.
                  if (iI % iMax == 0)
                     {
                     sText = sInfo + "Eintrag " + iI.ToString() + " von " + iCount.ToString();
                     lst.Items[lst.Items.Count - 1] = sText;
                     SetProgress(iCnt * 100 / iTable, sText);

                     if (prg.Canceled)
                        break;
                     }
                  }   // Ende Daten und Auswertungen

               try
                  {
                  // One Update per table commits every row added since the recordset was opened. A
                  // failure is logged, and the method goes on to the summary line.
                  dbAdo.Update();
                  }
               catch ( Exception err )
                  {
                  log.WriteLine(sTable + " - Update : " + err.Message);
                  }


               // A cancel stops the whole table loop here, after the partial table has been
               // committed.
               if (prg.Canceled)
                  break;

               // The summary reports iCount, the number of source rows read, not the number
               // actually written.
               sText = sInfo + iCount.ToString() + " Einträge wurden exportiert";
               lst.Items[lst.Items.Count - 1] = sText;
               log.WriteLine(sText);
               }
            else
               {
               // Setzen der Ergebnisse
               while (!dbOpt.EOF)
                  {
                  // In Umsätze and Aufträge, skipped rows still raise iI, so the progress count
                  // covers every row read.
                  if (sTable == "Umsätze" && dbOpt.GetLong("KontoID") == 0)
                     {
                     iI++;
                     }
                  else if (sTable == "Umsätze" && dbOpt.GetLong("EditStatus") > 20)
                     {
                     iI++;
                     }
                  else if (sTable == "Aufträge" && string.IsNullOrEmpty(dbOpt.GetValue("Kennung")))
                     {
                     iI++;
                     }
                  else
                     {
                     iI++;
                     dbAdo.AddNew();
                     foreach (String col in lAdoCols)
                        {
                        try
                           {
                           int iTyp = dbAdo.GetTyp(col);
                           switch (col)
                              {
                              case "Count":
                                 sInf1 = "Anzahl";
                                 break;
                              case "Memo":
                                 sInf1 = "MibelixMemo";
                                 break;
                              case "Convert":
                                 sInf1 = "Konvert";
                                 break;
                              case "SQL":
                                 sInf1 = "SQLBefehl";
                                 break;
                              case "TAN":
                                 sInf1 = "TANNummer";
                                 break;
                              case "Key":
                                 sInf1 = "Schluessel";
                                 break;
                              default:
                                 sInf1 = col;
                                 break;
                              }

                           switch (iTyp)
                              {
                              case 1:
                              dbAdo.SetLong( sInf1, dbOpt.GetLong( col ) );
                                 break;
                              case 2:
                              dbAdo.SetBool(sInf1, dbOpt.GetBool(col));
                                 break;
                              case 3:   // Date Time
                              sDate = dbOpt.GetValue( col );

                                 if (sDate == "")
                                    sText = DateTime.Now.ToShortDateString();
                                 else
                                    {
                                    if (sDate.IndexOf('.') > -1)
                                       sText = sDate;
                                    else if (sDate.IndexOf(':') > -1)
                                       sText = sDate;
                                    else
                                       sText = sDate.ConvHbci2DateString();
                                    }

                                 dbAdo.SetValue(sInf1, sText);
                                 break;
                              default:
                                 // Apart from the name mapping, this default branch differs from
                                 // the Daten/Auswertungen one: the tab/NUL replacement is not
                                 // applied here.
                                 sValue = dbOpt.GetValue(col);

                                 // An empty Icon, OrderID, MsgID or PmtInfID is written as a
                                 // single space, so the target never receives an empty string in
                                 // these columns.
                                 switch (col)
                                    {
                                    case "Icon":
                                    case "OrderID":
                                    case "MsgID":
                                    case "PmtInfID":
                                       if (string.IsNullOrEmpty(sValue))
                                          {
                                          sValue = " ";
                                          }
                                       break;
                                    }
                                 
                                 dbAdo.SetValue(sInf1, sValue);
                                 break;
                              }
                           }
                        catch (Exception err)
                           {
                           log.WriteLine(sTable + ": " + err.Message);
                           continue;
                           }
                        }                        
                     }
                  dbOpt.MoveNext();

                  if (prg.Canceled)
                     break;

                  if (iI % iMax == 0)
                     {
                     sText = sInfo + "Eintrag " + iI.ToString() + " von " + iCount.ToString();
                     lst.Items[lst.Items.Count - 1] = sText;
                     SetProgress(iCnt * 100 / iTable, sText);
                     if (prg.Canceled)
                        break;
                     }
                  }

               try
                  {
                  // As in the branch above, a single Update commits the table, and a failure is
                  // only logged.
                  dbAdo.Update();
                  }
               catch (Exception Err)
                  {
                  log.WriteLine(sTable + " - Update : " + Err.Message);
                  }
               if (prg.Canceled)
                  break;

               // 2015-02-26: Test ob alle Buchungen exportiert wurden
               if (sTable == "Umsätze")
                  {
                  // After Umsätze, the log records the source row count from count(*), which
                  // includes the skipped rows, plus the last booking on both sides for comparison.
                  dbSql = new RecordSet("select count(*) from umsätze", Global.gDB);
                  sText = sInfo + dbSql.GetLong("count(*)").ToString() + " Einträge sollte exportiert werden";
                  log.WriteLine(sText);

                  // dbOpt was read ordered by ID, so MoveLast reaches the row with the highest ID.
                  // dbAdo.MoveLast reads the last row held by the target recordset.
                  dbOpt.MoveLast();
                  sText = "Letzte Buchung : " + dbOpt.GetValue("Buchungsdatum") + ", " + dbOpt.GetValue("Buchungsid");   
                  log.WriteLine(sText);
                  dbAdo.MoveLast();
                  sText = "Letzte Buchung ADO : " + dbAdo.GetValue("Buchungsdatum") + ", " + dbAdo.GetValue("Buchungsid");
                  log.WriteLine(sText);
                  }


               sText = sInfo + iCount.ToString() + " Einträge wurden exportiert";
               lst.Items[lst.Items.Count - 1] = sText;
               log.WriteLine(sText);
               }
            }
         catch (Exception err)
            {
            // An error outside the per-column handlers ends only the current table. It is shown,
            // logged and stored in Global.gsInfo for ResultString, and the loop moves on to the
            // next table.
            lst.Items.Add("* Fehler beim " + sInfo + ", " + err.Message);
            lst.ScrollIntoView(lst.Items[lst.Items.Count - 1]);
            log.WriteLine("* Fehler beim " + sInfo + ", " + err.Message);
            Global.gsInfo = "Fehler beim " + sInfo + ", " + err.Message;
            }
         }   // end foreach

      // Cleanup closes the log and the progress window first, then the last source and target
      // recordsets and the target connection.
      log.Close();
      CloseProgress();
      dbOpt.Close();
      dbAdo.Close();
      db.Close();

      // The target path is saved as the save path only when neither Global.gbAutoADO nor
      // Global.gbADOSql is set.
      if( !Global.gbAutoADO && !Global.gbADOSql ) BralaLia.SetSetting(BralaLia.mibelixSettings.al_fsSavePath, mADOFile);
      }

   /// <summary>
   /// Server variant: the Optionen row is rebuilt with the encrypted master password, all other
   /// tables are copied with the fields listed in MibelixCrypt.sCrypt re-encrypted, and two marker
   /// rows are appended to "Daten".
   /// </summary>
   void DoADOExportForSQLServer()
      {
      Connection           db        = null;
      String               sDate     = "";
      String               sValue    = "";  
      // Cleared at the start, so after a run with no table error and no cancel, ResultString
      // returns an empty string.
      Global.gsInfo = "";
      System.IO.StreamWriter log       = new System.IO.StreamWriter(System.IO.Path.GetDirectoryName(mADOFile) + "\\AdoExport.log", false);

      int                  iTable, iCnt, iI, iMax, iCount;
      String               sInfo, sText, sInf1;
      RecordSet            dbOpt = null, dbAdo = null, dbSql = null;
      List<String>         lTables, lAdoCols;
      // Holds the column names from MibelixCrypt.sCrypt. Values in these columns are written
      // encrypted with the current key instead of being copied as plain strings.
      List<String>         pwdKeys = new List<string>();
      try
         {
         lst.Items.Add("Datenbank " + Global.gDB.DBPath() + " in ACCESS Format exportieren" );
         log.WriteLine("Datenbank " + Global.gDB.DBPath( ) + " in ACCESS Format exportieren" );

         String sLeer = BralaLia.GetSetting( BralaLia.mibelixSettings.mibelixAppPath ) + "HbLeer10.mdb";
         File.Copy( sLeer, mADOFile, true );
         db = new Connection( mADOFile, "", false );

         lst.Items.Add( "Datenbankdatei " + mADOFile + " wurde erstellt" );
         log.WriteLine( "Datenbankdatei " + mADOFile + " wurde erstellt" );

         db.ChangePassword( mPassword );
         }
      catch( Exception err )
         {
         MessageBox.Show("Ein Fehler ist aufgetreten: " + Environment.NewLine 
                         + err.Message, "Datenbank in ACCESS Format exportieren", MessageBoxButton.OK, MessageBoxImage.Error );
         // Unlike the plain copy, this variant logs the full exception text, including the stack
         // trace.
         log.WriteLine("Ein Fehler ist aufgetreten: " + err.ToString());
         log.Close();
         return;
         }

      NewProgress( "Datenbank in ACCESS Format exportieren", "Start", false );

      iTable = 0;
      iCnt   = 0;
      iCount = 0;
      iMax   = 0;

      sInfo  = "";
      sText  = "";
      sInf1  = "";
      // pwdKeys is checked per column with IndexOf, so a name matches only with exactly the same
      // spelling and case.
      for (int i = 0; i < MibelixCrypt.sCrypt.Length; i++) pwdKeys.Add(MibelixCrypt.sCrypt[i]);

      dbOpt   = null;
      dbAdo   = null;
      dbSql   = null;
      lTables = Global.gDB.Tables();
      // Tables are processed in alphabetical order under the default string comparer.
      lTables = lTables.OrderBy(q => q).ToList(); //umsätze,aufträge,sammelaufträge,daten,auswertungen

      lAdoCols = new List<string>();
      // The standard key is set before the SQL password is encrypted, so slPW is encrypted under
      // that key and not under the key set from the password further down.
      MibelixCrypt.SetStandardKey();
      String slPW = MibelixCrypt.Crypt(Global.pwdSql, 0);   // das verschüsselte PW

      // Optionen is not copied column by column. One new target row takes Version, Benutzer,
      // Konvert, RegelVersion and Zusatz from the source recordset's current row, plus the
      // encrypted password, with Flags set to SQL_SERVER_VERSION.
      dbOpt = new RecordSet("Select * from Optionen", Global.gDB);
      dbAdo = new RecordSet("Select * from Optionen", db );
      dbAdo.AddNew();
      dbAdo.SetLong("Version", dbOpt.GetLong("Version"));
      dbAdo.SetValue("Passwort", slPW);
      dbAdo.SetValue("Benutzer", dbOpt.GetValue("Benutzer"));
      dbAdo.SetLong("Konvert", dbOpt.GetLong("Konvert"));
      dbAdo.SetLong("RegelVersion", dbOpt.GetLong("RegelVersion"));
      dbAdo.SetLong("Flags", MibelixCrypt.SQL_SERVER_VERSION );
      dbAdo.SetValue("Zusatz", dbOpt.GetValue("Zusatz"));
      dbAdo.Update();
      // This recordset is closed here; dbAdo is reopened for each table in the loop.
      dbAdo.Close();

      // Every Crypt call from here on, including the column re-encryption and the check marker,
      // runs under this key.
      MibelixCrypt.ExtractAndSetKey(Global.pwdSql); // jetzt ist der Schlüssel wieder gesetzt zum weiterverarbeiten


      iTable = lTables.Count;
      foreach (String sTable in lTables)
         {
         // Optionen was written above and is skipped here along with sqlite_sequence; both are
         // skipped before iCnt is raised.
         if (sTable == "sqlite_sequence" || sTable == "Optionen") continue; // die nicht verarbeiten

         iCnt++;
         try
            {
            // In this variant every table is read with only rows whose ID is above 0, ordered by
            // ID.
            dbOpt = new RecordSet("Select * from [" + sTable + "] where ID > 0 order by ID", Global.gDB);
            dbOpt.MoveFirst();
            iCount = dbOpt.RecordCount;
            iMax = iCount > 500 ? 100 : 10;
            iI = 0;

            dbAdo = new RecordSet("Select * from [" + sTable + "]", db);  // db == Ziel
            lAdoCols = Global.gDB.Columns(sTable);  // die sind noch decrypted, als erstes prüfen wegen der Spaltenanzahl

            sInfo = "Exportiere " + sTable + ": ";
            lst.Items.Add(sInfo);
            lst.ScrollIntoView(lst.Items[lst.Items.Count - 1]);
            SetProgress(iCnt * 100 / iTable, "Exportiere " + sTable);

            // Daten copies every row, without the Typ filter of the plain copy, and then appends
            // two marker rows after the last copied ID.
            if (sTable == "Daten")
               {
               int iID = 0;
               while (!dbOpt.EOF)
                  {
                  // iID keeps the ID of the last row read, which with the ID ordering is the
                  // highest. If it is 57, the markers get 58 and 59; with no rows it stays 0 and
                  // the markers get 1 and 2.
                  iID = dbOpt.GetLong("ID");
                  int iType = dbOpt.GetLong("Typ");
                  iI++;
                  dbAdo.AddNew();
                  // In Daten, Auswertungen and the general branch, an error in a single column is
                  // swallowed without logging; that column stays unset and the row is still added.
                  foreach (String col in lAdoCols)
                     {
                     try
                        {
                        iType = dbAdo.GetTyp(col);
                        switch (col)
                           {
                           case "Count":
                              sInf1 = "Anzahl";
                              break;
                           case "Memo":
                              sInf1 = "MibelixMemo";
                              break;
                           case "Convert":
                              sInf1 = "Konvert";
                              break;
                           case "SQL":
                              sInf1 = "SQLBefehl";
                              break;
                           case "TAN":
                              sInf1 = "TANNummer";
                              break;
                           case "Key":
                              sInf1 = "Schluessel";
                              break;
                           default:
                              sInf1 = col;
                              break;
                           }

                        switch (iType)
                           {
                           case 1:
                              dbAdo.SetLong(sInf1, dbOpt.GetLong(col));
                              break;
                           case 2:
                              dbAdo.SetBool(sInf1, dbOpt.GetBool(col));
                              break;
                           case 3:   // Date Time
                              sDate = dbOpt.GetValue(col);

                              if (sDate == "")
                                 sText = DateTime.Now.ToShortDateString();
                              else
                                 {
                                 if (sDate.IndexOf('.') > -1)
                                    sText = sDate;
                                 else if (sDate.IndexOf(':') > -1)
                                    sText = sDate;
                                 else
                                    sText = sDate.ConvHbci2DateString();
                                 }

                              dbAdo.SetValue(sInf1, sText);
                              break;

                           default:
                              // Columns not in pwdKeys are copied as strings, with the tab/NUL
                              // rule for Daten, SQL and KEY and the single-space rule for empty
                              // Icon, OrderID, MsgID and PmtInfID. Columns in pwdKeys are written
                              // as their encrypted value.
                              if (pwdKeys.IndexOf(col) < 0)
                                 {
                                 sValue = dbOpt.GetValue(col);
                                 switch (col)
                                    {
                                    case "Daten":
                                    case "SQL":
                                    case "KEY":
                                       sValue = sValue.Replace('\t', '§');
                                       sValue = sValue.Replace('\0', '#');
                                       break;
                                    case "Icon":
                                    case "OrderID":
                                    case "MsgID":
                                    case "PmtInfID":
                                       if (string.IsNullOrEmpty(sValue))
                                          {
                                          sValue = " ";
                                          }
                                       break;
                                    }
                                 dbAdo.SetValue(sInf1, sValue);
                                 }
                              else dbAdo.SetValue(sInf1, MibelixCrypt.Crypt(dbOpt.GetValue(col), 0)); // encrypt values for new db
                              break;
                           }
                        }
                     catch { }
                     }
                  dbOpt.MoveNext();

                  // doCancel returns prg.Canceled unchanged and, when it is true, also sets
                  // Global.gsInfo to the cancel notice.
                  if (doCancel(prg.Canceled))
                     break;

                  if (iI % iMax == 0)
                     {
                     sText = sInfo + "Eintrag " + iI.ToString() + " von " + iCount.ToString();
                     lst.Items[lst.Items.Count - 1] = sText;
                     SetProgress(iCnt * 100 / iTable, sText);
                     if (doCancel(prg.Canceled))
                        break;
                     }
                  }
               // now add the dummy for the PasswordDlg
               dbAdo.AddNew();
               // The first marker row gets the next ID after the last copied row and Typ 200, and
               // holds the encrypted master password in both Daten and Schluessel. Target column
               // names are used directly here, so no name mapping applies.
               int iID2 = iID + 1;
               dbAdo.SetLong("ID", iID2);
               dbAdo.SetLong("Typ", 200);
               dbAdo.SetLong("BankID", 0);
               dbAdo.SetLong("Flag", 0);
               dbAdo.SetValue("Datum", MibelixProcs.ConvDate2Hbci(DateTime.Now));
               dbAdo.SetValue("Zeit", MibelixProcs.ConvTime2Hbci(DateTime.Now));
               dbAdo.SetValue("Titel", "");
               dbAdo.SetValue("Daten", slPW); // das ist das verschlüsselte Master PW
               dbAdo.SetValue("SQLBefehl", "");
               dbAdo.SetValue("Schluessel", slPW);
               // This happens after slPW has been stored, so nothing below reads the SQL password
               // again.
               Global.pwdSql = ""; // ab jetzt mit eigenem PW da wo es benötigt wird

               // add Dummy fpr CheckPassword

               dbAdo.AddNew();
               // The second marker row has Typ 23 and the ID one above the first marker. Its Daten
               // holds a fixed text encrypted under the key set from the SQL password.
               iID2++;
               dbAdo.SetLong("ID", iID2);
               dbAdo.SetLong("Typ", 23);
               dbAdo.SetLong("BankID", 0);
               dbAdo.SetLong("Flag", 0);
               dbAdo.SetValue("Datum", MibelixProcs.ConvDate2Hbci(DateTime.Now));
               dbAdo.SetValue("Zeit", MibelixProcs.ConvTime2Hbci(DateTime.Now));
               dbAdo.SetValue("Titel", "");
               String sCheckPW = MibelixCrypt.Crypt("Check Crypt", 0);
               dbAdo.SetValue("Daten", sCheckPW); 
               dbAdo.SetValue("SQLBefehl", "");
               dbAdo.SetValue("Schluessel", "");
               try
                  {
                  // The single Update after both markers commits the copied Daten rows together
                  // with the two marker rows.
                  dbAdo.Update();
                  }
               catch (Exception err)
                  {
                  log.WriteLine(sTable + " - Update : " + err.Message);
                  }
               if (doCancel(prg.Canceled))
                  break;

               sText = sInfo + iCount.ToString() + " Einträge wurden exportiert";
               lst.Items[lst.Items.Count - 1] = sText;
               log.WriteLine(sText);

               // Without this continue, the table would also fall into the general branch below
               // and be copied a second time.
               continue; // alles durch nächste Tabelle
               }

            // Auswertungen uses the same per-column handling as Daten, but it writes no markers.
            if (sTable == "Auswertungen")
               {
               int iType = 0;
               long iID = 0;
               while (!dbOpt.EOF)
                  {
                  iID = dbOpt.GetLong("ID");
                  iType = dbOpt.GetLong("Typ");
                  iI++;
                  dbAdo.AddNew();
                  foreach (String col in lAdoCols)
                     {
                     try
                        {
                        iType = dbAdo.GetTyp(col);
                        switch (col)
                           {
                           case "Count":
                              sInf1 = "Anzahl";
                              break;
                           case "Memo":
                              sInf1 = "MibelixMemo";
                              break;
                           case "Convert":
                              sInf1 = "Konvert";
                              break;
                           case "SQL":
                              sInf1 = "SQLBefehl";
                              break;
                           case "TAN":
                              sInf1 = "TANNummer";
                              break;
                           case "Key":
                              sInf1 = "Schluessel";
                              break;
                           default:
                              sInf1 = col;
                              break;
                           }

                        switch (iType)
                           {
                           case 1:
                              dbAdo.SetLong(sInf1, dbOpt.GetLong(col));
                              break;
                           case 2:
                              dbAdo.SetBool(sInf1, dbOpt.GetBool(col));
                              break;
                           case 3:   // Date Time
                              sDate = dbOpt.GetValue(col);

                              if (sDate == "")
                                 sText = DateTime.Now.ToShortDateString();
                              else
                                 {
                                 if (sDate.IndexOf('.') > -1)
                                    sText = sDate;
                                 else if (sDate.IndexOf(':') > -1)
                                    sText = sDate;
                                 else
                                    sText = sDate.ConvHbci2DateString();
                                 }

                              dbAdo.SetValue(sInf1, sText);
                              break;

                           default:
                              if (pwdKeys.IndexOf(col) < 0)
                                 {
                                 sValue = dbOpt.GetValue(col);
                                 switch (col)
                                    {
                                    case "Daten":
                                    case "SQL":
                                    case "KEY":
                                       sValue = sValue.Replace('\t', '§');
                                       sValue = sValue.Replace('\0', '#');
                                       break;
                                    case "Icon":
                                    case "OrderID":
                                    case "MsgID":
                                    case "PmtInfID":
                                       if (string.IsNullOrEmpty(sValue))
                                          {
                                          sValue = " ";
                                          }
                                       break;
                                    }

                                 dbAdo.SetValue(sInf1, sValue);
                                 }
                              else dbAdo.SetValue(sInf1, MibelixCrypt.Crypt(dbOpt.GetValue(col), 0));
                              break;
                           }
                        }
                     catch { }
                     }
                  dbOpt.MoveNext();

                  if (doCancel(prg.Canceled))
                     break;

                  if (iI % iMax == 0)
                     {
                     sText = sInfo + "Eintrag " + iI.ToString() + " von " + iCount.ToString();
                     lst.Items[lst.Items.Count - 1] = sText;
                     SetProgress(iCnt * 100 / iTable, sText);
                     if (doCancel(prg.Canceled))
                        break;
                     }
                  }

               try
                  {
                  dbAdo.Update();
                  }
               catch (Exception Err)
                  {
                  log.WriteLine(sTable + " - Update : " + Err.Message);
                  }
               if (doCancel(prg.Canceled))
                  break;

               sText = sInfo + iCount.ToString() + " Einträge wurden exportiert";
               lst.Items[lst.Items.Count - 1] = sText;
               log.WriteLine(sText);

               continue; // alles, next Table
               }
            // Benutzer, which the plain copy skips, is copied here. Only its Rechte column gets
            // the tab/NUL replacement, the empty-value rule does not apply, and column errors are
            // logged.
            if (sTable == "Benutzer")
               {
               while (!dbOpt.EOF)
                  {
                  int iType = dbOpt.GetLong("Typ");
                  iI++;
                  dbAdo.AddNew();
                  foreach (String col in lAdoCols)
                     {
                     try
                        {
                        iType = dbAdo.GetTyp(col);
                        switch (col)
                           {
                           case "Count":
                              sInf1 = "Anzahl";
                              break;
                           case "Memo":
                              sInf1 = "MibelixMemo";
                              break;
                           case "Convert":
                              sInf1 = "Konvert";
                              break;
                           case "SQL":
                              sInf1 = "SQLBefehl";
                              break;
                           case "TAN":
                              sInf1 = "TANNummer";
                              break;
                           case "Key":
                              sInf1 = "Schluessel";
                              break;
                           default:
                              sInf1 = col;
                              break;
                           }

                        switch (iType)
                           {
                           case 1:
                              dbAdo.SetLong(sInf1, dbOpt.GetLong(col));
                              break;
                           case 2:
                              dbAdo.SetBool(sInf1, dbOpt.GetBool(col));
                              break;
                           case 3:   // Date Time
                              sDate = dbOpt.GetValue(col);

                              if (sDate == "")
                                 sText = DateTime.Now.ToShortDateString();
                              else
                                 {
                                 if (sDate.IndexOf('.') > -1)
                                    sText = sDate;
                                 else if (sDate.IndexOf(':') > -1)
                                    sText = sDate;
                                 else
                                    sText = sDate.ConvHbci2DateString();
                                 }

                              dbAdo.SetValue(sInf1, sText);
                              break;

                           default:
                              if (pwdKeys.IndexOf(col) < 0)
                                 {
                                 sValue = dbOpt.GetValue(col);
                                 if (col == "Rechte")
                                    {
                                    sValue = sValue.Replace('\t', '§');
                                    sValue = sValue.Replace('\0', '#');
                                    }
                                 dbAdo.SetValue(sInf1, sValue);
                                 }
                              else dbAdo.SetValue(sInf1, MibelixCrypt.Crypt(dbOpt.GetValue(col), 0));
                              break;
                           }
                        }
                     catch (Exception err)
                        {
                        log.WriteLine(sTable + ": " + err.Message);
                        continue;
                        }
                     }
                  dbOpt.MoveNext();

                  if (doCancel(prg.Canceled))
                     break;

                  if (iI % iMax == 0)
                     {
                     sText = sInfo + "Eintrag " + iI.ToString() + " von " + iCount.ToString();
                     lst.Items[lst.Items.Count - 1] = sText;
                     SetProgress(iCnt * 100 / iTable, sText);
                     if (doCancel(prg.Canceled))
                        break;
                     }
                  }

               try
                  {
                  dbAdo.Update();
                  }
               catch (Exception err)
                  {
                  log.WriteLine(sTable + " - Update : " + err.ToString());
                  }
               if (doCancel(prg.Canceled))
                  break;

               sText = sInfo + iCount.ToString() + " Einträge wurden exportiert";
               lst.Items[lst.Items.Count - 1] = sText;
               log.WriteLine(sText);

               continue; //alles and next Table
               }


            // This branch handles every other table. Umsätze still drops rows with KontoID 0 or
            // EditStatus above 20, but unlike the plain copy, Aufträge rows are not filtered.
            while (!dbOpt.EOF) // now for all others
               {
               if (sTable == "Umsätze" && dbOpt.GetLong("KontoID") == 0)
                  {
                  iI++;
                  }
               else if (sTable == "Umsätze" && dbOpt.GetLong("EditStatus") > 20)
                  {
                  iI++;
                  }
               else
                  {
                  iI++;
                  dbAdo.AddNew();
                  foreach (String col in lAdoCols)
                     {
                     try
                        {
                        int iType = dbAdo.GetTyp(col);
                        switch (col)
                           {
                           case "Count":
                              sInf1 = "Anzahl";
                              break;
                           case "Memo":
                              sInf1 = "MibelixMemo";
                              break;
                           case "Convert":
                              sInf1 = "Konvert";
                              break;
                           case "SQL":
                              sInf1 = "SQLBefehl";
                              break;
                           case "TAN":
                              sInf1 = "TANNummer";
                              break;
                           case "Key":
                              sInf1 = "Schluessel";
                              break;
                           default:
                              sInf1 = col;
                              break;
                           }

                        switch (iType)
                           {
                           case 1:
                              dbAdo.SetLong(sInf1, dbOpt.GetLong(col));
                              break;
                           case 2:
                              dbAdo.SetBool(sInf1, dbOpt.GetBool(col));
                              break;
                           case 3:   // Date Time
                              sDate = dbOpt.GetValue(col);

                              if (sDate == "")
                                 sText = DateTime.Now.ToShortDateString();
                              else
                                 {
                                 if (sDate.IndexOf('.') > -1)
                                    sText = sDate;
                                 else if (sDate.IndexOf(':') > -1)
                                    sText = sDate;
                                 else
                                    sText = sDate.ConvHbci2DateString();
                                 }

                              dbAdo.SetValue(sInf1, sText);
                              break;

                           default:
                              if (pwdKeys.IndexOf(col) < 0)
                                 {
                                 sValue = dbOpt.GetValue(col);
                                 switch (col)
                                    {
                                    case "Daten":
                                    case "SQL":
                                    case "KEY":
                                       sValue = sValue.Replace('\t', '§');
                                       sValue = sValue.Replace('\0', '#');
                                       break;
                                    case "Icon":
                                    case "OrderID":
                                    case "MsgID":
                                    case "PmtInfID":
                                       if (string.IsNullOrEmpty(sValue))
                                          {
                                          sValue = " ";
                                          }
                                       break;
                                    }

                                 dbAdo.SetValue(sInf1, sValue);
                                 }
                              else dbAdo.SetValue(sInf1, MibelixCrypt.Crypt(dbOpt.GetValue(col), 0));
                              break;
                           }
                        }
                     catch { }
                     }
                  }
               dbOpt.MoveNext();
               // Every 10000 rows read, if more remain, the pending rows are committed and the
               // write recordset is closed and reopened filtered to ID = 0. Only rows with an ID
               // above 0 are copied, so the filter matches none of them and the recordset holds
               // none of the rows already written. With 25000 rows, flushes happen after rows
               // 10000 and 20000, and the Update after the loop commits the rest.
               if( iI % 10000 == 0 && !dbOpt.EOF) // reduce data
               {
               dbAdo.Update( );
               dbAdo.Close( );
               // These two list texts only mark the steps of the flush; the next progress refresh
               // overwrites them.
               lst.Items[lst.Items.Count - 1] = "Update Block";
               dbAdo = new RecordSet( "Select * from [" + sTable + "] where ID = 0", db );  // reinit write recordset
               lst.Items[lst.Items.Count - 1] = "Update Block 2";
               }
               if (doCancel(prg.Canceled))
                  break;

               if (iI % iMax == 0)
                  {
                  sText = sInfo + "Eintrag " + iI.ToString() + " von " + iCount.ToString();
                  lst.Items[lst.Items.Count - 1] = sText;
                  SetProgress(iCnt * 100 / iTable, sText);
                  if (doCancel(prg.Canceled))
                     break;
                  }
               }

            try
               {
               // The final Update commits the rows added since the last flush, or the whole table
               // if no flush happened.
               lst.Items[lst.Items.Count - 1] = "Update Tabelle";
               dbAdo.Update();
               }
            catch (Exception err)
               {
               log.WriteLine(sTable + " - Update : " + err.ToString());
               }

            if (doCancel(prg.Canceled))
               break;

            // 2015-02-26: Test ob alle Buchungen exportiert wurden
            if (sTable == "Umsätze")
               {
               dbSql = new RecordSet("select count(*) from umsätze", Global.gDB);
               sText = sInfo + dbSql.GetLong("count(*)").ToString() + " Einträge sollte exportiert werden";
               log.WriteLine(sText);

               dbOpt.MoveLast();
               sText = "Letzte Buchung : " + dbOpt.GetValue("Buchungsdatum") + ", " + dbOpt.GetValue("Buchungsid");
               log.WriteLine(sText);
               // After block flushes, dbAdo holds only the rows added since the last reopen, so
               // its last row is the last row of the final block.
               dbAdo.MoveLast();
               sText = "Letzte Buchung ADO : " + dbAdo.GetValue("Buchungsdatum") + ", " + dbAdo.GetValue("Buchungsid");
               log.WriteLine(sText);
               }


            sText = sInfo + iCount.ToString() + " Einträge wurden exportiert";
            lst.Items[lst.Items.Count - 1] = sText;
            log.WriteLine(sText);
            }
         catch (Exception err)
            {
            // Errors here show and log the full exception text and are stored in Global.gsInfo,
            // replacing an earlier cancel notice or error.
            lst.Items.Add("* Fehler beim " + sInfo + ", " + err.ToString());
            lst.ScrollIntoView(lst.Items[lst.Items.Count - 1]);
            log.WriteLine("* Fehler beim " + sInfo + ", " + err.ToString());
            Global.gsInfo = "Fehler beim " + sInfo + ", " + err.ToString();
            }
         }   // end foreach

      log.Close();
      CloseProgress();
      dbOpt.Close();
      dbAdo.Close();
      db.Close();

      if( !Global.gbAutoADO && !Global.gbADOSql ) BralaLia.SetSetting(BralaLia.mibelixSettings.al_fsSavePath, mADOFile);
      }

    /// <summary>
    /// Returns the flag unchanged. When it is true, it sets Global.gsInfo to the cancel notice, so
    /// repeated checks write the same text again and ResultString shows it.
    /// </summary>
    private bool doCancel( bool bCancel )
      {
      if (bCancel)
         Global.gsInfo = "Konvertierung abgebrochen";
      return bCancel;
      }

    /// <summary>
    /// Alternative export that writes each source row with its own INSERT statement through
    /// db.ExecuteADO instead of a write recordset. Every table except sqlite_sequence is read
    /// unordered and unfiltered, including Benutzer and Optionen.
    /// </summary>
    void DoADOExportConnEbene()
      {
      Connection           db        = null;
      String               sDate     = "";
      String               sValue    = "";  
      StreamWriter         log       = new StreamWriter( System.IO.Path.GetDirectoryName( mADOFile ) + "\\AdoExport.log", false );

      int                  iTable, iCnt, iI, iCount;
      String               sInfo, sText, sInf1;
      Int64                iLong;
      Boolean              bBool;
      
      RecordSet            dbOpt = null;
      List<String>         lTables;
      String               sAdo  = "", sK = "";

      try
         {
         lst.Items.Add("Datenbank " + Global.gDB.DBPath() + " in ACCESS Format exportieren" );
         log.WriteLine("Datenbank " + Global.gDB.DBPath( ) + " in ACCESS Format exportieren" );

         String sLeer = BralaLia.GetSetting( BralaLia.mibelixSettings.mibelixAppPath ) + "HbLeer10.mdb";
         File.Copy( sLeer, mADOFile, true );
         db = new Connection( mADOFile, "", false );

         lst.Items.Add( "Datenbankdatei " + mADOFile + " wurde erstellt" );
         log.WriteLine( "Datenbankdatei " + mADOFile + " wurde erstellt" );

         db.ChangePassword( mPassword );

         }
      catch( Exception err )
         {
         MessageBox.Show("Ein Fehler ist aufgetreten: " + Environment.NewLine 
                         + err.Message, "Datenbank in ACCESS Format exportieren", MessageBoxButton.OK, MessageBoxImage.Error );
         log.WriteLine("Ein Fehler ist aufgetreten: " + err.Message );
         return;
         }

      NewProgress( "Datenbank in ACCESS Format exportieren", "Start", false );

      iTable = 0;
      iCnt   = 0;
      iCount = 0;

      sInfo  = "";
      sText  = "";
      sInf1  = "";
      iLong  = 0;
      bBool  = false;
      sAdo   = "";
      sK     = "";

      dbOpt   = null;
      
      lTables = Global.gDB.Tables();

      iTable = lTables.Count;
      foreach (String sTable in lTables)
         {
         if (sTable == "sqlite_sequence") continue; 

         iCnt++;
         try
            {
            // Alle Daten einlesen
            dbOpt = new RecordSet("Select * from [" + sTable  + "]", Global.gDB);
            dbOpt.MoveFirst();
            iCount = dbOpt.RecordCount;
            iI = 0;

            // Columns come from the source schema cache. Here each value's type code is read from
            // the source recordset, whereas the recordset variants ask the target.
            List<String> lCols = Global.gDB.Columns(sTable );  // Jetzt aus dem Cache die Spalten lesen

            sInfo = "Exportiere " + sTable + ": ";
            lst.Items.Add(sInfo);
            lst.ScrollIntoView(lst.Items[lst.Items.Count - 1]);
            SetProgress(iCnt * 100 / iTable, "Exportiere " + sTable);

            while (!dbOpt.EOF)
               {
               iI++;
               
               // The statement is built in two halves: sAdo collects the target column names and
               // sK the matching value literals, each followed by a comma that is cut off after
               // the column loop.
               sAdo = "Insert into " + sTable + " (";
               sK = "";
               foreach (String col in lCols)
                  {
                  try
                     {
                     int iType = dbOpt.GetTyp(col);

                     switch (col)
                        {
                        case "Count":
                           sInf1 = "Anzahl";
                           break;
                        case "Memo":
                           sInf1 = "MibelixMemo";
                           break;
                        case "Convert":
                           sInf1 = "Konvert";
                           break;
                        case "SQL":
                           sInf1 = "SQLBefehl";
                           break;
                        case "TAN":
                           sInf1 = "TANNummer";
                           break;
                        case "Key":
                           sInf1 = "Schluessel";
                           break;
                        default:
                           sInf1 = col;
                           break;
                        }
                     sAdo = sAdo + sInf1 + ",";

                     switch (iType)
                        {
                        // Longs and bools are inserted unquoted; the bool text comes from .NET's
                        // ToString, which gives True or False.
                        case 1:
                           iLong  = dbOpt.GetLong( col );

                           if (iLong.ToString().Trim().Length < 1)
                              iLong = 0;

                           sK = sK + iLong.ToString() + ",";
                           break;
                        case 2:
                           bBool = dbOpt.GetBool( col );

                           if (bBool.ToString().Trim().Length < 1)
                              bBool = false;

                           sK = sK + bBool.ToString() + ",";
                           break;
                        case 3:   // Date Time
                           sDate = dbOpt.GetValue(col);

                           if(sDate=="")
                              sText = DateTime.Now.ToShortDateString();
                           else
                              {
                              if(sDate.IndexOf('.') > -1)
                                 sText = sDate;
                              else if(sDate.IndexOf(':') > -1)
                                 sText = sDate;
                              else
                                 sText = sDate.ConvHbci2DateString( );
                              }

                           // Single quotes are removed rather than escaped, because every value is
                           // wrapped in single quotes; a title such as O'Neil is stored as ONeil.
                           sText = sText.Replace( "'", "");
                           sK = sK + "'" + sText + "',";
                           break;
                        default:
                           sValue = dbOpt.GetValue(col);

                           // A value made only of whitespace is inserted as an empty string.
                           if (sValue.Trim().Length < 1)
                              sValue = string.Empty;

                           sValue = sValue.Replace( "'", "");
                           sK = sK + "'" + sValue + "',";
                           break;
                        }
                     }
                  catch {}
                  }
               // For example, columns ID and Count with values 5 and 2 give Insert into T
               // (ID,Anzahl) Values (5,2) once the trailing commas are removed.
               sAdo = sAdo.Substring( 0, sAdo.Length-1 );
               sK   = sK.Substring(0, sK.Length - 1);
               // NUL and tab characters are replaced by spaces across the whole value list, unlike
               // the '§' and '#' replacement in the recordset variants.
               sK   = sK.Replace('\0', ' ');
               sK   = sK.Replace('\t', ' ');

               sAdo = sAdo + ") Values (" + sK + ")";

               try
                  {
                  db.ExecuteADO( sAdo );
                  }
               catch( Exception err )
                  {
                  // A failed insert loses only that row; it is logged, and the loop continues with
                  // the next row.
                  log.WriteLine(sTable + " - Update : " + err.Message);
                  }

               dbOpt.MoveNext();

               if (prg.Canceled)
                  break;

               // Progress is refreshed every 100 rows, whatever the table's size.
               if (iI % 100 == 0)
                  {
                  sText = sInfo + "Eintrag " + iI.ToString() + " von " + iCount.ToString();
                  lst.Items[lst.Items.Count - 1] = sText;
                  SetProgress(iCnt * 100 / iTable, sText);
                  if (prg.Canceled)
                     break;
                  }
               }

            if (prg.Canceled)
               break;

            // 2015-04-02: Test ob alle Buchungen exportiert wurden
            if (sTable == "Umsätze")
               {
               // Only the source side is logged here, because this variant has no target recordset
               // to read a last row from.
               RecordSet dbSql = new RecordSet("select count(*) from umsätze", Global.gDB);
               sText = sInfo + dbSql.GetLong("count(*)").ToString() + " Einträge sollte exportiert werden";
               log.WriteLine(sText);

               dbOpt.MoveLast();
               sText = "Letzte Buchung : " + dbOpt.GetValue("Buchungsdatum") + ", " + dbOpt.GetValue("Buchungsid");
               log.WriteLine(sText);
               }


            sText = sInfo + iCount.ToString() + " Einträge wurde exportiert";
            lst.Items[lst.Items.Count - 1] = sText;
            log.WriteLine(sText);
            }
         catch( Exception err )
            {
            lst.Items.Add("* Fehler beim " + sInfo + ", " + err.Message);
            lst.ScrollIntoView(lst.Items[lst.Items.Count - 1]);
            log.WriteLine("* Fehler beim " + sInfo + ", " + err.Message);
            }
         }   // end foreach

      log.Close();
      CloseProgress();
      dbOpt.Close();
      db.Close();

      // In this variant only gbAutoADO is checked before the path is saved.
      if( !Global.gbAutoADO ) BralaLia.SetSetting(BralaLia.mibelixSettings.al_fsSavePath, mADOFile);
      }

    /// <summary>
    /// Decodes the Base64 text into bytes and reads them with Encoding.Default, the platform's
    /// default encoding; for example, QUJD gives ABC. Empty input returns an empty string, and
    /// malformed Base64 makes Convert.FromBase64String throw FormatException.
    /// </summary>
    String DecryptBase64( String base64String )
      {
      if (base64String.Length == 0) return "";

      byte[] loDecodedBytes = Convert.FromBase64String( base64String );
      return Encoding.Default.GetString( loDecodedBytes );
      }

    // 2015-02-24 Fortschrittsbalken zum anzeigen
    private void NewProgress( String sTitel, String sText, Boolean bCancel )
      {
      // Creates the progress window and shows it non-modally, so the export keeps running after
      // Show. Any earlier prg reference is replaced.
      prg = new MibelixProgress( sTitel, sText, bCancel );
      prg.MinWidth = 400;
      prg.Show( );
      }

    private void CloseProgress()
      {
      // Returns quietly when no progress window exists. prg is cleared after closing, so a second
      // call does nothing.
      if (prg == null) return;

      prg.Close( );
      prg = null;
      }

    private void SetProgress( double dPcnt, String sText = "Fortschritt: " )
      {
      // Needs NewProgress to have run first. dPcnt is the 0 to 100 value the callers compute from
      // iCnt and iTable.
      prg.Progress = dPcnt;
      prg.Text     = sText;
      }
    }
  }
