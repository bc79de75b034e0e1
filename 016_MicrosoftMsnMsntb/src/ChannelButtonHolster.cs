using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Automation.Peers;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Threading;
using Microsoft.Msn.PlatformExtension;
using Microsoft.Msn.Toolbar.Common.ToolbarControls;

namespace Microsoft.Msn.Msntb
{
    /// <summary>
    /// A specialized version of the Holster that positions a permanent overflow button and hides
    /// or shows buttons as the size of the panel changes.
    /// </summary>
    [CLSCompliant(false)]
    public class ChannelButtonHolster : Microsoft.Msn.Toolbar.Common.ToolbarControls.Holster
    {
        #region DragOverPreview

        /// <summary>
        /// Remembers the last insertion point shown, so the drop indicator is moved only when the
        /// cursor crosses into a different slot.
        /// </summary>
        internal class DragOverPreview
        {
            /// <summary>
            /// -1 never equals a real insertion point, so after DragLeave the next PreviewAt always
            /// shows the indicator again.
            /// </summary>
            private const int NOPOS = -1;

            private Microsoft.Msn.Toolbar.Common.ToolbarControls.Holster holster;
            private int previousPos = NOPOS;

            internal DragOverPreview(Microsoft.Msn.Toolbar.Common.ToolbarControls.Holster holster)
            {
                this.holster = holster;
            }

            internal void PreviewAt(Point location)
            {
                // Valid slots run from 0 to VisibleChildrenCount inclusive; the last one means
                // after the final visible button. A larger value hides the marker and resets
                // previousPos, so returning to a valid slot re-shows it.
                int insertionPoint = holster.GetIndicatorPosition(location);
                if (insertionPoint > holster.VisibleChildrenCount)
                {   // Cursor is too close to the element.
                    this.DragLeave();
                }
                else if (insertionPoint != previousPos)
                {
                    // Repeat positions are skipped because drag-over arrives on every mouse move
                    // and would otherwise reset the indicator each time.
                    previousPos = insertionPoint;

                    this.DragEnter(insertionPoint);
                }
            }


            internal void DragLeave()
            {
                previousPos = NOPOS;
                holster.ShowDropIndicator = false;
            }


            private void DragEnter(int pos)
            {
                holster.DropIndicatorPosition = pos;
                holster.ShowDropIndicator = true;
            }
        }

        #endregion

        private DragOverPreview drgOver;

        /// <summary>
        /// Constructor
        /// </summary>
        public ChannelButtonHolster() : base(PlatformApplicationBase.Current.DpiXscale, PlatformApplicationBase.Current.DpiYscale, 2.0)
        {
            // The vertical marker stays until OrientationChanged reports Horizontal. The handler
            // below replaces the marker on every change.
            this.DropIndicator = new DragDropVerticalIndicator();

            this.OrientationChanged += new Action<Orientation>(ChannelButtonHolster_OrientationChanged);

            this.drgOver = new DragOverPreview(this);
        }

        /// <summary>
        /// Gets the DragOverPreview object
        /// </summary>
        internal DragOverPreview DrgOver
        {
            get
            {
                return this.drgOver;
            }
        }


        /// <summary>
        /// Gets a list of GUIDs for the buttons currently in the overflow area in the order in which
        /// they apprear.
        /// </summary>
        internal List<string> OverflowButtons
        {
            get
            {
                // Built fresh on each read, so callers get a snapshot in OverflowChildren order.
                // Each Contains call on this property rebuilds the list.
                List<string> buttons = new List<string>();
                PaneButtonStandard standard;
                foreach (UIElement button in this.OverflowChildren)
                {
                    standard = button as PaneButtonStandard;
                    buttons.Add(standard.ButtonConfig.Id);
                }
                return buttons;
            }
        }

        /// <summary>
        /// Returns the automation peer which is strongly typed to the ChannelButtonHolster peer.
        /// </summary>
        protected override AutomationPeer OnCreateAutomationPeer()
        {
            return new ChannelButtonHolsterAutomationPeer(this);
        }

        /// <summary>
        /// Where the child is removed from the holster, this method removes the tabstop for the removed element.
        /// </summary>
        protected override void RemovingChildFromHolster(UIElement child)
        {
            // Buttons leaving the holster lose their tab stop, so keyboard focus skips them.
            // Children that are not PaneButtonStandard are left untouched.
            base.RemovingChildFromHolster(child);

            // Pane buttons may have a tab-stop if they are visible on the tool band
            PaneButtonStandard standard = child as PaneButtonStandard;
            if (standard != null)
            {
                standard.button.IsTabStop = false;
            }
        }

        /// <summary>
        /// Where the child is added to the holster, this method sets the tabstop for the added button.
        /// </summary>
        protected override void AddingChildToHolster(UIElement child)
        {
            // Only PaneButtonStandard children gain a tab stop, after the base has added them.
            base.AddingChildToHolster(child);

            // Pane buttons may have a tab-stop if they are visible on the tool band
            PaneButtonStandard standard = child as PaneButtonStandard;
            if (standard != null)
            {
                standard.button.IsTabStop = true;
            }
        }

        /// <summary>
        /// Event Handler for orientation changes
        /// </summary>
        /// <param name="newOrientation"></param>
        private void ChannelButtonHolster_OrientationChanged(Orientation newOrientation)
        {
            // Any value other than Horizontal gets the vertical marker. A new indicator object is
            // created on each change.
            if (newOrientation == Orientation.Horizontal)
            {
                this.DropIndicator = new DragDropHorizontalIndicator();
            }
            else
            {
                this.DropIndicator = new DragDropVerticalIndicator();
            }
        }

    }
}
