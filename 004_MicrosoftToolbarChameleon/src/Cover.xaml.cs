namespace Microsoft.Toolbar.Chameleon
{
    using System.Windows.Controls;
    using Microsoft.Msn.PlatformExtension;

    /// <summary>
    /// What lies over the panels: the theme images, the jewel, the search box, the sign-in control and the
    /// platform controls.
    /// </summary>
    public partial class Cover : UserControl
    {
        public Cover()
        {
            this.InitializeComponent();
        }

        /// <summary>
        /// Widens the search region to the width asked for and tells the components; returns the width given.
        /// </summary>
        internal double ExpandSearchSliderAnimation(double desiredWidth)
        {
            this.drawRegionSearch.Width = desiredWidth;
            ((App)PlatformApplicationBase.Current).FireExpandedSliderWidthChanged(desiredWidth);
            return desiredWidth;
        }

        /// <summary>
        /// Gives the search region its own width again.
        /// </summary>
        internal void CollapseSearchSliderAnimation()
        {
            this.drawRegionSearch.Width = double.NaN;
            ((App)PlatformApplicationBase.Current).FireExpandedSliderWidthChanged(0);
        }

        internal void Dispose()
        {
            this.drawRegionJewel.Content = null;
            this.drawRegionSearch.Content = null;
            this.drawRegionSignin.Content = null;
            this.drawRegionPlatform.Content = null;
        }
    }
}
