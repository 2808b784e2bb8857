/*
 * Turns a SWIFT MT535 holdings statement into a MibelixDepot of MibelixDepotdaten positions. Parse
 * cuts the text into the general block (:16R:GENL), one block per holding (:16R:FIN … :16S:FIN)
 * and the trailing additional-info block. It parses them in the order general, additional info,
 * holdings, because the account and depot currency found first are copied into each position.
 * Every section parser reads lines through GetLine, which shares the cursor fields mVon and mBis,
 * so only one section can be read at a time. After each holding Parse fills in a missing value,
 * quantity or conversion, adds the position and sums the values into the depot total.
 */
using Mibelix.Banco.Procs;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;

namespace Mibelix.Banco.Parser
{
    public class MibelixMT535
    {
        /// <summary>
        /// Compared with the bank code read from the :97A: account line; a match sets mBaaderBank
        /// or mOLB.
        /// </summary>
        private const string BLZ_BAADER = "70033100";
        private const string BLZ_OLB = "28020050";
        /// <summary>
        /// Record for the holding being parsed; ParseBFolge and GetDepotwert write into it
        /// directly.
        /// </summary>
        private MibelixDepotdaten mDaten = new MibelixDepotdaten();
        private MibelixDepot mDepot = new MibelixDepot();
        /// <summary>
        /// Read cursor shared by every GetLine call: mVon is where the next line starts, mBis where
        /// the current one ends.
        /// </summary>
        private int mVon = 0;
        private int mBis = 0;
        /// <summary>
        /// End of the last holding block found by ReadBFolge; the next search starts here.
        /// </summary>
        private int mPos = 0;
        /// <summary>
        /// Line separator of the message, replaced in Parse by what clsGlobal.GetDelimiter finds.
        /// </summary>
        string m_Delimiter = "\r\n";

        /// <summary>
        /// Total from a :19A: line, taken from the additional-info block or, without one, from the
        /// last holding; it is only written to the log beside the summed positions.
        /// </summary>
        private double mDepotBetrag = 0.0;
        /// <summary>
        /// Account from the general block, assigned to every position.
        /// </summary>
        private MibelixKonto mKonto = new MibelixKonto();
        /// <summary>
        /// Set by getKonto when the account bank code equals BLZ_BAADER; GetDepotwert then takes
        /// each :19A: amount string as the position value.
        /// </summary>
        private bool mBaaderBank = false;
        /// <summary>
        /// Set per holding when :93B: gave a face amount (FAMT) and the price is not a percentage;
        /// Parse then converts nominal into quantity and value.
        /// </summary>
        private bool mbFAMT = false;
        /// <summary>
        /// Set when the account bank code equals BLZ_OLB; :93B: face amounts are then read as plain
        /// quantities.
        /// </summary>
        private bool mOLB = false;

        public MibelixMT535()
        {
        }

        /// <summary>
        /// Resets the log buffer first. The result of Parse is discarded, so a failed parse shows
        /// only as an empty or partly filled Depot and in the log.
        /// </summary>
        public MibelixMT535(string mt535)
        {
            Logger.CheckIfLog(false);
            Parse(mt535);
        }

        public int Count
        {
            get { 
                return mDepot.Count; 
            }
        }

