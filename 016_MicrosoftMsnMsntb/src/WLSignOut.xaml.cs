/*
 * Flyout menu with Sign out and View profile items, shown under the sign-in button. The
 * constructor uses a black background with white text when the platform color id is whiteBlack,
 * builds both buttons in code and sizes the flyout to the menu. It also hooks window deactivation,
 * the app's DestroyingControl event and the Escape key to ClosePopup. Sign out turns AutoSignOn
 * off and logs out, and View profile opens the profile link formatted with the user's CID.
 */
using System;
using System.Globalization;
using System.Windows;
using System.Windows.Automation;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using Microsoft.Msn.Msntb.ObsidianCommon;
using Microsoft.Msn.Toolbar.Common.ToolbarControls;

using Microsoft.Msn.Msntb;
using Microsoft.Msn.PlatformExtension;

namespace Microsoft.Msn.Msntb
{
    [CLSCompliant(false)]
    public partial class WLSignOut : UserControl
    {
        /// <summary>
        /// Base flyout size; WLSignInButton uses these for the rect it opens, and Initialize
        /// measures the menu against WindowWidth.
        /// </summary>
        internal const int WindowHeight = 64;
        internal const int WindowWidth = 160;
        /// <summary>
        /// Extra pixels added to the View profile label width when widening the flyout: a 90-pixel
        /// label asks for a width of 149.
        /// </summary>
        private const int BufferWidth = 59;

        private App app;
        /// <summary>
        /// Set by the first ClosePopup, so later calls from Escape, deactivation, destruction or a
        /// button click do nothing.
        /// </summary>
        private bool flyoutDisposed;

        internal WLSignOut()
        {
            InitializeComponent();

            bool isBlack = false;
            PlatformApplicationBase platformApp = PlatformApplicationBase.Current;
            string colorScheme = platformApp.ColorId;
            if (string.Equals(colorScheme, "whiteBlack"))
            {
                isBlack = true;
            }

            app = App.CurrentInstance;
            Initialize(isBlack);

            WindowEvents.Instance.WindowDeactivated += new WindowEvents.WindowDeactivatedHandler(OnFlyoutWindowDeactivated);
            App.CurrentInstance.DestroyingControl += new Action(ClosePopup);
            this.KeyDown += new KeyEventHandler(WLSignOut_KeyDown);

            contextMenuObject.Tag = this;
        }

        /// <summary>
        /// Builds the items in the order Sign out, divider, View profile. For the whiteBlack scheme
        /// it sets both gradient stops of the menu background brush to black at offset 0, and gives
        /// both buttons black backgrounds and white text.
        /// </summary>
        private void Initialize(bool isBlack)
        {
            Button signOutButton = new Button();
            signOutButton.HorizontalContentAlignment = HorizontalAlignment.Stretch;
            signOutButton.Style = App.Resources["WL_StyleButtonStandardTransparent"] as Style;
            signOutButton.Click += new RoutedEventHandler(SignOutButton_Click);
            ObsidianHelper.SetAutomationId(signOutButton, "SignOutButton");
            AutomationProperties.SetName(signOutButton, AppStrings.Instance.GetString("SignOut"));

            ButtonContentExtender signOutItem = new ButtonContentExtender();
            signOutItem.ButtonText.Text = AppStrings.Instance.GetString("SignOut");
            signOutItem.ButtonIconSource = App.ResourceMgr.GetLocalImageFile("Images/iconWindowsLiveID.png");
            signOutButton.Content = signOutItem;

            Button viewProfileButton = new Button();
            viewProfileButton.HorizontalContentAlignment = HorizontalAlignment.Stretch;
            viewProfileButton.Style = App.Resources["WL_StyleButtonStandardTransparent"] as Style;
            viewProfileButton.Click += new RoutedEventHandler(ProfileButton_Click);
            ObsidianHelper.SetAutomationId(viewProfileButton, "ProfileButton");
            AutomationProperties.SetName(viewProfileButton, AppStrings.Instance.GetString("ViewProfile"));

            ButtonContentExtender profileItem = new ButtonContentExtender();
            profileItem.Loaded += new RoutedEventHandler(ProfileItem_Loaded);
            profileItem.ButtonText.Text = AppStrings.Instance.GetString("ViewProfile");
            profileItem.ButtonIconSource = App.ResourceMgr.GetLocalImageFile("Images/iconProfile.png");
            viewProfileButton.Content = profileItem;

            // Add menu items to the object menu
            contextMenuObject.MenuItems.Children.Add(signOutButton);
            contextMenuObject.MenuItems.Children.Add(new DividerVertical());
            contextMenuObject.MenuItems.Children.Add(viewProfileButton);

            if (isBlack)
            {
                RadialGradientBrush brush = this.contextMenuObject.Resources["ContextMenuObjectBackgroundColor"] as RadialGradientBrush;
                brush.GradientStops[0].Offset = 0.0;
                brush.GradientStops[0].Color = Colors.Black;
                brush.GradientStops[1].Offset = 0.0;
                brush.GradientStops[1].Color = Colors.Black;

                signOutButton.Background = new SolidColorBrush(Colors.Black);
                signOutItem.ButtonText.Foreground = new SolidColorBrush(Colors.White);

                viewProfileButton.Background = new SolidColorBrush(Colors.Black);
                profileItem.ButtonText.Foreground = new SolidColorBrush(Colors.White);
            }

            // Perform initial measure and resize
            Size size = new Size(WLSignOut.WindowWidth, 1024);
            // The 1024 height bound lets DesiredSize report the menu's own height at WindowWidth;
            // the flyout is then resized to that size, truncated to ints.
            contextMenuObject.Measure(size);
            Size desiredSize = contextMenuObject.DesiredSize;
            Flyout.Resize((int)desiredSize.Width, (int)contextMenuObject.DesiredSize.Height);
        }

