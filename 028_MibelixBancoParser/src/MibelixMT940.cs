/*
 * Reads MT940 statement text into MibelixUmsatz bookings and writes RecordSet rows back out as
 * MT940 text. The parsers walk the text through GetLine, whose cursor lives in mVon and mBis.
 * getTag classifies each line, GetRestLines gathers continuation lines and hands back the line
 * that stopped it, and ':61:' and ':86:' content is decoded through the shared mPos cursor.
 * doParse keeps every booking and stores statement balances in AnfangsSaldo and SchlussSaldo,
 * while doParseEBICS keeps only bookings whose ':25:' account passes CheckKontonummer. Both run
 * from the constructors, leave their outcome in bResult and attach statement context through
 * AddUmsatz; ExportMT940 reads none of the parsing fields.
 */
using System;
using System.Text;
using System.IO;
using System.Linq;
using System.Collections.Generic;
using Mibelix.Banco.Procs;
using Mibelix.Banco.Option;
using System.Windows;
using Mibelix.Banco.Db;

namespace Mibelix.Banco.Parser
{
    /// <summary>
    /// Parsing happens inside the constructors. Afterwards Result tells whether the parse finished
    /// without an exception or a rejection, and Umsaetze, Umsatz and Count expose the bookings that
    /// were collected.
    /// </summary>
    public class MibelixMT940
    {

        #region ' --- Eigenschaften

        /// <summary>
        /// Opening balance: doParse keeps the first ':60F:' (or a ':60M:' if none came before it),
        /// and CheckSalden copies it onto the first booking. doParseEBICS does not set it; it
        /// stores balances on each booking instead.
        /// </summary>
        public MibelixSaldo AnfangsSaldo;
        /// <summary>
        /// Closing balance from the latest ':62F:' or ':62M:' seen by doParse; CheckSalden copies
        /// it onto the last booking.
        /// </summary>
        public MibelixSaldo SchlussSaldo;
        /// <summary>
        /// Bookings in the order AddUmsatz appended them; both parsers only add and never remove.
        /// </summary>
        private List<MibelixUmsatz> m_Umsaetze;
        /// <summary>
        /// Bank codes compared against the first eight characters of a ':25:' BLZ, or against
        /// positions 4 to 11 of a 22-character IBAN, to switch bank-specific handling in doParse
        /// and SetUmsatzData.
        /// </summary>
        private const string BLZ_TARGO = "30020900"; // Targobank
        private const string BLZ_BAADER = "70033100"; // BAADER Wertpapier Bank AG
        #endregion


        #region ' --- Konstruktor

        public MibelixMT940()
        {
            m_Umsaetze = new List<MibelixUmsatz>();
            Logger.CheckIfLog();
        }

        /// <summary>
        /// Parses the text at once with doParse; the outcome is available through Result.
        /// </summary>
        public MibelixMT940(string smt940)
        {
            m_Umsaetze = new List<MibelixUmsatz>();
            Logger.CheckIfLog();
            Parse(smt940);
        }

        /// <summary>
        /// Keeps only bookings of the given account. When the statement names a currency, it must
        /// also equal Waehrung. _EBICSWaehrung must be set before doParseEBICS runs because
        /// CheckKontonummer reads it.
        /// </summary>
        public MibelixMT940(string smt940, string Kontonummer, string Waehrung)
        {
            _EBICSWaehrung = Waehrung;
            m_Umsaetze = new List<MibelixUmsatz>();
            Logger.CheckIfLog() ;
            int len = Kontonummer.Length;
            // Leading zeros are removed and up to 3 non-digit trailing characters (such as a
            // currency code) are cut off. Not counting the zeros, the loop stops after 4 characters
            // in total have been removed. The number must have at least one character left, or
            // Substring throws.
            Kontonummer = Kontonummer.TrimStart('0');
            len = Kontonummer.Length;
            // Example: '0001234567EUR' becomes '1234567EUR' after TrimStart (len 10), then 'R',
            // 'U' and 'E' are removed and the loop stops at the digit '7', leaving '1234567'.
            while (!clsGlobal.isNumeric(Kontonummer.Substring(Kontonummer.Length - 1)))
            {
                Kontonummer = Kontonummer.Substring(0, Kontonummer.Length - 1);
                if (len - Kontonummer.Length > 3) break;
            }
            bResult = doParseEBICS(smt940, Kontonummer);
        }

        /// <summary>
        /// Same account normalisation and EBICS parse as the three-argument constructor, but
        /// _EBICSWaehrung stays empty, so CheckKontonummer accepts an exact account match whatever
        /// currency the statement carries.
        /// </summary>
        public MibelixMT940(string smt940, string Kontonummer)
        {
            m_Umsaetze = new List<MibelixUmsatz>();
            Logger.CheckIfLog();
            int len = Kontonummer.Length;
            Kontonummer = Kontonummer.TrimStart('0');
            len = Kontonummer.Length;
            while (!clsGlobal.isNumeric(Kontonummer.Substring(Kontonummer.Length  - 1)))
            {
                Kontonummer = Kontonummer.Substring(0, Kontonummer.Length - 1);
                if (len - Kontonummer.Length > 3) break;
            }
            bResult = doParseEBICS(smt940, Kontonummer);
        }

        /// <summary>
        /// Reads the whole file with the platform's default encoding and parses the text with
        /// doParse.
        /// </summary>
        public MibelixMT940(string sFile, bool bFile)
        {
            m_Umsaetze = new List<MibelixUmsatz>();
            Logger.CheckIfLog();
            StreamReader oRead = new StreamReader(sFile, System.Text.Encoding.Default);
            if (oRead != null)
            {
                string t = oRead.ReadToEnd();
                oRead.Close();
                Parse(t);
            }
        }
        #endregion

        #region ' --- Methoden

