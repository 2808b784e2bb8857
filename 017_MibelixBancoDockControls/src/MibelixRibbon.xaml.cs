/*
 * Drives a WPF ribbon user control. Init supplies the image source for the fixed buttons, and
 * LoadSettings then reads stored settings to apply the minimized state, the colors, the font size
 * and a user-editable group of favorite buttons. Favorites are stored as a '|'-joined label list.
 * AddAuto counts uses of favorite-eligible functions in the static _lstAuto, saves those counts as
 * '~'-joined "count|text" records, and once a count reaches CHECK_AUTO it offers, through a
 * dialog, to add that function as a favorite button. Left and right clicks on ribbon buttons
 * become a string key (the Tag, else the Label) that is handed out through the Click and Popup
 * events. Init must run before LoadSettings, because building favorite buttons looks up their
 * images in the image source that Init sets.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Controls.Ribbon;
using System.Windows.Documents;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using Mibelix.Banco.Option;
using Mibelix.Banco.Procs;


namespace Mibelix.Banco.DockControls
{
    /// <summary>
    /// Interaction logic for Ribbon.xaml
    /// </summary>
    public partial class MibelixRibbon : UserControl
    {
        /// <summary>
        /// Raised by ribbonButton_Click for a left click on a fixed or favorite button, with the
        /// key built there.
        /// </summary>
        public delegate void DelClick(string Key);
        public event DelClick Click;

        /// <summary>
        /// Raised by each CheckMinimized call when subscribed, whether or not the minimized state
        /// changed.
        /// </summary>
        public delegate void DelMinimizeChanged();
        public event DelMinimizeChanged MinimizeChanged;

        /// <summary>
        /// Raised by rbb_MouseRightButtonDown with a key built by the same rules as for Click;
        /// subscribers fill this control's ContextMenu, which is then opened.
        /// </summary>
        public delegate void PopupDel(string key);
        public event PopupDel Popup;

        public delegate void PopupClickEvent(string key);
        public event PopupClickEvent PopupClick;

        //- Variablen ------------------------------------------
        private MibelixImages mImages = null;
        /// <summary>
        /// Minimized state as tracked by CheckMinimized and the collapse and double-click handlers;
        /// it is read through IsMinimized.
        /// </summary>
        private bool mIsMinimized = false;
        /// <summary>
        /// Usage counters for favorite-eligible functions. Because the list is static, every
        /// instance shares it, and each LoadAuto call clears it and refills it from the stored
        /// setting.
        /// </summary>
        private static List<clsAuto> _lstAuto = new List<clsAuto>();

        // Grundfunktionen
        private string AllFavs =
            "Aufträge|Auslandsüberweisung|Auswertung|Beenden|Bekannte Lastschriften|Benutzer wechseln|" +
            "Budgetplanung|Chart|Dauerauftrag|Depot|Empfänger|Export|Freistellungsaufträge|Geplante Zahlungen|Handy laden|" +
            "Import|Kategorien|Kauf und Verkauf|Konten abrufen|Konten verwalten|Kontoauszüge|" +
            "Kostenstellen|Lastschrift|Orderbuch|Rechnungen|Regeln|Rücklastschriften|Sammelaufträge|Sammellastschrift|" +
            "Sammelüberweisung|Senden|Sofort-Export|Terminüberweisung|Übersicht|Überweisung|Umbuchung|Umsätze|Umsatzvorschau|" +
            "Verträge|Wiederkehrende Zahlungen|Zugänge / Medien";

        /// <summary>
        /// Functions that are never suggested as favorites, even though the favorites pool also
        /// lists some of them. IsFav checks this string first; the trailing '|' only ends the list.
        /// </summary>
        private string Grundfunktionen = "Übersicht|Überweisung|Umsätze|Umsatzliste|Auswertung|";


        /// <summary>
        /// Maps button labels to toolbar image names where the image name is not simply the
        /// lowercase label, e.g. "Übersicht" to "uebersicht". GetImage matches column 0 and loads
        /// the name in column 1.
        /// </summary>
        private string[,] ImageKeys = new string[,]
        {
            { "Konten verwalten", "konto" },
            { "Benutzer wechseln", "benutzer-wechseln" },
            { "Zugänge / Medien", "zugänge medien" },
            { "Konten abrufen", "abruf" },
            { "Übersicht","uebersicht" },
            { "Überweisung","ueberweisung" },
            { "Umsätze","umsaetze" }
        };


        public MibelixRibbon()
        {
            InitializeComponent();

            // The ribbon and the control both use the control itself as DataContext, so bindings
            // in the markup resolve against this instance's properties.
            ribbon.DataContext = this;
            this.DataContext = this;
        }

        #region Init


        /// <summary>
        /// Must run before LoadSettings or any other call that creates favorite buttons, because
        /// GetImage reads mImages.
        /// </summary>
        public void Init(MibelixImages images)
        {
            mImages = images;
            LoadImages();
        }

        /// <summary>
        /// Sets each fixed button's large image by its toolbar image name; rbbSQLServer and
        /// rbbSQLExport share the "sql" image.
        /// </summary>
        private void LoadImages()
        {
            rbbZurueck.LargeImageSource = mImages.ToolbarByName("zurueck").Image;
            rbbDrucken.LargeImageSource = mImages.ToolbarByName("druck").Image;
            rbbSuche.LargeImageSource = mImages.ToolbarByName("suche").Image;

            rbbUebersicht.LargeImageSource = mImages.ToolbarByName("uebersicht").Image;
            rbbUmsaetze.LargeImageSource = mImages.ToolbarByName("umsaetze").Image;
            rbbAbruf.LargeImageSource = mImages.ToolbarByName("abruf").Image;
            rbbAuswertung.LargeImageSource = mImages.ToolbarByName("auswertung").Image;
            rbbUeberweisung.LargeImageSource = mImages.ToolbarByName("ueberweisung").Image;

            rbbAnpassen.LargeImageSource = mImages.ToolbarByName("anpassen").Image;
            
          
            rbbExport.LargeImageSource = mImages.ToolbarByName("export").Image;
            rbbImport.LargeImageSource = mImages.ToolbarByName("import").Image;
            rbbDatenSichern.LargeImageSource = mImages.ToolbarByName("datensicherung").Image;
            rbbDatenWiederher.LargeImageSource = mImages.ToolbarByName("datenrücksicherung").Image;
            rbbArchiv.LargeImageSource = mImages.ToolbarByName("archivieren").Image;
            rbbUmzug.LargeImageSource = mImages.ToolbarByName("rechnerumzug").Image;
            rbbSQLServer.LargeImageSource = mImages.ToolbarByName("sql").Image;
            rbbSQLExport.LargeImageSource = mImages.ToolbarByName("sql").Image;
            rbbBeenden.LargeImageSource = mImages.ToolbarByName("beenden").Image;
            
            rbbKontoNeu.LargeImageSource = mImages.ToolbarByName("konto+").Image;
            rbbKonten.LargeImageSource = mImages.ToolbarByName("konto").Image;

            rbbZugaenge.LargeImageSource = mImages.ToolbarByName("zugänge medien").Image;
            rbbChip.LargeImageSource = mImages.ToolbarByName("kartenverw").Image;
            rbbKartenleser.LargeImageSource = mImages.ToolbarByName("kartenleser").Image;

            rbbBenutzerWechseln.LargeImageSource = mImages.ToolbarByName("benutzer-wechseln").Image;
            rbbBenutzerNeu.LargeImageSource = mImages.ToolbarByName("benutzer+").Image;
            rbbBenutzerEdit.LargeImageSource = mImages.ToolbarByName("benutzer").Image;
            rbbBenutzerLoeschen.LargeImageSource = mImages.ToolbarByName("benutzer-").Image;
            rbbBenutzerRechte.LargeImageSource = mImages.ToolbarByName("rechte").Image;

            rbbEmpfänger.LargeImageSource = mImages.ToolbarByName("empfänger").Image;
            rbbKategorien.LargeImageSource = mImages.ToolbarByName("kategorien").Image;
            rbbRegeln.LargeImageSource = mImages.ToolbarByName("regeln").Image;
            rbbKostenstellen.LargeImageSource = mImages.ToolbarByName("kostenstellen").Image;

            rbbExtrasOptionen.LargeImageSource = mImages.ToolbarByName("optionen").Image;
            rbbLayout.LargeImageSource = mImages.ToolbarByName("colors").Image;
            rbbExtrasFreischalt.LargeImageSource = mImages.ToolbarByName("freischalt").Image;
            rbbExtrasUpdate.LargeImageSource = mImages.ToolbarByName("update_pruefen").Image;
            rbbExtrasTaschenrechner.LargeImageSource = mImages.ToolbarByName("calculator").Image;
            rbbExtrasFestgeld.LargeImageSource = mImages.ToolbarByName("festgeldvergleich").Image;
            rbbExtrasTagesgeld.LargeImageSource = mImages.ToolbarByName("tagesgeldvergleich").Image;
            
            rbbHilfeHandbuch.LargeImageSource = mImages.ToolbarByName("hilfe").Image;
            rbbHilfeInfo.LargeImageSource = mImages.ToolbarByName("produktinfo").Image;
            rbbHilfeInternet.LargeImageSource = mImages.ToolbarByName("internet").Image;
            rbbHilfeNeu.LargeImageSource = mImages.ToolbarByName("alfbanco10").Image;
            rbbHilfeDemoDaten.LargeImageSource = mImages.ToolbarByName("demodaten").Image;
            rbbHilfeSupport.LargeImageSource = mImages.ToolbarByName("support").Image;
            rbbHilfeFaq.LargeImageSource = mImages.ToolbarByName("faq").Image;
            rbbHilfeForum.LargeImageSource = mImages.ToolbarByName("forum").Image;
            rbbHilfeVerbindung.LargeImageSource = mImages.ToolbarByName("wifi").Image;
            rbbHilfeFernwartung.LargeImageSource = mImages.ToolbarByName("fernwartung").Image;
            rbbHilfeProtokolle.LargeImageSource = mImages.ToolbarByName("sendeprotokoll").Image;
        }
        #endregion

        #region PublicMethods


        /// <summary>
        /// Both tests are substring matches on the '|'-joined lists, so a fragment also matches.
        /// "Konten" is found inside "Konten abrufen" and returns true, while "Umsätze" is found in
        /// Grundfunktionen and returns false before AllFavs is checked. An empty text is contained
        /// in any string, so it returns false.
        /// </summary>
        private bool IsFav(string Text)
        {
            if (Grundfunktionen.Contains(Text)) return false;

            return AllFavs.Contains(Text);
        }

        public bool IsMinimized { get { return mIsMinimized; } }

        /// <summary>
        /// Records one use of a function. A known entry is incremented only while its count is
        /// above zero, so an entry reset to 0 never counts again. Example: a new function starts at
        /// 1, and its sixth use brings the count to 6 (CHECK_AUTO) and shows the dialog. Each later
        /// use repeats the offer while no favorite button carries that label. The counts are saved
        /// after every eligible call, which also stores a reset made in ShowAddAuto.
        /// </summary>
        public void AddAuto(string Text)
        {
            try
            {
                if (IsFav(Text))
                {
                    // Ist der Begriff schon gesucht worden?
                    clsAuto auto = _lstAuto.Where(el => el.Text == Text).FirstOrDefault();
                    if (auto != null)
                    {
                        if (auto.Count > 0)
                        {
                            auto.Count++;
                            if (auto.Count >= CHECK_AUTO)
                            {
                                // Besteht der Favorit noch nicht?
                                if (FavExists(Text) == false)
                                {
                                    ShowAddAuto(auto);
                                }
                            }
                        }
                    }
                    else
                    {
                        // The customization button itself is never counted.
                        if (Text != "Anpassen")
                        {
                            auto = new clsAuto();
                            auto.Count = 1;
                            auto.Text = Text;

                            _lstAuto.Add(auto);
                        }
                    }

                    // Favoriten abspeichern
                    SaveAuto();
                }
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.ToString(), "AddAuto");
            }
        }

        public void SetFont()
        {
            try
            {
                string fs = BralaLia.ReadIni("Ribbon", "FontSize", true);
                int size = 8;
                int.TryParse(fs, out size);
                // If TryParse fails it leaves 0, which this clamp raises to 8; the accepted range
                // is 8 to 11.
                if (size < 8) size = 8;
                else if (size > 11) size = 11;
                try
                {
                }
                catch
                {
                    try
                    {
                    }
                    catch (Exception ex)
                    {
                        MessageBox.Show(ex.ToString(), "Ribbon_SetFont Arial, " + size.ToString());
                    }
                }
            }
            catch (Exception ex) { MessageBox.Show(ex.ToString(), "Ribbon_SetFont"); }
        }

        /// <summary>
        /// Setzt im Menü 'Extras' die Menüpunkte für die SQL Server
        /// </summary>
        /// <param name="isSQL"></param>
        public void SetSQLServer(bool isSQL)
        {
            // Exactly one of the two SQL items is shown. Hidden keeps the hidden item's space in
            // the layout, unlike Collapsed.
            if (isSQL)
            {
                rbbSQLExport.Visibility = System.Windows.Visibility.Visible;
                rbbSQLServer.Visibility = System.Windows.Visibility.Hidden;
            }
            else
            {
                rbbSQLExport.Visibility = System.Windows.Visibility.Hidden;
                rbbSQLServer.Visibility = System.Windows.Visibility.Visible;
            }
        }

        #endregion


        #region HelperMethods

        /// <summary>
        /// Applies the stored ribbon settings in order and then selects the start tab. ShowFavs
        /// builds buttons whose images come from mImages, so Init must have run first. Any
        /// exception is shown in a message box and skips the steps after it.
        /// </summary>
        public void LoadSettings()
        {
            try
            {
                LoadFontSize();
                CheckMinimized();
                ShowGrundfunktionen();
                // Replaces whatever counters another instance had loaded, because the list is
                // static.
                LoadAuto();
                ShowFavs(false);
                SetColors();
                tabStart.IsSelected = true;
            }
            catch (Exception ex) { MessageBox.Show(ex.ToString(), "LoadSettings"); }
        }

        /// <summary>
        /// The focused, checked and mouse-over backgrounds get the same brush as the normal
        /// background, so these states show no color change.
        /// </summary>
        public void SetColors()
        {
            Brush brushBG = BralaLia.Serializer.Colors.Farben.GetColor(Serialize.BanCoColors.eColors.Toolbar);
            this.Background = brushBG;
            this.Foreground = BralaLia.Serializer.Colors.Farben.GetColor(Serialize.BanCoColors.eColors.ToolbarFont);

            ribbon.Background = brushBG;
            ribbon.Foreground = this.Foreground;

            ribbon.FocusedBackground = this.Background;
            ribbon.CheckedBackground = this.Background;
            ribbon.MouseOverBackground = this.Background;
        }

        /// <summary>
        /// Appends one favorite button whose clicks go through ribbonButton_Click. The item count
        /// is read before the button is added, so the first ten buttons get key tips "0" to "9" and
        /// later ones get none.
        /// </summary>
        private void AddItem(string Text)
        {
            var rb = new RibbonButton();
            rb.Label = Text;
            rb.Click += new RoutedEventHandler(this.ribbonButton_Click);
           
            
            int count = grpFav.Items.Count;
            if (count < 10)
            {
                rb.KeyTip = count.ToString();
            }
            rb.LargeImageSource = GetImage(Text);

            rb.ContextMenu = null;


            // Only the "Senden" favorite gets a tooltip.
            if (Text=="Senden")
            {
                rb.ToolTip = "Alle offenen Aufträge senden";
            }
            grpFav.Items.Add(rb);

            rb = null;
        }

        /// <summary>
        /// Looks up the label in ImageKeys first; otherwise the lowercase label is used as the
        /// image name, so "Import" loads "import".
        /// </summary>
        private BitmapImage GetImage(string key)
        {

            for (int i =0; i<ImageKeys.GetLength(0); i++)
            {
                if (ImageKeys[i,0] == key)
                {
                    return mImages.ToolbarByName(ImageKeys[i, 1]).Image;
                }
            }

            return mImages.ToolbarByName(key.ToLower()).Image;
        }


        /// <summary>
        /// Parses the stored counters as '~'-separated "count|text" records; for example,
        /// "3|Export~6|Kategorien" gives two entries. Records without a '|' are skipped and fields
        /// after the second are ignored. A count that is not a number becomes 0, which AddAuto
        /// treats like a declined suggestion.
        /// </summary>
        private void LoadAuto()
        {
            try
            {
                int pos = 0;
                _lstAuto.Clear();
                string s = BralaLia.GetSetting(BralaLia.mibelixSettings.RibbonAuto);
                if (!string.IsNullOrWhiteSpace(s))
                {
                    string[] lines = s.Split('~');
                    while (pos < lines.Length)
                    {
                        string line = lines[pos];
                        pos++;

                        // This is a break, not a continue, so records after the first blank one
                        // are never read.
                        if (string.IsNullOrWhiteSpace(line)) { break; }

                        string[] data = line.Split('|');
                        if (data.Length > 1)
                        {
                            int count = 0;
                            try { count = int.Parse(data[0]); }
                            catch { }
                            var auto = new clsAuto { Count = count, Text = data[1] };
                            _lstAuto.Add(auto);
                        }
                    }
                }
            }
            catch (Exception ex) { MessageBox.Show(ex.Message, "Ribbon.LoadAuto"); }
        }

        private void SaveAuto()
        {
            try
            {
                int pos = 0;
                string s = "";
                foreach (var auto in _lstAuto)
                {
                    pos++;
                    // The '~' goes only between records, so a single record is stored as just
                    // "6|Kategorien".
                    if (!string.IsNullOrEmpty(s)) s += "~";
                    s += auto.Count.ToString() + "|" + auto.Text;
                }
                BralaLia.SetSetting(BralaLia.mibelixSettings.RibbonAuto, s);
            }
            catch (Exception ex) { MessageBox.Show(ex.Message, "Ribbon.SaveAuto"); }
        }

        /// <summary>
        /// Rebuilds the favorites group from the stored '|'-joined list. If nothing is stored, a
        /// default list of five names is written back and the counter check is skipped. The stored
        /// names "Konten" and "Benutzerwechsel" are shown with their full labels, and because
        /// SaveFavs stores labels, the full forms are what later saves write.
        /// </summary>
        private void ShowFavs(bool bCheckAuto)
        {
            try
            {
                string s = BralaLia.GetSetting(BralaLia.mibelixSettings.RibbonFavoriten);
                if (string.IsNullOrEmpty(s))
                {
                    s = "Konten|Benutzerwechsel|Import|Empfänger|Beenden";
                    bCheckAuto = false;
                    BralaLia.SetSetting(BralaLia.mibelixSettings.RibbonFavoriten, s);
                }
                string[] favs = s.Split('|');
                // CheckAuto must run before Clear, because it inspects the buttons still shown.
                if (bCheckAuto) CheckAuto(grpFav, favs);
                grpFav.Items.Clear();
                int i = 0;
                foreach (string fav in favs)
                {
                    string bezeichnung = fav;
                    if (fav == "Konten") bezeichnung = "Konten verwalten";
                    else if (fav == "Benutzerwechsel") bezeichnung = "Benutzer wechseln";
                    i++;
                    AddItem(bezeichnung);
                }
            }
            catch (Exception ex) { MessageBox.Show(ex.Message, "Ribbon.ShowFavs"); }
        }

        /// <summary>
        /// The basic-functions group is shown only while the MenuGrundfunktionen flag is set;
        /// Hidden keeps its space in the tab.
        /// </summary>
        private void ShowGrundfunktionen()
        {
            if (BralaLia.Flag.MenuGrundfunktionen)
            {
                rbgGrund.Visibility = System.Windows.Visibility.Visible;
            }
            else
            {
                rbgGrund.Visibility = System.Windows.Visibility.Hidden;
            }
        }
        /// <summary>
        /// Does nothing unless the RibbonAuto flag is on. Accepting adds the button. Declining sets
        /// the count to 0, which AddAuto then saves and never increments again, so that function is
        /// not offered again.
        /// </summary>
        private void ShowAddAuto(clsAuto auto)
        {
            try
            {
                if (BralaLia.GetFlag(BralaLia.mibelixFlags.RibbonAuto))
                {
                    BitmapImage img = GetImage(auto.Text);

                    frmRibbonAuto frm = new frmRibbonAuto(img, auto.Text);
                    frm.ShowDialog();
                    if (frm.Result)
                    {
                        AddToFavs(auto.Text);
                    }
                    else
                    {
                        auto.Count = 0;
                    }
                }
            }
            catch (Exception ex) { MessageBox.Show(ex.Message, "Ribbon.ShowAddAuto"); }
        }


        /// <summary>
        /// Adds the button and stores the whole favorites list at once, so the new label is still
        /// there at the next ShowFavs.
        /// </summary>
        private void AddToFavs(string Text)
        {
            try
            {
                AddItem(Text);
                SaveFavs();
            }
            catch (Exception ex) { MessageBox.Show(ex.Message, "Ribbon.AddToFavs"); }
        }

        /// <summary>
        /// Joins the labels of all favorite buttons with '|' in their shown order, which is the
        /// format ShowFavs reads.
        /// </summary>
        private void SaveFavs()
        {
            try
            {
                StringBuilder sb = new StringBuilder();
                foreach (RibbonButton rb in grpFav.Items)
                {
                    if (rb != null)
                    {
                        if (sb.Length > 0) sb.Append("|");
                        sb.Append(rb.Label);
                    }
                }
                string s = sb.ToString();
                BralaLia.SetSetting(BralaLia.mibelixSettings.RibbonFavoriten, s);
            }
            catch (Exception ex) { MessageBox.Show(ex.Message, "Ribbon.SaveFavs"); }
        }

        /// <summary>
        /// Compares the text with each button label exactly. On an exception it reports the error
        /// and returns false, which lets AddAuto offer the dialog.
        /// </summary>
        private bool FavExists(string Text)
        {
            try
            {
                foreach (RibbonButton rb in grpFav.Items)
                {
                    if (rb != null)
                    {
                        if (rb.Label == Text)
                        {
                            return true;
                        }
                    }
                }
                return false;
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message, "Ribbon.FavExists");
                return false;
            }
        }

        /// <summary>
        /// For each shown favorite whose Content text is missing from the new list, resets a
        /// positive counter with the same text to 0. The counters are saved only if at least one
        /// changed, so a removed favorite is not offered again.
        /// </summary>
        private void CheckAuto(RibbonGroup grpFav, string[] favs)
        {
            try
            {
                bool b = false;
                foreach (RibbonButton rb in grpFav.Items)
                {
                    if (rb != null)
                    {
                        bool bOK = false;

                        foreach (string fav in favs)
                        {
                            if (rb.Content.ToString() == fav)
                            {
                                bOK = true;
                                break;
                            }
                        }

                        if (!bOK)
                        {
                            foreach (var auto in _lstAuto)
                            {
                                if (auto.Text == rb.Content.ToString())
                                {
                                    if (auto.Count > 0)
                                    {
                                        auto.Count = 0;
                                        b = true;
                                    }
                                }
                            }
                        }
                    }
                }

                if (b)
                {
                    SaveAuto();
                }
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message, "Ribbon.CheckAuto");
            }
        }


        #endregion

        #region Events
        /// <summary>
        /// Builds the key from the Tag, or from the Label when the Tag is missing or empty. Any key
        /// starting with "Zugänge" becomes "Zugang", so "Zugänge / Medien" is reported as "Zugang".
        /// Without subscribers, the click raises nothing.
        /// </summary>
        private void ribbonButton_Click(object sender, RoutedEventArgs e)
        {
            RibbonButton rb = sender as RibbonButton;
            if (rb != null)
            {
                string key = "";
                if (rb.Tag!=null) key= rb.Tag.ToString();
                if (key=="") key  = rb.Label;

                if (key.StartsWith("Zugänge")) key = "Zugang";

                if (Click != null) Click(key);
            }
        }

        /// <summary>
        /// Opens the customization dialog with the favorites pool. Only when the dialog reports
        /// success are the group visibility, the favorites, the minimized state and the font size
        /// reloaded from the settings; colors and counters are not reloaded here.
        /// </summary>
        private void rbbAnpassen_Click(object sender, RoutedEventArgs e)
        {
            var frm = new frmRibbonAnpassen(AllFavs);
            frm.ShowDialog();

            if (frm.Result)
            {
                ShowGrundfunktionen();
                ShowFavs(false);
                CheckMinimized();
                LoadFontSize();
            }

        }


        #endregion



        /// <summary>
        /// Brings the ribbon into line with the RibbonMinimized flag and updates mIsMinimized only
        /// when the ribbon state actually changes.
        /// </summary>
        private void CheckMinimized()
        {
            if (BralaLia.GetFlag(BralaLia.mibelixFlags.RibbonMinimized))
            {
                if (!ribbon.IsMinimized)
                {
                    ribbon.IsMinimized = true;
                    mIsMinimized = true;
                }
            }
            else
            {
                if (ribbon.IsMinimized)
                {
                    ribbon.IsMinimized = false;
                    mIsMinimized = false;
                }
            }

            if (MinimizeChanged != null) MinimizeChanged();

        }

        /// <summary>
        /// A value outside 9 to 15 falls back to 12, including an unparsable one, for which
        /// TryParse leaves 0.
        /// </summary>
        private void LoadFontSize()
        {
            string ss = BralaLia.GetSetting(BralaLia.mibelixSettings.RibbonFontSize);
            int i;
            int.TryParse(ss, out i);
            if (i < 9 || i > 15) i = 12;

            ribbon.FontSize = i;
        }

        /// <summary>
        /// Number of recorded uses at which AddAuto starts offering a function as a favorite.
        /// </summary>
        private const int CHECK_AUTO = 6;

        /// <summary>
        /// Only ever sets the tracked state to minimized; neither this handler nor the double-click
        /// handler sets it back.
        /// </summary>
        private void Ribbon_Collapsed(object sender, RoutedEventArgs e)
        {
            if (!mIsMinimized)
            {
                mIsMinimized = true;
            }
        }

        /// <summary>
        /// Same one-way update, triggered by a double-click on a tab.
        /// </summary>
        private void Tab_MouseDoubleClick(object sender, MouseButtonEventArgs e)
        {
            if (!mIsMinimized)
            {
                mIsMinimized = true;
            }
        }

        private void TabStart_PreviewMouseDoubleClick(object sender, MouseButtonEventArgs e)
        {
        }


        /// <summary>
        /// One usage counter: Text is the label or key passed to AddAuto, and Count is its number
        /// of uses, where 0 stops further counting.
        /// </summary>
        private class clsAuto
        {
            public int Count { get; set; }
            public string Text { get; set; }
        }

        /// <summary>
        /// Runs only when Popup has subscribers. It builds the key the same way ribbonButton_Click
        /// does, gives the control a fresh empty ContextMenu for the handler to fill, raises Popup,
        /// and then opens whatever menu is set afterwards.
        /// </summary>
        private void rbb_MouseRightButtonDown(object sender, MouseButtonEventArgs e)
        {
            if (Popup != null)
            {
                RibbonButton rb = sender as RibbonButton;
                if (rb != null)
                {
                    string key = "";
                    if (rb.Tag != null) key = rb.Tag.ToString();
                    if (key == "") key = rb.Label;

                    if (key.StartsWith("Zugänge")) key = "Zugang";

                    this.ContextMenu = new ContextMenu();
                    
                    Popup(key);

                    var conMenu = this.ContextMenu;
                    // The handler may replace or null ContextMenu; a null menu is neither
                    // watched nor opened.
                    if (conMenu != null)
                    {
                        conMenu.Closed += ConMenu_Closed;
                        conMenu.IsOpen = true;                      
                    }

                }
            }
        }

        /// <summary>
        /// Clears the menu once it closes, so each right click starts from a new empty menu created
        /// in rbb_MouseRightButtonDown.
        /// </summary>
        private void ConMenu_Closed(object sender, RoutedEventArgs e)
        {
            this.ContextMenu = null;
        }
    }
}
