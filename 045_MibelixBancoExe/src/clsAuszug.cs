/*
 * Moves statement files between disk and database fields: PDFs as Base64 text, text files as plain
 * text. ReadPdfFromFileAndShow decodes a stored statement into a prefixed file in a temp folder
 * under the app-data path and opens it, and DeletePdfFiles later removes only such prefixed PDFs.
 * AuszugRootLesen and AuszugRootSave keep the statement root path in a single Daten row, and
 * AllRead and KontoAllRead flag new statements as read through ReadRS. File errors are shown in
 * message boxes, except in DeletePdfFiles, which only logs.
 */
using System;
using System.IO;
using System.Windows;
using Mibelix.Banco.Db;
using Mibelix.Banco.Option;
using Mibelix.Banco.Grids;

namespace Mibelix.Banco.Exe
{
 static class clsAuszug
 {
    /// <summary>
    /// Folder name and file prefix shared by ReadPdfFromFileAndShow and DeletePdfFiles; the prefix
    /// is what marks a PDF as removable.
    /// </summary>
    private const string TEMP_DIR = "AuszugTemp";
    private const string TEMP_FILE = "temp_";

    public static void ReadPdfFromFileAndShow(RecordSet rs, string fileName)
    {
      try
      {
        // Built by plain concatenation, so Global.PathAppData must end with a separator for the
        // folder to sit inside it.
        string tempPath = Global.PathAppData + TEMP_DIR;
        if (!Directory.Exists(tempPath))
          Directory.CreateDirectory(tempPath);

        string tempFileName = tempPath + "\\" + clsAuszug.TEMP_FILE + fileName;

        // The program is started only when the write succeeded; on failure ReadPdfFileFromDB has
        // already shown its own message and returns false.
        if (ReadPdfFileFromDB(rs.GetValue("Auszug"), tempFileName))
          Global.StartProgram(tempFileName, "");
      }
      catch (Exception ex)
      {
        MessageBox.Show("Fehler beim Speichern oder Öffnen des Auszugs:" + Environment.NewLine + ex.Message, "Auszug anzeigen");
      }
    }

   public static void DeletePdfFiles()
    {
      try
       {
        Log.Add("DeletePdfFiles: Start");
        var directory = new DirectoryInfo(Global.PathAppData + TEMP_DIR);
        if (directory.Exists)
         {
          Log.Add("DeletePdfFiles: Exists");
          FileInfo[] files = directory.GetFiles();
          // Both conditions must hold, so other files in the folder are kept; a failed delete is
          // logged and the loop goes on.
          foreach (FileInfo file in files)
            if (file.Extension.ToLower() == ".pdf" && file.Name.StartsWith(TEMP_FILE))
             {
              Log.Add("Lösche pdf-Datei: " + file.FullName);
              try { file.Delete(); }
              catch (Exception ex) { Log.Add(ex.Message); }
             }
         }
       }
      catch (Exception ex)
       {
        Log.Add("DeletePdfFiles: " + ex.ToString());
       }
    } 

   public static bool ReadPdfFileFromDB(string Data, string sFile)
    {
     try
      {
       // Data must be Base64, as written by WritePdfFileToDB; invalid or null input throws, is
       // reported and gives false.
       byte[] bytes = Convert.FromBase64String(Data);
       File.WriteAllBytes(sFile, bytes);
       return true;
      }
     catch (Exception ex)
      {
       MessageBox.Show("Fehler beim Lesen folgender Datei aus der Datenbank:\n" + sFile + "\n" + ex.Message, "ReadPdfFileFromDB");
       return false;
      }
    }

   public static void ReadTextFileFromDB(string Data, string sFile)
    {
     try
      {
       File.WriteAllText(sFile, Data);
      }
     catch (Exception ex)
      {
       MessageBox.Show("Fehler beim Lesen folgender Datei aus der Datenbank:\n" + sFile + "\n" + ex.Message, "ReadTextFileFromDB");
      }
    }

   public static void WritePdfFileToDB(RecordSet rs, string fldName, string sFile)
    {
     try
      {
       byte[] bytes = File.ReadAllBytes(sFile);
       rs.SetValue(fldName, Convert.ToBase64String(bytes));
      }
     catch (Exception ex)
      {
       MessageBox.Show("Fehler beim Schreiben folgender Datei in die Datenbank:\n" + sFile + "\n" + ex.Message, "WriteFileToDB");
      }
    }

   public static void WriteTextFileToDB(RecordSet rs, string fldName, string sFile)
    {
     try
      {
       rs.SetValue(fldName, File.ReadAllText(sFile));
      }
     catch (Exception ex)
      {
       MessageBox.Show("Fehler beim Schreiben folgender Datei in die Datenbank:\n" + sFile + "\n" + ex.Message, "WriteFileToDB");
      }
    }

