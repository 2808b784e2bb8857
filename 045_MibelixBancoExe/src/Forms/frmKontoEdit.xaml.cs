/*
 * Shows a paged dialog that edits one bank account or, in a second mode, only the bank access
 * data, and writes the input back to the Konten and BankDaten tables. The constructors pick the
 * mode and call pInitForm or pInitFormZugang, which build the tab controls around one shared
 * Zugang object and add the pages that fit the account type. On Loaded the stored account and bank
 * rows are read and pushed into the tabs. The wizard's forward button runs SaveDetails, which
 * checks and writes the account row and, for accounts with online access, hands off to SaveBank
 * for the bank row. Both buttons and Unloaded release the tabs through CloseAll.
 */
using System;
using System.Data;
using System.Windows;
using System.Windows.Controls;

using Mibelix.Banco.Db;
using Mibelix.Banco.Exe.Pages;
using Mibelix.Banco.Exe.Tabs;
using Mibelix.Banco.Option;
using Mibelix.Banco.Procs;

namespace Mibelix.Banco.Exe.Forms
{
  public partial class frmKontoEdit : MibelixFormBase
  {
    /// <summary>
    /// True for the four offline account kinds; set in pInitForm from the type passed in, and used
    /// by loading and saving to skip bank access handling.
    /// </summary>
    public bool OfflineKto;
    /// <summary>
    /// True only in the access-data mode started with a bank ID; then pInitFormZugang adds the
    /// access and PIN pages and Loaded retitles the dialog.
    /// </summary>
    public bool ShowZugang;
    /// <summary>
    /// Index of the page to open after loading; MibelixFormBase_Loaded uses it only when it is
    /// above 0 and below the wizard's page count.
    /// </summary>
    public int ShowTab;

    /// <summary>
    /// Sort bookkeeping: OldNr is read from the stored account on load, NewNr is derived from the
    /// sort combo on save, and SortChanged becomes true when the two differ.
    /// </summary>
    public bool SortChanged;
    public int OldNr;
    public int NewNr;

    /// <summary>
    /// One control per page; each is kept for the form's lifetime and released and nulled by
    /// CloseAll.
    /// </summary>
    private KontoEditKontoDaten tabKonto;
    private KontoEditZugang tabZugang;
    private KontoEditPin tabPin;
    private KontoEditLimits tabLimits;
    private KontoEditAbfrage  tabAbfrage;
    private KontoEditAdresse  tabAdresse;

    /// <summary>
    /// Shared state handed to several tabs, so their edits and the choice made in InstitutWaehlen
    /// end up in one object that SaveDetails and SaveBank read back.
    /// </summary>
    public Mibelix.Banco.Exe.Tabs.KontoEdit.clsZugangsDaten Zugang = new Mibelix.Banco.Exe.Tabs.KontoEdit.clsZugangsDaten();

    /// <summary>
    /// Copies the identifying fields of the KontoDaten into a GridDaten so that all account
    /// constructors go through pInitForm.
    /// </summary>
    public frmKontoEdit(KontoDaten konto, int showTab)
    {
      ShowZugang = false;
      this.Zugang.KontoDaten = true;
      this.ShowTab = showTab;
      GridDaten kto = new GridDaten() { BankID = konto.BankID, KontoID = konto.KontoID, KontoTyp = konto.KontoTyp };

      pInitForm(kto);
    }

    public frmKontoEdit(GridDaten kto)
    {
      ShowZugang = false;
      Zugang.KontoDaten = true;
      ShowTab = 0;
      pInitForm(kto);
    }

    public frmKontoEdit(GridDaten kto, int showTab)
    {
      ShowZugang = false;
      Zugang.KontoDaten = true;
      ShowTab = showTab;
      pInitForm(kto);
    }
    
    /// <summary>
    /// Access-data mode: Zugang.KontoDaten is false, so no account row is edited and SaveDetails
    /// goes straight to SaveBank.
    /// </summary>
    public frmKontoEdit(int BankID)
    {
      ShowZugang = true;
      Zugang.KontoDaten = false;
      ShowTab = 0;
      pInitFormZugang(BankID);
    }

