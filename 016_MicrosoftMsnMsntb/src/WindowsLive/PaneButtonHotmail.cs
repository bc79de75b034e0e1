namespace Microsoft.Msn.Msntb
{
    using System.Collections.Generic;
    using System.Globalization;
    using System.Windows;
    using Microsoft.Msn.Msntb.ObsidianCommon.WindowsLive;
    using Microsoft.Msn.Msntb.WindowsLive;
    using Microsoft.Msn.WLManagedExtension;

    /// <summary>
    /// The mail button: shows the number of unread messages while the user is signed in, and
    /// opens the mail flyout; signed out, a click starts signing in like the other Windows Live
    /// buttons. The copy in the overflow flyout takes its count from the button state.
    /// </summary>
    internal class PaneButtonHotmail : PaneButtonWLCommon
    {
        internal PaneButtonHotmail(ButtonData buttonData)
            : base(buttonData)
        {
            if (buttonData.Container == ButtonData.ButtonContainer.Overflow)
            {
                ButtonData.StateUpdated += this.UpdateMailState;
            }
            else
            {
                App.WindowsLiveEvents.SubscribeToIdentityEvents();
                App.WindowsLiveEvents.SubscribeToMessengerEvents();
                App.WindowsLiveEvents.IdentityLoginComplete += this.OnLoginComplete;
                App.WindowsLiveEvents.IdentityLogoutComplete += this.OnLogoutComplete;
                App.WindowsLiveEvents.UnreadMailChanged += this.OnUnreadMailChanged;
                this.OnLoginComplete(null, null);
            }
        }

        public override void Dispose()
        {
            ButtonData.StateUpdated -= this.UpdateMailState;
            App.WindowsLiveEvents.IdentityLoginComplete -= this.OnLoginComplete;
            App.WindowsLiveEvents.IdentityLogoutComplete -= this.OnLogoutComplete;
            App.WindowsLiveEvents.UnreadMailChanged -= this.OnUnreadMailChanged;
            base.Dispose();
        }

        internal override void Button_Click(object sender, RoutedEventArgs e)
        {
            if (!App.CurrentInstance.IsSignedIn())
            {
                base.Button_Click(sender, e);
                return;
            }

            Logging.Current.AddButtonClick(this.ButtonData.Config.ButtonCode, this.ButtonData.ButtonPosition, true, App.ResourceMgr, App.AppVersion);
            Dictionary<string, string> data = new Dictionary<string, string>();
            WLMailContent mail = WLMailHelper.Instance.GetWLMailContent();
            if (mail != null)
            {
                data["UnreadMailCountStateKey"] = mail.UnreadEmails.ToString(CultureInfo.InvariantCulture);
            }

            this.OpenFlyout(App.HotmailFlyout, 300, 290, data);
        }

        private void OnLoginComplete(object source, IdentityEventArgs e)
        {
            WLMailContent mail = App.CurrentInstance.IsSignedIn() ? WLMailHelper.Instance.GetWLMailContent() : null;
            this.ShowUnreadCount(mail != null ? mail.UnreadEmails : 0);
        }

        private void OnLogoutComplete(object source, IdentityEventArgs e)
        {
            this.ShowUnreadCount(0);
        }

        private void OnUnreadMailChanged(object source, MessengerEventArgs e)
        {
            this.ShowUnreadCount((int)e.UnreadMailCount);
        }

        private void UpdateMailState()
        {
            string unread;
            if (this.ButtonData.ButtonState != null && this.ButtonData.ButtonState.TryGetValue("UnreadMailCountStateKey", out unread))
            {
                this.ShowUnreadCount(int.Parse(unread, CultureInfo.InvariantCulture));
            }
        }

        private void ShowUnreadCount(int count)
        {
            if (count > 0)
            {
                this.UpdateMessengerButtonCount(count);
            }
            else
            {
                this.ResetMessengerButtonCount();
            }
        }
    }
}
