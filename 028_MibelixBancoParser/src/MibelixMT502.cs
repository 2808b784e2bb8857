/*
 * Converts a securities order between its properties and MT502-style tagged text, in both
 * directions. GenerateMT502 writes a fixed GENL header and then the ORDRDET block, one line at a
 * time through Zeile, and adds each optional field only when its property is not empty. Parse
 * joins continuation lines onto the field before them, splits each field into tag, qualifier and
 * value, and fills the properties from that. Init resets every text to "" and creates new
 * MibelixSaldo and MibelixKonto objects; both constructors and Parse call it first, so
 * GenerateMT502 can compare with "" and reach sub-objects without null checks.
 */
using System;
using System.Collections.Generic;
using System.Text;

namespace Mibelix.Banco.Parser
{
    /// <summary>
    /// Wertpapierorder im SWIFT-Format MT502 (Daten des Segments HKWPO). GenerateMT502 erzeugt
    /// den Text aus den Feldern, Parse liest einen so erzeugten (oder von der Bank gelieferten)
    /// Text zurück; der Text steht auch im Memo des gespeicherten Auftrags.
    /// Aufbau:
    ///   :16R:GENL / :20C::SEME//NONREF / :23G:NEWM / :16S:GENL
    ///   :16R:ORDRDET
    ///     :22H::BUSE//BUYI|SELL            Kauf oder Verkauf
    ///     :22F::TOOR//MAKT|LMTO|STOP        Limitart
    ///     :22F::TILI//GDAY|...              Gültigkeit, :98A::EXPI//JJJJMMTT Gültigkeitsdatum
    ///     :22F::TRTR//AUCT|CONT             Handelsart (Kursart)
    ///     :22F::TRCN//ALNO|...              Sonderbedingung
    ///     :90B::LIMI|STOP//ACTU/EUR12,5     Limit (LimitPreis.Datum = Qualifier)
    ///     :90B::DEAL//ACTU/EUR12,5          Kaufpreis
    ///     :94B::TRAD//EXCH/XETR             Börse (FREE/OTCO ohne EXCH)
    ///     :36B::ORDR//UNIT|FAMT/10,         Menge (ohne Typ: :19A::ORDR//EUR100,)
    ///     :35B:ISIN DE.../DE/WKN/Name       Wertpapier
    ///     :70E::TPRO//Telefon
    ///     :16R:TRADPRTY :97A::SAFE//BLZ/Depot :16S:TRADPRTY
    ///     :16R:TRADPRTY :97A::CASH//BLZ/Konto/Unterkonto :16S:TRADPRTY
    ///   :16S:ORDRDET
    /// </summary>
    public class MibelixMT502
    {
        #region Konstanten
        /// <summary>
        /// Every generated line ends with this. Parse turns CRLF into LF first, so it reads text
        /// with either line ending.
        /// </summary>
        private const string CRLF = "\r\n";
        #endregion

        #region Konstruktoren
        public MibelixMT502()
        {
            Init();
        }

        /// <summary>
        /// Liest einen MT502-Text ein (z.B. das Memo eines gespeicherten Auftrags).
        /// </summary>
        public MibelixMT502(string mt502)
        {
            // Parse returns before its own Init on empty text, so this call is what keeps the
            // properties non-null in that case.
            Init();
            Parse(mt502);
        }

        private void Init()
        {
            Buy = true;
            WKN = "";
            ISIN = "";
            WPName = "";
            Boerse = "";
            BoerseName = "";
            Anzahl = "";
            AnzahlTyp = "";
            Kaufpreis = "";
            LimitArt = "";
            // Datum does not hold a date here: Parse stores the price qualifier (LIMI or STOP) in
            // it, and GenerateMT502 reads it back from there.
            LimitPreis = new MibelixSaldo();
            LimitGuelt = "";
            LimitDatum = "";
            SonderBed = "";
            KursArt = "";
            Fon = "";
            // Parse writes BLZ, Nummer and Unterkonto into these instances from the :97A: fields,
            // so they must exist before parsing.
            DepotKonto = new MibelixKonto();
            Geldzahlung = new MibelixKonto();
        }
        #endregion

