/*
 * Builds the general options page, which has flag rows grouped under headers plus the SperrenNach
 * combo box. ShowOptions clears and refills optAll from the current flags and the expert switch.
 * It runs from the constructor and again whenever Expert is set. SaveOptions writes the flag rows
 * back through optAll.Save and then stores the combo choice. OnLoad and Plausi accept without
 * checks.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using Mibelix.Banco.Wizard;

namespace Mibelix.Banco.Option
{
	public partial class Allgemein : MibelixWizardPage
	{
		private System.Collections.Generic.List<RowData> mList = new System.Collections.Generic.List<RowData>();
		private bool mExpert = false; 

		public Allgemein ( bool Expert )
		{
			InitializeComponent ( ) ;
			// mExpert must be set before ShowOptions, because ShowOptions reads it to decide which
			// expert-only rows are created.
			mExpert = Expert;
			ShowOptions ( ) ;
		}

		public Grid GetGrid()
		{
			return grd;
		}

		public override bool OnLoad ( )
		{
			return (true);
		}

		public override bool Plausi()
		{
			return (true);
		}

		public bool Expert
		{
			set
			{
				mExpert = value;
				ShowOptions();
			}
		}

		public void SaveOptions()
		{
			optAll.Save();
			int SperrenNach = 0;
			// If no ComboBoxItem is selected, or its Tag is not an integer, SperrenNach stays 0.
			// Values outside -1..90 are also forced to 0, so Tag "120" saves 0 while "-1" is kept.
			if (cboSperrenNach.SelectedItem is ComboBoxItem cbi)
			{
				int.TryParse(cbi.Tag.ToString(), out SperrenNach);
				if (SperrenNach < -1 || SperrenNach > 90)
				{
					SperrenNach = 0;
				}
			}
			BralaLia.Setting.SperrenNach = SperrenNach;
		}

		private void ShowOptions()
		{
			optAll.Clear();
			optAll.AddHeader("Allgemein");
			// spStart is detached from the page grid before it is added to the option list, since
			// a WPF element can have only one parent.
			grd.Children.Remove ( spStart ) ;
			optAll.AddContainer ( spStart ) ;

			optAll.AddHeader ( "Anzeige");
			AddOption(BralaLia.mibelixFlags.ShowAuftragNeu, "Meldung anzeigen, wenn ein neuer Auftrag der Auftragsliste hinzugefügt wurde");
			AddOption(BralaLia.mibelixFlags.SaldoAbrufDatum, "In Übersicht bei 'Konten' Saldo-Datum des Abrufs statt Datum des Instituts anzeigen", true);
			AddOption ( BralaLia.mibelixFlags.PlanAbrufShow , "Nach Abruf neu erkannte erwartete Zahlungs-Eingänge anzeigen (ab Business-Version)" , true ) ;
			AddOption(BralaLia.mibelixFlags.BudgetUmsWarnung, "Warnung anzeigen, wenn nicht alle Umsätze kategorisiert (für Budget-Planung)", true);

			optAll.AddHeader("Programmende");
			AddOption(BralaLia.mibelixFlags.OffAuftrFragen, "Hinweis anzeigen, wenn offene Aufträge vorhanden");
			AddOption(BralaLia.mibelixFlags.CheckCardInserted, "Hinweis anzeigen, wenn Chipkarte im Kartenleser steckt", true);

			// In normal mode this header is skipped, and every row below it is expert-only too, so
			// the whole section disappears.
			if (mExpert ) optAll.AddHeader("Auswertung");
			AddOption ( BralaLia.mibelixFlags.AuswVwzDetails , "Bei Auswertung nach Buchungen im Detail alle Vwz-Zeilen anzeigen" , true ) ;
			AddOption ( BralaLia.mibelixFlags.AuswSitzungSave , "Geöffnete Auswertungen beim Beenden speichern und beim Start neu laden" , true ) ;

			if (mExpert ) optAll.AddHeader("Budget-Planung");
			AddOption(BralaLia.mibelixFlags.BudgetSummeJahr, "Bei Verwaltung Summe/Jahr für aktuelles Kalenderjahr anzeigen", true);

			// The stored value is range-checked the same way as in SaveOptions before it is
			// matched against the combo items.
			int Sperren = BralaLia.Setting.SperrenNach;
            if ( Sperren < -1 || Sperren > 90 )
			{
				Sperren = 0;
			}

			// Index 0 is the fallback when no item matches. Matching compares the Tag text with
			// the number as text, so Sperren -1 selects the item tagged "-1".
			cboSperrenNach.SelectedIndex = 0;
            foreach ( Object o in cboSperrenNach.Items )
            {
                if ( o is ComboBoxItem comboBoxItem )
                {
                    if ( comboBoxItem.Tag.ToString() == Sperren.ToString() )
                    {
                        cboSperrenNach.SelectedItem = o;
                        break;
                    }
                }
            }
		}

		private void AddOption(BralaLia.mibelixFlags flag, string Text, bool OnlyExpert)
		{
			// Rows marked OnlyExpert are created only when mExpert is true. All other rows are
			// added in the order of the calls.
			if (!OnlyExpert || mExpert)
			{
                OptionControl oc = new OptionControl( flag, Text );
				optAll.Add(oc);
			}
		}


		private void AddOption(BralaLia.mibelixFlags flag, string Text)
		{
			AddOption(flag, Text, false);
		}
	}
}
