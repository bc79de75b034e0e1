using System;
using System.Diagnostics.CodeAnalysis;
using System.Windows;
using System.Windows.Controls;

namespace Microsoft.Msn.Toolbar.Common.FlyoutControl
{
    /// <summary>
    /// This class represents a container for the options bar.
    /// </summary>
    [CLSCompliant(false)]
    public partial class OptionsContainer : UserControl
    {
        #region Events

        /// <summary>
        /// Describes the signature of the SettingsButtonClick event
        /// </summary>
        public delegate void OptionsContainerControlClick(OptionsContainer sender);

        /// <summary>
        /// Describes the signiture of the PerformSearch event
        /// </summary>
        public delegate void PerformSearch(OptionsContainer sender, string searchBoxText);

        /// <summary>
        /// An event to signify that the settings button was clicked.
        /// </summary>
        public event OptionsContainerControlClick SettingsButtonClick;

        #endregion

        /// <summary>
        /// Initializes a new instance of the <see cref="OptionsContainer"/> class.
        /// </summary>
        public OptionsContainer()
        {
            this.InitializeComponent();
            // The button's Click is re-raised as SettingsButtonClick, with this container rather
            // than the button as sender.
            this.settingsButton.Click += new RoutedEventHandler(this.OnSettingsButtonClick);
        }

        #region Properties

        /// <summary>
        /// Gets or sets a value indicating whether the settings button is enabled.
        /// </summary>
        public bool SettingsButtonIsEnabled
        {
            get
            {
                return this.settingsButton.IsEnabled;
            }

            set
            {
                // A disabled button raises no Click, so SettingsButtonClick does not fire either.
                this.settingsButton.IsEnabled = value;
            }
        }

        /// <summary>
        /// Gets or sets the text on the settings button. 
        /// </summary>
        public string SettingsButtonText
        {
            get
            {
                // The text comes from the Settings element, not the button's Content.
                return this.Settings.Text;
            }

            set
            {
                this.Settings.Text = value;
            }
        }

        /// <summary>
        /// Gets or sets the name on the settings button.
        /// </summary>
        public string SettingsButtonId { get; set; }

        /// <summary>
        /// Gets the settings button within this control.
        /// </summary>
        public Button SettingsButton
        {
            get
            {
                return this.settingsButton;
            }
        }
        #endregion

        /// <summary>
        /// Called when the settings button is clicked.
        /// </summary>
        /// <param name="sender">The object which sent the event.</param>
        /// <param name="e">The arguments of this event.</param>
        private void OnSettingsButtonClick(object sender, RoutedEventArgs e)
        {
            // Raised only when a listener is attached.
            if (this.SettingsButtonClick != null)
            {
                this.SettingsButtonClick(this);
            }
        }
    }
}
