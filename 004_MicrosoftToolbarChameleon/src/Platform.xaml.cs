namespace Microsoft.Toolbar.Chameleon
{
    using System.Windows;
    using System.Windows.Controls;

    /// <summary>
    /// The toolbar's own controls at its right end: the security control's place, the flip button with its
    /// gleam, and the settings button.
    /// </summary>
    public partial class Platform : UserControl
    {
        public Platform()
        {
            this.InitializeComponent();
            this.settingsButton.Click += (sender, e) => this.SettingsButtonClicked(sender, e);
            this.flipButton.Click += (sender, e) => this.FlipButtonClicked(sender, e);
        }

        internal event RoutedEventHandler SettingsButtonClicked = delegate { };

        internal event RoutedEventHandler FlipButtonClicked = delegate { };
    }
}