        public MibelixDepot Depot { get { return mDepot; } }
        
           
        /// <summary>
        /// Returns false on empty input, an unrecognised delimiter, or a missing or incomplete
        /// general block. Any exception, including a null message failing at Length, is shown in a
        /// message box, logged, and also yields false.
        /// </summary>
        private bool Parse(string mt535)
        {
            try
            {
                if (mt535.Length < 1)
                {
                    Logger.WriteLog("ParseMT535: Leer ");
                    return false;
                }
                mDepot = new MibelixDepot();
                mDaten = new MibelixDepotdaten();

                mVon = 0;
                mBis = 0;
                Boolean bC = false;

                mOLB = false;

                m_Delimiter = clsGlobal.GetDelimiter(mt535);
            
                // Without a delimiter no line can be split, so parsing stops here.
                if (m_Delimiter == "") return false;
                
                if ((mt535.IndexOf(m_Delimiter) == 0))   // Erste Zeile 
                    mt535 = mt535.Substring(m_Delimiter.Length);

                // Each section is cut from the whole message by its marker tags. An empty holdings
                // list yields an empty depot with a zero total.
                String aFolge = ReadAFolge(mt535);
                List<String> bFolge = ReadBFolge(mt535);
                String cFolge = ReadCFolge(mt535);

                Double dSumme = 0;

                if (string.IsNullOrEmpty(aFolge)) 
                {
                    Logger.WriteLog("ParseMT535: aFolge nicht gefunden ");
                    return false; 
                }

                // ParseAFolge needs a confirmation line (:17B:), a statement date and a usable
                // :97A: account; otherwise the whole message is rejected.
                if (!ParseAFolge(aFolge)) 
                {
                    Logger.WriteLog("ParseMT535: :aFolge unvollständig\r\n" + aFolge + "\r\n");
                    return false;  
                }
              
                // Parsed before the holdings so that bC tells ParseBFolge whether the depot
                // currency and total already came from here; if so, holding :19A: lines don't
                // overwrite them.
                if ( !string.IsNullOrEmpty(cFolge))
                {
                    bC = ParseCFolge(cFolge);
                }
                foreach (String b in bFolge)
                {

                    // Each holding starts from a fresh record carrying the general-block account;
                    // its currency is then forced to the depot currency.
                    mDaten = new MibelixDepotdaten();
                    mDaten.Konto = mKonto;
                    ParseBFolge(b, bC);

                    mDaten.Waehrung = mDepot.Waehrung;

                    // Fills whichever of value and quantity is missing. With no value and a price
                    // in the depot currency, value = quantity × price (10 units at 12.50 give
                    // 125); a price in another currency leaves it empty. With a value but zero
                    // quantity and a non-percentage price, quantity = value ÷ price, preferring
                    // the purchase price over the market price and first multiplying the value by
                    // the rate in Exchange(2) when the price currency differs (value 1000, rate
                    // 1.1, price 55 give 20 units).
                    if (string.IsNullOrEmpty(mDaten.Saldo))
                    {
                        if (!string.IsNullOrEmpty(mDaten.Kurs.Preis))
                        {
                            if (mDaten.Kurs.Waehrung == mDaten.Waehrung)
                                mDaten.Saldo = ( mDaten.strAnzahl.BetragWert() * mDaten.Kurs.Preis.BetragWert()).Betrag2String();
                            else
                            {
                                // Fremwährungspapiere ignorieren
                            }
                        }
                        else
                        {
                            // Turns a null value into an empty string unless the account matched
                            // BLZ_BAADER.
                            if (!mBaaderBank && string.IsNullOrEmpty(mDaten.Saldo))
                                mDaten.Saldo = "";
                        }
                    } // Ende SALDO leer

                    else if (!string.IsNullOrEmpty(mDaten.Depotbestand.Kaufpreis) && mDaten.Kurs.Waehrung != "%" && mDaten.Kurs.Waehrung == mDaten.Waehrung
                        && mDaten.strAnzahl.BetragWert() == 0)
                        mDaten.strAnzahl = (mDaten.Saldo.BetragWert() / mDaten.Depotbestand.Kaufpreis.BetragWert()).Betrag2String();
                    else if (!string.IsNullOrEmpty(mDaten.Kurs.Preis) && mDaten.Kurs.Waehrung != "%" && mDaten.Kurs.Waehrung == mDaten.Waehrung
                        && mDaten.strAnzahl.BetragWert() == 0)
                        mDaten.strAnzahl = (mDaten.Saldo.BetragWert() / mDaten.Kurs.Preis.BetragWert()).Betrag2String();
                    else if (!string.IsNullOrEmpty(mDaten.Depotbestand.Kaufpreis) && mDaten.Kurs.Waehrung != "%" && mDaten.Kurs.Waehrung != mDaten.Waehrung
                        && mDaten.strAnzahl.BetragWert() == 0)
                        mDaten.strAnzahl = (mDaten.Saldo.BetragWert() * mDaten.Exchange(2).BetragWert() / mDaten.Depotbestand.Kaufpreis.BetragWert()).Betrag2String();
                    else if (!string.IsNullOrEmpty(mDaten.Kurs.Preis) && mDaten.Kurs.Waehrung != "%" && mDaten.Kurs.Waehrung != mDaten.Waehrung
                        && mDaten.strAnzahl.BetragWert() == 0)
                        mDaten.strAnzahl = (mDaten.Saldo.BetragWert() * mDaten.Exchange(2).BetragWert() / mDaten.Kurs.Preis.BetragWert()).Betrag2String();

                    // For face-amount holdings Saldo still holds the nominal. Quantity becomes
                    // nominal ÷ 100 and value nominal × price ÷ 100, so nominal 5000 at price 98
                    // gives 50 and 4900.
                    if (mbFAMT)
                    {
                        if (!string.IsNullOrEmpty(mDaten.Kurs.Preis) && !string.IsNullOrEmpty(mDaten.Saldo))
                        {
                            mDaten.strAnzahl = (mDaten.Saldo.BetragWert() / 100).ToString();
                            mDaten.Saldo = (mDaten.Saldo.BetragWert() * mDaten.Kurs.Preis.BetragWert() / 100).ToString();
                        }
                    }

                    // When the price currency differs from a non-EUR depot currency, price and
                    // value are divided by the stored rate, so a price of 110 at rate 1.1 becomes
                    // 100. Rates of 0 and 1 are skipped.
                    if (mDaten.Kurs.Waehrung != "%" && !string.IsNullOrEmpty(mDaten.Exchange(2)) && mDaten.Waehrung != "EUR")
                    {
                        Double dKurs = mDaten.Exchange(2).BetragWert();
                        if (mDaten.Kurs.Waehrung != mDaten.Waehrung && dKurs!=0 && dKurs != 1)
                        {
                            mDaten.Kurs.Preis = (mDaten.Kurs.Preis.BetragWert() / dKurs).Betrag2String();
                            mDaten.Saldo = (mDaten.Saldo.BetragWert() / dKurs).Betrag2String();
                        }
                    }

                    mDepot.Add(mDaten);



                    dSumme += mDaten.Saldo.BetragWert();
                    Logger.WriteLog("ParseMT535: Add: " + mDaten.WKN + ", " + mDaten.WPName + ", " + mDaten.Depotbestand.Kaufpreis + ", " + mDaten.Saldo);
                } // ENDE b-Folge

                mDepot.Saldo = dSumme.Betrag2String();

                Logger.WriteLog("ParseMT535: Gesamtsumme: " + dSumme.ToString() + ", Saldo aus C:19A: " + mDepotBetrag.ToString());
                Logger.WriteLog("ParseMT535: Anzahl: " + mDepot.Count.ToString());
            }
            catch (Exception ex)
            {
                MessageBox.Show("Ein Fehler ist aufgetreten:\r\n" + ex.ToString(), "Parser: ParseMT535 ", MessageBoxButton.OK, MessageBoxImage.Hand);
                Logger.WriteLog(ex.ToString());
                return false;
            }

            return true;
        }

