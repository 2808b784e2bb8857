/*
 * Loads payment text from the clipboard or a PDF into a rich text box. It finds label words such
 * as IBAN, BIC, recipient, purpose, amount and reference, and offers the value after each label as
 * a transfer field. ParseText clears the fields and calls SearchString for every keyword of every
 * list. SearchString uses FindWordInRange to find a whole-word label and the text behind it, an
 * Extract method to cut out the value, then fills the matching control and colours the label and
 * value. GetTextPositionAtOffset maps text offsets back to document positions. mMaxBetrag keeps
 * the largest amount first in its list.
 */
using Mibelix.Banco.Option;
using Mibelix.Banco.Procs;
using Mibelix.Banco.Serialize;
using Mibelix.Banco.Sepa;
using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Media;

namespace Mibelix.Banco.WpfControls
{
    /// <summary>
    /// Interaktionslogik für MibelixEPay.xaml
    /// </summary>
    public partial class MibelixEPay : Window
    {
        /// <summary>
        /// Selects which Extract method SearchString uses for a found label and, through
        /// IsEndOfWord, which characters end a value; Vwz is the only type for which ':' and '?' do
        /// not end a word.
        /// </summary>
        private enum eTyp
        {
            Betrag = 1,
            Bic = 2,
            Iban = 3,
            Name = 4,
            Vwz = 5,
            Ref = 6
        };
        /// <summary>
        /// Set to true only by the OK button; closing through Cancel or the window frame leaves it
        /// false.
        /// </summary>
        public bool Result{ get; set;}
        /// <summary>
        /// Largest amount accepted so far in the current parse; ParseText resets it to 0 so
        /// AddBetrag can decide again which amount goes to the top of the list.
        /// </summary>
        private double mMaxBetrag = 0;

        // Mögliche Namen in der Sepa
        private static string[] sSearchIBAN   = new string[] { "IBAN", "IBAN-NR" };
        /// <summary>
        /// The search is case-insensitive and whole-word, so "BIC" also matches inside "BIC-CODE:
        /// ..." because '-' counts as a word boundary; duplicate values from both labels are
        /// dropped by the combo box check in SearchString.
        /// </summary>
        private static string[] sSearchBIC    = new string[] { "BIC-CODE", "BIC", "SWIFT" };
        /// <summary>
        /// Both spellings with and without umlaut are listed, because the case-insensitive search
        /// compares characters and an umlaut does not match its two-letter spelling.
        /// </summary>
        private static string[] sSearchEmpf   = new string[] { "INHABER", "KONTOINHABER", "NAME", "EMPFÄNGER", "EMPFAENGER", "ZAHLUNGSEMPFÄNGER", "ZAHLUNGSEMPFAENGER" };
        /// <summary>
        /// Every match of any of these labels is appended as its own line to the purpose text box,
        /// not to a combo box, so several numbers can be collected into one purpose text.
        /// </summary>
        private static string[] sSearchVWZ    = new string[] { "VWZ", "VWZ1", "VWZ2", "VWZ3", "VWZ4", "VWZ5", "BETREFF", "VERWENDUNGSZWECK", "KUNDENNUMMER", "RECHNUNGSNUMMER", "KDNR", "RECHNUNGSNR", "RENR", "RE-NR", "KD-NR", "ARTIKELNUMMER", "AUFTRAGSNUMMER", "BESTELLNUMMER" };
        /// <summary>
        /// Amounts are the only values kept with duplicates; AddBetrag orders them so the largest
        /// accepted amount becomes the preselected entry.
        /// </summary>
        private static string[] sSearchBetrag = new string[] { "BETRAG", "TOTAL", "GESAMTBETRAG", "ENDSUMME", "SUMME", "GESAMTSUMME", "GESAMTPREIS", "PREIS", "BRUTTO", "ANZAHLUNGSBETRAG", "GESAMT" };
        /// <summary>
        /// "REF" does not match inside "REFERENZ", because the character after a match must be a
        /// boundary as tested by IsEndOfWordWithSpace.
        /// </summary>
        private static string[] sSearchRef    = new string[] { "REFERENZ", "ENDTOENDID", "REF" };

