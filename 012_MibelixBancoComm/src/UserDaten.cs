/*
 * Holds one user's contact, bank and licence data and turns the licence state into German display
 * texts. The state lives in mState and mTestVer, and most of its setters are internal, so only
 * code in this assembly moves a user between test, registered and blocked. StatusText, PlaetzeText
 * and VersionName read these states and rely on the numeric order of mibelixCommState values, so
 * comparisons such as >= RegBasis rank tiers by enum value. ModulAllowed derives module access
 * from the same state plus the Module bit field.
 */
using Mibelix.Banco.Hbci;
using Mibelix.Banco.Option;
using System;

namespace Mibelix.Banco.Comm
{
    public class UserDaten
    {
        public string Anrede;
        public string Vorname;
        public string Nachname;
        public string Strasse;
        public string PLZ;
        public string Ort;
        public string EMail;
        public string BankName;
        public int DateiNr;
        public string KundenNr;
        public string CheckDatum;
        public string SperrInfo;
        public bool TestVerChange;
        public string Gutschein;
        public string SofortKey;
        public int OldAnzPlaetze;
        public int OldModule;
        public bool IsRestartTest;
        public string BLZ;
        public bool IsModulTest;
        public string PwdBenutzer;
        public string PwdId;

        public string LicenseFileId  { get; set; }
        public long LicFileVer { get; set; }
        private mibelixCommState mState;
        public mibelixCommState State { get { return mState; }
            internal set { mState = value; }
        }
        private int mRestTage = 0;
        public int RestTage
        {
            get { return mRestTage; }
            internal set { mRestTage = value; }
        }
        /// <summary>
        /// The tier being tested; VersionName and ModulAllowed consult it only for states at or
        /// below TestStarted.
        /// </summary>
        private mibelixCommState mTestVer;
        public mibelixCommState TestVer { get { return mTestVer; }
            set { mTestVer = value;
            }
        }
        internal mibelixCommState RegVer;
        internal string DatumPruefeDaten;
        public mibelixCommState RestartVer;

        /// <summary>
        /// Licensed workplace count; PlaetzeText treats 0 as 1 and writes that correction back.
        /// </summary>
        public int AnzLiz = 0;


        internal clsPayData PayData = new clsPayData();

        private int mModule = 0;
        public int Module { get { return mModule; }
            internal set { mModule = value; }
        }
        private string mModul1Test;
        public string Modul1Test { get { return mModul1Test; }
            internal set { mModul1Test = value; }
        }
        
        internal int VerNr = 0;

        private string mStartDatum;
        public string LastDatum;
        internal string ZahlDatum;
        private string mRestartDatum;
        public string RestartDatum
        {
            get
            {
                return mRestartDatum;
            }
            internal set
            {
                mRestartDatum = value;
            }
        }
        public string StartDatum
        {
            get
            {
                return mStartDatum;
            }
            internal set
            {
                mStartDatum = value;
            }
        }
        internal clsLizenzInfo LizInfo = new clsLizenzInfo();
        internal string SysInfo;
        public string BasisKonto;
        internal string SysInfoChgDatum;
        internal mibelixCommState NotAvailVersion;

        public string StatusText
        {
            get
            {
                string result = "";
                // Falls back to the literal "8" when the InstallDatum setting is missing or blank,
                // so the text never has an empty gap.
                string installdatum = BralaLia.GetSetting(BralaLia.mibelixSettings.InstallDatum);
                if (string.IsNullOrWhiteSpace(installdatum))
                    installdatum = "8";
                // Order matters here: test and not-started states show the remaining days,
                // TestOver and Blocked get fixed texts, and every other state is shown as an
                // unlocked tier.
                if (this.mState == mibelixCommState.TestStarted || this.mState == mibelixCommState.NotStarted)
                    result = "Unregistrierte " + VersionName(this.mState) + " " + installdatum + ", noch " + this.mRestTage.ToString() + " Tage";
                else if (this.mState == mibelixCommState.TestOver)
                    result = "Testzeitraum abgelaufen";
                else if (this.mState == mibelixCommState.Blocked)
                    result = "MIBELIX-BanCo ist gesperrt";
                else
                    result = VersionName(this.mState) + " " + installdatum + " freigeschaltet";
                // Only states at or above RegBasis in enum order append the user's first and last
                // name.
                if (this.mState >= mibelixCommState.RegBasis)
                    result += " für " + this.Vorname + " " + this.Nachname;
                return result;
            }
        }
        public string PlaetzeText
        {
            get
            {
                // Side effect of this getter: a zero AnzLiz is stored as 1 the first time the text
                // is read.
                if (this.AnzLiz == 0)
                    this.AnzLiz = 1;

                // Compares the raw enum value with 20; any state below it gets an empty text.
                if ((int)this.mState >= 20)
                {
                    return "Anzahl Arbeitsplätze insgesamt: " + this.AnzLiz.ToString();
                }
                return "";
            }
        }
        public string VersionName(mibelixCommState state)
        {
            // States at or below TestStarted are named after the tested tier when mTestVer is a
            // registered tier; for example, TestStarted with mTestVer RegProfi yields
            // "Profi-Version". Otherwise the result is "Testversion".
            if (state <= mibelixCommState.TestStarted)
            {
                if (mTestVer >= mibelixCommState.RegBasis)
                    state = this.mTestVer;
                else
                    return "Testversion";
            }

            // Any state not listed below falls through to "State = " plus the enum name.
            if (state == mibelixCommState.RegBasis)
                return "Basis-Version";
            else if (state == mibelixCommState.RegEasy)
                return "easy-Version";
            else if (state == mibelixCommState.RegSpezial)
                return "Spezial-Version";
            else if (state == mibelixCommState.RegProfi)
                return "Profi-Version";
            else if (state == mibelixCommState.RegBusiness)
                return "Business-Version";
            else
                return "State = " + state.ToString();
        }

        public bool ModulAllowed(CommModule Modul)
        {
            // During a test, every module is allowed when the tested tier is at or above
            // RegEtbicsOld. Outside a test only Ebics can be allowed, and any other module returns
            // false.
            if (this.mState == mibelixCommState.TestStarted)
            {
                if (mTestVer >= mibelixCommState.RegEtbicsOld)
                    return true;
            }
            else if (Modul == CommModule.Ebics)
            {
                // Bit 0 of Module enables Ebics: Module 5 (binary 101) passes and Module 4 does
                // not. IsModulTest grants access without the bit.
                if ((this.Module & 1) == 1)
                    return true;
                if (this.IsModulTest)
                    return true;
            }
            return false;
        }
   
        public string MailAsVwz
        {
            get
            {
                return this.EMail.Replace('@', ':').Replace('_', '/');
            }
        }

        /// <summary>
        /// Purchase fields kept apart from the current licence state; they start as NotStarted,
        /// zero and empty.
        /// </summary>
        internal mibelixCommState KaufVersion = mibelixCommState.NotStarted;
        internal int KaufPlaetze = 0; 
        internal string KaufPreis = "";
        internal int KaufModule = 0;
        internal bool IsKunde = false;
        internal bool VersionIsKostenlos { get; set; } = false;
    }
}