        /// <summary>
        /// Returns the general block from its start tag through the end of ':16S:GENL' (the +9 is
        /// that tag's length). A start tag without its leading colon is accepted as a fallback.
        /// Returns an empty string when the end does not lie after the start.
        /// </summary>
        private string ReadAFolge(string mt535)  // Erste Folge
        {
            int von = mt535.IndexOf(":16R:GENL");

            if (von < 0)
                von = mt535.IndexOf("16R:GENL");

            int bis = (mt535.IndexOf(":16S:GENL")) + 9;
            
            if (von >= 0 && bis >= 0 && bis > von)
                return mt535.Substring(von, bis - von);
            else
                return "";

        }

        /// <summary>
        /// Everything from ':16R:ADDINFO' to the end of the message, or an empty string when that
        /// tag is absent.
        /// </summary>
        private string ReadCFolge(string mt535)
        {
            int von = mt535.IndexOf(":16R:ADDINFO");
            if (von < 0) return "";
            return mt535.Substring(von);
        }

        /// <summary>
        /// Relies on Parse having reset mVon to 0, since this method does not reset the shared
        /// cursor itself. Tags not listed fall through without effect.
        /// </summary>
        private bool ParseAFolge(string aFolge)
        {
            String s = GetLine(aFolge);
            String tag = "";
            bool bConfirmationDate = false;
            bool bSaldoDatum = false;

            while (!string.IsNullOrEmpty(s))
            {
                tag = getTag(s);
                switch (tag)
                {
                    case ":16R:":
                        break;

                    case ":28E:":
                        break;

                    case ":20C:":
                        break;

                    case ":23G:":
                        break;

                    // Lines look like ':98C::XXXX//YYYYMMDDhhmmss': the date is the 8 characters
                    // from index 12 and the time is everything from index 20. Only the first date
                    // line sets SaldoDatum, but each :98C: line overwrites SaldoZeit.
                    case ":98C:":
                        mDepot.SaldoZeit = s.Substring(20);
                        if (!bSaldoDatum) mDepot.SaldoDatum = s.Substring(12,8);
                        bSaldoDatum = true;
                        break;

                    case ":98A:":
                        if (!bSaldoDatum) mDepot.SaldoDatum = s.Substring(12,8);
                        bSaldoDatum = true;
                        break;

                    case ":22F:":

                        break;                        

                    // An account without bank code or number rejects the general block. getKonto
                    // also sets mBaaderBank as a side effect.
                    case ":97A:":
                        mKonto = getKonto(s);
                        if (string.IsNullOrEmpty(mKonto.Nummer) || string.IsNullOrEmpty(mKonto.BLZ)) return false;
                        mOLB = mKonto.BLZ == BLZ_OLB;
                        break;

                    case ":17B:":
                        bConfirmationDate = true;
                        break;

                    case ":16S:":
                        break;

                    case "-":
                        break;
                }
                s = GetLine(aFolge);
            }
            return bConfirmationDate && bSaldoDatum;
        }

