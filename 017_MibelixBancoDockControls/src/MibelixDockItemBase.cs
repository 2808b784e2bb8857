/*
 * Base tile control for a dock layout: it carries a tile's alignment, position, key, height and
 * option flags, and reports to listeners through the Change and MenuClick events, both of which
 * pass the tile's Key first. Setting State raises a "state" change unless DoRefresh is true, and
 * setting Page recolors the control.
 */
using Mibelix.Banco.Option;
using Mibelix.Banco.Serialize;
using System.Windows.Controls;

namespace Mibelix.Banco.DockControls
{
    public class MibelixDockItemBase : UserControl
    {
        public delegate void ChangeEvent(string Key, string Changed);
        public delegate void MenuClickEvent(string ItemKey, string MenuKey);
        public event ChangeEvent Change;
        public event MenuClickEvent MenuClick;
        private DockState mState;
        private BralaLia.mibelixPages mPage = BralaLia.mibelixPages.UNBEKANNT;
        public string Title;
        public DockAlign Align;
        public int Pos;
        public string Key { get; set; }
        public bool CanClose;
        public bool CanMinimize;
        public bool CanResize;
        public bool ShowOption;
        public int ElementHeight;
        public BralaLia.mibelixPages Page { get { return mPage; } set { mPage = value; SetColor(); } }
        public DockState State
        {
            get { return mState; }
            set
            {
                mState = value;
                // While DoRefresh is true the new state is stored without raising a change.
                if (DoRefresh == false)
                {
                    RaiseChange("state");
                }
            }
        }
        public bool DoRefresh = false;
        internal bool IsPreview = false;

        /// <summary>
        /// Inform user manually for all collapsing/expanding changes - we need to manually persist
        /// the information becaused changes within Split-Container-Panel does not throw an event
        /// </summary>
        /// <param name="Tag">Name of the change</param>
        public void RaiseChange(string Tag)
        {
            if (Tag == "hide")
            {
                // Because this goes through the State setter, a "hide" tag raises two Change
                // events: "state" first (unless DoRefresh is true), then "hide".
                State = DockState.Hidden;
            }
            if (Change != null)
            {
                Change(Key, Tag);
            }
        }

        public void RaiseMenuClick(string Tag)
        {
            if(MenuClick!=null)
            {
                MenuClick(Key, Tag);
            }
        }

        private void SetColor()
        {
            // Both colors are read from the shared color settings; the page value just assigned is
            // not used to pick them.
            this.Background = BralaLia.Serializer.Colors.Farben.GetColor(BanCoColors.eColors.BACKGR);
            this.Foreground = BralaLia.Serializer.Colors.Farben.GetColor(BanCoColors.eColors.KACHELHEADER);
        }
    }
}
