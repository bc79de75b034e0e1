/*
 * Shows a scrollable list of the last N sorted enabled toolbar buttons, where N is read from the
 * flyout's button state. From this list the user can open a button's own flyout, drag a button
 * out, scroll with the wheel or keys, or close the list. The constructor reads N, creates and
 * wires the buttons, fills the panel, and subscribes to window, toolbar and app events. On load
 * the window is sized to its content. A child-button update either redraws and resizes after a
 * drop here, or closes the flyout. ClosePopUp is the teardown that every close route calls: it
 * unsubscribes the handlers and disposes the buttons and the window.
 */
namespace Microsoft.Msn.Msntb
{
    using System;
    using System.Collections.Generic;
    using System.Globalization;
    using System.Windows;
    using System.Windows.Controls;
    using System.Windows.Input;
    using System.Windows.Media;

    using Microsoft.Msn.Toolbar.Common.FlyoutControl;
    using Microsoft.Msn.Toolbar.Common.ToolbarControls;
    using Microsoft.Msn.PlatformExtension;

    public partial class OverflowFlyout : UserControl
    {
        /// <summary>
        /// Guards ClosePopUp so teardown runs at most once, although deactivation, Escape,
        /// CloseWindow, DestroyingControl and a refresh without a drop can each call it.
        /// </summary>
        private bool flyoutDeactivated = false;
        /// <summary>
        /// Index into channelPanel.Children of the keyboard-focused button; it starts at 0 and
        /// ScrollUp and ScrollDown keep it within 0 to totalOverflowButtons - 1.
        /// </summary>
        private int currentFocusIndex;
        /// <summary>
        /// Number of buttons shown: read from the state blob at construction and replaced by
        /// RefreshContent after a drop; ExtractOverflowButtonCount requires it to be above zero.
        /// </summary>
        private int totalOverflowButtons = 0;
        private ButtonData buttonData = null;
        private ChannelButtonHolster channelPanel;
        private OvrDragDrop dragDropBridge;
        /// <summary>
        /// Button under a left press that may become a drag; it is cleared on release or once the
        /// drag starts.
        /// </summary>
        private PaneButtonStandard currentPressedButton = null;
        /// <summary>
        /// Set when a button here opens its own flyout, so that ClosePopUp leaves that newly opened
        /// flyout alone.
        /// </summary>
        private bool openingFlyout = false;
        internal const string TotalOverflowButtonsKey = "TotalOverflowButtonsKey";
        /// <summary>
        /// Order matters: the count must be read before InitializeContent because
        /// UpdateDisplayedButtons uses it, and channelPanel exists only after InitializeContent, so
        /// its KeyDown subscription has to come after that call.
        /// </summary>
        internal OverflowFlyout(ButtonData buttonData)
        {
            this.InitializeComponent();
            WindowEvents.Instance.WindowDeactivated += this.OnFlyoutWindowDeactivated;
            this.buttonData = buttonData;
            this.ExtractOverflowButtonCount();
            this.InitializeContent();
            WindowEvents.Instance.MouseWheel += this.MouseWheelEventHandler;
            this.channelPanel.KeyDown += new KeyEventHandler(this.OverflowFlyout_KeyDown);
            App.CurrentInstance.DestroyingControl += this.ClosePopUp;
            this.flyoutWindow.CloseWindow += this.ClosePopUp;
            this.Loaded += this.FlyoutLoaded;
            ToolbarEvents.Instance.ChildChannelButtonsUpdated += this.RefreshContent;
        }

        public UIElement RootVisual
        {
            get
            {
                return this.flyoutWindow;
            }
        }

        internal IDragDropBridge DragDropBridge
        {
            get
            {
                return this.dragDropBridge;
            }
        }

        /// <summary>
        /// Each button's Tag holds its PaneButtonStandard, whose config Id names the flyout to
        /// open; openingFlyout is set before the event fires.
        /// </summary>
        private void OverflowButtonClick(object sender, RoutedEventArgs e)
        {
            Button overflowButton = e.OriginalSource as Button;
            if (overflowButton != null)
            {
                PaneButtonStandard onVScreenControl = overflowButton.Tag as PaneButtonStandard;
                string buttonId = onVScreenControl.ButtonConfig.Id;
                this.openingFlyout = true;
                ToolbarEvents.Instance.FireOpenFlyoutFromOverflow(buttonId);
            }
        }