        /// <summary>
        /// Writes the RecordSet as MT940 statements. Each block holds ':20:', ':25:' and ':28C:',
        /// an opening balance, one ':61:'/':86:' pair per record and a closing balance, and ends
        /// with '-'. A block ends when BuchungsDatum, AuszugNummer or SeitenNummer changes between
        /// consecutive records. Returns the number of records written, and leaves the recordset at
        /// EOF.
        /// </summary>
        public int ExportMT940(string sFile, RecordSet rs, string sKonto, string sBLZ, bool bMultiFile, string sKontoName)
        {
            // The append argument is !bMultiFile: with bMultiFile false the statements are
            // appended to an existing file, and with true the file is overwritten.
            StreamWriter oWrite = new StreamWriter(sFile, !bMultiFile, Encoding.Default);
            int cnt = 0;
            string sSaldo = "";
            string sSV = "";
            string sGV = "";
            string[] sd = new string[14];
            string[] sName = new string[2];
            int iMissing = 0;
            string sAuszNr = "";
            string sAuszNrAlt = "";
            string sSeiteNr = "";
            string sBuchungsdatumAlt = "";
            string sWaehrung = "";
            bool blnContinue = true;

            // A BLZ shorter than eight characters or an empty account number does not stop the
            // export; it only triggers the information box after the file is written.
            if (sBLZ.Length < 8 || sKonto.Length == 0) iMissing++;

            // loop
            while (!rs.EOF)
            {
                // header
                oWrite.WriteLine(":20:" + sKontoName);
                oWrite.WriteLine(":25:" + sBLZ + "/" + sKonto);
                // The page number is appended as 'statement/page' only when it is present and not
                // '0': AuszugNummer '12' with SeitenNummer '3' gives the ':28C:' value '12/3'.
                sAuszNr = rs.GetValue("AuszugNummer");
                sSeiteNr = rs.GetValue("SeitenNummer");
                if (sSeiteNr != null)
                {
                    if (sSeiteNr != "0" && sSeiteNr != "") sAuszNr = sAuszNr = sAuszNr + "/" + sSeiteNr;

                }

                oWrite.WriteLine(":28C:" + sAuszNr);
                // Kept so that a change of statement number in a later record closes this block.
                sAuszNrAlt = rs.GetValue("AuszugNummer");

                // Anfangssaldo

                if (cnt == 0) sSV = ":60F:";
                else sSV = ":60M:";
                // The tag was chosen above from cnt, which counts records already written, so only
                // the very first block gets ':60F:'. The sign of SaldoVor then selects D for
                // negative values and C otherwise.
                sSaldo = rs.GetValue("SaldoVor");
                if (MibelixProcs.BetragWert(sSaldo) < 0)
                    sSV += "D"; else sSV += "C";

                // Dropping the first two characters turns an eight-character date such as YYYYMMDD
                // into the six-digit YYMMDD form used in balance lines.
                sSV += rs.GetValue("BuchungsDatum").Substring(2);
                // The block's booking date; a record with a different BuchungsDatum starts a new
                // block.
                sBuchungsdatumAlt = rs.GetValue("BuchungsDatum");
                sWaehrung = rs.GetValue("Währung");
                // A currency shorter than three characters, including an empty one, falls back to
                // EUR for this block's balances.
                if (sWaehrung.Length < 3) sWaehrung = "EUR";
                sSV += sWaehrung + clsGlobal.MTBetrag(sSaldo);
                oWrite.WriteLine(sSV);

                blnContinue = true;

                // Writes records until the date, statement or page changes or the recordset ends.
                // The closing-balance text is rebuilt for each record, so the line written after
                // the loop comes from the block's last record.
                while (blnContinue)
                {

                    // body
                    sSV = ":61:";
                    string sWSDatum = rs.GetValue("WertstellungsDatum");
                    // An empty value date falls back to the booking date. Both are cut to six
                    // characters in the same way as the balance date.
                    if (sWSDatum.Length == 0) sSV += rs.GetValue("BuchungsDatum").Substring(2);
                    else sSV += sWSDatum.Substring(2);
                    // Substring(4) keeps month and day of the booking date as the four-digit entry
                    // date; YYYYMMDD gives MMDD.
                    sSV += rs.GetValue("BuchungsDatum").Substring(4);
                    sSaldo = rs.GetValue("Betrag");
                    if (MibelixProcs.BetragWert(sSaldo) < 0)
                        sSV += "D"; else sSV += "C";
                    sSV += clsGlobal.MTBetrag(sSaldo);
                    // 'N' precedes the three-letter transaction type code, and GetBuchungsKey maps
                    // unknown codes to 'MSC'. An empty reference is written as 'NONREF'.
                    sSV += "N" + GetBuchungsKey(rs.GetValue("Buchungsschlüssel"));
                    sWSDatum = rs.GetValue("Referenz");
                    sSV += (sWSDatum.Length > 0 ? sWSDatum : "NONREF");
                    oWrite.WriteLine(sSV);

                    // The ':86:' text comes from SetStructuredData and may already span several
                    // lines joined by Environment.NewLine.
                    sGV = SetStructuredData(rs);
                    oWrite.WriteLine(sGV);

                    // footer
                    sSaldo = rs.GetValue("SaldoNach");
                    // Only the mark, date, currency and amount are built here; the ':62F:' or
                    // ':62M:' prefix is added after the inner loop.
                    if (MibelixProcs.BetragWert(sSaldo) < 0)
                        sSV = "D"; else sSV = "C";
                    sSV += rs.GetValue("BuchungsDatum").Substring(2);
                    sSV += sWaehrung;
                    sSV += clsGlobal.MTBetrag(sSaldo);

                    // next
                    rs.MoveNext();
                    // A changed booking date or the end of the recordset ends the block.
                    if (rs.GetValue("BuchungsDatum") != sBuchungsdatumAlt || rs.EOF)
                    {
                        blnContinue = false;
                    }
                    // A changed statement number or page also ends the block; an empty stored
                    // value turns that comparison off.
                    if ((sAuszNrAlt != rs.GetValue("AuszugNummer") && sAuszNrAlt != "") ||
                       sSeiteNr != rs.GetValue("SeitenNummer") && sSeiteNr != "")
                    {
                        blnContinue = false;
                    }
                    cnt++;
                }
                // ':62F:' marks the final closing balance at the end of the recordset, and ':62M:'
                // marks an intermediate one before the next block.
                if (rs.EOF) oWrite.WriteLine(":62F:" + sSV);
                else oWrite.WriteLine(":62M:" + sSV);
                oWrite.WriteLine("-");
            }
            oWrite.Close();

            // Abschließend verschiedene CHecks:
            if (iMissing > 0 && BralaLia.Serializer.CurUser.Option.Flag.ExMT940Warnung)
            {
                // Shown only when a BLZ or account number was missing and the user option
                // ExMT940Warnung is set; the file and the returned count are unaffected.
                string s = "Bitte beachten Sie, dass die Bankleitzahl und/oder Kontonummer fehlt oder ungültig ist." +
                    Environment.NewLine;
                s += "Die MT940 Datei ist dadurch vermutlich syntaktisch nicht in Ordnung.";
                MessageBox.Show(s, "mt940 Export", MessageBoxButton.OK, MessageBoxImage.Information);
            }



            return cnt;
        }

        /// <summary>
        /// Normalises a transaction type code for the ':61:' line. The trimmed value is kept when
        /// it is one of the listed three-letter codes and replaced by 'MSC' otherwise: ' TRF'
        /// yields 'TRF', while an empty or unknown code yields 'MSC'. The comparison is
        /// case-sensitive.
        /// </summary>
        private string GetBuchungsKey(string sKey)
        {
            string sRet = sKey.Trim();
            switch (sRet)
            {
                case "BOE": break;
                case "BRF": break;
                case "CHG": break;
                case "CHK": break;
                case "CLR": break;
                case "CMI": break;
                case "CMN": break;
                case "CMS": break;
                case "CMT": break;
                case "CMZ": break;
                case "COL": break;
                case "COM": break;
                case "DCR": break;
                case "DDT": break;
                case "DIV": break;
                case "EQA": break;
                case "ECK": break;
                case "FEX": break;
                case "INT": break;
                case "LBX": break;
                case "LDP": break;
                case "MSC": break;
                case "RTI": break;
                case "SEC": break;
                case "STO": break;
                case "TCK": break;
                case "TRF": break;
                case "VDA": break;
                default:
                    sRet = "MSC";
                    break;
            }
            return sRet;
        }

        
        
        
        
        
        /// <summary>
        /// Builds the ':86:' field from one record as '?'-prefixed subfields. In order these are
        /// the transaction code, ?00 text, ?10 Primanota, purpose lines in ?20 to ?29 and then ?60
        /// to ?63, EREF/MREF/CRED entries in the next free purpose subfields, ?30 and ?31 for the
        /// counter account, and ?32 and ?33 for the name. FormatField86 wraps the result into
        /// 65-character lines.
        /// </summary>
        private string SetStructuredData(RecordSet rs)
        {
            string sValue = "";
            string[] sd = new string[14];
            string[] sName = new string[2];

            string sField86 = "";
            // Offset of the next free purpose subfield. It stays 0 during the VWZ loop and
            // advances once for each reference entry written afterwards.
            int iVWZExtra = 0;

                /*
                 * The receiving partner must be able to handle the maximum length of 
                 * each of the 13 characters groups defined below (due to SWIFT standards).
                 */

            //Geschaeftsvorfallcode
            sValue = rs.GetValue("GVCode");
            // Codes that are not exactly three characters, and '999', are replaced by '051'. The
            // field therefore always starts with ':86:' plus a three-character code.
            if (sValue.Length == 3 && sValue != "999") sField86 = ":86:" + sValue; else sField86 = ":86:051";

            //Buchungstext
            sValue = rs.GetValue("Buchungstext");
            if (sValue.Length > 0) sField86 += "?00" + sValue;

            // Primanota
            sValue = rs.GetValue("Primanota");
            if (sValue.Length > 0) sField86 += "?10" + sValue;

            // VWZ 20-29
            // fix to multiple vwz-lines
            sValue = clsGlobal.RewriteVWZ(rs.GetValue("VWZ"));
            // Split always returns at least one element, so an empty VWZ still writes an empty
            // '?20' and moves the next free slot to ?21.
            sd = sValue.Split('\t');
            int iLastIndex = 0;
            // Up to 14 pieces are written: pieces 0 to 9 become ?20 to ?29 and pieces 10 to 13
            // become ?60 to ?63, and further pieces are not written. With three pieces the
            // subfields are ?20, ?21 and ?22, and iLastIndex ends as 2.
            for (int i = 0; i < 14; i++)
            {
                if (sd.Count() > i)
                {
                    if (i + iVWZExtra < 10)
                    {
                        sField86 += "?2" + (i + iVWZExtra) + sd[i];
                        iLastIndex = i + iVWZExtra;
                    }
                    else
                    {
                        sField86 += "?6" + (i - 10) + sd[i];
                        iLastIndex = i - 10;
                    }
                }
            }
            // The next free slot follows the last written subfield. After three pieces it is 3, so
            // an end-to-end reference goes to ?23.
            iVWZExtra = iLastIndex + 1;

            // EndToEndID
            sValue = rs.GetValue("EndToEndID");
            // Each reference entry is cut to 22 characters so that the five-character prefix
            // 'EREF+' and the value fit in 27 characters. While the slot number n is below 10 the
            // entry goes to ?2n, otherwise to ?6(n-10).
            if (sValue.Length > 0)
            {
                if (iVWZExtra < 10)
                {
                    if (sValue.Length > 22)
                        sField86 += "?2" + iVWZExtra + "EREF+" + sValue.Substring(0, 22);
                    else
                        sField86 += "?2" + iVWZExtra + "EREF+" + sValue;
                }
                else
                {
                    if (sValue.Length > 22)
                        sField86 += "?6" + (iVWZExtra  - 10) + "EREF+" + sValue.Substring(0, 22);
                    else
                        sField86 += "?6" + (iVWZExtra - 10) + "EREF+" + sValue;
                }
                   iVWZExtra++;
            }


            // MandatsRef
            sValue = rs.GetValue("MandatsRef");
            // Same slot and length handling as the end-to-end reference, with the prefix 'MREF+'.
            if (sValue.Length > 0)
            {
                if (iVWZExtra < 10)
                {
                    if (sValue.Length > 22)
                        sField86 += "?2" + iVWZExtra + "MREF+" + sValue.Substring(0, 22);
                    else
                        sField86 += "?2" + iVWZExtra + "MREF+" + sValue;
                }
                else
                {
                    if (sValue.Length > 22)
                        sField86 += "?6" + (iVWZExtra - 10) + "MREF+" + sValue.Substring(0, 22);
                    else
                        sField86 += "?6" + (iVWZExtra - 10) + "MREF+" + sValue;
                }
                iVWZExtra++;
            }

            // Glaeubiger-ID
            sValue = rs.GetValue("GläubigerID");
            // Same handling with the prefix 'CRED+'. Each of the three entries uses up a slot only
            // when its value is not empty.
            if (sValue.Length > 0)
            {
                if (iVWZExtra < 10)
                {
                    if (sValue.Length > 22)
                        sField86 += "?2" + iVWZExtra + "CRED+" + sValue.Substring(0, 22);
                    else
                        sField86 += "?2" + iVWZExtra + "CRED+" + sValue;
                }
                else
                {
                    if (sValue.Length > 22)
                        sField86 += "?6" + (iVWZExtra - 10) + "CRED+" + sValue.Substring(0, 22);
                    else
                        sField86 += "?6" + (iVWZExtra - 10) + "CRED+" + sValue;
                }
                    iVWZExtra++;
            }

            // BLZ Nebenkonto
            sValue = rs.GetValue("BLZ_Konto");
            // Counter-account BLZ and number are written uncut into ?30 and ?31 when present.
            if (sValue.Length > 0) sField86 += "?30" + sValue;

            // Nummer Nebenkonto
            sValue = rs.GetValue("KontoNummer");
            if (sValue.Length > 0) sField86 += "?31" + sValue;

            // Name
            sValue = rs.GetValue("Name");
            // Without the DB_SPLIT separator, the name is cut to 54 characters and split at 27: a
            // 40-character name puts 27 characters in ?32 and 13 in ?33. With the separator, the
            // first two parts go to ?32 and ?33, each cut to 27, and any further parts are
            // dropped.
            if(sValue.IndexOf(clsGlobal.DB_SPLIT) < 0)
            {
                if (sValue.Length > 54) sValue = sValue.Substring(0, 54);

                if (sValue.Length > 27)
                {
                    sField86 += "?32" + sValue.Substring(0, 27);
                    sField86 += "?33" + sValue.Substring(27);
                }
                else
                {
                    sField86 += "?32" + sValue;
                }
            }
            else
            {
                sName = rs.GetValue("Name").Split(clsGlobal.DB_SPLIT);
                if (sName.Count() > 0)
                {
                    if (sName[0].Length > 27) sName[0] = sName[0].Substring(0, 27);

                    sField86 += "?32" + sName[0];
                }
                    if (sName.Count() > 1)
                    {
                        if (sName[1].Length > 27) sName[1] = sName[1].Substring(0, 27);

                        sField86 += "?33" + sName[1];
                    }
            }

            return FormatField86(sField86);

        }

