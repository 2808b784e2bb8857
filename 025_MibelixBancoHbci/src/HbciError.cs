using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Windows;

namespace Mibelix.Banco.Hbci
{
    /// <summary>
    /// Fehler eines Dialogs: Meldungen mit Code und Text in der Reihenfolge des Auftretens
    /// (AddFirstError stellt vorn an) und das Element, das die Bank als falsch gemeldet hat.
    /// </summary>
    public class HbciError
    {
        private List<MibelixMeldung> mFehler = new List<MibelixMeldung>();

        public MibelixZugang Zugang { get; set; } = null;

        public HbElementTyp ErrorElement { get; set; } = HbElementTyp.Unbekannt;

        public int Count
        {
            get { return mFehler.Count; }
        }

        public void AddError(string text, int code)
        {
            mFehler.Add(new MibelixMeldung() { Code = code, Text = text ?? "" });
        }

        public void AddFirstError(string text, int code)
        {
            mFehler.Insert(0, new MibelixMeldung() { Code = code, Text = text ?? "" });
        }

        public bool Contains(int code)
        {
            return mFehler.Any(f => f.Code == code);
        }

        /// <summary>
        /// Ein Fehler mit dem Code, dessen Text den angegebenen Text enthält.
        /// </summary>
        public bool Contains(int code, string text)
        {
            return mFehler.Any(f => f.Code == code && (string.IsNullOrEmpty(text) || f.Text.Contains(text)));
        }

        /// <summary>
        /// Höchster Fehlercode, 0 ohne Fehler.
        /// </summary>
        public int MaxErrorCode
        {
            get { return mFehler.Count == 0 ? 0 : mFehler.Max(f => f.Code); }
        }

        /// <summary>
        /// Text zum höchsten Fehlercode (der erste mit diesem Code).
        /// </summary>
        public string MaxErrorText
        {
            get
            {
                if (mFehler.Count == 0)
                    return "";
                int max = MaxErrorCode;
                return mFehler.First(f => f.Code == max).Text;
            }
        }

        public void Clear()
        {
            mFehler.Clear();
            ErrorElement = HbElementTyp.Unbekannt;
        }

        /// <summary>
        /// Eine Zeile je Fehler "Text (Code)".
        /// </summary>
        public override string ToString()
        {
            StringBuilder sb = new StringBuilder();
            foreach (MibelixMeldung f in mFehler)
            {
                if (sb.Length > 0)
                    sb.AppendLine();
                sb.Append(f.Text + " (" + f.Code.ToString() + ")");
            }
            return sb.ToString();
        }

        /// <summary>
        /// Zeigt die Fehler mit dem Titel und, wenn bekannt, dem Institut an.
        /// </summary>
        public void Show(string title)
        {
            string bankName = "";
            if (Zugang != null && !string.IsNullOrEmpty(Zugang.BankName))
                bankName = "Institut: " + Zugang.BankName + Environment.NewLine + Environment.NewLine;
            MessageBox.Show(bankName + title + Environment.NewLine + Environment.NewLine + ToString(), "MIBELIX-BanCo HBCI/FinTS-Fehler",
                MessageBoxButton.OK, MessageBoxImage.Error);
        }

        /// <summary>
        /// Meldung, dass die Bank den Dialog abgebrochen hat.
        /// </summary>
        public void ShowDlgCancel()
        {
            Show("Das Institut hat den Dialog abgebrochen.");
        }
    }
}
