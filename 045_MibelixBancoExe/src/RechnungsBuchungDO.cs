/*
 * Plain property holders for an invoice grid row and for four paired integer counts; they carry no
 * logic or validation of their own.
 */
using System;

namespace Mibelix.Banco.Exe
{
	public class clsRechnungGridDO
	{
		public Int32 ID { get; set; }
		public Int32 KontoID { get; set; }
		public Int32 ZahlID{ get; set; }
		public Int32 Typ { get; set; }
		public string Faellig { get; set; }
	}
	public class clsFaelligeRechung
	{
		public Int32 SKonto_F{ get; set; }
		public Int32 SKonto_UF { get; set; }
		public Int32 Rechnung_F { get; set; }
		public Int32 Rechnung_UF { get; set; }
	}
}
