namespace Microsoft.Msn.Msntb
{
    using System;
    using System.Collections.Generic;
    using System.Windows;
    using System.Windows.Browser;
    using System.Windows.Media;
    using System.Windows.Media.Animation;
    using System.Windows.Automation;
    using System.Windows.Controls;

    using Microsoft.Msn.Toolbar.Common;
    using Microsoft.Msn.Toolbar.Common.FlyoutControl;
    using Microsoft.Msn.Toolbar.Common.ToolbarControls;
    using ToolbarControls = Microsoft.Msn.Toolbar.Common.ToolbarControls;
    using Msn.Msntb;
    using Msn.Msntb.Config;
    using Microsoft.Msn.PlatformExtension;
    using System.Globalization;

    /// <summary>
    /// Base class for pane toolbar buttons.
    /// </summary>
    [CLSCompliant(false)]
    [ScriptableType]
    public partial class PaneButtonStandard : UserControl, IComparable, IDisposable
    {
        /// <summary>
        /// Flag to indicate whether the button is gleaming or not.
        /// </summary>
        private bool buttonGleaming;

        /// <summary>
        /// Tooltip for the button.
        /// </summary>
        private string tooltip = string.Empty;

        /// <summary>
        /// Cached copy of data model for button.
        /// </summary>
        private ButtonData buttonData;

        /// <summary>
        /// Order of the button. Lower value means located earlier. Some MSN or settable/user-supplied buttons have a predefined order.
        /// </summary>
        private int order = -2147483648;

        /// <summary>
        /// A cached copy of the previous enabled state, use if we call SetEnabledState 
        /// and the current value is already what we're after
        /// </summary>
        private bool lastEnabledState = true;

        /// <summary>
        /// Initializes a new instance of the PaneButtonStandard class.
        /// </summary>
        /// <param name="buttonData">Button data model.</param>
        /// <param name="buttonWidth">Button width for this button.</param>
        internal PaneButtonStandard(ButtonData buttonData, double buttonWidth)
        {
            // The named parts used below (button, buttonTitle, buttonImage) are null until this
            // runs.
            this.InitializeComponent();

            this.Width = buttonWidth;

            this.buttonTitle.Text = buttonData.Config.Title;

            // JIRA: DF1125-99 MSN Toolbar - space on top of the button title should be removed
            // The button title has to be moved lower to satisfy this issue in addition to
            // moving lower by 1 pixel so that the text shows up correctly with 96 DPI setting
            // Move the title higher for the remaining DPI settings
            if (Microsoft.Msn.PlatformExtension.PlatformApplicationBase.Current.DpiXscale > 1)
            {
                // Scale 1 (96 DPI) keeps the XAML margin. Scale 1.25 (120 DPI) gets Bottom 1.
                // Scale 1.5 (144 DPI) gets Bottom -1.
                if (Microsoft.Msn.PlatformExtension.PlatformApplicationBase.Current.DpiXscale <= 1.25)
                {
                    // To take 120 DPI into account it needs to be moved down more correctly than the rest of the
                    // the DPI settings to satisfy DF1125-99
                    this.buttonTitleGrid.Margin = new Thickness() { Bottom = 1 };
                }
                else
                {
                    this.buttonTitleGrid.Margin = new Thickness() { Bottom = -1 };
                }
            }

            // Reads the Width assigned above, so that assignment must come first.
            FlyoutControlUtilities.SetTextToWidth(this.buttonTitle, this.Width);

            this.buttonImage.Source = App.ResourceMgr.GetImageFile("Images/" + buttonData.Config.Image);

            this.tooltip = buttonData.Config.Tooltip;

            this.buttonData = buttonData;
            // Replaces the int.MinValue default. Buttons with equal order compare as equal.
            this.order = buttonData.Config.InitialOrder;

            // Give an easy reference back to the button
            this.button.Tag = this;

            this.button.SizeChanged += new SizeChangedEventHandler(this.OnSizeChanged);

            this.MouseEnter += new System.Windows.Input.MouseEventHandler(this.Button_MouseEnter);
            this.MouseLeave += new System.Windows.Input.MouseEventHandler(this.Button_MouseLeave);

            // Only toolbar buttons route Click to the virtual Button_Click. Others get their
            // handlers through ButtonClickHandler.
            if (buttonData.Container == ButtonData.ButtonContainer.Toolbar)
            {
                this.button.Click += new RoutedEventHandler(this.Button_Click);
            }

            // Both ids include Config.Id, so each button has distinct automation ids.
            ObsidianHelper.SetAutomationId(this, "PaneButtonStandard-" + buttonData.Config.Id);
            ObsidianHelper.SetAutomationId(this.button, "ObsidianApp-Button-Standard-" + buttonData.Config.Id);

            if (!string.IsNullOrEmpty(buttonData.Config.ComponentName))
            {
                AutomationProperties.SetName(this.button, buttonData.Config.ComponentName);
            }

            this.buttonTitle.Foreground = App.Resources["THEMEColorForeground"] as SolidColorBrush;
            // The singleton event keeps this button referenced until Dispose removes the handler.
            ToolbarEvents.Instance.ChildChannelFlyoutClosed += this.ChildChannelFlyoutClosed;
        }