        /// <summary>
        /// Collects every ':16R:FIN' … ':16S:FIN' block in message order, each including its end
        /// tag (+8 is that tag's length). The search starts at mPos, which ends at the last block
        /// found. Each later end tag is searched from its own start tag, so start and end tags pair
        /// up.
        /// </summary>
        private List<string> ReadBFolge(string mt535)
        {
            List<string> bFolgen = new List<string>();

            int von = mt535.IndexOf(":16R:FIN", mPos);
            int bis = (mt535.IndexOf(":16S:FIN")) + 8;

            if (von >= 0 && bis >= 0 && bis > von)
            {
                while (von > -1)
                {
                    mPos = bis;
                    bFolgen.Add(mt535.Substring(von, bis - von));
                    von = mt535.IndexOf(":16R:FIN", mPos); ;
                    if (von>0)
                        bis = (mt535.IndexOf(":16S:FIN", von)) + 8;
                }
                return bFolgen;
            }
            else
                return bFolgen;
        }

        private string ReadB1Folge(string mt535)
        {
            int von = mt535.IndexOf(":16R:SUBBAL");
            int bis = (mt535.IndexOf(":16S:FINSUBBAL")) + 11;
            if (von >= 0 && bis >= 0 && bis > von)
                return mt535.Substring(von, bis - von);
            else
                return "";
        }

