/*
 * Shares an image set and an owner window across the dock controls, and offers three helpers: a
 * type test for the grid controls, and two launchers that start an external file or program
 * through Process. ZeigeHandbuch builds the manual's path from the fixed-data folder and hands it
 * to StartProgram. Failures are shown in a message box rather than thrown to the caller.
 */
using System;
using System.Windows;

namespace Mibelix.Banco.DockControls
{
	public static class Global
	{
		public static Mibelix.Banco.Procs.MibelixImages Images = new Procs.MibelixImages();
		public static Window Owner = null;
		//======================================================================
		public static bool IsMibelixGrid(FrameworkElement ctl)
		{
			// Returns true only for the seven listed grid types; because `is` also matches derived
			// classes, subclasses of these grids count too.
			if (ctl is Grids.MibelixDataGrid || ctl is Grids.MibelixKontoGrid || ctl is Grids.MibelixUmsGrid || ctl is Grids.MibelixUmsGrid_Detail || 
				ctl is Grids.MibelixDetailsGrid || ctl is Grids.MibelixAuswGrid || ctl is Grids.MibelixHierarchieGrid)
				return true;
			else
				return false;
		}
		//-------------------------------------------------
		public static void ZeigeHandbuch()
		{
			try
			{
				string path = Mibelix.Banco.Option.BralaLia.Paths.FixData + "MIBELIX-BanCo10Handbuch.pdf";
				// StartProgram catches its own start errors, so this catch mainly covers building
				// the path.
				Global.StartProgram(path, "");
			}
			catch (Exception ex)
			{
				MessageBox.Show("Fehler beim Anzeigen des Handbuchs\n" + ex.Message, "ZeigeHandbuch");
			}
		}
		//-------------------------------------------------
		/// <summary>
		/// Startet ein Programm
		/// </summary>
		/// <param name="path">Pfad</param>
		/// <param name="arguments">Übergabeparameter</param>
		/// <returns>true => Erfolg</returns>
		public static bool StartProgram(string path, string arguments)
		{
			try
			{
				System.Diagnostics.Process p = new System.Diagnostics.Process();
				p.StartInfo.FileName = path;
				p.StartInfo.Arguments = arguments;
				p.Start();
				return true;
			}
			catch(Exception ex)
			{
				MessageBox.Show("Fehler beim Start von\n" + path + "\n" + ex.Message, "StartProgram");
				// Returning false after the message means callers only check the result and never
				// see the exception.
				return false;
			}
		}
	}
}
