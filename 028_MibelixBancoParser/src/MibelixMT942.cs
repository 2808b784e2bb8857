/*
 * Turns MT942 text, given directly or read from a file, into a list of MibelixUmsatz bookings.
 * doParse works out the line delimiter and pulls lines through GetLine, whose cursor fields mVon
 * and mBis are shared with GetRestLines. It dispatches on each line's tag: a :61: line and its
 * continuation lines fill the amount and dates, and the following :86: block fills texts and
 * counterparty, after which AddUmsatz stores the booking and a new one is started. The currency
 * kept in _Waehrung by :25:, :34F: or getSaldo is stamped on each later amount. Any exception
 * stops parsing, and bookings already added stay in the list.
 */
using System;
using System.Collections.Generic;
using Mibelix.Banco.Procs;

/// <summary>
/// dll die die mt942-file parst
/// C# der neuen umwelt
/// </summary>
namespace Mibelix.Banco.Parser
{
    /// <summary>
    /// Parses one MT942 text into a list of MibelixUmsatz bookings. All parse state (read position,
    /// statement and page number, currency) is kept in fields, so one instance parses one text and
    /// is not meant for concurrent use.
    /// </summary>
    public class MibelixMT942
    {
        /// <summary>
        /// Filled by AddUmsatz and by the end-of-text branches in doParse, and read through
        /// Umsaetze, Umsatz(ind) and Count.
        /// </summary>
        List<MibelixUmsatz> m_Umsaetze;

        /// <summary>
        /// Start index of the next unread line in the text. GetLine advances it, and doParse resets
        /// it together with mBis.
        /// </summary>
        private int mVon = 0;
        /// <summary>
        /// Index of the delimiter that ends the line GetLine is cutting out, or -1 when no
        /// delimiter follows.
        /// </summary>
        private int mBis = 0;
        /// <summary>
        /// Marker that getTag returns for a line that trims to "-". doParse compares each tag
        /// against it.
        /// </summary>
        private string sEND = "ENDE";
        /// <summary>
        /// Every delimiter GetDelimiter can return is two characters long. GetLine relies on this
        /// when it skips past a delimiter with mBis + 2.
        /// </summary>
        string m_Delimiter = "\r\n";
        /// <summary>
        /// Read cursor inside one line, shared by getSaldo, SetUmsatzData, GetBetrag,
        /// Read2NextAlpha and Read2NextNumeric, each of which leaves it after the part it consumed.
        /// </summary>
        private int mPos = 0;

        /// <summary>
        /// Statement and page number taken from the last :28C: line, kept across calls.
        /// </summary>
        private int mAuszugNr = 0;
        private int mSeitenNr = 0;
        /// <summary>
        /// Index set by Umsatz(ind) just before the getUmsatz getter reads it.
        /// </summary>
        private int mIndex = 0;
        /// <summary>
        /// Currency from :25:, :34F: or getSaldo. SetUmsatzData copies it into each amount, so only
        /// a currency seen before the :61: line ends up on that booking.
        /// </summary>
        private string _Waehrung = "";

        public MibelixMT942()
        {
            m_Umsaetze = new List<MibelixUmsatz>();
        }


        /// <summary>
        /// Parses straight away. Parse's success flag is not kept, so a caller sees a failed parse
        /// only as a short or empty Umsaetze list.
        /// </summary>
        public MibelixMT942(string smt942)
        {
            m_Umsaetze = new List<MibelixUmsatz>();
            Parse(smt942);
        }
        /// <summary>
        /// bFile only selects this overload and its value is not read. The whole file is read at
        /// once and then parsed like the text constructor.
        /// </summary>
        public MibelixMT942(string sFile, bool bFile)
        {
            m_Umsaetze = new List<MibelixUmsatz>();
            // An exception from opening the file, such as a missing path, leaves the constructor,
            // because it sits outside doParse's catch.
            System.IO.StreamReader stream = new System.IO.StreamReader(sFile, System.Text.Encoding.Default);
            if (stream != null)
            {
                string smt942 = stream.ReadToEnd();
                stream.Close();
                Parse(smt942);
            }
        }

        public List<MibelixUmsatz> Umsaetze
        {
            get { return m_Umsaetze; }
        }
        /// <summary>
        /// Goes through mIndex and getUmsatz. An index outside the list throws
        /// ArgumentOutOfRangeException from List.
        /// </summary>
        public MibelixUmsatz Umsatz(int ind)
        {
            mIndex = ind;
            return getUmsatz;
        }
        /// <summary>
        /// The setter appends to the list instead of replacing the entry at mIndex.
        /// </summary>
        MibelixUmsatz getUmsatz
        {
            get { return m_Umsaetze[mIndex]; }
            set { m_Umsaetze.Add(value); }
        }
        public int Count
        {
            get { return m_Umsaetze.Count; }
        }