        #region Properties
        /// <summary>true = Kauf, false = Verkauf</summary>
        public bool Buy { get; set; }
        public string WKN { get; set; }
        public string ISIN { get; set; }
        public string WPName { get; set; }
        /// <summary>Börsenkennung (MIC, z.B. XETR), FREE = keine Vorgabe, OTCO = außerbörslich.</summary>
        public string Boerse { get; set; }
        public string BoerseName { get; set; }
        public string Anzahl { get; set; }
        /// <summary>UNIT = Stück, FAMT = Nominal, leer = Betrag.</summary>
        public string AnzahlTyp { get; set; }
        public string Kaufpreis { get; set; }
        /// <summary>MAKT = billigst/bestens, LMTO = Limit, STOP = Stop.</summary>
        public string LimitArt { get; set; }
        /// <summary>Limit: Wert und Waehrung; Datum hält den Qualifier (LIMI oder STOP).</summary>
        public MibelixSaldo LimitPreis { get; set; }
        public string LimitGuelt { get; set; }
        /// <summary>Gültigkeitsdatum (JJJJMMTT).</summary>
        public string LimitDatum { get; set; }
        public string SonderBed { get; set; }
        /// <summary>AUCT = Auktion, CONT = fortlaufender Handel.</summary>
        public string KursArt { get; set; }
        public string Fon { get; set; }
        public MibelixKonto DepotKonto { get; set; }
        public MibelixKonto Geldzahlung { get; set; }
        public bool IsAnzeige_Hist { get; set; }
        public bool IsNeuEmm { get; set; }
        #endregion

        #region Erzeugen
        /// <summary>
        /// Erzeugt den MT502-Text der Order. SegVersion ist die höchste HKWPO-Version der Bank;
        /// ab Version 2 steht die Sonderbedingung im eigenen Feld TRCN, bei Version 1 wie die
        /// Gültigkeit im Feld TILI (die Bank meldet beide in einem BPD-Element).
        /// </summary>
        public string GenerateMT502(int SegVersion)
        {
            StringBuilder sb = new StringBuilder();
            // The GENL block is constant: no sender reference (NONREF) and function NEWM, whatever
            // the property values are.
            Zeile(sb, ":16R:GENL");
            Zeile(sb, ":20C::SEME//NONREF");
            Zeile(sb, ":23G:NEWM");
            Zeile(sb, ":16S:GENL");
            Zeile(sb, ":16R:ORDRDET");
            Zeile(sb, ":22H::BUSE//" + (Buy ? "BUYI" : "SELL"));
            if (LimitArt != "") Zeile(sb, ":22F::TOOR//" + LimitArt);
            if (LimitGuelt != "") Zeile(sb, ":22F::TILI//" + LimitGuelt);
            if (LimitDatum != "") Zeile(sb, ":98A::EXPI//" + LimitDatum);
            if (KursArt != "") Zeile(sb, ":22F::TRTR//" + KursArt);
            // With version 1 the special condition is a second TILI line after the validity line;
            // Parse treats the first TILI as LimitGuelt and any later one as SonderBed, so this
            // order matters.
            if (SonderBed != "") Zeile(sb, (SegVersion == 1 ? ":22F::TILI//" : ":22F::TRCN//") + SonderBed);
            // A market order (MAKT) gets no limit price. The qualifier defaults to LIMI and the
            // currency to EUR, so Wert "12,5" with empty Datum and Waehrung gives
            // ":90B::LIMI//ACTU/EUR12,5".
            if (LimitArt != "MAKT" && LimitPreis.Wert != "")
                Zeile(sb, ":90B::" + (LimitPreis.Datum != "" ? LimitPreis.Datum : "LIMI") + "//ACTU/" + Waehrung(LimitPreis.Waehrung) + LimitPreis.Wert);
            // The deal price has no currency of its own and uses the limit's currency (EUR when
            // that is empty).
            if (Kaufpreis != "") Zeile(sb, ":90B::DEAL//ACTU/" + Waehrung(LimitPreis.Waehrung) + Kaufpreis);
            if (Boerse != "")
                Zeile(sb, ":94B::TRAD//" + (Boerse == "FREE" || Boerse == "OTCO" ? Boerse : "EXCH/" + Boerse));
            // With a type the quantity is a count, e.g. UNIT and "10," give
            // ":36B::ORDR//UNIT/10,". Without a type it is an amount in the limit currency, e.g.
            // ":19A::ORDR//EUR100,".
            if (AnzahlTyp != "") Zeile(sb, ":36B::ORDR//" + AnzahlTyp + "/" + Anzahl);
            else Zeile(sb, ":19A::ORDR//" + Waehrung(LimitPreis.Waehrung) + Anzahl);
            // The ISIN line is always written. WKN and name follow as lines without a leading
            // colon, so Parse folds them into the :35B: field.
            Zeile(sb, ":35B:ISIN " + ISIN);
            if (WKN != "") Zeile(sb, "/DE/" + WKN);
            if (WPName != "") Zeile(sb, WPName);
            if (Fon != "") Zeile(sb, ":70E::TPRO//" + Fon);
            Zeile(sb, ":16R:TRADPRTY");
            // The depot party is always written. The cash party is written only when an account
            // number is set, and the sub-account is added only when it is set.
            Zeile(sb, ":97A::SAFE//" + DepotKonto.BLZ + "/" + DepotKonto.Nummer);
            Zeile(sb, ":16S:TRADPRTY");
            if (!string.IsNullOrEmpty(Geldzahlung.Nummer))
            {
                Zeile(sb, ":16R:TRADPRTY");
                Zeile(sb, ":97A::CASH//" + Geldzahlung.BLZ + "/" + Geldzahlung.Nummer +
                    (string.IsNullOrEmpty(Geldzahlung.Unterkonto) ? "" : "/" + Geldzahlung.Unterkonto));
                Zeile(sb, ":16S:TRADPRTY");
            }
            Zeile(sb, ":16S:ORDRDET");
            return sb.ToString();
        }

