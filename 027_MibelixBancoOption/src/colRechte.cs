using System;
using System.Collections.Generic;
using System.Globalization;

namespace Mibelix.Banco.Option
{
    /// <summary>
    /// Die Rechte eines Benutzers: Administrator, Kontenverwaltung, die Rechte für neue Konten und
    /// je Konto ein clsRechte. Gespeichert als Text (Tabelle Benutzer, Feld Rechte, bzw. *.rig):
    /// <code>Mibelix-BanCo-Rights:&lt;Maske&gt;@&lt;Kennung&gt;;&lt;BLZ&gt;,&lt;Konto&gt;,&lt;UnterKto&gt;,&lt;Maske&gt;;...</code>
    /// Die Masken haben je Recht das Bit 1 &lt;&lt; (int)mibelixRights (Sicht 2, Buch 4, Ums 8,
    /// Send 16, Konten 32, Admin 64, Saldo 128, Abruf 256). Die erste Maske enthält Admin, Konten
    /// und die Rechte neuer Konten; so gibt "Mibelix-BanCo-Rights:240@BanCoAdmin" einen Administrator.
    /// Konten stehen mit BLZ und Kontonummer darin, die KontoID wird zur Laufzeit mit SetKontoID
    /// zugeordnet.
    /// </summary>
    public class colRechte
    {
        #region Definition

        public const string RIGHTS_HEADER = "Mibelix-BanCo-Rights:";

        private List<clsRechte> mItems = new List<clsRechte>();
        private int mMaske = 0;
        private string mKennung = "";

        private static readonly BralaLia.mibelixRights[] KONTO_RECHTE = {
            BralaLia.mibelixRights.Sicht, BralaLia.mibelixRights.Buch, BralaLia.mibelixRights.Ums,
            BralaLia.mibelixRights.Send, BralaLia.mibelixRights.Saldo, BralaLia.mibelixRights.Abruf };

        #endregion

        #region Liste

        public List<clsRechte> ItemList
        {
            get { return mItems; }
        }

        public void Add(clsRechte item)
        {
            item.Index = mItems.Count;
            mItems.Add(item);
        }

        public clsRechte ItemByKontoID(int KontoID)
        {
            foreach (clsRechte item in mItems)
            {
                if (item.KontoID == KontoID) return item;
            }
            return null;
        }

        /// <summary>
        /// Ordnet dem Konto (BLZ, Kontonummer, Unterkonto) seine KontoID zu. Fehlt das Konto in den
        /// Rechten, wird es mit bAnlegen mit den Rechten für neue Konten aufgenommen.
        /// </summary>
        public void SetKontoID(int KontoID, string BLZ, string Konto, string UnterKto, bool bAnlegen, bool bAktiv)
        {
            clsRechte item = null;
            foreach (clsRechte r in mItems)
            {
                if (r.BLZ == (BLZ ?? "") && r.Konto == (Konto ?? "") && r.UnterKto == (UnterKto ?? ""))
                {
                    item = r;
                    break;
                }
            }
            if (item == null)
            {
                if (!bAnlegen) return;
                item = NeuesKonto(BLZ, Konto, UnterKto);
                Add(item);
            }
            item.KontoID = KontoID;
            item.Aktiv = bAktiv;
        }

        #endregion

        #region Abfragen

        public bool IsAdmin
        {
            get { return HasRightAdmin(); }
        }

        public bool HasRightAdmin()
        {
            return HasBit(mMaske, BralaLia.mibelixRights.Admin);
        }

        /// <summary>
        /// Konten verwalten darf, wer dieses Recht hat oder Administrator ist.
        /// </summary>
        public bool HasRightKonten()
        {
            return HasRightAdmin() || HasBit(mMaske, BralaLia.mibelixRights.Konten);
        }

        /// <summary>
        /// Das Recht, das ein neu hinzukommendes Konto erhält.
        /// </summary>
        public bool HasRightNeue(BralaLia.mibelixRights recht)
        {
            return HasBit(mMaske, recht);
        }

        /// <summary>
        /// Recht für ein Konto. Der Administrator hat alle Rechte; ein Konto ohne Eintrag hat die
        /// Rechte für neue Konten.
        /// </summary>
        public bool HasRight(BralaLia.mibelixRights recht, int KontoID)
        {
            if (HasRightAdmin()) return true;
            if (recht == BralaLia.mibelixRights.None) return true;
            if (recht == BralaLia.mibelixRights.Admin || recht == BralaLia.mibelixRights.DBAdmin) return false;
            if (recht == BralaLia.mibelixRights.Konten) return HasRightKonten();
            clsRechte item = ItemByKontoID(KontoID);
            if (item == null) return NeuesRecht(recht);
            return item.HasRight(recht);
        }

        /// <summary>
        /// Wie HasRight; mit bShow wird ein fehlendes Recht gemeldet.
        /// </summary>
        public bool HasRight(BralaLia.mibelixRights recht, int KontoID, bool bShow)
        {
            bool bRet = HasRight(recht, KontoID);
            if (!bRet && bShow) ShowKeinRecht();
            return bRet;
        }

        /// <summary>
        /// Das Recht gilt für alle Konten.
        /// </summary>
        public bool HasRightAll(BralaLia.mibelixRights recht)
        {
            if (HasRightAdmin()) return true;
            if (mItems.Count == 0) return HasRight(recht, -1);
            foreach (clsRechte item in mItems)
            {
                if (!HasRight(recht, item.KontoID)) return false;
            }
            return true;
        }