        /// <summary>
        /// Resets the logger before the actual parse so the log holds only this run.
        /// </summary>
        private bool Parse(string smt942)
        {
            Logger.CheckIfLog(false);
            Logger.Clear();

            bool ret = doParse(smt942);

            return ret;
        }
        /// <summary>
        /// zerlegung der MT942
        /// </summary>
        /// <param name="smt942"></param>
        /// <returns></returns>
        private bool doParse(string smt942)
        {
            // clsUmsatz is the booking being filled. It is replaced by a fresh instance after each
            // :86: block is stored.
            MibelixUmsatz clsUmsatz = new MibelixUmsatz();
            // Set by each :25: line. getKonto returns null for a :25: line without '/', and that
            // null is then attached to later bookings.
            MibelixKonto clsKonto = new MibelixKonto();

            int iz = 1;
            string sline = "";
            string sRead = "";
            string stag = "";
            string sReferenz = "";
            string sBezugsref = "";

            // Restarts the GetLine cursor at the beginning of the text.
            mVon = 0; mBis = 0; ;
            try
            {
                // The length check guards the Substring(4..5) calls in GetDelimiter and the
                // Substring(0,4) call below.
                if (smt942.Length < 5) return false;

                // An empty result means no usable delimiter was found, and the text is rejected.
                m_Delimiter = GetDelimiter(smt942);
                if (m_Delimiter == "") return false;


                // Drops one leading delimiter so the first GetLine call returns the first tag
                // line.
                if (smt942.IndexOf(m_Delimiter) == 0) smt942 = smt942.Substring(m_Delimiter.Length);

                sline = GetLine(smt942);
                Logger.WriteLog("mt942 Start: " + sline,false);
                // Accepts a text only if it starts with :20:, :25:, :60 or :61. A first line that
                // is null or shorter than the compared prefix throws, and the catch returns false.
                if (sline.Substring(0, 4) != ":20:")
                {
                    if (sline.Substring(0, 4) != ":25:")
                    {
                        if (sline.Substring(0, 3) != ":60") 
                        {
                            if (sline.Substring(0, 3) != ":61")
                            {
                                return false;
                            }
                        }
                    }

                }

                // GetLine returns null instead of an empty string, so the loop ends through the
                // null and end-marker returns inside it or through an exception.
                while (sline != "")
                {
                    // Null means end of text. The open booking is stored only if a :61: line
                    // already gave it an amount.
                    if (sline == null)
                    {
                        if (!String.IsNullOrEmpty(clsUmsatz.Betrag.Wert))
                        {
                            m_Umsaetze.Add(clsUmsatz);
                            Logger.WriteLog("mt942 NULL-1 Add Ums: " + clsUmsatz.VWZ.AsString +   ",  " + clsUmsatz.Name.AsString, false);
                        }
                        return true;
                    }
                    // A "-" line ends one message, and parsing continues with the next message's
                    // first line. Account and references carry over because they are only
                    // overwritten by new :25:, :20: or :21: lines.
                    if (sline == "-")
                    {
                        iz = 1;
                        sline = GetLine(smt942);
                        if (sline == null)
                        {
                            if (!String.IsNullOrEmpty(clsUmsatz.Betrag.Wert))
                            {
                                m_Umsaetze.Add(clsUmsatz);
                                Logger.WriteLog("mt942 NULL-2 Add Ums: " + clsUmsatz.VWZ.AsString + ",  " + clsUmsatz.Name.AsString, false);
                            }
                           return true;
                        }
                    }
                    // A continuation line that does not begin with a tag yields a prefix that
                    // matches no case below and is skipped.
                    stag = getTag(sline);
                    // Reached by a line that trims to "-" but is not exactly "-", such as a second
                    // "-" in a row. The booking is stored even without an amount.
                    if (stag == sEND)
                    {
                        m_Umsaetze.Add(clsUmsatz);
                        Logger.WriteLog("mt942 END Add Ums: " + clsUmsatz.VWZ.AsString + ",  " + clsUmsatz.Name.AsString, false);
                        return true;
                    }
                    switch (stag)
                        {
                            case ":20:":
                                // Text after the four-character tag. It is attached to every
                                // booking stored until the next :20:.
                                sReferenz = sline.Substring(4);
                                break;
                            case ":21:":
                                sBezugsref = sline.Substring(4);
                                break;
                            case ":25:":
                                clsKonto = getKonto(sline);
                                break;
                            case ":28C:":
                                // The numbers land only on the booking in progress at this point.
                                // Bookings started later at the :86: reset do not receive them.
                                getAuszugData(clsUmsatz, sline);
                                clsUmsatz.Auszug = mAuszugNr;
                                clsUmsatz.Seite = mSeitenNr;
                                break;
                            case ":34F:":
                                // Only updates _Waehrung, which later :61: amounts use.
                                getWaehrung(sline);
                                break;
                            // :13D:, :90D: and :90C: lines are read past without storing anything.
                            case ":13D:":
                                break;
                            case ":61:":
                                // Joins the following lines, without separator, until the next
                                // :86:, :90D, :90C, "-" or end. sRead receives the line that
                                // stopped collection, and it becomes sline so it is handled in the
                                // next pass without another GetLine.
                                sline += GetRestLines(smt942, ref sRead, ":86:", false);
                                SetUmsatzData(clsUmsatz,sline);
                                sline = sRead;
                                break;
                            case ":86:":
                                // The three characters after ":86:" are the business transaction
                                // code, for example "166" in ":86:166?00…". Code 999 selects
                                // free-text parsing.
                                clsUmsatz.GVCode = sline.Substring(4, 3);
                                if (clsUmsatz.GVCode == "999")
                                {
                                    // Free text runs until "-", the next :61:, :90D, :90C or the
                                    // end of the text.
                                    sline += GetRestLines(smt942, ref sRead, "-",true);
                                    getUnstructuredData(clsUmsatz, sline);
                                    sline = sRead;
                                }
                                else
                                {
                                    // Structured text runs until the next :61:, :90D, :90C, "-" or
                                    // end.
                                    sline += GetRestLines(smt942, ref sRead, ":61:",false);
                                    getStructuredData(clsUmsatz, sline);
                                    sline = sRead;
                                }
                                // Attaches the current account object and both references, then
                                // stores the booking. Every booking stored before the next :25:
                                // shares the same MibelixKonto instance.
                                AddUmsatz(clsUmsatz, clsKonto, sReferenz, sBezugsref);
                                Logger.WriteLog("mt942 61 Add Ums: " + clsUmsatz.VWZ.AsString + ",  " + clsUmsatz.Name.AsString,false);
                                clsUmsatz = new MibelixUmsatz();
                                break;
                            case ":90D:":
                                break;
                            case ":90C:":
                                break;
                        }
                        iz++;
                    
                    // After :61: and :86:, sline already holds the line that stopped collection,
                    // so only other tags fetch a new line here.
                    if (sline != null)
                    {
                        if (stag == ":61:" || stag == ":86:")
                            {
                            if (getTag(sline) == ":61:")
                            {
                            }
                        }
                        else sline = GetLine(smt942);
                    }
                        
                }//while (sline != "") 

            }//try
            catch
            {
                // Any exception, such as a short line in Substring or a failed number conversion,
                // ends parsing with false and keeps the bookings already stored.
                return false;
            }
            return true;
        }
        /// <summary>
        /// Cuts the next line out of s starting at mVon and moves mVon past its delimiter. Example
        /// with "A\r\n\r\n\r\nB": the first call returns "A", and the next call meets two empty
        /// lines, skips the first and returns null for the second, which doParse treats as end of
        /// text.
        /// </summary>
        private string GetLine(string s)
        {
            string sLine = "";
            mBis = s.IndexOf(m_Delimiter, mVon);
            // The cursor sits on a delimiter, which means an empty line. The search restarts one
            // character later and mVon steps over that delimiter.
            if (mVon == mBis)
            {
                mBis = s.IndexOf(m_Delimiter, mVon + 1);
                mVon += m_Delimiter.Length;
            }
            // A delimiter was found after the cursor.
            if (mBis > 0)
            {
                sLine = s.Substring(mVon, mBis - mVon);
                mVon = mBis + 2;
            }
            else
            {
                // No delimiter follows, so the rest of the text is the last line, and mVon moves
                // to the end so later calls return null.
                sLine = s.Substring(mVon);
                mVon += sLine.Length;
            }
            // Empty lines come back as null, the end-of-text signal used throughout doParse.
            if (sLine.Length == 0) return null;
            else return sLine;

        }
        /// <summary>
        /// lese bis zum naechsten tag 
        /// </summary>
        /// <param name="smt942"></param>
        /// <param name="sTemp"></param>
        /// <param name="sTag"></param>
        /// <param name="bLast"></param>
        /// <returns></returns>
        private string GetRestLines(string smt942,ref string sTemp, string sTag,bool bLast)
        {
            // Collects the lines after the current one into one string with no separator between
            // them. It stops at a line whose first four characters equal sTag, :90D or :90C (plus
            // :61: when bLast is set), at "-", or at the end of the text. sTemp returns that
            // stopping line, or null, to the caller.
            string sLine = "";
            string sRet = "";
            bool finished = false;
            while (true)
            {
                 sTemp = GetLine(smt942);
                if (sTemp == null) { break;}
                if (sTemp == "-") { break; }
                // Lines of three characters or fewer cannot carry a tag and are always appended.
                if (sTemp.Length > 3)
                {
                    sLine = sTemp.Substring(0, 4);
                    if (bLast) finished = (sLine == sTag || sLine == ":61:" || sLine == ":90D" || sLine == ":90C");
                    else finished = (sLine == sTag || sLine == ":90D" || sLine == ":90C");
                    if (finished) { break; }
                    else sRet += sTemp;
                }
                else sRet += sTemp;
            }
            return sRet;
            
        }