        /// <summary>
        /// Gets an item's button data model.
        /// </summary>
        internal ButtonData ButtonData
        {
            get { return this.buttonData; }
        }

        /// <summary>
        /// Gets an item's button configuration settings.
        /// </summary>
        internal Msn.Msntb.Config.ButtonConfigBase ButtonConfig
        {
            get { return this.buttonData.Config; }
        }

        /// <summary>
        /// Gets and sets an item's order.
        /// </summary>
        internal int Order
        {
            get { return this.order; }
            set { this.order = value; }
        }

        /// <summary>
        /// Gets and sets an item's tooltip.
        /// </summary>
        internal string Tooltip
        {
            get { return this.tooltip; }
            set { this.tooltip = value; }
        }

        /// <summary>
        /// Gets a value indicating whether or not the button is gleaming.
        /// </summary>
        internal bool ButtonGleaming
        {
            get { return this.buttonGleaming; }
        }

        /// <summary>
        /// Gets and sets the enabled state of the button.
        /// </summary>
        internal bool LastEnabledState
        {
            get { return this.lastEnabledState; }
            set { this.lastEnabledState = value; }
        }

        /// <summary>
        /// Sets the menu button handler for a menu button.
        /// </summary>
        internal RoutedEventHandler ButtonClickHandler
        {
            set
            {
                // Each set adds another handler and never replaces one, so setting twice runs
                // both.
                this.button.Click += value;
            }
        }

        /// <summary>
        /// Support IComparable to allow for ordering.
        /// </summary>
        /// <param name="other">Other button.</param>
        /// <returns>An integer that indicates whether the current button comes before or after the other button in an ordered list.</returns>
        public int CompareTo(PaneButtonStandard other)
        {
            // Sorts ascending by order, so lower values come first. A null other throws here.
            return this.order.CompareTo(other.Order);
        }

        /// <summary>
        /// Shortcut for IComparable.
        /// </summary>
        /// <param name="obj">Other button object.</param>
        /// <returns>Zero if obj is not an instance of a PaneButtonStandard. Excecutes CompareTo(PaneButtonStandard other) otherwise.</returns>
        public int CompareTo(object obj)
        {
            // Null and objects that are not PaneButtonStandard compare as equal (0).
            int retVal = 0;
            PaneButtonStandard otherButton = obj as PaneButtonStandard;

            if (otherButton != null)
            {
                retVal = this.CompareTo(otherButton);
            }

            return retVal;
        }

        /// <summary>
        /// Releases the event subscriptions of the button.
        /// </summary>
        public virtual void Dispose()
        {
            // Removing a handler that is no longer attached does nothing, so repeated calls only
            // detach once.
            ToolbarEvents.Instance.ChildChannelFlyoutClosed -= this.ChildChannelFlyoutClosed;
        }