        /// <summary>
        /// Fills mDaten from one holding block; bc19A says whether the additional-info block
        /// already set the depot currency and total. Line order matters: :19A: and :93B: use the
        /// price and quantity stored by earlier lines, and :70E: uses b70hasPrice from an earlier
        /// :19A:.
        /// </summary>
        private void ParseBFolge(string bFolge, Boolean bc19A)
        {
            mVon = 0;
            String s = GetLine(bFolge);
            String sTag = "";
            String sLine = "";
            // Cleared by handlers that have already read the next tagged line into s, so that line
            // is processed next instead of skipped.
            Boolean bActualLine = true;
            int i = 0;
            Boolean bWPIdent = false;
            clsB70 b70 = new clsB70();
            clsB70 b70E = new clsB70();
            // True until a :19A: line is seen; afterwards true once any :19A: has filled a
            // non-HOLD slot of b70. Decides how :70E: gets the purchase price.
            Boolean b70hasPrice = true;
            mbFAMT = false;

            while (!string.IsNullOrEmpty(s))
            {
                sTag = getTag(s);

                switch (sTag)
                {
                    case ":19A:":
                        string cur = "";
                        Double bet = 0;
                        i = s.IndexOf("//");
                        if (i > 0)
                        {
                            // An 'N' right after '//' marks a negative amount and shifts the
                            // currency by one character, so '//NEUR100,5' gives currency EUR and
                            // amount -100.5.
                            int n = (i + 2 < s.Length && s[i + 2] == 'N') ? 1 : 0;
                            cur = s.Substring(i + 2 + n, 3);
                            bet = s.Substring(i + 5 + n).BetragWert();
                            if (n == 1) bet = -bet;
                        }

                        // Without a total in the additional-info block, each holding's :19A:
                        // overwrites the depot currency and total, so the last one wins.
                        if (!bc19A)
                        {
                            mDepot.Waehrung = cur;
                            mDepotBetrag = bet;
                        }

                        GetDepotwert(s, b70);
                        // Percent-quoted holdings take the :19A: amount as value. If the price
                        // currency differs from a non-EUR :19A: currency, the amount becomes the
                        // value and the rate price × quantity ÷ amount goes into the exchange
                        // slots (0 = :19A: currency, 1 = price currency, 2 = rate): 10 units at 50
                        // against 400 give 1.25. Otherwise the amount only fills an empty value.
                        if (mDaten.Kurs.Waehrung =="%")
                        {
                            if (mDaten.Saldo.BetragWert() != bet) mDaten.Saldo = bet.ToString();
                        }
                        else if (!string.IsNullOrEmpty(mDaten.Kurs.Waehrung) && !string.IsNullOrEmpty(cur) &&
                            mDaten.Kurs.Waehrung != cur && cur != "EUR")
                        {
                            if (bet != 0)
                            {
                                mDaten.Saldo = bet.ToString().Replace(".",",").FormatBetragOut().Replace(".",""); // Double
                                Double d = mDaten.Kurs.Preis.BetragWert() * mDaten.strAnzahl.BetragWert();
                                Double dKurs = d / bet;                              
                                mDaten.Exchange(0, cur);
                                mDaten.Exchange(1, mDaten.Kurs.Waehrung);
                                mDaten.Exchange(2, dKurs.ToString());
                            }

                        }
                        else if (string.IsNullOrEmpty(mDaten.Saldo))
                            mDaten.Saldo = bet.ToString().Replace(".",",").FormatBetragOut().Replace(".","");

                        b70hasPrice = !string.IsNullOrEmpty(b70.Zeile3[0]) || !string.IsNullOrEmpty(b70.Zeile4[0]);
                        
                        break;

                    case ":35B:":
                        // Gathers the tag line and up to four continuation lines. The first line
                        // starting with ':' ends the name and is kept in s for the next iteration.
                        List<string> wpIdentification = new List<string>();
                        wpIdentification.Add(s);
                        i = 0;
                        while (i < 4)
                        {
                            sLine = GetLine(bFolge);
                            if (sLine[0] == ':')
                            {
                                s = sLine;
                                break;
                            }
                            wpIdentification.Add(sLine);
                            i++;
                        }

                        // A line containing 'ISIN' gives the ISIN after it, and a line containing
                        // '/DE/' gives the 6 characters after it as WKN. All other lines,
                        // including the tag line when it has neither, are appended to WPName.
                        foreach (String l in wpIdentification)
                        {
                            i = l.IndexOf("ISIN");
                            if (i > -1)
                            {
                                mDaten.ISIN = l.Substring(i + 4).Trim();
                            }
                            else
                            {
                                i = l.IndexOf("/DE/");
                                if (i > -1)
                                {
                                    mDaten.WKN = l.Substring(i + 4, 6);
                                }
                                else
                                    mDaten.WPName += l;
                            }
                        }
                        bActualLine = false;
                        Logger.WriteLog("ParseMT535: :WPName: " + mDaten.WPName + ", WKN: " + mDaten.WKN + ", ISIN: " + mDaten.ISIN);
                        break;

                    case ":70C:":
                        break;

                    case ":70E:":
                        // Parse70E consumes the narrative lines and hands back the next tagged
                        // line through s. Fields 0, 1, 4 and 5 of the first row fill currency,
                        // security type, purchase date and due date.
                        b70E = Parse70E(bFolge, ref s);
                        mDaten.Depotbestand.Waehrung = b70E.Zeile1[0];
                        mDaten.Depotbestand.Wertpapierart = b70E.Zeile1[1];
                        mDaten.Depotbestand.Kaufdatum = b70E.Zeile1[4];
                        mDaten.Depotbestand.Faelligdatum = b70E.Zeile1[5];
                        if (mDaten.Kurs.Waehrung =="%")
                        {
                            mDaten.Depotbestand.Kaufpreis = b70E.Zeile2[0];
                        }
                        else
                        {
                            // Without a non-HOLD :19A: amount, the purchase price is field 2 of
                            // the second row divided by the quantity, so 1500 for 30 units gives
                            // 50.
                            if (b70hasPrice)
                            {
                                mDaten.Depotbestand.Kaufpreis = b70E.Zeile2[0];
                                mDaten.Depotbestand.KaufWaehrung = b70E.Zeile2[1];
                            }
                            else
                                mDaten.Depotbestand.Kaufpreis = (b70E.Zeile2[2].BetragWert() / mDaten.strAnzahl.BetragWert()).Betrag2String();
                            
                            // The purchase currency becomes the first exchange currency if none
                            // was set yet.
                            String sWHR = mDaten.Exchange(0);
                            String sZHL = mDaten.Exchange(1);
                            if (string.IsNullOrEmpty(sWHR))
                            {
                                mDaten.Exchange(0, b70E.Zeile2[1]);
                            }
                        }                         
                        bActualLine = false;
                        break;

                    case ":90A:":
                        // ':90A::MRKT//PRCT/101,5' gives price '101,5' from index 17, and the
                        // price currency is marked '%'.
                        mDaten.Kurs.Preis = s.Substring(17);
                        mDaten.Kurs.Waehrung = "%";
                        break;

                    case ":90B:":
                        // The character at index 17 decides the layout. A digit means the price
                        // starts there and the currency stays unchanged. Otherwise the three
                        // letters there are the currency and the price starts at index 20, as in
                        // ':90B::MRKT//ACTU/EUR12,3'.
                        String s2 = s.Substring(17, 1);
                        if (clsGlobal.isNumeric(s2))
                        {
                            mDaten.Kurs.Preis = s.Substring(17);
                        }
                        else
                        {
                            mDaten.Kurs.Preis = s.Substring(20);
                            mDaten.Kurs.Waehrung = s.Substring(17, 3);
                        }
                        break;

                    case ":92B:":
                        // Fixed offsets for ':92B::EXCH//EUR/USD/1,1': first currency at 12,
                        // second at 16, rate from 20.
                        mDaten.Exchange(0, s.Substring(12, 3));
                        mDaten.Exchange(1, s.Substring(16, 3));
                        mDaten.Exchange(2, s.Substring(20));
                        break;

                    case ":93B:":  // es wird FAMT angegeben, tatsächliche Menge in % abweichend.
                        // Unless the account matched BLZ_OLB, a face amount (FAMT) is stored in
                        // Saldo rather than as quantity. Percent-quoted holdings also take it as
                        // quantity; others are flagged for conversion in Parse. An 'N' at index 17
                        // makes the amount negative, and leading zeros are dropped.
                        if ((s.IndexOf("FAMT") >0) && !mOLB)
                        {
                            if (s.Substring(17, 1) == "N")
                                mDaten.Saldo = "-" + s.Substring(18).TrimStart('0');
                            else
                                mDaten.Saldo = s.Substring(17).TrimStart('0');

                            if (mDaten.Kurs.Waehrung =="%")
                                mDaten.strAnzahl = mDaten.Saldo;
                            else
                                mbFAMT = true;
                        }
                        else
                        {
                            if (s.Substring(17, 1) == "N")
                                mDaten.strAnzahl = "-" + s.Substring(18).TrimStart('0');
                            else
                                mDaten.strAnzahl = s.Substring(17).TrimStart('0');
                        }

                        // For percent prices value = nominal × price ÷ 100, so 5000 at 101.5 gives
                        // 5075. This needs the :90A: line to come before :93B:.
                        if (mDaten.Kurs.Waehrung == "%")
                            mDaten.Saldo = (mDaten.Saldo.BetragWert() * mDaten.Kurs.Preis.BetragWert() / 100).Betrag2String();

                        break;

                    case ":93C:":

                        break;

                    case ":94B:":
                        // THEO and VEND are stored as fixed markers. An LMAR line is stored from
                        // index 17 only when it is longer than 18 characters.
                        if (s.IndexOf("THEO") > 0)
                            mDaten.Kurs.Boerse = "THEO";
                        else if (s.IndexOf("LMAR") > 0 && s.Length > 18)
                            mDaten.Kurs.Boerse = s.Substring(17);
                        else if (s.IndexOf("VEND") > 0)
                            mDaten.Kurs.Boerse = "VEND";

                        break;

                    case ":94C:":
                        break;

                    case ":97B:":
                        break;

                    case ":98A:":
                        // Same date and time offsets as the statement date in the general block.
                        mDaten.Kurs.Datum = s.Substring(12, 8);
                        break;

                    case ":98C:":
                        mDaten.Kurs.Datum = s.Substring(12, 8);
                        mDaten.Kurs.Zeit = s.Substring(20, 6);
                        break;

                    case ":99A:":

                        break;

                    case "-":
                        break;
                }


                if (bActualLine)
                    s = GetLine(bFolge);
                else
                    bActualLine = true;
            }
        }

