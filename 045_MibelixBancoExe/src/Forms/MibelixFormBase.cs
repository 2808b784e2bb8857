/*
 * Abstract WPF window base for the program's dialogs: each one opens centred over Global.MainWin,
 * stays out of the taskbar, closes on Escape, and calls clsTimer.Reset on every key press and
 * mouse release. When the Form key is non-empty, the window is passed to BralaLia.FormLoadPos on
 * Loaded and to BralaLia.FormSavePos on Closed. The key must therefore be set before the window
 * loads. The background colour is read from the serializer's colour table on every load.
 */
using System;
using System.Windows;
using System.Windows.Input;
using Mibelix.Banco.Option;
using Mibelix.Banco.Procs;
using Mibelix.Banco.Controls;
using Mibelix.Banco.Serialize;
using System.Windows.Media;

namespace Mibelix.Banco.Exe.Forms {
    /// <summary>
    /// Diese Fenster werden als Dialog geöffnet, bekommen als Parenten das Hauptfenster, werden beim Schließen und Öffnen
    /// in ihrer Grösse und Position in der Option-Datei gespeichert (falls das Formular einen Namen hat.)
    /// </summary>
    public abstract class MibelixFormBase : Window {

        /// <summary>
        /// Starts empty, so no position is loaded or saved until a derived form sets Form.
        /// </summary>
        private string mForm = "";

        public MibelixFormBase() {
            this.WindowStartupLocation = WindowStartupLocation.CenterOwner;
            // Owner is read from Global.MainWin at construction time; CenterOwner on the line
            // above positions the dialog relative to this owner.
            this.Owner = Global.MainWin;
            this.ShowInTaskbar = false;

            this.Loaded += new RoutedEventHandler(MibelixFormBase_Loaded);
            this.Closed += new EventHandler(MibelixFormBase_Closed);
            this.PreviewKeyDown += new KeyEventHandler(MibelixFormBase_PreviewKeyDown);
            this.PreviewMouseUp += new MouseButtonEventHandler(MibelixFormBase_PreviewMouseUp);

        }

        void MibelixFormBase_PreviewMouseUp(object sender, MouseButtonEventArgs e) {
            clsTimer.Reset();
        }

        void MibelixFormBase_PreviewKeyDown(object sender, KeyEventArgs e) {
            // Because this is a tunnelling Preview event, Escape closes the dialog before the
            // focused control sees the key. e.Handled is not set, and the reset below still runs
            // after Close.
            if (e.Key == Key.Escape) {
                this.Close();
            }
            clsTimer.Reset();
        }

        void MibelixFormBase_Loaded(object sender, RoutedEventArgs e) {
            // A null or empty key skips FormLoadPos, so such a window keeps the CenterOwner
            // placement.
            if (mForm != null && mForm != "")
                BralaLia.FormLoadPos(mForm, this);

            this.Background = BralaLia.Serializer.Colors.Farben.GetColor(BanCoColors.eColors.FormsHinter);
        }

        void MibelixFormBase_Closed(object sender, EventArgs e) {
            if (mForm != null && mForm != "")
                BralaLia.FormSavePos(mForm, this);
        }

        public string Form {
            get { return mForm; }
            set { mForm = value; }
        }
    }
}
