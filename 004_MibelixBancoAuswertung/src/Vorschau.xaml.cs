/*
 * Shows a wizard preview page for the current evaluation in Global.gAusw: it fills the data grid,
 * sets up a chart in either progress (Verlauf) or comparison (Vergleich) mode, and keeps
 * checkboxes, Global.gAusw and the chart settings in step. OnLoad drives setup: it loads the grid,
 * calls SetOptions to pick the visible controls for the evaluation variant, then builds the chart
 * through StartZeigeChart and applies any saved zoom. The fields mLoad and _ZeigeChart, together
 * with Global.gbLoad, stop event handlers from redrawing while setup is running. Plausi writes the
 * column-visibility choices into the current user's option flags.
 */
using System;
using System.Windows;
using System.Windows.Controls;

using System.Data;


using Mibelix.Banco.Procs;
using Mibelix.Banco.Option;
using Mibelix.Banco.Controls;
using Mibelix.Banco.Grids;

namespace Mibelix.Banco.Auswertung
{
    /// <summary>
    /// Interaction logic for Vorschau.xaml
    /// </summary>
    public partial class Vorschau : Mibelix.Banco.Wizard.MibelixWizardPage
    {
        /// <summary>
        /// Stays false while OnLoad sets up controls, so rbVerlauf_Click and rbVergleich_Click
        /// return early; it is set true only after the chart and the Y zoom are in place.
        /// </summary>
        bool mLoad=false;
        /// <summary>
        /// OnLoad clears this around SetOptions, so rbVerlauf_Click skips ZeigeChartVerlauf and
        /// cboBereich_SelectionChanged skips its redraw; OnLoad then draws the chart itself.
        /// </summary>
        bool _ZeigeChart = true;

        public Vorschau()
        {
            InitializeComponent();
            // The colour button is enabled only when the current user holds the chart-colour
            // right.
            btnFarbe.IsEnabled = BralaLia.IsAllowed(BralaLia.mibelixFunctions.Zugriff_auf_Chart_Farben, false);
        }

        /// <summary>
        /// Returns the root grid; SetChart copies its background onto the tab control.
        /// </summary>
        public Grid GetGrid(){return grd;}

        ///<summary>Aufruf, sobald die Seite aufgerufen wird</summary>
        public override bool OnLoad()
        {
            // Reset first so radio-button clicks fired while controls are configured below do
            // nothing.
            mLoad = false;
            // Wir befinden uns in der Hauptmaske, hier steht also die aktuelle Auswertung
            grdAusw.AuswertungData = Global.gAusw;

            // Die Daten ins Grid einfüllen
            grdAusw.Init(Global.gAusw.cData.GetData(1), (Global.gAusw.Variante.ToString().IndexOf("Umsätze") > 0));

            chkHauptKat.IsChecked = Global.gAusw.NurHauptKat;

            // Den Chart OHNE Animation erstellen
            _ZeigeChart=false;
                // SetOptions may call StartZeigeChart or rbVerlauf_Click in the comparison branch;
                // the cleared flag and mLoad keep the progress path from drawing here.
                SetOptions();
            _ZeigeChart=true;
            // Grafik is Hidden for the Umsätze variants, so no chart is built for them.
            if(Grafik.Visibility==Visibility.Visible)
            {
                // For comparison variants the comparison radio is preselected: in the change modes
                // only if the saved evaluation had Vergleich set, in Normal mode always.
                if(Global.gAusw.Variante==Global.eVariante.KategorieVergleich || Global.gAusw.Variante==Global.eVariante.EmpfängerVergleich)
                {
                    if(Global.gModus==Global.eModus.ChangeStart || Global.gModus==Global.eModus.Change)
                    {
                        if(Global.gAusw.Vergleich) rbVergleich.IsChecked=true;
                    }
                    else if(Global.gModus==Global.eModus.Normal) rbVergleich.IsChecked=true;
                }
                // Must run after the radio selection above, because StartZeigeChart reads
                // rbVergleich to choose the mode.
                StartZeigeChart();
            }

            // Grenzen
            if(Global.gAusw.YZoomed)
            {
                chkScaleGrafikY.IsChecked=true;
                // Restores the saved Y zoom using the stored GrafikMin and GrafikMax bounds.
                Global.gChart.ScaleChart(Global.gAusw.GrafikMin,Global.gAusw.GrafikMax,true);
            }

            // Handlers are live from here. The two column handlers below are called directly to
            // apply the checkbox states to the freshly filled grid.
            mLoad=true;

            // Prozentspalte
            if(chkColPcnt.IsChecked.Value)chkColPcnt_Click(null,null);

            // Summenspalte
            if(chkColSumme.IsChecked.Value)chkColSumme_Click(null,null);

            return true;
        }

