/*
 * Keeps a snapshot of the values read from a MibelixZahlform (recipient, account, amount, purpose,
 * note, dates, category, interval), plus a discount value, an account id and a discount date, so
 * later form contents can be compared against it. The constructor fills the snapshot, Check
 * reports whether a form and the extra values still match it, and Clear resets it to an empty
 * state. All three methods work on the same private properties, so a field that Check should
 * compare must also be set by the constructor and Clear.
 */
using System.Windows;
using Mibelix.Banco.Option;
using Mibelix.Banco.Serialize;
using Mibelix.Banco.WpfControls;

namespace Mibelix.Banco.Exe.Forms
{
    public class clsRechnungData
    {
        #region Felder

        /// <summary>
        /// These properties have no access modifier, so they are private and can only be read or
        /// changed through the constructor, Check and Clear.
        /// </summary>
        string BLZ { get; set; }
        string Name { get; set; }
        string Konto { get; set; }
        string Betrag { get; set; }
        string VWZ { get; set; }
        string Notiz { get; set; }
        string EndToEndID { get; set; }
        string TextSchl { get; set; }
        string Erstmals { get; set; }
        string Faellig { get; set; }
        /// <summary>
        /// Check compares this value with exact double equality.
        /// </summary>
        double sKonto { get; set; }
        string DateSkonto { get; set; }
        int Kat { get; set; }
        int Turnus { get; set; }
        int KontoID { get; set; }

        #endregion

        public clsRechnungData(MibelixZahlform mibelixZahl, double dSkonto, int iKontoID, string dtSkonto)
        {
            BLZ = mibelixZahl.EmpfBLZ;
            Name = mibelixZahl.EmpfName;
            Konto = mibelixZahl.EmpfKontoNr;
            Betrag = mibelixZahl.Betrag;
            VWZ = mibelixZahl.Vwz;
            Notiz = mibelixZahl.Notiz;
            EndToEndID = mibelixZahl.EndToEndId;
            TextSchl = mibelixZahl.TextSchl;
            Erstmals = mibelixZahl.AusfDatum;
            Faellig = mibelixZahl.EndDatum;
            Kat = mibelixZahl.Kategorie;
            Turnus = mibelixZahl.Turnus;
            sKonto = dSkonto;
            KontoID = iKontoID;
            DateSkonto = dtSkonto;
        }

        /// <summary>
        /// Returns false at the first differing value. Strings are compared by C# value equality,
        /// so equal text in distinct instances matches, but null and "" do not.
        /// </summary>
        public bool Check(MibelixZahlform mibelixZahl, double dSkonto, int iKontoID, string dtSkonto)
        {
            if (BLZ != mibelixZahl.EmpfBLZ) return false;
            if (Name != mibelixZahl.EmpfName) return false;
            if (Konto != mibelixZahl.EmpfKontoNr) return false;
            if (Betrag != mibelixZahl.Betrag) return false;
            if (VWZ != mibelixZahl.Vwz) return false;
            if (Notiz != mibelixZahl.Notiz) return false;
            if (TextSchl != mibelixZahl.TextSchl) return false;
            if (Erstmals != mibelixZahl.AusfDatum) return false;
            if (Faellig != mibelixZahl.EndDatum) return false;
            if (EndToEndID != mibelixZahl.EndToEndId) return false;
            if (Kat != mibelixZahl.Kategorie) return false;
            if (Turnus != mibelixZahl.Turnus) return false;
            // Exact comparison: for example, 2.0 against 2.0000001 makes Check return false.
            if (sKonto != dSkonto) return false;
            if (KontoID != iKontoID) return false;
            if (DateSkonto != dtSkonto) return false;
            return true;
        }

        /// <summary>
        /// Text fields become "" rather than null. Check against a form whose fields are null
        /// therefore returns false after Clear. Erstmals takes datum, Kat and Turnus become 0, and
        /// the last three values are overwritten as in the constructor.
        /// </summary>
        public void Clear(double dSkonto, string datum, int iKontoID, string dtSkonto)
        {
            BLZ = "";
            Name = "";
            Konto = "";
            Betrag = "";
            VWZ = "";
            Notiz = "";
            TextSchl = "";
            Erstmals = datum;
            Faellig = "";
            EndToEndID = "";
            Kat = 0;
            Turnus = 0;
            sKonto = dSkonto;
            KontoID = iKontoID;
            DateSkonto = dtSkonto;
        }
    }

}