        /// <summary>
        /// Get next tag
        /// </summary>
        /// <param name="sLine"></param>
        /// <returns></returns>
        private string getTag( string sLine)
        {
            // Returns the four-character tag when the fourth character is ':' (":20:"), otherwise
            // the first five characters (":28C:" from ":28C:00012/001"). It returns "" for lines
            // shorter than that and sEND for a line that trims to "-".
            string sTag = "";
            if (sLine.Trim()=="-") return sEND;
            else if (sLine.Length < 4) return "";
            else
            {
                if (sLine.Substring(3, 1) == ":")
                {
                    sTag = sLine.Substring(0, 4);
                }
                else
                {
                    if (sLine.Length < 5) return "";
                    else sTag = sLine.Substring(0, 5);
                }
            }
            return sTag;
        }
        
        /// <summary>
        /// Prefers CRLF, then "@@". Otherwise the two characters right after a four-character tag
        /// are taken as the delimiter if they are equal, as with "$$" in ":20:$$…". Otherwise it
        /// returns "", and the text is rejected.
        /// </summary>
        private string GetDelimiter(string smt942)
        {
            if (smt942.IndexOf("\r\n") > -1)
                return "\r\n";
            else if (smt942.IndexOf("@@") > -1)
                return "@@";
            else if (smt942.Substring(4, 1) == smt942.Substring(5, 1))
                return smt942.Substring(4, 2);
            else
                return "";
        }
        /// <summary>
        /// Splits ":25:BLZ/number[currency]". Example ":25:12345678/0123456789EUR": BLZ "12345678".
        /// The last character is not a digit, so Nummer is the ten characters before the final
        /// three and Waehrung is "EUR", which also becomes the running currency.
        /// </summary>
        private MibelixKonto getKonto( string sLine)
        {
            MibelixKonto clsKto = new MibelixKonto();
            int i = sLine.IndexOf("/");
            if (i < 0) return null;

            clsKto.BLZ = sLine.Substring(4, i - 4);
            if (clsGlobal.isNumeric(sLine.Substring(sLine.Length - 1)))
                clsKto.Nummer = sLine.Substring(i + 1);
            else
            {
                clsKto.Nummer = sLine.Substring(i + 1, sLine.Length - i - 4);
                clsKto.Waehrung = sLine.Substring(sLine.Length - 3);
                _Waehrung = clsKto.Waehrung;
            }
            return clsKto;
        }
        /// <summary>
        /// Reads the text after ":28C:". "0" resets both numbers. "00012/001" gives statement 12
        /// and page 1. Without '/', the whole value becomes the statement number through
        /// Convert.ToInt16, so values above 32767 throw.
        /// </summary>
        private void getAuszugData( MibelixUmsatz ums ,string sLine)
        {
            if (sLine.Substring(5) == "0")
            {
                mAuszugNr = 0; mSeitenNr = 0;
            }
            else
            {
                int i = sLine.IndexOf("/");
                if (i > 0)
                {
                    mAuszugNr = Convert.ToInt32(sLine.Substring(5, i - 5));
                    mSeitenNr = Convert.ToInt32(sLine.Substring(i + 1));
                }
                else
                {
                    mAuszugNr = Convert.ToInt16(sLine.Substring(5));
                    mSeitenNr = 0;
                }
            }
        }