    /// <summary>
    /// Builds the account-mode pages; OfflineKto has to be set here before the tabs exist, because
    /// the page set depends on it.
    /// </summary>
    private void pInitForm(GridDaten  kto)
    {
      mibelixKontoTyp KontoTyp;

      KontoTyp = kto.KontoTyp;

      // Online-KontoID und BankID gesetzt?
      OfflineKto = (KontoTyp == mibelixKontoTyp.Offline || KontoTyp == mibelixKontoTyp.OfflineDepot || KontoTyp == mibelixKontoTyp.OfflineRechnung || KontoTyp == mibelixKontoTyp.OfflineBauspar); 

      // A work area above 700 gets a fixed height of 750; smaller screens get the full work-area
      // height, e.g. 680 stays 680.
      InitializeComponent();
      if (SystemParameters.WorkArea.Height > 700)
        this.Height = 750;
      else
        this.Height = SystemParameters.WorkArea.Height;
      // Zugang is filled before the tabs are built, since each of these tabs receives it in its
      // constructor.
      Zugang.KontoTyp = KontoTyp;
      Zugang.BankID = kto.BankID;
      Zugang.KontoID = kto.KontoID; 
      tabKonto = new KontoEditKontoDaten (Zugang);
      tabPin = new KontoEditPin(Zugang);
      // The access tab gets the PIN tab so the two can work together; CloseAll clears that link
      // again.
      tabZugang = new KontoEditZugang(Zugang, tabPin);
      tabLimits = new KontoEditLimits();
      tabAbfrage = new KontoEditAbfrage(Zugang);
      tabAdresse = new KontoEditAdresse();

      // Offline accounts show only account data and limits. The other tabs are still created,
      // because SaveDetails and Loaded read their controls.
      if(OfflineKto == true)
      {
        wiz.AddPage("Konto-Daten", tabKonto, "");
        wiz.AddPage("Limits", tabLimits, "");
      }
      else
      {
        wiz.AddPage("Konto-Daten", tabKonto, "");
        // PayPal accounts get no access or PIN page; the access page also needs a positive BankID
        // and a false SscKonto.
        if(KontoTyp != mibelixKontoTyp.PayPal)
        {
          if(Zugang.SscKonto == false && Zugang.BankID > 0)
            wiz.AddPage("Zugänge / Medien", tabZugang, "");
          wiz.AddPage("PIN / Passwort", tabPin, "");
        }
        wiz.AddPage("Limits", tabLimits, "");
        wiz.AddPage("Abruf", tabAbfrage, "");
        wiz.AddPage("Anschrift", tabAdresse, "");
      }
    }
    /// <summary>
    /// Access-mode setup: no address tab is created here, and only the access and PIN pages are
    /// added.
    /// </summary>
    private void pInitFormZugang(int BankID)
    {
      InitializeComponent();
      // Same height rule as pInitForm with lower limits: a work area above 600 gives 700.
      if (SystemParameters.WorkArea.Height > 600)
        this.Height = 700;
      else
        this.Height = SystemParameters.WorkArea.Height;
      this.Zugang.BankID = BankID;
      tabKonto = new KontoEditKontoDaten(Zugang);
      tabPin = new KontoEditPin(Zugang);
      tabZugang = new KontoEditZugang(Zugang, tabPin);
      tabLimits = new KontoEditLimits();
      tabAbfrage = new KontoEditAbfrage(Zugang);

      if (ShowZugang)
      {
        wiz.AddPage("Zugänge / Medien", tabZugang, "");
        wiz.AddPage("PIN", tabPin, "");
      }
    }

    /// <summary>
    /// Closing without saving: the pages and tabs are released and nothing is written.
    /// </summary>
    private void wiz_BtnCloseClicked(object sender, EventArgs e)
    {
      this.wiz.CloseAllPages();
      CloseAll();
      this.Close();
    }

    /// <summary>
    /// The dialog closes only when SaveDetails returns true; after a failed check it stays open
    /// with the focus on the field in question.
    /// </summary>
    private void wiz_BtnForwardClicked(object sender, EventArgs e)
    {
      if (SaveDetails())
      {
        this.wiz.CloseAllPages();
        CloseAll();
        this.Close();
      }
    }
    
    /// <summary>
    /// Each tab is checked for null and nulled after Close, so a second call, such as from Unloaded
    /// after a button already closed the form, does nothing. The links back to Zugang and tabPin
    /// are cleared before closing.
    /// </summary>
    private void CloseAll()
    {
      if(tabAbfrage != null)
      {
        tabAbfrage.Zugang = null;
        tabAbfrage.Close();
        tabAbfrage = null;
      }
      if(tabKonto != null)
      {
        tabKonto.Close();
        tabKonto = null;
      }
      if(tabLimits != null)
      {
        tabLimits.Close();
        tabLimits = null;
      }
      if(tabPin != null)
      {
        tabPin.Close();
        tabPin = null;
      }
      if(tabZugang != null)
      {
        tabZugang.TabPin = null;
        tabZugang.Close();
        tabZugang = null;
      }
      if (tabAdresse != null)
      {
        tabAdresse.Close();
        tabAdresse = null;
      }
    }