        /// <summary>
        /// Wraps a ':86:' field into lines of 65 characters joined by Environment.NewLine, with at
        /// most six lines; text shorter than 65 characters is returned as is. The Substring call
        /// that would run past the end throws, and the catch appends the shorter tail, so 150
        /// characters give lines of 65, 65 and 20. Text beyond 390 characters is not written.
        /// </summary>
        private string FormatField86(string s86)
        {
            string s = "";
            int cnt = 0;
            int len = s86.Length;

            if(len < 65) return s86;

            while(cnt < 6)
            {
                try
                {
                    s += s86.Substring(cnt * 65, 65);
                    if (len > cnt * 65 + 65) s += Environment.NewLine;
                    cnt++;
                }

                catch
                {
                    s += s86.Substring(cnt * 65);
                    break;
                }
            }

            return s;
        }

        public List<MibelixUmsatz> Umsaetze
        {
            get
            {
                return m_Umsaetze;
            }
        }
        /// <summary>
        /// Selects a booking by zero-based index through mIndex and getUmsatz. An index outside the
        /// list makes the List indexer throw ArgumentOutOfRangeException.
        /// </summary>
        public MibelixUmsatz Umsatz(int ind)
        {
            mIndex = ind;
            return getUmsatz;
        }
        /// <summary>
        /// The getter reads the entry at mIndex; the setter appends a booking instead of replacing
        /// one.
        /// </summary>
        private MibelixUmsatz getUmsatz
        {
            get
            {
                return m_Umsaetze[mIndex];
            }
            set
            {
                m_Umsaetze.Add(value);
            }
        }
        public int Count
        {
            get
            {
                return m_Umsaetze.Count;
            }
        }
        /// <summary>
        /// False when the last parse hit an exception or rejected its input. The field starts as
        /// true, so an instance made with the default constructor reports true.
        /// </summary>
        public bool Result
        {
            get
            {
                return bResult;
            }
        }
        #endregion

        #region ' --- private Functions

        bool bResult = true;
        /// <summary>
        /// Start offset and delimiter position of the current line for GetLine. Both parsers reset
        /// them to 0 before walking a new text.
        /// </summary>
        int mVon = 0;
        int mBis = 0;
        /// <summary>
        /// Sentinel that getTag returns for a line consisting only of '-', the MT940 statement
        /// terminator.
        /// </summary>
        string sEND = "END";
        /// <summary>
        /// Line separator that GetDelimiter chose for the current text.
        /// </summary>
        string m_Delimiter = "\r\n";
        /// <summary>
        /// Shared read cursor for getSaldo, SetUmsatzData, GetBetrag, Read2NextAlpha and
        /// Read2NextNumeric.
        /// </summary>
        private int mPos = 0;
        /// <summary>
        /// Statement and page number from the latest ':28C:' line; AddUmsatz stamps them onto each
        /// booking.
        /// </summary>
        int mAuszugNr = 0;
        int mSeitenNr = 0;
        private int mIndex = 0;
        /// <summary>
        /// Date of the latest ':60F:' balance as an integer, 0 until one is read. SetUmsatzData
        /// uses it as the booking date when a ':61:' line has no entry date. Outside the BLZ_TARGO
        /// and BLZ_BAADER cases it is also a lower bound for booking dates.
        /// </summary>
        private int AnfangsDatum = 0;
        private string _Waehrung = "";      // Auszugswährung, gefunden im anfangssaldo
        private string _EBICSWaehrung = ""; // Kontowährung laut Ebics
        /// <summary>
        /// Currency found on the latest ':25:' line by getKonto; CheckKontonummer compares it with
        /// _EBICSWaehrung.
        /// </summary>
        private string _AktWaehrung = "";
        /// <summary>
        /// Bank flags set while doParse reads ':25:'. b1822 makes GetRestLines split off a ':61:'
        /// that appears inside a continuation line.
        /// </summary>
        private bool mBaaderBank = false;
        private bool b1822 = false;
        private string BLZ_1822 = "50050222";
        private string BLZ_1822_2 = "50050201";

        /// <summary>
        /// Stores the outcome of doParse in bResult so that Result reports it.
        /// </summary>
        private bool Parse(string smt940)
        {
            bResult = doParse(smt940);
            return bResult;
        }

