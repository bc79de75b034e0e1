using System.Diagnostics.CodeAnalysis;
using System.Windows.Controls;
using Microsoft.Msn.Toolbar.Common;

namespace Microsoft.Msn.Toolbar.Common.FlyoutControl
{
    /// <summary>
    /// This class represents the loading animation.
    /// </summary>
    public partial class LoadingAnimation : UserControl
    {
        #region Methods

        /// <summary>
        /// Starts the animation for this control.
        /// </summary>
        public void StartAnimation()
        {
            // Visibility serves as the running flag: starting only from collapsed, so a repeated
            // call does not restart the storyboard.
            if (this.Visibility == System.Windows.Visibility.Collapsed)
            {
                this.Visibility = System.Windows.Visibility.Visible;
                this.LoadingStoryboard.Begin();
            }
        }

        /// <summary>
        /// Stops the animation for this control.
        /// </summary>
        public void StopAnimation()
        {
            if (this.Visibility == System.Windows.Visibility.Visible)
            {
                this.Visibility = System.Windows.Visibility.Collapsed;
                // Acts only when visible, so each Stop follows a Begin.
                this.LoadingStoryboard.Stop();
            }
        }

        #endregion

        /// <summary>
        /// Initializes a new instance of the <see cref="LoadingAnimation"/> class.
        /// </summary>
        public LoadingAnimation()
        {
            this.InitializeComponent();
            // Collapsed at first so the first StartAnimation call passes its check and begins the
            // storyboard.
            this.Visibility = System.Windows.Visibility.Collapsed;
        }
    }
}
