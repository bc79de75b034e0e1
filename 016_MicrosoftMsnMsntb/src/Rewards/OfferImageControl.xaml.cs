/*
 * Wraps an offer image so that it shows its mouse-over look while the control has keyboard focus.
 * The constructor turns off the image's border and its own mouse-over handling, and it hooks the
 * Loaded, GotFocus and LostFocus events. Dispose unhooks the same three handlers.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Ink;
using System.Windows.Media.Animation;

using Microsoft.Msn.Toolbar.Common.ToolbarControls;
using Microsoft.Msn.Toolbar.Common.FlyoutControl;
using Microsoft.Msn.BRManagedExtension;

namespace Microsoft.Msn.Msntb.Rewards
{
    public partial class OfferImageControl : UserControl, IDisposable
    {
        public OfferImageControl()
        {
            InitializeComponent();

            this.offerImage.HideBorder = true;
            // With the image's own pointer handling off, only the focus handlers below switch its
            // visual state.
            this.offerImage.EnableMouseOver = false;

            this.Loaded += new RoutedEventHandler(OfferImageControl_Loaded);

            this.GotFocus += new RoutedEventHandler(this.OfferImage_GotFocus);
            this.LostFocus += new RoutedEventHandler(this.OfferImage_LostFocus);
        }

        public void Dispose()
        {
            this.Loaded -= OfferImageControl_Loaded;

            this.GotFocus -= this.OfferImage_GotFocus;
            this.LostFocus -= this.OfferImage_LostFocus;
        }

        private void OfferImageControl_Loaded(object sender, RoutedEventArgs e)
        {
        }

        private void OfferImage_GotFocus(object sender, RoutedEventArgs e)
        {
            // Focus reuses the image's MouseOver state with transitions, so keyboard users see the
            // same highlight a pointer gives.
            VisualStateManager.GoToState(this.offerImage, "MouseOver", true);
        }

        private void OfferImage_LostFocus(object sender, RoutedEventArgs e)
        {
            // Losing focus always returns the image to Normal, whatever state it was in.
            VisualStateManager.GoToState(this.offerImage, "Normal", true);
        }
    }
}
