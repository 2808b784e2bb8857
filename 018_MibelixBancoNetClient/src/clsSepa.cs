/*
 * Turns stored orders into SEPA XML through the MibelixSepa parser. GeneriereSepaXmlEinzel reads
 * one order from a record set supplied by the caller; GeneriereSepaXmlSammel loads a batch header
 * and its SammelEinzel items itself. Both fill one MibelixAuftrag per payment: FillAuftragsKonto
 * copies in the ordering account from KontoDaten, and names and purpose texts pass through
 * ReplaceUmlaute. The order code chooses between a credit-transfer and a direct-debit parser, and
 * debits also get mandate data split out by SEPASetzeMandatsDaten. Both generators return an empty
 * string instead of throwing.
 */
using System;
using Mibelix.Banco.Db;
using Mibelix.Banco.Parser;
using Mibelix.Banco.Option;
using Galvira.EBICS;
using Mibelix.Banco.Procs;

namespace Mibelix.Banco.NetClient
{
    /// <summary>
    /// Builds SEPA XML for single and batch orders from database rows through the MibelixSepa
    /// parser.
    /// </summary>
    static class clsSepa
    {
        /// <summary>
        /// Records whether the umlaut option has been read. Together with mReplaceUmlaute it caches
        /// the option for as long as the class stays loaded, so a changed setting is not picked up
        /// later.
        /// </summary>
        private static bool mReplaceUmlauteLoaded = false;
        private static bool mReplaceUmlaute;


        /// <summary>
        /// SEPA-XML generieren
        /// </summary>
        public static string GeneriereSepaXmlEinzel(KontoDaten Konto, RecordSet rs, string Kennung)
        {
            try
            {
                // HKCCS and HKIPZ are executed today and ignore any stored AusfDatum; every other
                // code uses the date from the row.
                string sDatum = "";
                MibelixAuftrag Daten = new MibelixAuftrag();
                Daten.Kennung = Kennung;

                if (Kennung == "HKCCS" || Kennung == "HKIPZ")
                {
                    sDatum = MibelixProcs.TodayHbci();
                }
                else
                {
                    sDatum = rs.GetValue("AusfDatum");
                }
                Daten.AusfDatum = sDatum;
                Log.Add("  AusfDatum = " + sDatum);

                // Tabs are replaced with spaces in owner, recipient and purpose texts. For the
                // purpose, AutoText.Get runs first, and the tab replacement comes after the umlaut
                // step.
                Daten.AuftragGeber = ReplaceUmlaute(Konto.Inhaber.Replace('\t', ' '));
                FillAuftragsKonto(Konto, Daten.Konto);
                // For single orders, the EmpfKonto and EmpfBLZ columns are used as IBAN and BIC.
                Daten.GegenKonto.IBAN = rs.GetValue("EmpfKonto");
                Daten.GegenKonto.BIC = rs.GetValue("EmpfBLZ");
                Daten.Betrag.Wert = rs.GetValue("Betrag");
                Daten.Betrag.Waehrung = rs.GetValue("Währung");
                Daten.Empfaenger = ReplaceUmlaute(rs.GetValue("Name").Replace('\t', ' '));
                Daten.Verwendungszweck = ReplaceUmlaute(AutoText.Get(rs.GetValue("Vwz"))).Replace('\t', ' ');
                Daten.EndToEndID = rs.GetValue("EndToEndId");
                Daten.TextSchl = rs.GetValue("TextSchl");

                MibelixSepa sepa;
                string retXML = "";
                // HKCCS, HKCSE and HKIPZ build a credit transfer with identical parser settings.
                // Any other code, known or not, falls through to the direct-debit branch.
                if (Kennung == "HKCCS")
                {
                    Log.Add("  SEPA-Überweisung");
                    sepa = new MibelixSepa(mibelixGutLastKennung.kennung_Gut);
                    sepa.Add(Daten);
                    retXML = sepa.GenerateXML(mibelixXMLFormat.format_SEPA, mibelixXMLVersion.sepaXML09, false);
                }
                else if (Kennung == "HKCSE")
                {
                    Log.Add("  SEPA-Termin-Überweisung");
                    sepa = new MibelixSepa(mibelixGutLastKennung.kennung_Gut);
                    sepa.Add(Daten);
                    retXML = sepa.GenerateXML(mibelixXMLFormat.format_SEPA, mibelixXMLVersion.sepaXML09, false);
                }
                else if (Kennung == "HKIPZ")
                {
                    Log.Add("  SEPA-Echtzeit-Überweisung");
                    sepa = new MibelixSepa(mibelixGutLastKennung.kennung_Gut);
                    sepa.Add(Daten);
                    retXML = sepa.GenerateXML(mibelixXMLFormat.format_SEPA, mibelixXMLVersion.sepaXML09, false);
                }
                else
                {
                    Log.Add("  Lastschrift - SetzeMandatsDaten");
                    // Mandate reference, signature date and sequence type come from the
                    // tab-separated Mandatsref column.
                    SEPASetzeMandatsDaten(Daten, rs.GetValue("Mandatsref"));
                    // If the creditor ID cannot be read, this is logged and the XML is still
                    // generated without it.
                    try
                    {
                        Daten.GläubigerID = rs.GetValue("GläubigerID");
                        Log.Add("  Lastschrift - GID = " + Daten.GläubigerID);
                    }
                    catch (Exception e)
                    {
                        Log.Add("  Fehler bei Gläubiger-ID: " + e.Message);
                    }
                    sepa = new MibelixSepa(mibelixGutLastKennung.kennung_Last);
                    sepa.Add(Daten);
                    retXML = sepa.GenerateXML(mibelixXMLFormat.format_SEPA, mibelixXMLVersion.sepaXML09, false);
                    // When the debit path yields no XML, the parser's own log is copied into the
                    // application log.
                    if (string.IsNullOrEmpty(retXML))
                    {
                        Log.Add("XML leer - Parser-Log:");
                        Log.Add(Logger.Log);
                        Log.Add("");
                    }
                }
                return retXML;
            }
            catch (Exception Err)
            {
                Log.Add("Fehler: " + Err.ToString());
                return "";
            }
        }


