namespace Microsoft.Msn.Msntb {
	using System;
	using System.Collections;
	using System.Collections.Generic;
	using System.Diagnostics;
	using System.Text;
	using System.Windows;
	using System.Windows.Automation;
	using System.Windows.Controls;
	using System.Windows.Input;
	using Microsoft.Msn.PlatformExtension;
	using Microsoft.Msn.Toolbar.Common.FlyoutControl;
	using Microsoft.Msn.Msntb.Config;
	using Microsoft.Msn.Msntb.ObsidianCommon;
	using Microsoft.Msn.WLManagedExtension;
	using WebBrowser = Microsoft.Msn.PlatformExtension.WebBrowser;
	using MouseWheelEventArgs = Microsoft.Msn.PlatformExtension.MouseWheelEventArgs;

	/// <summary>
	/// Messenger flyout window.
	/// </summary>
	[System.CLSCompliant(false)]
	public partial class ImFlyout : UserControl {
		internal const int FlyoutWindowHeight = 400;
		internal const int FlyoutWindowWidth = 300;

		WLMessenger flyoutContent = new WLMessenger();

		private const int TitleWidth = 240;

		WebBrowser browser;

		// Tracks whether dispose has been called.
		bool flyoutDisposed;
		MouseWheelHandler mouseWheelHandler;
		ButtonData buttonData;

		/// <summary>
		/// Below we have flyouts for both the flyout window and the messenger window.
		/// The messenger flyout gets displayed if he is logged in to messenger, if not
		/// we will display a Messenger that is not signed in message and provide him a way
		/// to launch the real Messenger. We still need contacts to show if there are any even
		/// though we are not signed in to Messenger through the toolbar.
		/// </summary>
		List<CachedContact> onlineUsers   = new List<CachedContact>();
		List<CachedContact> offlineUsers  = new List<CachedContact>();
		List<CachedContact> cachedContacts = new List<CachedContact>();
		/// <summary>
		/// Starts true, so a click opens a chat until a signed-out status event arrives. Only the
		/// signed-in and signed-out statuses change it.
		/// </summary>
		private bool messengerUserSignedIn = true;

		/// <summary>
		/// Constructor
		/// </summary>
		/// <param name="buttonData"></param>
		internal ImFlyout (ButtonData buttonData) {
			InitializeComponent ();

			flyoutWindow.Close += new WindowObject.CloseWindow(ClosePopUp);
			App.CurrentInstance.DestroyingControl += new Action(ClosePopUp);
			flyoutWindow.WindowContent.Content = flyoutContent;
			flyoutWindow.Tag = this;
			flyoutWindow.Height = FlyoutWindowHeight;
			this.buttonData = buttonData;

			WindowEvents.Instance.MouseWheel += new WindowEvents.MouseWheelHandler(
				this.MouseWheelEventHandler);
			flyoutContent.contactList.Loaded += new RoutedEventHandler(ContactList_Loaded);

			PopulateHeader();

			// The load animation start here.
			// There is problem with GIF images strting only after async web call completes
			// We have to resort to the path of using the C# image with the start animation function
			flyoutContent.loadingAnimation.StartAnimation();

			ToolbarToolTip.SetToolTip(flyoutWindow.CloseButton, AppStrings.Instance.GetString("CloseButtonTooltip"));

			// Defers loading the contacts until after the constructor returns. The animation
			// started above keeps running until Initialize stops it.
			Dispatcher.BeginInvoke(new Action(Initialize));
		}

		/// <summary>
		/// Gets the top level visual element that represents the popup flyout.
		/// </summary>
		public UIElement RootVisual {
			get {
				return flyoutWindow;
			}
		}

		/// <summary>
		/// Gets the WebBrowser instance.
		/// </summary>
		WebBrowser Browser {
			get {
				if (browser == null) {
					// Resolved once on first use. Later calls return this same instance, even if
					// the active session changes.
					browser = PlatformApplicationBase.StateManager.ActiveSession.Browser;
				}
				return browser;
			}
		}

