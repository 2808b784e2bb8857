/*
 * Holds process-wide static state for a scraping run: the balance and transaction lists, the
 * requested date range in raw yyyyMMdd form and in dd.MM.yyyy display form, the log switches, the
 * access data and the single error record. MelvoVel resets and fills these before each run and
 * reads them back through its own properties, so every caller sees the same values and each run
 * replaces the last one's results. The class also converts raw dates and reads the assembly's
 * product version.
 */
using Newtonsoft.Json.Linq;
using System;
using System.Collections.Generic;
using Mibelix.Banco.Option;
using Mibelix.Banco.Parser;
using Mibelix.Banco.Procs;

namespace Mibelix.Banco.Scraping
{
    static class Global
    {
        static public MibelixSaldo Saldo;
        static public string VonDatum;
        static public string BisDatum;
        /// <summary>
        /// Raw range bounds exactly as passed to Send; IsBuchungInZeitraum filters against these,
        /// not against the display strings above.
        /// </summary>
        static public string VonDatumHbci;
        static public string BisDatumHbci;

        static public List<MibelixUmsatz> Umsaetze { get; set; }
        static public List<MibelixUmsatz> UmsUngebucht { get; set; }

        static public bool ExtendedLog { get; set; }
        static public bool WriteLogFile { get; set; }


        /// <summary>
        /// Bank codes that MelvoVel.pDoUmsaetze compares with MibelixZugang.BLZ to choose a parser;
        /// a code not handled there cannot be scraped.
        /// </summary>
        public const string BLZ_BARCLAY_KREDIT = "20130600";
        public const string BLZ_BARCLAY_TAGESG = "20130601";
        public const string BLZ_DKB = "12030000";

        public const string BLZ_ADAC = "90001002";
        public const string BLZ_AMAZON = "90001003";
        public const string BLZ_LBB = "90001001";
        public const string BLZ_LUFTHANSA = "90002000";
        public const string BLZ_N26 = "10011001";
        public const string BLZ_SANTANDER_GIRO = "50033300";
        public const string BLZ_SANTANDER_KREDIT = "50033302";
        public const string BLZ_VW = "27020000";
        public const string BLZ_C24 = "50024024";

        public const string XML_PRAEFIX = "wv_";
        public const string XML_ENDING = ".xml";


        static public MibelixZugang Zugang = new MibelixZugang();
        static public MibelixError Error = new MibelixError();


        #region ConvertHbciFormatToDate

        /// <summary>
        /// Rearranges an eight-character yyyyMMdd string into dd.MM.yyyy by substring, without
        /// checking that the characters are digits. Null, empty or any other length returns an
        /// empty string rather than throwing.
        /// </summary>
        static public string ConvertHbciFormatToDate(string dateHbciFormat)
        {
            string d = "";

            if (!string.IsNullOrEmpty(dateHbciFormat))
            {
                if (dateHbciFormat.Length == 8)
                {
                    string sj = dateHbciFormat.Substring(0, 4);
                    string sm = dateHbciFormat.Substring(4,2);
                    string sd = dateHbciFormat.Substring(6,2);
                    d = sd + "." + sm + "." + sj;
                }
            }
            return d;
        }

        #endregion


        static public string DllVersion
        {
            get
            {
                System.Reflection.Assembly execAssembly = System.Reflection.Assembly.GetExecutingAssembly();
                System.Diagnostics.FileVersionInfo fileVersionInfo = System.Diagnostics.FileVersionInfo.GetVersionInfo(execAssembly.Location);
                var PreRelease = fileVersionInfo.ProductVersion;
                return PreRelease;
            }
        }

        /// <summary>
        /// Drops the dots from ProductVersion, keeps at most the first four remaining characters
        /// and converts them to an int; GetSupportedKonten compares each institute's minimum
        /// version against this number.
        /// </summary>
        static public int DllVersion4Digits
        {
            get
            {
                System.Reflection.Assembly execAssembly = System.Reflection.Assembly.GetExecutingAssembly();
                System.Diagnostics.FileVersionInfo fileVersionInfo = System.Diagnostics.FileVersionInfo.GetVersionInfo(execAssembly.Location);
                string ver = fileVersionInfo.ProductVersion.Replace(".", "");
                if (ver.Length > 4)
                {
                    ver = ver.Substring(0,4);
                }
                return MibelixProcs.StringToInt(ver);
            }
        }



    }
}