        /// <summary>
        /// Umlaute aus dem Inhalt (Name/Vwz) entfernen, falls Option gesetzt.
        /// Hintergrund: viele Banken akzeptieren keine sepa-konformen Umlaute.
        /// Daher verwenden wir eine gesonderte Option dafür.
        /// </summary>
        private static string ReplaceUmlaute(string text)
        {
            // The option is fetched on the first call only; later calls reuse the cached value.
            if (!mReplaceUmlauteLoaded)
            {
                //  Option einmalig holen
                mReplaceUmlaute = BralaLia.Flag.EbicsUmlauteErsetzen;
                Log.Add("  Umlaute ersetzen = " + mReplaceUmlaute.ToString());

                mReplaceUmlauteLoaded = true;
            }

            // With the option set, e.g. Müller Straße becomes Mueller Strasse; without it, the
            // text is returned unchanged.
            if (mReplaceUmlaute)
            {
                string ret;
                //  Umlaute
                ret = text.Replace("ä", "ae");
                ret = ret.Replace("ö", "oe");
                ret = ret.Replace("ü", "ue");
                ret = ret.Replace("Ä", "Ae");
                ret = ret.Replace("Ö", "Oe");
                ret = ret.Replace("Ü", "Ue");
                ret = ret.Replace("ß", "ss");
                return ret;
            }
            else
            {
                return text;
            }
        }


