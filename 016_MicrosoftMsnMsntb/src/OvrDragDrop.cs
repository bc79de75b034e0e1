using System;
using System.Windows;
using System.Windows.Browser;

namespace Microsoft.Msn.Msntb
{
    /// <summary>
    /// Drag Drop class for windows on the overflow expando
    /// </summary>
    [CLSCompliant(false)]
    public class OvrDragDrop : TlbDragDrop
    {
        public OvrDragDrop(ChannelButtonHolster channelPanel, double dpiXscale, double dpiYscale) : base(channelPanel, dpiXscale, dpiYscale)
        {
        }

        /// <summary>
        /// Set on every drop here and never cleared in this class, so readers must reset it.
        /// </summary>
        internal bool ButtonDropped { get; set; }

        /// <summary>
        /// Notifies the page that the drop occurred in the overflow.
        /// </summary>
        /// <param name="id"></param>
        /// <param name="xpos"></param>
        /// <param name="ypos"></param>
        [ScriptableMember]
        public override void Drop(string id, int xpos, int ypos)
        {
            ButtonDropped = true;

            base.Drop(id, xpos, ypos);
        }

        protected override void UpdateSortOrder(string id, System.Windows.Point location)
        {
            // True, so the indicator index is shifted past the visible buttons.
            UpdateSortOrder(id, location, true);
        }

        protected override void LogDrop(string id)
        {
            Logging.Current.SeaportAppend("bt", "drg", App.ResourceMgr, App.AppVersion);
            // Every drop here counts as an overflow drop, so the flag is always 1.
            Logging.Current.SeaportAppend("of", "1", App.ResourceMgr, App.AppVersion);
            Logging.Current.SeaportFlush();
        }
    }
}