        /// <summary>
        /// Runs after layout, when ActualWidth is known. It only ever widens the flyout and keeps
        /// the current height.
        /// </summary>
        private void ProfileItem_Loaded(object sender, RoutedEventArgs e)
        {
            ButtonContentExtender profileItem = sender as ButtonContentExtender;
            if (profileItem != null)
            {
                int desiredWidth = (int)profileItem.ButtonText.ActualWidth + BufferWidth;

                if (desiredWidth > Flyout.GetWindowWidth)
                {
                    Flyout.Resize(desiredWidth, Flyout.GetWindowHeight);
                }
            }
        }

        /// <summary>
        /// When Identity is null nothing happens, not even closing. AutoSignOn is set to false
        /// here, while the forced logout in WLSignInButton sets it to true.
        /// </summary>
        private void SignOutButton_Click(object sender, RoutedEventArgs e)
        {
            if (this.app.Identity != null)
            {
                this.app.Identity.AutoSignOn = false;
                this.app.Identity.LogoutIdentity();
                ClosePopup();
            }
        }

        /// <summary>
        /// The Profile URL is used as a format string with the user CID as its argument.
        /// </summary>
        private void ProfileButton_Click(object sender, RoutedEventArgs e)
        {
            this.app.OpenLink(
                string.Format(CultureInfo.InvariantCulture, WLSettings.Instance.GetUrlForLink("Profile", App.CurrentInstance.Identity), app.Identity.GetUserCID()),
                false);
            ClosePopup();            
        }

        private void OnFlyoutWindowDeactivated(Object src, EventArgs e)
        {
            ClosePopup();
        }

        private void WLSignOut_KeyDown(object sender, KeyEventArgs e)
        {
            if (Key.Escape == e.Key)
            {
                ClosePopup();
            }
        }

        /// <summary>
        /// The handlers are detached with new delegate instances; this still removes them, because
        /// delegate equality compares target and method.
        /// </summary>
        private void ClosePopup()
        {
            if (!flyoutDisposed)
            {
                flyoutDisposed = true;
                WindowEvents.Instance.WindowDeactivated -= new WindowEvents.WindowDeactivatedHandler(OnFlyoutWindowDeactivated);
                App.CurrentInstance.DestroyingControl -= new Action(ClosePopup);
                FlyoutMgr.CloseOpenedFlyout();
            }
        }
    }
}
