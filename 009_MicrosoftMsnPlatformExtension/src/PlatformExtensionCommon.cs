/*
 * Holds shared constants and does no work of its own: string keys, paired node-type and namespace
 * names for event sources, and integer event ids. Other code compares or passes these values, so
 * changing any text or number changes what that code matches.
 */
using System;
using System.Windows.Browser;

namespace Microsoft.Msn.PlatformExtension
{
    public class PlatformExtensionCommon
    {
        #region ToolBar
        public const String EnableCEIPString = "EnableCEIP";
        #endregion

        #region First Run Experiene
        public const string SearchAppUpdateCEIPInIsoStore = "SearchAppUpdateCEIPInIsoStore";
        public const string HighlanderUpdateCEIPInIsoStore = "HighlanderUpdateCEIPInIsoStore";
        public const String PrimaryUserKey = "PrimaryUser";
        /// <summary>
        /// Node types and namespaces come in pairs, e.g. ChameleonEventNodeType goes with
        /// ChameleonEventNameSpace, which sits three lines below it, past the FirstRun pair.
        /// </summary>
        public const String ChameleonEventNodeType = "ChameleonEventNode";
        public const String FirstRunEventNameSpace = "FirstRunEventNameSpace";
        public const String FirstRunEventNodeType = "FirstRunEventNode";
        public const String ChameleonEventNameSpace = "ChameleonEventNameSpace";
        public const String HighlanderEventNodeType = "HighlanderEventNode";
        public const String HighlanderEventNamespace = "HighlanderEventNamespace";
        public const String ObsidianEventNodeType = "ObsidianEventNode";
        public const String ObsidianEventNamespace = "ObsidianEventNamespace";
        /// <summary>
        /// ConfigureStatusEventId and FirstRunLoadedEventId both equal 1, so code that compares
        /// only the integer cannot tell them apart.
        /// </summary>
        public const int ConfigureStatusEventId = 1;
	    public const String AppManagerEventNodeType = "AppManagerEventNode";
        public const String AppManagerEventNamespace = "AppManagerEventNamespace";
        public const String SearchAppEventNodeType = "SearchAppEventNode";
        public const String SearchAppEventNamespace = "SearchAppEventNamespace";
        public const String SearchAppNodeType = "NODETYPE_SEARCHAPP";
        public const String SearchAppNamespace = "NAMESPACE_SEARCHAPP";
        public const String ToolbandNodeType = "TOOLBAND_EVENTS_NODE";
        public const String ToolbandNamespace = "TOOLBAND_EVENTS";
        public const String ForceDefaultSearch = "ForceDefaultSearch";
        public const String ForceDefaultHP = "ForceDefaultHP";
	    public const String NodeTypeIdentity = "IDENTITY";
	    public const String NamespaceIdentity = "IDENTITY_ROOT";
        public const int ClientManifestUpdatedEventId = 2;
	    public const int FirstRunLoadedEventId = 1;
	    /// <summary>
	    /// These two values are adjacent, 1000 and 1001, and 1000 is also the value of
	    /// PlatformEvents.OnDocumentComplete.
	    /// </summary>
	    public const int ConfigureCompleteInt = 1000;
        public const int ConfigureErrorInt = 1001;
        /// <summary>
        /// Ids 101 through 106 form one consecutive run across this and the Custom Event region, so
        /// the next unused value in it is 107.
        /// </summary>
        public const int ChameleonBinaryUpdateEventId = 101;
        public const int ChameleonCEIPChangedEventId = 102;
    	#endregion

        #region Custom Event
        public const int FirstContactCEIPChangedEventId = 103;
        public const int FirstContactProgressChangedEventId  = 104;
        public const int ShowBrowserBarEventId  = 105;
        public const int OnRewardsButtonDisabledEventID = 106;
        #endregion

        #region Feature Flag
        public const int FeatureCodeRequiredLength = 2;
        #endregion

        #region Daily Ping

        public const string DailyPingSubKey = "DailyPing";
        public const string FlyoutWidthKey = "FlyoutWidth";

        #endregion

        #region Feature Engagement

        /// <summary>
        /// Unlike the const fields, this is static readonly, so referencing assemblies read it at
        /// run time instead of copying the value in at compile time.
        /// </summary>
        public static readonly string FeatureEngagementStateSubKey = "FeatureEnagement";

        #endregion

        #region Internal constants

        /// <summary>
        /// The type and namespace here share one string, as do the browser-info pair below.
        /// </summary>
        internal const String LocalEventManagerType = "LOCALBRANCHEVENTMGR";
        internal const String LocalEventManagerNamespace = "LOCALBRANCHEVENTMGR";
        internal const String LocalWebBrowesrType = "WEBBROWSER";
        internal const String LocalWebBrowesrInfoType = "WEBBROWSER_INFO";
        internal const String LocalWebBrowesrInfoNamespace = "WEBBROWSER_INFO";

        #region Security Center
        internal const String NodeTypeSecurityCenterEvents = "SECURITYCENTER_EVENTS_NODE";
        internal const String NamespaceSecurityCenterEvents = "SECURITYCENTER_EVENTS";
        #endregion

        #endregion

        #region Resource Strings

        internal const string SharedRegistryTopLevelKey = "Shared";		
        /// <summary>
        /// The trailing backslash lets a name be appended directly, e.g. AppLocation + "X" gives
        /// "Applications\X".
        /// </summary>
        internal const String AppLocation = @"Applications\";

        #endregion
    }
}
