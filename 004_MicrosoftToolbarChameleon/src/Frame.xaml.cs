namespace Microsoft.Toolbar.Chameleon
{
    using System;
    using System.Windows;
    using System.Windows.Controls;
    using Microsoft.Msn.PlatformExtension;
    using Microsoft.Toolbar.Chameleon.Config;

    /// <summary>
    /// The toolbar window: the component panels (one shown at a time, flipped with the flip button), the cover
    /// over them, the required-update notice, and the first-run page shown instead of the rest until first run
    /// completes.
    /// </summary>
    public partial class Frame : UserControl
    {
        private int currentPanelControlIndex;

        public Frame()
        {
            this.InitializeComponent();
            this.BinaryUpdateDownload.Click += this.BinaryUpdateDownloadClick;
        }

        /// <summary>
        /// Index in drawRegionApplication of the panel shown.
        /// </summary>
        internal int CurrentPanelControlIndex
        {
            get { return this.currentPanelControlIndex; }
            set { this.currentPanelControlIndex = value; }
        }

        /// <summary>
        /// The first-run page; while it is set, it is shown instead of the rest of the toolbar.
        /// </summary>
        internal FrameworkElement DrawRegionFirstRun
        {
            get
            {
                return this.drawRegionFirstRun.Content as FrameworkElement;
            }

            set
            {
                this.drawRegionFirstRun.Content = value;
                this.drawRegionFirstRun.Visibility = value == null ? Visibility.Collapsed : Visibility.Visible;
                this.drawRegionMain.Visibility = value == null ? Visibility.Visible : Visibility.Collapsed;
            }
        }

        internal void SetFrameStrings()
        {
            this.binaryUpdateText.Text = AppStrings.UpdateAvailableText;
            this.binaryUpdateDownloadText.Text = AppStrings.UpdateDownloadButtonText;
        }

        /// <summary>
        /// First run has completed: the first-run page gives way to the rest of the toolbar.
        /// </summary>
        internal void FlipFirstRun()
        {
            this.DrawRegionFirstRun = null;
        }

        /// <summary>
        /// Shows the next panel (after the last, the first), creating its control on first show, and keeps
        /// its index for the next start.
        /// </summary>
        internal void FlipButtonClick(object sender, RoutedEventArgs e)
        {
            int count = this.drawRegionApplication.Children.Count;
            if (count < 2)
            {
                return;
            }

            PanelControlWrapper current = (PanelControlWrapper)this.drawRegionApplication.Children[this.currentPanelControlIndex];
            int nextIndex = (this.currentPanelControlIndex + 1) % count;
            PanelControlWrapper next = (PanelControlWrapper)this.drawRegionApplication.Children[nextIndex];

            if (next.Control.Children.Count == 0)
            {
                next.Control.Children.Add(next.ComponentApp.Component.CreateControl(ControlType.ApplicationControl, next.Data, next.ComponentApp.Id, next.Id));
            }

            current.Position.Y = -1 * this.ActualHeight;
            current.Visibility = Visibility.Collapsed;
            next.Position.Y = 0.0;
            next.Visibility = Visibility.Visible;
            this.currentPanelControlIndex = nextIndex;

            App.Storage.SetIntValue(App.FlippyPath, App.CurrentPanelIndex, nextIndex, true);
            ((App)PlatformApplicationBase.Current).FireFlippy();
        }

        /// <summary>
        /// The panels end where the platform controls (settings and flip buttons) begin.
        /// </summary>
        internal void PlatformControlSizeChanged(object sender, SizeChangedEventArgs e)
        {
            this.drawRegionApplication.Margin = new Thickness(0, 0, e.NewSize.Width, 0);
        }

        internal void Dispose()
        {
            this.BinaryUpdateDownload.Click -= this.BinaryUpdateDownloadClick;
            this.drawRegionFirstRun.Content = null;
            this.drawRegionApplication.Children.Clear();
            this.drawRegionCover.Children.Clear();
        }

        private void BinaryUpdateDownloadClick(object sender, RoutedEventArgs e)
        {
            App.Navigate(App.UpdateDownloadLink, BrowserNavConstants.Default);
        }
    }
}
