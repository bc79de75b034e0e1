using System;
using System.Diagnostics.CodeAnalysis;
using System.Windows.Controls;
using System.Windows.Input;
using Microsoft.Msn.Toolbar.Common;

namespace Microsoft.Msn.Toolbar.Common.FlyoutControl
{
    /// <summary>
    /// A control for the contents of an accordion.
    /// </summary>
    [System.CLSCompliant(false)]
    public partial class StandardFlyoutAccordionContent : UserControl, IMouseWheelHandler, IDisposable
    {
        private bool mouseOver;
        /// <summary>
        /// Index and currentItem follow the keyboard position; index 0 matches the first item
        /// added.
        /// </summary>
        private int index;
        private StandardFlyoutAccordionItem currentItem;
        #region Constructor

        /// <summary>
        /// Initializes a new instance of the <see cref="StandardFlyoutAccordionContent"/> class.
        /// </summary>
        public StandardFlyoutAccordionContent()
        {
            this.InitializeComponent();
            this.accordionItems.KeyDown += (new KeyEventHandler(this.AccordionItems_KeyDown));
            this.MouseLeave += (new System.Windows.Input.MouseEventHandler(this.AccordionContentMouseLeave));
            this.MouseEnter += (new System.Windows.Input.MouseEventHandler(this.AccordionContentMouseEnter));
        }

        #endregion

        #region Public methods

        /// <summary>
        /// Gets the number of items in this panel.
        /// </summary>
        public int Count
        {
            get
            {
                return this.accordionItems.Children.Count;
            }
        }

        /// <summary>
        /// An indexer for this object.
        /// </summary>
        /// <param name="index">The index to get the item for.</param>
        /// <returns>The StandardFlyoutAccordionItem at the specified index.</returns>
        public StandardFlyoutAccordionItem this[int index]
        {
            get
            {
                // A child that is not an accordion item yields null; an index out of range throws.
                return this.accordionItems.Children[index] as StandardFlyoutAccordionItem;
            }
        }

        /// <summary>
        /// Adds an item to the contetned panel.
        /// </summary>
        /// <param name="item">The item to add.</param>
        public void AddItem(StandardFlyoutAccordionItem item)
        {
            // The first item becomes current and the only tab stop; later items are reached with
            // Up and Down, so Tab enters the list once.
            if (accordionItems.Children.Count == 0)
            {
                this.currentItem = item;
                item.titleButton.IsTabStop = true;
            }
            else
            {
                item.titleButton.IsTabStop = false; 
            }
            
            this.accordionItems.Children.Add(item);
        }

        /// <summary>
        /// Releases resources associated with this instance. Does not release the resources associated with
        /// the owned control items, however.
        /// </summary>
        public void Dispose()
        {
            // The foreach cast throws if a child is not a UserControl; only children implementing
            // IDisposable are disposed.
            foreach (UserControl control in this.accordionItems.Children)
            {
                IDisposable disposeControl = control as IDisposable;
                if (disposeControl != null)
                {
                    disposeControl.Dispose();
                }
            }
        }

        #endregion

        /// <summary>
        /// The mouse wheel event handler.
        /// </summary>
        /// <param name="delta">Amount to scroll.</param>
        public void HandleMouseWheelEvent(double delta)
        {
            // Scrolls only while the pointer is over the panel and there is height to scroll; the
            // delta is added to the current offset.
            if (this.mouseOver && this.accordianItemsScrollViewer.ScrollableHeight > 0)
            {
                double verticalMove = this.accordianItemsScrollViewer.VerticalOffset + delta;
                this.accordianItemsScrollViewer.ScrollToVerticalOffset(verticalMove);
            }
        }

        /// <summary>
        /// Respond to a mouse enter event.
        /// </summary>
        private void AccordionContentMouseEnter(object sender, System.Windows.Input.MouseEventArgs e)
        {
            this.mouseOver = true;
        }

        /// <summary>
        /// Respond to a mouse leave event
        /// </summary>
        private void AccordionContentMouseLeave(object sender, System.Windows.Input.MouseEventArgs e)
        {
            this.mouseOver = false;
        }

        /// <summary>
        /// Handle the up and down key events of the children
        /// </summary>
        /// <param name="sender">The Accordion Control</param>
        /// <param name="e">Arguments of the event</param>
        private void AccordionItems_KeyDown(object sender, KeyEventArgs e)
        {
            switch (e.Key)
            {
                case Key.Down:
                // Down stops at the last item; moving clears the old tab stop before setting the
                // new one, so exactly one item stays a tab stop.
                if (accordionItems.Children.Count > index + 1)
                {
                    this.currentItem.titleButton.IsTabStop = false;
                    this.currentItem = this.accordionItems.Children[++index] as StandardFlyoutAccordionItem;
                    this.currentItem.titleButton.IsTabStop = true;
                    this.currentItem.SimulateMouseEnter();
                    this.currentItem.Focus();
                }

                // Runs even at the ends, bringing the current item back into view.
                ScrollToCurrentIndex();
                
                break;
                case Key.Up:
                // Up stops at the first item, with the same tab-stop handover as Down.
                if (this.index > 0)
                {
                    this.currentItem.titleButton.IsTabStop = false;
                    this.currentItem = this.accordionItems.Children[--index] as StandardFlyoutAccordionItem;
                    this.currentItem.titleButton.IsTabStop = true;
                    this.currentItem.SimulateMouseEnter();
                    this.currentItem.Focus();
                }

                ScrollToCurrentIndex();
                break;
                default:
                break;
            }
        }

        /// <summary>
        /// Scroll to curent index
        /// </summary>
        private void ScrollToCurrentIndex()
        {
            double previousHeights = 0;
            // The sum of the heights above the current item is its top offset, e.g. items of 30
            // and 40 above index 2 give 70.
            for (int i = 0; i < this.index; i++)
            {
                StandardFlyoutAccordionItem previousItem = this.accordionItems.Children[i] as StandardFlyoutAccordionItem;
                previousHeights += previousItem.ActualHeight;
            }

            // The item starts above the viewport, so it is scrolled to align its top.
            if (previousHeights < this.accordianItemsScrollViewer.VerticalOffset)
            {
                // Queued on the dispatcher, so the offset is applied after this key handler
                // returns.
                this.accordianItemsScrollViewer.Dispatcher.BeginInvoke(new Action<double>(this.accordianItemsScrollViewer.ScrollToVerticalOffset), previousHeights);
            }
            else if (previousHeights + this.currentItem.ActualHeight > this.accordianItemsScrollViewer.VerticalOffset + this.accordianItemsScrollViewer.ActualHeight)
            {
                // The item ends below the viewport, so its bottom is aligned, e.g. top 70, height
                // 30, viewport 80 gives offset 20.
                previousHeights = previousHeights - this.accordianItemsScrollViewer.ActualHeight + this.currentItem.ActualHeight;
                this.accordianItemsScrollViewer.Dispatcher.BeginInvoke(new Action<double>(this.accordianItemsScrollViewer.ScrollToVerticalOffset), previousHeights);
            }
        }
    }
}