        /// <summary>
        /// Places button in given visual state and animates as if button is gleaming, this does not mean the button is gleaming.
        /// </summary>
        /// <param name="buttonState">State to start as.</param>
        public virtual void StartStateButtonGleam(VisualState buttonState)
        {
            // If the state name is not found, GoToState returns false. The gleam does not start
            // and buttonGleaming stays false.
            if (VisualStateManager.GoToState(this, buttonState.Name, true))
            {
                // 18 passes in total. At speed ratio 0.6 each pass takes 1/0.6 ≈ 1.67 times its
                // authored duration.
                this.gleamControl.GleamAnimation.RepeatBehavior = new RepeatBehavior(18); // this is an arbitrary large no-repeat number to keep gleaming on.
                this.gleamControl.GleamAnimation.SpeedRatio = 0.6;
                this.gleamControl.GleamAnimation.Begin();
                this.buttonGleaming = true;
            }
        }

        /// <summary>
        /// Turns off the button gleam and places the button in its normal visual state (white).
        /// </summary>
        public virtual void StopButtonGleam()
        {
            this.buttonGleaming = false;
            this.gleamControl.GleamAnimation.Stop();
            // Normal belongs to GleamStates, so this clears the New and Alert overlays.
            // CountStates and ViewStates are left as they were.
            VisualStateManager.GoToState(this, "Normal", true);
            this.buttonTitle.Foreground = App.Resources["THEMEColorForeground"] as SolidColorBrush;  
        }

        /// <summary>
        /// The MouseEnter handler, set in the constructor.
        /// </summary>
        /// <param name="sender">Sender of the event. Unused.</param>
        /// <param name="e">Event arguments. Unused.</param>
        internal virtual void Button_MouseEnter(object sender, System.Windows.Input.MouseEventArgs e)
        {
            ToolbarControls.Tracing.Instance.LogTrace("TraceInfo", this.ButtonConfig.Id, "Button_MouseEnter Enter");

            // The tooltip is read at hover time, so a value set through Tooltip applies on the
            // next hover.
            WindowEvents.SetToolTipText(this.tooltip);
        }

        /// <summary>
        /// The MouseLeave handler, set in the constructor.
        /// </summary>
        /// <param name="sender">Sender of the event. Unused.</param>
        /// <param name="e">Event arguments. Unused.</param>
        internal virtual void Button_MouseLeave(object sender, System.Windows.Input.MouseEventArgs e)
        {
            WindowEvents.ClearToolTip();

            ToolbarControls.Tracing.Instance.LogTrace("TraceInfo", this.ButtonConfig.Id, "Button_MouseLeave Exit");
        }

        /// <summary>
        /// The click handler for toolbar buttons, set in the constructor.
        /// </summary>
        /// <param name="sender">Sender of the event.</param>
        /// <param name="e">Event arguments.</param>
        internal virtual void Button_Click(object sender, RoutedEventArgs e)
        {
        }

        /// <summary>
        /// Opens a flyout below the button.
        /// </summary>
        /// <param name="flyoutName">Name of the flyout.</param>
        /// <param name="width">Width of the flyout.</param>
        /// <param name="height">Height of the flyout.</param>
        /// <param name="data">Data passed to the flyout.</param>
        protected void OpenFlyout(string flyoutName, int width, int height, Dictionary<string, string> data)
        {
            // Callers without a size pass an empty Size.
            this.OpenFlyout(flyoutName, width, height, new Size(0, 0), data);
        }

