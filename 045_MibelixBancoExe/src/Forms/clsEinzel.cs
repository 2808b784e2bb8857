/*
 * Keeps a snapshot of a payment form's field values so that later edits can be detected. The
 * constructor copies the values from the form. Check returns true only while the form still
 * matches the stored snapshot. Clear resets the snapshot to empty strings and zero.
 */
using System;
using Mibelix.Banco.Db;
using Mibelix.Banco.WpfControls;
using System.Windows;

namespace Mibelix.Banco.Exe.Forms
{
	public class clsEinzel
	{

		#region Datenzelemente
		
		private string BLZ { get; set; }

		private string Name { get; set; }
		
		private string Konto { get; set; }

		private string Betrag { get; set; }

		private string VWZ { get; set; }

		private int Kat { get; set; }

		private string TextSchl { get; set; }

		private string Mandatsref { get; set; }

		private string EndToEndID { get; set; }

		private string Notiz { get; set; }
		
		#endregion

		#region Ereignisse

		/// <summary>
		/// The mandate reference is copied only when the form holds a non-empty one; otherwise it
		/// stays null.
		/// </summary>
		public clsEinzel(MibelixZahlform mibelixZahl)
		{
			BLZ = mibelixZahl.EmpfBLZ;
			Name = mibelixZahl.EmpfName;
			Konto = mibelixZahl.EmpfKontoNr;
			Betrag = mibelixZahl.Betrag;
			VWZ = mibelixZahl.Vwz;
			Kat = mibelixZahl.Kategorie;
			TextSchl = mibelixZahl.TextSchl;
			EndToEndID = mibelixZahl.EndToEndId;
			Notiz = mibelixZahl.Notiz;
			
			if (!string.IsNullOrEmpty(mibelixZahl.MandatsRef))
			{
				// Only the text before the first tab is kept, so "M1\tX" is stored as "M1"; a
				// value with no tab is kept whole.
				Mandatsref = mibelixZahl.MandatsRef.Split('\t')[0];
			}
		}

		#endregion

		#region Routinen

		/// <summary>
		/// Fields are compared one at a time, and the first mismatch returns false. String fields
		/// use value equality, so null and "" count as different.
		/// </summary>
		public bool Check(MibelixZahlform mibelixZahl)
		{
			if (this.BLZ != mibelixZahl.EmpfBLZ) return false;
			if (this.Name != mibelixZahl.EmpfName) return false;
			if (this.Konto != mibelixZahl.EmpfKontoNr) return false;
			if (this.Betrag != mibelixZahl.Betrag) return false;
			if (this.VWZ != mibelixZahl.Vwz) return false;
			if (this.Kat != mibelixZahl.Kategorie) return false;
			if (this.TextSchl != mibelixZahl.TextSchl) return false;
			if (this.EndToEndID != mibelixZahl.EndToEndId) return false;
			if (this.Notiz != mibelixZahl.Notiz) return false;
			
			// The mandate is compared only when the form has a non-empty one, so emptying that
			// field in the form never counts as a change.
			var mandat = mibelixZahl.MandatsRef;
			if (!string.IsNullOrEmpty(mandat))
			{
				if (this.Mandatsref != mandat.Split('\t')[0])
					return false;
			}
			
			return true;
		}
		
		public void Clear()
		{
			this.BLZ = "";
			this.Name = "";
			this.Konto = "";
			this.Betrag = "";
			this.VWZ = "";
			this.Kat = 0;
			this.TextSchl = "";
			this.Mandatsref = "";
			this.EndToEndID = "";
			this.Notiz = "";
		}
		
		#endregion
	}
}
