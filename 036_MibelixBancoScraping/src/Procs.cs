/*
 * Turns scraped page text into balance and transaction values. The helpers strip currency labels,
 * whitespace and markup, normalise the sign to a leading minus, and convert dd.MM.yyyy or dd.MM.yy
 * dates to yyyyMMdd. The balance is written straight into Global.Saldo, while transaction fields
 * go into the MibelixUmsatz passed by reference. Conversion failures are recorded in Global.Error
 * as Critical instead of being thrown, and the Get methods return true in every case, so callers
 * learn of problems only through the error record. IsBuchungInZeitraum checks a transaction
 * against the raw range stored by InitScraping.
 */
using System;
using System.Text.RegularExpressions;
using System.Windows.Markup;
using Mibelix.Banco.Parser;
using Mibelix.Banco.Procs;
using System.Windows;
using Newtonsoft.Json;

namespace Mibelix.Banco.Scraping
{
    static class Procs
    {
        #region GetSaldoFromNode


        /// <summary>
        /// Global.Saldo must already exist, as InitScraping creates it, and its date is set to
        /// today. Any hyphen is moved to the front, a plus is dropped and an uppercase S turns the
        /// value negative. For example "1.234,56-" becomes "-1.234,56" and then, through
        /// FilteredAmount, "-1234,56". Text that is empty after cleaning gives "0,00".
        /// </summary>
        static public void GetSaldoFromNode(string nodeInnerText)
        {
            nodeInnerText = nodeInnerText.Replace("\r\n", "");
            nodeInnerText = nodeInnerText.Replace("€", "");
            nodeInnerText = nodeInnerText.Replace("EUR", "");
            nodeInnerText = nodeInnerText.Replace(" ", "");
            nodeInnerText = nodeInnerText.Replace("\n", "");
            nodeInnerText = nodeInnerText.Replace("?", "");
            nodeInnerText = nodeInnerText.Replace("</form>", "");
            nodeInnerText = nodeInnerText.Replace("  ", "");
            nodeInnerText = nodeInnerText.Replace("AktuellerSaldo", "");
            nodeInnerText = nodeInnerText.Replace("KontodetailsAktuellerKontostand", "");

            Global.Saldo.Datum = MibelixProcs.ConvDate2Hbci(DateTime.Now);
            if (!string.IsNullOrEmpty(nodeInnerText))
            {
                if (nodeInnerText.Contains("-"))
                {
                    string s = "-" + nodeInnerText.Replace("-", "");
                    nodeInnerText = s;
                }
                if (nodeInnerText.Contains("+"))
                {
                    string s = nodeInnerText.Replace("+", "");
                    nodeInnerText = s;
                }
                if (nodeInnerText.ToUpper().Contains("S"))
                {
                    string s = "-" + nodeInnerText.Replace("S", "");
                    nodeInnerText = s;
                }

                Global.Saldo.Wert = nodeInnerText;
            }
            else
            {
                Global.Saldo.Wert = "0,00";
            }

            if (!string.IsNullOrEmpty(Global.Saldo.Wert))
            {
                Global.Saldo.Wert = FilteredAmount(Global.Saldo.Wert);
                Global.Saldo.Wert = System.Text.RegularExpressions.Regex.Replace(Global.Saldo.Wert, " ", "");
                Global.Saldo.Wert = System.Text.RegularExpressions.Regex.Replace(Global.Saldo.Wert, "\t", "");
                Global.Saldo.Wert = Global.Saldo.Wert.Replace("\n", "");
            }
        }

        #endregion

        #region GetWertstellung

        /// <summary>
        /// Removes spaces, then takes the first match of two digits, any character, two digits, any
        /// character and four digits; the two-digit-year pattern is tried only when no four-digit
        /// one is found. The match is converted to yyyyMMdd. If conversion throws, a Critical error
        /// is recorded and the unconverted match is stored. With no match at all, the space-free
        /// input is stored as it is.
        /// </summary>
        static public bool GetWertstellung(string nodeInnerText, ref MibelixUmsatz ums)
        {
            string wertstellung = nodeInnerText;
            wertstellung = wertstellung.Replace(" ", "");

            Regex rx = new Regex("[0-9]{2}.[0-9]{2}.[0-9]{4}", RegexOptions.IgnoreCase);
            if (rx.Match(wertstellung).Success)
            {
                try
                {
                    wertstellung = rx.Match(wertstellung).Value;
                    wertstellung = MibelixProcs.ConvDateString2Hbci(wertstellung);
                }
                catch
                {
                    Global.Error.AddError ("WertstellungConvertToDateTime1 Value: " + wertstellung, errCodes.Critical);

                }
            }
            else
            {
                Regex rx2 = new Regex("[0-9]{2}.[0-9]{2}.[0-9]{2}", RegexOptions.IgnoreCase);
                if (rx2.Match(wertstellung).Success)
                {
                    try
                    {
                        wertstellung = rx2.Match(wertstellung).Value;
                        wertstellung = MibelixProcs.ConvDateString2Hbci(wertstellung);
                    }
                    catch
                    {
                        Global.Error.AddError ("WertstellungConvertToDateTime2 Value: " + wertstellung, errCodes.Critical);
                    }
                }

            }
            ums.Wertstellungsdatum = wertstellung;

            return true;
        }

        #endregion