        /// <summary>
        /// Builds one MibelixUmsatz per ":61:"/":86:" pair. Statement-level data (account,
        /// references, statement number, balances) is tracked in fields and locals and attached
        /// when each booking is added. Any exception makes the whole parse return false, but the
        /// bookings already added stay in the list.
        /// </summary>
        private bool doParse(string smt940)
        {
            // The first booking is numbered LaufNr 1, and _LaufNr always holds the next number to
            // hand out.
            MibelixUmsatz ums = new MibelixUmsatz();
            MibelixKonto Konto = new MibelixKonto();

            int cnt = 1;
            string s = "";
            string sTemp = "";
            string sTag = "";
            string Referenz = "";
            string Bezugsreferenz = "";
            bool bTargobank = false;

            mBaaderBank = false;    
            mAuszugNr = 0;
            mSeitenNr = 0;
            int _LaufNr = 1;
            ums.LaufNr = _LaufNr.ToString();
            _LaufNr++;

            // Resetting the cursor fields lets GetLine start at the beginning of this text.
            mVon = 0;
            mBis = 0;

            try
            {
                // Texts shorter than five characters are rejected before GetDelimiter indexes into
                // them.
                if (smt940.Length < 5) return false;

                m_Delimiter = GetDelimiter(smt940);
                if (m_Delimiter == "") return false;
                // A leading separator is skipped so that the first line read is the first tag
                // line.
                if (smt940.IndexOf(m_Delimiter) == 0) smt940 = smt940.Substring(m_Delimiter.Length);

                s = GetLine(smt940);
                while (s != "")
                {
                    // ignore empty lines
                    if (s == null)
                    {
                        // End of text: the booking in progress is added as it stands, and the
                        // balances are copied onto the first and last bookings.
                        AddUmsatz(ums, Konto, Referenz, Bezugsreferenz);
                        return CheckSalden();
                    }

                    // A '-' line ends a statement. cnt restarts at 1 and the following line is
                    // read at once, so a second '-' in a row reaches the sEND check below.
                    if (s.Trim() == "-")
                    {
                        cnt = 1;
                        s = GetLine(smt940);
                        if (s == null)
                        {
                            AddUmsatz(ums, Konto, Referenz, Bezugsreferenz);
                            return CheckSalden();
                        }
                    }

                    // get tag
                    sTag = getTag(s);
                    // A further '-' right after the terminator, which getTag reports as sEND, also
                    // finishes the parse.
                    if (sTag == sEND)
                    {
                        AddUmsatz(ums, Konto, Referenz, Bezugsreferenz);
                        return CheckSalden();
                    }

                    // process records
                    switch (sTag)
                    {
                        // ':20:' starts a new statement. The booking being built is added only if
                        // it has an amount, so an empty MibelixUmsatz is not stored here.
                        case ":20:":
                            if (!string.IsNullOrEmpty(ums.Betrag.Wert))
                            {
                                AddUmsatz(ums, Konto, Referenz, Bezugsreferenz);
                            }
                            ums = new MibelixUmsatz();
                            ums.LaufNr = _LaufNr.ToString();
                            _LaufNr++;
                            // Substring(4) drops the four-character tag ':20:'; the same applies
                            // to ':21:' below.
                            Referenz = s.Substring(4);
                            break;
                        case ":21:":
                            Bezugsreferenz = s.Substring(4);
                            break;
                        // A new account clears bTargobank and mBaaderBank. With a BLZ of at least
                        // eight characters, its first eight are compared. Otherwise positions 4 to
                        // 11 of a 22-character IBAN, which is the bank code part of a German IBAN,
                        // are compared.
                        case ":25:":
                            Konto = new MibelixKonto();
                            Konto = getKonto(s);
                            bTargobank = false;
                            mBaaderBank = false;
                            if (Konto.BLZ.Length > 7)
                            {
                                if (Konto.BLZ == BLZ_TARGO || Konto.BLZ.Substring(0, 8) == BLZ_TARGO)
                                    bTargobank = true;
                                else if (Konto.BLZ == BLZ_BAADER || Konto.BLZ.Substring(0, 8) == BLZ_BAADER)
                                    mBaaderBank = true;
                                else if (Konto.BLZ == BLZ_1822 || Konto.BLZ.Substring(0, 8) == BLZ_1822)
                                    b1822 = true;
                                else if (Konto.BLZ == BLZ_1822_2 || Konto.BLZ.Substring(0, 8) == BLZ_1822_2)
                                    b1822 = true;
                            }
                            else if (Konto.IBAN.Length == 22)
                            {
                                if(Konto.IBAN.Substring(4, 8) == BLZ_TARGO)
                                    bTargobank = true;
                                else if(Konto.IBAN.Substring(4, 8) == BLZ_BAADER)
                                    mBaaderBank = true;
                                else if(Konto.IBAN.Substring(4, 8) == BLZ_1822)
                                    b1822 = true;
                                else if(Konto.IBAN.Substring(4, 8) == BLZ_1822_2)
                                    b1822 = true;
                            }
                            break;
                        // getAuszugData updates mAuszugNr and mSeitenNr. They are copied onto the
                        // booking now and again when AddUmsatz runs.
                        case ":28C:":
                            getAuszugData(ums, s);
                            ums.Auszug = mAuszugNr;
                            ums.AuszugNr = mAuszugNr.ToString();
                            ums.Seite = mSeitenNr;
                            break;
                        // Only the first ':60F:' becomes AnfangsSaldo, but every ':60F:' updates
                        // AnfangsDatum, which dates the following bookings that lack an entry
                        // date.
                        case ":60F:":
                            if (AnfangsSaldo == null)
                            {
                                AnfangsSaldo = getSaldo(s, 5, false);
                                AnfangsDatum = MibelixProcs.StringToInt(AnfangsSaldo.Datum);
                            }
                            else
                            {
                                MibelixSaldo Saldo = getSaldo(s, 5, false); // here: default old behavior = anfangssaldo pro zeile setzen
                                AnfangsDatum = MibelixProcs.StringToInt(Saldo.Datum);
                            }
                            break;
                        // An intermediate opening balance is used only when no opening balance was
                        // seen yet.
                        case ":60M:":
                            if(AnfangsSaldo == null) AnfangsSaldo = getSaldo(s, 5, false);
                            break;
                        // The ':61:' line and its continuation lines are decoded together, up to
                        // the next ':86:', ':62F', ':62M', ':90D' or ':20:' line. The line that
                        // stopped the read is left in sTemp and becomes s, so it is handled in the
                        // next round without another GetLine.
                        case ":61:":
                            s += GetRestLines(smt940, ref sTemp, ":86:", false);
                            SetUmsatzData(ums, s, bTargobank);
                            s = sTemp;
                            break;
                        // For BLZ_BAADER, when the opening and closing balance have the same value
                        // and date, AnfangsSaldo is replaced by an empty MibelixSaldo and the
                        // closing balance is placed on the current booking.
                        case ":62F:":
                            SchlussSaldo = getSaldo(s, 5, false);
                            if (mBaaderBank)
                            {
                                if (AnfangsSaldo.Wert == SchlussSaldo.Wert && AnfangsSaldo.Datum == SchlussSaldo.Datum)
                                {
                                    AnfangsSaldo = new MibelixSaldo();
                                    ums.SchlussSaldo = SchlussSaldo;
                                }
                            }
                            break;
                        // SchlussSaldo keeps the reading without the intermediate flag, while the
                        // booking gets a copy flagged as intermediate.
                        case ":62M:":
                            SchlussSaldo = getSaldo(s, 5, false);
                            ums.SchlussSaldo = getSaldo(s, 5, true);
                            break;
                        // Characters 4 to 6 are the transaction code. Code '999' means free text,
                        // which is gathered until a ':61:', ':62F', ':62M' or ':20:' line and cut
                        // into 27-character purpose lines. Any other code is parsed as
                        // '?'-subfields.
                        case ":86:":
                            ums.GVCode = s.Substring(4, 3);
                            if (ums.GVCode == "999")
                            {
                                s += GetRestLines(smt940, ref sTemp, "-", true);
                                getUnstructuredData(ums, s.Replace("\r\n", ""));
                                s = sTemp;
                            }
                            else
                            {
                                s += GetRestLines(smt940, ref sTemp, ":61:", false);
                                s = s.Replace("\r\n", "");
                                getStructuredData(ums, s);
                                s = sTemp;
                            }
                            break;
                        default:
                            break;
                    }
                    cnt++;
                    // After ':61:' or ':86:', s already holds the next line. If it starts another
                    // ':61:', the current booking is complete and a new one is started; otherwise
                    // that line is dispatched in the next round.
                    if (sTag == ":61:" || sTag == ":86:")
                    {
                        if (getTag(s) == ":61:")
                        {
                            AddUmsatz(ums, Konto, Referenz, Bezugsreferenz);
                            ums = new MibelixUmsatz();
                            ums.LaufNr = _LaufNr.ToString();
                            _LaufNr++;
                        }
                    }
                    else
                    {
                       // Every other tag consumed only its own line, so the next line is read
                       // here.
                       s =  GetLine(smt940);
                    }
                }
                CheckSalden();
            }
            catch
            {
                // Any exception returns false. Bookings added before it remain in m_Umsaetze, and
                // CheckSalden is not run.
                return false;
            }
            return true;
        }

        // Unterkontoerkennung

        private bool CheckKontonummer(ref string mt940Kto, string Kontonummer)
        {
            // Decides whether the ':25:' account (mt940Kto) belongs to the requested Kontonummer,
            // and may rewrite mt940Kto to the requested form on success. An exact match counts
            // when both currencies are known and equal, or when either one is empty. For accounts
            // longer than seven characters, a trailing '00' is treated as a sub-account suffix;
            // otherwise a prefix match is accepted.
            int mt940Len = mt940Kto.Length; 
            string _kto = mt940Kto;

            if (mt940Kto == Kontonummer)
            {
                if (!string.IsNullOrEmpty(_AktWaehrung) && !string.IsNullOrEmpty(_EBICSWaehrung))
                {
                    if (_AktWaehrung == _EBICSWaehrung)
                    {
                        Logger.WriteLog("ParseEBICS: CheckKontonummer - Kontonummer (mit Währung) gefunden: " + mt940Kto + ", " + _EBICSWaehrung);
                        return true;
                    }
                }
                else
                {
                    Logger.WriteLog("ParseEBICS: CheckKontonummer - Kontonummer (ohne Währung) gefunden: " + mt940Kto);
                    return true;
                }
                Logger.WriteLog("ParseEBICS: CheckKontonummer - Kontonummer gefunden (falsche Währung): " + mt940Kto + ", " + _EBICSWaehrung);
                return false;
            }

            if (mt940Len > 7)
            {
                // Example: '123456700' against '1234567' drops '00', matches, and returns with
                // mt940Kto = '1234567'.
                if (_kto.Substring(mt940Len-2, 2) == "00")
                {
                    Logger.WriteLog("ParseEBICS: CheckKontonummer - Unterkontonummer gefunden: " + _kto);
                    _kto = _kto.Substring(0, mt940Len-2);
                    if (Kontonummer == _kto.Substring(0, mt940Len - 2))
                    {
                        mt940Kto = _kto;
                        Logger.WriteLog("ParseEBICS: CheckKontonummer - Unterkontonummer entfernt: " + mt940Kto);
                        return true;
                    }
                    // If the shortened number starts with a zero, one zero is also removed before
                    // comparing again.
                    if (_kto[0] == '0')
                    {
                        if (_kto.Substring(1) == Kontonummer)
                        {
                            mt940Kto = _kto.Substring(1);
                            Logger.WriteLog("ParseEBICS: CheckKontonummer - Unterkontonummer + Vornull entfernt: " + mt940Kto);
                            return true;
                        }
                    }
                }
                else
                {
                    // Without the '00' suffix, the requested number must be a prefix: '123456789'
                    // against '1234567' matches, and mt940Kto becomes '1234567'. A number ending
                    // in '00' that failed above is not tried as a prefix.
                    mt940Len = Kontonummer.Length;
                    if (_kto.Length >= mt940Len)
                    {
                        if (_kto.Substring(0, mt940Len) == Kontonummer)
                        {
                            mt940Kto = Kontonummer;
                            Logger.WriteLog("ParseEBICS: CheckKontonummer - Länge stimmt : " + mt940Kto);
                            return true;
                        }
                    }
                }
            }
            // Accounts of seven characters or fewer only match exactly.
            return false;
        }