    /// <summary>
    /// Returns false to keep the dialog open. In account mode it checks the input, writes the
    /// Konten row and then may call SaveBank; in access mode it only calls SaveBank.
    /// </summary>
    private bool SaveDetails()
    {
      string kpb = "";

      if (Zugang.KontoDaten)
      {
        mibelixKontoTyp KontoTypNeu, KontoTyp;
        bool institutNeu = false;

        // The type comes from the Tag of the selected combo item, not from Zugang.KontoTyp, so a
        // type changed on the page is what gets saved.
        var item = tabKonto.cboKontoTyp.SelectedItem as System.Windows.Controls.ComboBoxItem;
        KontoTyp = (mibelixKontoTyp)item.Tag;

        // Turning an offline account into an online kind (type 0 does not count) needs an existing
        // bank; without one the user must pick an institute or the save is abandoned.
        if (OfflineKto)
        {
          if(KontoTyp != 0 &&
             KontoTyp != mibelixKontoTyp.Offline &&
             KontoTyp != mibelixKontoTyp.OfflineDepot &&
             KontoTyp != mibelixKontoTyp.OfflineRechnung &&
             KontoTyp != mibelixKontoTyp.OfflineBauspar)
          {
            if (Zugang.BankID > 0 && clsDb.BankExists(Zugang.BankID))
            { }
            else
            {
              if (BralaLia.MsgBox("Möchten Sie dieses Offline-Konto in ein Online-Konto ändern und ein Institut zuordnen?", System.Windows.MessageBoxButton.YesNo, MessageBoxImage.Question) == System.Windows.MessageBoxResult.Yes)
              {
                clsForms.InstitutWaehlen(this.Zugang);
                institutNeu = true;
              }
              else
                return false;
            }
          }
        }

        KontoTypNeu = KontoTyp;

        // The rule depends on the kind: offline needs a number or a name of at least two
        // characters, e.g. number "1" with name "Giro" passes; PayPal needs a name; all others
        // need a BLZ of 5+ and a number of 3+ characters.
        if (OfflineKto || KontoTyp == mibelixKontoTyp.Offline)
        { //  Offline-Konto
          if (tabKonto.txtKontoNummer.Text.Length < 2 && tabKonto.txtKontoName.Text.Length < 2)
          {
            BralaLia.MsgBox("Bitte geben Sie eine Kontonummer oder einen Kontonamen ein!");
            tabKonto.txtKontoNummer.Focus();
            return false;
          }
        }
        else if(Zugang.KontoTyp == mibelixKontoTyp.PayPal)
        {
          if(tabKonto.txtKontoName.Text.Length < 2)
          {
            BralaLia.MsgBox("Bitte geben Sie einen Kontonamen ein!");
            tabKonto.txtKontoName.Focus();
            return false;
          }
        }
        else
        {
          if (tabKonto.txtKontoBlz.Text.Length < 5)
          {
            BralaLia.MsgBox("Bitte geben Sie eine korrekte Bankleitzahl ein!");
            tabKonto.txtKontoBlz.Focus();
            return false;
          }
          if (tabKonto.txtKontoNummer.Text.Length < 3)
          {
            BralaLia.MsgBox("Bitte geben Sie eine korrekte Kontonummer ein!");
            tabKonto.txtKontoNummer.Focus();
            return false;
          }
        }
        // Index 0 of the type combo counts as no choice.
        if (tabKonto.cboKontoTyp.SelectedIndex == 0)
        {
          BralaLia.MsgBox("Bitte wählen Sie einen Kontotyp!");
          tabKonto.cboKontoTyp.Focus();
          return false;
        }
        // IBAN and BIC are checked only while their fields are visible; a single space anywhere
        // rejects them.
        if(tabKonto.txtIban.Visibility == Visibility.Visible)
        {
          if (tabKonto.txtIban.Text.Contains(" "))
          {
            BralaLia.MsgBox("Bitte geben Sie eine gültige IBAN (ohne Leerzeichen) ein!");
            tabKonto.txtIban.Focus();
            return false;
          }
        }
        if (tabKonto.txtBic.Visibility == Visibility.Visible)
        {
          if (tabKonto.txtBic.Text.Contains(" "))
          {
            BralaLia.MsgBox("Bitte geben Sie eine gültige BIC (ohne Leerzeichen) ein!");
            tabKonto.txtBic.Focus();
            return false;
          }
        }
        if(KontoTypNeu == mibelixKontoTyp.Bauspar)
        {
          // A Bauspar account must pass the account's GVErlaubt check for "DKBUM", otherwise the
          // save stops.
          if(!User.Konten.ItemByID(Zugang.KontoID).GVErlaubt("DKBUM"))
          {
            BralaLia.MsgBox("Für dieses Konto wird kein Abruf von Bauspar-Umsätzen unterstützt!");
            return false;
          }
        }
     
        // The row must exist; a missing account ends the save before any field is set.
        var rsKonto = new RecordSet("SELECT * FROM Konten WHERE ID = " + Zugang.KontoID.ToString(), User.Db);
        if (rsKonto.EOF)
        {
          System.Windows.MessageBox.Show("Konto nicht gefunden: " + Zugang.KontoID.ToString());
          return false;
        }

        rsKonto.SetValue("KontoNummer", tabKonto.txtKontoNummer.Text);
        // For PayPal the text from the BLZ box goes into Medien instead of BLZ_Konto.
        if(Zugang.KontoTyp == mibelixKontoTyp.PayPal)
          rsKonto.SetValue("Medien", tabKonto.txtKontoBlz.Text);
        else
        {
          rsKonto.SetValue("BLZ_Konto", tabKonto.txtKontoBlz.Text);
          // BankID is written for online accounts and for offline accounts that just got an
          // institute, and then only if the KontoZugaenge function is allowed.
          if (!OfflineKto || institutNeu)
          {
            if (BralaLia.IsAllowed(BralaLia.mibelixFunctions.KontoZugaenge))
            {
              rsKonto.SetLong("BankID", this.Zugang.BankID);
            }
          }
        }
        rsKonto.SetValue("KontoName", tabKonto.txtKontoName.Text);

        // A second owner line is appended to the first after a tab character; a blank second line
        // stores the first line alone.
        if (string.IsNullOrWhiteSpace(tabKonto.txtKontoInhaber2.Text))
        {
          rsKonto.SetValue("Name", tabKonto.txtKontoInhaber1.Text);
        }
        else
        {
          rsKonto.SetValue("Name", tabKonto.txtKontoInhaber1.Text + "\t" + tabKonto.txtKontoInhaber2.Text);
        }
        rsKonto.SetValue("KundenID", tabKonto.txtKundenId.Text);
        rsKonto.SetValue("KontoWährung", tabKonto.txtWährung.Text);
        rsKonto.SetValue("UnterKonto", tabKonto.txtUnterkonto.Text);
        rsKonto.SetValue("Notiz", tabKonto.txtNotiz.Text);
        rsKonto.SetValue("IBAN", tabKonto.txtIban.Text);
        rsKonto.SetValue("BIC", tabKonto.txtBic.Text);
        rsKonto.SetValue("Strasse", tabAdresse.txtStrasse.Text);
        rsKonto.SetValue("Ort", tabAdresse.txtOrt.Text);
        rsKonto.SetLong("KontoTyp", (int)KontoTypNeu);
        // kpb gets a readable product name per type; type 0 maps to "Online- und Depot-Konto", and
        // other unlisted types leave it empty.
        switch (KontoTypNeu)
        {
          case mibelixKontoTyp.Online:
            kpb = "Online-Konto";
            break;
          case mibelixKontoTyp.Offline:
            kpb = "Offline-Konto";
            break;
          case mibelixKontoTyp.Depot:
            kpb = "Wertpapierdepot";
            break;
          case mibelixKontoTyp.OfflineDepot:
            kpb = "Offline-Wertpapierdepot";
            break;
          case mibelixKontoTyp.PayPal:
            kpb = "PayPal-Konto";
            break;
          case mibelixKontoTyp.OfflineRechnung:
            kpb = "Rechnungs-Konto";
            break;
          case mibelixKontoTyp.Bauspar:
            kpb = "Bauspar-Konto";
            break;
          default:
            if (KontoTypNeu == 0)
            { //  Online und Depot
              kpb = "Online- und Depot-Konto";
            }
            break;
        }
        // For SscKonto the branch text goes into Medien and the PIN onto the account row; any
        // exception while storing the PIN is ignored.
        if (Zugang.SscKonto)
        {
          rsKonto.SetValue("Medien", tabKonto.txtFiliale.Text);
          try
          {
            rsKonto.SetValue("PIN", tabPin.pwdPin.Password);
          }
          catch (Exception)
          { }
        }

        // The product name is stored only for offline, offline depot and PayPal accounts.
        if(OfflineKto || KontoTypNeu == mibelixKontoTyp.Offline || KontoTypNeu == mibelixKontoTyp.OfflineDepot || KontoTypNeu == mibelixKontoTyp.PayPal)
          rsKonto.SetValue("Kontoproduktbezeichnung", kpb);

        // The last sort entry stores -1, any other index i stores i + 1; with five entries, index
        // 4 gives -1 and index 2 gives 3.
        if (tabKonto.cboSort.SelectedIndex == tabKonto.cboSort.Items.Count - 1)
          NewNr = -1;
        else
          NewNr = tabKonto.cboSort.SelectedIndex + 1;
        if (NewNr != OldNr)
        {
          SortChanged = true;
        }
        rsKonto.SetLong("Nr", NewNr);
        rsKonto.SetValue("Icon", tabKonto.cboIcon.Text);
        rsKonto.SetValue("KontoMin", tabLimits.txtMin.Text);
        rsKonto.SetValue("KontoMax", tabLimits.txtMax.Text);
        rsKonto.SetValue("AnlageGrenze", "");
        // Abruf is the sum of the enum values of the ticked query boxes.
        int Abruf = 0;
        if (tabAbfrage.chkUmsAbfrage.IsChecked.Value)
          Abruf += (int)mibelixKontoAbruf.Umsatz;
        if (tabAbfrage.chkSdoAbfrage.IsChecked.Value)
          Abruf += (int)mibelixKontoAbruf.Saldo;
        if (tabAbfrage.chkDauAbfrage.IsChecked.Value)
          Abruf += (int)mibelixKontoAbruf.Sammler;
        if (tabAbfrage.chkTerAbfrage.IsChecked.Value)
          Abruf += (int)mibelixKontoAbruf.Termin;
        if (tabAbfrage.chkDepAbfrage.IsChecked.Value)
          Abruf += (int)mibelixKontoAbruf.Depot;
        if (tabAbfrage.chkAuszug.IsChecked.Value)
          Abruf += (int)mibelixKontoAbruf.Auszug;
        rsKonto.SetLong("Abruf", Abruf);
        // Turnus is the leading number of the selected interval text. With cboAuszugArt at index 1
        // the part before the first '.' is taken and negated, e.g. "3." gives -3; otherwise the
        // part before the first space is used, e.g. a text starting "7 " gives 7.
        int Turnus = 0;
        var auszugTurnus = tabAbfrage.cboAuszugTurnus.SelectedItem.ToString();
        if (tabAbfrage.cboAuszugArt.SelectedIndex == 1)
        {
          Turnus = -MibelixProcs.StringToInt(MibelixProcs.Left(auszugTurnus, auszugTurnus.IndexOf('.')));
        }
        else
        {
          Turnus = MibelixProcs.StringToInt(MibelixProcs.Left(auszugTurnus, auszugTurnus.IndexOf(' ')));
        }
        rsKonto.SetLong("AuszugTurnus", Turnus);
        rsKonto.SetValue("AuszugNext", tabAbfrage.DatumAuszugNext);

        // The new flags come from two check boxes; the stored Flags are masked with a fixed
        // constant and ORed in, so the bits the mask keeps survive the save.
        int Flags = 0;

        if (!tabAbfrage.chkLastCheck.IsChecked.Value)
          Flags |= (int)mibelixFlagsKonto.NotLagerfrist;
        if (tabKonto.chkEbicsSignatur.IsChecked.Value)
          Flags |= (int)mibelixFlagsKonto.EbicsSignatur;

        int OldFlags = rsKonto.GetLong("Flags") & 0xFFF7F7;
        rsKonto.SetLong("Flags", Flags | OldFlags);
        rsKonto.Update();
        // Bank data are saved only for non-SscKonto, non-PayPal online accounts with a positive
        // BankID; in that case SaveBank's result becomes the result of the whole save.
        if (!OfflineKto && !Zugang.SscKonto && KontoTypNeu != mibelixKontoTyp.PayPal && Zugang.BankID > 0)
          return SaveBank();
        else
          return true;
      }
      else
        return SaveBank();
    }
    /// <summary>
    /// Checks the access tab and writes the BankDaten row for Zugang.BankID. EBICS takes a short
    /// path; the other modes check BLZ, user, customer ID, URL, port, file path and TAN method
    /// before storing them.
    /// </summary>
    private bool SaveBank()
    {
      int ver = 0;
      string hbci;
      int hbciNeu = 0;
      bool NamePassChanged = false;
      int flags;

      var rsBank = new RecordSet("SELECT * FROM BankDaten WHERE ID = " + this.Zugang.BankID.ToString(), User.Db);
      // Inputs are trimmed in the text boxes themselves, so the user sees the trimmed values after
      // a failed check.
      tabZugang.txtBlz.Text = tabZugang.txtBlz.Text.Trim();
      tabZugang.txtBenutzer.Text = tabZugang.txtBenutzer.Text.Trim();
      tabZugang.txtKundenId.Text = tabZugang.txtKundenId.Text.Trim();
      tabZugang.txtUrl.Text = tabZugang.txtUrl.Text.Trim();
      
      if (this.Zugang.Modus == HbSecModus.Ebics)
      {
        // EBICS needs a user, a BLZ and a customer ID of at least two characters each.
        if (tabZugang.txtBenutzer.Text.Length < 2 | tabZugang.txtBlz.Text.Length < 2 | tabZugang.txtKundenId.Text.Length < 2)
        {
          BralaLia.MsgBox("Bitte geben Sie gültige Zugangs-Daten ein!");
          this.wiz.ShowPage(2);
          tabZugang.txtBenutzer.Focus();
          return false;
        }
        rsBank.SetValue("Bankleitzahl", tabZugang.txtBlz.Text);
        rsBank.SetValue("BankName", tabZugang.txtBankName.Text);
        rsBank.SetValue("Benutzerkennung", tabZugang.txtBenutzer.Text);
        rsBank.SetValue("Kommunikationsadresse", tabZugang.txtUrl.Text);
        rsBank.SetValue("KundenID", tabZugang.txtKundenId.Text);
        rsBank.SetValue("MediumName", tabZugang.txtMediumName.Text);
        if (Zugang.Medium == HbMedium.Datei && tabZugang.txtDatei.IsVisible)
        {
          rsBank.SetValue("SicherheitsDatei", BralaLia.GetRelativePath(tabZugang.txtDatei.Text));
        }
        rsBank.SetValue("PIN", tabPin.pwdPin.Password);

        flags = rsBank.GetLong("Flags");
        // A ticked camt box masks the stored flags with a constant; an unticked one sets
        // Rohdatenabholen.
        if (tabAbfrage.chkCamt .IsChecked.Value)
        { //  Rohdaten abholen
          flags = flags & 0xFFEF;
        }
        else
        {
          flags = flags | (int)mibelixFlagsBank.Rohdatenabholen;
        }
        rsBank.SetLong("Flags", flags);
        rsBank.Update();
        return true;
      }
      else
      {
        // The BLZ must be exactly eight characters here.
        if (!(tabZugang.txtBlz.Text.Length == 8))
        {
          BralaLia.MsgBox("Bitte geben Sie eine gültige Bankleitzahl für den Zugang ein!");
          this.wiz.ShowPage(2);
          tabZugang.txtBlz.Focus();
          return false;
        }
        else if (tabZugang.txtBenutzer.Text.Length < 2)
        {
          BralaLia.MsgBox("Bitte geben Sie eine gültige Benutzerkennung ein!");
          this.wiz.ShowPage(2);
          tabZugang.txtBenutzer.Focus();
          return false;
        }
        // An empty customer ID is filled from the user ID; one or two characters are rejected.
        if (tabZugang.txtKundenId.Text.Length < 3)
        {
          if (tabZugang.txtKundenId.Text == "")
            tabZugang.txtKundenId.Text = tabZugang.txtBenutzer.Text;
          else
          {
            BralaLia.MsgBox("Bitte geben Sie eine gültige Kunden-ID ein!");
            this.wiz.ShowPage(2);
            tabZugang.txtKundenId.Focus();
            return false;
          }
        }
        
        if (tabZugang.txtUrl.Text.StartsWith("http://"))
          tabZugang.txtUrl.Text = tabZugang.txtUrl.Text.Substring(7);
        if (tabZugang.txtUrl.Text.StartsWith("https://"))
          tabZugang.txtUrl.Text = tabZugang.txtUrl.Text.Substring(8);
        if (tabZugang.txtUrl.Text.Contains(" ") || tabZugang.txtUrl.Text.Contains("\"") || tabZugang.txtUrl.Text.Length < 7)
        {
          BralaLia.MsgBox("Bitte geben Sie eine korrekte URL / IP-Adresse ein!");
          this.wiz.ShowPage(2);
          tabZugang.txtUrl.Focus();
          return false;
        }
        if (tabZugang.txtPort.Text.Length < 2)
        {
          BralaLia.MsgBox("Bitte geben Sie einen gültigen Port ein!");
          this.wiz.ShowPage(2);
          tabZugang.txtPort.Focus();
          return false;
        }
        tabZugang.txtDatei.Text = tabZugang.txtDatei.Text.Trim();
        // A file medium needs a path of five or more characters, except in ZKA mode.
        if (Zugang.Medium == HbMedium.Datei && Zugang.Modus != HbSecModus.Zka)
        {
          if (tabZugang.txtDatei.Text.Length < 5)
          {
            BralaLia.MsgBox("Bitte geben Sie einen gültigen Pfad für die Sicherheitsdatei ein!");
            this.wiz.ShowPage("Zugänge / Medien");
            tabZugang.txtDatei.Focus();
            return false;
          }
        }
        // The card reader is written only while its grid row is shown; an entry starting with "("
        // is stored as empty.
        if (tabZugang.rowKartenleser.Height.Value > 0)
        {
          if (tabZugang.cboKartenleser.Text.StartsWith("("))
          {
            rsBank.SetValue("Kartenleser", "");
          }
          else
          {
            rsBank.SetValue("Kartenleser", tabZugang.cboKartenleser.Text);
          }
        }
        // In ZKA mode the access tab's TAN method check must pass, otherwise a page is shown and
        // the save stops.
        if (Zugang.Modus == HbSecModus.Zka)
        {
          if (!tabZugang.CheckTANVerf())
          {
            this.wiz.ShowPage(3);
            return false;
          }
        }

        rsBank.SetValue("Bankleitzahl", tabZugang.txtBlz.Text);
        rsBank.SetValue("BankName", tabZugang.txtBankName.Text);
        rsBank.SetValue("Benutzerkennung", tabZugang.txtBenutzer.Text);
        rsBank.SetValue("Kommunikationsadresse", tabZugang.txtUrl.Text);
        rsBank.SetLong("Port", MibelixProcs.StringToInt(tabZugang.txtPort.Text));
        rsBank.SetValue("KundenID", tabZugang.txtKundenId.Text);
        // The HBCI version is the combo text without dots, e.g. "3.0" gives 300; values outside
        // 201 to 400, such as 22 from "2.2" or an unparsable text, fall back to the stored
        // version.
        if (Zugang.Modus != HbSecModus.Ebics) {
          ver = rsBank.GetLong("HBCIVersion");

          hbci = tabZugang.cboHbci.Text.Replace(".", "");
          hbciNeu = MibelixProcs.StringToInt(hbci);
          if (hbciNeu < 201 || hbciNeu > 400)
            hbciNeu = ver;
          rsBank.SetLong("HBCIVersion", hbciNeu);
        }
        rsBank.SetValue("MediumName", tabZugang.txtMediumName.Text);
        rsBank.SetLong("SicherheitsModus", (int)Zugang.ModusNeu);
        rsBank.SetLong("KeyLen", Zugang.KeyLenNeu);

        // The security file path is stored as a relative path for file media and as typed for chip
        // media; ZKA leaves it untouched.
        if (Zugang.Modus != HbSecModus.Zka)
        {
          if(Zugang.Medium == HbMedium.Datei)
          {
            rsBank.SetValue ("SicherheitsDatei", BralaLia.GetRelativePath(tabZugang.txtDatei.Text));
          }
          else if (Zugang.Medium == HbMedium.Chip)
          {
            rsBank.SetValue("SicherheitsDatei", tabZugang.txtDatei.Text);
          }
        }
        // The stored flags are masked with a fixed constant, then the bits chosen on the access
        // and query tabs are ORed in.
        flags = rsBank.GetLong("Flags") & 0xFFFFC3;
        if (!tabZugang.chkKontenAuto.IsChecked.Value)
        {
          flags |= (int)mibelixFlagsBank.Sepaupdate;
        }
        if (!tabAbfrage.chkCamt.IsChecked.Value)
        { //  Rohdaten abholen
          flags |= (int)mibelixFlagsBank.Rohdatenabholen;
        }
        if (tabZugang.chkOpticChipTanUSB.IsChecked.Value)
        { //  gewähltes Tan-Verfahren wird mittels OpticChipTanUSB abgewickelt 
          flags = flags | (int)mibelixFlagsBank.OpticChipTanUSB;
        }
        rsBank.SetLong("Flags", flags);

        rsBank.SetValue("PIN", tabPin.pwdPin.Password);

        if (this.Zugang.Modus == HbSecModus.Zka)
        {
          // The TAN method ID is the first three characters of the selected entry, so every entry
          // must be at least three characters long.
          if (tabZugang.cboTANVerf.SelectedIndex > -1)
          {
            string id = tabZugang.cboTANVerf.Text.Substring(0, 3);
            rsBank.SetValue("TANVerfahren", id);
            rsBank.SetValue("TANMediumBez", tabZugang.txtTANMediumBez.Text);
          }
        }
        rsBank.Update();
        rsBank.Close();
        // A changed HBCI version offers a refresh of the bank parameters through clsHbciAdmin.
        if (ver != hbciNeu)
        {
          if (BralaLia.MsgBox("Die HBCI-Version wurde geändert. Deshalb sollten nun die Bankparameter aktualisiert werden.", "HBCI-Version", System.Windows.MessageBoxButton.OKCancel) == System.Windows.MessageBoxResult.OK)
            clsHbciAdmin.HbciAdmin("Param", Zugang.BankID, false);
        }
        // TANChanged is reset once the bank row has been saved.
        tabZugang.TANChanged = false;
        if (NamePassChanged)
        {
          if (BralaLia.MsgBox("Die Benutzerkennung wurde geändert. Die Benutzerkennung muss auch auf der Chipkarte geändert werden, sonst ist der Zugriff nicht mehr möglich!\nMöchten Sie jetzt die Chipkarten-Verwaltung starten?", System.Windows.MessageBoxButton.YesNo, System.Windows.MessageBoxImage.Question) == System.Windows.MessageBoxResult.Yes)
            clsHbciAdmin.StartChipVerwaltung();
        }
        return true;
      }
    }
    
