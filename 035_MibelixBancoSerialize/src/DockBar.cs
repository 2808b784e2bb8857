using System;
using System.Collections.Generic;

namespace Mibelix.Banco.Serialize
{
    #region DockBars

    /// <summary>
    /// Die gespeicherten DockBars einer Seite (Key = Seite, z.B. "Uebersicht").
    /// </summary>
    public class DockPage
    {
        public string Key { get; set; }
        public List<DockBar> PageDockBars = new List<DockBar>();

        /// <summary>
        /// Liefert die DockBar sDockBar, wenn diese Seite sDockBarPage ist; sonst null.
        /// </summary>
        public DockBar GetDockBar(string sDockBarPage, string sDockBar)
        {
            if (Key != sDockBarPage) return null;
            foreach (DockBar dockbar in PageDockBars)
            {
                if (dockbar.Key == sDockBar)
                    return dockbar;
            }
            return null;
        }
    }

    /// <summary>
    /// Lage und Zustand einer DockBar. Align und State sind die Zahlenwerte von DockAlign und
    /// DockState, Height die Höhe in Zeilen.
    /// </summary>
    public class DockBar
    {
        public string Key { get; set; }
        public string Titel { get; set; }
        public int Pos { get; set; }
        public int Align { get; set; }
        public int State { get; set; }
        public int Height { get; set; }
        public bool CanResize { get; set; }
        public bool CanClose { get; set; }
        public bool CanMinimize { get; set; }
        public bool ShowOption { get; set; }
    }

    #endregion
}