        /// <summary>
        /// Always returns true, so this page never blocks the wizard.
        /// </summary>
        public override bool Plausi()
        {
            bool blRc = true;
            if(Global.gModus==Global.eModus.ChangeStart)
            {
                // In ChangeStart mode the evaluation is saved before the column flags are stored.
                Global.SaveAuswertung(true);
            }
            // A checked box means the column is hidden, matching the Hide flag names.
            BralaLia.Serializer.CurUser.Option.Flag.AuswHidePcntCol=chkColPcnt.IsChecked.Value;
            BralaLia.Serializer.CurUser.Option.Flag.AuswHideSummeCol=chkColSumme.IsChecked.Value;
            return blRc;
        }

        /// <summary>
        /// When show is true, a 25-unit bottom margin leaves room for the two column checkboxes;
        /// otherwise the grid takes the full height.
        /// </summary>
        public void SetColumns(bool show)
        {
            // Bei Kontenanzeige Spaltengröße wiederherstellen
            // sonst wird das gesamte Grid erweitert
            if(show)
            {
                grdAusw.Margin= new Thickness(0,0,0,25);
                chkColPcnt.Visibility=Visibility.Visible;
                chkColSumme.Visibility=Visibility.Visible;
            }
            else
            {
                grdAusw.Margin= new Thickness(0,0,0,0);
                chkColPcnt.Visibility=Visibility.Collapsed;
                chkColSumme.Visibility=Visibility.Collapsed;
            }
        }

        /// <summary>
        /// Chart erstellen und/oder darstellen
        /// </summary>
        private void StartZeigeChart()
        {
            // Type 0 is used when no chart type is selected.
            int iType=0;
            clsChartIntervals bereich;
            double iMaxX;

        
            if(cboTyp.SelectedIndex<0)iType=0;
            else
            {
                ComboBoxItem item = (ComboBoxItem) cboTyp.SelectedItem;
                // Tag is cast directly to int, so every item must carry a boxed int;
                // GetLookAndFeel parses the same Tag through a string.
                iType=(int) item.Tag;
            }
            // The range combo is refilled only in comparison mode before its selection is read; in
            // progress mode no range is passed.
            if(rbVergleich.IsChecked.Value) Global.FillChartBereich(cboBereich);
            if(rbVergleich.IsChecked.Value)bereich=(clsChartIntervals)cboBereich.SelectedItem;
            else bereich=null;
            Chart.ZeigeChart(true,Global.gModus==Global.eModus.ChangeStart,1,iType,rbVergleich.IsChecked.Value,bereich,Global.gChart);

            // Width for X scaling is the chart grid's width minus 170, or 500 when it is narrower
            // than 170 (for example 0 before layout gives 500; 800 gives 630).
            iMaxX=grdChart.ActualWidth<170 ? 500 : grdChart.ActualWidth-170;

            chkScaleGrafik.IsChecked=Global.gAusw.XZoomed;
            // X scaling is skipped in the Start and ChangeStart modes.
            if(Global.gModus!=Global.eModus.ChangeStart && Global.gModus!=Global.eModus.Start) Global.gChart.ScaleChartX(iMaxX,Global.gAusw.XZoomed);

            // Reapplies the selected chart type to aChart; this has no effect in comparison mode.
            cboTyp_SelectionChanged(null,null);
            SetLookAndFeel();
        }

