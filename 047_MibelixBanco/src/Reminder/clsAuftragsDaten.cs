/*
 * Holds one entry of Remind.dat as parsed by clsReminder. Two read-only properties turn the raw
 * type codes and the yyyymmdd date into display text.
 */
using System;
using Mibelix.Banco.Procs;

namespace Mibelix.Banco.Reminder
{
  public class clsAuftragsDaten
  {
    public int ID { get; set; }
    public int AuftrID { get; set; }
    public string HbciDatum { get; set; }
    public DateTime Datum { get; set; }
    public int UserId { get; set; }
    public string Username { get; set; }
    public string Typ { get; set; }
    public int SubTyp { get; set; }
    /// <summary>
    /// Example: Typ B with SubTyp 12 gives Dauerauftrag, SubTyp 14 or 15 gives Einzel-Lastschrift,
    /// and SubTyp 3 gives Auftragstyp 3. Typ S ignores SubTyp, and any other Typ, null included, is
    /// shown as Typ = followed by the code.
    /// </summary>
    public string Auftrag
    {
      get
      {
        if (Typ == "B")
        {
          //Auftragstyp	1-DTAUS, 2-EUZ, 3-PollSlip,
          //  4-DatQhbank, 5-mTAN
          //  10-Export
          //  11-Tel.Leasing
          //  12-Dauerauftrag : AuftragsID
          //  13-Terminüberw. : AuftragsID
          //  14-Lastschrift 
          //  15-EinzelLS
          switch (SubTyp) {
            case 12:
              return "Dauerauftrag";
            case 13:
              return "Terminüberweisung";
            case 14:
            case 15:
              return "Einzel-Lastschrift";
            default:
              return "Auftragstyp " + SubTyp.ToString();
          }
        }
        else if (Typ == "S")
        {
          return "Sammel-Überweisung";
        }
        return "Typ = " + Typ;
      }
    }

    public string DatumOut
    {
      get { return MibelixProcs.ConvHbci2DateString(HbciDatum); }
    }
  } //Class clsAuftragsDaten
}
