/*
 * Holds the grid layer's shared state in static fields: the owner window, images, colours, account
 * and category collections, grid mode, running totals, fixed message texts and image URIs. Table
 * layouts come from two sources: LoadColumnsFromDefault reads Options.aop10 from the configured
 * folder with a serializer of its own, while LoadGrid asks the shared BralaLia.Serializer.
 * GetIsDarkMode and TextFarbeMarkiert both read grdCustom, so its colours must be set before they
 * are used. SucheFromDaten rebuilds a search object from one delimited string, and FindUid
 * searches the visual tree for an element by Uid.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.IO;
using System.Security.RightsManagement;
using System.Windows;
using System.Windows.Media;
using System.Windows.Media.Animation;
using Mibelix.Banco.Auswertung;
using Mibelix.Banco.Controls;
using Mibelix.Banco.Hbci;
using Mibelix.Banco.Option;
using Mibelix.Banco.Procs;
using Mibelix.Banco.Grids;
using Mibelix.Banco.Serialize;
using static Mibelix.Banco.Option.BralaLia;
using static Mibelix.Banco.Option.clsFarben;
using static System.Net.Mime.MediaTypeNames;

namespace Mibelix.Banco.Grids
{
    public static class Global
    {
        public enum eAutoCompleteModus
        {
            None,
            Name,
            BLZ,
            BIC,
            Kat,
            Umbuch,
            UmbOff
        }
        /// <summary>
        /// Every field below is public, static and writable, so any code in the process can replace
        /// it and every reader sees the new value at once. Nothing here synchronises access between
        /// threads.
        /// </summary>
        public static Window Owner = null;

        public static MibelixImages gImages;
        public static clsFarben gFarben;

        public static mibelixKontoTyp gAktivKontoTyp = mibelixKontoTyp.mibelixKt_all;

        public static double MIN_WIDTH_DATUM_8 = 50;
        public static double MIN_WIDTH_DATUM_10 = 60;
        public static double MIN_WIDTH_DATUM_12 = 70;

        public static double MIN_WIDTH_BETRAG_8 = 50;
        public static double MIN_WIDTH_BETRAG_10 = 60;
        public static double MIN_WIDTH_BETRAG_12 = 70;

        public static MibelixBPD BPD = new MibelixBPD();


        public static clsCustomGrid grdCustom = new clsCustomGrid();
        public static bool IsDarkMode = false;
        public static MibelixKategorien gKat;
        public static MibelixKonten gKonten;
        public static MibelixKonten gKontenInaktiv;
        public static List<KontoDaten> gKontoliste;
        public static int gLfdNummer = 0;
        public static MibelixGridBase.eModus gModus = MibelixGridBase.eModus.Auf_Offen;
        public static bool gUmsGeladen = false;
        public static bool gPlanung = false;
        public static bool gCheckKatExpand = false;
        public static List<int> KatIDs = new List<int>();
        public static List<bool> KatExpanded = new List<bool>();
        public static double dpi = 1;
        public static GridTable UmsGT;
        /// <summary>
        /// Reads grdCustom on each access rather than caching, so changing grdCustom's colour, or
        /// replacing grdCustom itself, changes what later callers get.
        /// </summary>
        public static Brush TextFarbeMarkiert
        {
            get
            {
                return grdCustom.TextFarbeMarkiert;
            }
        }
        /// <summary>
        /// Searches depth-first: each child is tested, then its whole subtree is searched before
        /// the next sibling, so the first match in that order wins. Children that are not UIElement
        /// are skipped together with everything below them. Returns null if no element has the Uid,
        /// and the recursion goes as deep as the tree.
        /// </summary>
        public static UIElement FindUid(this DependencyObject parent, string uid)
        {
            var count = System.Windows.Media.VisualTreeHelper.GetChildrenCount(parent);
            if (count == 0) return null;

            for (int i = 0; i < count; i++)
            {
                var el = System.Windows.Media.VisualTreeHelper.GetChild(parent, i) as UIElement;
                if (el == null) continue;
                if (el.Uid == uid) return el;
                // el is reused to hold the subtree result, and a null here lets the loop go on to
                // the next sibling.
                el = el.FindUid(uid);
                if (el != null) return el;
            }
            return null;
        }
        public static SolidColorBrush scbRechte;
        public static Brush scbUmsRead;
        public static Brush scbNegativ;
        public static string BETRAG_NO_SHOW = "XXXX";
        public static string EXIT_SUCHE = "EXIT_SUCHE";
        public static string UMS_HIDE_TEXT = "Umsatz vorhanden, aber in der kostenlosen Basis-Version nicht sichtbar";
        public static string KEINE_DATEN_UMS = "Für dieses Konto und den gewählten Zeitraum sind keine Umsätze vorhanden";
        public static string KEINE_DATEN_UMS_KONTO = "Für dieses Konto sind Umsätze nicht verfügbar. Bitte wählen Sie ein anderes Konto oder eine andere Funktion";
        public static string KEINE_DATEN = "Es sind keine Daten vorhanden";
        public static string KEINE_DATEN_VERTRAEGE = "Bitte klicken Sie auf 'Umsätze durchsuchen', um wiederkehrende Zahlungen zu finden und die erkannten Verträge bereitzustellen.";
        public static string KEINE_DATEN_KONTO = "Für dieses Konto sind diese Daten nicht verfügbar. Bitte wählen Sie ein anderes Konto oder eine andere Funktion";
        /// <summary>
        /// Pack URIs are only resolved when an image is loaded from them, so a wrong resource path
        /// shows up at that point and not when this class is initialised.
        /// </summary>
        public static Uri uriPlus = new Uri("pack://application:,,,/MIBELIXBanCo10;component/Resources/add_circle_16dp_01B1D1.png");
        public static Uri uriMinus = new Uri("pack://application:,,,/MIBELIXBanCo10;component/Resources/remove_circle_16dp_01B1D1.png");
        public static Uri uriFileDark = new Uri("pack://application:,,,/MIBELIXBanCo10;component/Resources/paperclip_black16.png");
        public static Uri uriFileLight = new Uri("pack://application:,,,/MIBELIXBanCo10;component/Resources/paperclip_white16.png");
        public static double gEinnahmen = 0;
        public static double gAusgaben = 0;
        public static double gEndSaldo = 0;
        public static bool gSumme = false;
        public static ObservableCollection<CBColumnItems> CBItems = new ObservableCollection<CBColumnItems>();
        public static int gAnzChecks = 0;
        public static List<MibelixKostenstelle> gKostenstelle;

        public static bool gbExpandGrid = true;
        public static bool NullAnzeigen = true;

        public static double dUmsGridWidth = 0;
        public static bool mbPayPalKonto = false;
        public static bool mbPayPalShort = false;
        public static int mNachkommastellen = 6;
        public static List<string> gCellImages = new List<string>();

        public const string BGT_SOLL_IST_INFO = "Info";
        public const string BGT_SOLL_IST_NULL = "null";

        /// <summary>
        /// Each call opens a new serializer on Options.aop10 in FixData. The setting is joined
        /// directly to the file name, so it must end with a path separator. A missing file, a
        /// missing key or an exception each shows a message box and returns null.
        /// </summary>
        public static GridTable LoadColumnsFromDefault(string Key)
        {
            try
            {
                // Message texts from here on include the key or the full path built here, which
                // helps tell a wrong folder setting from a layout key that is missing.
                string spath = BralaLia.GetSetting(mibelixSettings.BankOFolder) + "Options.aop10";

                if (File.Exists(spath))
                {
                    MibelixSerializer _serializer = new MibelixSerializer(spath);
                    GridTable gtRead= _serializer.Grid(Key);
                    if (gtRead != null)
                    {
                        return gtRead;
                    }
                    MessageBox.Show("Konnte Tabellenbeschreibung für die Seite >" + Key + "< nicht finden.\r\n" + spath, "Global:LoadColumnsFromDefault", MessageBoxButton.OK, MessageBoxImage.Warning);
                    return null;
                }
                else
                {
                    MessageBox.Show("Die Datei >" + spath + "< existiert nicht!", "Global:LoadColumnsFromDefault", MessageBoxButton.OK, MessageBoxImage.Error);
                }
            }
            catch (Exception ex)
            {
                MessageBox.Show("Ein Fehler ist aufgetreten" + ex.ToString(), "Global:LoadColumnsFromDefault", MessageBoxButton.OK, MessageBoxImage.Error);
            }
            return null;
        }
            
        /// <summary>
        /// Uses the shared BralaLia.Serializer rather than reading the file. An empty key or a
        /// null serializer returns null without any message, and a null from Grid is passed on
        /// unreported.
        /// </summary>
        public static GridTable LoadGrid(string mKey)
        {
            try
            {
                if (!string.IsNullOrEmpty(mKey))
                {
                    MibelixSerializer ser = BralaLia.Serializer;
                    if (ser != null)
                    {
                        GridTable gtRead = ser.Grid(mKey);
                        return gtRead;
                    }
                }
            }
            catch (Exception ex)
            {
                MessageBox.Show("Ein Fehler ist aufgetreten: " + ex.ToString(), "Global:LoadGrid: " + mKey, MessageBoxButton.OK, MessageBoxImage.Error);
            }
            return null;
        }
        /// <summary>
        /// Produces the key on its own line, then one CRLF-ended line per column with tab-separated
        /// name and value pairs. A null table throws at gt.Key, and a table without columns gives
        /// only the key line.
        /// </summary>
        public static string GetGridTableAsText(GridTable gt)
        {
            string sAusgabe = gt.Key + "\r\n";
            foreach (GridColumn col in gt.Columns)
            {
                sAusgabe += "Name: " + col.Name + ",\t Binding: " + col.Binding + ",\t Index: " + col.Index +
                    ",\t Width: " + col.Width + ",\t WidthUnit: " + col.WidthUnit +
                    ",\t Align: " + col.Align + ",\t Flag: " + col.Flag +
                    ",\t Typ: " + col.Type + "\r\n";
            }
            return sAusgabe;
        }

        public static void GetIsDarkMode()
        {
            // The cast throws if TextFarbe holds a brush that is not a SolidColorBrush, and a null
            // brush throws when Color is read on the next line. The alpha channel is ignored.
            var solidColorBrush = (SolidColorBrush) grdCustom.TextFarbe;
            Color color = solidColorBrush.Color;
            byte R = color.R;
            byte G = color.G;
            byte B = color.B;

            // Lightness of the text colour
            double lightness = (0.2126 * R + 0.7152 * G + 0.0722 * B);

            // The weights sum to 1, so lightness runs from 0 to 255 and 128 is just above the
            // midpoint. White text (255,255,255) gives 255 and true; black gives 0 and false; pure
            // green (0,255,0) gives about 182.4 and true; pure red gives about 54.2 and false.
            // Light text is taken to mean dark mode.
            IsDarkMode = lightness > 128;
        }
        public static MibelixUmsSuche SucheFromDaten(string sDaten)
        {
            // A tab-separated string is tried first. If it has no tab, the split yields a single
            // part, and the string is split again on '§' instead.
            string[] s1 = sDaten.Split('\t');
            if (s1.Length < 2)
                s1 = sDaten.Split('§');
            // Parts 0 to 18 are required, so fewer than 19 parts throws an index exception. Parts
            // 19 to 22 are optional and default to false, so a 19-part string leaves
            // NurLastschrift, NurNotAuswertung, UnterKats and Heute all false. Each flag is true
            // only for exactly "1"; "true" or " 1" gives false.
            MibelixUmsSuche _Suche = new MibelixUmsSuche {
                optBereich = MibelixProcs.StringToInt(s1[0]),
                BereichNummer = MibelixProcs.StringToInt(s1[1]),
                Von = MibelixProcs.ConvHbci2Date(s1[2]),
                Bis = MibelixProcs.ConvHbci2Date(s1[3]),
                Text = s1[4],
                Text2 = s1[5],
                optText = MibelixProcs.StringToInt(s1[6]),
                Felder = MibelixProcs.StringToInt(s1[7]),
                Konto = MibelixProcs.StringToInt(s1[8]),
                KontoGruppe = MibelixProcs.StringToInt(s1[9]),
                Gruppe = s1[10] == "1" ? true : false,
                Kategorie = MibelixProcs.StringToInt(s1[11]),
                Markierung = s1[12],
                Betrag = MibelixProcs.StringToInt(s1[13]),
                Betrag1 = MibelixProcs.BetragWert(s1[14]),
                Betrag2 = MibelixProcs.BetragWert(s1[15]),
                Steuer = MibelixProcs.StringToInt(s1[16]),
                NurUngelesen = s1[17] == "1" ? true : false,
                NurDatei = s1[18] == "1" ? true : false,
                NurLastschrift = s1.Length > 19 ? s1[19] == "1" ? true : false : false,
                NurNotAuswertung = s1.Length > 20 ? s1[20] == "1" ? true : false : false,
                UnterKats = s1.Length > 21 ? s1[21] == "1" ? true : false : false,
                Heute = s1.Length > 22 ? s1[22] == "1" ? true : false : false
            };
            // When Heute is set, the end date parsed from part 3 is discarded and replaced with
            // the current time.
            if (_Suche.Heute)
                _Suche.Bis = DateTime.Now;
            // Called only after Bis has its final value, so it sees the date set for Heute and not
            // the parsed one.
            _Suche.IsNurZeitraum();
            return _Suche;
        }

    }
}