        private static void Zeile(StringBuilder sb, string s)
        {
            sb.Append(s).Append(CRLF);
        }

        /// <summary>
        /// An empty or null currency becomes EUR.
        /// </summary>
        private static string Waehrung(string w)
        {
            return string.IsNullOrEmpty(w) ? "EUR" : w;
        }
        #endregion

        #region Parsen
        /// <summary>
        /// Zerlegt einen MT502-Text in die Felder. Folgezeilen (ohne führenden ':') gehören zum
        /// vorhergehenden Feld (Wertpapierbezeichnung nach :35B:). false, wenn keine Order
        /// (:16R:ORDRDET oder :22H::BUSE) gefunden wurde.
        /// </summary>
        public bool Parse(string mt502)
        {
            // Empty input returns false before Init, so the existing values stay as they are.
            if (string.IsNullOrEmpty(mt502)) return false;
            Init();
            bool bOrder = false;
            List<string> felder = new List<string>();
            // Lines are split on LF after CRLF is normalised. Empty lines and lines that are only
            // "-" are skipped.
            foreach (string l in mt502.Replace("\r\n", "\n").Split('\n'))
            {
                if (l.Length == 0 || l == "-") continue;
                // A line starting with ':' opens a new field, and any other line is joined to the
                // previous field with "\n". The first line always opens a field, even without a
                // colon.
                if (l[0] == ':' || felder.Count == 0) felder.Add(l);
                else felder[felder.Count - 1] += "\n" + l;
            }
            try
            {
                foreach (string f in felder)
                {
                    // The tag is the first five characters. For ":22F::TOOR//LMTO" the tag is
                    // ":22F:" and the rest is ":TOOR//LMTO", which the next step splits into qual
                    // "TOOR" and wert "LMTO".
                    string tag = f.Length >= 5 ? f.Substring(0, 5) : f;
                    string qual = "";
                    string wert = f.Length > 5 ? f.Substring(5) : "";
                    // Qualifier-Form ":QUAL//Wert"
                    if (wert.StartsWith(":") && wert.IndexOf("//") > 0)
                    {
                        qual = wert.Substring(1, wert.IndexOf("//") - 1);
                        wert = wert.Substring(wert.IndexOf("//") + 2);
                    }
                    switch (tag)
                    {
                        case ":16R:":
                            // An order is recognised by either the ORDRDET block start or a BUSE
                            // indicator. Without either one, Parse returns false even if other
                            // fields were read.
                            if (wert == "ORDRDET") bOrder = true;
                            break;
                        case ":22H:":
                            // Any value other than SELL counts as a buy.
                            if (qual == "BUSE") { Buy = wert != "SELL"; bOrder = true; }
                            break;
                        case ":22F:":
                            switch (qual)
                            {
                                case "TOOR": LimitArt = wert; break;
                                case "TILI":
                                    if (LimitGuelt == "") LimitGuelt = wert; else SonderBed = wert;
                                    break;
                                case "TRTR": KursArt = wert; break;
                                case "TRCN": SonderBed = wert; break;
                            }
                            break;
                        case ":98A:":
                            if (qual == "EXPI") LimitDatum = wert;
                            break;
                        case ":90B:":
                        case ":90A:":
                            {
                                // ACTU/EUR12,5 oder PRCT/101,5
                                string[] p = wert.Split('/');
                                // "ACTU/EUR12,5" gives currency "EUR" and amount "12,5", and
                                // "PRCT/101,5" gives currency "%" and amount "101,5". Without a
                                // slash the whole value is the amount.
                                string betrag = p.Length > 1 ? p[1] : wert;
                                string waehrung = "";
                                if (p.Length > 1 && p[0] == "ACTU" && betrag.Length > 3) { waehrung = betrag.Substring(0, 3); betrag = betrag.Substring(3); }
                                else if (p.Length > 1 && p[0] == "PRCT") waehrung = "%";
                                // DEAL sets Kaufpreis. Every other qualifier replaces LimitPreis
                                // and keeps the qualifier in Datum, so STOP survives a round trip
                                // through GenerateMT502.
                                if (qual == "DEAL") Kaufpreis = betrag;
                                else
                                {
                                    LimitPreis.Datum = qual;
                                    LimitPreis.Wert = betrag;
                                    LimitPreis.Waehrung = waehrung;
                                }
                            }
                            break;
                        case ":94B:":
                            if (qual == "TRAD") Boerse = wert.StartsWith("EXCH/") ? wert.Substring(5) : wert;
                            break;
                        case ":36B:":
                            {
                                // "UNIT/10," gives type "UNIT" and quantity "10,". Without a slash
                                // the type is empty and the whole value is the quantity.
                                int x = wert.IndexOf('/');
                                AnzahlTyp = x > 0 ? wert.Substring(0, x) : "";
                                Anzahl = x > 0 ? wert.Substring(x + 1) : wert;
                            }
                            break;
                        case ":19A:":
                            AnzahlTyp = "";
                            // A value that starts with a letter loses its first three characters
                            // as the currency, so "EUR100," gives "100,".
                            Anzahl = wert.Length > 3 && char.IsLetter(wert[0]) ? wert.Substring(3) : wert;
                            break;
                        case ":35B:":
                            {
                                // The first line carries the ISIN. A later line with '/' at
                                // positions 0 and 3, such as "/DE/123456", sets the WKN, and all
                                // other lines are joined with spaces into WPName.
                                string[] z = wert.Split('\n');
                                if (z[0].StartsWith("ISIN ")) ISIN = z[0].Substring(5).Trim();
                                for (int i = 1; i < z.Length; i++)
                                {
                                    if (z[i].StartsWith("/") && z[i].Length > 4 && z[i][3] == '/') WKN = z[i].Substring(4).Trim();
                                    else WPName = (WPName == "" ? "" : WPName + " ") + z[i].Trim();
                                }
                            }
                            break;
                        case ":70E:":
                            if (qual == "TPRO") Fon = wert;
                            break;
                        case ":97A:":
                            {
                                string[] k = wert.Split('/');
                                // CASH fills the payment account and every other qualifier fills
                                // the depot. The slash-separated parts go to BLZ, Nummer and
                                // Unterkonto in that order, and missing parts leave the old
                                // values.
                                MibelixKonto kto = qual == "CASH" ? Geldzahlung : DepotKonto;
                                kto.BLZ = k[0];
                                if (k.Length > 1) kto.Nummer = k[1];
                                if (k.Length > 2) kto.Unterkonto = k[2];
                            }
                            break;
                    }
                }
            }
            catch (Exception ex)
            {
                // An exception is logged and reported as false; fields read before the failure
                // keep their new values.
                Logger.WriteLog("MibelixMT502.Parse: " + ex.Message, false);
                return false;
            }
            return bOrder;
        }
        #endregion
    }
}
