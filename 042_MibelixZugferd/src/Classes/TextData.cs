/*
 * Parses the text pdftotext made from an invoice into string fields, with one line-based parser
 * per program layout. Amounts are converted from German notation to dot decimals. Each field
 * starts empty and stays empty if no line matches. When several lines match, the last one wins.
 */
using System;
using System.Collections.Generic;
using System.Text;

namespace Mibelix.Zugferd.Classes
{
    public class TextData
    {
        public string Rechnungsnummer { get; set; } = "";
        public string Rechnungsdatum { get; set; } = "";
        public string KundenNummer { get; set; } = "";
        public string KundenName { get; set; } = "";
        public string KundenStrasse { get; set; } = "";
        public string KundenPlz { get; set; } = "";
        public string KundenOrt { get; set; } = "";
        public string GesamtbetragBrutto { get; set; } = "";
        public string GesamtbetragNetto { get; set; } = "";
        public string Mwst { get; set; } = "";

        public TextData() { }

        /// <summary>
        /// Reverses the dot-separated parts, so DD.MM.YYYY becomes YYYYMMDD. With fewer than three
        /// parts, including an empty date, the indexing throws.
        /// </summary>
        public string getRechnungsdatumForXml()
        {
            string[] parts = Rechnungsdatum.Split(new char[] { '.' }, StringSplitOptions.RemoveEmptyEntries);
            return parts[2] + parts[1] + parts[0];
        }


        public void fillFromFile(string filename, MyEnums.eProgram program)
        {
            // eNone matches neither branch and leaves every field empty.
            if (program == MyEnums.eProgram.eGdi)
            {
                fillFromFileGDI(filename);
            }else if (program == MyEnums.eProgram.eBanco)
            {
                fillFromFileBanco(filename);
            }
        }
        private void fillFromFileGDI(string filename)
        {
            List<string> asLinesAddress = new List<string>();
            string[] asLines = System.IO.File.ReadAllLines(filename);

            bool isEinleger = false;

            for (int i = 0; i < asLines.Length; i++)
            {
                var line = asLines[i].Trim();


                if (line.IndexOf("Kundennr") > -1)
                {
                    isEinleger = true;
                }

                // Collection starts at the line containing Kundennr, that line included, and stops
                // at R E C H N U N G. A line holding a run of 22 spaces contributes only its left
                // column.
                if (isEinleger)
                {
                    if (line.IndexOf("                      ") > -1)
                    {
                        var sFields = line.Split(new string[] { "                      " }, StringSplitOptions.RemoveEmptyEntries);
                        string temp = sFields[0].Trim();
                        asLinesAddress.Add(temp);
                    }

                    if (line.IndexOf("R E C H N U N G") > -1)
                    {
                        break;
                    }

                }




            }

            // The first address line is the name and the second-to-last is the street. The last
            // line's first token is the postal code and the remaining tokens are rejoined as the
            // town, so "12345 Bad Musterstadt" gives 12345 and "Bad Musterstadt".
            if (asLinesAddress.Count >= 3)
            {
                KundenName = asLinesAddress[0];
                var orteLine = asLinesAddress[asLinesAddress.Count - 1];
                string[] plzOrte = orteLine.Split(new char[] { ' ' }, StringSplitOptions.RemoveEmptyEntries);
                KundenPlz = plzOrte[0].Trim();

                for (int i = 1; i < plzOrte.Length; i++)
                {
                    KundenOrt += plzOrte[i].Trim() + " ";
                }
                KundenOrt = KundenOrt.Trim();
                KundenStrasse = asLinesAddress[asLinesAddress.Count - 2];
            }
            for (int i = 0; i < asLines.Length; i++)
            {
                var line = asLines[i].Trim();
                string[] fields = null;
                if (line.IndexOf("Endbetrag") > -1)
                {
                    // The gross total is the third double-space field. The € is blanked, thousands
                    // dots are removed and the comma becomes the decimal point, so "1.234,56 €"
                    // gives 1234.56.
                    fields = line.Trim().Split(new string[] { "  " }, StringSplitOptions.RemoveEmptyEntries);
                    fields[2] = fields[2].Replace('€', ' ');
                    GesamtbetragBrutto = fields[2].Trim();
                    GesamtbetragBrutto = GesamtbetragBrutto.Replace(".", "");
                    GesamtbetragBrutto = GesamtbetragBrutto.Replace(",", ".");
                }
                if (line.IndexOf("R E C H N U N G") > -1)
                {
                    // The invoice number is the second dot-separated piece of that line.
                    fields = line.Split(new string[] { "." }, StringSplitOptions.RemoveEmptyEntries);
                    Rechnungsnummer = fields[1].Trim();
                }
                if (line.IndexOf("Kundennr") > -1)
                {
                    fields = line.Split(new string[] { ":" }, StringSplitOptions.RemoveEmptyEntries);
                    KundenNummer = fields[1].Trim();
                }
                if (line.IndexOf("Datum") > -1)
                {
                    // Any line containing Datum matches, so the last one sets the date; the value
                    // is its second colon-separated piece.
                    Rechnungsdatum = line.Split(new char[] { ':' }, StringSplitOptions.RemoveEmptyEntries)[1].Trim();
                }
                if (line.IndexOf("Verkaufsbedingungen") > -1)
                {
                    // The tax value is the third whitespace token, converted like the amounts.
                    Mwst = line.Split(new char[] { ' ' }, StringSplitOptions.RemoveEmptyEntries)[2].Trim();
                    Mwst = Mwst.Replace(".", "");
                    Mwst = Mwst.Replace(",", ".");
                }
                if (line.IndexOf("Netto-Gesamt") > -1)
                {
                    var fields2 = line.Split(new char[] { ' ' }, StringSplitOptions.RemoveEmptyEntries);
                    // The net total is the second-to-last token, so the last token is skipped.
                    GesamtbetragNetto = fields2[fields2.Length - 2].Trim();
                    GesamtbetragNetto = GesamtbetragNetto.Replace(".", "");
                    GesamtbetragNetto = GesamtbetragNetto.Replace(",", ".");
                }
            }
        }