        /// <summary>
        /// Chooses which chart controls are visible for the evaluation variant.
        /// </summary>
        private void SetOptions()
        {
            switch(Global.gAusw.Variante)
            {
                case Global.eVariante.EinAus:
                case Global.eVariante.Kontostand:
                case Global.eVariante.EinAusKumuliert:
                case Global.eVariante.KontostandKumuliert:
                    Grafik.Visibility=Visibility.Visible;
                    // In the start modes NurSumme is offered only for EinAus and Kontostand.
                    // Without NoSaldo, Kontostand forces NurSumme on and disables NoSaldo. With
                    // NoSaldo, only Kontostand keeps NurSumme enabled.
                    if(Global.gModus==Global.eModus.ChangeStart || Global.gModus==Global.eModus.Start)
                    {
                        chkNurSumme.Visibility = (Global.gAusw.Variante==Global.eVariante.EinAus || Global.gAusw.Variante==Global.eVariante.Kontostand) ? Visibility.Visible : Visibility.Collapsed;
                        if(!Global.gAusw.NoSaldo)
                        {
                            if(Global.gAusw.Variante==Global.eVariante.Kontostand)
                            {
                                chkNurSumme.IsChecked=true;
                                Global.gAusw.NurSumme=true;
                                chkNoSaldo.IsEnabled=false;
                            }
                        }
                        else
                            if(Global.gAusw.Variante==Global.eVariante.Kontostand) chkNurSumme.IsEnabled=true;
                            else
                            {
                                chkNurSumme.IsEnabled=false;
                                chkNurSumme.IsChecked=false;
                            }
                    }
                    else
                    {
                        // Outside the start modes NurSumme is shown for a single account or for
                        // Kontostand.
                        chkNurSumme.Visibility = (Global.gAusw.EinzelKto || Global.gAusw.Variante==Global.eVariante.Kontostand) ? Visibility.Visible : Visibility.Collapsed;
                    }
                    chkNoSaldo.Visibility=(Global.gAusw.Variante==Global.eVariante.EinAus) ? Visibility.Visible : Visibility.Collapsed;
                    rbVerlauf.Visibility= Visibility.Visible;
                    rbVerlauf.IsChecked=true;
                    rbVergleich.Visibility = Visibility.Collapsed;
                    chkPcnt.Visibility = Visibility.Collapsed;
                    chkHauptKat.Visibility = Visibility.Collapsed;
                    cboTyp.Visibility=Visibility.Visible;
                    cboBereich.Visibility =Visibility.Collapsed;
                    break;
                case Global.eVariante.KategorieUmsätze:
                case Global.eVariante.EmpfängerUmsätze:
                    // Hidden rather than Collapsed keeps the layout space, and OnLoad checks for
                    // Visible, so no chart is drawn.
                    Grafik.Visibility = Visibility.Hidden;
                    break;
                case Global.eVariante.KategorieVergleich:
                case Global.eVariante.EmpfängerVergleich:
                // Handles the comparison variants and any variant not listed above.
                default:
                    Global.FillChartBereich(cboBereich);
                    Grafik.Visibility = Visibility.Visible;
                    cboBereich.Visibility=Visibility.Visible;
                    rbVerlauf.Visibility = Visibility.Visible;
                    rbVergleich.Visibility = Visibility.Visible;
                    chkPcnt.Visibility=Visibility.Visible;
                    chkHauptKat.Visibility = Visibility.Visible;
                    chkNurSumme.IsEnabled=!Global.gAusw.EinzelKto;
                    chkNurSumme.Visibility =Visibility.Collapsed;
                    chkNoSaldo.Visibility=Visibility.Collapsed;
                    // Draws in whichever mode the radios currently show.
                    if(rbVergleich.IsChecked.Value) StartZeigeChart();
                    else rbVerlauf_Click(null,null);
                break;
            }
        }

        /// <summary>
        /// Sets the chart background, disables the gradient, matches the tab control to the root
        /// grid, then refills the chart types with the first one selected.
        /// </summary>
        public void SetChart()
        {
            Global.SetChartBackground();
            aChart.WithoutGradient=true;
            tc.Background=grd.Background;
            FillChartTypes();
        }

        private void FillChartTypes()
        {
            Chart.FillChartTypes(cboTyp);
            cboTyp.SelectedIndex = 0;
        }

        /// <summary>
        /// Copies checkbox states into Global.gChart. The label checkbox is forced on after
        /// ShowLabels has already been copied, so this call only changes the checkbox.
        /// </summary>
        private void SetLookAndFeel()
        {
            if(!Global.gbLoad)return;            
            Global.gChart.BlackAndWhite=!chkFarbig.IsChecked.Value;
            Global.gChart.ShowLegend=chkLegende.IsChecked.Value;
            Global.gChart.ShowLabels=chkBesch.IsChecked.Value;
            Global.gChart.ShowPercent=chkPcnt.IsChecked.Value;
            Global.gChart.GridLinesX=chkGridLines.IsChecked.Value;
            if(chkPcnt.IsChecked.Value)chkBesch.IsChecked=true;
        }

