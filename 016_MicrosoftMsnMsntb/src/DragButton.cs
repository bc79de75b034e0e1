/*
 * A button that raises its own left-button down and up events before the base handling, then sets
 * Handled from a value assigned outside. While drag data is set, it holds back lost-focus handling
 * and replays the saved args once the data is set to null.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Browser;

namespace Microsoft.Msn.Msntb
{
    /// <summary>
    /// This class extends the button with the intent to identify mouse-down/mouse-up events to
    /// construct a drag and drop event for javascript.
    /// </summary>
    [CLSCompliant(false)]
    public class DragButton : Button
    {
        /// <summary>
        /// Both events start as empty delegates, so they can be raised without a null check when
        /// nothing has subscribed.
        /// </summary>
        internal event MouseButtonEventHandler MouseLeftButtonDownOverride = delegate { };
        internal event MouseButtonEventHandler MouseLeftButtonUpOverride = delegate { };

        private bool dragging;
        private bool leftButtonDownHandled;
        private RoutedEventArgs args;

        internal string DrgData
        {
            set
            {
                if (value == null)
                {
                    this.dragging = false;
                    ResetButtonState();
                }
                else
                {
                    this.dragging = true;
                }
            }
        }

        internal bool LeftButtonDownHandled
        {
            set
            {
                this.leftButtonDownHandled = value;
            }
        }

        protected override void OnMouseLeftButtonDown(MouseButtonEventArgs e)
        {
            MouseLeftButtonDownOverride(this, e);
            base.OnMouseLeftButtonDown(e);
            // Handled is assigned after the base call, so the value from LeftButtonDownHandled
            // overrides whatever base set; button up uses the same flag.
            e.Handled = this.leftButtonDownHandled;
        }

        protected override void OnMouseLeftButtonUp(MouseButtonEventArgs e)
        {
            MouseLeftButtonUpOverride(this, e);
            base.OnMouseLeftButtonUp(e);
            e.Handled = this.leftButtonDownHandled;
        }

        protected override void OnLostFocus(RoutedEventArgs e)
        {
            if (!this.dragging)
            {
                base.OnLostFocus(e);
            }
            else
            {
                // Only the latest args are kept, so an earlier deferred focus loss is replaced.
                this.args = e;
            }
        }


        private void ResetButtonState()
        {
            if (this.args != null)
            {
                base.OnLostFocus(this.args);
                this.args = null;
            }
        }
    }
}
