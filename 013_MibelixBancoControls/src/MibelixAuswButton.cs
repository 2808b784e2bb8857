using System.Windows.Controls.Primitives;

namespace Mibelix.Banco.Controls
{
    /// <summary>
    /// Umschaltknopf der Auswertung (Tabelle/Grafik) mit Schrift und Farben der Mibelix-Controls;
    /// der gewählte Knopf zeigt die Markierungsfarbe.
    /// </summary>
    public class MibelixAuswButton : ToggleButton
    {
        #region Events
        /// <summary>
        /// Meldet einen Klick mit dem Namen des Knopfs und seinem neuen Zustand.
        /// </summary>
        public delegate void AuswCheckedEventHandler(string Key, bool Checked);
        public event AuswCheckedEventHandler AuswChecked;
        #endregion

        #region Instance Management
        public MibelixAuswButton()
        {
            try
            {
                FontSize = AldaTraSettings.FONT_SIZE;
                FontFamily = AldaTraSettings.FONT_FAMILY;
                IsTabStop = true;
                Checked += (s, e) => Refresh();
                Unchecked += (s, e) => Refresh();
                Click += (s, e) => AuswChecked?.Invoke(Name, IsChecked == true);
                Refresh();
            }
            catch { }
        }
        #endregion

        #region Methods
        /// <summary>
        /// Übernimmt die aktuellen Farben (z.B. nach einer Farbänderung).
        /// </summary>
        public void Refresh()
        {
            Foreground = AldaTraSettings.Foreground;
            Background = IsChecked == true ? AldaTraSettings.Selected : AldaTraSettings.Background;
            BorderBrush = AldaTraSettings.Foreground;
        }
        #endregion
    }
}