        /// <summary>
        /// Das Recht gilt für mindestens ein Konto.
        /// </summary>
        public bool HasRightOne(BralaLia.mibelixRights recht)
        {
            if (HasRightAdmin()) return true;
            if (mItems.Count == 0) return HasRight(recht, -1);
            foreach (clsRechte item in mItems)
            {
                if (HasRight(recht, item.KontoID)) return true;
            }
            return false;
        }

        public bool HasRightOne(BralaLia.mibelixRights recht, bool bShow)
        {
            bool bRet = HasRightOne(recht);
            if (!bRet && bShow) ShowKeinRecht();
            return bRet;
        }

        #endregion

        #region Setzen

        /// <summary>
        /// Setzt Admin oder Konten; jedes andere Recht gilt für neue Konten.
        /// </summary>
        public void SetRight(BralaLia.mibelixRights recht, bool value)
        {
            mMaske = SetBit(mMaske, recht, value);
        }

        #endregion

        #region Rechte-Text

        /// <summary>
        /// Liest die Rechte aus dem Text. Ein Text ohne Kopf "Mibelix-BanCo-Rights:" oder mit
        /// ungültiger Maske ändert nichts und gibt false.
        /// </summary>
        public bool ParseRights(string sRechte)
        {
            if (string.IsNullOrEmpty(sRechte)) return false;
            int iPos = sRechte.IndexOf(RIGHTS_HEADER, StringComparison.Ordinal);
            if (iPos < 0) return false;
            string[] teile = sRechte.Substring(iPos + RIGHTS_HEADER.Length).Trim().Split(';');

            string sKopf = teile[0];
            int iAt = sKopf.IndexOf('@');
            int iMaske;
            if (!int.TryParse(iAt < 0 ? sKopf : sKopf.Substring(0, iAt), NumberStyles.Integer, CultureInfo.InvariantCulture, out iMaske)) return false;

            List<clsRechte> items = new List<clsRechte>();
            for (int i = 1; i < teile.Length; i++)
            {
                if (teile[i].Trim() == "") continue;
                string[] f = teile[i].Split(',');
                int iKtoMaske;
                if (f.Length < 4 || !int.TryParse(f[3], NumberStyles.Integer, CultureInfo.InvariantCulture, out iKtoMaske)) return false;
                clsRechte item = new clsRechte();
                item.BLZ = f[0];
                item.Konto = f[1];
                item.UnterKto = f[2];
                item.KontoID = -1;
                foreach (BralaLia.mibelixRights recht in KONTO_RECHTE)
                    item.SetRight(recht, HasBit(iKtoMaske, recht));
                item.Index = items.Count;
                items.Add(item);
            }

            mMaske = iMaske;
            mKennung = iAt < 0 ? "" : sKopf.Substring(iAt + 1);
            mItems = items;
            return true;
        }

        public string MakeRightString()
        {
            string s = RIGHTS_HEADER + mMaske.ToString(CultureInfo.InvariantCulture) + "@" + mKennung;
            foreach (clsRechte item in mItems)
            {
                int iKtoMaske = 0;
                foreach (BralaLia.mibelixRights recht in KONTO_RECHTE)
                    iKtoMaske = SetBit(iKtoMaske, recht, Flag(item, recht));
                s += ";" + item.BLZ + "," + item.Konto + "," + item.UnterKto + "," + iKtoMaske.ToString(CultureInfo.InvariantCulture);
            }
            return s;
        }

        #endregion

        #region Hilfsfunktionen

        private clsRechte NeuesKonto(string BLZ, string Konto, string UnterKto)
        {
            clsRechte item = new clsRechte();
            item.BLZ = BLZ ?? "";
            item.Konto = Konto ?? "";
            item.UnterKto = UnterKto ?? "";
            foreach (BralaLia.mibelixRights recht in KONTO_RECHTE)
                item.SetRight(recht, HasBit(mMaske, recht));
            return item;
        }

        /// <summary>
        /// Recht eines Kontos ohne Eintrag; wie clsRechte.HasRight zählt es nur mit Sicht.
        /// </summary>
        private bool NeuesRecht(BralaLia.mibelixRights recht)
        {
            return NeuesKonto("", "", "").HasRight(recht);
        }

        /// <summary>
        /// Der gespeicherte Schalter, anders als clsRechte.HasRight ohne Blick auf Sichtbar.
        /// </summary>
        private static bool Flag(clsRechte item, BralaLia.mibelixRights recht)
        {
            switch (recht)
            {
                case BralaLia.mibelixRights.Sicht: return item.Sichtbar;
                case BralaLia.mibelixRights.Buch: return item.Buchen;
                case BralaLia.mibelixRights.Ums: return item.Umsatz;
                case BralaLia.mibelixRights.Send: return item.Senden;
                case BralaLia.mibelixRights.Saldo: return item.Saldo;
                case BralaLia.mibelixRights.Abruf: return item.Abrufen;
            }
            return false;
        }

        private static bool HasBit(int iMaske, BralaLia.mibelixRights recht)
        {
            int i = (int)recht;
            if (i <= 0 || i > 30) return false;
            return (iMaske & (1 << i)) != 0;
        }

        private static int SetBit(int iMaske, BralaLia.mibelixRights recht, bool value)
        {
            int i = (int)recht;
            if (i <= 0 || i > 30) return iMaske;
            return value ? (iMaske | (1 << i)) : (iMaske & ~(1 << i));
        }

        private static void ShowKeinRecht()
        {
            BralaLia.MsgBox("Für diese Funktion fehlt Ihnen die Berechtigung.", "Rechte");
        }

        #endregion
    }
}