        /// <summary>
        /// Reads only :19A: lines of the additional-info block. Each one with '//' sets the depot
        /// currency and total, so the last wins, and the result tells whether any did.
        /// </summary>
        private bool ParseCFolge(string cFolge)
        {
            mVon = 0;
            String s = GetLine(cFolge);
            String tag = "";
            Boolean retVal = false;
            int i = 0;

            while (!string.IsNullOrEmpty(s))
            {
                tag = getTag(s);
                switch (tag)
                {
                    case ":19A:":
                        i = s.IndexOf("//");
                        if (i > 0)
                        {
                            mDepot.Waehrung = s.Substring(i + 2, 3);
                            mDepotBetrag = s.Substring(i + 5).BetragWert();
                            retVal = true;
                        }
                        break;

                    case "-":
                        break;
                }
                s = GetLine(cFolge);
            }
            return retVal;
        }

        /// <summary>
        /// Returns the text from mVon up to the next delimiter and moves mVon two characters past
        /// it; a delimiter sitting right at mVon is skipped first. With no further delimiter the
        /// rest is returned. An empty result comes back as null, which ends the loops in
        /// ParseAFolge, ParseBFolge and ParseCFolge.
        /// </summary>
        private string GetLine(string s)
        {
            string t = "";
            mBis = s.IndexOf(m_Delimiter, mVon);                 // \r\n
            if (mVon == mBis)
            {
                mBis = s.IndexOf(m_Delimiter, mVon + 1);
                mVon = mVon + m_Delimiter.Length;
            }
            if (mBis > 0)
            {
                t = s.Substring(mVon, mBis - mVon);
                mVon = mBis + 2;
            }
            else
            {
                t = s.Substring(mVon);
                mVon = mVon + t.Length;
            }
 
            if (t.Length == 0)
                return null;
            return t;
        }

