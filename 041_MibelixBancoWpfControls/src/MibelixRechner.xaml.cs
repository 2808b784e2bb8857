/*
 * Implements a small calculator control that edits an external MibelixText box assigned to txtBox,
 * which every button handler and KeyPressed read and write. Arithmetic keeps one pending step in
 * mLastVal and mOperation: an operator first completes any pending step, then stores the current
 * entry as the left operand and clears the box. Each replacement of the entry pushes the old text
 * onto mLastTexts, which the undo button pops. Discount and VAT buttons rewrite the entry from a
 * percentage field and persist the percentage through BralaLia, and the links raise Close before
 * opening their dialogs.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Input;

using Mibelix.Banco.Controls;
using Mibelix.Banco.Procs;

using Mibelix.Banco.Option;

namespace Mibelix.Banco.WpfControls
{
    /// <summary>
    /// Interaktionslogik für MibelixRechner.xaml
    /// </summary>
    public partial class MibelixRechner : UserControl
    {
        public delegate void DelegateClose();
        public event DelegateClose Close;

        public delegate void DelegateOpen();
        public event DelegateOpen Open;

        // Zahlbetrag durch den Skontobetrag mindern
        public delegate void SkontoEventHandler(string skonto);
        /// <summary>
        /// Raised by cmdSkonto_Click with the text from Global.SkontoText, and only when the
        /// discount actually changed the amount.
        /// </summary>
        public event SkontoEventHandler SkontoAbzug;

        /// <summary>
        /// Must be assigned before the control is used; every handler dereferences it without a
        /// null check.
        /// </summary>
        public MibelixText txtBox { get; set; }

        private bool mShowInForm = false;

        public MibelixRechner()
        {
            InitializeComponent();
            if (this.ShowInForm)
            {
                this.rowHeader.Height = new GridLength(0);
            }
        }

        public void KeyPressed(Key k)
        {
            string op = "";
            // Keys without a mapping leave op empty, and Return maps to "=", which no case in
            // AddCalc handles; both therefore only complete a pending step through DoCalc.
            switch (k)
            {
                case Key.Add:
                case Key.OemPlus:
                    op = "+";
                    break;
                case Key.Subtract:
                case Key.OemMinus:
                    op = "-";
                    break;
                case Key.Multiply:
                    op = "*";
                    break;
                case Key.Divide:
                    op = "/";
                    break;
                case Key.Return:
                    op = "=";
                    break;
            }
            this.AddCalc(op);
        }

        public string Skonto
        {
            get
            {
                return this.txtSkonto.Text;
            }
            set
            {
                if (value != null)
                {
                    // Accepts only amounts from 0 up to but not including 50; other values, and
                    // null, leave the field unchanged without an error.
                    if (MibelixProcs.BetragWert(value) < 50 && MibelixProcs.BetragWert(value) >= 0)
                    {
                        this.txtSkonto.Text = value.Trim();
                    }
                }
            }
        }

        public string Waehrung { get; set; }

        public bool ShowInForm
        {
            get
            {
                return this.mShowInForm;
            }
            set
            {
                if (value)
                {
                    // Setting false does not restore the header row height once it has been
                    // collapsed.
                    this.rowHeader.Height = new GridLength(0);
                }
                this.mShowInForm = value;
            }
        }

        private void cmdZahl_Click(object sender, RoutedEventArgs e)
        {
            Button b = sender as Button;
            AddChar(b.Content.ToString());
        }

        /// <summary>
        /// Undo history of entry texts; SetNext pushes the text being replaced, AddChar pushes the
        /// text after insertion, and DoClearAll empties it.
        /// </summary>
        private List<string> mLastTexts = new List<string>();
        private void SetNext(string NewText)
        {
            this.SaveLast();
            this.txtBox.Text = NewText;
            this.txtBox.SetFocus();
        }
        private void SaveLast()
        {
            this.mLastTexts.Add(this.txtBox.Text);
        }

        private void DoClearAll()
        {
            this.mLastTexts.Clear();
            this.txtBox.Text = "";
            this.mOperation = "";
            this.lblAktuell.Content = "";
            this.txtBox.SetFocus();
        }
        private void Undo()
        {
            if (this.mLastTexts.Count > 0)
            {
                this.txtBox.Text = this.mLastTexts[this.mLastTexts.Count - 1];
                this.mLastTexts.RemoveAt(this.mLastTexts.Count - 1);
                this.lblAktuell.Content = "";
                this.txtBox.SetFocus();
            }
        }

        private void cmdClear_Click(object sender, RoutedEventArgs e)
        {
            // Clears only the current entry; the pending operand, operator and history stay.
            this.txtBox.Text = "";
            this.txtBox.SetFocus();
        }

        private void cmdClearAll_Click(object sender, RoutedEventArgs e)
        {
            DoClearAll();
        }

        private void cmdRedo_Click(object sender, RoutedEventArgs e)
        {
            this.Undo();
        }

        private double mLastVal = 0;
        private string mOperation = "";
        private void cmdCalc_Click(object sender, RoutedEventArgs e)
        {
            Button b = sender as Button;
            string s = b.Content.ToString();
            AddCalc(s);
        }

        private void AddCalc(string op)
        {
            // Completing first makes chains work: with 12 + 3 pending, pressing * shows the result
            // 15 and then stores 15 as the new left operand.
            this.DoCalc();

            switch (op)
            {
                case "+":
                case "-":
                case "*":
                case "/":
                    // An operator pressed on an empty entry stores no new operand or operator.
                    if (!string.IsNullOrEmpty(this.txtBox.Text))
                    {
                        this.mLastVal = MibelixProcs.BetragWert(this.txtBox.Text);
                        this.lblAktuell.Content = MibelixProcs.FormatBetrag(this.txtBox.Text) + " " + op;
                        this.SetNext("");
                        this.mOperation = op;
                    }
                    break;
            }
        }
        private void DoCalc()
        {
            // A left operand of zero counts as no pending step, so for example 0 + 5 is not
            // evaluated and the entry stays 5.
            if (this.mLastVal != 0)
            {
                double val = MibelixProcs.BetragWert(this.txtBox.Text);
                switch (this.mOperation)
                {
                    case "+":
                        this.SetNewVal(this.mLastVal + val);
                        break;
                    case "-":
                        this.SetNewVal(this.mLastVal - val);
                        break;
                    case "*":
                        this.SetNewVal(this.mLastVal * val);
                        break;
                    case "/":
                        // Division by zero is skipped, leaving the operator and left operand
                        // pending.
                        if (val != 0)
                            this.SetNewVal(this.mLastVal / val);
                        break;
                }
            }
        }
        private void SetNewVal(double newVal)
        {
            // Shows the left operand, operator, right entry and the result rounded to four
            // decimals in lblAktuell, then replaces the entry and resets the pending state so the
            // next operator starts fresh.
            this.lblAktuell.Content = MibelixProcs.FormatBetragOut(this.mLastVal.ToString()) + " " + this.mOperation + " " + this.txtBox.Text + " = " + MibelixProcs.FormatBetragOut(Math.Round(newVal, 4).ToString());
            this.SetNext(MibelixProcs.Betrag2String(newVal));
            this.mOperation = "";
            this.mLastVal = 0;
        }
        private void cmdSkonto_Click(object sender, RoutedEventArgs e)
        {
            string original = this.txtBox.Text;
            string restBetrag = Global.SkontoRestBetrag(this.txtSkonto.Text, original);
            // A result from Global.SkontoRestBetrag equal to the original text is taken as no
            // discount applied; then nothing is shown, raised or saved.
            if (restBetrag != original)
            {
                this.lblAktuell.Content = MibelixProcs.FormatBetrag(original) + " abzgl. " + this.txtSkonto.Text + " % Skonto = " + MibelixProcs.FormatBetrag(restBetrag);
                this.SetNext(restBetrag);
                if (this.SkontoAbzug != null)
                {
                    this.SkontoAbzug(Global.SkontoText(this.txtSkonto.Text, original, this.Waehrung, ""));
                }
                BralaLia.SetSetting(BralaLia.mibelixSettings.SkontoInProzent, this.txtSkonto.Text);
            }
        }

        private void cmdMwstWeg_Click(object sender, RoutedEventArgs e)
        {
            int mwst = MibelixProcs.StringToInt(this.txtMwst.Text);
            // Rates from 1 to 89 are accepted; anything else leaves the entry and the stored rate
            // as they are.
            if (mwst > 0 && mwst < 90)
            {
                double b = MibelixProcs.BetragWert(this.txtBox.Text);
                // Removes included VAT by dividing by 1 + rate, e.g. 119 at 19 % gives 119 / 1.19
                // = 100.
                double d = 1 + mwst / 100.0;
                b = b / d;
                this.lblAktuell.Content = MibelixProcs.FormatBetrag(this.txtBox.Text) + " abzgl. " + this.txtMwst.Text + " % MwSt = " + MibelixProcs.FormatBetrag(Math.Round(b, 4).ToString());
                this.SetNext(MibelixProcs.Betrag2String(b));
                BralaLia.SettAllUser.Setting.MwSt = this.txtMwst.Text;
            }
        }

        private void cmdMwstDazu_Click(object sender, RoutedEventArgs e)
        {
            int mwst = MibelixProcs.StringToInt(this.txtMwst.Text);
            if (mwst > 0 && mwst < 90)
            {
                double b = MibelixProcs.BetragWert(this.txtBox.Text);
                // Adds VAT on top, e.g. 100 at 19 % gives 100 * 119 / 100 = 119.
                b = b * (100 + mwst) / 100;
                this.lblAktuell.Content = this.txtBox.Text + " zuzügl. " + this.txtMwst.Text + " % MwSt = " + Math.Round(b, 4).ToString();
                this.SetNext(MibelixProcs.Betrag2String(b));
                BralaLia.SettAllUser.Setting.MwSt = this.txtMwst.Text;
            }
        }

        private void cmdComma_Click(object sender, RoutedEventArgs e)
        {
            // Adds a comma only when the entry has none yet.
            if (!this.txtBox.Text.Contains(','))
            {
                AddChar(",");
            }
        }

        private void AddChar(string chr)
        {
            int start = this.txtBox.SelectionStart;
            if (this.txtBox.SelectionLength == 0)
            {
                // Inserts at the caret or replaces the selection, then places the caret after the
                // new character: "123" with the caret at 1 and "5" becomes "1523" with the caret
                // at 2.
                this.txtBox.Text = this.txtBox.Text.Insert(start, chr);
            }
            else
            {
                this.txtBox.Text = this.txtBox.Text.Substring(0, start) + chr + this.txtBox.Text.Substring(this.txtBox.SelectionStart + this.txtBox.SelectionLength);
            }
            this.txtBox.SelectionStart = start + 1;
            this.txtBox.SetFocus();
            this.SaveLast();
        }

        /// <summary>
        /// Created on first use and kept for later calls; it gets txtBox only while its dialog is
        /// shown.
        /// </summary>
        public frmRechnungen Rechnungen = null;
        private void linkRechnungen_Click(object sender, RoutedEventArgs e)
        {
            // Close is raised before the permission check, so the calculator closes even when the
            // dialog is not allowed.
            if (this.Close != null)
            {
                this.Close();
            }
            if (BralaLia.IsAllowed(BralaLia.mibelixFunctions.ANCUrteile, true))
            {
                if (this.Rechnungen == null)
                    this.Rechnungen = new frmRechnungen();
                this.Rechnungen.txtBox = this.txtBox;
                this.Rechnungen.ShowDialog();
                this.Rechnungen.txtBox = null;
            }
        }

        private void Header_IconClick(string key)
        {
            if (this.Close != null)
            {
                this.Close();
            }
        }

        private void UserControl_Loaded(object sender, RoutedEventArgs e)
        {
            string s = BralaLia.SettAllUser.Setting.MwSt;
            int mwst = MibelixProcs.StringToInt(s);
            // A stored rate outside 2 to 90 falls back to 19.
            if (mwst < 2 || mwst > 90)
            {
                this.txtMwst.Text = "19";
            }
            else
            {
                this.txtMwst.Text = s;
            }
            this.header.Icon = "close";
        }

        private void lnkSkonto_Click(object sender, RoutedEventArgs e)
        {
            if (this.Close != null)
            {
                this.Close();
            }
            if (BralaLia.IsAllowed(BralaLia.mibelixFunctions.Skonto, true))
            {
                frmSkonto f = new frmSkonto(this.txtSkonto.Text, this.txtBox.Text, this.Waehrung);
                f.ShowDialog();
            }
            // Open is raised once the dialog returns, or right away when the function is not
            // allowed.
            if (this.Open != null)
            {
                this.Open();
            }
        }
    }
}