        /// <summary>
        /// Opens a flyout below the button unless this button's flyout is already open.
        /// </summary>
        /// <param name="flyoutName">Name of the flyout.</param>
        /// <param name="width">Width of the flyout.</param>
        /// <param name="height">Height of the flyout.</param>
        /// <param name="size">Size passed on to the flyout manager.</param>
        /// <param name="data">Data passed to the flyout.</param>
        protected void OpenFlyout(string flyoutName, int width, int height, Size size, Dictionary<string, string> data)
        {
            // CurrentDepressedButtonId is shared by the whole page. While it holds this button's
            // id, further open requests are only traced.
            if (Page.CurrentPage.CurrentDepressedButtonId != this.ButtonConfig.Id)
            {
                Page.CurrentPage.CurrentDepressedButtonId = this.ButtonConfig.Id;
                VisualStateManager.GoToState(this.button, "PressSelected", false);

                GeneralTransform buttonTransform = this.button.TransformToVisual(PlatformApplicationBase.Current.RootVisual);
                Point buttonPosition = buttonTransform.Transform(new Point(0, 0));
                // Position is divided by the DPI scale. At scale 1.25, 240 becomes 192.
                buttonPosition.X = buttonPosition.X / PlatformApplicationBase.Current.DpiXscale;

                // The top is always 36. X is truncated, so 192.8 becomes 192.
                Rect flyoutRect = new Rect((int)buttonPosition.X, 36, width, height);
                FlyoutMgr.Instance.OpenFlyout(flyoutName, data, this.ButtonConfig.Id, this.ButtonData.ButtonPosition, flyoutRect, size, DateTime.Now);
            }
            else
            {
                ToolbarControls.Tracing.Instance.LogTrace("TraceInfo", "ObsidianApp", this.ButtonConfig.Id + ": Flyout was already opened so we will not open it again");
            }
        }

        /// <summary>
        /// Opens a dialog flyout for the given status code below the button unless this button's flyout is already open.
        /// </summary>
        /// <param name="errorCode">Status code of the dialog to show.</param>
        protected void OpenDialogPopup(DialogStatusCodes errorCode)
        {
            if (Page.CurrentPage.CurrentDepressedButtonId != this.ButtonConfig.Id)
            {
                Page.CurrentPage.CurrentDepressedButtonId = this.ButtonConfig.Id;
                VisualStateManager.GoToState(this.button, "PressSelected", false);

                GeneralTransform buttonTransform = this.button.TransformToVisual(PlatformApplicationBase.Current.RootVisual);
                Point buttonPosition = buttonTransform.Transform(new Point(0, 0));
                buttonPosition.X = buttonPosition.X / PlatformApplicationBase.Current.DpiXscale;

                Dictionary<string, string> dialogData = new Dictionary<string, string>();
                dialogData["DialogKey"] = DialogStatusCodes.DialogStatusCodeToString(errorCode);
                dialogData["ButtonConfigId"] = this.ButtonConfig.Id;
                // The "o" round-trip format in invariant culture gives the same text under any
                // locale.
                dialogData["ButtonClickTime"] = DateTime.Now.ToString("o", CultureInfo.InvariantCulture);
                dialogData["ButtonPosition"] = this.buttonData.ButtonPosition.ToString(CultureInfo.InvariantCulture);

                // The sign-in flyout uses a fixed 580×290 rect. Other dialogs are 440 wide with
                // height 1, and X is not truncated here.
                if (errorCode == DialogStatusCodes.SigninAssistantNotInstalled)
                {
                    FlyoutMgr.Instance.OpenFlyout("SIASFlyout", dialogData, new Rect(buttonPosition.X, 36, 580, 290));
                }
                else
                {
                    FlyoutMgr.Instance.OpenFlyout("DialogFlyout", dialogData, new Rect(buttonPosition.X, 36, 440, 1));
                }
            }
            else
            {
                ToolbarControls.Tracing.Instance.LogTrace("TraceInfo", "ObsidianApp", this.ButtonConfig.Id + ": Dialog was already opened so we will not open it again");
            }
        }

        private void ChildChannelFlyoutClosed(string obj)
        {
            // Every subscribed button returns to Unhighlighted on any child flyout close. The
            // string argument is ignored.
            VisualStateManager.GoToState(this.button, "Unhighlighted", false);
        }

        private void OnSizeChanged(object sender, SizeChangedEventArgs e)
        {
            // Uses this control's ActualWidth and ActualHeight although the event comes from the
            // inner button. The clip applies to everything inside, including the gleam overlay.
            RectangleGeometry clippingRect = new RectangleGeometry();
            clippingRect.Rect = new Rect(0, 0, ActualWidth, ActualHeight);
            this.Clip = clippingRect;
        }
    }
}
