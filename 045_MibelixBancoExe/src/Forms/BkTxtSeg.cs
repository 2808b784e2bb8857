namespace Mibelix.Banco.Exe.Forms {
  public class frmEbicsZusatz : Mibelix.Banco.Exe.Forms.MibelixFormBase, System.Windows.Markup.IComponentConnector {
    /// <summary>
    /// chkMT940-Name.
    /// </summary>
    internal Mibelix.Banco.Controls.MibelixCheckBox chkMT940;

    /// <summary>
    /// txtMT940Pfad-Name.
    /// </summary>
    internal Mibelix.Banco.Controls.MibelixTextBox txtMT940Pfad;

    /// <summary>
    /// cmdMT940Pfad-Name.
    /// </summary>
    internal Mibelix.Banco.Controls.MibelixButton cmdMT940Pfad;

    /// <summary>
    /// cboMT940Format-Name.
    /// </summary>
    internal Mibelix.Banco.Controls.MibelixComboBox cboMT940Format;

    /// <summary>
    /// tbFormatBeispiel-Name.
    /// </summary>
    internal Mibelix.Banco.Controls.MibelixTextBlock tbFormatBeispiel;

    /// <summary>
    /// chkMT940Replace-Name.
    /// </summary>
    internal Mibelix.Banco.Controls.MibelixCheckBox chkMT940Replace;

    /// <summary>
    /// chkAbrufZugang-Name.
    /// </summary>
    internal Mibelix.Banco.Controls.MibelixCheckBox chkAbrufZugang;

    /// <summary>
    /// chkAbrufVmk-Name.
    /// </summary>
    internal Mibelix.Banco.Controls.MibelixCheckBox chkAbrufVmk;

    /// <summary>
    /// chkAbrufVmkDelete-Name.
    /// </summary>
    internal Mibelix.Banco.Controls.MibelixCheckBox chkAbrufVmkDelete;

    /// <summary>
    /// chkUmlauteErsetzen-Name.
    /// </summary>
    internal Mibelix.Banco.Controls.MibelixCheckBox chkUmlauteErsetzen;

    /// <summary>
    /// tbUnten-Name.
    /// </summary>
    internal Mibelix.Banco.DockControls.MibelixToolbar tbUnten;

    private bool _contentLoaded;

    /// <summary>
    /// frmEbicsZusatz.
    /// </summary>
    public frmEbicsZusatz() {
      this.InitializeComponent();
      this.Loaded += MibelixFormBase_Loaded; // Connect verbindet kein Ereignis des Fensters selbst
      tbUnten.Add("_Ok", "ok");
      tbUnten.Add("_Abbrechen", "cancel");
    }

    private void tbUnten_Click(string key) {
     switch (key) {
       case "ok":
         if (SpeichereDaten()) this.Close();
         break;
       default:
         this.Close();
         break;
     }
  }

  private void chkMT940_Click(object sender, System.Windows.RoutedEventArgs e) {
      SetEnabled();
    }

  private void SetEnabled() {
      bool ok = chkMT940.IsChecked.Value;
      txtMT940Pfad.IsEnabled = ok;
      cboMT940Format.IsEnabled = ok;
      cmdMT940Pfad.IsEnabled = ok;
      chkMT940Replace.IsEnabled = ok;
    }

  private void zeigeDaten() {
      chkMT940.IsChecked     = Mibelix.Banco.Option.BralaLia.Flag.EbicsMT940Save;
      chkMT940Replace.IsChecked = Mibelix.Banco.Option.BralaLia.Flag.EbicsMT940Replace;
      txtMT940Pfad.Text      = Mibelix.Banco.Option.BralaLia.Setting.EbicsMT940Pfad;
      if (string.IsNullOrWhiteSpace(txtMT940Pfad.Text)) {
        txtMT940Pfad.Text = Global.PathAppData;
      }
      int f = Mibelix.Banco.Procs.MibelixProcs.StringToInt(Mibelix.Banco.Option.BralaLia.Setting.EbicsMT940Format);
      if (f < 0 || f > 2) f = 0;
      cboMT940Format.SelectedIndex = f;
      chkAbrufZugang.IsChecked = Mibelix.Banco.Option.BralaLia.Flag.EbicsAbrufZugang;
      chkUmlauteErsetzen.IsChecked = Mibelix.Banco.Option.BralaLia.Flag.EbicsUmlauteErsetzen;
      chkAbrufVmk.IsChecked = Mibelix.Banco.Option.BralaLia.Flag.EbicsVmk;
      chkAbrufVmkDelete.IsChecked = Mibelix.Banco.Option.BralaLia.Flag.EbicsVmkDeleteOld;
      SetEnabled();
    }

  private bool SpeichereDaten() {
      if (chkMT940.IsChecked.Value) {
        if (txtMT940Pfad.Text.Length < 3 || !System.IO.Directory.Exists(txtMT940Pfad.Text)) {
          Mibelix.Banco.Option.BralaLia.MsgBox("Bitte wählen Sie einen gültigen Pfad für die MT940-Datei");
          txtMT940Pfad.Focus();
          return false;
        }
        if (!txtMT940Pfad.Text.EndsWith("\\")) txtMT940Pfad.Text += "\\";
      }
      Mibelix.Banco.Option.BralaLia.Flag.EbicsMT940Save   = chkMT940.IsChecked.Value;
      Mibelix.Banco.Option.BralaLia.Flag.EbicsMT940Replace= chkMT940Replace.IsChecked.Value;
      Mibelix.Banco.Option.BralaLia.Setting.EbicsMT940Pfad = txtMT940Pfad.Text;
      Mibelix.Banco.Option.BralaLia.Setting.EbicsMT940Format = cboMT940Format.SelectedIndex.ToString();
      Mibelix.Banco.Option.BralaLia.Flag.EbicsAbrufZugang = chkAbrufZugang.IsChecked.Value;
      Mibelix.Banco.Option.BralaLia.Flag.EbicsUmlauteErsetzen = chkUmlauteErsetzen.IsChecked.Value;
      Mibelix.Banco.Option.BralaLia.Flag.EbicsVmk = chkAbrufVmk.IsChecked.Value;
      Mibelix.Banco.Option.BralaLia.Flag.EbicsVmkDeleteOld = chkAbrufVmkDelete.IsChecked.Value;
      return true;
    }

  private void MibelixFormBase_Loaded(object sender, System.Windows.RoutedEventArgs e) {
      zeigeDaten();
    }

    private void cboMT940Format_SelectionChanged(object sender, System.Windows.Controls.SelectionChangedEventArgs e) {
      tbFormatBeispiel.Text = "Beispiel: 123456";
      switch (cboMT940Format.SelectedIndex) {
        case 1:
          tbFormatBeispiel.Text += "_" + Mibelix.Banco.Procs.MibelixProcs.TodayHbci();
          break;
        case 2:
          tbFormatBeispiel.Text += "_" + Mibelix.Banco.Procs.MibelixProcs.TodayHbci() + "_" + Mibelix.Banco.Procs.MibelixProcs.NowHbci();
          break;
      }
      tbFormatBeispiel.Text += ".sta";
    }

    private void cmdMT940Pfad_Click(object sender, System.Windows.RoutedEventArgs e) {
      var frm = new System.Windows.Forms.FolderBrowserDialog();
      frm.SelectedPath = txtMT940Pfad.Text;
      frm.Description = "Bitte wählen Sie den Pfad";
      if (frm.ShowDialog() == System.Windows.Forms.DialogResult.OK) txtMT940Pfad.Text = frm.SelectedPath;
    }

    /// <summary>
    /// InitializeComponent.
    /// </summary>
    [System.Diagnostics.DebuggerNonUserCode()]
    [System.CodeDom.Compiler.GeneratedCodeAttribute("PresentationBuildTasks", "4.0.0.0")]
    public void InitializeComponent() {
      if (_contentLoaded) {
        return;
      }
      _contentLoaded = true;
      System.Uri resourceLocater = new System.Uri("/MIBELIXBanCo10;component/forms/frmebicszusatz.xaml", System.UriKind.Relative);
      System.Windows.Application.LoadComponent(this, resourceLocater);
    }

    /// <summary>
    /// _CreateDelegate.
    /// </summary>
    [System.Diagnostics.DebuggerNonUserCode()]
    [System.CodeDom.Compiler.GeneratedCodeAttribute("PresentationBuildTasks", "4.0.0.0")]
    [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Never)]
    internal System.Delegate _CreateDelegate(System.Type delegateType, string handler) {
      return System.Delegate.CreateDelegate(delegateType, this, handler);
    }

    /// <summary>
    /// Connect.
    /// </summary>
    [System.Diagnostics.DebuggerNonUserCode()]
    [System.CodeDom.Compiler.GeneratedCodeAttribute("PresentationBuildTasks", "4.0.0.0")]
    [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Never)]
    void System.Windows.Markup.IComponentConnector.Connect(int connectionId, object target) {
      switch (connectionId)
      {
      case 1:
      this.chkMT940 = ((Mibelix.Banco.Controls.MibelixCheckBox)(target));
    
      #line 34 "..\..\..\Forms\frmEbicsZusatz.xaml"
      this.chkMT940.Click += new System.Windows.RoutedEventHandler(this.chkMT940_Click);
    
      #line default
      #line hidden
      return;
      case 2:
      this.txtMT940Pfad = ((Mibelix.Banco.Controls.MibelixTextBox)(target));
      return;
      case 3:
      this.cmdMT940Pfad = ((Mibelix.Banco.Controls.MibelixButton)(target));
    
      #line 36 "..\..\..\Forms\frmEbicsZusatz.xaml"
      this.cmdMT940Pfad.Click += new System.Windows.RoutedEventHandler(this.cmdMT940Pfad_Click);
    
      #line default
      #line hidden
      return;
      case 4:
      this.cboMT940Format = ((Mibelix.Banco.Controls.MibelixComboBox)(target));
    
      #line 38 "..\..\..\Forms\frmEbicsZusatz.xaml"
      this.cboMT940Format.SelectionChanged += new System.Windows.Controls.SelectionChangedEventHandler(this.cboMT940Format_SelectionChanged);
    
      #line default
      #line hidden
      return;
      case 5:
      this.tbFormatBeispiel = ((Mibelix.Banco.Controls.MibelixTextBlock)(target));
      return;
      case 6:
      this.chkMT940Replace = ((Mibelix.Banco.Controls.MibelixCheckBox)(target));
      return;
      case 7:
      this.chkAbrufZugang = ((Mibelix.Banco.Controls.MibelixCheckBox)(target));
      return;
      case 8:
      this.chkAbrufVmk = ((Mibelix.Banco.Controls.MibelixCheckBox)(target));
      return;
      case 9:
      this.chkAbrufVmkDelete = ((Mibelix.Banco.Controls.MibelixCheckBox)(target));
      return;
      case 10:
      this.chkUmlauteErsetzen = ((Mibelix.Banco.Controls.MibelixCheckBox)(target));
      return;
      case 11:
      this.tbUnten = ((Mibelix.Banco.DockControls.MibelixToolbar)(target));
    
      #line 53 "..\..\..\Forms\frmEbicsZusatz.xaml"
      this.tbUnten.Click += new Mibelix.Banco.DockControls.MibelixToolbar.ClickDel(this.tbUnten_Click);
    
      #line default
      #line hidden
      return;
      }
      this._contentLoaded = true;
    }
  }

  public class frmKontoAbfrage : Mibelix.Banco.Exe.Forms.MibelixFormBase, System.Windows.Markup.IComponentConnector {
    /// <summary>
    /// optAlle-Name.
    /// </summary>
    internal Mibelix.Banco.Controls.MibelixRadioButton optAlle;

    /// <summary>
    /// optKonto-Name.
    /// </summary>
    internal Mibelix.Banco.Controls.MibelixRadioButton optKonto;

    /// <summary>
    /// cboKonto-Name.
    /// </summary>
    internal Mibelix.Banco.Controls.MibelixComboBox cboKonto;

    /// <summary>
    /// chkSaldo-Name.
    /// </summary>
    internal Mibelix.Banco.Controls.MibelixCheckBox chkSaldo;

    /// <summary>
    /// chkUmsatz-Name.
    /// </summary>
    internal Mibelix.Banco.Controls.MibelixCheckBox chkUmsatz;

    /// <summary>
    /// chkDauer-Name.
    /// </summary>
    internal Mibelix.Banco.Controls.MibelixCheckBox chkDauer;

    /// <summary>
    /// chkTermin-Name.
    /// </summary>
    internal Mibelix.Banco.Controls.MibelixCheckBox chkTermin;

    /// <summary>
    /// chkDepot-Name.
    /// </summary>
    internal Mibelix.Banco.Controls.MibelixCheckBox chkDepot;

    /// <summary>
    /// tbUnten-Name.
    /// </summary>
    internal Mibelix.Banco.DockControls.MibelixToolbar tbUnten;

    private bool _contentLoaded;

    /// <summary>
    /// frmKontoAbfrage.
    /// </summary>
    public frmKontoAbfrage() {
      this.InitializeComponent();
      this.Loaded += MibelixFormBase_Loaded; // Connect verbindet kein Ereignis des Fensters selbst
      tbUnten.Add("Ok", "ok");
      tbUnten.Add("Abbrechen", "cancel");
      User.Konten.Anzeige(cboKonto, false, Mibelix.Banco.Procs.mibelixKontoTyp.gesamt);
      if (cboKonto.Items.Count == 1) {
        cboKonto.IsEnabled = false;
        optAlle.IsEnabled = false;
      }
    }

    private void tbUnten_Click(string key) {
     switch (key) {
       case "ok":
         Ok();
         break;
       case "cancel":
         DoCancel();
         break;
     }
  }

  private void cboKonto_Click() {
      Mibelix.Banco.Procs.KontoDaten konto = cboKonto.SelectedItem as Mibelix.Banco.Procs.KontoDaten;
      if (konto != null) {
        User.SetzeAktivesKonto(konto.KontoID);
      }
      if (clsGVs.HbGVErlaubt("HKSAL", false, 0)) {
        chkSaldo.IsChecked = true;
        chkSaldo.IsEnabled = true;
      }
      else {
        chkSaldo.IsChecked = false;
        chkSaldo.IsEnabled = false;
      }
      if (clsGVs.HbGVErlaubt("HKKAZ", false, 0)) chkUmsatz.IsEnabled = true;
      else if (clsGVs.HbGVErlaubt("DKKKU", false, 0)) chkUmsatz.IsEnabled = true;
      else if (clsGVs.HbGVErlaubt("HKCAZ", false, 0)) chkUmsatz.IsEnabled = true;
      else  {
        chkUmsatz.IsEnabled = false;
      }
      chkUmsatz.IsChecked = chkUmsatz.IsEnabled;
      if (clsGVs.HbGVErlaubt("HKCDB", false, 0)) chkDauer.IsEnabled = true;
        else {
        chkDauer.IsChecked = false;
        chkDauer.IsEnabled = false;
      }
        if (clsGVs.HbGVErlaubt("HKCSB", false, 0)) chkTermin.IsEnabled = true;
        else {
        chkTermin.IsChecked = false;
        chkTermin.IsEnabled = false;
      }
      if (clsGVs.HbGVErlaubt("HKWPD", false, 0)) {
        chkDepot.IsChecked = true;
        chkDepot.IsEnabled = true;
      }
      else {
        chkDepot.IsChecked = false;
        chkDepot.IsEnabled = false;
      }
    }

  private void Form_KeyDown(int KeyCode, int Shift) {
    }

    private void CheckAdd(Mibelix.Banco.Db.RecordSet rsAuftr, Mibelix.Banco.Procs.KontoDaten konto, ref int AuftrID) {
      if (konto.IsOnlineKonto) { 
        if (chkSaldo.IsChecked.Value) clsGVs.AddSaldenabfrageOptional(rsAuftr, konto.KontoID, ref AuftrID);
        if (chkUmsatz.IsChecked.Value) clsGVs.AddKontoumsaetzeOptional(rsAuftr, konto.KontoID, ref AuftrID);
        if (chkDauer.IsChecked.Value) clsGVs.AddDAHolenOptional(rsAuftr, konto.KontoID, ref AuftrID);
        if (chkTermin.IsChecked.Value) clsGVs.AddTUHolenOptional(rsAuftr, konto.KontoID, ref AuftrID);
        if (chkDepot.IsChecked.Value) clsGVs.AddDepotabfrageOptional(rsAuftr, konto.KontoID, ref AuftrID);
      }
    }

  private void optKonto_Click(object sender, System.Windows.RoutedEventArgs e) {
      if (optAlle.IsChecked.Value) {
        cboKonto.IsEnabled = false;
        chkSaldo.IsEnabled = true;
        chkUmsatz.IsEnabled = true;
        chkDauer.IsEnabled = true;
        chkTermin.IsEnabled = true;
        chkDepot.IsEnabled = true;
      }
      else {
        cboKonto.IsEnabled = true;
        cboKonto_Click();
      }
    }

  private void DoCancel() {
      this.Close();
    }

  private void Ok() {
      bool     alle;
      int      AuftrID;

      if (optAlle.IsChecked.Value) alle = true;
                                      else alle = false;
      var rsAuftr = new Mibelix.Banco.Db.RecordSet("SELECT * FROM Aufträge WHERE ID = 0", User.Db);
      AuftrID = clsDb.FindLastID("Aufträge") + 1;
      if (alle) {
        for (int I = 0; I < cboKonto.Items.Count; I++) {
          Mibelix.Banco.Procs.KontoDaten konto = cboKonto.Items[I] as Mibelix.Banco.Procs.KontoDaten;
          if (konto != null) {
            CheckAdd(rsAuftr, konto, ref AuftrID);
          }
        }
      }
      else {
        Mibelix.Banco.Procs.KontoDaten konto = cboKonto.SelectedItem as Mibelix.Banco.Procs.KontoDaten;
        if (konto != null) {
          CheckAdd(rsAuftr, konto, ref AuftrID);
        }
      }
      rsAuftr.Update();
      rsAuftr.Close();
      if (clsGVs.CheckNeueAuftraege(false)) {
        Close();
        clsGVs.HbAuftragNeu(true);
      }
    }

  private void cboKonto_GotFocus(object sender, System.Windows.RoutedEventArgs e) {
      optKonto.IsChecked = true;
    }

  private void MibelixFormBase_Loaded(object sender, System.Windows.RoutedEventArgs e) {
      optKonto.IsChecked = true;
      cboKonto_Click();
    }

    private void cboKonto_SelectionChanged(object sender, System.Windows.Controls.SelectionChangedEventArgs e) {
      cboKonto_Click();
    }

  /// <summary>
  /// InitializeComponent.
  /// </summary>
  [System.Diagnostics.DebuggerNonUserCode()]
  [System.CodeDom.Compiler.GeneratedCodeAttribute("PresentationBuildTasks", "4.0.0.0")]
  public void InitializeComponent() {
    if (_contentLoaded) {
      return;
    }
    _contentLoaded = true;
    System.Uri resourceLocater = new System.Uri("/MIBELIXBanCo10;component/forms/konten/frmkontoabfrage.xaml", System.UriKind.Relative);
      System.Windows.Application.LoadComponent(this, resourceLocater);
  }

  /// <summary>
  /// _CreateDelegate.
  /// </summary>
  [System.Diagnostics.DebuggerNonUserCode()]
  [System.CodeDom.Compiler.GeneratedCodeAttribute("PresentationBuildTasks", "4.0.0.0")]
  [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Never)]
  internal System.Delegate _CreateDelegate(System.Type delegateType, string handler) {
    return System.Delegate.CreateDelegate(delegateType, this, handler);
  }

  /// <summary>
  /// Connect.
  /// </summary>
  [System.Diagnostics.DebuggerNonUserCode()]
  [System.CodeDom.Compiler.GeneratedCodeAttribute("PresentationBuildTasks", "4.0.0.0")]
  [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Never)]
  void System.Windows.Markup.IComponentConnector.Connect(int connectionId, object target) {
      switch (connectionId)
      {
      case 1:
      this.optAlle = ((Mibelix.Banco.Controls.MibelixRadioButton)(target));
    
      #line 7 "..\..\..\..\Forms\konten\frmKontoAbfrage.xaml"
      this.optAlle.Click += new System.Windows.RoutedEventHandler(this.optKonto_Click);
    
      #line default
      #line hidden
      return;
      case 2:
      this.optKonto = ((Mibelix.Banco.Controls.MibelixRadioButton)(target));
      this.optKonto.Click += new System.Windows.RoutedEventHandler(this.optKonto_Click);
      return;
      case 3:
      this.cboKonto = ((Mibelix.Banco.Controls.MibelixComboBox)(target));
    
      #line 10 "..\..\..\..\Forms\konten\frmKontoAbfrage.xaml"
      this.cboKonto.GotFocus += new System.Windows.RoutedEventHandler(this.cboKonto_GotFocus);
    
      #line default
      #line hidden
    
      #line 10 "..\..\..\..\Forms\konten\frmKontoAbfrage.xaml"
      this.cboKonto.SelectionChanged += new System.Windows.Controls.SelectionChangedEventHandler(this.cboKonto_SelectionChanged);
    
      #line default
      #line hidden
      return;
      case 4:
      this.chkSaldo = ((Mibelix.Banco.Controls.MibelixCheckBox)(target));
      return;
      case 5:
      this.chkUmsatz = ((Mibelix.Banco.Controls.MibelixCheckBox)(target));
      return;
      case 6:
      this.chkDauer = ((Mibelix.Banco.Controls.MibelixCheckBox)(target));
      return;
      case 7:
      this.chkTermin = ((Mibelix.Banco.Controls.MibelixCheckBox)(target));
      return;
      case 8:
      this.chkDepot = ((Mibelix.Banco.Controls.MibelixCheckBox)(target));
      return;
      case 9:
      this.tbUnten = ((Mibelix.Banco.DockControls.MibelixToolbar)(target));
    
      #line 33 "..\..\..\..\Forms\konten\frmKontoAbfrage.xaml"
      this.tbUnten.Click += new Mibelix.Banco.DockControls.MibelixToolbar.ClickDel(this.tbUnten_Click);
    
      #line default
      #line hidden
      return;
      }
      this._contentLoaded = true;
    }
  }

  public class frmOptionenKonten : Mibelix.Banco.Exe.Forms.MibelixFormBase, System.Windows.Markup.IComponentConnector {
    /// <summary>
    /// chkIcon-Name.
    /// </summary>
    internal Mibelix.Banco.Controls.MibelixCheckBox chkIcon;

    /// <summary>
    /// chkSaldo-Name.
    /// </summary>
    internal Mibelix.Banco.Controls.MibelixCheckBox chkSaldo;

    /// <summary>
    /// chkSaldoRot-Name.
    /// </summary>
    internal Mibelix.Banco.Controls.MibelixCheckBox chkSaldoRot;

    /// <summary>
    /// chkLink-Name.
    /// </summary>
    internal Mibelix.Banco.Controls.MibelixCheckBox chkLink;

    /// <summary>
    /// tbUnten-Name.
    /// </summary>
    internal Mibelix.Banco.DockControls.MibelixToolbar tbUnten;

    private bool _contentLoaded;
    public bool Result = false;

    /// <summary>
    /// frmOptionenKonten.
    /// </summary>
    public frmOptionenKonten() {
      this.InitializeComponent();
      this.Loaded += MibelixFormBase_Loaded; // Connect verbindet kein Ereignis des Fensters selbst
      tbUnten.Add("_Ok", "ok");
      tbUnten.Add("_Abbrechen", "cancel");
    }

    private void tbUnten_Click(string key) {
     switch (key) {
       case "ok":
         Mibelix.Banco.Option.BralaLia.Flag.AnzKontenSaldo    = chkSaldo.IsChecked.Value;
         Mibelix.Banco.Option.BralaLia.Flag.AnzKontenSaldoRot = chkSaldoRot.IsChecked.Value;
         Mibelix.Banco.Option.BralaLia.Flag.AnzKontenIcon     = chkIcon.IsChecked.Value;
         Mibelix.Banco.Option.BralaLia.Flag.AnzKontenNeuLink  = chkLink.IsChecked.Value;
         Result = true;
         break;
       case "cancel":
         break;
     }
      Close();
    }

  private void MibelixFormBase_Loaded(object sender, System.Windows.RoutedEventArgs e) {
      chkSaldo.IsChecked    = Mibelix.Banco.Option.BralaLia.Flag.AnzKontenSaldo;
      chkSaldoRot.IsChecked = Mibelix.Banco.Option.BralaLia.Flag.AnzKontenSaldoRot;
      chkIcon.IsChecked     = Mibelix.Banco.Option.BralaLia.Flag.AnzKontenIcon;
      chkLink.IsChecked     = Mibelix.Banco.Option.BralaLia.Flag.AnzKontenNeuLink;
    }

  /// <summary>
  /// InitializeComponent.
  /// </summary>
  [System.Diagnostics.DebuggerNonUserCode()]
  [System.CodeDom.Compiler.GeneratedCodeAttribute("PresentationBuildTasks", "4.0.0.0")]
  public void InitializeComponent() {
    if (_contentLoaded) {
      return;
    }
    _contentLoaded = true;
    System.Uri resourceLocater = new System.Uri("/MIBELIXBanCo10;component/forms/frmoptionenkonten.xaml", System.UriKind.Relative);
      System.Windows.Application.LoadComponent(this, resourceLocater);
  }

  /// <summary>
  /// _CreateDelegate.
  /// </summary>
  [System.Diagnostics.DebuggerNonUserCode()]
  [System.CodeDom.Compiler.GeneratedCodeAttribute("PresentationBuildTasks", "4.0.0.0")]
  [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Never)]
  internal System.Delegate _CreateDelegate(System.Type delegateType, string handler) {
    return System.Delegate.CreateDelegate(delegateType, this, handler);
  }

  /// <summary>
  /// Connect.
  /// </summary>
  [System.Diagnostics.DebuggerNonUserCode()]
  [System.CodeDom.Compiler.GeneratedCodeAttribute("PresentationBuildTasks", "4.0.0.0")]
  [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Never)]
  void System.Windows.Markup.IComponentConnector.Connect(int connectionId, object target) {
      switch (connectionId)
      {
      case 1:
      this.chkIcon = ((Mibelix.Banco.Controls.MibelixCheckBox)(target));
      return;
      case 2:
      this.chkSaldo = ((Mibelix.Banco.Controls.MibelixCheckBox)(target));
      return;
      case 3:
      this.chkSaldoRot = ((Mibelix.Banco.Controls.MibelixCheckBox)(target));
      return;
      case 4:
      this.chkLink = ((Mibelix.Banco.Controls.MibelixCheckBox)(target));
      return;
      case 5:
      this.tbUnten = ((Mibelix.Banco.DockControls.MibelixToolbar)(target));
    
      #line 22 "..\..\..\Forms\frmOptionenKonten.xaml"
      this.tbUnten.Click += new Mibelix.Banco.DockControls.MibelixToolbar.ClickDel(this.tbUnten_Click);
    
      #line default
      #line hidden
      return;
      }
      this._contentLoaded = true;
    }
  }
}
