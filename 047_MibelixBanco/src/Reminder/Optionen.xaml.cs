/*
 * Options page that shows and edits RunInTray and Vorlauf of the shared clsReminder. Each change
 * goes through the reminder's setters, which write it to Remind.ini at once.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.ComponentModel;
using Mibelix.Banco.Wizard;

namespace Mibelix.Banco.Reminder
{
  public partial class Optionen : MibelixWizardPage
  {
    private clsReminder mReminder;
    private Mibelix.Banco.Wizard.MibelixWizard mWiz;
    private bool mbLoaded = false;

    public Optionen()
    {
      InitializeComponent();
    }

    public Grid GetGrid()
    {
      return grd;
    }

    public override bool Plausi()
    {
      return true;
    }

    public override bool OnLoad()
    {
      return true;
    }

    public void Init(MibelixWizard wiz, clsReminder remind)
    {
      try
      {
        mWiz = wiz;
        mReminder = remind;
        chkRunInTray.IsChecked = remind.RunInTray;
        // The combo's index is used as the lead time in days, which ReadRemindIni keeps within 0
        // to 14.
        cboReminder.SelectedIndex = remind.Vorlauf;
        // Set last, because setting IsChecked and SelectedIndex above can raise the change
        // handlers, and those must not write back the values just read.
        mbLoaded = true;
      }
      catch (Exception ex)
      {
        MessageBox.Show("Fehler:\n" + ex.ToString(), "Reminder_InitOptionen");
      }
    }

    private void MibelixWizardPage_Closing(object sender, CancelEventArgs e)
    {
      mReminder = null;
    }

    private void chkRunInTray_Checked(object sender, RoutedEventArgs e)
    {
      if (mbLoaded)
      {
        mReminder.RunInTray = chkRunInTray.IsChecked.Value;
      }
    }

    private void cboReminder_SelectionChanged(object sender, SelectionChangedEventArgs e)
    {
      if (mbLoaded)
        mReminder.Vorlauf = cboReminder.SelectedIndex;
    }
  }
}