        private void FlyoutLoaded(object sender, RoutedEventArgs e)
        {
            // Unsubscribes so Loaded sizes the window only once; RefreshContent calls this method
            // directly to resize after the list changes.
            this.Loaded -= this.FlyoutLoaded;

            Size maxSize = new Size(105, 290);   //105px x 290px max size
            ((UserControl)this.flyoutWindow.WindowContent.Content).Measure(maxSize);
            // Height is the content's desired height plus 6, capped at 290: a desired 180 gives
            // 186, a desired 400 gives 290. Width stays fixed at 105.
            int height = (int)Math.Min(((UserControl)this.flyoutWindow.WindowContent.Content).DesiredSize.Height + 6, maxSize.Height);
            this.flyoutWindow.Height = height;
            Flyout.Resize(105, height);

        }

        /// <summary>
        /// Closes the flyout.
        /// </summary>
        private void ClosePopUp()
        {
            if (!this.flyoutDeactivated)
            {
                this.flyoutDeactivated = true;
                App.CurrentInstance.CloseTrace = Tracing.Instance.BeginTrace("TracePerformance", "OverflowFlyout.xaml.cs", "Close OverflowFlyout");
                ToolbarEvents.Instance.FireChildOtherFlyoutClosed("OverflowFlyout");
                App.CurrentInstance.DestroyingControl -= this.ClosePopUp;
                this.flyoutWindow.CloseWindow -= this.ClosePopUp;

                WindowEvents.Instance.WindowDeactivated -= this.OnFlyoutWindowDeactivated;
                WindowEvents.Instance.MouseWheel -= this.MouseWheelEventHandler;

                ToolbarEvents.Instance.ChildChannelButtonsUpdated -= this.RefreshContent;

                // Unhooks the handlers that InitializeButtonList attached and disposes each button
                // in Page.AllButtons.
                foreach (PaneButtonStandard pb in Page.AllButtons)
                {
                    pb.button.MouseLeftButtonDownOverride -= this.Button_MouseLeftButtonDown;
                    pb.button.MouseLeftButtonUpOverride -= this.Button_MouseLeftButtonUp;
                    pb.MouseLeave -= this.Button_MouseLeave;
                    pb.Dispose();
                }

                DragDrop.RevokeDragDropBridge();
                this.flyoutWindow.Dispose();

                // Skipped when the user picked a button here, so the flyout it opened stays open.
                if (!this.openingFlyout)
                {
                    FlyoutMgr.CloseOpenedFlyout();
                }
            }
        }

        private void ExtractOverflowButtonCount()
        {
            string totalOverflowButtonsString;

            // The state must hold the key with an invariant-culture integer above zero; a missing
            // key, a value such as "abc", or "0" all throw.
            if (!this.buttonData.ButtonState.TryGetValue(OverflowFlyout.TotalOverflowButtonsKey, out totalOverflowButtonsString) ||
               (!int.TryParse(totalOverflowButtonsString, NumberStyles.Integer, CultureInfo.InvariantCulture, out this.totalOverflowButtons)) ||
                this.totalOverflowButtons <= 0)
            {
                throw new ArgumentOutOfRangeException("Invalid overflow button count in the flyout data blob");
            }
        }

        private void InitializeContent()
        {
            OverflowFlyoutContent overflowContent = new OverflowFlyoutContent();
            this.channelPanel = overflowContent.channelPanel;

            // Buttons are created and wired before the panel is filled.
            this.InitializeButtonList();

            List<PaneButtonStandard> enabledButtons = TlbDragDrop.GetEnabledButtons();
            this.UpdateDisplayedButtons(enabledButtons);

            ButtonData.FireStateUpdated();

            // The drag bridge works on the filled panel and scales by the current DPI factors.
            this.dragDropBridge = new OvrDragDrop(overflowContent.channelPanel, PlatformApplicationBase.Current.DpiXscale, PlatformApplicationBase.Current.DpiYscale);
            this.flyoutWindow.Tag = this;
            this.flyoutWindow.WindowContent.Content = overflowContent;
        }