        /// <summary>
        /// Returns four characters when the fourth is ':' (':20:' style) and otherwise five
        /// (':16R:'). A line that is just '-' yields '-'. Lines too short yield an empty tag, which
        /// matches no case.
        /// </summary>
        private string getTag(string sLine)
        {
            string t = "";
            if (string.IsNullOrEmpty(sLine)) return "";
            if (sLine.Trim() == "-") return "-";
            if (sLine.Length < 4) return "";

            if(sLine.Substring(3, 1)==":")
            {
                t = sLine.Substring(0, 4);
            }
            else
            {
                if(sLine.Length<5) return "";
                t = sLine.Substring(0, 5);
            }

            return t;
        }

        /// <summary>
        /// From ':97A::SAFE//12345678/0000123456' it takes the 8 characters after '//' as bank code
        /// and the text after the next '/' without leading zeros as number, here 123456. Without
        /// '//' the account is returned as created.
        /// </summary>
        private MibelixKonto getKonto(string sLine)
        {
            MibelixKonto aK = new MibelixKonto();

            int nStart = sLine.IndexOf("//");
            if (nStart < 0) return aK;
            aK.BLZ = sLine.Substring(nStart + 2, 8);
            mBaaderBank = aK.BLZ == BLZ_BAADER;

            nStart = sLine.IndexOf("/", nStart + 2);
            if (nStart > 0)
            {
                aK.Nummer = sLine.Substring(nStart + 1);
                aK.Nummer = aK.Nummer.TrimStart('0');
            }
            return aK;
        }

