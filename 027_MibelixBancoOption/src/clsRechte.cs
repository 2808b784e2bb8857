/*
 * Holds one account's rights as six boolean flags, next to identifying data such as BLZ, Konto and
 * KontoID. Sichtbar acts as a gate: the Is* properties and HasRight report a right only while
 * Sichtbar is set, but SetRight and SetAll write the raw flags without that check. Callers address
 * single rights through the BralaLia.mibelixRights values.
 */
using System;
using Mibelix;
using MessageBox = System.Windows.MessageBox;


namespace Mibelix.Banco.Option
{
    public class clsRechte
    {
        public int ID { get; set; }
        public int Index { get; set; }
        public string BLZ;
        public string UnterKto;
        public string Konto { get; set; }
        public string KontoName { get; set; }
        public bool Sichtbar { get; set; }
        public bool Umsatz { get; set; }
        /// <summary>
        /// True only when both Umsatz and Sichtbar are set; the other Is* properties follow the
        /// same pattern with their own flag.
        /// </summary>
        public bool IsUmsatz { get { return Umsatz & Sichtbar; } }
        public bool Saldo { get; set; }
        public bool IsSaldo { get { return Saldo & Sichtbar; } }
        public bool Buchen { get; set; }
        public bool IsBuchen { get { return Buchen & Sichtbar; } }
        public bool Senden { get; set; }
        public bool IsSenden { get { return Senden & Sichtbar; } }
        public bool Abrufen { get; set; }
        public bool IsAbrufen { get { return Abrufen & Sichtbar; } }
        public int KontoID { get; set; }
        public bool Aktiv { get; set; }

        public bool HasRight(BralaLia.mibelixRights recht)
        {
            // Visibility is checked first, so with Sichtbar false every right, Sicht included,
            // yields false even if its own flag is still true.
            if (!this.Sichtbar) return false;
            switch(recht)
            {
                case BralaLia.mibelixRights.Abruf:
                    return this.Abrufen;
                case BralaLia.mibelixRights.Buch:
                    return this.Buchen;
                case BralaLia.mibelixRights.Saldo:
                    return this.Saldo;
                case BralaLia.mibelixRights.Send:
                    return this.Senden;
                case BralaLia.mibelixRights.Sicht:
                    return this.Sichtbar;
                case BralaLia.mibelixRights.Ums:
                    return this.Umsatz;
            }
            // Reached only for mibelixRights values without a case above, which count as not
            // granted.
            return false;
        }

        /// <summary>
        /// Writes one raw flag and leaves the others untouched, so clearing Sicht keeps the stored
        /// rights, and they are reported again once Sicht is set back. Values without a case change
        /// nothing.
        /// </summary>
        public void SetRight(BralaLia.mibelixRights recht, bool value)
        {
            switch(recht)
            {
                case BralaLia.mibelixRights.Abruf:
                    this.Abrufen = value;
                    break;
                case BralaLia.mibelixRights.Buch:
                    this.Buchen = value;
                    break;
                case BralaLia.mibelixRights.Saldo:
                    this.Saldo = value;
                    break;
                case BralaLia.mibelixRights.Send:
                    this.Senden = value;
                    break;
                case BralaLia.mibelixRights.Sicht:
                    this.Sichtbar = value;
                    break;
                case BralaLia.mibelixRights.Ums:
                    this.Umsatz = value;
                    break;
            }
        }

        public void SetAll(bool value)
        {
            this.Abrufen = value;
            this.Buchen = value;
            this.Saldo = value;
            this.Senden = value;
            this.Sichtbar = value;
            this.Umsatz = value;
        }

        /// <summary>
        /// Requires all six flags, Sichtbar included, so one cleared right makes this false.
        /// </summary>
        public bool HasAll { get { return this.Abrufen & this.Buchen & this.Saldo & this.Senden & this.Sichtbar & this.Umsatz; } }
    }

}
