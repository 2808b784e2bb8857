/*
 * Loads the reminder settings from Remind.ini and the pending orders from Remind.dat, both in one
 * folder chosen through the registry, and splits the orders into due and preview lists by a lead
 * time in days. The constructor points Log at Remind.log in that folder, truncates it, then reads
 * the ini and the data file. Setting RunInTray, Vorlauf or Erneut writes the value to the ini
 * immediately. Removing an order rewrites the data file from both lists and reads it back, which
 * renumbers the entries, and DoNotRemind mutes the current due entries in the count that decides
 * whether the window reopens.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Threading;
using Mibelix.Banco.Wizard;
using Mibelix.Banco.Procs;
using Mibelix.Banco.Option;

namespace Mibelix.Banco.Reminder
{
  public class clsReminder
  {
    /// <summary>
    /// Field positions in a semicolon-separated Remind.dat line. GetEntry writes the fields at the
    /// same positions, so reading and writing must change together.
    /// </summary>
    private const int POS_PROG = 0;
    private const int POS_DATE = 1; // yyyymmdd
    private const int POS_USID = 2;
    private const int POS_HTYP = 3;
    private const int POS_AUID = 4;
    private const int POS_UTYP = 5;
    private const int POS_UNAM = 6;
    private string mRemindPath;
    private bool mRunInTray;
    private int mVorlauf;
    private int mErneut;
    /// <summary>
    /// The yyyymmdd of the newest due entry at the time DoNotRemind was called. It is held only in
    /// memory, so a new instance reminds of everything again.
    /// </summary>
    private string mDoNotRemindDate;
    private string mLastDateFaellig;

    /// <summary>
    /// Counts due entries dated after mDoNotRemindDate, or all due entries when no date is set.
    /// MainWindow reopens from the tray only when this is above zero.
    /// </summary>
    public int ShowFaelligCount;

    private List<clsAuftragsDaten> mFaellig = new List<clsAuftragsDaten>();
    private List<clsAuftragsDaten> mVorschau = new List<clsAuftragsDaten>();

    public clsReminder()
    {
      try
      {
        Log.PathLog = RemindPath;
        if (string.IsNullOrEmpty(Log.PathLog))
        {
          MessageBox.Show("Pfad für Reminder-Log ungültig:");
        }
        else
        {
          // RemindPath always ends with a backslash, so the file name can be appended directly.
          Log.PathLog += "Remind.log";
        }
        // Start runs before anything else logs, so each instance begins a fresh log file.
        Log.Start("Reminder gestartet");
        Log.Add("Version " + Assembly.GetExecutingAssembly().GetName().Version.ToString());

        if (IsUsbVersion)
        {
          Log.Add("IsUSBVersion");
        }

        ReadRemindIni();
        ReadRemindDat(true);
      }
      catch (Exception ex)
      {
        MessageBox.Show(ex.ToString(), "Reminder_Init");
      }
    }

    public List<clsAuftragsDaten> FaelligeAuftraege
    {
      get { return mFaellig; }
    }

    public List<clsAuftragsDaten> Vorschau
    {
      get { return mVorschau; }
    }

    /// <summary>
    /// The setter writes through to Remind.ini, so each assignment costs a file write.
    /// </summary>
    public int Erneut
    {
      get { return mErneut; }
      set
      {
        mErneut = value;
        WriteIni("Erneut", value.ToString());
      }
    }

    public bool RunInTray
    {
      get { return mRunInTray; }
      set
      {
        mRunInTray = value;
        WriteIni("RunInTray", value);
      }
    }

    public int Vorlauf
    {
      get { return mVorlauf; }
      set
      {
        mVorlauf = value;
        WriteIni("Vorlauf", value.ToString());
      }
    }

    //---------------- Private Functions -------------------------------

    private bool ReadRemindIni()
    {
      //Remind.ini
      //[Settings]
      //RunInTray = 1
      //Vorlauf = 2
      //Erneut = 3
      //---
      string iniName = RemindIni;
      string section = "Settings";
      Log.Add("ReadRemindIni = " + iniName);
      string strRunInTray = clsINIFile.ReadIniValue(iniName, section, "RunInTray");
      // Only the exact text 1 turns tray mode on. A missing value or any other text means off,
      // which matches what WriteIni(bool) writes.
      if (strRunInTray == "1")
        mRunInTray = true;
      else
        mRunInTray = false;
      Log.Add("ReadRemindIni: RunInTray = " + mRunInTray.ToString());
      string strVorlauf = clsINIFile.ReadIniValue(iniName, section, "Vorlauf");
      Log.Add("ReadRemindIni: Vorlauf = "+ strVorlauf);
      int vorl = 0;
      // A failed parse leaves 0, and out-of-range values also fall back to 0, so the lead time
      // stays within 0 to 14 days and Erneut within 0 to 7.
      int.TryParse(strVorlauf, out vorl);
      if (vorl < 0 || vorl > 14)
        vorl = 0;
      mVorlauf = vorl;
      Log.Add("  mVorlauf = " + mVorlauf.ToString());

      string strErneut = clsINIFile.ReadIniValue(iniName, section, "Erneut");
      Log.Add("ReadRemindIni: Erneut = "+ strErneut);
      int ernt = 0;
      int.TryParse(strErneut, out ernt);
      if (ernt < 0 || ernt > 7)
        ernt = 0;
      mErneut = ernt;
      Log.Add("  mErneut = " + mErneut.ToString());

      return true;
    }

    private void WriteIni(string key, bool value)
    {
      string strValue;
      if (value)
        strValue = "1";
      else
        strValue = "0";
      WriteIni(key, strValue);
    }

    private void WriteIni(string key, string value)
    {
      string iniName = RemindIni;
      string section = "Settings";
      clsINIFile.WriteIniValue(iniName, section, key, value);
    }

    public bool ReadRemindDat(bool doLog)
    {
      // The previous count decides below whether due lines are logged even when doLog is false.
      int oldCount = ShowFaelligCount;
      ShowFaelligCount = 0;
      int i = 0;
      //Remind.dat
      //H;HBCIDatum;user.ID;Auftragstyp;AuftragID;colTyp;colName
      string strFile = RemindDat;
      if (doLog)
      {
        Log.Add("ReadRemindDat = " + strFile);
      }
      // Without the file the lists keep their previous content, but ShowFaelligCount has already
      // been reset to 0.
      if (!File.Exists(strFile))
      {
        return false;
      }
      string[] lines = File.ReadAllLines(strFile, System.Text.Encoding.UTF8);   // as 045 clsManuell and WriteRemindDat write it
      // Example: with Vorlauf 2, every overdue entry and every entry dated up to two days after
      // today counts as due, and later entries go to the preview.
      DateTime dtLimit = DateTime.Today.AddDays(mVorlauf);
      if (doLog)
      {
        Log.Add("ReadRemindDat: Lines   = " + lines.Length.ToString());
        Log.Add("ReadRemindDat: Vorlauf = " + mVorlauf.ToString());
        Log.Add("ReadRemindDat: dtLimit = " + dtLimit.ToShortDateString());
        Log.Add("ReadRemindDat: oldCount= " + oldCount.ToString());
      }
      mFaellig.Clear();
      mVorschau.Clear();
      foreach (string strLine in lines)
      {
        string[] fields = strLine.Split(';');
        // Lines with fewer than seven fields, such as blank lines, are skipped and get no ID.
        // Numeric fields that fail to parse become 0.
        if (fields.Length > 6)
        {
          int nUser;
          int.TryParse(fields[POS_USID], out nUser);
          int nSubTyp;
          int.TryParse(fields[POS_UTYP], out nSubTyp);
          int nAuftrID;
          int.TryParse(fields[POS_AUID], out nAuftrID);
          DateTime dtDate = MibelixProcs.ConvHbci2Date(fields[POS_DATE]);

          // IDs run from 1 in file order and are assigned before sorting, so an ID stays with its
          // entry until the file is rewritten and read again.
          i++;
          clsAuftragsDaten dat = new clsAuftragsDaten() { ID = i, 
            HbciDatum = fields[POS_DATE], Datum = dtDate,
            Typ = fields[POS_HTYP], 
            SubTyp = nSubTyp,
            UserId = nUser, Username = fields[POS_UNAM],
            AuftrID = nAuftrID
          };

          if (dtDate <= dtLimit)
          {
            //Fällige Aufträge
            if (doLog || oldCount == 0)
            {
              Log.Add("  Fällig   : " + dat.DatumOut);
            }
            mFaellig.Add(dat);
            // yyyymmdd strings compare in date order, and string.Compare puts null before any
            // string, so the first due entry sets this field.
            if (string.Compare(dat.HbciDatum, mLastDateFaellig) > 0)
            {
              mLastDateFaellig = dat.HbciDatum;
            }
            // An entry on the muted date itself is not counted, only strictly later ones. A stored
            // value that is not 8 characters long is ignored, and then every due entry counts.
            if (!string.IsNullOrEmpty(mDoNotRemindDate) && mDoNotRemindDate.Length == 8)
            {
              if (string.Compare(dat.HbciDatum, mDoNotRemindDate) > 0)
              {
                ShowFaelligCount++;
              }
            }
            else
            {
              ShowFaelligCount++;
            }
          }
          else
          {
            if (doLog)
            {
              Log.Add("  Vorschau : " + dat.DatumOut);
            }
            mVorschau.Add(dat);
          }
        }
      }
      if (doLog)
      {
        Log.Add("ReadRemindDat: Fällig.Count = " + mFaellig.Count.ToString());
        Log.Add("ReadRemindDat: ShowFaellig  = " + ShowFaelligCount.ToString());
      }

      // Sorting builds new list objects, so pages bound to the old lists need Init again.
      mFaellig = mFaellig.OrderBy(x => x.HbciDatum).ToList();
      mVorschau = mVorschau.OrderBy(x => x.HbciDatum).ToList();
      return true;
    }

    private string RemindDat
    {
      get { return RemindPath + "Remind.dat"; }
    }

    private string RemindIni
    {
      get { return RemindPath + "Remind.ini"; }
    }

    /// <summary>
    /// Computed once and cached: from the registry for the USB variant, otherwise from the
    /// application data setting. A trailing backslash is added if it is missing.
    /// </summary>
    public string RemindPath
    {
      get
      {
        if (string.IsNullOrEmpty(mRemindPath))
        {
          if (IsUsbVersion)
            mRemindPath = USBRemindPath;
          else
            mRemindPath = Mibelix.Banco.Option.BralaLia.GetSetting(Mibelix.Banco.Option.BralaLia.mibelixSettings.PathAppData);
        }

        if (!mRemindPath.EndsWith(@"\"))
        {
          mRemindPath += @"\";
        }

        return mRemindPath;
      }
    }

    public bool IsUsbVersion
    {
      get
      {
        string type = RegistryGetValue(@"Root");
        if (type == "USB")
          return true;
        else
          return false;
      }
    }

    public string RegistryGetValue(string key)
    {
      // The empty-string default is returned when the key exists but has no such value.
      return (string)Microsoft.Win32.Registry.GetValue(@"HKEY_CURRENT_USER\SOFTWARE\MIBELIX AG\MIBELIX-BanCo10", key, "");
    }

    private string USBRemindPath
    {
      get { return RegistryGetValue(@"Remind"); }
    }

    public bool WriteRemindDat(bool doLog)
    {
      try
      {
        //Remind.dat
        //H;HBCIDatum;user.ID;Auftragstyp;AuftragID;colTyp;colName
        string strFile = RemindDat;
        if (doLog)
          Log.Add("WriteRemindDat = " + strFile);
        // The file is only rewritten, never created, so nothing is saved when Remind.dat does not
        // exist.
        if (!File.Exists(strFile))
        {
          return false;
        }
        string strNew = strFile + ".new";
        if (File.Exists(strNew))
          File.Delete(strNew);
        // Due entries come first, then preview entries. Both lists are sorted by date, so the file
        // stays in date order.
        using (StreamWriter sw = new StreamWriter(strNew))
        {
          foreach (clsAuftragsDaten item in mFaellig)
          {
            string strLine = GetEntry(item);
            sw.WriteLine(strLine);
          }
          foreach (clsAuftragsDaten item in mVorschau)
          {
            string strLine = GetEntry(item);
            sw.WriteLine(strLine);
          }
        }
        // The new file takes the place of Remind.dat, and the previous content is kept as
        // Remind.dat.del.
        File.Replace(strNew, strFile, strFile + ".del");
        return true;
      }
      catch (Exception ex)
      {
        MessageBox.Show("Fehler beim Schreiben der neuen Remind-Datei:\n" + ex.ToString(), "Reminder");
        return false;
      }
    }

    /// <summary>
    /// Builds the seven-field line in POS_ order, so ReadRemindDat parses it back into the same
    /// values. No trailing separator is added.
    /// </summary>
    private string GetEntry(clsAuftragsDaten item)
    {
      //H;HBCIDatum;user.ID;Auftragstyp;AuftragID;colTyp;colName;
      string[] Felder = new string[7];
      Felder[POS_PROG] = "H";
      Felder[POS_USID] = item.UserId.ToString();
      Felder[POS_UTYP] = item.SubTyp.ToString();
      Felder[POS_AUID] = item.AuftrID.ToString();
      Felder[POS_DATE] = item.HbciDatum;
      Felder[POS_HTYP] = item.Typ;
      Felder[POS_UNAM] = item.Username;
      return string.Join(";", Felder);
    }

    /// <summary>
    /// Only the due list is searched. The reread renumbers the IDs, so an ID taken before this call
    /// must not be reused.
    /// </summary>
    public void RemoveAuftragAndWrite(int ID)
    {
      mFaellig.RemoveAll(x=>x.ID == ID);
      WriteRemindDat(true);
      ReadRemindDat(true);
    }

    /// <summary>
    /// Mutes entries up to the latest due date any read of this instance has seen, so the next
    /// ReadRemindDat counts only later due entries in ShowFaelligCount. If no entry has been due
    /// yet, nothing changes.
    /// </summary>
    public void DoNotRemind()
    {
      if (!string.IsNullOrEmpty(mLastDateFaellig))
      {
        mDoNotRemindDate = mLastDateFaellig;
        Log.Add("DoNotRemind = " + mDoNotRemindDate);
      }
    }
  } //Class clsReminder
}
