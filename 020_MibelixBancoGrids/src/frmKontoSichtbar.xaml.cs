/*
 * Lets the user choose which accounts are visible and writes each changed choice to the Konten
 * table. Init styles the grid, then Fill builds one clsKto row per account from the caller's list.
 * Clicking toggles a row. On OK each row is matched to its account, and only accounts whose choice
 * differs from their stored hide bit are written, with the new flags also copied into the caller's
 * objects.
 */
using System;
using System.Collections.Generic;
using System.Windows.Media;

namespace Mibelix.Banco.Grids
{
    public partial class frmKontoSichtbar : System.Windows.Window
    {
        private List<Procs.KontoDaten> mKontoliste;
        private Db.Connection mDb = null;
        public frmKontoSichtbar(List<Procs.KontoDaten> Kontoliste, Db.Connection Db)
        {
            InitializeComponent();

            mKontoliste = Kontoliste;
            mDb = Db;

            Init();
        }

        private void Init()
        {
            this.Owner = Global.Owner;

            tbUnten.Add("OK", "ok");
            tbUnten.Add("Abbrechen", "cancel");

            grdKonten.MinRowHeight = SetRowHeight();
            grdKonten.RowHeight = grdKonten.MinRowHeight;
            grdKonten.DataContext = Global.grdCustom;
            grdKonten.ColumnHeaderStyle = Grids.MibelixStyles.GridHeaderStyle(grdKonten);

            // Overriding the inactive brush too keeps selected rows in the configured colour after
            // the grid loses focus.
            Resources[System.Windows.SystemColors.HighlightBrushKey] = Global.grdCustom.ZeileMarkiert;
            Resources[System.Windows.SystemColors.InactiveSelectionHighlightBrushKey] = Global.grdCustom.ZeileMarkiert;
            Background = Option.BralaLia.Serializer.Colors.Farben.GetColor(Serialize.BanCoColors.eColors.Window);

            Fill();
        }

        private void Fill()
        {
            grdKonten.Items.Clear();

            foreach(Procs.KontoDaten K in mKontoliste)
            {
                Grids.clsKto k = new clsKto();
                // Checked means visible, that is, the KTO_FLAG_START_HIDE bit is clear.
                k.isChecked = (K.KontoFlags & Option.BanCoKonstanten.KTO_FLAG_START_HIDE) == 0;
                k.Kontonummer = K.KontoNummer;
                k.Kontoname = K.KontoName;
                k.KontoID = K.KontoID;

                grdKonten.Items.Add(k);
            }
        }

        private void tbUnten_Click(string key)
        {
            switch(key)
            {
                case "ok":
                    int iFlag = 0;

                    try
                    {
                        // Each row is matched to its account by KontoID, and every branch breaks
                        // at the first match, whether it wrote or not.
                        foreach (clsKto X in grdKonten.Items)
                        {
                            foreach (Procs.KontoDaten K in mKontoliste)
                            {
                                if (K.KontoID == X.KontoID)
                                {
                                    if (X.isChecked)
                                    {
                                        // Already visible: no write.
                                        if (((K.KontoFlags & Option.BanCoKonstanten.KTO_FLAG_START_HIDE)) == 0)
                                            break;

                                        // Passing true clears the hide bit in the database; the
                                        // caller's object is updated only after the write returns.
                                        iFlag = K.KontoFlags;
                                        UpdateKontoFlag(Option.BanCoKonstanten.KTO_FLAG_START_HIDE, true, K.KontoID, 
                                                        ref iFlag);
                                        K.KontoFlags = iFlag;
                                    }
                                    else
                                    {
                                        // Already hidden: no write. Otherwise, passing false sets
                                        // the hide bit.
                                        if (((K.KontoFlags & Option.BanCoKonstanten.KTO_FLAG_START_HIDE)) != 0)
                                            break;

                                        iFlag = K.KontoFlags;
                                        UpdateKontoFlag(Option.BanCoKonstanten.KTO_FLAG_START_HIDE, false, K.KontoID, 
                                                        ref iFlag);
                                        K.KontoFlags = iFlag;
                                    }

                                    break;
                                }
                            }
                        }

                        // On an exception, rows already written stay written, the error is shown
                        // and the window closes without a true result.
                        this.DialogResult = true;
                    }
                    catch(System.Exception Fehler)
                    {
                        System.Windows.MessageBox.Show("Ein Fehler ist aufgetreten!\r\n" + Fehler.ToString(), "Kontengruppe speichern",
                                                       System.Windows.MessageBoxButton.OK, System.Windows.MessageBoxImage.Hand);
                    }
                    break;

                case "cancel":
                    break;
            }

            Close();
        }

        /// <summary>
        /// bAdd true clears the bits of iFlag and false sets them; Flags is changed in place and
        /// written whole. Example: Flags 5, iFlag 4, bAdd true gives 5 &amp; (0xffffff - 4) = 1;
        /// bAdd false on 1 gives 5.
        /// </summary>
        private void UpdateKontoFlag(int iFlag, bool bAdd, int KontoID, ref int Flags)
        {
            if (!bAdd)
                Flags |= iFlag;
            else
                Flags &= (0xffffff - iFlag);

            mDb.Execute("Update Konten set Flags = " + Flags.ToString() + " where ID = " + KontoID.ToString());
        }

        /// <summary>
        /// Uses the user's RowMinHeight, then RowMinHeightAuto when that is 0. It falls back to 25
        /// when both are 0, when the serializer is null or when reading the settings throws.
        /// </summary>
        public double SetRowHeight()
        {
            double rowHeight = 25;

            try
            {
                Serialize.MibelixSerializer sz = Option.BralaLia.Serializer;

                if (sz == null)
                    return rowHeight;

                rowHeight = sz.CurUser.Option.Setting.RowMinHeight;

                if (rowHeight == 0)
                    rowHeight = sz.CurUser.Option.Setting.RowMinHeightAuto;

                if (rowHeight == 0)
                    rowHeight = 25;
            }
            catch
            {
            }

            return rowHeight;
        }

        /// <summary>
        /// Any mouse-up on the grid while a row is selected flips that row's check.
        /// </summary>
        private void grdKonten_PreviewMouseUp(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            if (grdKonten.SelectedIndex > -1)
            {
                clsKto k = (clsKto)grdKonten.Items[grdKonten.SelectedIndex];
                k.isChecked = !k.isChecked;
            }
        }
    }
}