        /// <summary>
        /// Sepa-Mandatsdaten in Sepa-Auftrag setzen
        /// </summary>
        private static void SEPASetzeMandatsDaten(MibelixAuftrag Daten, string MandatsDaten)
        {
            try
            {
                // The expected layout is reference, signature date and an optional sequence type,
                // separated by tabs. GetUpperBound(0) > 1 means there are at least three parts.
                string[] MandatsWerte = MandatsDaten.Split('\t');
                Daten.Mandatsref = MandatsWerte[0];
                Daten.DtOfSgntr = MandatsWerte[1];
                if (MandatsWerte.GetUpperBound(0) > 1)
                {
                    Daten.SequenceTyp = MandatsWerte[2];
                }
                else
                {
                    //  keine Sequenztyp in Datenbank
                    Log.Add("Fehlerhafte Mandats-Daten - keine Sequenz");
                    // Two parts, e.g. REF<tab>DATE, fall back to the sequence type RCUR.
                    Daten.SequenceTyp = "RCUR";
                }
            }
            catch
            {
                // A single part throws at index 1 and leaves only Mandatsref set; a null string
                // sets nothing. Both cases are only logged.
                Log.Add("Fehlerhafte Mandats-Daten: " + MandatsDaten);
            }
        }


        /// <summary>
        /// SEPA-XML generieren
        /// </summary>
        public static string GeneriereSepaXmlSammel(KontoDaten Konto, int SammelID, string Kennung)
        {
            // Returns an empty string when the header or its items are missing, when nothing was
            // added to the parser, or when anything throws.
            try
            {
                string sDatum;
                int iCount = 0;
                bool lastschrift = false;
                MibelixSepa sepa;

                Db.RecordSet rsSammel = new RecordSet("SELECT * FROM Sammelaufträge WHERE ID = " + SammelID.ToString(), Global.DbConn);
                if (rsSammel.RecordCount == 0)
                {
                    Log.Add("  Sammel.RecordCount 0");
                    return "";
                }

                int Single = rsSammel.GetLong("Einzelposten");
                Log.Add("Sammel: Einzelposten = " + Single.ToString());
                // Einzelposten = 0 requests batch booking; any other value, e.g. 1, gives every
                // payment BtchBookg false.
                bool BatchBooking = (Single == 0);
                Log.Add("Sammel: BatchBooking = " + BatchBooking.ToString());

                // Items are ordered by ID, which fixes the order in which they are added to the
                // parser.
                Db.RecordSet rsSammelEinzel = new RecordSet("SELECT * FROM SammelEinzel WHERE SammelID = " + SammelID.ToString() + " ORDER BY ID", Global.DbConn);

                if (rsSammelEinzel.RecordCount == 0)
                {
                    Log.Add("  Einzel.RecordCount 0");
                    return "";
                }

                string Kennungsammel = rsSammel.GetValue("Kennung");
                string Sequenzsammel = rsSammel.GetValue("Sequenz");
                Log.Add("  Kennung Sammel: " + Kennungsammel);
                Log.Add("  Sammel Sequenz: " + Sequenzsammel);
                //  nicht 4-stelliger Sequenz-Typ ist fehlerhaft --> RCUR
                if (Sequenzsammel == null || Sequenzsammel.Length != 4)
                    Sequenzsammel = "RCUR";

                int KontoID = rsSammel.GetLong("KontoID");
                // HKCCM, HKCME and HKIPM use the credit-transfer parser. All other codes become
                // direct debits and set lastschrift, which turns on the mandate handling in the
                // loop.
                if (Kennung == "HKCCM" || Kennung == "HKCME")
                {
                    sepa = new MibelixSepa(mibelixGutLastKennung.kennung_Gut);
                    Log.Add("  Gutschrift");
                }
                else if (Kennung == "HKIPM")
                {
                    sepa = new MibelixSepa(mibelixGutLastKennung.kennung_Gut);
                    Log.Add("  Gutschrift");
                }
                else
                {
                    sepa = new MibelixSepa(mibelixGutLastKennung.kennung_Last);
                    Log.Add("  Lastschrift");
                    lastschrift = true;
                }

                // For these dated codes, AusfDatum is taken from the header only when it has
                // exactly eight characters; otherwise the date stays empty. All other codes are
                // executed today.
                if (Kennung == "HKDME" || Kennung == "HKBME" || Kennung == "HKCME" || 
                    Kennung == "HKDMC")
                {
                    string sDatumRead = rsSammel.GetValue("AusfDatum");
                    sDatum = "";
                    if (sDatumRead.Length == 8)
                    {
                        Log.Add("  Datum = " + sDatumRead);
                        sDatum = sDatumRead;
                    }
                }
                else
                    sDatum = MibelixProcs.TodayHbci();

                Log.Add("  Einzelaufträge lesen: " + rsSammelEinzel.RecordCount.ToString());
                while (!rsSammelEinzel.EOF)
                {
                    iCount++;
                    Log.Add("  " + iCount.ToString() + ":" + rsSammelEinzel.GetValue("Name"));
                    MibelixAuftrag Daten = new MibelixAuftrag();
                    Daten.Kennung = Kennung;
                    Daten.BtchBookg = BatchBooking;
                    // Header values such as RefNr, the date and the owner are repeated in every
                    // item's MibelixAuftrag.
                    Daten.RefNr = rsSammel.GetValue("RefNr");
                    Daten.AusfDatum = sDatum;
                    Daten.AuftragGeber = ReplaceUmlaute(Konto.Inhaber);
                    FillAuftragsKonto(Konto, Daten.Konto);
                    Daten.GegenKonto.IBAN = rsSammelEinzel.GetValue("Konto_Empf");
                    Daten.GegenKonto.BIC = rsSammelEinzel.GetValue("BLZ_Empf");
                    Daten.Betrag.Wert = rsSammelEinzel.GetValue("betrag");
                    Daten.Betrag.Waehrung = rsSammelEinzel.GetValue("Währung");
                    Daten.Empfaenger = ReplaceUmlaute(rsSammelEinzel.GetValue("Name").Replace('\t', ' '));
                    Daten.Verwendungszweck = ReplaceUmlaute(AutoText.Get(rsSammelEinzel.GetValue("Vwz"))).Replace('\t', ' ');

                    if (lastschrift)
                    {
                        //  Mandatsdaten überschreiben die Sammeldaten
                        SEPASetzeMandatsDaten(Daten, rsSammelEinzel.GetValue("Mandatsref"));
                        //  Sammelauftrag Sequenz-Typ überschreibt auch Mandats-Daten
                        try
                        {
                            Daten.SequenceTyp = Sequenzsammel;
                        }
                        catch
                        {
                        }

                        try
                        {
                            // The creditor ID comes from the batch header, not from the item, so
                            // every debit in one batch gets the same value.
                            Daten.GläubigerID = rsSammel.GetValue("GläubigerID");
                        }
                        catch
                        {
                        }
                    }
                    // The TextSchl column supplies both the text key and the purpose code.
                    Daten.TextSchl = rsSammelEinzel.GetValue("TextSchl");
                    Daten.PurposeCode = rsSammelEinzel.GetValue("TextSchl");
                    Daten.EndToEndID = rsSammelEinzel.GetValue("EndToEndId");

                    sepa.Add(Daten);
                    rsSammelEinzel.MoveNext();
                }
                Log.Add("  Einzelaufträge in Parser: " + sepa.Count.ToString());

                if (sepa.Count > 0)
                {
                    string retXML = sepa.GenerateXMLSammel(mibelixXMLFormat.format_SEPA, mibelixXMLVersion.sepaXML09, false);
                    return retXML;
                }
                else
                    return "";
            }
            catch (Exception Err)
            {
                Log.Add("Fehler: " + Err.ToString());
                return "";
            }
        }

        /// <summary>
        /// Copies number, BLZ, currency, IBAN and BIC of the ordering account into the parser's
        /// account object in place. It is called for every MibelixAuftrag built in this class.
        /// </summary>
        private static void FillAuftragsKonto(KontoDaten VonKonto, MibelixKonto Konto)
        {
            Konto.Nummer = VonKonto.KontoNummer;
            Konto.BLZ = VonKonto.BLZ_Konto;
            Konto.Waehrung = VonKonto.KontoWährung;
            Konto.IBAN = VonKonto.IBAN;
            Konto.BIC = VonKonto.BIC;
        }
    }
}