        /// <summary>
        /// Reverse of SetLookAndFeel: chart flags come from Global.gChart and the other options
        /// from Global.gAusw.
        /// </summary>
        public void GetLookAndFeel()
        {
            chkFarbig.IsChecked = !Global.gChart.BlackAndWhite;
            chkLegende.IsChecked=Global.gChart.ShowLegend;
            chkBesch.IsChecked=Global.gChart.ShowLabels;
            chkPcnt.IsChecked=Global.gChart.ShowPercent;
            chkNurSumme.IsChecked=Global.gAusw.NurSumme;
            chkScaleGrafik.IsChecked=Global.gAusw.XZoomed;
            chkNoSaldo.IsChecked=Global.gAusw.NoSaldo;
            chkGridLines.IsChecked=Global.gAusw.Gridlines;
            if(chkPcnt.IsChecked.Value)chkBesch.IsChecked=true;

            // Selects the item whose Tag equals the chart's type number; if none matches, the
            // selection is left unchanged.
            foreach (ComboBoxItem item in cboTyp.Items)
            {
                int iTag=MibelixProcs.StringToInt(item.Tag.ToString());
                if(iTag==Global.gChart.ChartTypeAsInt)
                {
                    cboTyp.SelectedItem=item;
                    break;
                }
            }
            cboTyp_SelectionChanged(null,null);
        }

        /// <summary>
        /// NurSumme and NoSaldo exclude each other: checking one disables the other before the
        /// chart is redrawn.
        /// </summary>
        private void chkNurSumme_Click(object sender, RoutedEventArgs e)
        {
            if(!Global.gbLoad)return;
            Global.gAusw.NurSumme=chkNurSumme.IsChecked.Value;
            chkNoSaldo.IsEnabled=!Global.gAusw.NurSumme;
            StartZeigeChart();
        }

        /// <summary>
        /// Unlike most handlers, this one has no Global.gbLoad guard.
        /// </summary>
        private void chkHauptKat_Click(object sender, RoutedEventArgs e)
        {
            Global.gAusw.NurHauptKat=chkHauptKat.IsChecked.Value;
            StartZeigeChart();
        }

        private void chkNoSaldo_Click(object sender, RoutedEventArgs e)
        {
            if(!Global.gbLoad)return;
            Global.gAusw.NoSaldo=chkNoSaldo.IsChecked.Value;
            chkNurSumme.IsEnabled=!Global.gAusw.NoSaldo;
            StartZeigeChart();
        }

        private void btnFarbe_Click(object sender, RoutedEventArgs e)
        {
            if(!Global.gbLoad)return;
            Farbe frm = new Farbe();
            frm.SetWizard=Global.gfrmAusw.wiz;
            frm.ShowDialog();
            // Colours are reloaded from the database and the chart redrawn only when the dialog
            // returns true.
            if(frm.DialogResult.HasValue && frm.DialogResult.Value)
            {
                BralaLia.Farben.LeseFarben(Global.gDB);
                StartZeigeChart();
            }
        }

        private void cboTyp_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if(!Global.gbLoad)return;
            // Comparison mode ignores the chart type; otherwise SelectedItem must be non-null for
            // the cast below.
            if(rbVergleich.IsChecked.Value)return;
            ComboBoxItem item = (ComboBoxItem) cboTyp.SelectedItem;
            aChart.ChartTypeAsInt=(int)item.Tag;
        }

        private void chkFarbig_Click(object sender, RoutedEventArgs e)
        {
            if(!Global.gbLoad)return;
            aChart.BlackAndWhite= !chkFarbig.IsChecked.Value;
            // Reapplies the label setting after the colour change.
            chkBesch_Click(null,null);
        }

        private void chkLegende_Click(object sender, RoutedEventArgs e)
        {
            if(!Global.gbLoad)return;
            aChart.ShowLegend=chkLegende.IsChecked.Value;
            chkBesch_Click(null,null);
        }

