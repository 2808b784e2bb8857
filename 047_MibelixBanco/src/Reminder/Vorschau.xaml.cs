/*
 * Wizard page that lists the upcoming orders, meaning those dated after the lead-time limit that
 * clsReminder computes.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.ComponentModel;
using Mibelix.Banco.Procs;
using Mibelix.Banco.Wizard;

namespace Mibelix.Banco.Reminder
{
  public partial class Vorschau : MibelixWizardPage
  {
    private clsReminder mReminder;

    public Vorschau()
    {
      InitializeComponent();
    }

    public void Init(clsReminder remind)
    {
      try
      {
        mReminder = remind;
        // Binds to the current list object. ReadRemindDat replaces that list when it sorts, so
        // Init must be called again after each read, as the timer tick does.
        lvVorschau.ItemsSource = remind.Vorschau;
      }
      catch (Exception ex)
      {
        MessageBox.Show("Fehler:\n" + ex.ToString(), "Reminder_InitVorschau");
      }
    }

    public Grid GetGrid()
    {
      return grd;
    }

    public override bool OnLoad()
    {
      return true;
    }

    public override bool Plausi()
    {
      return true;
    }

    private void MibelixWizardPage_Closing(object sender, System.ComponentModel.CancelEventArgs e)
    {
      mReminder = null;
    }
  }
}
