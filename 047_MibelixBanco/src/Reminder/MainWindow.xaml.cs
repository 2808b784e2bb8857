/*
 * Runs the reminder UI as a three-page wizard (due orders, preview, options) around one shared
 * clsReminder, which the constructor creates and passes to each page. A ten-minute timer rereads
 * the reminder data, rebinds the first two pages and brings a hidden window back when due orders
 * are to be shown. When the first argument is non-empty and nothing is due, the window goes
 * straight to the tray or closes, depending on RunInTray. Closing, the wizard's close button and
 * the tray menu go through CloseOrTray and CloseAll, and CloseAll drops the shared reminder so
 * that the following Window_Closing lets the close proceed.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Threading;
using H.NotifyIcon;
using H.NotifyIcon.Core;
using System.Reflection;
using Mibelix.Banco.Option;
using Mibelix.Banco.Wizard;
using Mibelix.Banco.Procs;

namespace Mibelix.Banco.Reminder
{
  public partial class MainWindow : Window
  {
    private Faellig tabFaellig;
    private Vorschau tabVorschau;
    private Optionen tabOptionen;
    private clsReminder mReminder;
    /// <summary>
    /// ToTray sets this and FromTray clears it. While it is true, the timer tick reloads the data
    /// but does not reopen the window.
    /// </summary>
    private bool mbErneut = false;

    public MainWindow()
    {
      try
      {
        this.Dispatcher.UnhandledException += 
          new DispatcherUnhandledExceptionEventHandler(OnDispatcherUnhandledException);
        
        InitializeComponent();

        mReminder = new clsReminder();
        this.Title = BralaLia.GetSetting(BralaLia.mibelixSettings.mibelixRootPath) + 
          " Reminder " + Assembly.GetExecutingAssembly().GetName().Version.ToString();
        tabFaellig = new Faellig();
        tabVorschau = new Vorschau();
        tabOptionen = new Optionen();
        
        wiz.AddPage("Fällige Aufträge", tabFaellig, "");
        wiz.AddPage("Auftrags-Vorschau", tabVorschau, "");
        wiz.AddPage("Optionen", tabOptionen, "");

        // Init runs after AddPage and runs again on every timer tick, because ReadRemindDat
        // replaces the lists the pages are bound to.
        tabFaellig.Init(this, mReminder);
        tabVorschau.Init(mReminder);
        tabOptionen.Init(wiz, mReminder);

        string[] sa = Environment.GetCommandLineArgs();
        try
        {
          // Failures in counting and logging are swallowed here so they cannot abort the window
          // setup.
          clsCounter.AddFuncCount("REM");
          if (sa != null)
          {
            Log.Add("CommandLineArgs Length = " + sa.Length.ToString());
            if (sa.Length > 1)
            {
              Log.Add("CommandLineArgs = " + sa[1]);
            }
          }
        }
        catch
        {
        }

        Log.Add("  StartReloadTimer");
        StartReloadTimer();
        if (mReminder.FaelligeAuftraege.Count > 0)
        {
          clsCounter.AddFuncCount("REA");
        }
        // A missing or empty first argument counts as a manual start and the window stays open.
        // Any other value counts as an automatic start, which hides or closes the window when no
        // order is due.
        if (sa.Length < 2 || string.IsNullOrEmpty(sa[1]))
        {
          Log.Add("  manueller Start");
          //Normaler Start
        }
        else
        {
          if (mReminder.FaelligeAuftraege.Count == 0)
          {
            CloseOrTray();
          }
        }
      }
      catch (Exception ex)
      {
        MessageBox.Show("Fehler:\n" + ex.ToString(), "Reminder_MainWindow");
        return;
      }
    }

    private void wiz_BtnCloseClicked(object sender, EventArgs e)
    {
      CloseOrTray();
    }

    /// <summary>
    /// On the exit paths this must run before this.Close(), because the closing handler tests
    /// mReminder to decide whether to cancel.
    /// </summary>
    private void CloseAll()
    {
      mReminder = null;
      wiz.CloseAllPages();
      tabFaellig = null;
      tabVorschau = null;
      tabOptionen = null;
    }

    private void Window_Closing(object sender, System.ComponentModel.CancelEventArgs e)
    {
      // After CloseAll (Beenden, CloseOrTray) mReminder is null and the window closes.
      if (mReminder != null && mReminder.RunInTray)
      {
        // With RunInTray set, closing is cancelled and the window goes to the tray, as with the
        // wizard's close button.
        e.Cancel = true;
        CloseOrTray();
      }
      else
      {
        Log.Add("Window_Closing");
        CloseAll();
      }
    }

    void OnDispatcherUnhandledException(object sender, DispatcherUnhandledExceptionEventArgs e)
    {
      string msg = "Ein Fehler ist aufgetreten:\n" + e.Exception.ToString();
      MessageBox.Show(msg, "Fehler beim Reminder", MessageBoxButton.OK, MessageBoxImage.Error);
      // Marking the exception as handled keeps the application running after the message box.
      e.Handled = true;
    }

    #region TaskBar

    private void mnuOpen_Click(object sender, System.Windows.RoutedEventArgs e)
    {
      FromTray();
    }

    private void mnuEnd_Click(object sender, System.Windows.RoutedEventArgs e)
    {
      Log.Add("  MenuEnd: CloseAll");
      CloseAll();
      Log.Add("  Close Reminder");
      this.Close();
    }

    #endregion

    /// <summary>
    /// With RunInTray the window is only hidden, a tray notification is shown and the tooltip gets
    /// the no-due-orders text. Otherwise everything is released and the window closes.
    /// </summary>
    private void CloseOrTray()
    {
      Log.Add("  CloseOrTray");
      if (mReminder.RunInTray)
      {
        string msg = "Sie können den Reminder über dieses Symbol bei Bedarf öffnen oder beenden.";
        ToTray(msg, false);
        ToolTipText.Text = "Der BanCo Reminder läuft im Hintergrund.\n" +
          "Es gibt aktuell keine fälligen Aufträge in MIBELIX-BanCo.\n" +
          "Sobald Aufträge fällig sind, werden Sie daran erinnert.";
      }
      else
      {
        CloseAll();
        this.Close();
      }
    }

    private void StartReloadTimer()
    {
      DispatcherTimer dispatcherTimer = new DispatcherTimer();
      // The timer is only a local variable, and nothing here stops it, so ticks go on while the
      // window sits hidden in the tray.
      dispatcherTimer.Interval = new TimeSpan(0, 10, 0); //10 Minuten
      dispatcherTimer.Tick += new EventHandler(dispatcherTimer_Tick);
      dispatcherTimer.Start();
    }

    private void dispatcherTimer_Tick(object sender, EventArgs e)
    {
      Log.Add("  Tick : Erneut = " + mbErneut.ToString());
      // Reads without per-line logging. ReadRemindDat still logs due lines when the previous
      // ShowFaelligCount was 0.
      mReminder.ReadRemindDat(false);
      tabFaellig.Init(this, mReminder);
      tabVorschau.Init(mReminder);
      // The window reopens only while it is hidden, not after a ToTray call with erneut true, and
      // only when ShowFaelligCount reports due orders that DoNotRemind has not muted.
      if (!mbErneut)
      {
        if (this.Visibility == Visibility.Hidden)
        {
          if (mReminder.ShowFaelligCount > 0)
          {
            Log.Add("Reminder in Tray: Fällig.Count = " + mReminder.FaelligeAuftraege.Count.ToString());
            Log.Add("Reminder in Tray: ShowFaellig  = " + mReminder.ShowFaelligCount.ToString());
            FromTray();
          }
        }
      }
    }

    /// <summary>
    /// erneut true marks a deliberate postponement, so the timer does not reopen the window until
    /// FromTray runs.
    /// </summary>
    public void ToTray(string Text, bool erneut)
    {
      Log.Add("ToTray - erneut = " + erneut.ToString());
      mbErneut = erneut;
      ShowInTaskbar = false;
      this.Visibility = Visibility.Hidden;
      // H.NotifyIcon creates the icon only on Loaded, and an automatic start never shows the window.
      tbTray.ForceCreate(false);
      tbTray.ShowNotification("Der MIBELIX-BanCo Reminder läuft im Hintergrund", Text, NotificationIcon.Info);
    }

    public void FromTray()
    {
      Log.Add("FromTray");
      mbErneut = false;
      ShowInTaskbar = true;
      this.WindowState = WindowState.Normal;
      this.Visibility = Visibility.Visible;
      this.Activate();
  
      // Always returns to the due-orders page.
      wiz.ShowPage(0);
    }

    private void Window_Closed(object sender, EventArgs e)
    {
      Log.Add("  Reminder Closed");
    }

  }
}