		/// <summary>
		/// mouseWheelHandler, which this handler uses, is assigned only in Initialize.
		/// </summary>
		internal void MouseWheelEventHandler(object source, MouseWheelEventArgs e) {
			// The scroll amount is the wheel delta times the system multiple. For example, a delta
			// of 120 with a multiple of 3 scrolls 360.
			mouseWheelHandler.HandleMouseWheelEvent(e.ZDelta * App.SystemInformation.GetMouseWheelScrollMultiple);
		}

		static void LaunchMessenger() {
			Contacts c = App.CurrentInstance.MessengerContacts;
			c.LaunchMessenger();
		}

		/// <summary>
		/// Initializes the flyout items and populates the window.
		/// </summary>
		void Initialize() {
			App app = App.CurrentInstance;

			mouseWheelHandler = new MouseWheelHandler(flyoutContent.contactList);

			// Subscribe to the status change events of the messenger contacts
			SubscribeToMessengerEvents();

			//Deserialize the cached messenger contacts:
			DeserializeCachedContacts();

			// cachedContacts is never null here. An empty or unreadable chunk leaves it empty, and
			// the no-contacts message is shown instead of a list.
			if (cachedContacts == null || cachedContacts.Count == 0) {
				flyoutContent.message.Visibility = Visibility.Visible;
				flyoutContent.message.Text = AppStrings.Instance.GetString("NoContactsMessage");
			} else {
				Dictionary<CachedContact, WLMessengerContactItem> contactTable = new Dictionary<CachedContact, WLMessengerContactItem>();

				string currentUserName = app.Identity.GetUserName();
				if(cachedContacts != null) {
					for(int i=0; i< cachedContacts.Count; i++) {
						CachedContact contact = cachedContacts[i];
						// Null entries and the signed-in user's own entry are left out. Sign-in
						// names are matched case-insensitively.
						if (contact != null && string.Compare(contact.SigninName, currentUserName, StringComparison.OrdinalIgnoreCase) != 0) {
							WLMessengerContactItem user = new WLMessengerContactItem();
							user.userName.Text = contact.FriendlyName;
							user.Tag = contact;
							
							// CachedContact keeps reference equality, so two identical serialized
							// entries are distinct keys and Add does not throw.
							contactTable.Add(contact, user);
							
							// This also files the contact into onlineUsers or offlineUsers. A
							// status the switch does not list lands in neither list and gets no
							// list item.
							SetUserVisualState(user, contact);
						} 
					}
				}

				// Sorting the contacts based on their friendly names in alphabetical order
				ContactsComparer contactsComparer            = new ContactsComparer();
				// Online, away and busy contacts come first, then offline and invisible ones, each
				// group ordered by friendly name. List.Sort is not stable, so names that differ
				// only in case may appear in either order.
				offlineUsers.Sort(contactsComparer);
				onlineUsers.Sort(contactsComparer);

				// Add the control, after sorting and setting its state
				// to make sure:
				// * state changes are relected
				// * the list is presented sorted.
				foreach (CachedContact userContact in onlineUsers) {
					ListBoxItem container = new ListBoxItem();
					container.Content = contactTable[userContact];

					flyoutContent.contactList.Items.Add(container);

					container.MouseLeftButtonUp += new MouseButtonEventHandler(Item_MouseLeftButtonUp);
					// Only the selected item is a tab stop, and ContactList_SelectionChanged moves
					// it.
					container.IsTabStop = false;
					AutomationProperties.SetName(container, userContact.FriendlyName);
				}

				foreach (CachedContact userContact in offlineUsers) {
					ListBoxItem container = new ListBoxItem();
					container.Content = contactTable[userContact];

					flyoutContent.contactList.Items.Add(container);
					
					container.MouseLeftButtonUp += new MouseButtonEventHandler(Item_MouseLeftButtonUp);
					container.IsTabStop = false;
					AutomationProperties.SetName(container, userContact.FriendlyName);
				}

				if (flyoutContent.contactList.Items.Count > 0)	{
					// Preselects the first item so Enter works without a click. The
					// SelectionChanged handler is attached later, so it does not run for this
					// selection.
					flyoutContent.contactList.SelectedIndex = 0;
				}
			}
			
			Logging.Current.AddButtonClick(buttonData.Config.ButtonCode, buttonData.ButtonPosition, true,  
													 App.ResourceMgr, App.AppVersion);

			flyoutContent.loadingAnimation.StopAnimation();
			
			flyoutContent.contactList.SelectionChanged += new SelectionChangedEventHandler(ContactList_SelectionChanged);
			flyoutContent.contactList.KeyDown += new KeyEventHandler(User_KeyDown);
			
			// Deactivation closes the flyout only from here on. Until Initialize runs, the flyout
			// is not subscribed.
			WindowEvents.Instance.WindowDeactivated += 
				new WindowEvents.WindowDeactivatedHandler(OnFlyoutWindowDeactivated);

		}