        #region Channel Panel methods

        /// <summary>
        /// Only records the press; the drag itself begins in Button_MouseLeave when the pointer
        /// leaves this same button.
        /// </summary>
        private void Button_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            DragButton button = sender as DragButton;
            this.currentPressedButton = button.Tag as PaneButtonStandard;
        }

        private void Button_MouseLeave(object sender, MouseEventArgs e)
        {
            PaneButtonStandard pane = this.currentPressedButton;
            // A drag starts only when the pointer leaves the button that was pressed; leaving any
            // other button does nothing.
            if (pane != null && sender == pane)
            {
                DragButton button = pane.button;
                // The drag image is the button's top-left in root coordinates plus its size scaled
                // by DPI; a 24x24 button at scale 1.5 captures 36x36.
                GeneralTransform transform = button.TransformToVisual(((Application)PlatformApplicationBase.Current).RootVisual);
                System.Windows.Point topLeft = transform.Transform(new System.Windows.Point(0, 0));
                System.Windows.Size size = new System.Windows.Size(button.ActualWidth * PlatformApplicationBase.Current.DpiXscale, button.ActualHeight * PlatformApplicationBase.Current.DpiYscale);
                DragDrop.CaptureDragImage((int)topLeft.X, (int)topLeft.Y, (int)size.Width, (int)size.Height);

                // Reset before the drag so that RefreshContent can tell whether this drag ended in
                // a drop.
                this.dragDropBridge.ButtonDropped = false;
                ToolbarEvents.Instance.FireDragDropStarted(pane.ButtonConfig.Id);
                // DrgData carries the Id only while BeginDragDrop runs and is cleared once it
                // returns.
                button.DrgData = pane.ButtonConfig.Id;
                DragDrop.BeginDragDrop(pane.ButtonConfig.Id);
                button.DrgData = null;

                this.currentPressedButton = null;
            }
        }

