using System;
using System.Collections.Generic;

namespace Mibelix.Banco.Serialize
{
    #region App-GUIDs

    /// <summary>
    /// Die mit diesem Benutzer gekoppelten Apps (QR-Kopplung).
    /// </summary>
    public class MibelixAppGuid
    {
        public List<AppGuid> Apps = new List<AppGuid>();

        /// <summary>
        /// Macht app zur Standard-App. Eine schon gekoppelte App mit derselben GUID wird nicht
        /// doppelt aufgenommen.
        /// </summary>
        public void SetStandard(AppGuid app)
        {
            AppGuid found = null;
            foreach (AppGuid a in Apps)
            {
                a.Standard = false;
                if (a.GUID == app.GUID) found = a;
            }
            if (found == null)
            {
                found = app;
                Apps.Add(found);
            }
            found.Standard = true;
        }
    }

    public class AppGuid
    {
        public string GUID { get; set; }
        public bool Standard { get; set; }
    }

    #endregion
}
