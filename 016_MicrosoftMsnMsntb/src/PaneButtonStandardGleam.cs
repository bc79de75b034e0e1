namespace Microsoft.Msn.Msntb
{
    using System.Collections.Generic;
    using System.Windows;
    using System.Windows.Browser;
    using System.Windows.Media.Animation;
    using Msn.Msntb.Config;

    using Microsoft.Msn.Toolbar.Common;
    using Microsoft.Msn.Toolbar.Common.FlyoutControl;

    /// <summary>
    /// Standard buttons with gleam.
    /// </summary>
    internal class PaneButtonStandardGleam : PaneButtonStandard
    {
        /// <summary>
        /// Initializes a new instance of the PaneButtonStandardGleam class.
        /// </summary>
        /// <param name="buttonData">Button data model.</param>
        /// <param name="buttonWidth">Button width.</param>
        public PaneButtonStandardGleam(ButtonData buttonData, double buttonWidth)
            : base(buttonData, buttonWidth)
        {
            this.Loaded += this.OnLoaded;
            // Attached to the same Click as the base handler, so toolbar buttons run both.
            this.button.Click += this.OnButtonClick;
            // Must be removed in Dispose, or the singleton keeps this button alive.
            ToolbarEvents.Instance.MsnButtonClicked += this.OnOtherButtonClickedWhileGleaming;
        }

        /// <summary>
        /// React to resource release.
        /// </summary>
        public override void Dispose()
        {
            ToolbarEvents.Instance.MsnButtonClicked -= this.OnOtherButtonClickedWhileGleaming;
            base.Dispose();
        }
        
        /// <summary>
        /// The click handler for the button, set in the constructor.
        /// </summary>
        /// <param name="sender">Sender of the event, unused.</param>
        /// <param name="e">Event arguments, unused.</param>
        private void OnButtonClick(object sender, RoutedEventArgs e)
        {
            // Only a click while gleaming counts. Later clicks do nothing here.
            if (this.ButtonData.Config.NewButtonGleam && this.ButtonGleaming)
            {
                this.StopButtonGleam();
                // Same key as read in OnLoaded. Once set, the gleam is not started on later loads.
                App.Storage.SetBooleanValue("NewButtonClicked", this.ButtonData.Config.Id, true, false);
                // This button receives its own event as well, so StopButtonGleam runs a second
                // time.
                ToolbarEvents.Instance.FireMsnButtonClicked(this.ButtonData.Config.Id);
            }
        }

        /// <summary>
        /// The loaded handler, set in the constructor.
        /// </summary>
        /// <param name="sender">Sender of the event. Unused.</param>
        /// <param name="e">Event arguments.</param>
        private void OnLoaded(object sender, RoutedEventArgs e)
        {
            // Only gleam buttons that need it and haven't been clicked yet
            if (this.ButtonData.Config.NewButtonGleam)
            {
                // A missing stored value counts as not clicked.
                if (!App.Storage.GetBooleanValue("NewButtonClicked", this.ButtonData.Config.Id, false).GetValueOrDefault(false))
                {
                    this.StartStateButtonGleam(this.New);
                }
            }
        }

        /// <summary>
        /// Handle other button clicks while gleaming.
        /// </summary>
        /// <param name="buttonId">The id of the button that was clicked.</param>
        private void OnOtherButtonClickedWhileGleaming(string buttonId)
        {
            // Reacts only to its own id, and stops whether or not the button is gleaming.
            if (this.ButtonData.Config.Id == buttonId)
            {
                this.StopButtonGleam();
            }
        }
    }
}