		void ContactList_Loaded(object sender, RoutedEventArgs e) {
			flyoutContent.contactList.Focus();
		}

		/// <summary>
		/// Subscribe to the Contact status changed event. This will be used to update
		/// the Message shown to the user if he/she gets signed out or signed in.
		/// </summary>
		void SubscribeToMessengerEvents() {
			App.WindowsLiveEvents.SubscribeToMessengerEvents();
			App.WindowsLiveEvents.MessengerStatusChanged += new WindowsLiveEvents.MessengerStatusChangedHandler(OnMessengerStatusChanged);
		}

		void OnMessengerStatusChanged(object source, MessengerEventArgs e) {
			// Other statuses leave the flag as it is, and the list already shown is not rebuilt.
			switch ((ToolbarConstants.WindowsLiveMessenger) e.Status) {
				case ToolbarConstants.WindowsLiveMessenger.MWLA_SIGNEDOUT:
					messengerUserSignedIn = false;
					break;
				case ToolbarConstants.WindowsLiveMessenger.MWLA_SIGNEDIN:
					messengerUserSignedIn = true;
					break;
			}
		}

		/// <summary>
		/// When the window gets loaded, we compute its truncation so a tooltip is showned
		/// if the title is truncated and we compute the portion that is visible.
		/// </summary>
		/// <param name="sender"></param>
		/// <param name="e"></param>
		void TitleContainer_Loaded(object sender, RoutedEventArgs e) {
			// Save original text before truncation occurs for title and link button text.
			string title = flyoutContent.titleContainer.Title.Text;

			// If the title text was truncated, then add a tooltip.
			if(FlyoutControlUtilities.SetTextToWidthInParent(flyoutContent.titleContainer.Title, 0)) {
				ToolbarToolTip.SetToolTip(flyoutContent.titleContainer, title);
			}
		}

		/// <summary>
		/// Handles the KeyDown event
		/// </summary>
		/// <param name="sender"></param>
		/// <param name="e"></param>
		void User_KeyDown(object sender, KeyEventArgs e) {
			if (e.Key == Key.Enter) {
				ListBoxItem item = flyoutContent.contactList.SelectedItem as ListBoxItem;
				if (item != null) {
					// Items always hold a WLMessengerContactItem, whose Tag carries the cached
					// contact.
					ProcessContact(item.Content as WLMessengerContactItem);
				}
			}
		}

		/// <summary>
		/// Handles the mouse click on a contact
		/// </summary>
		/// <param name="sender"></param>
		/// <param name="e"></param>
		void Item_MouseLeftButtonUp(object sender, MouseButtonEventArgs e) {
			// Attached only to the ListBoxItem containers built in Initialize, so the cast holds.
			ProcessContact(((ListBoxItem) sender).Content as WLMessengerContactItem);
		}

		void ContactList_SelectionChanged(object sender, SelectionChangedEventArgs e) {
			ListBoxItem selectedItem = flyoutContent.contactList.SelectedItem as ListBoxItem;
			if (selectedItem != null) {
				// Keeps exactly one tab stop in the list: previously selected containers are
				// cleared before the new one is set.
				foreach (object removedItem in e.RemovedItems) {
					Control container = removedItem as Control;
					if(container != null) {
						container.IsTabStop = false;
					}
				}
				selectedItem.IsTabStop = true;
			}
		}