        private void fillFromFileBanco(string filename)
        {
            List<string> asLinesAddress = new List<string>(); ;
            string[] asLines = System.IO.File.ReadAllLines(filename,Encoding.UTF8);

            // Address lines are the non-empty lines before the first line containing Rechnung.
            for (int i = 0; i < asLines.Length; i++)
            {
                var line = asLines[i].Trim();
                if (line.IndexOf("Rechnung") > -1)
                {
                    break;
                }
                if(!string.IsNullOrEmpty(line))asLinesAddress.Add(line);


            }

            if (asLinesAddress.Count > 0) {
                KundenName = asLinesAddress[0];
            }
            if (asLinesAddress.Count > 2)
            {
                KundenStrasse = asLinesAddress[asLinesAddress.Count - 2];
                 var orteLine = asLinesAddress[asLinesAddress.Count - 1];
                string[] plzOrte = orteLine.Split(new char[] { ' ' }, StringSplitOptions.RemoveEmptyEntries);
                // A lone token counts as the postal code if it parses as a positive integer,
                // otherwise as the town. So "12345" sets KundenPlz and "Musterstadt" sets
                // KundenOrt.
                if(plzOrte.Length < 2)
                {
                    int test = 0;
                    int.TryParse(plzOrte[0], out test);
                    if (test > 0)
                    {
                        KundenPlz = plzOrte[0];
                    }
                    else { 

                        KundenOrt = plzOrte[0];
                    }
                    
                }
                else { 
                    KundenPlz = plzOrte[0].Trim();
                    for (int i = 1; i < plzOrte.Length; i++)
                    {
                        KundenOrt += plzOrte[i].Trim() + " ";
                    }
                    KundenOrt = KundenOrt.Trim();
                }
               
            }
            for (int i = 0; i < asLines.Length; i++)
            {
                var line = asLines[i].Trim();
                string[] fields = null;
                if (line.StartsWith ("Rechnung"))
                {
                    // The date is found by cutting the line at runs of seven spaces and taking the
                    // second space token of the second piece.
                    fields = line.Trim().Split(new string[] { "       " }, StringSplitOptions.RemoveEmptyEntries);
                    fields = fields[1].Split(new string[] { " " }, StringSplitOptions.RemoveEmptyEntries);
                    Rechnungsdatum = fields[1].Trim();
                }
                if (line.IndexOf("BruttoGesamt") > -1)
                {
                    // Gross and net totals take the third space token and MwSt takes the fifth,
                    // each converted like the GDI amounts.
                    fields = line.Trim().Split(new string[] { " " }, StringSplitOptions.RemoveEmptyEntries);
                    
                    GesamtbetragBrutto = fields[2].Trim();
                    GesamtbetragBrutto = GesamtbetragBrutto.Replace(".", "");
                    GesamtbetragBrutto = GesamtbetragBrutto.Replace(",", ".");
                }
                if (line.IndexOf("NettoGesamt") > -1)
                {
                    fields = line.Trim().Split(new string[] { " " }, StringSplitOptions.RemoveEmptyEntries);

                    GesamtbetragNetto = fields[2].Trim();
                    GesamtbetragNetto = GesamtbetragNetto.Replace(".", "");
                    GesamtbetragNetto = GesamtbetragNetto.Replace(",", ".");
                }
                if (line.IndexOf("MwSt")>-1)
                {
                    fields = line.Trim().Split(new string[] { " " },StringSplitOptions.RemoveEmptyEntries);
                    Mwst = fields[4].Trim();
                    Mwst = Mwst.Replace(".", "");
                    Mwst = Mwst.Replace(",", ".");
                }
             }

            // The number is built from the item block. At a Pos line, the second four-space column
            // two lines down is taken and those lines are skipped. Every later non-empty line is
            // appended with a space until NettoGesamt. A later Pos line restarts the text, and
            // with no Pos line the number stays empty.
            string test_temp = "";
            bool isPos = false;
            for (int i = 0; i < asLines.Length; i++)
            {
                
                if (asLines[i ].Trim().StartsWith("NettoGesamt")) break;
                
                if (isPos) {
                    if(!string.IsNullOrEmpty(asLines[i].Trim()))
                        test_temp += " " + asLines[i].Trim();
                }

                if (asLines[i ].Trim().StartsWith("Pos"))
                {
                    test_temp = asLines[i + 2].Split(new string[] { "    " }, StringSplitOptions.RemoveEmptyEntries)[1].Trim();
                    isPos = true;
                    i += 2;
                }
             
            }
            Rechnungsnummer = test_temp;
        }

        /// <summary>
        /// Lays out label, tab and value lines for the check dialog in showEndMessage.
        /// </summary>
        public string ToMsgBox()
        {
            string output = "Rechnungsnummer: \t" +  Rechnungsnummer + System.Environment.NewLine;
            output += "Rechnungsdatum: \t" + Rechnungsdatum + System.Environment.NewLine;
            output += "Kundennummer: \t\t" + KundenNummer + System.Environment.NewLine;
            output += "Name: \t\t\t" + KundenName + System.Environment.NewLine;
            output += "Straße: \t\t\t" + KundenStrasse + System.Environment.NewLine;
            output += "Plz: \t\t\t" + KundenPlz + System.Environment.NewLine;
            output += "Ort: \t\t\t" + KundenOrt + System.Environment.NewLine;
            output += "GesamtbetragBrutto: \t\t" + GesamtbetragBrutto + System.Environment.NewLine;
            output += "GesamtbetragNetto: \t\t" + GesamtbetragNetto + System.Environment.NewLine;
            output += "Mwst: \t\t" + Mwst + System.Environment.NewLine;


            return output;
        }

    }
}