        /// <summary>
        /// pos points at the debit/credit mark. It is followed by the date digits read by
        /// Read2NextAlpha, three currency letters at pos+7 and the amount from pos+10. With pos 5,
        /// the mark is at 5, the date at 6–11, the currency at 12–14 and the amount from 15 on.
        /// </summary>
        private MibelixSaldo getSaldo(string sLine, int pos, bool bZwischensaldo=false)
        {

            MibelixSaldo clsSaldo = new MibelixSaldo();
            mPos = pos;
            clsSaldo.Kennung = sLine.Substring(mPos++, 1);
            clsSaldo.Datum = clsGlobal.Date2HBCI(Read2NextAlpha(sLine), "YYMMDD", "");
            clsSaldo.Waehrung = sLine.Substring(pos + 1 + 6, 3);
            clsSaldo.Wert = sLine.Substring(pos + 10);
            clsSaldo.Zwischensaldo = bZwischensaldo;
            _Waehrung = clsSaldo.Waehrung;
            return clsSaldo;

        }
        /// <summary>
        /// ":34F:" is followed by three currency letters at index 5. Shorter lines leave _Waehrung
        /// unchanged.
        /// </summary>
        private void getWaehrung(string sLine)
        {
            if (sLine.Length < 8) return;
            _Waehrung = sLine.Substring(5, 3);
        }
        private void AddUmsatz(MibelixUmsatz ums, MibelixKonto clsKto, string Referenz, string Bezugsref)
        {
            ums.Konto = clsKto;
            ums.Auftragsreferenz = Referenz;
            ums.Bezugsreferenz = Bezugsref;
            m_Umsaetze.Add(ums);
        }
        /// <summary>
        /// Reads a joined :61: line by position: a six-digit value date at index 4, an optional
        /// four-digit MMDD booking date at 10, then the debit/credit mark, the amount, one
        /// character, a three-character booking key and the reference, with an optional bank
        /// reference after "//". mPos tracks the position once the fixed part has been read.
        /// </summary>
        private void SetUmsatzData( MibelixUmsatz ums ,string sLine)
        {
            mPos = 10;
            int i = 0;
            MibelixSaldo clsSaldo = new MibelixSaldo();
            
            ums.Wertstellungsdatum = clsGlobal.Date2HBCI(sLine.Substring(4, 6), "YYMMDD", "");

            // A digit at index 10 means a booking date is present, and it takes its year from the
            // first four characters of the converted value date.
            if (clsGlobal.isNumeric(sLine.Substring(10, 1)))
            {
                ums.Buchungsdatum = clsGlobal.Date2HBCI(sLine.Substring(10, 4), "MMDD", ums.Wertstellungsdatum.Substring(0, 4));
                mPos = 14;
            }
            else
                ums.Buchungsdatum = ums.Wertstellungsdatum;
            int wmonth=0;
            int bmonth=0;
            wmonth = Convert.ToInt16(ums.Buchungsdatum.Substring(4, 2));
            bmonth = Convert.ToInt16(ums.Wertstellungsdatum.Substring(4, 2));
            // wmonth holds the booking month and bmonth the value month. A January or February
            // booking with a December value date gets the value year plus one, and a December
            // booking with a January or February value date gets the value year minus one.
            if (wmonth < 3 && bmonth == 12) //Correct period change
                ums.Buchungsdatum = (Convert.ToInt16(ums.Wertstellungsdatum.Substring(0, 4)) + 1).ToString() + ums.Buchungsdatum.Substring(4, 4);
            else if (wmonth == 12 && bmonth < 3) //Correct period change
                ums.Buchungsdatum = (Convert.ToInt16(ums.Wertstellungsdatum.Substring(0, 4)) - 1).ToString() + ums.Buchungsdatum.Substring(4, 4);


            // Reads the letters up to the first digit of the amount, such as "C", "D", "RC" or
            // "RD".
            clsSaldo.Kennung = Read2NextNumeric(sLine);
            // Two letters starting with R are a reversal and swap the side, so "RC" becomes "D"
            // and "RD" becomes "C". A second letter R is dropped. Marks of other lengths stay as
            // read.
            if (clsSaldo.Kennung.Length == 2)
            {
                if (clsSaldo.Kennung[0] == 'R')
                {
                    if (clsSaldo.Kennung[1] == 'C')
                        clsSaldo.Kennung = "D";
                    else
                        clsSaldo.Kennung = "C";
                }
                else if (clsSaldo.Kennung[1] == 'R')
                {
                    clsSaldo.Kennung = clsSaldo.Kennung[0].ToString();

                }

            }
           
            // GetBetrag builds "digits,digits" starting at mPos, and debits then get a leading
            // minus.
            clsSaldo.Wert = MibelixProcs.FormatBetrag(GetBetrag(sLine));
            if (clsSaldo.Kennung == "D") clsSaldo.Wert = "-" + clsSaldo.Wert;
            clsSaldo.Konstant = sLine.Substring(mPos++, 1);
            clsSaldo.Waehrung = _Waehrung;

            ums.Betrag = clsSaldo;
            Logger.WriteLog("mt942 SetUmsatzData: Betrag = " + ums.Betrag.Wert, false);

            // The booking key is the three characters right after the single character read above.
            ums.Buchungskey = sLine.Substring(mPos, 3);
            mPos += 3;

            // The search for "//" starts at the beginning of the line. Without "//", the whole
            // rest of the line is the reference.
            i = sLine.IndexOf("//");
            if (i < 0)
            {
                ums.Ref = sLine.Substring(mPos);
            }
            else
            {
                ums.Ref = sLine.Substring(mPos, i - mPos);
                ums.BankRef = sLine.Substring(i + 2);
            }

        }
        /// <summary>
        /// Splits ":86:" text into numbered fields: each field starts with the separator and two
        /// digits, and its value runs to the next separator. The fields fill text, primanota,
        /// purpose lines, counterparty, name and key, and CheckSEPAVWZ then reworks the purpose
        /// lines. Example ":86:166?00GUTSCHRIFT?20…": the '?' at index 7 is the separator, field
        /// "00" starts at 8 and its value "GUTSCHRIFT" runs from 10 up to the next '?' at 20.
        /// </summary>
        private void getStructuredData( MibelixUmsatz ums, string sLine)
        {
           
            string delimeter = "";
            string sChar = "";
            string sTagVal = "";
            bool forward = true;
            int i = 0, m = 0;
            
            // '?' counts as the separator only within the first seven characters. Otherwise the
            // first character of the line is used.
            i = sLine.IndexOf("?");
            if (i > 0 && i < 8) delimeter = "?";
            else delimeter = sLine.Substring(0, 1);
           
            while (forward)
            {
                i++;
                sChar = sLine.Substring(i, 2);
                // A non-numeric field code makes the loop jump to the next '?' that is followed by
                // two digits, so text between fields is skipped.
                if (!clsGlobal.isNumeric(sChar.Substring(0, 2)))
                {
                    for (int j = i; j < sLine.Length; j++)
                    {
                        if (sLine[j] == '?')
                        {
                            if (clsGlobal.isNumeric(sLine.Substring(j+1,2)))
                            {
                                i = j + 1;
                                sChar = sLine.Substring(i, 2);
                                break;
                            }
                        }
                    }
                }
                // The last field has no closing separator, so it runs to the end of the line, and
                // that also ends the loop.
                m = sLine.IndexOf(delimeter,i);
                if (m < 0) m = sLine.Length;
                sTagVal = sLine.Substring(i + 2, m - i - 2);

                // Codes 20–29 and 60–63 are purpose lines, 32 and 33 name lines, 30 and 31 the
                // counterparty BLZ and account. Codes not listed are ignored.
                switch (sChar)
                {
                    case "00":
                        ums.Buchungstext = sTagVal;
                       break;
                    case "10":
                        ums.Primanota = sTagVal;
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
                        ums.VWZ.Add(clsGlobal.decodeChars(sTagVal));
                        break;
                    case "30":
                        ums.GegenKonto.BLZ = sTagVal;
                        break;
                    case "31":
                        ums.GegenKonto.Nummer = sTagVal;
                        break;
                    case "32":
                        ums.Name.Add(clsGlobal.decodeChars(sTagVal));
                        break;
                    case "33":
                        ums.Name.Add(clsGlobal.decodeChars(sTagVal));
                         break;
                    case "34":
                        ums.Key = sTagVal;
                        break;
                    case "60":
                    case "61":
                    case "62":
                    case "63":
                        ums.VWZ.Add(clsGlobal.decodeChars(sTagVal));
                        break;
                    default:
                        break;
                 }
                // Continues from the separator that closed this field.
                i = m;
                if (m == sLine.Length) forward = false;
            }

            CheckSEPAVWZ(ums);
        }
        /// <summary>
        /// Drops the ":86:999" prefix and cuts the rest into 27-character purpose lines. A
        /// 60-character text gives 27, 27 and 6. A 54-character text gives 27, 27 and an empty
        /// line, because the count is always length/27+1.
        /// </summary>
        private void getUnstructuredData( MibelixUmsatz ums,string sLine)
        {
            if (sLine.Substring(0, 7) == ":86:999") sLine = sLine.Substring(7);
            string sStr = "";
            int zaehler = sLine.Length / 27 + 1;
            int i = 0;


            for (i = 0; i < zaehler; i++)
            {
                if (i == zaehler - 1)
                    sStr = sLine.Substring(i * 27, sLine.Length - i * 27);
                else
                    sStr = sLine.Substring(i * 27, 27);

                ums.VWZ.Add(sStr);

            }
            
        }

