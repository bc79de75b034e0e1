/*
 * Displays one security feature as an expandable row in the security center flyout, with an icon,
 * title, status text, description, a fix button and an alternate action. SetState copies the
 * feature's data into these controls, picks a visual state, decides whether the fix button shows
 * and whether the row opens, and chooses whether the row is visible. On its first call it also
 * wires the buttons and raises the Initialized event. CompareTo puts higher status values first
 * and then orders by the Sec name. The title is trimmed to one row with an ellipsis both on load
 * and on each SetState.
 */
namespace Microsoft.Msn.Blinky
{
    using System;
    using System.Windows;
    using System.Windows.Automation;
    using System.Windows.Controls;
    using System.Windows.Documents;
    using System.Windows.Ink;
    using System.Windows.Media;
    using System.Windows.Media.Animation;
    using Microsoft.Msn.PlatformExtension;
    using Microsoft.Msn.Toolbar.Common.FlyoutControl;

    /// <summary>
    /// Interaction logic for SecurityCenterContentItem.xaml
    /// </summary>
    public partial class SecurityCenterContentItem : UserControl, IComparable<SecurityCenterContentItem>
    {
        /// <summary>
        /// Backs the public Initialized event. It is invoked only from the first SetState call.
        /// </summary>
        private Action<SecurityCenterContentItem> initializedHandler;
        private bool initialized;
        private Sec name;
        private SecurityStatus status = SecurityStatus.Unknown;

        public SecurityCenterContentItem()
        {
            this.InitializeComponent();

            AutomationProperties.SetLabeledBy(this.icon, this.txtStatus);
            this.vertAcord.ScreenReaderText = txtTitle;

            this.Loaded += this.SecurityCenterContentItem_Loaded;

            // High contrast themes: keep the description opaque and underline the alternate action
            if (string.Equals(PlatformApplicationBase.Current.ColorId, "whiteBlack") || string.Equals(PlatformApplicationBase.Current.ColorId, "blackWhite"))
            {
                // A fully opaque mask draws the whole description at full opacity in the high
                // contrast themes.
                txtDescription.OpacityMask = new SolidColorBrush(Color.FromArgb(255, 0, 0, 0));
                btnAltActionText.TextDecorations = System.Windows.TextDecorations.Underline;
            }
        }

        public event Action<SecurityCenterContentItem> Initialized { add { initializedHandler += value; } remove { initializedHandler -= value; } }

        /// <summary>
        /// The status comparison runs from other to this, so higher SecurityStatus values sort
        /// first. Ties fall back to ascending Sec order. other must not be null.
        /// </summary>
        public int CompareTo(SecurityCenterContentItem other)
        {
            int result = other.status.CompareTo(this.status);
            if (result == 0)
            {
                result = this.name.CompareTo(other.name);
            }

            return result;
        }

        internal void SetState(SecurityFeature sender, SecurityStatus secStatus)
        {
            // Starts from the feature's own setting. Any status other than Safe on a feature that
            // is not ignored forces the row open. For example, a Warning feature with
            // ExpandByDefault false still opens, while an ignored Warning feature keeps its
            // configured setting.
            bool expandByDefault;
            this.status = secStatus;
            this.name = sender.Name;
            expandByDefault = sender.ExpandByDefault;

            VisualState state;

            // An ignored feature shows the Ignore state whatever its status, and StatusToState is
            // not called for it.
            if (sender.Ignored)
            {
                state = Ignore;
                this.icon.ChangeToIgnoreState();
            }
            else
            {
                state = this.StatusToState(secStatus);
                this.icon.ChangeVisualState(secStatus);
            }

            VisualStateManager.GoToState(this, state.Name, true);
            txtTitle.Text = sender.Title;
            this.EllipseTitle();
            txtDescription.Text = sender.Description;
            btnAltActionText.Text = sender.AltActionText;

            txtStatus.Text = sender.StatusString;

            if (secStatus == SecurityStatus.Safe)
            {
                // Nothing to fix when the feature is safe, hide the button
                btnFix.Visibility = Visibility.Collapsed;
            }
            else
            {
                if (SecurityStatus.Unknown == secStatus)
                {
                    // No fix is available when something is not installed or if it is not supported. Hide the button
                    btnFix.Visibility = Visibility.Collapsed;
                }
                else
                {
                    btnFix.Visibility = Visibility.Visible;
                    btnFix.Content = sender.FixButton;
                }

                if (!sender.Ignored)
                {
                    expandByDefault = true;
                }
            }

            if (expandByDefault)
            {
                // Delay this action for a bit so it will allow the dynamic layout to function
                this.Dispatcher.BeginInvoke(
                    delegate
                    {
                        this.vertAcord.IsOpened = true;
                    });
            }

            AutomationProperties.SetLabeledBy(this.vertAcord, this.txtTitle);
            Utilities.SetAutomationId(this.vertAcord, "SecurityCenter", sender.Name.ToString());
            AutomationProperties.SetItemStatus(this.vertAcord, state.Name);
            // The screen reader name joins title, status and description with commas, using the
            // text that was just set.
            AutomationProperties.SetName(this.txtTitle, sender.Title + "," + txtStatus.Text + "," + txtDescription.Text);

            // The buttons are wired only once. They stay bound to the feature passed on the first
            // call.
            if (!this.initialized)
            {
                this.btnFix.Click += (object o, RoutedEventArgs e) => sender.Fix();
                this.btnAltAction.Click += (object o, RoutedEventArgs e) => sender.Alt();
                this.initialized = true;

                if (this.initializedHandler != null)
                {
                    this.initializedHandler(this);
                }
            }
        
            // Rows whose dependencies are not met are collapsed rather than removed. They become
            // visible on a later SetState once the dependencies are met.
            if (sender.SatisfyDependencies())
            {
                this.Visibility = System.Windows.Visibility.Visible;
            }
            else
            {
                this.Visibility = System.Windows.Visibility.Collapsed;
            }
        }


        /// <summary>
        /// Only the four settled states have a visual state here; a Processing status shows as
        /// Unknown until it settles, and any other value throws.
        /// </summary>
        private VisualState StatusToState(SecurityStatus status)
        {
            switch (status)
            {
                case SecurityStatus.Warning: return this.AtRisk;
                case SecurityStatus.Unsafe: return this.Phishing;
                case SecurityStatus.Safe: return this.Safe;
                case SecurityStatus.Unknown:
                case SecurityStatus.Processing:
                case SecurityStatus.ProcessingPopupBlocker:
                case SecurityStatus.ProcessingPhishFilter: return this.Unknown;
            }

            throw new MissingMemberException("Visual state not found for " + status.ToString());
        }

        private void SecurityCenterContentItem_Loaded(object sender, RoutedEventArgs e)
        {
            // Unhooked first so the handler runs only for the first load. Later trims come from
            // SetState.
            this.Loaded -= this.SecurityCenterContentItem_Loaded;
            this.EllipseTitle();
        }
        
        private void EllipseTitle()
        {
            // The full title is read before the ellipsis call, because that call may shorten
            // txtTitle.Text. The tooltip is set only when the call returns true.
            string txtTitleTooltip = this.txtTitle.Text;
            if (FlyoutControlUtilities.AddEllipsisMaxRows(this.txtTitle, 1))
            {
                ToolbarToolTip.SetToolTip(this.txtTitle, txtTitleTooltip);
            }
        }
    }
}
