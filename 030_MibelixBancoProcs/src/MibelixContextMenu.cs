namespace Mibelix.Banco.Procs
{
    using System.Windows;
    using System.Windows.Controls;

    /// <summary>
    /// Baut ein Kontextmenü auf; jeder Eintrag trägt seinen Schlüssel im Tag, und ein Klick ruft
    /// den im Konstruktor übergebenen PopupClickEvent mit diesem Schlüssel auf.
    /// </summary>
    public class MibelixContextMenu
    {
        public delegate void PopupClickEvent(string key);

        private ContextMenu mMenu = new ContextMenu();
        private PopupClickEvent mClickEvent;

        public MibelixContextMenu(PopupClickEvent clickEvent)
        {
            this.mClickEvent = clickEvent;
        }

        public ContextMenu GetContextMenu
        {
            get
            {
                return this.mMenu;
            }
        }

        #region Einträge
        public MenuItem AddMenu(string Text, string Key)
        {
            return this.AddMenu(Text, Key, true, "");
        }
        public MenuItem AddMenu(string Text, string Key, bool Enabled)
        {
            return this.AddMenu(Text, Key, Enabled, "");
        }
        public MenuItem AddMenu(string Text, string Key, string Gesture)
        {
            return this.AddMenu(Text, Key, true, Gesture);
        }
        /// <summary>
        /// Gesture ist nur der angezeigte Tastenkürzel-Text, z.B. "Strg+S".
        /// </summary>
        public MenuItem AddMenu(string Text, string Key, bool Enabled, string Gesture)
        {
            MenuItem mi = this.NewItem(Text, Key, Gesture);
            mi.IsEnabled = Enabled;
            this.mMenu.Items.Add(mi);
            return mi;
        }
        public MenuItem AddMenu(MenuItem Parent, string Text, string Key)
        {
            return this.AddMenu(Parent, Text, Key, "");
        }
        public MenuItem AddMenu(MenuItem Parent, string Text, string Key, string Gesture)
        {
            MenuItem mi = this.NewItem(Text, Key, Gesture);
            Parent.Items.Add(mi);
            return mi;
        }
        /// <summary>
        /// Farbe wie in Farben.Farbe gespeichert (Rot im untersten Byte) als Hintergrund.
        /// </summary>
        public MenuItem AddMenu(MenuItem Parent, string Text, string Key, int Color)
        {
            return this.AddMenu(Parent, Text, Key, Color, "");
        }
        public MenuItem AddMenu(MenuItem Parent, string Text, string Key, int Color, string Gesture)
        {
            MenuItem mi = this.AddMenu(Parent, Text, Key, Gesture);
            mi.Background = MibelixProcs.ColorToBrush(Color);
            return mi;
        }
        public MenuItem AddCheckBox(string Text, string Key, bool Checked)
        {
            MenuItem mi = this.AddMenu(Text, Key);
            mi.IsCheckable = true;
            mi.IsChecked = Checked;
            return mi;
        }
        /// <summary>
        /// Überschrift einer Gruppe: fett und nicht anklickbar.
        /// </summary>
        public void AddHeader(string Text)
        {
            MenuItem mi = new MenuItem();
            mi.Header = Text;
            mi.FontWeight = FontWeights.Bold;
            mi.IsHitTestVisible = false;
            this.mMenu.Items.Add(mi);
        }
        public void AddSeparator()
        {
            this.mMenu.Items.Add(new Separator());
        }
        /// <summary>
        /// Trennlinie im Untermenü Parent.
        /// </summary>
        public void AddSeparator(MenuItem Parent)
        {
            Parent.Items.Add(new Separator());
        }
        #endregion

        private MenuItem NewItem(string Text, string Key, string Gesture)
        {
            MenuItem mi = new MenuItem();
            mi.Header = Text;
            mi.Tag = Key;
            if (!string.IsNullOrEmpty(Gesture)) mi.InputGestureText = Gesture;
            mi.Click += this.Menu_Click;
            return mi;
        }

        /// <summary>
        /// Nur Einträge ohne Untermenü melden ihren Schlüssel; Handled hält den Klick davon ab,
        /// auch noch am übergeordneten Eintrag anzukommen.
        /// </summary>
        private void Menu_Click(object sender, RoutedEventArgs e)
        {
            MenuItem mi = sender as MenuItem;
            e.Handled = true;
            if (mi == null || mi.Items.Count > 0) return;
            if (this.mClickEvent != null) this.mClickEvent(mi.Tag as string);
        }
    }
}
