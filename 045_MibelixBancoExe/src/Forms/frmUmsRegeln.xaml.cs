/*
 * Turns an encoded string, which records how rules and stored records changed a transaction, into
 * readable lines in txtRegeln. The constructor passes the string to ParseRegeln. ParseRegeln
 * splits it at '+' into entries and each entry at ':' into fields: a kind, a record ID, an action
 * and a target ID. Depending on the kind, it looks the record up in Regeln, Bestand or
 * OffeneUmsätze through one shared RecordSet and writes one sentence per non-blank entry. The only
 * button closes the dialog.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using Mibelix.Banco.Option;
using Mibelix.Banco.Db;
using Mibelix.Banco.Procs;
using Mibelix.Banco.DockControls;
using Mibelix.Banco.Controls;
using System.Windows.Media.Animation;

namespace Mibelix.Banco.Exe.Forms
{
    /// <summary>
    /// Interaktionslogik für frmUmsRegeln.xaml
    /// </summary>
    public partial class frmUmsRegeln : MibelixFormBase
    {
        /// <summary>
        /// frmUmsRegeln Initialisierung des Dialogs
        /// </summary>
        /// <param name="regeln">Ergebnis der Regelauswertung, mit Einfügezeichen zerlegbar</param>
        public frmUmsRegeln(string regeln)
        {
            InitializeComponent();
            tbUnten.Add("_Ok", "ok");
            ParseRegeln(regeln);
        }
        private void tbUnten_Click(string key)
        {
            Close();
        }

        /// <summary>
        /// For example, "Reg:12:Kat:5" reads rule 12 from Regeln and appends "Kategorie &lt;name of
        /// category 5&gt; zugewiesen über Regel: &lt;rule text&gt;".
        /// </summary>
        private void ParseRegeln(string Regeln)
        {
            string Kann="";
            string[] kommando;
            // A single RecordSet serves every entry, so each branch that opens it closes it again
            // before the next entry is read.
            RecordSet rs = new RecordSet();
            string[] teile;
            int id;
            teile = Regeln.Split('+');
            for (int i = 0; i < teile.Length; i++)
            {
                // Blank pieces are skipped, such as the empty piece after a trailing '+' or
                // between two adjacent '+'.
                if (teile[i].Trim() != "")
                {
                    kommando = teile[i].Split(':');
                    switch (kommando[0])
                    {
                        case "Reg":
                            rs.Open("SELECT * FROM Regeln WHERE ID = " + MibelixProcs.StringToInt(kommando[1]), User.Db);
                            // The rule text is used only when the record set reports state 1 and
                            // has a row; otherwise the sentence says the rule was not found.
                            if(rs.State()== 1 && !rs.EOF)
                            {
                                Kann = clsRegeln.RegelText(rs.GetValue("Regel"));
                            }
                            else
                            {
                                Kann = "Eintrag nicht mehr gefunden, vermutlich gelöscht";
                            }
                            // The fourth field is the target of the action named in the third
                            // field; only "Kat" and "Mrk" use it.
                            id = MibelixProcs.StringToInt(kommando[3]);
                            // "Umb" and "Spl" need no target. An action code not listed here
                            // leaves just the rule text from above.
                            switch (kommando[2])
                            {
                                case "Kat":
                                    Kann = "Kategorie " + User.Kategorien.NameByID(id) + " zugewiesen über Regel: " + Kann;
                                    break;
                                case "Umb":
                                    Kann = "Umbuchung erzeugt über Regel: " + Kann;
                                    break;
                                case "Mrk":
                                    Kann = "Farbe " + BralaLia.Farben.Typ(1).FarbeByRef(id).Name + " zugewiesen über Regel: " + Kann;
                                    break;
                                case "Spl":
                                    Kann = "Splitbuchung erzeugt über Regel: " + Kann;
                                    break;
                            }
                            rs.Close();
                            break;
                        case "Bes":
                            rs.Open("SELECT * FROM Bestand WHERE ID = " + MibelixProcs.StringToInt(kommando[1]), User.Db);
                            if (!rs.EOF)
                            {
                                // Paired codes such as 1 and 8 give the same label. A code not
                                // listed shows its raw value, e.g. Typ 7 gives "Bestand Typ=7".
                                switch(rs.GetLong("Typ"))
                                {
                                    case 1:
                                    case 8:
                                        Kann = "Dauerauftrag";
                                        break;
                                    case 2:
                                    case 9:
                                        Kann = "Terminüberweisung";
                                        break;
                                    case 16:
                                    case 17:
                                        Kann = "Lastschrift";
                                        break;
                                    case 5:
                                        Kann = "SEPA-Lastschrift";
                                        break;
                                    case 4:       
                                        Kann = "SEPA-Terminüberweisung";
                                        break;
                                    case 40:
                                        Kann = "Geplanter Zahlungsausgang";
                                        break;
                                    case 32:
                                        Kann = "Geplanter Zahlungseingang";
                                        break;
                                    case 41:
                                        Kann = "Geplante Lastschrift";
                                        break;
                                    case 48:
                                        Kann = "Legitimierter Empfänger";
                                        break;
                                    default:
                                        Kann = "Bestand Typ=" + rs.GetLong("Typ");
                                        break;
                                }
                                // Betrag, Name and VWZ are appended as stored, without any
                                // formatting.
                                Kann = Kann + " mit Betrag: " + rs.GetValue("Betrag") + " Name: " + rs.GetValue("Name") + " VWZ: " + rs.GetValue("VWZ");
                            }
                            else
                            {
                                Kann = "Eintrag nicht mehr gefunden, vermutlich gelöscht";
                            }
                            id = MibelixProcs.StringToInt(kommando[3]);
                            // Only "Kat" adds a prefix here; any other action leaves the record
                            // description as it is.
                            switch (kommando[2])
                            {
                                case "Kat":
                                    Kann = "Kategorie " + User.Kategorien.NameByID(id) + " zugewiesen über " + Kann;
                                    break;
                            }
                            rs.Close();
                            break;
                        case "Las":
                            // This kind opens no record and ignores any further fields.
                            Kann = "Lastschrift markiert";
                            break;
                        case "Off":
                            Kann = "offenen Umsatz ";
                            rs.Open("SELECT * FROM OffeneUmsätze WHERE ID = " + MibelixProcs.StringToInt(kommando[1]), User.Db);
                            // If the lookup finds no row, the line stays "offenen Umsatz " without
                            // a not-found note, unlike the other kinds.
                            if (rs.State() == 1 && !rs.EOF)
                            {
                                Kann = Kann + " mit Betrag: " + rs.GetValue("Betrag") + " Name: " + rs.GetValue("Name");
                            }
                            id = MibelixProcs.StringToInt(kommando[3]);
                            switch (kommando[2])
                            {
                                case "Kat":
                                    Kann = "Kategorie " + User.Kategorien.NameByID(id) + " zugewiesen über " + Kann;
                                    break;
                            }
                            rs.Close();
                            break;
                    }
                    // Every non-blank entry appends exactly one line, so the text box shows the
                    // entries in the order of the input string.
                    txtRegeln.AppendText(Kann + Environment.NewLine);
                }
            }
            
        }
    }
}
