using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Automation;
using System.Windows.Automation.Peers;
using System.Windows.Media;
using System.Windows.Media.Animation;

using Microsoft.Msn.Toolbar.Common.FlyoutControl;
using Microsoft.Msn.PlatformExtension;

using System.Windows.Input;
using Microsoft.Msn.Msntb.ObsidianCommon;

namespace Microsoft.Msn.Msntb {
	/// <summary>
	/// Flyout window for Hotmail controls.
	/// </summary>
	[System.CLSCompliant(false)]	
	public partial class HotmailFlyout : UserControl
	{
		// Tracks whether dispose has been called.
		bool flyoutDisposed;

		WLMail flyoutContent;

		ButtonData buttonData;

		/// <summary>
		/// Constructor
		/// </summary>
		/// <param name="buttonData"></param>
		internal HotmailFlyout (ButtonData buttonData)
		{	
			InitializeComponent ();

			this.buttonData = buttonData;
			// The content receives the button state here, and again in ShowMail once the deferred
			// InitializeContent runs.
			flyoutContent = new WLMail(this.buttonData.ButtonState);
			flyoutWindow.WindowContent.Content = flyoutContent;

			flyoutWindow.Close += new WindowObject.CloseWindow(ClosePopUp);
			// Wheel events go straight to the mail content's handler.
			WindowEvents.Instance.MouseWheel += 
				new WindowEvents.MouseWheelHandler(flyoutContent.MouseWheelEventHandler);	
			
			App.CurrentInstance.DestroyingControl += new Action(ClosePopUp);

			flyoutWindow.Tag = this;
			flyoutContent.Tag = this;
			
			flyoutWindow.Height = 290;

			// Logging, mail display and the deactivation hook all run after the constructor
			// returns.
			Dispatcher.BeginInvoke(new Action(InitializeContent));

			flyoutWindow.CloseButton.MouseEnter += new MouseEventHandler(CloseButton_MouseEnter);
			flyoutWindow.CloseButton.MouseLeave += new MouseEventHandler(CloseButton_MouseLeave);
			AutomationProperties.SetName(flyoutWindow.CloseButton, AppStrings.Instance.GetString("CloseButtonTooltip"));
		}

		/// <summary>
		/// ClosePopUp
		/// </summary>
		internal void ClosePopUp() {
			// Reachable from the close button, control destruction and deactivation. The flag
			// makes every call after the first do nothing.
			if (!flyoutDisposed) {
				flyoutDisposed = true;

				if(flyoutContent != null) {
					// The content is disposed first. The removal below only builds a delegate and
					// does not call into it.
					flyoutContent.Dispose();
				}

				flyoutWindow.Close -= new WindowObject.CloseWindow(ClosePopUp);

				WindowEvents.Instance.WindowDeactivated -= new WindowEvents.WindowDeactivatedHandler(OnFlyoutWindowDeactivated);

				WindowEvents.Instance.MouseWheel -= 
					new WindowEvents.MouseWheelHandler(flyoutContent.MouseWheelEventHandler);
		
				App.CurrentInstance.DestroyingControl -= new Action(ClosePopUp);

				// Sends to the main UI thread an event that tells it to close the flyout:
				ToolbarEvents.Instance.FireChildChannelFlyoutClosed(buttonData.Config.Id);

				// The log is flushed before the flyout manager closes the window.
				Logging.Current.SeaportFlush();

				FlyoutMgr.CloseOpenedFlyout();
			}
		}

		void CloseButton_MouseEnter(object sender, MouseEventArgs e) {
			// The close button's tooltip is shown on hover and cleared on leave, both through
			// WindowEvents.
			WindowEvents.SetToolTipText(AppStrings.Instance.GetString("CloseButtonTooltip"));
		}

		void CloseButton_MouseLeave(object sender, MouseEventArgs e) {
			WindowEvents.ClearToolTip();
		}

		void InitializeContent() {
			// Log
			Logging.Current.AddButtonClick(buttonData.Config.ButtonCode, buttonData.ButtonPosition, true,  
													 App.ResourceMgr, App.AppVersion);

			flyoutContent.ShowMail(buttonData.ButtonState);

			// Subscribed last, so deactivation cannot close the flyout before ShowMail has run.
			WindowEvents.Instance.WindowDeactivated += new WindowEvents.WindowDeactivatedHandler(OnFlyoutWindowDeactivated);
		}
		
		void OnFlyoutWindowDeactivated(object src, EventArgs e) {
			ClosePopUp();
		}
	}

	/// <summary>
	/// Item control for the mail list.
	/// </summary>
	[System.CLSCompliant(false)] 
	public partial class MailListItem : ListBoxItem 
	{
		private const double MaxSubjectHeight = 12.7;
		private const double MaxSenderHeight = 13.0;

		private string automationName;

		/// <summary>
		/// Constructor
		/// </summary>
		public MailListItem ()
		{
			InitializeComponent();

			// Stretches the content so the star column fills the list width and the date column
			// sits at the right edge.
			this.HorizontalContentAlignment = HorizontalAlignment.Stretch;

			this.Loaded += new RoutedEventHandler(MailListItem_Loaded);
		}	

		/// <summary>
		/// Gets or sets the automation name of the item.
		/// </summary>
		public string AutomationName {
			get { return this.automationName; }
			set { this.automationName = value; }
		}

		/// <summary>
		/// Creates System.Windows.Automation.Peers.AutomationPeer.
		/// </summary>
		/// <returns> The System.Windows.Automation.Peers.AutomationPeer instance.</returns>
		protected override AutomationPeer OnCreateAutomationPeer() {
			return new MailListItemAutomationPeer(this);
		}

		void MailListItem_Loaded(object sender, RoutedEventArgs e) {		
			//forcing updatelayout to detect and apply ellipsis 
			MailSubject.UpdateLayout();
			MailSender.UpdateLayout();

			//truncate the subject and sender to two lines and add ellipsis
			FlyoutControlUtilities.AddEllipsis(MailSubject, MaxSubjectHeight);		//only 2 lines
			FlyoutControlUtilities.AddEllipsis(MailSender, MaxSenderHeight);		//can accomodate more than 2 lines so we give a higher height.
		}
	}
}