        /// <summary>
        /// Drops every dot as a thousands separator and removes everything except digits, comma,
        /// dot and minus. It then returns the first digit run, with a leading minus when the text
        /// contained one. For "EUR 1.234,56" this gives "1234,56". If nothing matches, the cleaned
        /// text is returned.
        /// </summary>
        public static string FilteredAmount(string amount)
        {
            string src = "([\\d.,]+)";
            if (amount.Contains("-"))
            {
                src = "[-]([\\d.,]+)";
            }
            amount = amount.Replace(".", "");
            amount = amount.Replace(" ", "");
            amount = Regex.Replace(amount, "[^0-9.,-]", "");
            var rzWerte = new Regex(src, RegexOptions.ExplicitCapture);

            var m = rzWerte.Match(amount);
            if (m.Success)
            {
                return m.Value;
            }
            else
            {
                return amount;
            }
        }


        #region GetAmount(

        /// <summary>
        /// Umsatzbetrag interpretieren
        /// </summary>
        /// <param name="nodeInnerText">Umsatzbetrag</param>
        /// <param name="ums">Umsatzobjekt</param>
        /// <returns>immer true</returns>

        static public bool GetAmount(string nodeInnerText, ref MibelixUmsatz ums)
        {

            // Only the first call for a transaction sets the amount; once Betrag.Wert holds text,
            // later calls leave it unchanged.
            if (string.IsNullOrEmpty(ums.Betrag.Wert))
            {
                // An S in either case marks a negative amount. The hyphen step that follows strips
                // all hyphens and puts a single one in front, so "12,00 S" ends as "-12,00" with
                // no doubled sign. The Unicode minus is handled the same way. Unlike the balance,
                // no FilteredAmount is applied, so dots stay in the value.
                if (nodeInnerText.ToUpper().Contains("S"))
                {
                    string s = "-" + nodeInnerText.Replace("S", "").Replace("s", "");
                    nodeInnerText = s;
                }

                if (nodeInnerText.Contains("-"))
                {
                    string s = "-" + nodeInnerText.Replace("-", "");
                    nodeInnerText = s;
                }
                if (nodeInnerText.Contains("−"))
                {
                    string s = "-" + nodeInnerText.Replace("−", "");
                    nodeInnerText = s;
                }
                if (nodeInnerText.Contains("+"))
                {
                    string s = nodeInnerText.Replace("+", "");
                    nodeInnerText = s;
                }

                if (!string.IsNullOrEmpty(nodeInnerText))
                {
                    nodeInnerText = nodeInnerText.Replace(" ", "");
                    nodeInnerText = nodeInnerText.Replace("EUR", "");
                    nodeInnerText = nodeInnerText.Replace("€", "");
                }

                nodeInnerText = nodeInnerText.Replace("\n", "");
                nodeInnerText = nodeInnerText.Replace("\t", "");

                ums.Betrag.Wert = nodeInnerText;

            }

            return true;
        }
        #endregion

        #region GetBuchung

        /// <summary>
        /// Uses the same matching and fallback as GetWertstellung but writes to Buchungsdatum;
        /// IsBuchungInZeitraum checks the range only when this value is eight characters long.
        /// </summary>
        static public bool GetBuchung(string nodeInnerText, ref MibelixUmsatz ums)
        {
            string buchung = nodeInnerText;
            buchung = buchung.Replace(" ", "");

            Regex rx = new Regex("[0-9]{2}.[0-9]{2}.[0-9]{4}", RegexOptions.IgnoreCase);
            if (rx.Match(buchung).Success)
            {
                try
                {
                    buchung = rx.Match(buchung).Value;
                    buchung = MibelixProcs.ConvDateString2Hbci(buchung);
                }
                catch
                {

                    Global.Error.AddError ("BuchungConvertToDateTime1 Value: " + buchung, errCodes.Critical);
                }
            }
            else
            {
                try
                {
                    Regex rx2 = new Regex("[0-9]{2}.[0-9]{2}.[0-9]{2}", RegexOptions.IgnoreCase);
                    if (rx2.Match(buchung).Success)
                    {
                        buchung = rx2.Match(buchung).Value;
                        buchung = MibelixProcs.ConvDateString2Hbci(buchung);
                    }
                }
                catch
                {
                    Global.Error.AddError("BuchungConvertToDateTime2 Value: " + buchung, errCodes.Critical);
                }
            }

            ums.Buchungsdatum = buchung;
            return true;
        }
        #endregion



        #region IsBuchungInZeitraum

        /// <summary>
        /// Returns false only when an eight-character booking date lies before VonDatumHbci or
        /// after BisDatumHbci. Both bounds are inclusive and apply only when they are eight
        /// characters long, and a booking date of any other length passes unchecked.
        /// </summary>
        static public bool IsBuchungInZeitraum(MibelixUmsatz ums)
        {

            if (ums.Buchungsdatum.Length == 8)
            {
                DateTime umsdt = MibelixProcs.ConvHbci2Date(ums.Buchungsdatum);
                if (Global.VonDatumHbci != null)
                {
                    if (Global.VonDatumHbci.Length == 8)
                    {
                        DateTime reisedt = MibelixProcs.ConvHbci2Date(Global.VonDatumHbci);
                        if (umsdt < reisedt)
                        {
                            Log.Add("Datum < von: " + ums.Buchungsdatum);
                            return false;
                        }
                    }
                }
                if (Global.BisDatumHbci != null)
                {
                    if (Global.BisDatumHbci.Length == 8)
                    {
                        DateTime reisedt = MibelixProcs.ConvHbci2Date(Global.BisDatumHbci);
                        if (umsdt > reisedt)
                        {
                            Log.Add("Datum > bis: " + ums.Buchungsdatum);
                            return false;
                        }
                    }
                }
            }
            return true;
        }

        #endregion

    }
}