        /// <summary>
        /// Copies the stored closing balance onto the last booking and the stored opening balance
        /// onto the first; with no bookings nothing changes. It always returns true, so doParse
        /// reports true when it reaches the end of the text.
        /// </summary>
        private bool CheckSalden()
        {
            // AnfangsSaldo
            if (m_Umsaetze.Count == 0) return true;
            if (SchlussSaldo != null)
            {
                m_Umsaetze[m_Umsaetze.Count - 1].SchlussSaldo = SchlussSaldo;
            }
            if (AnfangsSaldo != null)
            {
                m_Umsaetze[0].AnfangsSaldo = AnfangsSaldo;
            }
            return true;
        }

        /// <summary>
        /// Variant of doParse that keeps only bookings whose ':25:' account passes
        /// CheckKontonummer, storing the normalised number on the booking's account. Balances go
        /// straight onto the booking being built rather than into AnfangsSaldo and SchlussSaldo.
        /// Each statement must begin with ':20:'; if one does not, the parse returns false.
        /// </summary>
        private bool doParseEBICS(string smt940, string Kontonummer)
        {
            MibelixUmsatz ums = new MibelixUmsatz();
            MibelixKonto Konto = new MibelixKonto();
            // Account number of the current statement as used for matching. It is set from ':25:'
            // and may be rewritten by CheckKontonummer.
            string sKonto = "";
            int cnt = 1;
            string s = "";
            string sTemp = "";
            string sTag = "";
            string Referenz = "";
            string Bezugsreferenz = "";
            mAuszugNr = 0;
            mSeitenNr = 0;

            mVon = 0;
            mBis = 0;

            Logger.WriteLog("  ParseEBICS für Kontonummer " + Kontonummer + " : Start: ");

            try
            {
                if (smt940.Length < 5) return false;

                m_Delimiter = GetDelimiter(smt940);
                if (m_Delimiter == "") return false;
                if (smt940.IndexOf(m_Delimiter) == 0) smt940 = smt940.Substring(m_Delimiter.Length);

                // The first line must start with ':20:'. A first line shorter than four
                // characters, or a missing one, throws, and the catch turns that into a false
                // result.
                s = GetLine(smt940);

                // Check für TARGOBAN Umwandlung
                if (s.Substring(0, 4) != ":20:") return false;

                while (s != "")
                {
                    // ignore empty lines
                    if (s == null)
                    {
                        // End of text: the booking is added only if it has an amount and its
                        // account matches. The result is true either way.
                        if (!string.IsNullOrEmpty(ums.Betrag.Wert))
                        {
                            if (CheckKontonummer(ref sKonto, Kontonummer))
                            {
                                Logger.WriteLog("ParseEBICS: Konto korrekt - Umsatz hinzufügen");
                                Konto.Nummer = sKonto;
                                AddUmsatz(ums, Konto, Referenz, Bezugsreferenz);
                            }
                            else
                                Logger.WriteLog("ParseEBICS: falsches Konto (" + Kontonummer + ")- skip - ");
                        }
                        return true;
                    }
                    // After a '-' terminator, the next line must begin a statement; cnt is reset
                    // so that the ':20:' check below applies to it.
                    if (s.Trim() == "-")
                    {
                        cnt = 1;
                        s = GetLine(smt940);
                        if (s == null)
                        {
                            if (!string.IsNullOrEmpty(ums.Betrag.Wert))
                            {
                                if (CheckKontonummer(ref sKonto, Kontonummer))
                                {
                                    Logger.WriteLog("ParseEBICS: Konto korrekt - Umsatz hinzufügen");
                                    Konto.Nummer = sKonto;
                                    AddUmsatz(ums, Konto, Referenz, Bezugsreferenz);
                                }
                                else  Logger.WriteLog("ParseEBICS: falsches Konto (" + Kontonummer + ")- skip - ");
                            }
                            return true;
                        }
                    }

                    // get tag
                    sTag = getTag(s);
                    if (sTag == sEND)
                    {
                        if (!string.IsNullOrEmpty(ums.Betrag.Wert))
                        {
                            if (CheckKontonummer(ref sKonto, Kontonummer))
                            {
                                Logger.WriteLog("ParseEBICS: Konto korrekt - Umsatz hinzufügen");
                                Konto.Nummer = sKonto;
                                AddUmsatz(ums, Konto, Referenz, Bezugsreferenz);
                            }
                            else Logger.WriteLog("ParseEBICS: falsches Konto (" + Kontonummer + ")- skip - ");
                        }
                        return true;
                    }
                    // Right after a terminator, one non-':20:' line is tolerated and skipped. If
                    // the line after it is not ':20:' either, or the text ends, the parse returns
                    // false.
                    if (cnt == 1 && sTag != ":20:")
                    {
                        s = GetLine(smt940);
                        if (s != null)
                        {
                            sTag = getTag(s);
                            if (cnt == 1 && sTag != ":20:")
                            {
                                return false;
                            }
                        }
                        else return false;
                    }


                    // process records
                    switch (sTag)
                    {
                        case ":20:":
                            // A ':20:' closes the pending booking of the previous statement. The
                            // booking is added if it has an amount and the account matches, and a
                            // fresh MibelixUmsatz is started only when it had an amount.
                            if (!string.IsNullOrEmpty(ums.Betrag.Wert))
                            {
                                if (CheckKontonummer(ref sKonto, Kontonummer))
                                {
                                    Logger.WriteLog("ParseEBICS: Konto korrekt - Umsatz hinzufügen");
                                    Konto.Nummer = sKonto;
                                    AddUmsatz(ums, Konto, Referenz, Bezugsreferenz);
                                }
                                else Logger.WriteLog("ParseEBICS: falsches Konto (" + Kontonummer + ")- skip - ");
                                ums = new MibelixUmsatz();
                            }
                            Referenz = s.Substring(4);
                            break;
                        case ":21:":
                            Bezugsreferenz = s.Substring(4);
                            break;
                        // Without an account number, the last ten characters of the IBAN, with
                        // leading zeros removed, serve as the account number; for a German IBAN
                        // that is its account number field.
                        case ":25:":
                            Konto = new MibelixKonto();
                            Konto = getKonto(s);
                            if (string.IsNullOrEmpty(Konto.Nummer))
                            {
                                if (!string.IsNullOrEmpty(Konto.IBAN))
                                {
                                    sKonto = Konto.IBAN.Substring(Konto.IBAN.Length - 10);
                                    sKonto = sKonto.TrimStart('0');
                                }
                            }
                            else
                                sKonto = Konto.Nummer;
                            break;
                        case ":28C:":
                            getAuszugData(ums, s);
                            ums.Auszug = mAuszugNr;
                            ums.Seite = mSeitenNr;
                            break;
                        // Balances are attached to the booking being built, and ':60M:' and
                        // ':62M:' are flagged as intermediate.
                        case ":60F:":
                            ums.AnfangsSaldo = getSaldo(s, 5, false);
                            break;
                        case ":60M:":
                            ums.AnfangsSaldo = getSaldo(s, 5, true);
                            break;
                        case ":61:":
                            s += GetRestLines(smt940, ref sTemp, ":86:", false);
                            SetUmsatzData(ums, s, false);
                            s = sTemp;
                            break;
                        case ":62F:":
                            ums.SchlussSaldo = getSaldo(s, 5, false);
                            break;
                        case ":62M:":
                            ums.SchlussSaldo = getSaldo(s, 5, true);
                            break;
                        // Same split as in doParse, but the text is passed on with its line
                        // breaks. getStructuredData removes them itself, while getUnstructuredData
                        // keeps them inside its 27-character pieces.
                        case ":86:":
                            ums.GVCode = s.Substring(4, 3);
                            if (ums.GVCode == "999")
                            {
                                s += GetRestLines(smt940, ref sTemp, "-", true);
                                getUnstructuredData(ums, s);
                                s = sTemp;
                            }
                            else
                            {
                                Logger.WriteLog("  VWZ: StructuredData: Start: ");
                                s += GetRestLines(smt940, ref sTemp, ":61:", false);
                                getStructuredData(ums, s);
                                s = sTemp;
                            }
                            break;
                        default:
                            break;
                    }
                    cnt++;
                    // GetRestLines returned null, so the text ended inside a ':61:' or ':86:'
                    // block. The booking is added if its account matches, without the amount check
                    // used elsewhere, and the loop is left so the parse ends with true.
                    if (s == null)
                    {
                        if (CheckKontonummer(ref sKonto, Kontonummer))
                        {
                            Logger.WriteLog("ParseEBICS: Konto korrekt - Umsatz hinzufügen");
                            Konto.Nummer = sKonto;
                            AddUmsatz(ums, Konto, Referenz, Bezugsreferenz);
                        }
                        break;
                    }
                    if (sTag == ":61:" || sTag == ":86:")
                    {
                        // The next booking starts; the finished one is added only if it has an
                        // amount and its account matches.
                        if (getTag(s) == ":61:")
                        {
                            if (!string.IsNullOrEmpty(ums.Betrag.Wert))
                            {
                                if (CheckKontonummer(ref sKonto, Kontonummer))
                                {
                                    Logger.WriteLog("ParseEBICS: Konto korrekt - Umsatz hinzufügen");
                                    Konto.Nummer = sKonto;
                                    AddUmsatz(ums, Konto, Referenz, Bezugsreferenz);
                                }
                                else Logger.WriteLog("ParseEBICS: falsches Konto (" + Kontonummer + ")- skip - ");
                            }
                            ums = new MibelixUmsatz();
                        }
                    }
                    else
                    {
                        s = GetLine(smt940);
                    }
                }
            }
            catch (Exception ex)
            {
                // The exception message is logged and the parse ends with false; bookings added so
                // far remain.
                Logger.WriteLog("ParseEBICS: Catch\r\n" + ex.Message);
                return false;
            }
            Logger.WriteLog("ParseEBICS: End");
            return true;
        }