        /// <summary>
        /// Splits a :19A: line such as ':19A::HOLD//NEUR100,5' into type (4 characters at index 6),
        /// currency and signed amount, then files amount and currency in b70. HOLD lines go to
        /// Zeile1 or Zeile2 and all others to Zeile3 or Zeile4, the first of each pair when the
        /// currency matches the record's currency.
        /// </summary>
        private bool GetDepotwert(string sLine, clsB70 b70)
        {
            List<string> b70Strings = new List<string>();

            String type = "";
            String wertInWKrg = "";
            String wertInOrgWkrg = "";
            String orgWkrg = "";
            String memoField = "";

            type = sLine.Substring(6, 4);
            if (sLine.Substring(12, 1) == "N")
            {
                wertInOrgWkrg = "-" + sLine.Substring(16);
                orgWkrg = sLine.Substring(13, 3);
            }
            else
            {
                wertInOrgWkrg = sLine.Substring(15);
                orgWkrg = sLine.Substring(12, 3);
            }

            // For BLZ_BAADER accounts the raw amount string becomes the position value directly.
            if (mBaaderBank)
            {
                mDaten.Saldo = wertInOrgWkrg;
            }

            if (type == "HOLD") // it's a "Bestellung"
            {
                if (mDaten.Waehrung == orgWkrg)
                {
                    b70.Zeile1[0] = wertInOrgWkrg;
                    b70.Zeile1[1] = orgWkrg;
                    b70.Zeile1[2] = memoField;
                }
                else
                {
                    b70.Zeile2[0] = wertInOrgWkrg;
                    b70.Zeile2[1] = orgWkrg;
                    b70.Zeile2[2] = memoField;
                }
            }
            else // it's "In Verwahrung"
            {
                if (mDaten.Waehrung == orgWkrg)
                {
                    b70.Zeile3[0] = wertInOrgWkrg;
                    b70.Zeile3[1] = orgWkrg;
                    b70.Zeile3[2] = memoField;
                }
                else
                {
                    b70.Zeile4[0] = wertInOrgWkrg;
                    b70.Zeile4[1] = orgWkrg;
                    b70.Zeile4[2] = memoField;
                }
            }

            return true;
        }

        /// <summary>
        /// Joins the :70E: tag line and up to four continuation lines with tabs, dropping the first
        /// character of each; for the tag line that is the one after '//' at index 12. Each joined
        /// part is split on '+' into Zeile1 to Zeile4 in turn. sLine comes back as the last line
        /// read, normally the next tagged line.
        /// </summary>
        private clsB70 Parse70E(string bFolge, ref string sLine)
        {
            clsB70 b70 = new clsB70();
            string sNLine = "";
            int i = 0;
            int m = 0;
            
            List<string> sLines = new List<string>();

            sLine = sLine.Substring(13);

            i = 0;
            while (i < 4)
            {
                sNLine = GetLine(bFolge);
                if (sNLine[0] == ':')
                {
                    break;
                }
                sLine = sLine + "\t" + sNLine.Substring(1);
                i++;
            }

            string[] sParts = sLine.Split('\t');
            i = 0;
            while (i < sParts.Count())
            {
                string[] s = sParts[i].Split('+');
                switch (i)
                {
                    case 0:
                        m=0;
                        while (m < s.Count())
                        {
                            b70.Zeile1[m] = s[m];
                            m++;
                        }
                        break;

                    case 1:
                        m = 0;
                        while (m < s.Count())
                        {
                            b70.Zeile2[m] = s[m];
                            m++;
                        }
                        break;

                    case 2:
                        m = 0;
                        while (m < s.Count())
                        {
                            b70.Zeile3[m] = s[m];
                            m++;
                        }
                        break;

                    case 3:
                        m = 0;
                        while (m < s.Count())
                        {
                            b70.Zeile4[m] = s[m];
                            m++;
                        }
                        break;
                }
                i++;
            }
            sLine = sNLine;

            return b70;
        }
    }
}