		/// <summary>
		/// Process the contact information and request the COM component to launch the conversation window.
		/// </summary>
		/// <param name="sender"></param>
		void ProcessContact(WLMessengerContactItem sender) {
			// When signed out, any contact opens Messenger itself rather than a chat. The click is
			// still logged below.
			if(!messengerUserSignedIn) {
				LaunchMessenger();
			} else {
				CachedContact userContact = sender.Tag as CachedContact;
				if (userContact != null) {
					// The current page address is sent as the chat's opening text.
					string altText = Browser.GetUrl();
					App app = App.CurrentInstance;

					if (app != null) {
						// The cached index locates the contact in the native list. The wrapper is
						// disposed right after the launch.
						Contact contact = new Contact(app.MessengerContacts.NativeContacts, userContact.Index);
						if (contact != null) {
							// Launch the IM window
							contact.LaunchIMWithText(altText);
							contact.Dispose();
						}
					}
				}
			}

			Logging.Current.AddElementClick("imc");
		}

		/// <summary>
		/// Based on the Status, set the state on the contact item
		/// </summary>
		/// <param name="user"></param>
		/// <param name="contact"></param>
		void SetUserVisualState(WLMessengerContactItem user, CachedContact contact) {
			// The four away-like states share one visual. All online, away and busy states go to
			// onlineUsers.
			switch (contact.Status) {
				case ToolbarConstants.MessengerStatus.Online:
					VisualStateManager.GoToState(user, user.Online.Name, true);															
					onlineUsers.Add(contact);
					break;
				case ToolbarConstants.MessengerStatus.Away:
				case ToolbarConstants.MessengerStatus.BeRightBack:
				case ToolbarConstants.MessengerStatus.Idle:
				case ToolbarConstants.MessengerStatus.OutToLunch:
					VisualStateManager.GoToState(user, user.Away.Name, true);
					onlineUsers.Add(contact);
					break;
				case ToolbarConstants.MessengerStatus.Busy:
				case ToolbarConstants.MessengerStatus.OnThePhone:
					VisualStateManager.GoToState(user, user.Busy.Name, true);
					onlineUsers.Add(contact);
					break;
				case ToolbarConstants.MessengerStatus.Offline:
				case ToolbarConstants.MessengerStatus.Invisible:
					VisualStateManager.GoToState(user, user.Offline.Name, true);
					offlineUsers.Add(contact);
					break;
				default:
					break;
			}
		}

		/// <summary>
		/// Performs manual dispose of resources if the popup was opened manually (other than link button control)
		/// </summary>
		void ClosePopUp() {
			// Reachable from the close button, control destruction, deactivation and the title
			// click. The flag makes every call after the first do nothing.
			if ( !flyoutDisposed ) {
				flyoutDisposed = true;

				// A new delegate for the same method and instance compares equal, so this removes
				// the one added in the constructor.
				flyoutWindow.Close -= new WindowObject.CloseWindow(ClosePopUp);
				WindowEvents.Instance.MouseWheel -= 
					new WindowEvents.MouseWheelHandler(MouseWheelEventHandler);
		
				WindowEvents.Instance.WindowDeactivated -= new WindowEvents.WindowDeactivatedHandler(OnFlyoutWindowDeactivated);
				App.WindowsLiveEvents.MessengerStatusChanged -= new WindowsLiveEvents.MessengerStatusChangedHandler(OnMessengerStatusChanged);
		
				App.CurrentInstance.DestroyingControl -= new Action(ClosePopUp);

				// Sends to the main UI thread an event that tells it to close the flyout:
				ToolbarEvents.Instance.FireChildChannelFlyoutClosed(buttonData.Config.Id);

				// The log is flushed before the flyout manager closes the window.
				Logging.Current.SeaportFlush();
				FlyoutMgr.CloseOpenedFlyout();
			}
		}
		
