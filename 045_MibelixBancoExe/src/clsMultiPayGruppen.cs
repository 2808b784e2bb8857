/*
 * Holds plain data: a combo-box item that shows its group text, a row record of ID, row number and
 * text, and a payment entry. The payment entry's constructor turns the amount text into a number,
 * and its Compare matches entries on account, bank code, amount and purpose alone.
 */
using System.Windows;
using System.Windows.Controls;
using Mibelix.Banco.Procs;

namespace Mibelix.Banco.Exe
{
  public class cboMultiPayGruppe
  {
    public string Gruppe { get; set; }
    public int ID { get; set; }
    public int Nr { get; set; }

    /// <summary>
    /// Returning Gruppe makes a list control display the group text.
    /// </summary>
    public override string ToString()

    {
      return Gruppe;
    }
  }

  public class clsRowData
  {
    public int ID { get; set; }
    public int Row { get; set; }
    public string Data { get; set; }
  }

  public class SammelVergleich
  {
    public SammelVergleich()
    { }

    /// <summary>
    /// The optional parameters default to empty strings and zero. MibelixProcs.BetragWert converts
    /// sBetrag into a double for Betrag.
    /// </summary>
    public SammelVergleich(int iID, int iNr, string sIBAN, string sBIC, string sBetrag,
      int iKategorie, string sVWZ, string sName, string sNotiz = "", string sMandat = "", int iLfdNr = 0, string sNext = "", string sLast = "", int iTurnus = 0)
    {
      ID = iID;
      IBAN = sIBAN;
      BIC = sBIC;
      Betrag = MibelixProcs.BetragWert(sBetrag);
      Verwendungszweck = sVWZ;
      Mandatsreferenz = sMandat;
      Name = sName;
      Nr = iNr;
      Kategorie = iKategorie;
      Notiz = sNotiz;
      LfdNr = iLfdNr;
      Naechste = sNext;
      Letzte = sLast;
      Turnus = iTurnus;

    }

    /// <summary>
    /// ID, Nr, Name, Kategorie, Notiz, Mandatsreferenz and the schedule fields are ignored, so
    /// differently named entries can match. Betrag needs exact double equality, and a null sv
    /// throws.
    /// </summary>
    public bool Compare(SammelVergleich sv)
    {
      if (sv.IBAN == IBAN && sv.BIC == BIC && sv.Betrag == Betrag && sv.Verwendungszweck == Verwendungszweck) return true;
      else return false;
    }

    public int ID { get; set; }
    public int Nr { get; set; }
    public string Name { get; set; }
    public string IBAN { get; set; }
    public string BIC { get; set; }
    public int Kategorie { get; set; }
    public double Betrag { get; set; }
    public string Notiz { get; set; }
    public string Verwendungszweck { get; set; }
    public string Mandatsreferenz { get; set; }
    public int LfdNr { get; set; }
    public string Naechste { get; set; }
    public string Letzte { get; set; }
    public int Turnus { get; set; }
  }
}
