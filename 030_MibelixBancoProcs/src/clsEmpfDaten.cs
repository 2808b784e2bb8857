/*
 * Plain data holder: public, unvalidated fields with no behavior.
 */
namespace Mibelix.Banco.Procs
{
	public class clsEmpfDaten
	{
		public int Anzahl;
		public bool Changed;
		public int ID;
		public bool Neu;
		/// <summary>
		/// All six values are kept as unparsed strings.
		/// </summary>
		public string Konto, BLZ, Name, Betrag, Vwz, Währung;
	}
}
