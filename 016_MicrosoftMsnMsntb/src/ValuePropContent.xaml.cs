using System.Text;
using System.Windows.Controls;
using System.Windows;
using System.Windows.Controls.Primitives;
using System.Windows.Resources;
using System.Windows.Media.Animation;
using Microsoft.Msn.Toolbar.Common.FlyoutControl;
using Microsoft.Msn.Msntb.ObsidianCommon;

namespace Microsoft.Msn.Msntb
{
    public partial class ValuePropContent : UserControl, IMouseWheelHandler
    {
        #region init

        /// <summary>
        /// The ValuePropContent constructor
        /// </summary>
        public ValuePropContent()
        {
            InitializeComponent();
            InitControls();
        }

        /// <summary>
        /// Handle mouse wheel event
        /// </summary>
        /// <param name="delta">The amount the wheel was rotated</param>
        public void HandleMouseWheelEvent(double delta)
        {
            // Wheel deltas are passed to the gallery unchanged.
            rewardsGallery.HandleMouseWheelEvent(delta);
        }

        /// <summary>
        /// Init UI controls
        /// </summary>
        private void InitControls()
        {
            // Each key must match its string table entry exactly as spelled here.
            GalleryTitle.Text = AppStrings.Instance.GetString("GalleryTitle");

            btnSignUp.Content = AppStrings.Instance.GetString("SignUpText");
            txtEarnRewards.Text = AppStrings.Instance.GetString("EarnRewardsText");
            txtJoin.Text = AppStrings.Instance.GetString("JoinRewardsText");
            txtMonthlyOpportunities.Text = AppStrings.Instance.GetString("GetMonthyOppurtunitiesText");
            txtRedeem.Text = AppStrings.Instance.GetString("RedeemText");
            txtSurpriseOpportunities.Text = AppStrings.Instance.GetString("SurpriseOppurtunitiesText");
            txtGetBonus.Text = AppStrings.Instance.GetString("GetBonusText");
            txtMoreRewards.Text = AppStrings.Instance.GetString("MoreRewardsText");

            // Focus is deferred to Loaded because it only takes effect once the control is in the
            // visual tree.
            Loaded += ValuePropContent_Loaded;
        }

        /// <summary>
        /// Handle the load event for this control to set initial focus. 
        /// </summary>
        /// <param name="sender">The event source</param>
        /// <param name="e">The event arguments</param>
        private void ValuePropContent_Loaded(object sender, RoutedEventArgs e)
        {
            btnSignUp.Focus();
            // One-shot, so later Loaded events do not pull focus back to the sign-up button.
            Loaded -= ValuePropContent_Loaded;
        }
        #endregion
    }
}