        /// <summary>
        /// FILL_COLOR_WORD marks every found label; the other colours mark extracted values and are
        /// also put on the matching labels in Window_Loaded, so the labels act as a legend for the
        /// highlights.
        /// </summary>
        private static Color FILL_COLOR_WORD  = Color.FromArgb(255, 215, 215, 215);
        private static Color FILL_COLOR_EMPF  = Color.FromArgb(255, 246, 143, 024);
        private static Color FILL_COLOR_IBAN  = Color.FromArgb(255, 255, 186, 082);
        private static Color FILL_COLOR_BIC   = Color.FromArgb(255, 254, 213, 146);
        private static Color FILL_COLOR_BET   = Color.FromArgb(255, 006, 180, 200);
        private static Color FILL_COLOR_VWZ   = Color.FromArgb(255, 132, 223, 239);
        private static Color FILL_COLOR_REF   = Color.FromArgb(255, 224, 255, 255);

        public MibelixEPay()
        {
            InitializeComponent();
        }
        /// <summary>
        /// Von der der zwischenablage
        /// </summary>
        public bool ScanAutoEPay()
        {
            // Text aus der Zwischenablage laden
            rtbText.Document.Blocks.Clear();
            // Replaces the whole document with the clipboard text and parses it; the result is
            // true only when at least one amount and one IBAN were found, since a filled combo box
            // always gets index 0 selected.
            rtbText.Document.Blocks.Add(new Paragraph(new Run(Clipboard.GetText())));
            // Parse Text
            ParseText();
            // click ok oder cancel
            if (cboBetrag.SelectedIndex >= 0 && cboIBAN.SelectedIndex >= 0) return true;
            return false;
        }
        /// <summary>
        /// Appends the clipboard text as a new paragraph and parses the whole document again, so
        /// values from the old and the new text are collected together.
        /// </summary>
        private void btnAdd_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                rtbText.Document.Blocks.Add(new Paragraph(new Run(Clipboard.GetText())));
                ParseText();
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
        }
        /// <summary>
        /// Same as btnAdd_Click, but the document is cleared first, so only the new clipboard text
        /// is parsed.
        /// </summary>
        private void btnReplace_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                rtbText.Document.Blocks.Clear();
                rtbText.Document.Blocks.Add(new Paragraph(new Run(Clipboard.GetText())));
                ParseText();
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
        }
        /// <summary>
        /// All target controls and mMaxBetrag are reset first, so parsing the document again after
        /// text was added does not double entries. The lists run in a fixed order, and a later
        /// search can paint over a highlight set by an earlier one where ranges overlap. Any
        /// exception is shown in a message box and the remaining lists are skipped.
        /// </summary>
        private void ParseText()
        {
            try
            {
                int n = 0;
                mMaxBetrag = 0;
                // zuerst vorhandene löschen
                cboEmpf.Items.Clear();
                // Combo boxes are cleared but their typed Text is not set here, so text entered
                // through the context menu can remain visible.
                cboIBAN.Items.Clear();
                cboBIC.Items.Clear();
                cboBetrag.Items.Clear();
                txtVWZ.Text = "";
                cboRef.Items.Clear();
                //sSearchIBAN
                for (n = 0; n < sSearchIBAN.Length; n++)
                {
                    // Each keyword is searched separately over the whole document, so a line with
                    // "IBAN-NR" is found both by "IBAN-NR" and by "IBAN".
                    SearchString(sSearchIBAN[n], cboIBAN, FILL_COLOR_IBAN, eTyp.Iban);
                }
                //sSearchBIC
                for (n = 0; n < sSearchBIC.Length; n++)
                {
                    SearchString(sSearchBIC[n], cboBIC, FILL_COLOR_BIC, eTyp.Bic);
                }
                //sSearchEmpf
                for (n = 0; n < sSearchEmpf.Length; n++)
                {
                    SearchString(sSearchEmpf[n], cboEmpf, FILL_COLOR_EMPF, eTyp.Name);
                }
                //sSearchVWZ
                for (n = 0; n < sSearchVWZ.Length; n++)
                {
                    SearchString(sSearchVWZ[n], txtVWZ, FILL_COLOR_VWZ, eTyp.Vwz);
                }
                //sSearchBetrag
                for (n = 0; n < sSearchBetrag.Length; n++)
                {
                    // Amount labels are searched last among the combo box fields so that
                    // mMaxBetrag reflects all amount labels before the reference search, which
                    // does not use it.
                    SearchString(sSearchBetrag[n], cboBetrag, FILL_COLOR_BET, eTyp.Betrag);
                }
                // Betrag
                SearchBetrag();
                //sSearchRef
                for (n = 0; n < sSearchRef.Length; n++)
                {
                    SearchString(sSearchRef[n], cboRef, FILL_COLOR_REF, eTyp.Ref);
                }
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.ToString(), "ParseText");
            }
        }
        /// <summary>
        /// objFeld is either a ComboBox or, in every other case, the purpose text box; the else
        /// branch writes to txtVWZ directly, so objFeld only decides between those two.
        /// </summary>
        private void SearchString(string sFeld, object objFeld, Color selColor, eTyp typ)
        {
            try
            {
                string sName = "";
                string sVal = "";
                int iStart;
                int pos = 0;
                string foundFeld;
                SolidColorBrush selectionBrush = null;
                TextRange wordRange = new TextRange(rtbText.Document.ContentStart, rtbText.Document.ContentEnd);
                // pos is a plain-text offset into wordRange.Text. FindWordInRange advances it to
                // just behind the label, and the value's own start is added below, so each loop
                // pass searches again behind the last found value.
                TextRange result = FindWordInRange(wordRange, sFeld, ref pos, out foundFeld);
                while (result != null)
                {
                    iStart = 0;
                    sName = result.Text;
                    // result holds only the text after the label, up to 50 characters, so each
                    // Extract method works on a short tail, and its Start is relative to that
                    // tail.
                    if (typ == eTyp.Betrag)
                    {
                        sVal = ExtractBetragFromText(sName, out iStart);
                    }
                    else
                    {
                        if(typ == eTyp.Iban)                        sVal = ExtractIBANFromText(sName, out iStart);
                        else if (typ == eTyp.Bic)                   sVal = ExtractBicFromText(sName, out iStart);
                        else                                        sVal = ExtractStringFromText(sName, out iStart, typ);
                    }
                    // An empty value means the Extract method rejected the tail; pos then stays
                    // behind the label and the search continues from there without highlighting
                    // anything.
                    if (sVal != "")
                    {
                        // New combo entries are added at the end, but SelectedIndex is set to 0
                        // each time, so the first value found stays selected; amounts go through
                        // AddBetrag instead.
                        if (objFeld is ComboBox)
                        {
                            ComboBox cbo = objFeld as ComboBox;
                            if (typ == eTyp.Betrag)
                                AddBetrag(cbo, sVal);
                            else
                            {
                                // Values that are already in the list are skipped, which drops
                                // duplicates found through overlapping labels such as "IBAN" and
                                // "IBAN-NR".
                                if (!cbo.Items.Contains(sVal))
                                {
                                    cbo.Items.Add(sVal);
                                    cbo.SelectedIndex = 0;
                                }
                            }
                        }
                        else if(sVal.Length > 2)
                        {
                            // Purpose values of up to two characters are ignored, and a value
                            // already contained anywhere in the purpose text is not appended
                            // again.
                            if (!txtVWZ.Text.Contains(sVal))
                            {
                                if (txtVWZ.Text.Length > 0)
                                    txtVWZ.AppendText("\r\n");
                                // For these three labels, the label text as written in the
                                // document is put in front of the value, for example
                                // "Rechnungsnummer: 4711", so the purpose keeps its meaning.
                                if(sFeld == "KUNDENNUMMER" ||
                                    sFeld == "AUFTRAGSNUMMER" ||
                                    sFeld == "RECHNUNGSNUMMER")
                                    txtVWZ.AppendText(foundFeld + ": ");
                                txtVWZ.AppendText(sVal);
                            }
                        }
                        // nächste startposition ermitteln
                        pos += iStart;
                        // Example: the label ends so that pos is 120 and the value starts 2
                        // characters into the tail, so pos becomes 122 and the value is coloured
                        // from offset 122 to 122 + length + 1.
                        TextPointer startPointer = GetTextPositionAtOffset(wordRange.Start, pos);
                        // One extra character is included in the coloured range behind the value.
                        TextPointer endPointer = GetTextPositionAtOffset(wordRange.Start, pos + sVal.Length + 1);
                        TextRange selectionRange = new TextRange(startPointer, endPointer);
                        selectionBrush = new SolidColorBrush(selColor);
                        if (selectionBrush != null)
                            selectionRange.ApplyPropertyValue(TextElement.BackgroundProperty, selectionBrush);
                    }
                    // The next search starts at the value's start offset, so the same label word
                    // cannot be found twice; the loop ends when FindWordInRange returns null.
                    result = FindWordInRange(wordRange, sFeld, ref pos, out foundFeld);
                }
            }
            catch (Exception ex)
            {
                MessageBox.Show("Feld=" + sFeld + "\nFehler:\n" + ex.ToString(), "SearchString");
            }
        }

        /// <summary>
        /// Collects the first run of digits with ',' or '.' inside it; a separator before the first
        /// digit is ignored. Start is the index of the first digit, or -1 if none is kept.
        /// </summary>
        private string ExtractBetragFromText(string sInhalt, out int Start)
        {
            string sVal = "";
            Start = -1;
            bool bHasDecimal = false;
            for(int n = 0; n < sInhalt.Length; n++)
            {
                switch(sInhalt[n])
                {
                    case '0':
                    case '1':
                    case '2':
                    case '3':
                    case '4':
                    case '5':
                    case '6':
                    case '7':
                    case '8':
                    case '9': 
                        // The first digit fixes Start; later digits and separators are appended
                        // until another character is reached.
                        if (Start < 0)
                            Start = n;
                        sVal += sInhalt[n]; 
                        break;
                    // Example: ": 1.234,56 EUR" gives Start 2 and "1.234,56" with a decimal flag;
                    // the space after it ends the scan.
                    case ',':
                    case '.':
                        if (Start >= 0)
                        {
                            sVal += sInhalt[n];
                            bHasDecimal = true;
                        }
                        break;
                    default:
                        // A run of only one character is discarded and the scan goes on, so "Nr 5
                        // Betrag 120" skips the "5" and continues with "120".
                        if (Start > -1)
                        {
                            // Setting n to the length ends the for loop after this pass and keeps
                            // the collected value.
                            if (sVal.Length > 1)
                            {
                                n = sInhalt.Length;
                            }
                            else
                            {
                                Start = -1;
                                sVal = "";
                            }
                        }
                        break;
                }
            }
            // A number with a separator is accepted if it starts within the first 20 characters of
            // the tail, a whole number only within the first 5. "Betrag 120 EUR" therefore gives
            // nothing, because "120" starts at index 7 and has no separator.
            if (Start >= 0 &&  Start < 20 && bHasDecimal)
            {
                return sVal;
            }
            else if (Start >= 0 && Start < 5)
                return sVal;
            return "";
        }
        /// <summary>
        /// Cuts a single value out of a label tail: it starts at the first character between '0'
        /// and 'z' other than ':', and ends at the first end-of-word character as defined by
        /// IsEndOfWord for typ. Spaces do not end a value, so names with several words stay
        /// together up to the line break.
        /// </summary>
        private string ExtractStringFromText(string sInhalt, out int Start, eTyp typ)
        {
            string sText = "";
            Start = -1;
            int iEnde = -1;
            for (int n = 0; n < sInhalt.Length; n++)
            {
                if (Start == -1)
                {
                    // The range '0' to 'z' also includes some punctuation such as ';', '?', '@'
                    // and '_', so a value can start with one of those; spaces, ':' and line breaks
                    // before the value are skipped.
                    if (sInhalt[n] >= '0' && sInhalt[n] <= 'z' && sInhalt[n] != ':')
                    {
                        Start = n;
                    }
                }
                else
                {
                    if (IsEndOfWord(sInhalt[n], typ))
                    {
                        // A single '.' or '-' inside a value is kept, so "Müller-Lüdenscheid" or
                        // "Nr.4711" stay whole. It ends the value only when the next character
                        // also ends a word or it is the last character, as in "Nr. " or a final
                        // ".".
                        if(sInhalt[n] == '.' || sInhalt[n] == '-')
                        {   // Prüfen ob nächstes Zeichen auch Trennzeichen ist
                            if (n < sInhalt.Length - 1)
                            {   // es ist nicht das letzte Zeichen
                                if (IsEndOfWord(sInhalt[n + 1], typ))
                                {   // nächste zeichen ist endezeichen
                                    iEnde = n;
                                    break;
                                }
                            }
                            else
                            {
                                iEnde = n;
                                break;
                            }
                        }
                        else
                        {
                            iEnde = n;
                            break;
                        }
                    }
                }
            }
            // When no end character was found, the whole tail is taken only if it is 17 to 49
            // characters long; shorter tails without an end yield an empty string.
            if (Start > -1 && iEnde == -1 && sInhalt.Length > 16 && sInhalt.Length < 50)
                iEnde = sInhalt.Length;
            // The end must lie before index 50, which also rejects results that would reach past a
            // full tail as cut by FindWordInRange.
            if (iEnde > -1 && iEnde < 50)
                sText = sInhalt.Substring(Start, iEnde - Start);
            return sText;
        }

        /// <summary>
        /// A BIC starts at the first pair of upper-case letters and ends at the next character for
        /// which IsEndOfWordWithSpace is true, such as a space, punctuation or a line break.
        /// </summary>
        private string ExtractBicFromText(string sInhalt, out int Start)
        {
            string sText = "";
            Start = -1;
            int iEnde = -1;
            for (int n = 0; n < sInhalt.Length; n++)
            {
                if (Start == -1)
                {
                    // Two upper-case letters in a row are needed to start, so single capitals such
                    // as the "B" in "Bank" are passed over, while lower-case letters after the
                    // start still count as part of the token.
                    if (sInhalt[n] >= 'A' && sInhalt[n] <= 'Z' && n + 1 < sInhalt.Length && sInhalt[n+1] >= 'A' && sInhalt[n+1] <= 'Z')
                    {
                        Start = n;
                    }
                }
                else
                {
                    // Example: "COBADEFFXXX\r\n" starts at 0 and ends at '\r' with index 11,
                    // giving an 11-character value.
                    if (IsEndOfWordWithSpace(sInhalt[n]))
                    {
                        iEnde = n;
                        break;
                    }
                }
            }
            // A tail without any end character is taken whole only if it is 8 to 11 characters
            // long.
            if (Start > -1 && iEnde == -1 && sInhalt.Length > 7 && sInhalt.Length < 12)
                iEnde = sInhalt.Length;
            // Only the two BIC lengths 8 and 11 are returned; any other token length gives an
            // empty string.
            if (iEnde - Start == 8 || iEnde - Start == 11)
                sText = sInhalt.Substring(Start, iEnde - Start);
            return sText;
        }
        /// <summary>
        /// An IBAN starts at the first pair of upper-case letters. Because a space is not an end
        /// character for IsEndOfWord, grouped IBANs such as "DE89 3704 ..." are read across their
        /// spaces until an end character or a space where the text so far passes SepaCheck.IsIBAN.
        /// </summary>
        private string ExtractIBANFromText(string sInhalt, out int Start)
        {
            string sText = "";
            Start = -1;
            int iEnde = -1;
            // The loop stops one character early because the start test reads the character at n +
            // 1.
            for (int n = 0; n < sInhalt.Length - 1; n++)
            {
                if (Start == -1)
                {
                    if (sInhalt[n] >= 'A' && sInhalt[n] <= 'Z' && sInhalt[n + 1] >= 'A' && sInhalt[n + 1] <= 'Z')
                    {
                        Start = n;
                    }
                }
                else
                {
                    // Example: " DE89 3704 0044 0532 0130 00\r\nBIC" starts at 1; if no earlier
                    // space passes the check, '\r' at index 28 ends it, and the spaces are kept in
                    // the returned value.
                    if (IsEndOfWord(sInhalt[n], eTyp.Iban))
                    {
                        iEnde = n;
                        break;
                    }
                    else if(sInhalt[n] == ' ' && n > Start + 16)
                    {
                        // From 17 characters after the start, the text up to each space is checked
                        // with its spaces removed, so a following word on the same line is not
                        // taken into the IBAN.
                        string tst = sInhalt.Substring(Start, n - Start).Replace(" ", "");
                        if(SepaCheck.IsIBAN(tst, true))
                        {
                            iEnde = n;
                            break;
                        }
                    }
                }
            }
            // A tail without an end character is taken whole only if it is 17 to 34 characters
            // long.
            if (Start > -1 && iEnde == -1 && sInhalt.Length > 16 && sInhalt.Length < 35)
                iEnde = sInhalt.Length;
            // The test is on the end index within the tail, not on the length, so the value must
            // end between index 11 and 34 of the tail.
            if (iEnde >  10 && iEnde < 35)
                sText = sInhalt.Substring(Start, iEnde - Start);
            return sText;
        }

        private void SearchBetrag()
        {
            int idx = -1;
            string txt = new TextRange(rtbText.Document.ContentStart, rtbText.Document.ContentEnd).Text;
            txt = txt.Replace('.', ',');
            idx = txt.IndexOf(',');
            if (idx > 0)
            {

            }
        }
        /// <summary>
        /// Changes a value using only '.' to use ',' before conversion, so "12.50" becomes "12,50",
        /// while "1.234,56" is passed on as it is. The converted value must be above 0 and below
        /// 1,000,000.
        /// </summary>
        private void AddBetrag(ComboBox cbo, string Betrag)
        {
            if (!Betrag.Contains(',') && Betrag.Contains('.'))
            {
                Betrag = Betrag.Replace('.', ',');
            }
            double d = MibelixProcs.BetragWert(Betrag);
            if(d > 0 && d < 1000000)
            {
                // Only a new maximum is inserted at the top, so index 0 always holds the largest
                // accepted amount. Example: 10,00 then 25,50 then 5,00 gives the list 25,50,
                // 10,00, 5,00.
                if (d > mMaxBetrag)
                {
                    mMaxBetrag = d;
                    cbo.Items.Insert(0, Betrag);
                }
                else
                {
                    cbo.Items.Add(Betrag);
                }
                // The top entry, the largest amount, is preselected after every accepted amount.
                cbo.SelectedIndex = 0;
            }
        }
        private TextRange _old_FindWordFromPosition(ref TextPointer position, string word)
        {
            string st = "";
            while (position != null)
            {
                if (position.GetPointerContext(LogicalDirection.Forward) == TextPointerContext.Text)
                {
                    st = position.GetTextInRun(LogicalDirection.Forward);
                    int index = st.IndexOf(word, StringComparison.InvariantCultureIgnoreCase);
                    int idx2 = index + word.Length;
                    if (idx2 >= st.Length) idx2 = st.Length - 1;
                    if (index >= 0 && IsEndOfWordWithSpace(st[idx2]))
                    {
                        TextPointer start = position.GetPositionAtOffset(index);
                        TextPointer end = start.GetPositionAtOffset(word.Length);
                        TextRange result = new TextRange(start, end);
                        result.ApplyPropertyValue(TextElement.BackgroundProperty, new SolidColorBrush(FILL_COLOR_WORD));
                        int len = index + word.Length + 1;
                        int end_len = st.Length - len;
                        if (end_len > 40) end_len = 40;
                        TextPointer begin = start.GetPositionAtOffset(3);
                        TextPointer end_begin = end.GetPositionAtOffset(end_len);
                        position = begin;
                        return new TextRange(begin, end_begin);
                    }
                }
                position = position.GetNextContextPosition(LogicalDirection.Forward);
            }
            return null;
        }
        /// <summary>
        /// Searches the document's plain text from position, ignoring case, for word as a whole
        /// word. It colours the match gray and returns the text range starting one character behind
        /// it, at most 50 characters long. foundFeld receives the label as written in the document,
        /// and position is moved behind the label; null means no further match.
        /// </summary>
        private TextRange FindWordInRange(TextRange range, string word, ref int position, out string foundFeld)
        {
            foundFeld = "";
            int index;
            do
            {
                // range.Text includes a line break for each paragraph end, which matches how
                // GetTextPositionAtOffset counts, so offsets found here can be turned into
                // document positions.
                index = range.Text.IndexOf(word, position, StringComparison.InvariantCultureIgnoreCase);
                int idx2 = index + word.Length;
                // The index after the match is clamped to the last character; a label at the very
                // end of the text is then tested on its own last letter, which is not a boundary,
                // so it is not returned.
                if (idx2 >= range.Text.Length) idx2 = range.Text.Length - 1;
                if (index >= 0 && IsEndOfWordWithSpace(range.Text[idx2]))
                {
                    // The character before the match must also be a boundary, so "BIC" inside a
                    // longer word such as "XBIC" is not taken.
                    if (index == 0 || IsEndOfWordWithSpace(range.Text[index - 1]))
                    {   // es ist ein wort
                        TextPointer start = GetTextPositionAtOffset(range.Start, index);
                        TextRange result = new TextRange(start, GetTextPositionAtOffset(start, word.Length));
                        // The matched text keeps the document's own casing, for example
                        // "Rechnungsnummer", which SearchString puts in front of the purpose
                        // value.
                        foundFeld = result.Text;
                        result.ApplyPropertyValue(TextElement.BackgroundProperty, new SolidColorBrush(FILL_COLOR_WORD));
                        // neue position ermitteln
                        int len = index + word.Length + 1;
                        // The returned tail skips the one character right after the label, usually
                        // ':' or a space. Its length is limited to 50, or to the rest of the text
                        // if that is shorter.
                        int end_len = range.Text.Length - len;
                        if (end_len > 50) end_len = 50;
                        TextPointer begin = GetTextPositionAtOffset(range.Start, len);
                        TextRange r2 = new TextRange(begin, GetTextPositionAtOffset(begin, end_len));
                        // position is set to the start of the tail, which SearchString uses as the
                        // base for the value's offset.
                        position = len;
                        return r2;
                    }
                }
                // After a match that is not a whole word, the search continues behind it, and it
                // stops once fewer characters remain than the word needs.
                if (index >= 0) position = idx2;
            } while (index >= 0 && position < range.Text.Length - word.Length);

            return null;
        }
        /// <summary>
        /// Walks forward run by run and counts text characters plus a line break at each paragraph
        /// end, as TextRange.Text does, so an offset into the document
        /// text lands at the right place across element boundaries. If the count runs past the end,
        /// the last position is returned instead of null.
        /// </summary>
        private TextPointer GetTextPositionAtOffset(TextPointer position, int characterCount)
        {
            while (position != null)
            {
                // Text runs are counted by their length; if the offset falls inside this run, the
                // pointer is placed there directly.
                if (position.GetPointerContext(LogicalDirection.Forward) == TextPointerContext.Text)
                {
                    int count = position.GetTextRunLength(LogicalDirection.Forward);
                    if (characterCount <= count)
                    {
                        return position.GetPositionAtOffset(characterCount);
                    }
                    characterCount -= count;
                }
                else if (position.GetPointerContext(LogicalDirection.Forward) == TextPointerContext.ElementEnd &&
                    position.GetAdjacentElement(LogicalDirection.Forward) is Paragraph)
                {
                    // A paragraph end counts as the two characters of a line break; an offset that
                    // points into it returns the position before the paragraph end.
                    if (characterCount < "\r\n".Length)
                        return position;
                    characterCount -= "\r\n".Length;
                }

                TextPointer nextContextPosition = position.GetNextContextPosition(LogicalDirection.Forward);
                // At the document end, the last position is returned, so offsets past the end
                // still give a usable pointer.
                if (nextContextPosition == null)
                    return position;

                position = nextContextPosition;
            }
            return position;
        }
        private bool IsEndOfWord(char c, eTyp typ)
        {
            // Control characters such as line breaks and all characters above 'z' end a word,
            // except German umlauts and 'ß'. Space does not end a word, but '!', '"', '#', '*',
            // '+', ',', '-', '.' and ';' do, and ':' and '?' do too unless typ is Vwz.
            bool res = false;
            // Umlaute überspringen
            if ((c < ' ' || c > 'z') && c != 'ß' && c != 'Ä' && c != 'Ö' && c != 'Ü' && c != 'ä' && c != 'ö' && c != 'ü')
                res = true;
            else if (c > ' ' && c < '$' || c > ')' && c < '/')
                res = true;
            else if (c == ';')
                res = true;
            else if (typ != eTyp.Vwz && 
                    (c == ':' || c == '?')
                    ) 
                res = true;
            return res;
        }
        /// <summary>
        /// Unlike IsEndOfWord, a space and every other character below '0' count as a boundary, as
        /// do ':' through '?'. Letters, digits, umlauts, 'ß', '@' and the characters between 'Z'
        /// and 'a' do not.
        /// </summary>
        private bool IsEndOfWordWithSpace(char c)
        {
            bool res = false;
            // The && binds tighter than ||, so the umlaut exceptions apply only to characters
            // above 'z'.
            if (c < '0' ||
                c > 'z' && c != 'Ä' && c != 'Ö' && c != 'Ü' && c != 'ß' && c != 'ä' && c != 'ö' && c != 'ü'
                )
                res = true;
            else if (c > '9' && c < '@')
                res = true;
            return res;
        }

        /// <summary>
        /// Marks the dialog as accepted before closing; the caller reads the chosen values from the
        /// controls.
        /// </summary>
        private void btnOK_Click(object sender, RoutedEventArgs e)
        {
            Result = true;
            Close();
        }
        /// <summary>
        /// Closes without setting Result, so it stays false.
        /// </summary>
        private void btnCancel_Click(object sender, RoutedEventArgs e)
        {
            Close();
        }

        /// <summary>
        /// The value labels get the same colours as their highlights in the document, so the user
        /// can match each highlight to its field. The document is then filled from the clipboard
        /// and parsed, as in btnReplace_Click.
        /// </summary>
        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            try
            {
                this.Background = BralaLia.Serializer.Colors.Farben.GetColor(BanCoColors.eColors.PaneBackgroundColor);
                lblBetrag.Background = new SolidColorBrush(FILL_COLOR_BET);
                lblBIC.Background = new SolidColorBrush(FILL_COLOR_BIC);
                lblEmpf.Background = new SolidColorBrush(FILL_COLOR_EMPF);
                lblIBAN.Background = new SolidColorBrush(FILL_COLOR_IBAN);
                lblVWZ.Background = new SolidColorBrush(FILL_COLOR_VWZ);
                lblRef.Background = new SolidColorBrush(FILL_COLOR_REF);

                rtbText.Document.Blocks.Clear();
                rtbText.Document.Blocks.Add(new Paragraph(new Run(Clipboard.GetText())));
                ParseText();
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.ToString(), "Window_Loaded");
            }
        }

        /// <summary>
        /// Sets the editable text of the recipient combo box to the current selection in the
        /// document, without adding it to the list.
        /// </summary>
        private void mnuName_Click(object sender, RoutedEventArgs e)
        {
            cboEmpf.Text = rtbText.Selection.Text;
        }

        private void mnuVwz_Click(object sender, RoutedEventArgs e)
        {
            // Appends the selection directly to the purpose text, without the line break that
            // SearchString puts between entries.
            txtVWZ.AppendText(rtbText.Selection.Text);
        }

        private void mnuBetrag_Click(object sender, RoutedEventArgs e)
        {
            cboBetrag.Text = rtbText.Selection.Text;
        }

        private void mnuBic_Click(object sender, RoutedEventArgs e)
        {
            cboBIC.Text = rtbText.Selection.Text;
        }

        private void mnuIban_Click(object sender, RoutedEventArgs e)
        {
            cboIBAN.Text = rtbText.Selection.Text;
        }
        /// <summary>
        /// Appends the text read from a PDF as a new paragraph and parses the whole document again.
        /// An empty result from a cancelled dialog or a read error leaves the document unchanged.
        /// </summary>
        private void btnPdfAdd_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                string sText = PdfRead();
                if(!string.IsNullOrEmpty(sText))
                {
                    rtbText.Document.Blocks.Add(new Paragraph(new Run(sText)));
                    ParseText();
                }
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
        }

        /// <summary>
        /// Like btnPdfAdd_Click, but the document is cleared first. Clearing happens only after the
        /// PDF text was read, so a cancelled dialog keeps the old text.
        /// </summary>
        private void btnPdfReplace_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                string sText = PdfRead();
                if (!string.IsNullOrEmpty(sText))
                {
                    rtbText.Document.Blocks.Clear();
                    rtbText.Document.Blocks.Add(new Paragraph(new Run(sText)));
                    ParseText();
                }
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
        }

        /// <summary>
        /// Asks for a file through the open dialog and returns the text from
        /// clsPdfReader.extractPdfFile. Returns an empty string if the dialog is cancelled or an
        /// error is shown.
        /// </summary>
        private string PdfRead()
        {
            try
            {
                Microsoft.Win32.OpenFileDialog dialog = new Microsoft.Win32.OpenFileDialog();
                dialog.DefaultExt = "*.pdf";
                dialog.Filter = "pdf-Dateien|*.pdf|Alle Dateien|*.*";
                // ShowDialog returns a nullable bool, and its Value is true only when a file was
                // chosen.
                if (dialog.ShowDialog().Value)
                {
                    return clsPdfReader.extractPdfFile(dialog.FileName);
                }
                return "";
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message, "PDF Read");
                return "";
            }
        }

        private void RtbText_SelectionChanged(object sender, RoutedEventArgs e)
        {

        }

        /// <summary>
        /// Sets the editable text of the reference combo box to the current selection, like the
        /// other menu handlers.
        /// </summary>
        private void mnuRef_Click(object sender, RoutedEventArgs e)
        {
            cboRef.Text = rtbText.Selection.Text;
        }
    }
}