        /// <summary>
        /// Returns the next line of s starting at mVon and advances mVon past the delimiter;
        /// returns null when the line is empty or the text is used up. One empty line directly at
        /// mVon is skipped. Example with '\r\n' and the text 'A\r\n\r\nB': successive calls return
        /// 'A', then 'B', then null.
        /// </summary>
        private string GetLine(string s)
        {
            string sRet = "";

            mBis = s.IndexOf(m_Delimiter, mVon);
            if (mVon == mBis)
            {
                mBis = s.IndexOf(m_Delimiter, mVon + 1);
                mVon += m_Delimiter.Length;
            }
            // An mBis of 0 or less means no further delimiter was found, so the rest of the text
            // is the line.
            if (mBis > 0)
            {
                sRet = s.Substring(mVon, mBis - mVon);
                mVon = mBis + m_Delimiter.Length;
            }
            else
            {
                sRet = s.Substring(mVon);
                mVon += sRet.Length;
            }
            if (sRet.Length == 0) return null; else return sRet;
        }
        /// <summary>
        /// Collects the continuation lines that follow a tag line, each prefixed with '\r\n', until
        /// a stop line or the end of the text. Stop lines are ':20:', the given tag, ':62F' and
        /// ':62M', plus ':90D' when bLast is false or ':61:' when it is true. The stop line, or
        /// null at the end, is handed back in sTemp for the caller to process next. Lines shorter
        /// than four characters are never stop lines and are appended without a line break.
        /// </summary>
        private string GetRestLines(string smt940, ref string sTemp, string sTag, bool bLast)
        {
            string s = "";
            string sRet = "";
            bool bBreak = false;

            while (true)
            {
                sTemp = GetLine(smt940);
                if (sTemp == null)
                {
                    break;
                }

                if (sTemp.Length > 3)
                {
                    s = sTemp.Substring(0, 4);
                    if (bLast)
                    {
                        bBreak = s == sTag || s == ":61:" || s == ":62F" || s == ":62M";
                    }
                    else
                    {
                        bBreak = s == sTag || s == ":62F" || s == ":62M" || s == ":90D";
                    }
                    if (s == ":20:")
                    {
                        break;
                    }

                    // With b1822 set, a ':61:' found inside a non-stop line starts a new booking.
                    // The text before it, minus the character just before ':61:', is appended, and
                    // the rest is returned in sTemp as the stop line.
                    if(b1822 && !bBreak) // 1822
                    {
                        // Zeilenumbruch bei 58 Zeichen anstelle von 65. Zusammenfassung von Lines hier.
                        int iPos = sTemp.IndexOf(":61:");
                        if (iPos > 0)
                        {
                            string sDummy = sTemp.Substring(0, iPos - 1);
                            sRet = sRet + "\r\n" + sDummy;
                            sTemp = sTemp.Substring(iPos);
                             break;
                        }
                    }

                    if (bBreak)
                    {
                        break;
                    }

                    sRet = sRet + "\r\n" + sTemp;
                }
                else sRet += sTemp;
            }
            return sRet;
        }
        /// <summary>
        /// Returns the tag at the start of a line: four characters when the fourth is ':' (':20:',
        /// ':61:'), otherwise five (':28C:', ':60F:'). A line consisting only of '-' yields sEND,
        /// while null, empty and too-short lines yield ''.
        /// </summary>
        private string getTag(string sLine)
        {
            string s = "";

            if (string.IsNullOrEmpty(sLine)) return "";
            if (sLine.Trim() == "-") return sEND;
            if (sLine.Length < 4) return "";

            if (sLine.Substring(3, 1) == ":")
            {
                s = sLine.Substring(0, 4);
            }
            else
            {
                if (sLine.Length < 5) return "";
                s = sLine.Substring(0, 5);
            }
            return s;
        }
        /// <summary>
        /// Picks the line separator in this order: '\r\n', then '\n', then '@@', and otherwise the
        /// two characters at positions 4 and 5 when they are equal. An empty result makes both
        /// parsers return false. The last test needs at least six characters of text.
        /// </summary>
        private string GetDelimiter(string smt940)
        {
            if (smt940.IndexOf("\r\n") > -1) return "\r\n";
            if (smt940.IndexOf("\n") > -1) return "\n";
            if (smt940.IndexOf("@@") > -1) return "@@";
            if (smt940.Substring(4, 1) == smt940.Substring(5, 1)) return smt940.Substring(4, 2);
            return "";
        }
        private MibelixKonto getKonto(string sLine)
        {
            if (sLine.IndexOf(":25://") == 0) return getAuslandKonto(sLine);
            MibelixKonto Konto = new MibelixKonto();
            int x = sLine.IndexOf("/");
            if (x < 0)
            {
                if (sLine.Length < 26) Konto.Nummer = sLine.Substring(4);
                else Konto.IBAN = sLine.Substring(4);
            }
            else
            {
                Konto.BLZ = sLine.Substring(4, x - 4);
                if (clsGlobal.isNumeric(sLine.Substring(sLine.Length - 1))) Konto.Nummer = sLine.Substring(x + 1);
                else
                {
                    // The guard keeps Substring from getting a negative length when too few
                    // characters follow the slash.
                    if (sLine.Length - x - 4 > 0)
                    {
                        Konto.Nummer = sLine.Substring(x + 1, sLine.Length - x - 4);
                        Konto.Waehrung = sLine.Substring(sLine.Length - 3);
                    }
                }
            }
            Konto.Nummer = Konto.Nummer.TrimStart('0');
            _AktWaehrung = Konto.Waehrung; 
            return Konto;
        }
        private MibelixKonto getAuslandKonto(string sLine)
        {
            MibelixKonto Konto = new MibelixKonto();
            int x = sLine.IndexOf("/", 6);
            if (x < 0)
            {
                if (sLine.Length < 26) Konto.Nummer = sLine.Substring(4);
                else Konto.IBAN = sLine.Substring(4);
            }
            else
            {
                Konto.BLZ = sLine.Substring(4, x - 4);
                if (clsGlobal.isNumeric(sLine.Substring(sLine.Length - 1))) Konto.Nummer = sLine.Substring(x + 1);
                else
                {
                    Konto.Nummer = sLine.Substring(x + 1, sLine.Length - x - 4);
                    Konto.Waehrung = sLine.Substring(sLine.Length - 3);
                }
            }
            Konto.Nummer = Konto.Nummer.TrimStart('0');
            return Konto;
        }
        /// <summary>
        /// Reads ':28C:' as a statement number with an optional '/page'. ':28C:0' sets both to 0,
        /// and ':28C:00012/001' gives statement 12 and page 1. Without '/', the number goes through
        /// Convert.ToInt16, so values above 32767 throw OverflowException; the calling parser
        /// catches it.
        /// </summary>
        private void getAuszugData(MibelixUmsatz ums, string sLine)
        {
            if (sLine.Substring(5) == "0")
            {
                mAuszugNr = 0;
                mSeitenNr = 0;
            }
            else
            {
                int x = sLine.IndexOf("/");
                if (x > 0)
                {
                    mAuszugNr = Convert.ToInt32(sLine.Substring(5, x - 5));
                    mSeitenNr = Convert.ToInt32(sLine.Substring(x + 1));
                }
                else
                {
                    mAuszugNr = Convert.ToInt16(sLine.Substring(5));
                    mSeitenNr = 0;
                }
            }
        }
        /// <summary>
        /// Decodes a balance line whose D/C mark sits at index pos. Read2NextAlpha reads the date
        /// digits from pos+1 on the whole line, the currency is at pos+7, and the amount starts at
        /// pos+10. For ':60F:C' followed by six date digits, 'EUR' and '1234,56', Kennung is 'C',
        /// Waehrung 'EUR' and Wert '1234,56'; a 'D' mark gives '-1234,56'. The currency is also
        /// stored in _Waehrung, which SetUmsatzData gives the following bookings.
        /// </summary>
        private MibelixSaldo getSaldo(string sLine, int pos, bool bZwischensaldo= false)
        {
            MibelixSaldo Saldo = new MibelixSaldo();
            mPos = pos;
            Saldo.Kennung = sLine.Substring(mPos++, 1);
            Saldo.Datum = clsGlobal.Date2HBCI(Read2NextAlpha(sLine), "YYMMDD");
            Saldo.Waehrung = sLine.Substring(pos + 1 + 6, 3);
            Saldo.Wert = sLine.Substring(pos + 10);
            if (Saldo.Kennung == "D") Saldo.Wert = "-" + Saldo.Wert;
            Saldo.Zwischensaldo = bZwischensaldo;
            _Waehrung = Saldo.Waehrung;
            return Saldo;
        }
        /// <summary>
        /// Attaches the statement context to a booking and appends it. The statement and page
        /// numbers are those of the latest ':28C:' at the time of the call and overwrite any values
        /// set on the booking earlier.
        /// </summary>
        private void AddUmsatz(MibelixUmsatz ums, MibelixKonto clsKto, string Referenz, string Bezugsref)
        {
            ums.Konto = clsKto;
            ums.Auftragsreferenz = Referenz;
            ums.Bezugsreferenz = Bezugsref;
            ums.Auszug = mAuszugNr;
            ums.Seite = mSeitenNr;
            m_Umsaetze.Add(ums);
        }
        /// <summary>
        /// Decodes one ":61:" line plus its continuation lines into ums. mPos is a shared cursor:
        /// Read2NextAlpha, Read2NextNumeric and GetBetrag each start at mPos within
        /// sLine.Substring(4) and leave it after what they read, so the call order here matters.
        /// </summary>
        private void SetUmsatzData(MibelixUmsatz ums, string sLine, bool bTargobank= false)
        {
            mPos = 10;
            int x = 0;
            MibelixSaldo Saldo = new MibelixSaldo();
            mPos = 0;
            // The leading digits are the value date, optionally followed by a four-digit entry
            // date. Six or eight digits give only a value date; ten or twelve digits add an MMDD
            // entry date.
            string sDatum = Read2NextAlpha(sLine.Substring(4));
            switch (sDatum.Length)
            {
                case 6:
                    ums.Wertstellungsdatum = clsGlobal.Date2HBCI(sDatum, "YYMMDD");
                    // With no entry date, the booking date is the date of the latest ':60F:'
                    // balance when one is known, otherwise the value date.
                    if (AnfangsDatum > 0) ums.Buchungsdatum = AnfangsDatum.ToString();
                    else ums.Buchungsdatum = ums.Wertstellungsdatum;
                    break;
                case 8:
                    ums.Wertstellungsdatum = sDatum;
                    if (AnfangsDatum > 0) ums.Buchungsdatum = AnfangsDatum.ToString();
                    else ums.Buchungsdatum = ums.Wertstellungsdatum;
                    mPos = 8;
                    break;
                case 10:
                    ums.Wertstellungsdatum = clsGlobal.Date2HBCI(sDatum.Substring(0, 6), "YYMMDD");
                    // The two year digits of the value date are put in front of the MMDD entry
                    // date before conversion.
                    ums.Buchungsdatum = clsGlobal.Date2HBCI(sDatum.Substring(0, 2) + sDatum.Substring(6, 4), "YYMMDD");
                    mPos = 10;
                    break;
                case 12:
                    ums.Wertstellungsdatum = sDatum.Substring(0, 8);
                    // With an eight-digit value date, its first four characters supply the year
                    // for the MMDD entry date.
                    ums.Buchungsdatum = sDatum.Substring(0, 4) + sDatum.Substring(8, 4);
                    mPos = 12;
                    break;
            }

            // Only for the ten-digit form: a December value date with a January or February entry
            // date moves the booking into the next year. A value date in January or February with
            // an entry date from October onwards moves it back one year.
            if (mPos == 10)
            {
                DateTime dtWSD = MibelixProcs.ConvHbci2Date(ums.Wertstellungsdatum);
                DateTime dtBD = MibelixProcs.ConvHbci2Date(ums.Buchungsdatum);

                if (dtWSD.Month == 12 && dtBD.Month < 3)
                {
                    ums.Buchungsdatum = MibelixProcs.ConvDate2Hbci(dtBD.AddYears(1));
                }
                else if(dtBD.Month > 9  && dtWSD.Month < 3) 
                {
                    ums.Buchungsdatum = MibelixProcs.ConvDate2Hbci(dtBD.AddYears(-1));
                }
            }

            if (!bTargobank && !mBaaderBank)
            {
                // Bug from Targobank
                if (AnfangsDatum > 0)
                {
                    // Outside the BLZ_TARGO and BLZ_BAADER accounts, a booking date earlier than
                    // the opening balance date is raised to that date; both are compared as
                    // integers.
                    int bd = MibelixProcs.StringToInt(ums.Buchungsdatum);
                    if (bd < AnfangsDatum) ums.Buchungsdatum = AnfangsDatum.ToString();
                }
            }

            int iBuchungsmonat, iWertstellungsmonat;
            iBuchungsmonat = 0;
            iWertstellungsmonat = 0;
            // Second year check on the string form, reading the year from characters 0 to 3 and
            // the month from 4 to 5. A January or February booking month with a December value
            // date gives the value year + 1; a December booking month with a value month below 3
            // gives the value year - 1. This check applies to every date form.
            iBuchungsmonat = Convert.ToInt16(ums.Buchungsdatum.Substring(4, 2));
            iWertstellungsmonat = Convert.ToInt16(ums.Wertstellungsdatum.Substring(4, 2));
            if (iBuchungsmonat < 3 && iWertstellungsmonat == 12)
            {
                ums.Buchungsdatum = (Convert.ToInt16(ums.Wertstellungsdatum.Substring(0, 4)) + 1).ToString() + ums.Buchungsdatum.Substring(4, 4);
            }
            else if (iBuchungsmonat == 12 && iWertstellungsmonat < 3)
            {
                ums.Buchungsdatum = (Convert.ToInt16(ums.Wertstellungsdatum.Substring(0, 4)) - 1).ToString() + ums.Buchungsdatum.Substring(4, 4);
            }

            // The letters after the dates are the debit/credit mark, and two- or three-letter
            // marks reduce to one letter. 'RC' becomes 'D' and 'RD' becomes 'C', while 'CR', 'DR'
            // and marks with a trailing currency letter keep their first letter.
            Saldo.Kennung = Read2NextNumeric(sLine.Substring(4));
            if(Saldo.Kennung.Length == 2 || Saldo.Kennung.Length == 3)
            {
                if (Saldo.Kennung[0] == 'R') 
                {
                    if (Saldo.Kennung[1] == 'C') Saldo.Kennung = "D";
                    else Saldo.Kennung = "C"; 
                }
                else if(Saldo.Kennung[1] == 'R') Saldo.Kennung = Saldo.Kennung[0].ToString();
                else Saldo.Kennung = Saldo.Kennung[0].ToString();
            }

            // GetBetrag continues at mPos and returns the integer and decimal digits joined by
            // ','; a debit gets a leading '-'.
            Saldo.Wert = MibelixProcs.FormatBetrag(GetBetrag(sLine.Substring(4)));
            if (Saldo.Kennung == "D") Saldo.Wert = "-" + Saldo.Wert;
            // mPos was counted within sLine.Substring(4), so adding 4 makes it an index into
            // sLine. The next character is stored as Konstant, and the three after it as
            // Buchungskey.
            mPos += 4;
            Saldo.Konstant = sLine.Substring(mPos++, 1);
            Saldo.Waehrung = _Waehrung;
            ums.Betrag = Saldo;

            ums.Buchungskey = sLine.Substring(mPos, 3);
            mPos += 3;
            // The customer reference runs up to '//', or to the end of sLine when there is none.
            // The bank reference runs from after '//' to the first line break or the end. Example:
            // after the dates and amount, 'NTRFABC//XYZ' gives Konstant 'N', Buchungskey 'TRF',
            // Ref 'ABC' and BankRef 'XYZ'.
            x = sLine.IndexOf("//");

            if (x < 0)
            {
                ums.Ref = sLine.Substring(mPos);
            }
            else
            {
                int y = sLine.IndexOf("\r\n");
                ums.Ref = sLine.Substring(mPos, x - mPos);
                if (y > x + 2) ums.BankRef = sLine.Substring(x + 2, y - x - 2);
                else ums.BankRef = sLine.Substring(x + 2);
            }
        }
        /// <summary>
        /// Parses a ':86:' field that has a structured code into the booking. Each subfield is a
        /// separator plus a two-digit key, and a doubled separator inside a value stands for a
        /// literal '?'. Example: ':86:123?00TEXT?20ABC??DEF?3012345678' gives Buchungstext 'TEXT',
        /// purpose line 'ABC?DEF' and counter BLZ '12345678'. If no value is recognised, or a value
        /// cannot be cut out, the whole field goes to getUnstructuredData instead.
        /// </summary>
        private void getStructuredData(MibelixUmsatz ums, string sLine)
        {
            // Fields shorter than eight characters are ignored.
            if (sLine.Length < 8) return;

            string sKeyOld = "";
            string sKey = "";
            string sValue = "";
            string sTag = "";

            bool bGoOn = true;
            bool bLast = false;
            bool bValueFound = false;
            int x = 0;

            // merge lines
            sLine = sLine.Replace("\r\n", "");
            int iLen = sLine.Length;

            int i = sLine.IndexOf("?");

            // The separator is '?' when one appears at index 1 to 8, which covers ':86:' plus a
            // three-digit code; otherwise the first character of the line is used.
            if (i > 0 && i < 9) sTag = "?";
            else sTag = sLine.Substring(0, 1);

            while (bGoOn)
            {
                // i sits on a separator, and after stepping past it the next two characters are
                // the key. Fewer than two remaining characters end the loop.
                i++;
                if (i > iLen - 2)
                {
                    break;
                }

                sKey = sLine.Substring(i, 2);

                // A non-numeric key makes the scan look for the next separator that is followed by
                // two digits. If it finds a separator with too few characters after it, the rest
                // of the line becomes the final value: under key 33 when it follows a name part,
                // otherwise under 63.
                if (!clsGlobal.isNumeric(sKey.Substring(0, 2)))
                {
                    for (int j = i; j < sLine.Length; j++)
                    {
                        if (sLine[j] == '?')
                        {
                            if (j + 1 + 2 < sLine.Length)
                            {
                                if (clsGlobal.isNumeric(sLine.Substring(j + 1, 2)))
                                {
                                    i = j + 1;
                                    sKey = sLine.Substring(i, 2);
                                    bLast = false;
                                    break;
                                }
                            }
                            else
                            {
                                if (sKeyOld == "32" || sKeyOld == "33") sKey = "33";
                                else sKey = "63";
                                bLast = true;
                                x = sLine.Length;
                                break;
                            }
                        }
                    }
                }

                // The value ends at the next separator, and a doubled separator is skipped, so
                // 'A??B' stays in one value and later becomes 'A?B'. A separator in the very last
                // position ends the value only when the key parses to 0 or less; otherwise x moves
                // to the line end.
                x = sLine.IndexOf(sTag, i);
                if (x < sLine.Length - 1)
                {
                    if (sLine[x + 1] == '?') x = sLine.IndexOf(sTag, x + 2);
                }
                else if (x > 0)
                {
                    string sp = x + 2 >= sLine.Length ? "" : sLine.Substring(x+1, 2);
                    int iPos = 0;
                    int.TryParse(sp, out iPos);
                    int iKey = 0;
                    int.TryParse(sKey, out iKey);
                    if(iPos < iKey)
                    {
                        x = sLine.IndexOf(sTag, x + 1);
                    }
                }
                if (x < 0) x = sLine.Length;
                sValue = "";
                try
                {
                    if (bLast) sValue = sLine.Substring(i + 1);
                    else sValue = sLine.Substring(i + 2, x - i - 2);

                    // maskierte Fragezeichen ausblenden.
                    sValue = sValue.Replace("??", "?");
                }
                catch
                {
                    // A failed cut falls back to splitting the whole field into 27-character
                    // purpose lines.
                    getUnstructuredData(ums, sLine);
                    return;
                }

                sKeyOld = sKey;
                switch (sKey)
                {

                    case "00":
                        ums.Buchungstext = clsGlobal.decodeChars(sValue);
                        // The transaction code is derived from the text only when the caller has
                        // not set one.
                        if(string.IsNullOrEmpty(ums.GVCode)) ums.GVCode = clsGlobal.GetGVCodeFromBuchungstext(sValue);
                        bValueFound = true;
                        break;
                    case "10":
                        ums.Primanota = sValue;
                        bValueFound = true;
                        break;
                    case "20":
                    case "21":
                    case "22":
                    case "23":
                    case "24":
                    case "25":
                    case "26":
                    case "27":
                    case "28":
                    case "29":
                        ums.VWZ.Add(clsGlobal.decodeChars(sValue));
                        bValueFound = true;
                        break;
                    case "30":
                        ums.GegenKonto.BLZ = sValue.Replace("\r\n","");
                        bValueFound = true;
                        break;
                    case "31":
                        ums.GegenKonto.Nummer = sValue.Replace("\r\n", "");
                        bValueFound = true;
                        break;
                    case "32":
                        string sData = clsGlobal.decodeChars(sValue);
                        // A name line equal to one fixed bank name is not stored and does not
                        // count as a recognised value.
                        if(sData != "DEUTSCHE KREDITBANK AG")
                        {
                            ums.Name.Add(sData);
                            bValueFound = true;
                        }
                        break;
                    case "33":
                        ums.Name.Add(clsGlobal.decodeChars(sValue));
                        bValueFound = true;
                        break;
                    case "34":
                        ums.Key = sValue;
                        bValueFound = true;
                        break;
                    case "35":
                    case "36":
                    case "37":
                    case "38":
                        // Infokeys, die weg können
                        break;
                    case "60":
                    case "61":
                    case "62":
                    case "63":
                        ums.VWZ.Add(clsGlobal.decodeChars(sValue));
                        bValueFound= true;
                        break;
                    default:
                        break;
                }
                // Parsing continues at the separator that ended this value; reaching the line end
                // or taking the final value stops the loop.
                i = x;
                if (x == sLine.Length | bLast) bGoOn = false;
            }
            if (!bValueFound)
            {
                getUnstructuredData(ums, sLine);
            }
            else
            {
                // A booking without purpose lines gets its Buchungstext as its only purpose line
                // before CheckSEPAVWZ runs.
                if (ums.VWZ.AsString == "") ums.VWZ.Add(ums.Buchungstext);
                clsGlobal.CheckSEPAVWZ(ums);
            }
        }

