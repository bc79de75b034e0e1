using System;
using System.Collections.Generic;
using System.Globalization;
using System.Windows.Browser;
using System.Windows;
using Microsoft.Msn.PlatformExtension;
using Microsoft.Msn.Toolbar.Common.ToolbarControls;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Threading;

namespace Microsoft.Msn.Msntb
{
    /// <summary>
    /// This is the javascript to page drag drop interface.  It implements IDragDropBridge so that script
    /// can drive drag and drop of buttons onto the channel panel.
    /// </summary>
    [CLSCompliant(false)]
    public abstract class TlbDragDrop : IDragDropBridge
    {
        /// <summary>
        /// A no-position indicator.. where you don't need a position.
        /// </summary>
        protected const int NOPOS = -1;

        /// <summary>
        /// DPI scale factors
        /// </summary>
        private readonly double dpiXscale;
        private readonly double dpiYscale;

        /// <summary>
        /// Drop Target window for dragging controls.
        /// </summary>
        private ChannelButtonHolster chanpan = null;

        /// <summary>
        /// Retrieves the containing control
        /// </summary>
        protected ChannelButtonHolster Chanpan
        {
            get
            {
                return this.chanpan;
            }
        }
        /// <summary>
        /// Retrieves the root point for the given control.
        /// </summary>
        protected Point ChanpanOrgin
        {
            get
            {
                // The panel's offset in root-visual coordinates. Script positions are subtracted
                // from it to get panel-local points. It is recomputed on every read, so a layout
                // move between calls is picked up.
                GeneralTransform transformToVisual = chanpan.TransformToVisual(PlatformApplicationBase.Current.RootVisual);
                return transformToVisual.Transform(new Point(0, 0));
            }
        }

        /// <summary>
        /// Contructor
        /// </summary>
        public TlbDragDrop(ChannelButtonHolster channelPanel, double dpiXscale, double dpiYscale)
        {
            this.chanpan = channelPanel;

            this.dpiXscale = dpiXscale;
            this.dpiYscale = dpiYscale;
        }

        /// <summary>
        /// A drag enter is valid when the id names a known button.
        /// </summary>
        /// <param name="id">button id</param>
        /// <returns></returns>
        [ScriptableMember]
        public virtual bool DragEnter(string id)
        {
            // Only the id is checked here; the position is not.
            return Page.IsValidButtonID(id);
        }


        /// <summary>
        /// A drag drop event.. either from the page to the channel page, or from within the
        /// channel tool pane.
        /// </summary>
        /// <param name="id"></param>
        /// <param name="xpos">x-position of the drop</param>
        /// <param name="ypos">y-position of the drop</param>
        [ScriptableMember]
        public virtual void Drop(string id, int xpos, int ypos)
        {
            Tracing.Instance.LogTrace("TraceInfo", "TlbDragDrop.cs", string.Format(CultureInfo.InvariantCulture, "Toolbar Dropped: {0} at ({1},{2})", id, xpos, ypos));

            // The marker is hidden before the order is changed, so it is already gone if the
            // update fails.
            this.chanpan.DrgOver.DragLeave();

            // LogDrop runs before FireChannelButtonsUpdated, so an overflow check in LogDrop sees
            // the layout from before the drop.
            this.LogDrop(id);
            this.UpdateSortOrder(id, new Point(xpos - this.ChanpanOrgin.X, ypos - this.ChanpanOrgin.Y));

            // Fired after storage is written, so listeners read the new order.
            ToolbarEvents.Instance.FireChannelButtonsUpdated();
        }

        /// <summary>
        /// A drag over event, there should be one of these for every valid dragdrop point.  If it is not over
        /// a target, it should fire drag-leave rather than dragover. The outcome should be the canvas is ready
        /// for the Drop event as to where to render the drop.
        /// </summary>
        /// <param name="xpos"></param>
        /// <param name="ypos"></param>
        [ScriptableMember]
        public virtual void DragOver(int xpos, int ypos)
        {
            if (this.IsDropPoint(xpos, ypos))
            {
                this.chanpan.DrgOver.PreviewAt(new Point(xpos - this.ChanpanOrgin.X, ypos - this.ChanpanOrgin.Y));
            }
            else
            {
                // This is a virtual call, so PageDragDrop's override also cancels its hover timer.
                this.DragLeave();
            }
        }

        /// <summary>
        /// Drag-leave event.. should be called whenver a drag-drop operation completes, or if they drag
        /// outside of the area of interest.
        /// </summary>
        [ScriptableMember]
        public virtual void DragLeave()
        {
            this.chanpan.DrgOver.DragLeave();
        }

        /// <summary>
        /// Nothing special about identifying the drop point is required, by using the drop rect will suffice.
        /// </summary>
        /// <param name="xpos"></param>
        /// <param name="ypos"></param>
        /// <returns></returns>
        [ScriptableMember]
        public virtual bool IsDropPoint(int xpos, int ypos)
        {
            // All four edges are inclusive, and the size is scaled by DPI. For example, a width of
            // 100 at dpiXscale 1.25 covers 125 units right of the origin.
            if (xpos >= this.ChanpanOrgin.X && xpos <= (this.ChanpanOrgin.X + (this.chanpan.ActualWidth * this.dpiXscale)) &&
                ypos >= this.ChanpanOrgin.Y && ypos <= (this.ChanpanOrgin.Y + (this.chanpan.ActualHeight * this.dpiYscale)))
            {
                return true;
            }
            return false;
        }


