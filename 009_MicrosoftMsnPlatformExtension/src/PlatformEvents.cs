using System;
using System.Net.Browser;
using System.Windows.Browser;

namespace Microsoft.Msn.PlatformExtension
{
   /// <summary>
   /// Supported Events for Chameleon
   /// </summary>
public class PlatformEvents 
{
        #region Platform Events

	/// <summary>
	/// Event Fired when Application Loaded.
	/// </summary>
    public const int OnApplicationLoaded = 3001;

    /// <summary>
    ///  Event fired before First Run completes
    /// </summary>
    public const int OnFirstRunFinishing = 3002;

    /// <summary>
    /// Event Fired when App mgr needs to send Install Phase changes notifications
    /// </summary>
    public const int OnAppUpdateStatus = 4001;

    /// <summary>
    /// Event fired when First Run Completes
    /// </summary>
    public const int OnFirstRunComplete = 4002;

    /// <summary>
    /// Highcontrast black event
    /// </summary>
    public const int HighContrastBlack = 4003;

    /// <summary>
    /// Highcontrast white event
    /// </summary>
    public const int HighContrastWhite = 4004;

    /// <summary>
    /// Highcontrast default event
    /// </summary>
    public const int HighContrastDefault = 4005;

    /// <summary>
    /// Event fired when Windows key is pressed on taskplate
    /// </summary>
    public const int SearchAppHotkey = 4006;
        #endregion

        #region Browser Events

    /// <summary>
    /// Event Fired when Doc Complete.
    /// </summary>
    public const int OnDocumentComplete = 1000;

    /// <summary>
    /// Event Fired when browser is navigating.
    /// </summary>
    public const int OnBeforeNavigate = 1010;

    /// <summary>
    /// Event Fired When Browser State Changes.
    /// </summary>
    public const int OnWindowStateChange = 1020;

    /// <summary>
    /// Event Fired when Property of Browser Changes.
    /// </summary>
    public const int OnPropertyChange = 1040;

    /// <summary>
    /// Event Fired when Property of BrowserEx Changes.
    /// Not to be used by any of the clients as the event would
    /// be eventually used during development of internal product.
    /// </summary>
    public const int OnPropertyChangeEx = 1050;

    /// <summary>
    /// Event Fired when proxy detects forms in DOM.
    /// </summary>
    public const int OnFormsDetected = 1100;

    /// <summary>
    /// Event Fired when user wants to take default action on detected forms.
    /// </summary>
    public const int OnFormsAutoPopulate = 1105;

    /// <summary>
    /// Event Fired when user is posting data on the form.
    /// </summary>
    public const int OnFormDataPost = 1110;
        #endregion

    #region Messenger Events

    /// <summary>
    /// Event Fired when Label is loaded.
    /// </summary>
    public const int OnSearchClientLoaded = 5000;

    /// <summary>
    /// Event Fired when login occurs successfully.
    /// </summary>
    public const int WindowsLiveLoginComplete = 5001;

    /// <summary>
    /// Event Fired when login fails.
    /// </summary>
    public const int WindowsLiveLoginFailed = 5002;

    /// <summary>
    /// Event Fired when logout occurs successfully.
    /// </summary>
    public const int WindowsLiveLogoutComplete = 5003;

    /// <summary>
    /// User Display Name has been received.
    /// </summary>
    public const int WindowsLiveUserDisplayNameAvailable = 5004;

    /// <summary>
    /// User Tile image is available.
    /// </summary>
    public const int WindowsLiveUserTileAvailable = 5005;

    /// <summary>
    /// Identity is in progress to process this signin attempt.
    /// </summary>
    public const int IdentityInProgress = 5006;

    /// <summary>
    /// Event Fired when Client receives Maildata.
    /// </summary>
    public const int MailDataRefreshComplete = 5100;

    /// <summary>
    /// Event Fired when fresh attempt to get Maildata fails.
    /// </summary>
    public const int MailDataRefreshFailed = 5101;

    /// <summary>
    /// Event Fired when conversation object writes into Metadata file
    /// </summary>
    public const int MsngrContactStatusChanged = 5200;

    /// <summary>
    /// Event Fired when client object writes into Metadata file.
    /// </summary>
    public const int MsngrMyStatusChanged = 5201;

    /// <summary>
    /// Event Fired when conversation object writes into Metadata file
    /// </summary>
    public const int MsngrUnreadMailChanged = 5202;

    /// <summary>
    /// Event Fired when client object writes into Metadata file.
    /// </summary>
    public const int MsngrClientUserOnline = 5203;

    #endregion

    #region Rewards Events

    /// <summary>
    /// Event Fired NotificationList is recieved.
    /// </summary>
    public const int RewardsNotificationRecieved = 10000;

    /// <summary>
    /// Event Fired When Rewards element recieved.
    /// </summary>
    public const int RewardsTicketsRecieved = 10001;

    /// <summary>
    /// Event Fired When Rewards Header Changed recieved.
    /// </summary>
    public const int RewardsHeadersChangedRecieved = 10002;

    /// <summary>
    /// Event Fired When Rewards element recieved.
    /// </summary>
    public const int RewardsVisualStateChangedRecieved = 10003;

    /// <summary>
    /// Event Fired When Rewards Promotion State Changed Recieved.
    /// </summary>
    public const int RewardsPromotionStateChanged = 10004;

    /// <summary>
    /// Event Fired When Client State Changed Recieved.
    /// </summary>
    public const int RewardsClientStateChanged = 10008;

    #endregion

        #region Highlander Events

    /// <summary>
    /// These ids are internal and sit in the 7000 block, apart from the public platform, browser,
    /// messenger and rewards ranges. A new id must not reuse a number from any block, since every
    /// block shares one integer space.
    /// </summary>
    internal const Int32 DispIdTlhMovedSized = 7000;
    internal const Int32 DispIdTlhMovingSizing = 7001;
    internal const Int32 DispIdTabClosed = 7002;
    internal const Int32 ToolbarHidden = 7003;
    internal const Int32 ToolbarVisible = 7004;
    internal const Int32 CatastrophicUIVisible = 7005;
    internal const Int32 TheaterMode = 7006;

        #endregion

        #region Security Center Events
    /// <summary>
    /// Security center ids use the 9000 block. The number, not the name, identifies the event, so
    /// renaming is harmless but renumbering changes which event a listener receives.
    /// </summary>
    internal const Int32 DispIdSecCenterFFPopupChange = 9000;
    internal const Int32 DispIdSecCenterFFPhishingChange = 9001;
    internal const Int32 DispIdSecCenterFFInPrivateChange = 9002;
    internal const Int32 DispIdSecCenterIEPopupChange = 9003;
    internal const Int32 DispIdSecCenterIEPhishingChange = 9004;
    internal const Int32 DispIdSecCenterIEPhishingSite = 9005;
        #endregion
	}
}