        private void chkBesch_Click(object sender, RoutedEventArgs e)
        {
            if(!Global.gbLoad)return;
            aChart.ShowLabels=chkBesch.IsChecked.Value;
        }

        private void chkPcnt_Click(object sender, RoutedEventArgs e)
        {
            if(!Global.gbLoad)return;
            aChart.ShowPercent=chkPcnt.IsChecked.Value;
            // Showing percentages implies labels, so the label checkbox is forced on before it is
            // applied.
            if(chkPcnt.IsChecked.Value)chkBesch.IsChecked=true;
            chkBesch_Click(null,null);
        }

        /// <summary>
        /// Switches to progress mode: percentages and the range combo are hidden, and the type
        /// combo is shown.
        /// </summary>
        private void rbVerlauf_Click(object sender, RoutedEventArgs e)
        {
            if(!Global.gbLoad)return;
            if(!mLoad)return;
            chkPcnt.Visibility=Visibility.Collapsed;
            cboBereich.Visibility=Visibility.Hidden;
            cboTyp.Visibility=Visibility.Visible;
            cboTyp_SelectionChanged(null,null);
            if(_ZeigeChart) Chart.ZeigeChartVerlauf(aChart);
            Global.gAusw.Vergleich=false;
        }

        private void rbVergleich_Click(object sender, RoutedEventArgs e)
        {
            if(!Global.gbLoad)return;
            if(!mLoad)return;
            chkPcnt.Visibility=Visibility.Visible;
            cboBereich.Visibility=Visibility.Visible;
            cboTyp.Visibility=Visibility.Hidden;
            clsChartIntervals bereich = (clsChartIntervals)cboBereich.SelectedItem;

            // Comparison mode draws with the selected range.
            Chart.ZeigeChartVergleich(bereich,aChart);
            chkBesch_Click(sender,e);
            Global.gAusw.Vergleich=true;
        }

        private void cboBereich_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if(!Global.gbLoad)return;
            // Skipped while OnLoad is setting options, so refilling the range combo does not
            // trigger a redraw.
            if(!_ZeigeChart)return;
            clsChartIntervals bereich = (clsChartIntervals)cboBereich.SelectedItem;

            Chart.ZeigeChartVergleich(bereich,aChart);
        }

        public void chkColPcnt_Click(object sender, RoutedEventArgs e)
        {
            int colCount=grdAusw.Columns;
            Global.gAusw.colPcnt=chkColPcnt.IsChecked.Value;
            // The percent column is third from last; with 10 columns that is index 7. Checked
            // hides it.
            grdAusw.Column(colCount-3).Visibility= Global.gAusw.colPcnt ? Visibility.Collapsed : Visibility.Visible;
        }

        public void chkColSumme_Click(object sender, RoutedEventArgs e)
        {
            int colCount=grdAusw.Columns;
            Global.gAusw.colSumme=chkColSumme.IsChecked.Value;
            // The sum column is fourth from last; with 10 columns that is index 6.
            grdAusw.Column(colCount-4).Visibility= Global.gAusw.colSumme ? Visibility.Collapsed : Visibility.Visible;
        }

        private void chkScaleGrafik_Click(object sender, RoutedEventArgs e)
        {
            // Uses aChart's own width, not the width minus 170 used in StartZeigeChart.
            aChart.ScaleChartX(aChart.ActualWidth,chkScaleGrafik.IsChecked.Value);
            Global.gAusw.XZoomed=chkScaleGrafik.IsChecked.Value;
        }

        private void chkGridLines_Click(object sender, RoutedEventArgs e)
        {
            Global.gAusw.Gridlines=chkGridLines.IsChecked.Value;
            aChart.GridLinesX=Global.gAusw.Gridlines;
        }

        private void chkScaleGrafikY_Click(object sender, RoutedEventArgs e)
        {
            Global.gAusw.YZoomed=chkScaleGrafikY.IsChecked.Value;
            // Stores the Y zoom flag and applies it with the saved bounds.
            aChart.ScaleChart(Global.gAusw.GrafikMin,Global.gAusw.GrafikMax,Global.gAusw.YZoomed);
        }

        private void tc_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // Selecting the second tab (index 1) animates the chart to the tab height minus 40.
            if (tc.SelectedIndex==1)
            {
                Global.gChart.Animate(tc.ActualHeight-40);
            }
        }
    }
}
