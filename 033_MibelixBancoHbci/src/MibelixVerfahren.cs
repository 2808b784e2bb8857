/*
 * Enumerates three HBCI procedure kinds: HbciPinTan, HbciDatei and HbciChipkarte.
 */
using System.Security.Cryptography;


namespace Mibelix.Banco.Hbci
{
    public enum MibelixVerfahren
    {
        HbciPinTan,
        HbciDatei,
        HbciChipkarte,
    }

}
