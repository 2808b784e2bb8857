/*
 * Defines the autocomplete modes and Entry, one suggestion row built from a database record. The
 * three constructors match three record kinds: bank, recipient or category rows, own-account rows,
 * and recipient-plus-payment pairs. MainText, SubText and MoreText pick the fields for the row's
 * three display lines by Modus, and ToString gives a one-line form for two modes.
 */
using System;
using System.Data;
using System.Windows;
using System.Windows.Controls;
using Mibelix.Banco.Db;
using Mibelix.Banco.Option;
using Mibelix.Banco.Procs;
using Mibelix.Banco.Serialize;

namespace Mibelix.Banco.WpfControls
{
    public enum eAutoCompleteModus
    {
        BLZ,
        Name,
        Kat,
        Umbuch,
        UmbOff,
        None,
        BIC
    }
    public class Entry
    {
        public eAutoCompleteModus Modus { get; set; }
        public int ID { get; set; }
        public string Betrag { get; set; }
        public string BLZ { get; set; }
        public string BIC { get; set; }
        public string IBAN { get; set; }
        public string MandRef { get; set; }
        public string Name { get; set; }
        public string Notiz { get; set; }
        public string Ort { get; set; }
        public string Ref { get; set; }
        public string Skonto { get; set; }
        public string BankName { get; set; }
        public string TextSchl { get; set; }
        public string Vwz { get; set; }
        public int ZahlId { get; set; }
        public int KatId { get; set; }

        public Entry() { }
        /// <summary>
        /// Reads columns according to mode. Modes other than BLZ, Name, Umbuch and Kat set only
        /// Modus and ID, leaving every text field null.
        /// </summary>
        public Entry(eAutoCompleteModus mod, RecordSet rs, MibelixKategorien kats)
        {
            Modus = mod;
            ID = rs.GetLong("ID");
            if (Modus == eAutoCompleteModus.BLZ)
            {
                BLZ = rs.GetValue("BLZ");
                Name = rs.GetValue("Bezeichnung");
                BIC = rs.GetValue("BIC");
                Ort = rs.GetValue("Ort");
            }
            else if (Modus == eAutoCompleteModus.Name || Modus == eAutoCompleteModus.Umbuch)
            {
                Name = rs.GetValue("Name").Replace('\t', ' ');
                IBAN = rs.GetValue("Kontonummer");
                BIC = rs.GetValue("Bankleitzahl");
                Betrag = rs.GetValue("Betrag");
                Notiz = rs.GetValue("Notiz");
                Vwz = rs.GetValue("Vwz");
                Skonto = rs.GetValue("Skonto");
                MandRef = rs.GetValue("MandatsRef");
                BankName = rs.GetValue("BankName");
                Ort = rs.GetValue("BankOrt");
            }
            else if (Modus == eAutoCompleteModus.Kat)
            {
                Name = rs.GetValue("Kategorie");
                // The income flag becomes a label in Vwz, which SubText shows as the second line
                // in Kat mode.
                if (rs.GetBool("Einnahme")) Vwz = "Einnahme" ; else Vwz = "Ausgabe" ;
                if (kats != null)
                {
                    // Ref holds the parent category's name for MoreText; it stays null when no
                    // category list is passed.
                    Ref = kats.NameByID(rs.GetLong("Parent"));
                }
                KatId = rs.GetLong("ID");
            }
        }
        /// <summary>
        /// Reads an own-account record. Ort carries the holder name column and MandRef the account
        /// product description; MoreText shows both in Umbuch mode.
        /// </summary>
        public Entry(eAutoCompleteModus mod, RecordSet rs, MibelixKonten konten)
        {
            Modus = mod;
            Name = rs.GetValue("KontoName");
            ID = rs.GetLong("ID");
            IBAN = rs.GetValue("IBAN");
            BIC = rs.GetValue("BIC");
            Ort = rs.GetValue("Name");
            MandRef = rs.GetValue("Kontoproduktbezeichnung");
            Vwz = "";
            Betrag = "";
            Notiz = "";
        }
        /// <summary>
        /// Combines a recipient row with one of its payment rows. ID comes from the recipient and
        /// ZahlId from the payment. MandRef is the raw stored value, which frmEmpfEdit writes as
        /// reference, date and sequence separated by tabs.
        /// </summary>
        public Entry(eAutoCompleteModus mod, RecordSet rsEmpf, RecordSet rsZahl)
        {
            Modus = mod;
            ID = rsEmpf.GetLong("ID");
            ZahlId = rsZahl.GetLong("ID");
            Name = rsEmpf.GetValue("Name");
            IBAN = rsEmpf.GetValue("Kontonummer");
            BIC = rsEmpf.GetValue("Bankleitzahl");
            MandRef = rsEmpf.GetValue("MandatsRef");
            Skonto = rsEmpf.GetValue("Skonto");
            Betrag = rsZahl.GetValue("Betrag");
            Notiz = rsZahl.GetValue("Notiz");
            Vwz = rsZahl.GetValue("Vwz");
            Ref = rsZahl.GetValue("EndToEndId");
            TextSchl = rsZahl.GetValue("TextSchl");
            KatId = rsZahl.GetLong("Kategorie");
        }
        /// <summary>
        /// BLZ mode shows the bank code as the main line; the other listed modes show the name. BIC
        /// and None give "".
        /// </summary>
        public string MainText
        {
            get
            {
                if (Modus == eAutoCompleteModus.BLZ) return BLZ;
                else if (Modus == eAutoCompleteModus.Name) return Name;
                else if (Modus == eAutoCompleteModus.Kat) return Name;
                else if (Modus == eAutoCompleteModus.Umbuch) return Name;
                else if (Modus == eAutoCompleteModus.UmbOff) return Name;
                else return "";
            }
        }
        public string SubText
        {
            get
            {
                if (Modus == eAutoCompleteModus.BLZ) return Name;
                else if (Modus == eAutoCompleteModus.Name) return IBAN;
                else if (Modus == eAutoCompleteModus.Kat) return Vwz;
                else if (Modus == eAutoCompleteModus.Umbuch) return IBAN;
                else if (Modus == eAutoCompleteModus.UmbOff) return IBAN;
                else return "";
            }
        }
        /// <summary>
        /// Third line per mode; with Betrag "12,50" and Vwz "Miete" in Name mode it reads "12,50
        /// Miete". UmbOff, BIC and None give an empty third line.
        /// </summary>
        public string MoreText
        {
            get
            {
                if (Modus == eAutoCompleteModus.BLZ) return BIC + "    " + Ort;
                else if (Modus == eAutoCompleteModus.Name) return Betrag + " " + Vwz;
                else if (Modus == eAutoCompleteModus.Kat) return Ref;
                else if (Modus == eAutoCompleteModus.Umbuch) return Ort + "  " + BIC + "   " + MandRef;
                else return "";
            }
        }
        /// <summary>
        /// Gives text only in BLZ and Name modes; every other mode gives an empty string.
        /// </summary>
        public override string ToString()
        {
            if (Modus == eAutoCompleteModus.BLZ) return BLZ + " " + Name + " " + Ort;
            else if (Modus == eAutoCompleteModus.Name) return Name + " " + IBAN;
            else return "";
        }
    }

}
