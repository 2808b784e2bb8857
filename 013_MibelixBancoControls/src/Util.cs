using System;
using System.Runtime.InteropServices;

namespace Mibelix.Banco.Controls
{
    /// <summary>
    /// Animation eines WinForms-Controls (z.B. des Charts im WindowsFormsHost) über AnimateWindow.
    /// Ist das Control sichtbar, wird es ausgeblendet, sonst eingeblendet.
    /// </summary>
    public static class Util
    {
        #region Enums
        public enum Effect
        {
            Roll
        }
        #endregion

        #region API
        private const int AW_HOR_POSITIVE = 0x0001;
        private const int AW_HOR_NEGATIVE = 0x0002;
        private const int AW_VER_POSITIVE = 0x0004;
        private const int AW_VER_NEGATIVE = 0x0008;
        private const int AW_HIDE = 0x00010000;
        private const int AW_ACTIVATE = 0x00020000;

        [DllImport("user32.dll")]
        private static extern bool AnimateWindow(IntPtr hWnd, int dwTime, int dwFlags);
        #endregion

        #region public methodes
        /// <summary>
        /// Rollt das Control in msec Millisekunden in Richtung angle (Grad, 0 = nach rechts,
        /// 90 = nach oben, 180 = nach links, 270 = nach unten) ein oder aus.
        /// </summary>
        public static void Animate(System.Windows.Forms.Control ctl, Effect effect, int msec, int angle)
        {
            int flags = 0;      // Roll ist die Standardanimation von AnimateWindow
            if (angle > 90 && angle < 270) flags |= AW_HOR_NEGATIVE;
            if (angle < 90 || angle > 270) flags |= AW_HOR_POSITIVE;
            if (angle > 0 && angle < 180) flags |= AW_VER_NEGATIVE;
            if (angle > 180 && angle < 360) flags |= AW_VER_POSITIVE;
            flags |= ctl.Visible ? AW_HIDE : AW_ACTIVATE;

            bool bVisible = !ctl.Visible;
            AnimateWindow(ctl.Handle, msec, flags);
            ctl.Visible = bVisible;
        }
        #endregion
    }
}