		/// <summary>
		/// Populate the header with the data 
		/// </summary>
		void PopulateHeader() {
			flyoutContent.titleContainer.Loaded += new RoutedEventHandler(TitleContainer_Loaded);

			WLButtonConfig config = buttonData.Config as WLButtonConfig;

			// Set icon 
			flyoutContent.titleContainer.IconImage = 
				App.ResourceMgr.GetImageFile("Images/" + config.Logo);
			
			// A non-empty FlyoutHeader overrides the button title.
			if (string.IsNullOrEmpty(config.FlyoutHeader)) {
				flyoutContent.titleContainer.TitleText = config.Title;
			} else {
				flyoutContent.titleContainer.TitleText = config.FlyoutHeader;
			}
			AutomationProperties.SetName(flyoutContent.titleContainer, flyoutContent.titleContainer.TitleText);
			AutomationProperties.SetName(flyoutContent.titleContainer.Icon, flyoutContent.titleContainer.TitleText);
				
			flyoutContent.titleContainer.TitleButton.Click += new RoutedEventHandler(TitleButton_Click); 
			flyoutContent.titleContainer.IconClick += new TitleContainer.TitleContainerControlClick(TitleContainer_IconClick); 
		}

		/// <summary>
		/// On Title click.
		/// </summary>
		/// <param name="sender"></param>
		/// <param name="e"></param>
		void TitleButton_Click(object sender, RoutedEventArgs e) {
			// Opens the link and logs the click before closing, since ClosePopUp flushes the log.
			App.CurrentInstance.OpenLink(WLSettings.Instance.GetUrlForLink("LiveHome", App.CurrentInstance.Identity), true);
			Logging.Current.AddElementClick("msg");
			ClosePopUp();
		}

		/// <summary>
		/// On Title icon click
		/// </summary>
		/// <param name="sender"></param>
		void TitleContainer_IconClick(TitleContainer sender) {
			// Icon and title share one action. The handler ignores both arguments, so passing
			// nulls is fine.
			TitleButton_Click(null, null);
		}
	
		/// <summary>
		/// On window deactivated.
		/// </summary>
		/// <param name="src"></param>
		/// <param name="e"></param>
		void OnFlyoutWindowDeactivated(object src, EventArgs e) {
			ClosePopUp();
		}

		/// <summary>
		/// Get the CachedContacts^ chunk of the state and then deserialize it
		/// populating the CachedContact list as each item is deserialized
		/// Any Errors will be ignored and this should not cause the flyout be affected in any way.
		/// </summary>
		void DeserializeCachedContacts() {
			// Contacts are joined by "^", and each one is "index~signin~friendly~status". For
			// example, "4~a@x~Ann~1^7~b@x~Bob~2" yields two contacts.
			string chunk = buttonData.ButtonState[CachedContact.CachedContacts];
			if(!string.IsNullOrEmpty(chunk)) {
				string[] array = chunk.Split(new string[]{CachedContact.CachedContactDelimiter}, StringSplitOptions.None);
				if (array.Length > 0) {
					for(int i = 0; i < array.Length; i++) {
						// Empty segments, such as the one after a trailing "^", are skipped.
						// Entries that fail to parse come back null and are dropped.
						if(!string.IsNullOrEmpty(array[i])) {
							CachedContact contact = CachedContact.FromString(array[i]);
							if(contact != null) {
								cachedContacts.Add(contact);
							}
						}
					} // for loop
				} // if array length ping
			} // !IsNullorEmpty "CachedContacts"
		} // Deserialization

		/// <summary>
		/// A comparer for comparing the names of the contacts (messenger contacts)
		/// The names will be sorted alphabetically for sorintg
		/// This can be used for potentially sorting any names
		/// </summary>
		public class ContactsComparer : IComparer<CachedContact> {
			/// <summary>
			/// Compare implementation.
			/// </summary>
			/// <param name="firstObject">The first contact.</param>
			/// <param name="objectToCompare">The contact to compare.</param>
			/// <returns></returns>
			public int Compare(CachedContact firstObject, CachedContact objectToCompare) {
				// Ordinal and case-insensitive, so "ann" and "Ann" compare equal.
				return string.Compare(firstObject.FriendlyName, objectToCompare.FriendlyName, StringComparison.OrdinalIgnoreCase);
			}
		}
	}

}
