/*
 * Holds one bank entry's ID, name, user, medium, bank code and partner ID as plain fields, and
 * formats a one-line display text from most of them.
 */
namespace Mibelix.Banco.Send {
  class clsEbicsBankDaten {
    public int BankID;
    public string BankName;
    public string Benutzer;
    public string MediumName;
    public string Blz;

    public string PartnerId;

    public override string ToString() {
      return BankID.ToString() + " : " + BankName + "  " +  MediumName +
        " (für Anmelde-Daten " + Benutzer + " / " + PartnerId + ")";
    }
  }


}