    /// <summary>
    /// Empty stored limits are shown as empty; all others go through FormatBetragOut.
    /// </summary>
    private void ZeigeKontoLimit(RecordSet rsKonto)
    {
      string min, max;

      min = rsKonto.GetValue("KontoMin");
      if (min == "")
        tabLimits.txtMin.Text = min;
      else
        tabLimits.txtMin.Text = MibelixProcs.FormatBetragOut(min);
      max = rsKonto.GetValue("KontoMax");
      if (max == "")
        tabLimits.txtMax.Text = max;
      else
        tabLimits.txtMax.Text = MibelixProcs.FormatBetragOut(max);
    }

    /// <summary>
    /// Writes nothing when the row or the address tab is missing; the access-mode form has no
    /// address tab.
    /// </summary>
    private void ZeigeAdresse(RecordSet rsKonto)
    {
      if (rsKonto != null && tabAdresse != null)
      {
        this.tabAdresse.txtStrasse.Text = rsKonto.GetValue("Strasse");
        this.tabAdresse.txtOrt.Text = rsKonto.GetValue("Ort");
      }
    }

    private void InitSUI()
    {
    }
    
    /// <summary>
    /// Fills the tabs from the database once the window is loaded. SscKonto and Modus are set here
    /// before the tab calls that depend on them.
    /// </summary>
    private void MibelixFormBase_Loaded(object sender, System.Windows.RoutedEventArgs e)
    {
      tabZugang.BankChanged = false;               

      var rsBank = new RecordSet();
      var rsKonto = new RecordSet();

      // The bank row is read only for online accounts with a positive BankID; a failed lookup is
      // reported, and loading goes on with an empty record set.
      if (Zugang.BankID > 0 && !OfflineKto)
      {
        if (!clsDb.SucheBankByID(Zugang.BankID, rsBank))
        {
          BralaLia.MsgBox("Bank mit ID = " + Zugang.BankID.ToString() + " nicht gefunden", "KontoEdit_Load");
        }
      }

      // OldNr is taken here so that SaveDetails can tell whether the sort position changed.
      if (Zugang.KontoID > 0)
      {
        clsDb.SucheKontoByID(Zugang.KontoID, rsKonto);
        this.OldNr = rsKonto.GetLong("Nr");
        this.SortChanged = false;
      }

      this.Zugang.SscKonto = false;
      if (Zugang.KontoDaten)
      {
        // An account whose OnlineKonto column holds 99 is treated as SscKonto and switches
        // Zugang.Modus to Ssc.
        if (rsKonto.GetLong("OnlineKonto") == 99)
        {
          Zugang.SscKonto = true;
          Zugang.Modus = HbSecModus.Ssc;
        }
      }
      else
      {
        // In access mode the delete-medium control is hidden.
        this.tabZugang.delMedium.Visibility = Visibility.Collapsed;
      }
      // ZKA and DDV modes hide the medium setup and key controls of the access tab.
      if (Zugang.Modus == HbSecModus.Zka || Zugang.Modus == HbSecModus.Ddv)
      {
        tabZugang.iniMedium.Visibility = Visibility.Collapsed;
        tabZugang.blockkeys.Visibility = Visibility.Collapsed;
        tabZugang.bankkeys.Visibility = Visibility.Collapsed;
      }

      tabAbfrage.ZeigeKontoAbruf(rsKonto, rsBank, this.Zugang.Modus, this.Zugang.KontoTyp);
      // Media and access data are loaded only for online, non-SscKonto accounts with a bank; in
      // access mode the titles change first.
      if (!Zugang.SscKonto && !OfflineKto && Zugang.BankID > 0)
      {
        if (ShowZugang)
        {
          this.Title = "Zugangsdaten ändern";
          tabZugang.headerMedienListe.Title = "Sicherheitsmedium";
          tabZugang.headerMediumDaten.Title = "Daten des Sicherheitsmediums";
        }
        tabZugang.FillMedien(rsKonto);
        tabZugang.ZeigeZugang(Zugang.BankID, rsBank);
      }
      tabKonto.ZeigeDetailsKonto(rsKonto, rsBank, Zugang.KontoTyp, Zugang.SscKonto, OfflineKto);
      tabPin.zeigePin();
      this.ZeigeKontoLimit(rsKonto);
      this.ZeigeAdresse(rsKonto);

      if (ShowTab > 0 && ShowTab < this.wiz.Count())
      {
        this.wiz.ShowPage(this.ShowTab);
      }
    }
    /// <summary>
    /// Unloaded also releases the tabs, which covers closes that bypass the wizard buttons.
    /// </summary>
    private void MibelixFormBase_Unloaded(object sender, System.Windows.RoutedEventArgs e)
    {
      CloseAll();
    }
  }
}