        private void Button_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            this.currentPressedButton = null;
        }
        #endregion

        #region Event handling methods

        #region Flyout Event handlers

        /// <summary>
        /// Listens for flyout deactivation so that the flyout can be closed.
        /// </summary>
        /// <param name="src">Object that fired the event.</param>
        /// <param name="e">Arguments to the event.</param>
        private void OnFlyoutWindowDeactivated(object src, EventArgs e)
        {
            this.ClosePopUp();
        }

        private void MouseWheelEventHandler(object source, Microsoft.Msn.PlatformExtension.MouseWheelEventArgs e)
        {
            ScrollViewer scroller = (this.flyoutWindow.WindowContent.Content as OverflowFlyoutContent).scrollViewer;
            if (scroller != null && scroller.ScrollableHeight > 0)
            {
                // Moves the offset by ZDelta times the system scroll multiple; nothing scrolls
                // when the content fits, since ScrollableHeight is then 0.
                scroller.ScrollToVerticalOffset(scroller.VerticalOffset + (e.ZDelta *  App.SystemInformation.GetMouseWheelScrollMultiple));
            }
        }

        private void OverflowFlyout_KeyDown(object sender, KeyEventArgs e)
        {
            // Every key is marked handled, including the ones the switch ignores.
            e.Handled = true;

            switch (e.Key)
            {
                // Tab moves focus forward and Shift+Tab moves it back, the same as Down and Up.
                case Key.Tab:
                    if ((Keyboard.Modifiers & ModifierKeys.Shift) == ModifierKeys.Shift)
                    {
                        this.ScrollUp();
                    }
                    else
                    {
                        this.ScrollDown();
                    }
                    break;
                case Key.Up:
                    this.ScrollUp();
                    break;
                case Key.Down:
                    this.ScrollDown();
                    break;
                case Key.Escape:
                    this.ClosePopUp();
                    break;
                default:
                    break;
            }
        }

        private void ScrollUp()
        {
            this.currentFocusIndex--;
            // At the top the index stays 0, and nothing is refocused or scrolled.
            if (this.currentFocusIndex < 0)
            {
                this.currentFocusIndex = 0;
            }
            else
            {
                this.ScrollToCurrentIndex();
            }
        }

        private void ScrollDown()
        {
            this.currentFocusIndex++;
            // At the end the index is held on the last button: with 5 buttons, Down from index 4
            // leaves it at 4 without scrolling.
            if (this.currentFocusIndex >= this.totalOverflowButtons)
            {
                this.currentFocusIndex = this.totalOverflowButtons - 1;
            }
            else
            {
                this.ScrollToCurrentIndex();
            }
        }

        private void ScrollToCurrentIndex()
        {
            PaneButtonStandard pane = this.channelPanel.Children[this.currentFocusIndex] as PaneButtonStandard;
            pane.Focus();

            ScrollViewer scrollHost = (this.flyoutWindow.WindowContent.Content as OverflowFlyoutContent).scrollViewer;

            GeneralTransform approxScrollPosition = pane.TransformToVisual(this.channelPanel);
            System.Windows.Point scrollPos = approxScrollPosition.Transform(new System.Windows.Point(0, 0));

            // If the button's top lies above the viewport, scroll so that its top meets the
            // viewport top.
            if (scrollPos.Y < scrollHost.VerticalOffset)
            {
                scrollHost.ScrollToVerticalOffset(scrollPos.Y);
                return;
            }

            // If its bottom lies below the viewport, scroll so that its bottom meets the viewport
            // bottom: a top of 200, height 30 and viewport 150 give offset 80.
            if ((scrollPos.Y + pane.ActualHeight) > (scrollHost.VerticalOffset + scrollHost.ViewportHeight))
            {
                double newPos = scrollPos.Y - scrollHost.ViewportHeight + pane.ActualHeight;
                scrollHost.ScrollToVerticalOffset(newPos);
            }
        }

        #endregion

        #region Toolbar Event handlers

        private void RefreshContent(int totalOverflowButtons)
        {
            // After a drop here, the list is redrawn with the new count and resized; any other
            // child-button update closes the flyout.
            if (this.dragDropBridge.ButtonDropped)
            {
                this.totalOverflowButtons = totalOverflowButtons;

                List<PaneButtonStandard> enabledButtons = TlbDragDrop.GetEnabledButtons();
                this.UpdateDisplayedButtons(enabledButtons);
                this.FlyoutLoaded(null, null);
            }
            else
            {
                this.ClosePopUp();
            }
        }

        private void UpdateDisplayedButtons(List<PaneButtonStandard> enabledButtons)
        {
            TlbDragDrop.SortEnabledButtons(enabledButtons);
            this.channelPanel.Children.Clear();
            // Shows only the last totalOverflowButtons of the sorted list: with 10 enabled and 3
            // to show, indices 7 to 9 are added, with positions 8 to 10 and TabIndex 7 to 9.
            for (int i = enabledButtons.Count - this.totalOverflowButtons; i < enabledButtons.Count; ++i)
            {
                PaneButtonStandard pb = enabledButtons[i];
                ButtonData bd = pb.ButtonData;
                if (bd != null)
                {
                    bd.ButtonPosition = i + 1;
                }
                pb.TabIndex = i;
                this.channelPanel.Children.Add(pb);
            }
        }
        #endregion

        /// <summary>
        /// Initialize the buttons in overflow list.
        /// </summary>
        private void InitializeButtonList()
        {
            List<PaneButtonStandard> panelButtons = Page.CreateAllButtons(ButtonData.ButtonContainer.Overflow);
            foreach (PaneButtonStandard pb in panelButtons)
            {
                ButtonData bd = pb.ButtonData;
                if (bd != null)
                {
                    // Each button is given this flyout's ButtonState.
                    bd.ButtonState = this.buttonData.ButtonState;
                }
                pb.button.LeftButtonDownHandled = true;
                pb.ButtonClickHandler = this.OverflowButtonClick;
                pb.button.MouseLeftButtonDownOverride += this.Button_MouseLeftButtonDown;
                pb.button.MouseLeftButtonUpOverride += this.Button_MouseLeftButtonUp;
                pb.MouseLeave += this.Button_MouseLeave;
            }
        }

        #endregion
    }
}
