/*
 * Reads bank statements in ISO 20022 camt XML into MibelixUmsatz entries and writes database
 * bookings back out as camt.053. On reading, the constructor stores the IBAN and currency filters
 * and calls Parse. Parse splits the input into single documents and hands every Stmt, Rpt or
 * Ntfctn element to ParseAuszug, which builds the account, applies the filters and turns each
 * Ntry, or each of its TxDtls, into one entry through LiesBuchung. All lookups go through Kind,
 * PfadEl, Pfad and PfadAlle, which compare local names only. On export, LiesZeilen copies the
 * record set into Zeile objects, and Schreibe builds one Stmt from them, shaped by Version and the
 * SetOptions flags.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text;
using System.Xml.Linq;
using Mibelix.Banco.Db;
using Mibelix.Banco.Procs;

namespace Mibelix.Banco.Parser
{
    /// <summary>
    /// Kontoumsätze im ISO-20022-Format CAMT: liest camt.052 (Rpt), camt.053 (Stmt) und camt.054
    /// (Ntfctn) in MibelixUmsatz-Objekte und schreibt Umsätze der Datenbank als camt.053.
    /// Elemente werden über ihre lokalen Namen gesucht, so dass jede Schema-Version gelesen wird.
    /// </summary>
    public class MibelixCAMT
    {
        #region Variablen
        /// <summary>
        /// Filled by Parse and handed out directly by Umsaetze; Close assigns a new list instead of
        /// clearing this one.
        /// </summary>
        private List<MibelixUmsatz> m_Umsaetze = new List<MibelixUmsatz>();
        /// <summary>
        /// Normalized IBAN filter; empty means statements of every account are taken.
        /// </summary>
        private string mIBAN = "";
        private string mWaehrung = "";
        private bool mNotizVWZ = false;
        private bool mVWZKurz = false;
        private int mAnzahlBuchungstage = 0;
        private static readonly CultureInfo mInv = CultureInfo.InvariantCulture;
        #endregion

        #region Konstruktoren
        /// <summary>Für den Export.</summary>
        public MibelixCAMT()
        {
            Version = "053.001.02";
        }

        public MibelixCAMT(string sCAMT) : this(sCAMT, "", "")
        {
        }

        /// <summary>Nur Auszüge des Kontos mit dieser IBAN übernehmen (leer = alle).</summary>
        public MibelixCAMT(string sCAMT, string IBAN) : this(sCAMT, IBAN, "")
        {
        }

        /// <summary>
        /// Wie oben; ist Waehrung gesetzt, werden Auszüge eines Kontos in anderer Währung
        /// übergangen (EBICS liefert alle Konten eines Kunden in einer Datei).
        /// </summary>
        public MibelixCAMT(string sCAMT, string IBAN, string Waehrung)
        {
            Version = "053.001.02";
            // Normalized the same way as the IBANs read from the file, so spaces and letter case
            // do not affect the comparison.
            mIBAN = NormIBAN(IBAN);
            mWaehrung = Waehrung ?? "";
            Logger.CheckIfLog();
            Parse(sCAMT);
        }
        #endregion

        #region Properties
        public List<MibelixUmsatz> Umsaetze { get { return m_Umsaetze; } }
        public int Count { get { return m_Umsaetze.Count; } }
        /// <summary>Exportversion, z.B. "053.001.02" oder "053.001.08".</summary>
        public string Version { get; set; }
        /// <summary>Anzahl der Dateien (Buchungstage) des letzten ExportBuchungstag.</summary>
        public int AnzahlBuchungstage { get { return mAnzahlBuchungstage; } }
        #endregion

        #region Öffentliche Methoden
        /// <summary>Gibt die gelesenen Umsätze frei.</summary>
        public void Close()
        {
            // Replaces the list, so a list fetched earlier through Umsaetze keeps its entries.
            m_Umsaetze = new List<MibelixUmsatz>();
        }

        /// <summary>
        /// NotizVWZ: die Notiz wird als weitere Zweckzeile ausgegeben; VWZKurz: der
        /// Verwendungszweck wird eine Zeile mit höchstens 140 Zeichen.
        /// </summary>
        public void SetOptions(bool NotizVWZ, bool VWZKurz)
        {
            mNotizVWZ = NotizVWZ;
            mVWZKurz = VWZKurz;
        }
        #endregion

        #region Parsen
        private bool Parse(string sCAMT)
        {
            // Reset first so each parse starts empty. If an exception occurs later, the entries
            // added before it stay in the list and false is returned.
            m_Umsaetze = new List<MibelixUmsatz>();
            try
            {
                if (string.IsNullOrEmpty(sCAMT)) return false;
                foreach (string sDoc in Dokumente(sCAMT))
                {
                    // Each piece passes through clsGlobal.DecodeText and is then parsed as its own
                    // XML document.
                    XDocument xDoc = XDocument.Parse(clsGlobal.DecodeText(sDoc));
                    // Descendants searches at any depth, so statements are found whatever elements
                    // wrap them.
                    foreach (XElement stmt in xDoc.Descendants().Where(e => e.Name.LocalName == "Stmt" || e.Name.LocalName == "Rpt" || e.Name.LocalName == "Ntfctn"))
                        ParseAuszug(stmt);
                }
                Logger.WriteLog("MibelixCAMT: " + m_Umsaetze.Count.ToString() + " Umsätze");
                return true;
            }
            catch (Exception ex)
            {
                Logger.WriteLog("MibelixCAMT Parse: " + ex.ToString());
                return false;
            }
        }

        /// <summary>
        /// Eine Bankantwort kann mehrere camt-Dokumente hintereinander enthalten (je Dokument der
        /// Antwortsegmente eins): jedes beginnt mit seiner XML-Deklaration bzw. mit Document.
        /// </summary>
        private static List<string> Dokumente(string sCAMT)
        {
            List<string> liste = new List<string>();
            // XML declarations are the split mark whenever any are present; otherwise each
            // Document start tag is the mark.
            string marke = sCAMT.Contains("<?xml") ? "<?xml" : "<Document";
            int start = sCAMT.IndexOf(marke, StringComparison.Ordinal);
            while (start >= 0)
            {
                // The search starts past the current mark so that the same mark is not found
                // again. Each piece runs up to the next mark or to the end of the text.
                int naechstes = sCAMT.IndexOf(marke, start + marke.Length, StringComparison.Ordinal);
                liste.Add(sCAMT.Substring(start, (naechstes < 0 ? sCAMT.Length : naechstes) - start));
                start = naechstes;
            }
            // If no mark occurs, the whole text is tried as a single document.
            if (liste.Count == 0) liste.Add(sCAMT);
            return liste;
        }

        private void ParseAuszug(XElement stmt)
        {
            XElement acct = Kind(stmt, "Acct");
            MibelixKonto konto = new MibelixKonto();
            if (acct != null)
            {
                konto.IBAN = NormIBAN(Pfad(acct, "Id", "IBAN"));
                // An account without an IBAN falls back to Othr/Id as its account number.
                if (konto.IBAN == "") konto.Nummer = Pfad(acct, "Id", "Othr", "Id");
                konto.Waehrung = Pfad(acct, "Ccy");
                konto.BIC = Pfad(acct, "Svcr", "FinInstnId", "BIC");
                // Some schema versions name this element BIC and others BICFI, so both are tried.
                if (konto.BIC == "") konto.BIC = Pfad(acct, "Svcr", "FinInstnId", "BICFI");
                konto.Name = Pfad(acct, "Ownr", "Nm");
            }
            // The filters skip a statement only when both values are known; a statement with no
            // IBAN or no currency is kept.
            if (mIBAN != "" && konto.IBAN != "" && konto.IBAN != mIBAN)
            {
                Logger.WriteLog("MibelixCAMT: Konto " + konto.IBAN + " übergangen");
                return;
            }
            if (mWaehrung != "" && konto.Waehrung != "" && konto.Waehrung != mWaehrung)
            {
                Logger.WriteLog("MibelixCAMT: Währung " + konto.Waehrung + " übergangen");
                return;
            }
            // For German IBANs the bank code and account number are cut from fixed positions. For
            // example, DE00123456780000012345 gives BLZ 12345678 and, after the leading zeros are
            // stripped, account 12345.
            if (konto.Nummer == "" && konto.IBAN.Length > 12 && konto.IBAN.StartsWith("DE"))
            {
                konto.BLZ = konto.IBAN.Substring(4, 8);
                konto.Nummer = konto.IBAN.Substring(12).TrimStart('0');
            }

            // The statement number is the legal sequence number, or the electronic one when that
            // is missing.
            string sAuszug = Pfad(stmt, "LglSeqNb");
            if (sAuszug == "") sAuszug = Pfad(stmt, "ElctrncSeqNb");

            // Only the first opening balance and the first closing balance found are kept; later
            // ones of the same kind are ignored.
            MibelixSaldo anfang = null, schluss = null;
            foreach (XElement bal in stmt.Elements().Where(e => e.Name.LocalName == "Bal"))
            {
                string tp = Pfad(bal, "Tp", "CdOrPrtry", "Cd");
                MibelixSaldo s = LiesBetrag(bal);
                s.Datum = Datum(Kind(bal, "Dt"));
                // Anfangssaldo: Vortag (PRCD) oder Eröffnung (OPBD); Schlusssaldo: gebucht (CLBD)
                if ((tp == "PRCD" || tp == "OPBD") && anfang == null) anfang = s;
                else if (tp == "CLBD" && schluss == null) schluss = s;
            }

            // This is the index of the first entry of this statement, so the balances attach to
            // its own first and last entry and not to those of earlier statements in the same
            // file.
            int iErster = m_Umsaetze.Count;
            foreach (XElement ntry in stmt.Elements().Where(e => e.Name.LocalName == "Ntry"))
            {
                List<XElement> details = ntry.Descendants().Where(e => e.Name.LocalName == "TxDtls").ToList();
                // The null placeholder makes an entry without TxDtls still produce exactly one
                // Umsatz, read from the Ntry alone.
                if (details.Count == 0) details.Add(null);
                foreach (XElement tx in details)
                {
                    // With more than one TxDtls the entry is a batch, and each part takes its own
                    // amount instead of the batch total.
                    MibelixUmsatz ums = LiesBuchung(ntry, tx, details.Count > 1);
                    ums.Konto = konto;
                    ums.Auszug = MibelixProcs.StringToInt(sAuszug);
                    ums.AuszugNr = sAuszug;
                    m_Umsaetze.Add(ums);
                }
            }
            // A statement without entries drops its balances, because no Umsatz exists to carry
            // them.
            if (m_Umsaetze.Count > iErster)
            {
                if (anfang != null) m_Umsaetze[iErster].AnfangsSaldo = anfang;
                if (schluss != null) m_Umsaetze[m_Umsaetze.Count - 1].SchlussSaldo = schluss;
            }
        }

        /// <summary>
        /// Eine Buchung aus Ntry und (falls vorhanden) einem TxDtls. Bei mehreren TxDtls (Sammler)
        /// trägt jeder Teil seinen eigenen Betrag.
        /// </summary>
        private MibelixUmsatz LiesBuchung(XElement ntry, XElement tx, bool bTeil)
        {
            MibelixUmsatz ums = new MibelixUmsatz();
            bool bSoll = Pfad(ntry, "CdtDbtInd") == "DBIT";
            // A reversal flips the direction: a reversed CRDT is treated as a debit.
            if (Pfad(ntry, "RvslInd").ToLower() == "true") bSoll = !bSoll;

            ums.Betrag = LiesBetrag(ntry);
            if (bTeil && tx != null)
            {
                // The part amount is TxDtls/Amt or AmtDtls/TxAmt/Amt. If neither exists, the
                // entry's total stays.
                XElement amt = Kind(tx, "Amt") ?? PfadEl(tx, "AmtDtls", "TxAmt", "Amt");
                if (amt != null)
                {
                    ums.Betrag.Wert = BetragText(amt.Value, bSoll);
                    ums.Betrag.Waehrung = Attr(amt, "Ccy");
                }
            }
            ums.Betrag.Kennung = bSoll ? "D" : "C";
            // LiesBetrag signed the amount from CdtDbtInd alone. This line realigns the sign with
            // bSoll after a reversal by adding or removing the leading minus.
            if (ums.Betrag.Wert.StartsWith("-") != bSoll) ums.Betrag.Wert = bSoll ? "-" + ums.Betrag.Wert : ums.Betrag.Wert.TrimStart('-');

            string sts = Pfad(ntry, "Sts");
            // Pfad yields empty text for an element with children. The first call therefore reads
            // a plain Sts, and this call reads the nested Sts/Cd.
            if (sts == "") sts = Pfad(ntry, "Sts", "Cd");
            // Only PDNG marks a pending entry; BOOK and every other status count as booked.
            ums.Vorgemerkt = sts == "PDNG";
            ums.Buchungsdatum = Datum(Kind(ntry, "BookgDt"));
            ums.Wertstellungsdatum = Datum(Kind(ntry, "ValDt"));
            // Each date stands in for the other when it is missing.
            if (ums.Buchungsdatum == "") ums.Buchungsdatum = ums.Wertstellungsdatum;
            if (ums.Wertstellungsdatum == "") ums.Wertstellungsdatum = ums.Buchungsdatum;
            ums.BankRef = Pfad(ntry, "AcctSvcrRef");
            ums.Buchungstext = Pfad(ntry, "AddtlNtryInf");

            // DK-Buchungsschlüssel, z.B. "NMSC+201+9310": SWIFT-Code, GV-Code, Textschlüsselergänzung
            string bk = PfadAlle(ntry, "BkTxCd", "Prtry", "Cd");
            if (bk != "")
            {
                // For example, NMSC+201+9310 gives Buchungskey MSC (leading N characters removed),
                // GVCode 201 and Primanota 9310. Missing parts leave those fields unchanged.
                string[] t = bk.Split('+');
                ums.Buchungskey = t[0].TrimStart('N');
                if (t.Length > 1) ums.GVCode = t[1];
                if (t.Length > 2) ums.Primanota = t[2];
            }

            if (tx != null)
            {
                string e2e = Pfad(tx, "Refs", "EndToEndId");
                // NOTPROVIDED is the marker for a missing end-to-end id and is not stored.
                if (e2e != "NOTPROVIDED") ums.EndToEndID = e2e;
                ums.MandatsRef = Pfad(tx, "Refs", "MndtId");
                if (Pfad(tx, "Refs", "AcctSvcrRef") != "") ums.Ref = Pfad(tx, "Refs", "AcctSvcrRef");
                // If the entry has no usable GV code, the bank transaction code under TxDtls is
                // tried instead.
                if (ums.GVCode == "")
                {
                    string bk2 = PfadAlle(tx, "BkTxCd", "Prtry", "Cd");
                    if (bk2.Split('+').Length > 1) ums.GVCode = bk2.Split('+')[1];
                }

                // Gegenpartei: bei Belastung der Zahlungsempfänger, bei Gutschrift der Zahler
                string partei = bSoll ? "Cdtr" : "Dbtr";
                XElement pty = PfadEl(tx, "RltdPties", partei);
                if (pty != null)
                {
                    // The name is taken from Nm, or from Pty/Nm in newer layouts; an empty name
                    // adds nothing.
                    string nm = Pfad(pty, "Nm");
                    if (nm == "") nm = Pfad(pty, "Pty", "Nm");
                    if (nm != "") ums.Name.Add(nm);
                }
                XElement ptyAcct = PfadEl(tx, "RltdPties", partei + "Acct");
                if (ptyAcct != null)
                {
                    ums.GegenKonto.IBAN = NormIBAN(Pfad(ptyAcct, "Id", "IBAN"));
                    if (ums.GegenKonto.IBAN == "") ums.GegenKonto.Nummer = Pfad(ptyAcct, "Id", "Othr", "Id");
                }
                XElement agt = PfadEl(tx, "RltdAgts", partei + "Agt");
                if (agt != null)
                {
                    ums.GegenKonto.BIC = Pfad(agt, "FinInstnId", "BIC");
                    if (ums.GegenKonto.BIC == "") ums.GegenKonto.BIC = Pfad(agt, "FinInstnId", "BICFI");
                    // The clearing member id is used as bank code only when GegenKonto has none
                    // yet.
                    if (ums.GegenKonto.BLZ == "") ums.GegenKonto.BLZ = Pfad(agt, "FinInstnId", "ClrSysMmbId", "MmbId");
                }
                // Gläubiger-ID steht bei Lastschriften unter Cdtr/Id (bzw. CdtrSchmeId)
                string gid = clsGlobal.GetGlaubigerID(tx, null);
                // As a fallback, this takes the first non-empty Othr/Id found under any
                // RltdPties/Cdtr/Id/PrvtId.
                if (gid == "") gid = PfadAlle(tx, "RltdPties", "Cdtr", "Id", "PrvtId", "Othr", "Id");
                ums.GlaubigerID = gid;

                string abwa = Pfad(tx, "RltdPties", "UltmtDbtr", "Nm");
                if (abwa == "") abwa = Pfad(tx, "RltdPties", "UltmtDbtr", "Pty", "Nm");
                // The ultimate debtor, the ultimate creditor and the purpose code are appended to
                // SEPADaten as tagged items, each closed by clsGlobal.DB_SPLIT.
                if (abwa != "") ums.SEPADaten += "ABWA:" + abwa + clsGlobal.DB_SPLIT.ToString();
                string abwe = Pfad(tx, "RltdPties", "UltmtCdtr", "Nm");
                if (abwe == "") abwe = Pfad(tx, "RltdPties", "UltmtCdtr", "Pty", "Nm");
                if (abwe != "") ums.SEPADaten += "ABWE:" + abwe + clsGlobal.DB_SPLIT.ToString();
                string purp = Pfad(tx, "Purp", "Cd");
                if (purp != "") ums.SEPADaten += "PURP:" + purp + clsGlobal.DB_SPLIT.ToString();

                XElement rmt = Kind(tx, "RmtInf");
                if (rmt != null)
                {
                    // Each unstructured remittance line becomes its own purpose line.
                    foreach (XElement u in rmt.Elements().Where(e => e.Name.LocalName == "Ustrd"))
                        ums.VWZ.Add(u.Value.Trim());
                    string cdtrRef = PfadAlle(rmt, "Strd", "CdtrRefInf", "Ref");
                    // A structured creditor reference is used only when no unstructured text was
                    // found.
                    if (cdtrRef != "" && ums.VWZ.AsString == "") ums.VWZ.Add(cdtrRef);
                }
                if (ums.Buchungstext == "") ums.Buchungstext = Pfad(tx, "AddtlTxInf");
            }
            // Entry-level additional information serves as purpose text when nothing else filled
            // it, including for entries without TxDtls.
            if (ums.VWZ.AsString == "" && ums.Buchungstext != "") ums.VWZ.Add(ums.Buchungstext);
            return ums;
        }

        private MibelixSaldo LiesBetrag(XElement el)
        {
            MibelixSaldo s = new MibelixSaldo();
            XElement amt = Kind(el, "Amt");
            // The sign comes from CdtDbtInd only; LiesBuchung handles reversals.
            bool bSoll = Pfad(el, "CdtDbtInd") == "DBIT";
            s.Kennung = bSoll ? "D" : "C";
            if (amt != null)
            {
                s.Wert = BetragText(amt.Value, bSoll);
                s.Waehrung = Attr(amt, "Ccy");
            }
            return s;
        }

        /// <summary>"1234.5" mit DBIT = "-1234,50".</summary>
        private static string BetragText(string sXML, bool bSoll)
        {
            double d;
            // The XML amount uses '.' as its decimal separator, hence the invariant culture. Text
            // that cannot be parsed gives an empty value.
            if (!double.TryParse(sXML.Trim(), NumberStyles.Float, mInv, out d)) return "";
            // The direction decides the sign, whatever sign the XML text carried.
            return MibelixProcs.Betrag2String(bSoll ? -Math.Abs(d) : Math.Abs(d));
        }

        /// <summary>Dt oder DtTm unterhalb von el als HBCI-Datum.</summary>
        private static string Datum(XElement el)
        {
            if (el == null) return "";
            string d = Pfad(el, "Dt");
            if (d == "") d = Pfad(el, "DtTm");
            // Takes characters 0–3, 5–6 and 8–9, so YYYY-MM-DD, with or without a time part,
            // becomes YYYYMMDD. Text shorter than ten characters yields empty.
            if (d.Length < 10) return "";
            return d.Substring(0, 4) + d.Substring(5, 2) + d.Substring(8, 2);
        }
        #endregion

        #region Export
        /// <summary>
        /// Schreibt die Umsätze aus rs (Tabelle Umsätze) als ein camt.053-Auszug in sFile.
        /// bMultiDatei true überschreibt die Datei; sonst wird der Auszug einer vorhandenen
        /// camt-Datei angefügt. Rückgabe: Anzahl der Buchungen.
        /// </summary>
        public int Export(string sFile, RecordSet rs, string sKonto, string sBLZ, bool bMultiDatei, Connection db)
        {
            List<Zeile> zeilen = LiesZeilen(rs);
            // No rows means no file is written.
            if (zeilen.Count == 0) return 0;
            Schreibe(sFile, zeilen, sKonto, sBLZ, bMultiDatei, db);
            return zeilen.Count;
        }

        /// <summary>
        /// Wie Export, aber je Buchungstag eine Datei (Dateiname + "_JJJJMMTT"). AnzahlBuchungstage
        /// nennt danach die Zahl der Dateien.
        /// </summary>
        public int ExportBuchungstag(string sFile, RecordSet rs, string sKonto, string sBLZ, bool bMultiDatei, Connection db)
        {
            List<Zeile> zeilen = LiesZeilen(rs);
            mAnzahlBuchungstage = 0;
            // Rows are grouped by their stored Buchungsdatum value. Each group keeps the record
            // set's order and is written by Schreibe as its own file.
            foreach (IGrouping<string, Zeile> tag in zeilen.GroupBy(z => z.Buchungsdatum))
            {
                // The key goes before the extension in the same directory: ums.xml with key K
                // becomes ums_K.xml.
                string datei = Path.Combine(Path.GetDirectoryName(Path.GetFullPath(sFile)),
                    Path.GetFileNameWithoutExtension(sFile) + "_" + tag.Key + Path.GetExtension(sFile));
                Schreibe(datei, tag.ToList(), sKonto, sBLZ, bMultiDatei, db);
                mAnzahlBuchungstage++;
            }
            // Returns the number of rows, not the number of files.
            return zeilen.Count;
        }

        private class Zeile
        {
            public int KontoID;
            public string Buchungsdatum, Wertstellungsdatum, Betrag, Waehrung, SaldoVor, SaldoNach, Name, Vwz, Notiz,
                          IBAN, BIC, EndToEndID, MandatsRef, GlaeubigerID, GVCode, Buchungstext, Primanota, Referenz;
        }

        private List<Zeile> LiesZeilen(RecordSet rs)
        {
            List<Zeile> l = new List<Zeile>();
            // Reads the whole record set from its first row, and the rows keep the order of the
            // query.
            rs.MoveFirst();
            while (!rs.EOF)
            {
                Zeile z = new Zeile();
                z.KontoID = rs.GetLong("KontoID");
                z.Buchungsdatum = rs.GetValue("BuchungsDatum");
                z.Wertstellungsdatum = rs.GetValue("WertstellungsDatum");
                z.Betrag = rs.GetValue("Betrag");
                z.Waehrung = rs.GetValue("Währung");
                z.SaldoVor = rs.GetValue("SaldoVor");
                z.SaldoNach = rs.GetValue("SaldoNach");
                z.Name = rs.GetValue("Name");
                z.Vwz = rs.GetValue("Vwz");
                z.Notiz = rs.GetValue("Notiz");
                z.IBAN = rs.GetValue("KontoNummer");
                z.BIC = rs.GetValue("BLZ_Konto");
                z.EndToEndID = rs.GetValue("EndToEndId");
                z.MandatsRef = rs.GetValue("MandatsRef");
                z.GlaeubigerID = rs.GetValue("GläubigerID");
                z.GVCode = rs.GetValue("gvCode");
                z.Buchungstext = rs.GetValue("Buchungstext");
                z.Primanota = rs.GetValue("Primanota");
                z.Referenz = rs.GetValue("Referenz");
                l.Add(z);
                rs.MoveNext();
            }
            return l;
        }

        private void Schreibe(string sFile, List<Zeile> zeilen, string sKonto, string sBLZ, bool bMultiDatei, Connection db)
        {
            // Version selects the namespace, and a version ending in .08 switches to the BICFI,
            // Pty/Nm and Sts/Cd layouts.
            string ver = string.IsNullOrEmpty(Version) ? "053.001.02" : Version;
            XNamespace ns = "urn:iso:std:iso:20022:tech:xsd:camt." + ver;
            bool bNeu = ver.EndsWith(".08");
            string iban = "", bic = "", inhaber = "", waehrung = "EUR";
            // Only the first row's KontoID is looked up in Konten, and its IBAN, BIC, owner name
            // and currency are used for the whole statement. Without db or a positive KontoID this
            // step is skipped.
            if (db != null && zeilen[0].KontoID > 0)
            {
                using (RecordSet rsK = new RecordSet("SELECT * FROM Konten WHERE ID = " + zeilen[0].KontoID.ToString(), db))
                {
                    rsK.MoveFirst();
                    if (!rsK.EOF)
                    {
                        iban = rsK.GetValue("IBAN");
                        bic = rsK.GetValue("BIC");
                        // Tabs separate name lines in the database and become spaces here.
                        inhaber = rsK.GetValue("Name").Replace('\t', ' ').Trim();
                        if (rsK.GetValue("KontoWährung").Length == 3) waehrung = rsK.GetValue("KontoWährung");
                    }
                }
            }
            // A three-letter currency on the first row overrides the account's currency; EUR
            // remains when neither gives one.
            if (zeilen[0].Waehrung.Length == 3) waehrung = zeilen[0].Waehrung;

            // Without an IBAN the account is identified by sKonto under Othr; without a BIC the
            // bank is identified by sBLZ.
            XElement acctId = iban != "" ? new XElement(ns + "IBAN", iban.Replace(" ", ""))
                                         : new XElement(ns + "Othr", new XElement(ns + "Id", sKonto));
            XElement acct = new XElement(ns + "Acct", new XElement(ns + "Id", acctId), new XElement(ns + "Ccy", waehrung));
            if (inhaber != "") acct.Add(new XElement(ns + "Ownr", new XElement(ns + "Nm", inhaber)));
            XElement fin = new XElement(ns + "FinInstnId");
            if (bic != "") fin.Add(new XElement(ns + (bNeu ? "BICFI" : "BIC"), bic));
            else fin.Add(new XElement(ns + "Othr", new XElement(ns + "Id", sBLZ)));
            acct.Add(new XElement(ns + "Svcr", fin));

            string erstellt = DateTime.Now.ToString("yyyy-MM-ddTHH:mm:ss", mInv);
            // Id and MsgId carry a timestamp down to milliseconds. The period runs from the
            // smallest to the largest Buchungsdatum, compared as strings.
            XElement stmt = new XElement(ns + "Stmt",
                new XElement(ns + "Id", "MIBELIX" + DateTime.Now.ToString("yyyyMMddHHmmssfff", mInv)),
                new XElement(ns + "CreDtTm", erstellt),
                new XElement(ns + "FrToDt",
                    new XElement(ns + "FrDtTm", clsGlobal.GetSEPADate(zeilen.Min(z => z.Buchungsdatum)) + "T00:00:00"),
                    new XElement(ns + "ToDtTm", clsGlobal.GetSEPADate(zeilen.Max(z => z.Buchungsdatum)) + "T23:59:59")),
                acct);
            // The opening balance is the first row's SaldoVor and the closing balance is the last
            // row's SaldoNach, so the order of the rows defines both.
            stmt.Add(Saldo(ns, "PRCD", zeilen[0].SaldoVor, zeilen[0].Buchungsdatum, waehrung));
            stmt.Add(Saldo(ns, "CLBD", zeilen[zeilen.Count - 1].SaldoNach, zeilen[zeilen.Count - 1].Buchungsdatum, waehrung));
            foreach (Zeile z in zeilen) stmt.Add(Buchung(ns, z, waehrung, bNeu));

            XDocument doc = null;
            // Appending needs an existing file whose BkToCstmrStmt uses the same namespace. With
            // another version, a load error or a missing element, a new document replaces the
            // file.
            if (!bMultiDatei && File.Exists(sFile))
            {
                try
                {
                    doc = XDocument.Load(sFile);
                    XElement bk = doc.Root.Elements().FirstOrDefault(e => e.Name.LocalName == "BkToCstmrStmt");
                    if (bk == null || bk.Name.Namespace != ns) doc = null;
                    else bk.Add(stmt);
                }
                catch { doc = null; }
            }
            if (doc == null)
            {
                doc = new XDocument(new XDeclaration("1.0", "UTF-8", null),
                    new XElement(ns + "Document",
                        new XElement(ns + "BkToCstmrStmt",
                            new XElement(ns + "GrpHdr",
                                new XElement(ns + "MsgId", "MIBELIX" + DateTime.Now.ToString("yyyyMMddHHmmssfff", mInv)),
                                new XElement(ns + "CreDtTm", erstellt)),
                            stmt)));
            }
            // Writes UTF-8 without a byte order mark and rewrites the file in full, including when
            // a statement is appended.
            using (StreamWriter sw = new StreamWriter(sFile, false, new UTF8Encoding(false)))
                doc.Save(sw);
        }

        private static XElement Saldo(XNamespace ns, string Typ, string Wert, string Datum, string Waehrung)
        {
            // Negative balances are written as positive amounts marked DBIT.
            double d = MibelixProcs.BetragWert(Wert);
            return new XElement(ns + "Bal",
                new XElement(ns + "Tp", new XElement(ns + "CdOrPrtry", new XElement(ns + "Cd", Typ))),
                new XElement(ns + "Amt", new XAttribute("Ccy", Waehrung), Math.Abs(d).ToString("0.00", mInv)),
                new XElement(ns + "CdtDbtInd", d < 0 ? "DBIT" : "CRDT"),
                new XElement(ns + "Dt", new XElement(ns + "Dt", clsGlobal.GetSEPADate(Datum))));
        }

        private XElement Buchung(XNamespace ns, Zeile z, string Waehrung, bool bNeu)
        {
            double d = MibelixProcs.BetragWert(z.Betrag);
            bool bSoll = d < 0;
            string betrag = Math.Abs(d).ToString("0.00", mInv);
            // A three-character GV code other than 999 is kept. Otherwise 116 is used for debits
            // and 166 for credits, so an empty code with -50.00 becomes 116.
            string gv = z.GVCode.Length == 3 && z.GVCode != "999" ? z.GVCode : (bSoll ? "116" : "166");

            // NOTPROVIDED is written for a missing end-to-end id, the same value the reader
            // discards.
            XElement refs = new XElement(ns + "Refs",
                new XElement(ns + "EndToEndId", z.EndToEndID != "" ? z.EndToEndID : "NOTPROVIDED"));
            if (z.MandatsRef != "") refs.Add(new XElement(ns + "MndtId", z.MandatsRef));

            // As in reading, the counterparty of a debit is the creditor and the counterparty of a
            // credit is the debtor.
            string partei = bSoll ? "Cdtr" : "Dbtr";
            XElement pties = new XElement(ns + "RltdPties");
            string name = z.Name.Replace('\t', ' ').Trim();
            if (name != "")
                pties.Add(bNeu ? new XElement(ns + partei, new XElement(ns + "Pty", new XElement(ns + "Nm", name)))
                               : new XElement(ns + partei, new XElement(ns + "Nm", name)));
            // Values longer than 12 characters that start with a letter are written as an IBAN;
            // anything else goes under Othr/Id.
            if (z.IBAN != "")
                pties.Add(new XElement(ns + partei + "Acct", new XElement(ns + "Id",
                    z.IBAN.Length > 12 && char.IsLetter(z.IBAN[0]) ? new XElement(ns + "IBAN", z.IBAN.Replace(" ", ""))
                                                                   : new XElement(ns + "Othr", new XElement(ns + "Id", z.IBAN)))));

            XElement tx = new XElement(ns + "TxDtls", refs);
            if (pties.HasElements) tx.Add(pties);
            // Only values of at least 8 characters that begin with a letter are written as a BIC;
            // others are left out.
            if (z.BIC != "" && z.BIC.Length >= 8 && char.IsLetter(z.BIC[0]))
                tx.Add(new XElement(ns + "RltdAgts", new XElement(ns + partei + "Agt",
                    new XElement(ns + "FinInstnId", new XElement(ns + (bNeu ? "BICFI" : "BIC"), z.BIC)))));

            List<string> zweck = new List<string>();
            // The stored purpose text is split at DB_SPLIT, and blank lines are dropped.
            foreach (string s in z.Vwz.Split(clsGlobal.DB_SPLIT)) if (s.Trim() != "") zweck.Add(s.Trim());
            if (mNotizVWZ && z.Notiz.Trim() != "") zweck.Add(z.Notiz.Replace('\t', ' ').Trim());
            // With VWZKurz, all lines, including the note, are joined by spaces into a single line
            // cut to 140 characters.
            if (mVWZKurz && zweck.Count > 0)
            {
                string eins = string.Join(" ", zweck);
                zweck = new List<string> { eins.Length > 140 ? eins.Substring(0, 140) : eins };
            }
            // Each Ustrd line is cut to 140 characters.
            if (zweck.Count > 0)
                tx.Add(new XElement(ns + "RmtInf", zweck.Select(s => new XElement(ns + "Ustrd", s.Length > 140 ? s.Substring(0, 140) : s))));
            if (z.GlaeubigerID != "")
                tx.Add(new XElement(ns + "AddtlTxInf", "CRED+" + z.GlaeubigerID));

            XElement ntry = new XElement(ns + "Ntry");
            if (z.Referenz != "") ntry.Add(new XElement(ns + "NtryRef", z.Referenz));
            // The amount is unsigned, and CdtDbtInd carries the direction. The DK code
            // NMSC+GV(+Primanota) is the form that LiesBuchung splits again.
            ntry.Add(new XElement(ns + "Amt", new XAttribute("Ccy", Waehrung), betrag),
                new XElement(ns + "CdtDbtInd", bSoll ? "DBIT" : "CRDT"),
                bNeu ? new XElement(ns + "Sts", new XElement(ns + "Cd", "BOOK")) : new XElement(ns + "Sts", "BOOK"),
                new XElement(ns + "BookgDt", new XElement(ns + "Dt", clsGlobal.GetSEPADate(z.Buchungsdatum))),
                new XElement(ns + "ValDt", new XElement(ns + "Dt", clsGlobal.GetSEPADate(z.Wertstellungsdatum != "" ? z.Wertstellungsdatum : z.Buchungsdatum))),
                new XElement(ns + "BkTxCd", new XElement(ns + "Prtry",
                    new XElement(ns + "Cd", "NMSC+" + gv + (z.Primanota != "" ? "+" + z.Primanota : "")),
                    new XElement(ns + "Issr", "DK"))),
                new XElement(ns + "NtryDtls", tx));
            if (z.Buchungstext != "") ntry.Add(new XElement(ns + "AddtlNtryInf", z.Buchungstext));
            return ntry;
        }
        #endregion

        #region XML-Hilfen
        /// <summary>
        /// Matches by local name only and returns the first direct child. A null element gives
        /// null, so lookups can be chained.
        /// </summary>
        private static XElement Kind(XElement el, string name)
        {
            return el == null ? null : el.Elements().FirstOrDefault(e => e.Name.LocalName == name);
        }

        /// <summary>Element auf dem Pfad direkter Kinder; null, wenn nicht vorhanden.</summary>
        private static XElement PfadEl(XElement el, params string[] pfad)
        {
            foreach (string p in pfad)
            {
                el = Kind(el, p);
                if (el == null) return null;
            }
            return el;
        }

        /// <summary>Text auf dem Pfad direkter Kinder; leer, wenn nicht vorhanden.</summary>
        private static string Pfad(XElement el, params string[] pfad)
        {
            XElement x = PfadEl(el, pfad);
            // An element with children gives empty text, so only leaf values are returned.
            return x == null || x.HasElements ? "" : x.Value.Trim();
        }

        /// <summary>Wie Pfad, der erste Schritt darf aber beliebig tief liegen.</summary>
        private static string PfadAlle(XElement el, params string[] pfad)
        {
            // The first step may be found at any depth, and the remaining steps must follow as
            // direct children; the first non-empty result wins.
            foreach (XElement start in el.Descendants().Where(e => e.Name.LocalName == pfad[0]))
            {
                string s = Pfad(start, pfad.Skip(1).ToArray());
                if (s != "") return s;
            }
            return "";
        }

        private static string Attr(XElement el, string name)
        {
            XAttribute a = el.Attribute(name);
            return a == null ? "" : a.Value;
        }

        private static string NormIBAN(string iban)
        {
            // Removes spaces and converts to uppercase, so "de12 3456" becomes DE123456.
            return (iban ?? "").Replace(" ", "").ToUpper();
        }
        #endregion
    }
}
