/*
 * Holds the seller's name, address, tax, bank and contact values as public static strings that are
 * read when the invoice XML is filled. The _BANCO variants are used whenever the program is not
 * eGdi. MyEnums.eProgram decides both that choice and which text parser runs.
 */
using System;

namespace Mibelix.Zugferd.Classes
{
    public static class MIBELIXData
    {
        public static string NAME = "MIBELIX AG";
        public static string PLZ = "12345";
        public static string ORT = "Musterstadt";
        public static string STRASSE = "Musterstraße 1";
        public static string ZAHLUNGS_BEDINGUNGEN = "Im Verwendungszweck bitte Rechnungsnummern angeben. Zahlung binnen 8 Tagen nach Rechnungserhalt. Es gelten unsere Allgemeinen Verkaufsbedingungen.";

        public static string UST_ID = "DE000000000";
        public static string IBAN = "DE00000000000000000000";
        public static string IBAN_BANCO = "DE00000000000000000000";
        public static string BIC = "XXXXXXXXXXX";
        public static string BIC_BANCO = "XXXXXXXXXXX";

        public static string MWST = "19";

        public static string PHONE = "+49000000000";
        public static string PHONE_BANCO = "+49000000000";

        public static string EMAIL = "info@seller.example";
        public static string EMAIL_BANCO = "support@bankingsoftware.example";

        /// <summary>
        /// Builds the seller block joined by Environment.NewLine: name, street, postal code and
        /// town, country, and then a register line with no trailing newline.
        /// </summary>
        public static string getSellerComplete()
        {
            string sSeller = "";
            sSeller += NAME + System.Environment.NewLine;
            sSeller += STRASSE + System.Environment.NewLine;
            sSeller += PLZ + " " + ORT + System.Environment.NewLine;
            sSeller += "Deutschland" + System.Environment.NewLine;
            sSeller += "HRB 000000";
            return sSeller;
        }
    }

    public class MyEnums
    {
        public MyEnums() { }
        public enum eProgram { eNone, eGdi, eBanco };
    }
}