        /// <summary>
        /// Removes the ':86:999' or ':86:' prefix and cuts the rest into purpose lines of 27
        /// characters, the last one holding the remainder. 60 characters give 27, 27 and 6, while
        /// 54 give 27, 27 and an empty line. The line must have at least seven characters.
        /// </summary>
        private void getUnstructuredData(MibelixUmsatz ums, string sLine)
        {
            // delete tag
            if (sLine.Substring(0, 7) == ":86:999") sLine = sLine.Substring(7);
            else if (sLine.Substring(0, 4) == ":86:") sLine = sLine.Substring(4);

            string sValue = "";

            int x = sLine.Length / 27 + 1;
            int i = 0;
            for (i = 0; i < x; i++)
            {
                if (i == x - 1) sValue = sLine.Substring(i * 27, sLine.Length - i * 27);
                else sValue = sLine.Substring(i * 27, 27);
                ums.VWZ.Add(sValue);
            }
        }
        /// <summary>
        /// Reads an amount at mPos in two passes: first the integer digits, then, after skipping
        /// one character (the decimal comma), the fractional digits. The result always contains
        /// ','. For '1234,56NTRF' read from the '1', it returns '1234,56' and leaves mPos on 'N'.
        /// </summary>
        private string GetBetrag(string sLine)
        {
            string s = "";
            int x = 0;
            for (int j = 0; j < 2; j++)
            {
                x = mPos;
                for (; x < sLine.Length; x++)
                {
                    if (clsGlobal.isNumeric(sLine.Substring(x, 1))) s += sLine.Substring(x, 1);
                    else
                    {
                        break;
                    }
                }
                if (j == 0)
                {
                    s += ",";
                    mPos = x + 1;
                }
                else mPos = x;
            }
            return s;
        }
        /// <summary>
        /// Collects characters from mPos while clsGlobal.isNumeric accepts them and leaves mPos on
        /// the first one it rejects. From 'C1234' with mPos at 0, it returns '' and mPos stays 0.
        /// </summary>
        private string Read2NextAlpha(string sLine)
        {
            string s = "";
            int x = 0;
            x = mPos;
            for (; x < sLine.Length; x++)
            {
                if (clsGlobal.isNumeric(sLine.Substring(x, 1))) s += sLine.Substring(x, 1);
                else
                {
                    break;
                }
            }
            mPos = x;
            return s;
        }
        /// <summary>
        /// Collects characters that clsGlobal.isNumeric rejects and stops at the first one it
        /// accepts. From 'RC1234' with mPos at 0, it returns 'RC' with mPos on '1'.
        /// </summary>
        private string Read2NextNumeric(string sLine)
        {
            string s = "";
            int x = 0;
            x = mPos;
            for (; x < sLine.Length; x++)
            {
                if (!clsGlobal.isNumeric(sLine.Substring(x, 1))) s += sLine.Substring(x, 1);
                else
                {
                    break;
                }
            }
            mPos = x;
            return s;
        }
        #endregion
    }
}
