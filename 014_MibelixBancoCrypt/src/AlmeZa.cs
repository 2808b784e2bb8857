/*
 * Provides shared logging helpers and the object that holds a user's security medium. Global keeps
 * static flags and paths, and writes timestamped log lines both to memory and to files under
 * gsPathAppData. MibelixSecMed builds in its constructor one user, the card objects, a shared
 * SecMedium, and the disk and chip back ends. SecError and several properties pick the disk or
 * chip object each time they are read, based on User.Medium, so changing the medium on the shared
 * user changes which back end answers.
 */
using System;
using System.Security.Cryptography;
using System.IO;
using Mibelix.Banco.Chipcard;
using Mibelix.Banco.Crypt;
using Mibelix;
using Mibelix.Banco.Hbci;
using Mibelix.Banco.Misc;
using System.Numerics;

namespace Mibelix.Banco.Crypt
{
    public class Global
    {
        public static bool bDDBAC = false;
        public static string gsPathAppData = "";
        public static bool bLog = false;
        public static string diskLog = "";

        /// <summary>
        /// An empty string returns true because the loop never runs, and null throws when Length is
        /// read.
        /// </summary>
        public static bool isNumeric(string s)
        {

            for (int i = 0; i < s.Length; i ++ )
                if (!Char.IsNumber(s[i])) return false;

            return true;
        }

        public static string Log
        {
            get { return diskLog; }
        }

        /// <summary>
        /// Each line goes to diskLog, to MibelixMisc.Log and to Chipcard.log. All exceptions are
        /// swallowed, so the copies in memory may already be updated when the file write fails.
        /// </summary>
        public static void WriteLog(string sSection, string sOperation, string sText)
        {
            try
            {
                string sLog =
                DateTime.Now.ToString("dd.MM.yyyy HH:mm:ss.fff  ") + "crypt " + sSection + " : " + sOperation + " : " + sText;
                diskLog += sLog + Environment.NewLine;
                MibelixMisc.Log = sLog + Environment.NewLine;
                // The path is joined without a separator, so gsPathAppData needs a trailing one.
                // With the empty default, the file lands in the working directory.
                StreamWriter sw = new StreamWriter(Global.gsPathAppData + "Chipcard.log", true);
                sw.WriteLine(sLog);
                sw.Close();
            }
            catch { }
        }
       /// <summary>
       /// Unlike WriteLog, there is no catch here, so file errors reach the caller, and nothing is
       /// kept in memory.
       /// </summary>
       public static void WriteConvertLog(string sSection, string sOperation, string sText)
        {
            string sLog =
            DateTime.Now.ToString("dd.MM.yyyy HH:mm:ss.fff  ") + "* " + sSection + " : " + sOperation + " : " + sText;

            StreamWriter sw = new StreamWriter(Global.gsPathAppData + "DiskConvert.log", true);
            sw.WriteLine(sLog);
            sw.Close();

        }

     


    }

    public class SecError
    {
        private MibelixCryptCardBase Chip;
        private MibelixDiskBase Disk;
        private MibelixUser User;

        public SecError(MibelixUser user, MibelixDiskBase disk, MibelixCryptCardBase chip)
        {
            Chip = chip;
            Disk = disk;
            User = user;
        }

        /// <summary>
        /// Only MDiskette uses the disk's code; every other medium falls through to the chip.
        /// </summary>
        public int Errorcode
        {
            get
            { if (User.Medium == eMedium.MDiskette) return Disk.Errorcode; else return Chip.Errorcode; }
        }

        public string ErrorAsString
        {
            get
            { if (User.Medium == eMedium.MDiskette) return Disk.ErrorAsString; else return Chip.ErrorAsString; }
        }
    }

    public class MibelixSecMed
    {
        public MibelixUser User { get; set; }

        public MibelixCardReader Reader;
        public LormeZo Chipcard;
        public MibelixCryptCardBase Chip;
        public MibelixDiskBase Disk;
        public SecMedium secMedium;
        public SecError Error;

        public int WriteBankKeys(MibelixNachrichtBase msg)
        {
            return Disk.WriteBankKeys(msg, Chipcard);
        }

        public string Log
        {
            get { if (User.Medium == eMedium.MDiskette) return Disk.Log; else return MibelixMisc.Log; }
        }

        public string CardReader
        {
            // This tests for MChipcard, while the other properties test for MDiskette, so any
            // third medium gets an empty string here.
            get
            { if (User.Medium == eMedium.MChipcard) return Chip.CardReader; else return ""; }
        }

        /// <summary>
        /// The order matters: Chipcard needs User, Reader wraps Chipcard, secMedium must exist
        /// before Disk and Chip get it, and Error needs both back ends.
        /// </summary>
        public MibelixSecMed()
        {
            User = new MibelixUser();
           
            Chipcard = new LormeZo(User);
            Reader = new MibelixCardReader(Chipcard);

            secMedium = new SecMedium();
       
            Disk = new MibelixDiskBase(User, Reader, Chipcard, ref secMedium);
            Chip = new MibelixCryptCardBase(User, Reader, Chipcard, secMedium);
            Error = new SecError(User, Disk, Chip);

            MibelixMisc.Log = "";
        }

        public override string ToString()
        {
            if (User != null)
                if (Chipcard != null)
                {
                    // For example, a card version text containing "Unbekannt" is replaced by
                    // User.SecVersion, giving "id: version".
                    string sKartenVersion = User.Benutzerkennung + ": " + Chipcard.GetCardVersionAsText(User.CardType);
                    if (sKartenVersion.Contains("Unbekannt"))
                    {
                        sKartenVersion = User.Benutzerkennung + ": " + User.SecVersion.ToString();
                    }

                    return sKartenVersion;
                }
                else return User.Benutzerkennung; else return "Null";
        }
    }

    public delegate string EnterPINEventHandler(object sender);
    public delegate void ShowInfoEventHandler(object sender, string e);


}
