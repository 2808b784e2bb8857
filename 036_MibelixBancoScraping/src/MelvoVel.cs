/*
 * Drives one statement download for a single access. Send resets the shared log and error state,
 * makes sure a PIN is present, picks a bank-specific parser by bank code and runs it, then turns
 * any recorded error into a message for the user. Results are not returned directly: they are left
 * in Global, and the Saldo, Umsaetze and Zugang properties read them from there, so they hold only
 * the latest run. A GUI takes part through three events: ShowAction for status text, Progress for
 * percentages and GetPin for the password. The balance, access and per-account data types for
 * these results are defined alongside.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Security.Cryptography.X509Certificates;
using System.Windows;
using System.Windows.Documents;
using Mibelix.Banco.Option;
using Mibelix.Banco.Parser;
using Mibelix.Banco.Procs;
using Mibelix.Banco.Scraping.SupportedInstitutesService;
using Newtonsoft.Json;

namespace Mibelix.Banco.Scraping
{
    public class MelvoVel
    {
        private const string API_KEY = "<API_KEY>";
        public delegate void ShowActionDel(string text);
        public delegate void ProgressDel(int percent, string text);
        public delegate string GetPinDel(string text, string header);

        /// <summary>
        /// Filled by GetSupportedKonten; mbKontenRead records that a read was attempted, so the
        /// list is fetched at most once per instance.
        /// </summary>
        private clsSupportedKonten mKonten = new clsSupportedKonten();
        private bool mbKontenRead = false;

        
        public bool ExtendedLog { get; set; } = false; 
        public bool WriteLogFile { get; set; } = false;


        public event ShowActionDel ShowAction;          // Allgemeine Meldung soll angezeigt werden
        public event ProgressDel Progress;              // Fortschrittsinfos: Prozentwert und Text anzeigen
        public event GetPinDel GetPin;                  // Abfrage Passwort an GUI

        /// <summary>
        /// Error, Saldo, Umsaetze, UmsaetzeUngebucht and Zugang all forward to static Global
        /// fields, so separate instances share the same error, results and access data.
        /// </summary>
        public MibelixError Error
        {
            get { return Global.Error; }
        }

        public clsSupportedKonten  Konten
        {
            get { return mKonten; }
        }

        public MibelixSaldo Saldo             // Rückgabe gelesener Saldo
        {
            get { return Global.Saldo; }
        }

        public List<MibelixUmsatz> Umsaetze             // Rückgabe gelesene Kontoumsätze
        {
            get { return Global.Umsaetze; }
        }

        public List<MibelixUmsatz> UmsaetzeUngebucht             // Rückgabe ungebuchter Kontoumsätze
        {
            get { return Global.UmsUngebucht; }
        }


        public MibelixZugang Zugang             // Zugangsdaten
        {
            get { return Global.Zugang; }
        }


        


        /// <summary>
        /// Fetches the institute list on first access only. The flag is also set when the fetch
        /// fails, so a failure is not retried on later reads and whatever the list holds is
        /// returned. The message box appears only when the failed fetch left the list empty.
        /// </summary>
        public clsSupportedKonten SupportedKonten       // Supported Konten
        {
            get
            {
                if (!mbKontenRead)
                {
                    if (GetSupportedKonten()) { mbKontenRead = true; }
                    else
                    {
                        if (mKonten.Count == 0) 
                            MessageBox.Show("Fehler beim Lesen der Screenscraping-Konten:" + Environment.NewLine +
                                   Global.Error.Text, "Screenscraping lese Konten");
                        mbKontenRead = true;;
                    }
                }
                return mKonten;
            }
        }
        

        public void CancelSend()        // Abbruch gefordert
        {
        }

        public string GetLog
        {
            get { return Log.GetLog(); }
        }


        /// <summary>
        /// Expects both dates as yyyyMMdd strings. Returns true only when the parser reports
        /// success and no error code was recorded; any recorded error forces false, even if the
        /// parser returned true.
        /// </summary>
        public bool Send(string DatumVon, string DatumBis)       // Senden
        {
            

            bool bRetVal = false;

            // The instance switches are copied into Global before Init, because Init reads
            // Global.ExtendedLog to decide whether to ask about the stored flag.
            Global.WriteLogFile = WriteLogFile;
            Global.ExtendedLog = ExtendedLog;
            
            Init();
            if (CheckPIN())
            {
                Log.Add("  CheckPIN erfolgreich");
                bRetVal = DoScrapingUmsaetze(DatumVon, DatumBis);
                // Success is judged by the shared error code, not by bRetVal: a parser that
                // returns false without recording an error still takes this branch.
                if (Global.Error.Code == errCodes.NotSet)
                {
                     Log.Add("  DoScrapingUmsaetze erfolgreich");
                }
                else
                {
                    Log.Add("Fehler: " + Global.Error.Text + " / " + Global.Error.Code.ToString());
                    // There are three message forms. Critical errors show the raw text. Texts
                    // shorter than 20 characters are wrapped in an explanation that the bank's
                    // site may be unreachable or may have changed. Longer texts are shown after a
                    // notice heading.
                    if (Global.Error.Code == errCodes.Critical)
                    {
                        BralaLia.MsgBox(Global.Error.Text, Zugang.BankName);
                    }
                    else if (Global.Error.Text.Length < 20)
                    {                        
                        string sw = $"Beim Senden ist folgender Fehler aufgetreten: {Environment.NewLine}"
                                     +  Global.Error.Text + Environment.NewLine + Environment.NewLine
                               + $"Dieser Fehler trat beim Lesen der Internetseite der {Zugang.BankName} auf. Eventuell ist dies ein temporäres Problem. Bitte prüfen Sie selbst über die Homepage der Bank, ob das Internetbanking erreichbar ist oder versuchen Sie es später nochmal. Sollte sich die Internetseite des Instituts geändert haben, werden wir Anpassungen vornehmen.";
                        BralaLia.MsgBox(sw, Zugang.BankName);
                    }
                    else
                    {
                        BralaLia.MsgBox("Wichtiger Hinweis:" + Environment.NewLine + Environment.NewLine +
                                       Global.Error.Text, Zugang.BankName);
                    }

                    bRetVal = false;
                }
            }
            else
            {
                Log.Add("  CheckPIN: false");
            }

            Log.AddSeparator();
            return bRetVal;
        }
                
        /// <summary>
        /// Runs at the start of every Send. It clears both log buffers, resets the error to NotSet
        /// with empty text and creates fresh result lists, so nothing from the previous run
        /// remains.
        /// </summary>
        private void Init()
        {
            Log.Clear();
            Global.Error.Code = errCodes.NotSet;
            Global.Error.Text = "";
            Log.Add("MelvoVel-Version = " + Global.DllVersion);

            // The stored setting is consulted only when the caller did not request extended
            // logging. If that setting is on, the user is asked whether to keep it, and answering
            // No also switches it off for later runs.
            if (! Global.ExtendedLog)
            {
                bool bFlg = BralaLia.Flag.SSCExtendedLog;
                Log.Add("  ExtendedLog = " + Convert.ToString(bFlg));
                if (bFlg != false)
                {
                    if (BralaLia.MsgBox("Die erweiterte Protokollierung für Screencraping ist aktiviert." + Environment.NewLine +
                                    "Diese sollte nur so lange aktiviert sein, bis das Problem gelöst ist, da diese Protokolle viel Platz beanspruchen." + Environment.NewLine + Environment.NewLine +
                                    "Möchten Sie die erweiterte Protokollierung aktiviert lassen?"
                                       , "Erweiterte Protokollierung", MessageBoxButton.YesNo, MessageBoxImage.Question) == MessageBoxResult.No)
                    {
                        bFlg = false;
                        BralaLia.Flag.SSCExtendedLog = false;
                    }
                }
                Global.ExtendedLog = bFlg;

            }

            Global.Umsaetze = new List<MibelixUmsatz>();
            Global.UmsUngebucht = new List<MibelixUmsatz>();
            ShowProgress("Auftrag wird ausgeführt.");
        }

        private void mScrape_Progress(int percent, string Text)
        {
            if (Progress != null) Progress(percent, Text);
        }


        /// <summary>
        /// Wraps pDoUmsaetze. On success it logs each transaction as index, booking date, amount
        /// and first purpose line; the booking date is converted for display and falls back to the
        /// raw value when conversion yields nothing. Any exception, including one from reading a
        /// transaction list that was left null, is recorded as a Critical error and returns false.
        /// </summary>
        private bool DoScrapingUmsaetze(string DatumVon, string DatumBis)
        {
            try
            {
                bool bRetVal = false;

                if (pDoUmsaetze(DatumVon, DatumBis) == true)
                {
                   Log.Add("ssc.DoUmsaetze erfolgreich");

                    int max = Global.Umsaetze.Count;
                    Log.Add("UmsatzCount = " + max.ToString());
                    for (int i = 0; i < max; i++)
                    {
                        MibelixUmsatz ums = Global.Umsaetze[i];
                        string d = MibelixProcs.ConvHbci2DateString(ums.Buchungsdatum);
                        if (string.IsNullOrEmpty(d)) d = ums.Buchungsdatum;
                        Log.Add(i.ToString() + ": " + d + "|" + ums.Betrag.Wert + "|" + ums.VWZ.GetFirst());
                    }

                    bRetVal = true;
                }
                else
                {
                }

                // Progress reaches 100 after both success and failure, but not when an exception
                // jumps to the catch block.
                ShowProgress(100, "Auftrag wurde beendet.");

                return bRetVal;

            }
            catch (Exception ex)
            {
                Log.Add("Fehler SSC_DoScrapingUmsaetze " + ex.Message);
                Global.Error.Code = errCodes.Critical;
                Global.Error.Text = ex.Message;
                return false;
            }

        }


        private void DoScrapeWebView()
        {
        }

        private void Ssc_WorkIsDone()
        {
            Log.Add("WorkIsDone Event");
        }

        private void Ssc_Progress(int percent, string text)
        {
            ShowProgress(percent, text);
        }


        private void ShowProgress(string text)
        {
            if (ShowAction != null)
            {
                ShowAction(text);
            }
        }

        private void ShowProgress(int percent, string text)
        {
            if (Progress != null)
            {
                Progress(percent, text);
            }
        }


        /// <summary>
        /// Returns true at once when a password is already set. Otherwise the GetPin handler is
        /// asked, and an empty answer records UserAbort and returns false. With no handler attached
        /// it returns false without recording an error, so Send only logs the outcome and shows no
        /// message.
        /// </summary>
        public bool CheckPIN()
        {
            if (Zugang.Password == "")     // keine PIN empfangen
            {
                if (GetPin != null)      // PIN Abfrage Event gefunden
                {
                    // The entered PIN is stored in the shared access data, so later Send calls on
                    // any instance skip the prompt.
                    Zugang.Password = GetPin("Bitte geben Sie Ihre PIN ein:", "PIN/TAN über Screenscraping");

                    if (Zugang.Password == "")        // Benutzerabbruch
                    {
                        Global.Error.Code = errCodes.UserAbort;                       
                        Global.Error.Text = "Benutzerabbruch";
                        Log.Add("CheckPIN: Benutzerabbruch");
                        return false;
                    }

                    else return true;
                }
                else return false;
            }
            else return true;

        }

        



        /// <summary>
        /// Rebuilds mKonten from the institutes web service. An institute is kept when its minimum
        /// version, with the dots removed and read as an int, is not above this assembly's
        /// four-digit version; a missing minimum counts as 0 and is always kept. The username field
        /// is always added, while the account and the two extra fields are added only when their
        /// labels are not blank. Returns true only if at least one institute was kept. An empty
        /// server list records a Critical error, and any exception records NoConnection.
        /// </summary>
        private bool GetSupportedKonten()
        {
            int key = Global.DllVersion4Digits;
            mKonten.Clear();

            try
            {
                var platform = new SupportedScrapingInstitutes();
                List<SupportedInstitutesService.ScrapingInstitutV2> ser = platform.getSupportedScrapingInstitutsV2("<SUPPORTED_INSTITUTES_API_KEY>").ToList();
                if (ser.Count == 0)
                {
                    MessageBox.Show("Keine Instiute vom Server zurückgemeldet", "GetSupportedKonten");
                    Global.Error.AddError("Keine Institute vom Server zurückgemeldet", errCodes.Critical);
                    return false;
                }
                foreach (SupportedInstitutesService.ScrapingInstitutV2 inst in ser)
                {
                    int minver = 0;
                    if (inst.MinVersion != null)
                    {
                        minver = MibelixProcs.StringToInt(inst.MinVersion.Replace(".", ""));
                    }
                    if (minver <= key)
                    {
                        clsSscKonto k = new clsSscKonto();
                        k.BankIcon = inst.BankIcon;
                        k.Bankname = inst.Bankname;
                        k.BLZ = inst.BLZ;
                        k.GVs = inst.GVs;
                        k.Kommentar = inst.Kommentar;
                        k.AddField("username", inst.BezeichnungBenutzername);
                        if (!string.IsNullOrWhiteSpace(inst.BezeichnungKonto))
                        {
                            k.AddField("accountnr", inst.BezeichnungKonto);
                        }
                        if (!string.IsNullOrWhiteSpace(inst.BezeichnungFeld1))
                        {
                            k.AddField("feld1", inst.BezeichnungFeld1);
                        }
                        if (!string.IsNullOrWhiteSpace(inst.BezeichnungFeld2))
                        {
                            k.AddField("feld2", inst.BezeichnungFeld2);
                        }
                        mKonten.Add(k);
                        k = null;
                    }
                }

                if (mKonten.Count > 0)
                {
                    return true;
                }
                return false;
                
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.ToString(), "GetSupportedKonten");
                Log.Add("GetSupportedKontenNeu: " + ex.ToString());
                Global.Error.AddError("Es konnte keine Verbindung zum MIBELIX-BanCo Server hergestellt werden.", errCodes.NoConnection);
                return false;
            }
        }


        /// <summary>
        /// Runs InitScraping first, then compares Zugang.BLZ with the Global bank codes in turn and
        /// hands the work to the first matching parser, passing the ssc_BearbeiterTaMa setting and
        /// a progress title; the parser's result is returned unchanged. Two of the codes share one
        /// parser. An unknown code shows a message box and returns false without setting an error
        /// code.
        /// </summary>
        private bool pDoUmsaetze(string vonDatum, string bisDatum)
        {
            Log.Add("pDoUmsatze start");

            if (!InitScraping(vonDatum, bisDatum))
            {
                return false;
            }
            try
            {
                
                string bearbeiter =  BralaLia.GetSetting(BralaLia.mibelixSettings.ssc_BearbeiterTaMa);

                if (Zugang.BLZ == Global.BLZ_DKB)
                {
                    var parser = new Scrape_DKB();
                    return parser.DoUmsaetze(bearbeiter, "DKB abrufen");
                }

                if (Zugang.BLZ == Global.BLZ_BARCLAY_KREDIT)
                {
                    var parser = new Scrape_BarclayKredit();
                    return parser.DoUmsaetze(bearbeiter, "Barclays abrufen");
                }

                if (Zugang.BLZ == Global.BLZ_BARCLAY_TAGESG)
                {
                    var parser = new Scrape_Barclay_Tagesgeld();
                    return parser.DoUmsaetze(bearbeiter, "Barclays abrufen");
                }

                if (Zugang.BLZ == Global.BLZ_AMAZON || Zugang.BLZ == Global.BLZ_LBB)
                {
                    var parser = new Scrape_LBB();
                    return parser.DoUmsaetze(bearbeiter, "LBB abrufen");
                }

                if (Zugang.BLZ == Global.BLZ_ADAC)
                {
                    var parser = new Scrape_ADAC();
                    return parser.DoUmsaetze(bearbeiter, "ADAC abrufen");
                }
                if (Zugang.BLZ == Global.BLZ_LUFTHANSA)
                {
                    var parser = new Scrape_Lufthansa();
                    return parser.DoUmsaetze(bearbeiter, "Lufthansa Miles & More abrufen");
                }

                if (Zugang.BLZ == Global.BLZ_N26)
                {
                    var parser = new Scrape_N26();
                    return parser.DoUmsaetze(bearbeiter, "N26 abrufen");
                }

                if (Zugang.BLZ == Global.BLZ_C24)
                {
                    var parser = new Scrape_C24();
                    return parser.DoUmsaetze(bearbeiter, "C24 abrufen");
                }


                if (Zugang.BLZ == Global.BLZ_SANTANDER_GIRO)
                {
                    var parser = new Scrape_Santander_Giro();

                    return parser.DoUmsaetze(bearbeiter, "Santander Girokonto abrufen");
                }

                if (Zugang.BLZ == Global.BLZ_SANTANDER_KREDIT)
                {
                    var parser = new Scrape_Santander_Kredit();
                    return parser.DoUmsaetze(bearbeiter, "Santander Kreditkarte abrufen");
                }

                if (Zugang.BLZ == Global.BLZ_VW)
                {
                    var parser = new Scrape_VW();
                    return parser.DoUmsaetze(bearbeiter, "Volkswagen-Bank abrufen");
                }

                MessageBox.Show("Screenscraping für die Bankleizahl " + Zugang.BLZ + " (" + Zugang.BankName + ") ist nicht möglich.", "Screenscraping");

                return false;

            }
            catch (Exception ex)
            {
                // Exceptions thrown by a parser are stored as Critical together with the stack
                // trace, and Send shows this text in its message box as it is.
                Global.Error.AddError("DoUmsaetze Error: " + ex.Message + "|" + ex.StackTrace, errCodes.Critical);
                return false;
            }


        }

        /// <summary>
        /// Copies the range into Global: the raw values for IsBuchungInZeitraum and the dd.MM.yyyy
        /// values alongside. An empty end date with a start date becomes today in the display form
        /// only; BisDatumHbci stays empty, so no upper bound is applied when filtering by booking
        /// date.
        /// </summary>
        private bool InitScraping(string vonDatum, string bisDatum)
        {
            Log.Add("InitScraping");
            Log.Add("Benutzer: " + Zugang.Username);
            if (Zugang.Password != null)
            {
                // Only the length of the password goes into the log here.
                Log.Add("Passwort: " + Zugang.Password.Length.ToString() + " Zeichen");
            }
            
            // Datumskonvertierung
            try
            {
                Global.VonDatumHbci = vonDatum;
                Global.BisDatumHbci = bisDatum;
                Global.VonDatum = Global.ConvertHbciFormatToDate(vonDatum);
                Global.BisDatum = Global.ConvertHbciFormatToDate(bisDatum);
                if (string.IsNullOrEmpty(bisDatum) && !string.IsNullOrEmpty(vonDatum))
                {
                    Global.BisDatum = DateTime.Now.ToString("dd.MM.yyyy");
                }
            }
            catch { }

            Log.Add("Von Datum   " + Global.VonDatum);
            Log.Add("Bis Datum   " + Global.BisDatum);

            // Initialisierung Variablen
            try
            {
                // The balance starts as "0,00" dated today as yyyyMMdd, so a parser that finds no
                // balance still leaves a defined value.
                Global.Saldo = new MibelixSaldo();
                Global.Saldo.Datum = DateTime.Now.ToString("yyyyMMdd");
                Global.Saldo.Wert = "0,00";
                // This replaces the list Init created. DoScrapingUmsaetze reads its Count after a
                // successful parse, so the chosen parser has to assign a list first.
                Global.Umsaetze = null;

                return true;
            }
            catch (Exception ex)
            {
                Global.Error.AddError("DoUmsaetze Error: " + ex.Message + "|" + ex.StackTrace, errCodes.Critical);
                return false;
            }
        }


        private void DoProgress(int point, string text)
        {

        }

        /// <summary>
        /// Only checks that one parser can be constructed, and reports the outcome in a message
        /// box.
        /// </summary>
        public void Test()
        {
            try
            {
                Scrape_BarclayKredit scrape = new Scrape_BarclayKredit();

                MessageBox.Show("Test erfolgreich", "Test");
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.ToString(), "Test");
            }

        }
    }

    /// <summary>
    /// Amount and date are kept as strings: Wert in the comma-decimal form the parsing helpers
    /// produce, Datum as yyyyMMdd.
    /// </summary>
    public class MibelixSaldo
    {
        public string Wert { get; set; }
        public string Datum { get; set; }
    }

    
    public class MibelixUmsatz_old
    {
        public string Buchungsdatum { get; set; }
        public string Wertstellungsdatum { get; set; }
        public string Empf { get; set; }
        public string Betrag { get; set; }
        public string VWZ { get; set; }
        public string Waehrung { get; set; }
    }
    
    /// <summary>
    /// Holds the access data for one login plus a list of accounts walked with an internal cursor.
    /// AddAccount appends an account and resets the cursor to the first one, NextAccount advances
    /// it, AccountEOF reports the end and CurrentAccount returns the entry under the cursor.
    /// </summary>
    public class MibelixZugang
    {
        public List<accountData> AccountList = new List<accountData>();

        private int mCurrentAccNr = 0;

        public string Username { get; set; }
        public string Password { get; set; }
        public string AccountNr { get; set; }
        public string SubAccountNr { get; set; }
        public string Branch { get; set; }
        public string BLZ { get; set; }
        public string BankName { get; set; }
        public string Iban { get; set; }

        /// <summary>
        /// Indexes the list directly, so it throws when the list is empty or after NextAccount has
        /// moved past the last entry; check AccountEOF first.
        /// </summary>
        public accountData CurrentAccount
        {
            get
            {
                return AccountList[mCurrentAccNr];
            }
        }

        /// <summary>
        /// The cursor stops at Count, which is exactly the position where AccountEOF becomes true.
        /// </summary>
        public void NextAccount()
        {
            if (mCurrentAccNr < AccountList.Count) mCurrentAccNr++;
        }

        public bool AccountEOF
        {
            get
            {
                return (mCurrentAccNr >= AccountList.Count);
            }
        }

        /// <summary>
        /// Each account stores its own range in both forms, converted the same way InitScraping
        /// converts the global range, including today as the display end when only a start is
        /// given.
        /// </summary>
        public void AddAccount(string accountNr, int KontoID, int AuftrID, string von, string bis)
        {
            mCurrentAccNr = 0;

            accountData item = new accountData();
            item.AccountNr = accountNr;
            try
            {
                item.VonDatumString = Global.ConvertHbciFormatToDate(von);
                item.BisDatumString = Global.ConvertHbciFormatToDate(bis);
                if (string.IsNullOrEmpty(bis) && !string.IsNullOrEmpty(von))
                {
                    item.BisDatumString = DateTime.Now.ToString("dd.MM.yyyy");
                }
            }
            catch { }
            item.VonDatumHbci = von;
            item.BisDatumHbci = bis;
            item.KontoID = KontoID;
            item.AuftrID = AuftrID;
            AccountList.Add(item);
        }

        /// <summary>
        /// Per-account container whose transaction list and balance are created empty together with
        /// the entry.
        /// </summary>
        public class accountData
        {
            public string AccountNr;
            public string VonDatumHbci;
            public string BisDatumHbci;
            public string VonDatumString;
            public string BisDatumString;
            public int KontoID;
            public int AuftrID;

            public List<MibelixUmsatz> Umsaetze = new List<MibelixUmsatz>();
            public MibelixSaldo Saldo = new MibelixSaldo();
        }
    }
}