        /// <summary>
        /// Reads the integer digits from mPos, adds ",", skips one character and reads the fraction
        /// digits. "1234,56N" gives "1234,56" and leaves mPos on 'N'.
        /// </summary>
        private string GetBetrag( string sLine)
        {
            string sBetrag = "";
            int i = 0;
            int j = 0;

            for (j = 0; j < 2; j++)
            {
                i = mPos;
                for (; i < sLine.Length; i++)
                {
                    if (clsGlobal.isNumeric(sLine.Substring(i, 1)))
                        sBetrag += sLine.Substring(i, 1);
                    else
                        break;
                }
                if (j == 0)
                {
                    sBetrag += ",";
                    mPos = i + 1;
                }
                else
                    mPos = i;
            }
            return sBetrag;

        }
        /// <summary>
        /// Collects digits from mPos up to the first non-digit and leaves mPos there.
        /// </summary>
        private string Read2NextAlpha( string sLine)
        {
            string s = "";
            int i = 0;
            i = mPos;
            for (; i < sLine.Length; i++)
            {
                if (clsGlobal.isNumeric(sLine.Substring(i, 1)))
                    s += sLine.Substring(i, 1);
                else
                    break;
            }
            mPos = i;
            return s;
        }
        /// <summary>
        /// Collects non-digit characters from mPos up to the first digit and leaves mPos there.
        /// </summary>
        private string Read2NextNumeric( string sLine)
        {
            string s = "";
            int i = 0;
            i = mPos;
            for (; i < sLine.Length; i++)
            {
                if (!clsGlobal.isNumeric(sLine.Substring(i, 1)))
                    s += sLine.Substring(i, 1);
                else
                    break;
            }
            mPos = i;
            return s;
        }
        /// <summary>
        /// Joins all purpose lines with spaces and looks for SEPA keywords in a fixed order.
        /// Without any keyword, it removes the two placeholder phrases and rebuilds VWZ from the
        /// joined text. With one, it splits the text so each keyword begins its own entry and moves
        /// each entry's value into the matching booking field, keeping the rest as purpose text.
        /// </summary>
        internal void CheckSEPAVWZ(MibelixUmsatz ums)
        {
            string sVwz = ums.VWZ.GetAll(' ');
            string kennung = "";
            int p = -1;
            //get Kennung
            p = sVwz.IndexOf("SVWZ");
            if (p < 0) p = sVwz.IndexOf("EREF");
            if (p < 0) p = sVwz.IndexOf("IBAN");
            if (p < 0) p = sVwz.IndexOf("KREF");
            if (p < 0) p = sVwz.IndexOf("ABWA");
            if (p < 0) p = sVwz.IndexOf("ABWE");
            if (p < 0) p = sVwz.IndexOf("CRED");
            if (p < 0) p = sVwz.IndexOf("MREF");
            if (p < 0) p = sVwz.IndexOf("BNAM");


            if (p < 0)
            {
                sVwz = sVwz.Replace("Referenz NOTPROVIDED","");
                sVwz = sVwz.Replace("Verwendungszweck", "");
                ums.VWZ = new MibelixHbciText(sVwz);
            }
            else
            {
                string sKennung = "";
                string sText = "";
                string sLine = "";
                MibelixHbciText clsVWZ = new MibelixHbciText();


                // The character right after the first keyword found is taken as the key–value
                // separator for all keywords, such as '+' in "SVWZ+".
                kennung = sVwz.Substring(p+4, 1);
      
                MibelixHbciText clsHBCI = new MibelixHbciText(sVwz);

                // Each call splits off at most one occurrence of that keyword and appends it as a
                // new entry at the end.
                SplitSEPA(ref clsHBCI, "IBAN" + kennung);
                SplitSEPA(ref clsHBCI, "BIC" + kennung);
                SplitSEPA(ref clsHBCI, "TAN1" + kennung);
                SplitSEPA(ref clsHBCI, "BNAM" + kennung);
                SplitSEPA(ref clsHBCI, "SVWZ" + kennung);
                SplitSEPA(ref clsHBCI, "EREF" + kennung);
                SplitSEPA(ref clsHBCI, "KREF" + kennung);
                SplitSEPA(ref clsHBCI, "MREF" + kennung);
                SplitSEPA(ref clsHBCI, "CRED" + kennung);
                SplitSEPA(ref clsHBCI, "PURP" + kennung);
                SplitSEPA(ref clsHBCI, "MDAT" + kennung);
                SplitSEPA(ref clsHBCI, "SQTP" + kennung);
                SplitSEPA(ref clsHBCI, "DDAT" + kennung);
                SplitSEPA(ref clsHBCI, "ABWA" + kennung);
                SplitSEPA(ref clsHBCI, "ABWE" + kennung);
               
                int iAnz = clsHBCI.Count;
                int k = 0;
                for (int i = 0; i < iAnz; i++)
                {
                    sLine = clsHBCI.GetText(i);
                    k = sLine.IndexOf(kennung);
                    // A separator at index 3 or 4 marks a three-letter key such as BIC or a
                    // four-letter key. Other entries stay purpose text.
                    if (k > 2 && k < 5)
                    {
                        sKennung = sLine.Substring(0, k);
                        sText = sLine.Substring(k+1);
                        switch (sKennung)
                        {
                            case "IBAN":
                                // IBAN and BIC only fill counterparty fields that are still empty,
                                // so values from ?30/?31 or an earlier entry win.
                                if (ums.GegenKonto.IBAN == "" || ums.GegenKonto.IBAN == null) ums.GegenKonto.IBAN = sText.Replace(" ","");
                                break;
                            case "BIC":
                                if (ums.GegenKonto.BIC == "" || ums.GegenKonto.BIC == null) ums.GegenKonto.BIC = sText.Replace(" ", "");
                                break;
                            case "BNAM":
                                // The SEPA name is used only when no ?32/?33 name was found.
                                if (ums.Name.GetFirst() == "" || ums.Name.GetFirst() == null) ums.Name.SetText(0, sText);
                                break;
                            case "SVWZ":
                                clsVWZ.Add(sText);
                                break;
                            case "EREF":
                                ums.EndToEndID = sText;
                                break;
                            case "MREF":
                                ums.MandatsRef = sText;
                                break;
                            case "CRED":
                                ums.GlaubigerID = sText;
                                break;
                            case "KREF":
                                // KREF overwrites the reference read from the :61: line.
                                ums.Ref = sText;
                                break;
                            default:
                                // Unhandled four-letter keys are appended to SEPADaten as
                                // "KEY:value" followed by DB_SPLIT. Unhandled three-letter keys go
                                // to the purpose text.
                                if (sKennung.Length == 4)
                                {
                                    ums.SEPADaten += sKennung + ":" + sText + clsGlobal.DB_SPLIT.ToString() ;
                                }
                                else clsVWZ.Add(sText);
                                break;
                        }
                    }
                    else
                    {
                        clsVWZ.Add(sLine);
                    }
                }
                ums.VWZ = clsVWZ;

            }
        }
        /// <summary>
        /// Walks the entries with GetFirst/GetNext, with num counting the index, until an empty
        /// entry comes back.
        /// </summary>
        private void SplitSEPA(ref MibelixHbciText sHBCI, string sKennung)
        {
            int iAnz = sHBCI.Count;
            int k = 0;
            int num = 0;
            string sLine = sHBCI.GetFirst();
            while (sLine != "")
            {
                k = sLine.IndexOf(sKennung);
                // An entry that already starts with the key (k == 0) is left alone.
                if (k > 0)
                {
                    sHBCI.Add(sLine.Substring(k));
                    // The remaining entry is cut one character before the key, which removes the
                    // space added when the lines were joined.
                    sHBCI.SetText(num, sLine.Substring(0, k - 1));
                    return;
                }
                sLine = sHBCI.GetNext();
                num++;
            }
        }

        private string MTBetrag(string sBetrag)
        {
            if (sBetrag.Length < 1) return "";
            else if (sBetrag.Substring(0, 1) == "-") return sBetrag.Substring(1);
            else return sBetrag;
        }
    }
}