   public static void AuszugRootLesen()
    {
     RecordSet rs;
     rs = new RecordSet("SELECT * FROM Daten WHERE Typ = " + ((int)eDaten.AuszugPath).ToString(), User.Db);
     rs.MoveFirst();
     User.AuszugRootPath = rs.GetValue("Daten");
     // Empty or whitespace means a non-relative root at the program path; "root" means relative at
     // the program path; any other value is kept as a relative root.
     if (string.IsNullOrWhiteSpace(User.AuszugRootPath))
      {
       User.AuszugRelativ = false;
       User.AuszugRootPath = Global.PathBanCo;
      }
     else if (User.AuszugRootPath == "root")
      {
       User.AuszugRelativ = true;
       User.AuszugRootPath = Global.PathBanCo;
      }
     else User.AuszugRelativ = true;
     rs.Close();
    }

    public static void AuszugRootSave()
     {
      RecordSet rs;

      rs = new RecordSet("SELECT * FROM Daten WHERE Typ = " + ((int)eDaten.AuszugPath).ToString(),User.Db);
      if (rs.EOF)
       {
        rs.AddNew();
        // The new row gets the highest existing ID plus one.
        rs.SetLong("ID", clsDb.FindLastID("Daten") + 1);
        rs.SetLong("Typ", (int)eDaten.AuszugPath);
       }
      // A non-relative setting is saved as an empty string, which AuszugRootLesen reads back as
      // non-relative.
      if (User.AuszugRelativ) rs.SetValue("Daten", User.AuszugRootPath);
      else rs.SetValue("Daten", "");
      rs.Update();
      rs.Close();
     }

    public static void AllRead()
     {
      try
       {
        if (MessageBox.Show("Möchten Sie alle Kontoauszüge aller Konten als gelesen markieren?", "Umsätze gelesen",
                            MessageBoxButton.YesNo) == MessageBoxResult.Yes)
         {
          RecordSet rs = new RecordSet("SELECT * FROM Auszüge WHERE Flags = " + ((int)eAuszugRead.Neu).ToString(),User.Db);
          ReadRS(rs);
          Global.CurrentPage.Aktualisiere();
         }
       }
      catch (Exception Ex)
       {
        MessageBox.Show(Ex.Message, "clsAuszug.AllRead");
       }
     }
    
    public static void KontoAllRead(int KontoID)
     {
      try
       {
        if (BralaLia.MsgBox("Möchten Sie alle Kontoauszüge des Kontos " + User.Konten.ItemByID(KontoID).KontoName + " als gelesen markieren?",
                 MessageBoxButton.YesNo, MessageBoxImage.Question) == MessageBoxResult.Yes)
         {
          RecordSet rs = new RecordSet("SELECT * FROM Auszüge WHERE KontoID = "+ KontoID.ToString() + " AND Flags = " + ((int)eAuszugRead.Neu).ToString(),User.Db);
          ReadRS(rs);
          Global.CurrentPage.Aktualisiere();
         }
       }
      catch (Exception Ex)
       {
        MessageBox.Show(Ex.Message, "clsUms.KontoAllRead");
       }
     }

    /// <summary>
    /// Flags every row as read, showing a progress window only above 50 rows. With 200 rows,
    /// position 100 gives 90 * 100 / 200 = 45; multiplying first keeps integer division from
    /// dropping to 0, and the loop never exceeds 90.
    /// </summary>
    static void ReadRS(RecordSet rs)
     {
      MibelixProgress prog = new MibelixProgress();
      int Anz = rs.RecordCount;
      if (Anz>50) prog.Show("Kontoauszüge", "als gelesen markieren", true);

      while (!rs.EOF)
       {
        rs.SetLong("Flags",(int)eAuszugRead.Gelesen);
        if (Anz > 50)
         {
          if (rs.Position % 10 == 0)
           {
            prog.Progress = 90 * rs.Position / Anz;
           }
         }
        rs.MoveNext();
       }
      if (Anz > 50)
       {
        prog.Text = "Datenbank aktualisieren. Bitte warten ...";
        prog.Progress = 90;
       }
      // Update is called once, after every row has been flagged, and the last 10 percent of
      // progress covers it.
      rs.Update();
      prog.Progress = 100;
      rs.Close();
      // Both counters are rerun because they share the cached total for the Umsätze label.
      clsAnzeige.ZeigeAnzahlKtoAuszug();
      clsAnzeige.ZeigeAnzahlNeueUmsätze();
      Global.MainWin.RefreshKonten(true);
      prog.Close();
      prog = null;
     }
   }
}
