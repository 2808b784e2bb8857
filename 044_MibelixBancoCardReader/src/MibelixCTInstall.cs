using System;
using System.Windows;
using Mibelix.Banco.Wizard;

namespace Mibelix.Banco.CardReader
{
	/// <summary>
	/// Assistent "Kartenleser einrichten": Protokoll und Leser wählen (Protokoll), Leser erkennen
	/// (AutoErkennung), ohne Erkennung von Hand (Manuell).
	/// </summary>
	public class MibelixCTInstall : Window
	{
		public MibelixWizard wiz;
		public Protokoll p;
		public AutoErkennung ae;
		public Manuell m;

		public MibelixCTInstall()
		{
			Title = "Kartenleser einrichten";
			Width = 800;
			Height = 560;
			WindowStartupLocation = WindowStartupLocation.CenterScreen;
			Global.gfrm = this;
			Global.Init();
			wiz = new MibelixWizard();
			wiz.BtnForwardClicked += wiz_BtnForwardClicked;
			wiz.BtnCloseClicked += wiz_BtnCloseClicked;
			wiz.BtnFinishClicked += wiz_BtnFinishClicked;
			Content = wiz;
			p = new Protokoll();
			ae = new AutoErkennung();
			m = new Manuell();
			p.SetProtokoll();
			wiz.AddPage("Protokoll", p, "");
			SetWizard();
		}

		/// <summary>
		/// Seiten nach dem Protokoll: die Erkennung; die manuelle Seite kommt nur dazu, wenn die
		/// CT-API-Erkennung nichts findet.
		/// </summary>
		public void SetWizard()
		{
			wiz.RemoveAllPagesAfter(0);
			wiz.AddPage("Erkennung", ae, "Fertigstellen");
		}

		private void wiz_BtnForwardClicked(object sender, EventArgs e)
		{
			// Die Erkennung startet, sobald ihre Seite erreicht ist (OnLoad setzt bAuto).
			if (wiz.GetPage() == ae && Global.bAuto)
				ae.StartAutoErkennung();
		}

		private void wiz_BtnCloseClicked(object sender, EventArgs e)
		{
			Close();
		}

		private void wiz_BtnFinishClicked(object sender, EventArgs e)
		{
			Close();
		}

		protected override void OnClosed(EventArgs e)
		{
			if (Global.gAktReader != null) Global.gAktReader.CloseConnection();
			Global.gfrm = null;
			base.OnClosed(e);
		}
	}
}
