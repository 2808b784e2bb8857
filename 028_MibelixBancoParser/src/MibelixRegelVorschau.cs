/*
 * Holds one preview row linking a MibelixRegel with a MibelixUmsatz, with old and new KatID and
 * Notiz values side by side; only Checked raises PropertyChanged, so a bound view is told about
 * that flag alone.
 */
using System.ComponentModel;

namespace Mibelix.Banco.Parser
{	
	public class MibelixRegelVorschau : INotifyPropertyChanged
	{
		public bool Checked
		{
			get { return _Checked; }
			// The value is stored before the event is raised, so handlers read the new value; it
			// fires even when the value is unchanged.
			set { _Checked = value; OnChanged("Checked"); }
		}

		public long Nr { get; set; }
		public long RegelID { get; set; }
		public long KontoID { get; set; }
		public int  KatIDOld { get; set; }
		public int  KatIDNew { get; set; }
		public string Buchungsdatum { get; set; }
		public string Name { get; set; }
		public string VWZ { get; set; }
		public string Betrag { get; set; }
		public string NotizOld { get; set; }
		public string NotizNew { get; set; }

		public MibelixRegel Regel  { get; set; }
		public MibelixUmsatz Ums   { get; set; }


		/// <summary>
		/// Rows start unchecked.
		/// </summary>
		private bool _Checked =false;

		public event PropertyChangedEventHandler PropertyChanged;

		private void OnChanged(string prop) 
		{ 
			// With no subscribers the event is null, so nothing is raised.
			if (PropertyChanged != null) 
				PropertyChanged(this, new PropertyChangedEventArgs(prop));
		}
	}
}
