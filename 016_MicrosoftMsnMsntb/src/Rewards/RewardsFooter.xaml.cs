/*
 * A user control for the rewards footer that fills its text blocks with localized strings and
 * switches between two sets of links. The constructor loads the strings and then sets IsActive to
 * false. That shows the bonus text and the learn-more button. Setting IsActive to true hides those
 * and shows the account links with their separators instead.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Ink;
using System.Windows.Media.Animation;
using Microsoft.Msn.Msntb.ObsidianCommon;

namespace Microsoft.Msn.Msntb.Rewards
{
    public partial class RewardsFooter : UserControl
    {
        /// <summary>
        /// This is only the backing field, because the visibilities change in the setter, so assign
        /// through IsActive.
        /// </summary>
        private bool isActive;

        public RewardsFooter()
        {
            InitializeComponent();
            // This runs after InitializeComponent because the named controls it fills are not
            // created before that.
            InitFooterControls();
        }

        /// <summary>
        /// The two groups never show together: false shows the bonus text and learn-more button,
        /// true shows the five links and four separators. The setter reapplies every visibility
        /// even when the value does not change.
        /// </summary>
        public bool IsActive
        {
            get { return this.isActive; }
            set 
            { 
                this.isActive = value;

                this.txtBonus.Visibility = isActive ? Visibility.Collapsed : Visibility.Visible;
                this.btnLearnMore.Visibility = isActive ? Visibility.Collapsed : Visibility.Visible;

                this.btnTermsOfUse.Visibility = isActive ? Visibility.Visible : Visibility.Collapsed;
                this.btnPrivacy.Visibility = isActive ? Visibility.Visible : Visibility.Collapsed;
                this.btnRedemptionCenter.Visibility = isActive ? Visibility.Visible : Visibility.Collapsed;
                this.btnMyAccount.Visibility = isActive ? Visibility.Visible : Visibility.Collapsed;
                this.btnFaq.Visibility = isActive ? Visibility.Visible : Visibility.Collapsed;

                this.txtSeparator1.Visibility = isActive ? Visibility.Visible : Visibility.Collapsed;
                this.txtSeparator2.Visibility = isActive ? Visibility.Visible : Visibility.Collapsed;
                this.txtSeparator3.Visibility = isActive ? Visibility.Visible : Visibility.Collapsed;
                this.txtSeparator4.Visibility = isActive ? Visibility.Visible : Visibility.Collapsed;
            }
        }
        #region footer

        /// <summary>
        /// The control keeps its XAML text when the lookup returns null or empty, or when the
        /// control is null.
        /// </summary>
        private static void LoadText(TextBlock targetControl, String id)
        {
            String textValue = AppStrings.Instance.GetString(id);
            if (!String.IsNullOrEmpty(textValue) && targetControl != null)
            {
                targetControl.Text = textValue;
            }
        }

        private void InitFooterControls()
        {
            LoadText(this.txtBonus, "BonusText");
            LoadText(this.txtLearnMore, "LearnMoreText");
            LoadText(this.txtRedemptionCenter, "RedemptionCenterText");
            LoadText(this.txtMyAccount, "MyAccountText");
            LoadText(this.txtFaq, "FaqText");
            LoadText(this.txtTermsOfUse, "TermsOfUseText");
            LoadText(this.txtPrivacy, "PrivacyText");

            // This sets the property rather than the field so the visibilities are applied, and a
            // new footer starts in the bonus layout.
            IsActive = false;
        }
        #endregion footer
    }
}