        /// <summary>
        /// Calls to get all enabled buttons.
        /// </summary>
        /// <returns></returns>
        internal static List<PaneButtonStandard> GetEnabledButtons()
        {
            // Removals work on a copy of the list, so Page.AllButtons keeps its entries. A null
            // disabled list leaves every button enabled.
            List<PaneButtonStandard> enabledButtons = new List<PaneButtonStandard>(Page.AllButtons);
            List<string> disabledButtons = ObsidianUtils.GetDisabledButtons(App.Storage);

            if (disabledButtons != null)
            {
                // i advances only when nothing is removed, because RemoveAt shifts the next item
                // into slot i.
                for (int i = 0; i < enabledButtons.Count; /*no i++*/)
                {
                    if (disabledButtons.Contains(enabledButtons[i].ButtonConfig.Id))
                    {
                        enabledButtons.RemoveAt(i);
                    }
                    else
                    {
                        i++;
                    }
                }
            }
            return enabledButtons;
        }


        /// <summary>
        /// Sorts a list of buttons by this logic: the order stored in the storage container
        /// takes precedence, and buttons not found in the storage container keep their existing order value.
        /// </summary>
        /// <param name="enabledButtons"></param>
        internal static void SortEnabledButtons(List<PaneButtonStandard> enabledButtons)
        {
            // Order is set to the index in the stored list. For example, stored [A,B] gives A=0
            // and B=1. Unlisted buttons keep their own Order and may tie with stored ones. With no
            // stored list, nothing is sorted.
            List<string> sortedButtons = Page.GetSortedButtonList();
            if (sortedButtons != null)
            {
                for (int i = 0; i < sortedButtons.Count; i++)
                {
                    for (int j = 0; j < enabledButtons.Count; j++)
                    {
                        if (enabledButtons[j].ButtonConfig.Id == sortedButtons[i])
                        {
                            enabledButtons[j].Order = i;
                            break;
                        }
                    }
                }
                Utilities.InsertionSort<PaneButtonStandard>(enabledButtons);
            }
        }

        /// <summary>
        /// Creates a new sort order list where the dragged button is moved to the position of the 
        /// drop location.  Updates the storage container with the new sort order.
        /// </summary>
        /// <param name="id">The button's id</param>
        /// <param name="location">The drop location</param>
        /// <param name="buttonInOverflow">true if the position may be in the overflow region.  
        /// False otherwise.</param>
        protected void UpdateSortOrder(string id, Point location, bool buttonInOverflow)
        {
            List<PaneButtonStandard> allButtons = Page.AllButtons;

            // Both lists are sorted by the same stored order, so a button found in enabledButtons
            // can be located in idArray.
            SortEnabledButtons(allButtons);

            List<PaneButtonStandard> enabledButtons = GetEnabledButtons();
            SortEnabledButtons(enabledButtons);

            List<string> idArray = new List<string>();
            for (int i = 0; i < allButtons.Count; i++)
            {
                idArray.Add(allButtons[i].ButtonConfig.Id);
            }

            int enabledIndex = this.Chanpan.GetIndicatorPosition(location);
            if (buttonInOverflow)
            {
                // Overflow drops shift the indicator index by the number of enabled buttons not
                // visible on the band. For example, 10 enabled and 6 visible adds 4.
                enabledIndex = enabledIndex + (enabledButtons.Count - this.Chanpan.VisibleChildrenCount);
            }

            int currentIndex = NOPOS;

            for (int index = 0; index < enabledButtons.Count; index++)
            {
                if (enabledButtons[index].ButtonConfig.Id == id)
                {
                    currentIndex = index;
                    break;
                }
            }

            // A button that is not among the enabled ones keeps enabledIndex as is. Moving right
            // past its own slot drops the index by one. For example, moving from 1 to indicator 4
            // yields 3. A band button dropped in the overflow keeps the index: the first overflow
            // button takes its slot on the band, so the drop lands where the overflow shows it.
            if (NOPOS != currentIndex)
            {
                if (enabledIndex > currentIndex && (!buttonInOverflow || currentIndex >= enabledButtons.Count - this.Chanpan.VisibleChildrenCount))
                {   // The indicated position may actually be off-by-one because the item being dragged is being removed
                    // from the list.  Adjust if needed.
                    enabledIndex--;
                }
            }

            // The target is looked up before id is removed. For example, with [A,B,C,D], moving A
            // to indicator 3 gives enabledIndex 2, which is C at allIndex 2. Remove and Insert
            // then give [B,C,A,D], so A lands just before D. If id is not listed, Remove does
            // nothing and the id is simply inserted.
            int allIndex = enabledIndex < enabledButtons.Count ? idArray.IndexOf(enabledButtons[enabledIndex].ButtonConfig.Id) : NOPOS;

            idArray.Remove(id);
            // A drop after the last enabled button (by an id that was not among them) lands right
            // after that button.
            if (NOPOS == allIndex)
            {
                allIndex = enabledButtons.Count > 0 ? idArray.IndexOf(enabledButtons[enabledButtons.Count - 1].ButtonConfig.Id) + 1 : idArray.Count;
            }

            idArray.Insert(allIndex, id);

            if (idArray.Count > 0)
            {
                App.Storage.SetMultiStringValue("ButtonOverride", "Order", idArray, true);
            }
            else
            {
                App.Storage.DeleteValue("ButtonOverride", "Order", true);
            }
        }

        /// <summary>
        /// Subclasses choose whether the location is read as an overflow position.
        /// </summary>
        protected abstract void UpdateSortOrder(string id, Point location);

        /// <summary>
        /// Subclasses choose which statistics entries a drop records.
        /// </summary>
        protected abstract void LogDrop(string id);
    }
}
