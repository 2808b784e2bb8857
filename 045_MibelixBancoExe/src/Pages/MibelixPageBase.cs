using System;
using Mibelix.Banco.Controls;
using Mibelix.Banco.Option;

namespace Mibelix.Banco.Exe.Pages
{
    /// <summary>
    /// Basis aller Seiten im Hauptfenster. Das Hauptfenster ruft über Global.CurrentPage die
    /// Seite auf: neu laden (Aktualisiere), Kontowechsel, Drucken, Layoutänderung und die Frage,
    /// ob die Seite verlassen werden darf (PageClosing).
    /// </summary>
    public class MibelixPageBase : MibelixPage
    {
        private BralaLia.mibelixPages mPage = BralaLia.mibelixPages.UNBEKANNT;

        #region Eigenschaften
        /// <summary>
        /// Die Seite, für die diese Seite steht; der Titel folgt ihr, so dass Title und
        /// BralaLia.GetPageTitle(Page) denselben Text liefern.
        /// </summary>
        public BralaLia.mibelixPages Page
        {
            get { return mPage; }
            set
            {
                mPage = value;
                Title = BralaLia.GetPageTitle(value);
            }
        }
        #endregion

        #region Ereignisse
        public delegate void KontoChangedDel(int NewKontoId);

        /// <summary>
        /// Die Seite hat selbst ein anderes Konto gewählt (z.B. Klick auf ein Konto der Übersicht);
        /// das Hauptfenster macht es zum aktiven Konto und meldet es allen Seiten (KontoChanged).
        /// </summary>
        public event KontoChangedDel KontoGewechselt;

        protected void RaiseKontoChangedEvent(int KontoID)
        {
            if (KontoGewechselt != null)
                KontoGewechselt(KontoID);
        }
        #endregion

        #region IPage Members
        /// <summary>
        /// Lädt die Daten der Seite neu.
        /// </summary>
        public virtual void Aktualisiere()
        {
        }

        /// <summary>
        /// Liefert false, wenn die Seite nicht verlassen werden darf (z.B. ungespeicherte Daten).
        /// </summary>
        public virtual bool PageClosing()
        {
            return true;
        }

        /// <summary>
        /// Das aktive Konto (User.AktivesKonto) wurde gewechselt.
        /// </summary>
        public virtual void KontoChanged()
        {
        }

        /// <summary>
        /// Druckt den Inhalt der Seite.
        /// </summary>
        public virtual void Drucken()
        {
        }

        /// <summary>
        /// Farben, Schrift oder Anordnung wurden geändert.
        /// </summary>
        public virtual void RefreshLayout()
        {
        }
        #endregion
    }
}
