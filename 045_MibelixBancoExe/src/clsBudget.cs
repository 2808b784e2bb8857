using System;
using System.Windows;
using System.Windows.Input;
using Mibelix.Banco.Auswertung;
using Mibelix.Banco.Db;
using Mibelix.Banco.Procs;

namespace Mibelix.Banco.Exe
{
    /// <summary>
    /// Hilfen für die Budgetplanung (Tabelle Planung, Typ 0) und die Betragsfelder der
    /// Budget- und Vertragsformulare.
    /// </summary>
    public static class clsBudget
    {
        #region Eingabe
        /// <summary>
        /// Enter springt wie Tab in das nächste Feld; dann ist die Taste erledigt (true).
        /// </summary>
        public static bool DoPreviewKeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Enter || e.Key == Key.Return)
            {
                UIElement el = sender as UIElement;
                if (el != null) el.MoveFocus(new TraversalRequest(FocusNavigationDirection.Next));
                return true;
            }
            return false;
        }

        /// <summary>
        /// Rückgabe true = Taste unterdrücken. Erlaubt sind Ziffern, Bewegungs- und Löschtasten,
        /// bei bKomma dazu ein einziges Dezimalkomma.
        /// </summary>
        public static bool CheckIsNumber(string Text, Key key, KeyEventArgs e, bool bKomma)
        {
            switch (key)
            {
                case Key.Back:
                case Key.Delete:
                case Key.Left:
                case Key.Right:
                case Key.Home:
                case Key.End:
                case Key.Tab:
                    return false;
            }
            if ((Keyboard.Modifiers & ModifierKeys.Shift) == ModifierKeys.Shift) return true;
            if ((key >= Key.D0 && key <= Key.D9) || (key >= Key.NumPad0 && key <= Key.NumPad9)) return false;
            if (bKomma && (key == Key.OemComma || key == Key.Decimal))
                return Text != null && Text.Contains(",");
            return true;
        }
        #endregion

        #region Zeitraum
        /// <summary>
        /// Von/Bis eines benannten Zeitraums ("letzte 12 Monate" ...), wie beim Export; mit
        /// bAktuellerMonat endet der Zeitraum mit dem laufenden Monat.
        /// </summary>
        public static void UmsBereichHolen(string Bereich, ref DateTime Von, ref DateTime Bis, bool bAktuellerMonat)
        {
            Mibelix.Banco.Export.Global.GetBereich(Bereich, ref Von, ref Bis, bAktuellerMonat);
        }

        /// <summary>
        /// Abstand zweier Daten: "d" Tage, "m" Monate (ohne Tag), "y" Jahre.
        /// </summary>
        public static int DateDiff(string Einheit, DateTime Von, DateTime Bis)
        {
            switch (Einheit)
            {
                case "d": return (int)Math.Round((Bis.Date - Von.Date).TotalDays);
                case "m": return (Bis.Year - Von.Year) * 12 + Bis.Month - Von.Month;
                case "y": return Bis.Year - Von.Year;
            }
            return 0;
        }
        #endregion

        #region Planung
        /// <summary>
        /// Individuelle Monatswerte einer Kategorie aus einer Auswertung (wie beim Budgetlauf).
        /// </summary>
        public static string GetIndividuell(BraneRel ausw, int KatID)
        {
            return Mibelix.Banco.Budgetlauf.Vorschau.GetIndividuell(ausw, KatID);
        }

        /// <summary>
        /// Hat eine Unterkategorie von KatID einen Budgeteintrag?
        /// </summary>
        public static bool HasUntergegliedeteEinträge(int KatID)
        {
            KategorieDaten kat = User.Kategorien.ItemById(KatID);
            if (kat == null || kat.Childs == null) return false;
            foreach (KategorieDaten sub in kat.Childs)
            {
                if (new RecordSet().SelectCount("SELECT COUNT(*) FROM Planung WHERE Typ = 0 AND KatID = " + sub.ID.ToString(), User.Db) > 0)
                    return true;
            }
            return false;
        }

        /// <summary>
        /// Eine Unterkategorie braucht einen Budgeteintrag ihrer Oberkategorie: fehlt er, wird er
        /// mit Betrag 0 (monatlich, ab heute) angelegt.
        /// </summary>
        public static void AddParentIfNeeded(int KatID, bool bMeldung)
        {
            KategorieDaten kat = User.Kategorien.ItemById(KatID);
            if (kat == null || kat.ParentID <= 0) return;
            int ParentID = kat.ParentID;
            if (new RecordSet().SelectCount("SELECT COUNT(*) FROM Planung WHERE Typ = 0 AND KatID = " + ParentID.ToString(), User.Db) > 0)
                return;

            using (RecordSet rs = new RecordSet("SELECT * FROM Planung WHERE ID = 0", User.Db))
            {
                rs.AddNew();
                rs.SetLong("ID", clsDb.FindLastID("Planung") + 1);
                rs.SetLong("Typ", 0);
                rs.SetLong("status", 0);
                rs.SetLong("KatID", ParentID);
                rs.SetLong("KontoID", 0);
                rs.SetLong("Turnus", 1);
                rs.SetValue("Betrag", "0");
                rs.SetLong("ZeitEinheit", DateTime.Today.Month - 1);
                rs.SetValue("Erstmals", MibelixProcs.ConvDate2Hbci(DateTime.Today));
                rs.SetValue("Letztmals", "0");
                rs.SetValue("Anpassung", "");
                rs.SetValue("Individuell", "");
                rs.SetValue("Notiz", "");
                rs.Update();
            }
            if (bMeldung)
                MessageBox.Show("Für die Oberkategorie '" + User.Kategorien.NameByID(ParentID) + "' wurde ein Budgeteintrag angelegt.",
                    "Budget", MessageBoxButton.OK, MessageBoxImage.Information);
        }
        #endregion
    }
}
