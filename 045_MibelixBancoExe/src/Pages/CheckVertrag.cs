/*
 * Keeps the field values of one contract booking and tells whether another set of values matches
 * them exactly. Both constructors first reset every field through Clear. The parameterless one
 * then sets today's date from TodayHbci and the contract item type. Check walks the fields in
 * order and returns false at the first one that differs.
 */
namespace Mibelix.Banco.Exe.Pages
{
	/// <summary>
	///  Klasse zum Vergleich der Daten einer Vertragsbuchung.
	/// </summary>
	internal class CheckVertrag
	{
		string Buchung{get;set;}
		string Name{get;set;}
		string Notiz{get;set;}
		double Betrag{get;set;}
		string VWZ{get;set;}
		string Nummer{get;set;}
		int Turnus{get;set;}
		int ItemType{get;set;}
		string Art{get;set;}

		public CheckVertrag()
		{
			Clear();
			Buchung = Procs.MibelixProcs.TodayHbci();
			ItemType = (int)Vvw.Classes.MyEnums.EnumItemType.VERTRAG;
			// Art takes the enum member's name as text, so it stays in step with ItemType.
			Art = ((Vvw.Classes.MyEnums.EnumItemType)ItemType).ToString();
		}

		public CheckVertrag(string buchung, string name, string notiz, double betrag, string vwz, string nummer,int turnus, int itemtype, string art)
		{
			Clear();
			Buchung=buchung;
			Name=name;
			Notiz=notiz;
			Betrag=betrag;
			VWZ=vwz;
			Nummer=nummer;
			Turnus = turnus;
			ItemType = itemtype;
			Art = art;
		}

		public bool Check(string buchung, string name, string notiz, double betrag, string vwz, string nummer, int turnus, int itemtype, string art)
		{
			// String equality here is ordinal and case-sensitive, and null differs from "", so a
			// null argument fails against a cleared field.
			if (Buchung != buchung) return false;
			if (Name != name) return false;
			if (Notiz != notiz) return false;
			// Betrag uses exact double equality, so 10.0 and 10.0000001 count as different.
			if (Betrag != betrag) return false;
			if (VWZ != vwz) return false;
			if (Nummer != nummer) return false;
			if (Turnus != turnus) return false;
			if (ItemType != itemtype) return false;
			if (Art != art) return false;
			//Wenn alle gleich sind													
			return true;

		}

		public void Clear()
		{
			Buchung = "";
			Name = "";
			Betrag = 0.0;
			VWZ = "";
			Nummer = "";
			Turnus = 0;
			ItemType = 0;
			Art = "";
			Notiz = "";
		}

	}
}
