/*
 * Hosts a FlickerCode control inside formHost and sets it up from stored settings. Each Show call
 * first runs ReadSettings, which reads interval, orientation and size through BralaLia.GetSetting.
 * It replaces out-of-range values with defaults, applies them to the flicker control, mirrors them
 * into the sliders and combo box, and then hides the host, which SetSize makes visible again. The
 * slider and combo handlers pass user changes to mFlicker and write them back into
 * BralaLia.SettAllUser.Setting as strings, while Log messages from the flicker control are
 * re-raised through this control's Log event.
 */
using Mibelix.Banco.Option;
using Mibelix.Banco.OpticTan;
using System;
using System.Security.Policy;
using System.Windows;
using System.Windows.Controls;
using Orientation = Mibelix.Banco.OpticTan.Orientation;

namespace Mibelix.Banco.OpticTanWpf {
    public partial class MibelixOpticWpf : UserControl {
        public delegate void DelLog(string text);

        public event DelLog Log;

        private FlickerCode mFlicker;

        public MibelixOpticWpf() {
            this.InitializeComponent();
            mFlicker = new FlickerCode();
            mFlicker.Log += MFlicker_Log;
            formHost.Child= mFlicker;
            formHost.Visibility = Visibility.Hidden;
        }

        private void MFlicker_Log(string text) {
            DoLog(text);
        }

        public void ShowSimulation() {
            this.ReadSettings();
            mFlicker.ShowSimulation();
        }

        public void ShowOptic(string version, string startCode, string bde1, string bde2, string bde3) {
            this.ReadSettings();
            mFlicker.ShowOptic(version, startCode, bde1, bde2, bde3);
        }

        private void ReadSettings() {
            // GetInt yields 0 for a missing or unparsable setting, which fails the range check, so
            // "" or "250" become 30 while "75" is kept.
            int i = this.GetInt(BralaLia.GetSetting(BralaLia.mibelixSettings.OptTANSpeed));
            if (i < 10 || i > 200) {
                i = 30;
            }
            mFlicker.Interval = i;
            // Setting the slider can raise SlIntervall_ValueChanged, which writes the value back
            // to SettAllUser.
            slIntervall.Value = i;
            int ori= this.GetInt(BralaLia.GetSetting(BralaLia.mibelixSettings.OptTANType));
            // A stored "0", and also an unparsable value since GetInt returns 0, selects vertical;
            // any other number selects horizontal and leaves the combo box selection unchanged.
            if (ori == 0) {
                mFlicker.Orientation = Orientation.Vertical;
                cboOrientation.SelectedIndex = 1;
            }
            else {
                mFlicker.Orientation = Orientation.Horizontal;
            }
            // Size is accepted from 50 to 1000; anything else becomes 200.
            i = this.GetInt(BralaLia.GetSetting(BralaLia.mibelixSettings.OptTANSize));
            if (i < 50 || i > 1000) {
                i = 200;
            }
            mFlicker.FlickerSize = i;
            slSize.Value = i;
            // Resize
            mFlicker.Resize += MFlicker_Resize;
            this.DoResize();
            formHost.Visibility = Visibility.Hidden; 
        }

        public void SetSize() {
            mFlicker.FlickerSize = (int)slSize.Value;
            formHost.Visibility = Visibility.Visible;
        }

        private void MFlicker_Resize(object sender, EventArgs e) {
            this.DoResize();
        }

        /// <summary>
        /// int.TryParse leaves 0 on failure, so null, empty or non-numeric text all return 0.
        /// </summary>
        private int GetInt(string s) {
            int i = 0;
            int.TryParse(s, out i);
            return i;

        }
        private void DoResize() {
        }

        private void SlSize_ValueChanged(object sender, System.Windows.RoutedPropertyChangedEventArgs<double> e) {
            // The guard is needed because slider and combo events can fire during
            // InitializeComponent, before the constructor assigns mFlicker.
            if (mFlicker != null) {
                mFlicker.FlickerSize = (int)slSize.Value;
                BralaLia.SettAllUser.Setting.OptTANSize = mFlicker.FlickerSize.ToString();
                DoLog("NetSetting = " + mFlicker.FlickerSize.ToString());
            }
        }
        private void SlIntervall_ValueChanged(object sender, System.Windows.RoutedPropertyChangedEventArgs<double> e) {
            if (mFlicker != null) {
                mFlicker.Interval = (int)slIntervall.Value;
                BralaLia.SettAllUser.Setting.OptTANSpeed = mFlicker.Interval.ToString();
            }
        }

        private void CboOrientation_SelectionChanged(object sender, SelectionChangedEventArgs e) {
            if (mFlicker != null) {
                // This matches ReadSettings: index 0 is horizontal and stored as "1", and any
                // other index is vertical and stored as "0".
                if (cboOrientation.SelectedIndex == 0) {
                    mFlicker.Orientation = Orientation.Horizontal;
                    BralaLia.SettAllUser.Setting.OptTANType = "1";
                }
                else {
                    mFlicker.Orientation = Orientation.Vertical;
                    BralaLia.SettAllUser.Setting.OptTANType = "0";
                }
            }
        }

        private void ImgIntervall_MouseUp(object sender, System.Windows.Input.MouseButtonEventArgs e) {
            MessageBox.Show("Bitte wählen Sie das Intervall so, dass die Erkennung gut funktioniert." +
                "\nJe kleiner das Intervall, desto schneller ändert sich die Grafik." +
                "\nIn vielen Fällen sind Werte zwischen 50 und 80 am Besten.", "Intervall");
        }

        private void ImgSize_MouseUp(object sender, System.Windows.Input.MouseButtonEventArgs e) {
            MessageBox.Show("Bitte passen Sie die Größe der Grafik über den Schieberegler so an, dass die Markierungen der Grafik genau mit den Markierungen am TAN Generator übereinstimmen.", "Größe");
        }

        /// <summary>
        /// Raises Log only when something is subscribed; otherwise the message is dropped.
        /// </summary>
        private void DoLog(string text) {
            if (Log != null) {
                Log(text);
            }
        }
    }
}
