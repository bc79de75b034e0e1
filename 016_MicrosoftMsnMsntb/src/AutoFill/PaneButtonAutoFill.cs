namespace Microsoft.Msn.Msntb.AutoFill
{
    using System;
    using System.Collections.Generic;
    using System.Diagnostics.CodeAnalysis;
    using System.Globalization;
    using System.Linq;
    using System.Text;
    using System.Windows;
    using System.Windows.Controls;
    using System.Xml;
    using System.Xml.Linq;
    using Microsoft.Msn.PlatformExtension;
    using Microsoft.Msn.Toolbar.Common.ToolbarControls;
    using Microsoft.Msn.Msntb.ObsidianCommon;

    /// <summary>
    /// PaneButton class for AutoFill.
    /// </summary>
    internal class PaneButtonAutoFill : PaneButtonStandardGleam, IDisposable
    {
        #region Member Declarations
        /// <summary>
        /// ActiveSessionId - The id of the active session.
        /// </summary>
        private long activeSessionId;

        /// <summary>
        /// Used to indicate logging form navigation.
        /// </summary>
        private bool logNavigation = true;

        /// <summary>
        /// To store the detected fields for each page
        /// </summary>
        private Dictionary<long, FormFields> formDetectedMap = new Dictionary<long, FormFields>();

        /// <summary>
        /// To track if called on current page
        /// </summary>
        private Dictionary<long, bool> canFillFormMap = new Dictionary<long, bool>();

        #region Autofill Button Enablement for Dynamic Enable/disable
        /// <summary>
        /// Track the ButtonID of Autofill button.
        /// </summary>
        private string buttonID = string.Empty;

        /// <summary>
        /// Track whether the Autofill button is enabled or not.
        /// </summary>
        private bool isAutofillButtonEnabled = true;
        #endregion Autofill Button Enablement for Dynamic Enable/disable

        #endregion Member Declarations

        /// <summary>
        /// Initializes a new instance of the PaneButtonAutoFill class.
        /// </summary>
        /// <param name="buttonData">Button constructor data.</param>
        internal PaneButtonAutoFill(ButtonData buttonData)
            : base(buttonData, 78.0)
        {
            // Only the toolbar instance hooks browser and state events and reports exposure. The
            // overflow instance only copies the tooltip pushed through ButtonData.StateUpdated.
            if (buttonData.Container == ButtonData.ButtonContainer.Toolbar)
            {
                // Register Platform.StateManager.LoadState and Platform.StateManager.SaveSession events
                PlatformApplicationBase.StateManager.LoadState += this.StateManager_LoadState;

                // There may be no active session or browser yet. Browser handlers are then
                // attached later by StateManager_LoadState on a NewHwnd load.
                if (PlatformApplicationBase.StateManager.ActiveSession != null && PlatformApplicationBase.StateManager.ActiveSession.Browser != null)
                {
                    PlatformApplicationBase.StateManager.ActiveSession.Browser.FormsDetected += this.Browser_FormsDetected;
                    PlatformApplicationBase.StateManager.ActiveSession.Browser.FormDataPost += this.Browser_FormDataPost;
                    PlatformApplicationBase.StateManager.ActiveSession.Browser.BeforeNavigate += this.Browser_BeforeNavigate;
                    PlatformApplicationBase.StateManager.ActiveSession.Browser.FormsAutoPopulate += this.Browser_FormsAutoPopulate;

                    // activeSessionId is the key for both formDetectedMap and canFillFormMap, so
                    // every lookup below refers to the session captured here or in
                    // StateManager_LoadState.
                    this.activeSessionId = PlatformApplicationBase.StateManager.ActiveSession.SessionId;
                }

                PlatformApplicationBase.StateManager.SaveState += this.StateManager_SaveSession;
                ToolbarEvents.Instance.ButtonCustomizationComplete += this.EnableDisableAutofillBHO;

                // Exposure is reported only when no profile has been saved; an existing profile
                // skips the report.
                ProfileManager profileManager = new ProfileManager();
                string profile = profileManager.LoadLastProfile();
                if (string.IsNullOrEmpty(profile))
                {
                    Logging.ReportEngagementLevel(buttonData.Config.ButtonCode, EngagementLevel.Exposed);
                }
            }
            else if (buttonData.Container == ButtonData.ButtonContainer.Overflow)
            {
                ButtonData.StateUpdated += this.UpdateState;
            }

            // Runs for both containers so a tooltip is set before any page event arrives.
            this.UpdateTooltip();

            ToolbarEvents.Instance.AutoFillProfileDataUpdated += this.AutoFillProfileDataUpdated;

            // Setup for AutoFill Button Enablement.
            this.buttonID = buttonData.Config.Id;
            // Cached so EnableDisableAutofillBHO writes the registry only when the enabled state
            // actually changes.
            this.isAutofillButtonEnabled = ObsidianUtils.IsButtonEnabled(this.buttonID, App.Storage);
        }

        /// <summary>
        /// Clean-up.
        /// </summary>
        public override void Dispose()
        {
            // Only the active session's browser is unhooked here; handlers on other session
            // browsers are removed only by StateManager_SaveSession.
            if (PlatformApplicationBase.StateManager.ActiveSession != null && PlatformApplicationBase.StateManager.ActiveSession.Browser != null)
            {
                PlatformApplicationBase.StateManager.ActiveSession.Browser.FormsDetected -= this.Browser_FormsDetected;
                PlatformApplicationBase.StateManager.ActiveSession.Browser.FormDataPost -= this.Browser_FormDataPost;
                PlatformApplicationBase.StateManager.ActiveSession.Browser.BeforeNavigate -= this.Browser_BeforeNavigate;
                PlatformApplicationBase.StateManager.ActiveSession.Browser.FormsAutoPopulate -= this.Browser_FormsAutoPopulate;
            }

            // Removing a handler that was never added has no effect, so these lines also hold for
            // the overflow instance.
            PlatformApplicationBase.StateManager.LoadState -= this.StateManager_LoadState;
            PlatformApplicationBase.StateManager.SaveState -= this.StateManager_SaveSession;
            ToolbarEvents.Instance.ButtonCustomizationComplete -= this.EnableDisableAutofillBHO;
            ToolbarEvents.Instance.AutoFillProfileDataUpdated -= this.AutoFillProfileDataUpdated;
            base.Dispose();
        }

        /// <summary>
        /// Invoked when AutoFill button is clicked
        /// </summary>
        /// <param name="sender">Sender object</param>
        /// <param name="e">Arguments for the event</param>
        internal override void Button_Click(object sender, RoutedEventArgs e)
        {
            Tracing.Instance.LogTrace("TraceInfo", "AutoFill", "Button clicked");
            // While this is false, the next ValidateFormData call skips LogFormData once and then
            // resets it to true.
            this.logNavigation = false;
            Microsoft.Msn.Msntb.FlyoutMgr.Close();
            this.Autofill(true);
        }

        /// <summary>
        /// Fill web form fields.
        /// </summary>
        /// <remarks>
        /// If the profileID does not exist we direct the user to the
        /// Settings flyout, else we fill in the form fields on the web page.
        /// </remarks>
        /// <param name="logClick">Indicates if click has to be logged</param>
        private void Autofill(bool logClick)
        {
            FormFields fields = null;
            ProfileManager manager = new ProfileManager();
            string profile = manager.LoadLastProfile();
            // Both presence and validity of the profile matter; an empty or invalid profile sends
            // the user to Settings below.
            bool isValid = manager.IsProfileValid(profile);

            // Get fields identified on the page
            if (this.formDetectedMap.ContainsKey(this.activeSessionId))
            {
                // The entry can exist but be empty after Browser_BeforeNavigate cleared it, which
                // is why HasFields is also checked.
                fields = this.formDetectedMap[this.activeSessionId];
            }

            if (fields != null && fields.HasFields && !string.IsNullOrEmpty(profile) && isValid != false)
            {
                // Obtain the current browser session
                if (PlatformApplicationBase.StateManager.ActiveSession != null && PlatformApplicationBase.StateManager.ActiveSession.Browser != null)
                {
                    // The same XML goes to LogButtonClick so the filled field types can be logged.
                    string autofillXml = FormFields.ConstructAutoFillXml(fields);
                    PlatformApplicationBase.StateManager.ActiveSession.Browser.AutoFill(autofillXml);

                    if (logClick)
                    {
                        this.LogButtonClick(manager, autofillXml);
                    }
                }
            }
            else
            {
                // Without a valid profile the user is sent to the Settings flyout to enter the information.
                if (string.IsNullOrEmpty(profile) || !isValid)
                {
                    // Logged and flushed before the flyout opens, and the method returns without
                    // sending anything to the browser.
                    Logging.Current.SeaportAppend("bt", this.ButtonData.Config.ButtonCode, App.ResourceMgr, App.AppVersion);
                    Logging.Current.SeaportAppend("pm", "1", App.ResourceMgr, App.AppVersion);
                    Logging.Current.SeaportFlush();

                    // Open Settings flyout
                    PlatformApplicationBase.Current.OpenSettingsFlyout();
                    return;
                }
                else
                {
                    // A valid profile but no usable fields on the page: the browser still gets the
                    // "NoIdentifiers" request.
                    this.UpdateTooltip();
                    string autofillXml = "NoIdentifiers";
                    PlatformApplicationBase.StateManager.ActiveSession.Browser.AutoFill(autofillXml);
                    if (logClick)
                    {
                        // An empty string makes LogTraceFieldsFilled return empty, so no "el"
                        // entry is written.
                        this.LogButtonClick(manager, string.Empty);
                    }
                }
            }
        }

        /// <summary>
        /// LogButtonClick method Log seaport events
        /// </summary>
        /// <param name="profileManager">ProfileManager instance</param>
        /// <param name="autofillXml">Autofill Xml</param>
        private void LogButtonClick(ProfileManager profileManager, string autofillXml)
        {
            Logging.Current.SeaportAppend("bt", this.ButtonData.Config.ButtonCode, App.ResourceMgr, App.AppVersion);

            Uri uri = null;
            // The host is logged as "td" only for an absolute URL; otherwise it is left out and
            // logging continues.
            if (Uri.TryCreate(PlatformApplicationBase.StateManager.ActiveSession.Browser.GetUrl(), UriKind.Absolute, out uri))
            {
                Logging.Current.SeaportAppend("td", uri.Host, App.ResourceMgr, App.AppVersion);
                Tracing.Instance.LogTrace("TraceInfo", "AutoFill", "Top level domain = " + uri.Host);
            }

            // Distinct types of fields that have a value, comma separated, for example
            // "FirstName,City".
            string fieldsFilled = LogTraceFieldsFilled(autofillXml);
            if (!string.IsNullOrEmpty(fieldsFilled.ToString()))
            {
                Logging.Current.SeaportAppend("el", fieldsFilled.ToString(), App.ResourceMgr, App.AppVersion);
            }

            Logging.Current.SeaportAppend("pr", profileManager.CountProfileItems().ToString(CultureInfo.InvariantCulture), App.ResourceMgr, App.AppVersion);
            Logging.Current.SeaportFlush();

            // A missing counter counts as 0. The 10th click stores 10 and reports Engaged, and
            // every later click reports it again because the test is >= 10.
            int clicks = App.Storage.GetIntValue("ProfileInfo", "clicks", true) ?? 0;
            clicks++;
            if (clicks >= 10)
            {
                // Report engagementLevel for AutoFill
                Logging.ReportEngagementLevel(this.ButtonData.Config.ButtonCode, EngagementLevel.Engaged);
            }

            // Saved after the check, so the stored count includes this click.
            App.Storage.SetIntValue("ProfileInfo", "clicks", clicks, true);
        }

        /// <summary>
        /// Validates if the profile data is valid
        /// </summary>
        /// <param name="fieldList">Fields information</param>
        /// <returns>True if valid, false otherwise</returns>
        [System.Diagnostics.CodeAnalysis.SuppressMessage("Microsoft.Maintainability", "CA1502:AvoidExcessiveComplexity", Justification = "Switch statement required for validation")]
        private static bool ValidateFormWithProfileData(FormFields fieldList)
        {
            // Returns true as soon as one page field maps to a non-empty profile value. Types not
            // listed in the switch never count.
            bool isFieldProperlyMapped = false;
            ProfileManager manager = new ProfileManager();
            string profile = manager.LoadLastProfile();

            // Without a saved profile no field can map.
            if (string.IsNullOrEmpty(profile))
            {
                return false;
            }

            string fieldValue;
            foreach (FieldInfo field in fieldList)
            {
                fieldValue = string.Empty;
                switch (field.Field)
                {
                    // Composite types join their parts with no separator and only emptiness is
                    // tested, so a FullName counts even when just the last name is saved.
                    case FieldType.FullName:
                        fieldValue = manager.GetValue(profile, FieldType.FirstName.ToString());
                        fieldValue += manager.GetValue(profile, FieldType.LastName.ToString());
                        break;
                    case FieldType.FirstName:
                        fieldValue = manager.GetValue(profile, FieldType.FirstName.ToString());
                        break;
                    case FieldType.LastName:
                        fieldValue = manager.GetValue(profile, FieldType.LastName.ToString());
                        break;
                    case FieldType.Address1:
                        fieldValue = manager.GetValue(profile, FieldType.Address1.ToString());
                        break;
                    case FieldType.Address2:
                        fieldValue = manager.GetValue(profile, FieldType.Address2.ToString());
                        break;
                    case FieldType.City:
                        fieldValue = manager.GetValue(profile, FieldType.City.ToString());
                        break;
                    case FieldType.StateRegion:
                        fieldValue = manager.GetValue(profile, FieldType.StateRegion.ToString());
                        break;
                    case FieldType.PostalCode:
                        fieldValue = manager.GetValue(profile, FieldType.PostalCode.ToString());
                        break;
                    case FieldType.CityAndState:
                        fieldValue = manager.GetValue(profile, FieldType.City.ToString());
                        fieldValue += manager.GetValue(profile, FieldType.StateRegion.ToString());
                        break;
                    case FieldType.EmailAddress:
                        fieldValue = manager.GetValue(profile, FieldType.EmailAddress.ToString());
                        break;
                    // Phones are stored as three parts; a two-part field's second half takes
                    // stored parts 2 and 3 together.
                    case FieldType.HomePhone:
                        fieldValue = manager.GetValue(profile, FieldType.HomePhone1_3.ToString());
                        fieldValue += manager.GetValue(profile, FieldType.HomePhone2_3.ToString());
                        fieldValue += manager.GetValue(profile, FieldType.HomePhone3_3.ToString());
                        break;
                    case FieldType.HomePhone1_2:
                        fieldValue = manager.GetValue(profile, FieldType.HomePhone1_3.ToString());
                        break;
                    case FieldType.HomePhone2_2:
                        fieldValue = manager.GetValue(profile, FieldType.HomePhone2_3.ToString());
                        fieldValue += manager.GetValue(profile, FieldType.HomePhone3_3.ToString());
                        break;
                    case FieldType.HomePhone1_3:
                        fieldValue = manager.GetValue(profile, FieldType.HomePhone1_3.ToString());
                        break;
                    case FieldType.HomePhone2_3:
                        fieldValue = manager.GetValue(profile, FieldType.HomePhone2_3.ToString());
                        break;
                    case FieldType.HomePhone3_3:
                        fieldValue = manager.GetValue(profile, FieldType.HomePhone3_3.ToString());
                        break;
                    default:
                        break;
                }

                // The first mapped field ends the scan.
                if (!string.IsNullOrEmpty(fieldValue))
                {
                    isFieldProperlyMapped = true;
                    break;
                }
            }

            return isFieldProperlyMapped;
        }

        /// <summary>
        /// AutoFillProfileDataUpdated method that is invoked when the user updates the profile and clicks on OK
        /// to save it.
        /// </summary>
        private void AutoFillProfileDataUpdated()
        {
            this.UpdateTooltip();
        }

        /// <summary>
        /// UpdateState method that updates the tooltip for AutoFill.
        /// </summary>
        private void UpdateState()
        {
            string tooltip;
            // If ButtonState is null or lacks the key, the tooltip keeps its current value.
            if (this.ButtonData.ButtonState != null && this.ButtonData.ButtonState.TryGetValue("AutofillOverflowTooltip", out tooltip))
            {
                this.Tooltip = tooltip;
            }
        }

        /// <summary>
        /// StateManager_LoadState method to perform action on LoadState event
        /// </summary>
        /// <param name="state">Session state </param>
        /// <param name="hint">Event hint</param>
        private void StateManager_LoadState(SessionState state, StateManager.LoadHint hint)
        {
            if (PlatformApplicationBase.StateManager.ActiveSession != null && PlatformApplicationBase.StateManager.ActiveSession.Browser != null)
            {
                // The canFillFormMap entry must be created here, because ValidateFormData and
                // Browser_BeforeNavigate only update existing entries and never add them.
                if (StateManager.LoadHint.NewHwnd == hint)
                {
                    PlatformApplicationBase.StateManager.ActiveSession.Browser.FormsDetected += this.Browser_FormsDetected;
                    PlatformApplicationBase.StateManager.ActiveSession.Browser.FormDataPost += this.Browser_FormDataPost;
                    PlatformApplicationBase.StateManager.ActiveSession.Browser.BeforeNavigate += this.Browser_BeforeNavigate;
                    PlatformApplicationBase.StateManager.ActiveSession.Browser.FormsAutoPopulate += this.Browser_FormsAutoPopulate;

                    this.activeSessionId = PlatformApplicationBase.StateManager.ActiveSession.SessionId;
                    this.canFillFormMap[this.activeSessionId] = false;
                }
                else if (StateManager.LoadHint.RefreshByReload == hint)
                {
                    this.activeSessionId = PlatformApplicationBase.StateManager.ActiveSession.SessionId;
                }

                // Sent on every load that has a browser, whatever the hint.
                string autofillXml = "NoAutoPopulate";
                PlatformApplicationBase.StateManager.ActiveSession.Browser.AutoFill(autofillXml);
                this.UpdateTooltip();
            }
        }

        /// <summary>
        /// StateManager_SaveSession method to perform action on SaveSession event
        /// </summary>
        /// <param name="state">session state </param>
        /// <param name="hint">Event hint</param>
        private void StateManager_SaveSession(SessionState state, StateManager.SaveHint hint)
        {
            // Only a NewHwnd save unhooks, matching the NewHwnd subscription in
            // StateManager_LoadState.
            if (StateManager.SaveHint.NewHwnd == hint)
            {
                if (state != null && state.Browser != null)
                {
                    state.Browser.FormsDetected -= this.Browser_FormsDetected;
                    state.Browser.FormDataPost -= this.Browser_FormDataPost;
                    state.Browser.BeforeNavigate -= this.Browser_BeforeNavigate;
                    state.Browser.FormsAutoPopulate -= this.Browser_FormsAutoPopulate;
                }
            }
        }

        /// <summary>
        /// Enables or disables the AutoFill BHO when the enabled state of the Autofill button changes
        /// </summary>
        private void EnableDisableAutofillBHO()
        {
            // Runs after every button customization; the registry and the update event are touched
            // only when the enabled state differs from the cached one.
            Registry obsidianRegistryEntries = PlatformApplicationBase.NativeHost.SharedRegistry;
            bool isButtonEnabled = ObsidianUtils.IsButtonEnabled(this.buttonID, App.Storage);
            if (this.isAutofillButtonEnabled != isButtonEnabled)
            {
                this.isAutofillButtonEnabled = isButtonEnabled;
                if (isButtonEnabled)
                {
                    obsidianRegistryEntries.SetDWORDValue(@"Obsidian\AutoFill", "Enabled", 1);
                }
                else
                {
                    obsidianRegistryEntries.SetDWORDValue(@"Obsidian\AutoFill", "Enabled", 0);
                }

                ToolbarEvents.Instance.FireAutoFillUpdate();
            }
        }

        /// <summary>
        /// Browser_BeforeNavigate method is executed before navigating to a page.
        /// </summary>
        /// <param name="url">Navigation URL</param>
        /// <param name="httpheaders">Request HTTP headers</param>
        /// <param name="refer">Header</param>
        /// <param name="postdata">Data being posted to the url</param>
        /// <param name="method">Request HTTP method</param>
        /// <param name="urldest">Final URL</param>
        private void Browser_BeforeNavigate(string url, string httpheaders, string refer, string postdata, string method, string urldest)
        {
            // The list is cleared in place and its entry stays in the map, so later lookups find
            // it with HasFields false.
            FormFields fields = null;
            bool isSessionIdPresent = this.formDetectedMap.TryGetValue(this.activeSessionId, out fields);
            if (isSessionIdPresent)
            {
                fields.Clear();
            }

            if (this.canFillFormMap.ContainsKey(this.activeSessionId))
            {
                this.canFillFormMap[this.activeSessionId] = false;
            }

            this.UpdateTooltip();
        }

        /// <summary>
        /// Browser_FormsDetected method is executed when a form is being detected.
        /// </summary>
        /// <param name="url">Form source URL</param>
        /// <param name="sessionId">Session Id</param>
        /// <param name="data">The top level document URL and all Form Credential data extracted from the page in a delimited fashion. Empty value (" ") if nothing found. URL;name:value:type;name:value:type;...</param>
        private void Browser_FormsDetected(string url, long sessionId, string data)
        {
            this.ValidateFormData(url, sessionId, data, true);
        }

        /// <summary>
        /// Browser_FormsAutoPopulate method is executed when manual form filling is being performed.
        /// </summary>
        /// <param name="url">Form source URL</param>
        /// <param name="sessionId">Session Id</param>
        /// <param name="data">The top level document URL and all Form Credential data extracted from the page in a delimited fashion. Empty value (" ") if nothing found. URL;name:value:type;name:value:type;...</param>
        private void Browser_FormsAutoPopulate(string url, long sessionId, string data)
        {
            this.ValidateFormData(url, sessionId, data, false);
            this.Autofill(false);
        }

        /// <summary>
        /// ValidateFormData method to parse and validate form fields against profile data
        /// </summary>
        /// <param name="url">Form source URL</param>
        /// <param name="sessionId">Session Id</param>
        /// <param name="data">The top level document URL and all Form Credential data extracted from the page in a delimited fashion. Empty value (" ") if nothing found. URL;name:value:type;name:value:type;...</param>
        /// <param name="logFormData">Flag to indicate logging the form data</param>
        private void ValidateFormData(string url, long sessionId, string data, bool logFormData)
        {
            ProfileManager manager = new ProfileManager();
            FormFields fieldList = null;
            // A single space means nothing was found: no map entry is made, the tooltip is not
            // refreshed, and fieldList stays null when passed to LogFormData.
            if (data != " ")
            {
                // Fields accumulate in one FormFields per session until Browser_BeforeNavigate
                // clears them.
                if (!this.formDetectedMap.TryGetValue(sessionId, out fieldList))
                {
                    fieldList = new FormFields();
                    this.formDetectedMap.Add(sessionId, fieldList);
                }

                if (FormFields.ParseFormData(data, fieldList))
                {
                    // With no saved profile at all, any parsed form still marks the page fillable.
                    if (ValidateFormWithProfileData(fieldList) || string.IsNullOrEmpty(manager.LoadLastProfile()))
                    {
                        // Keyed by activeSessionId, not by the sessionId argument, and only an
                        // existing entry is set.
                        if (this.canFillFormMap.ContainsKey(this.activeSessionId))
                        {
                            this.canFillFormMap[this.activeSessionId] = true;
                        }
                    }

                    Tracing.Instance.LogTrace("TraceInfo", "AutoFill", "Button state changed. Form detected");
                }

                this.UpdateTooltip();
            }

            // FormsAutoPopulate passes false, which also resets logNavigation to true.
            if (logFormData && this.logNavigation)
            {
                this.LogFormData(url, fieldList);
            }
            else
            {
                this.logNavigation = true;
            }
        }

        /// <summary>
        /// LogFormData method
        /// </summary>
        /// <param name="url">Form source URL</param>
        /// <param name="fieldList">FormFields instance</param>
        private void LogFormData(string url, FormFields fieldList)
        {
            try
            {
                bool isFormFillable = false;
                // A missing entry leaves isFormFillable false.
                this.canFillFormMap.TryGetValue(this.activeSessionId, out isFormFillable);

                Uri uri = null;
                if (Uri.TryCreate(url, UriKind.Absolute, out uri))
                {
                    ProfileManager manager = new ProfileManager();
                    string profile = manager.LoadLastProfile();
                    // Telemetry is sent only with a valid profile; the trace lines below are
                    // written regardless.
                    if (manager.IsProfileValid(profile))
                    {
                        Logging.Current.SeaportAppend("td", uri.Host, App.ResourceMgr, App.AppVersion);
                        Logging.Current.SeaportAppend("ff", isFormFillable ? "1" : "0", App.ResourceMgr, App.AppVersion);
                        Logging.Current.SeaportFlush();
                    }

                    Tracing.Instance.LogTrace("TraceInfo", "AutoFill", "Form detected: " + uri.OriginalString);
                    string autofillXml = FormFields.ConstructAutoFillXml(fieldList);
                    LogTraceFieldsDetected(autofillXml);
                }
            }
            catch (Exception ex)
            {
                // Any exception, including XML parse errors from the helpers, is traced here and
                // does not leave the browser event.
                Tracing.Instance.LogTrace("TraceInfo", "AutoFill", ex.Message);
            }
        }

        /// <summary>
        /// LogTraceFieldsDetected method used for logging
        /// </summary>
        /// <param name="autofillXml">Autofill Xml string</param>
        private static void LogTraceFieldsDetected(string autofillXml)
        {
            // Expects a FormFields root whose Field elements each carry a type attribute; a
            // missing root or attribute throws.
            if (!string.IsNullOrEmpty(autofillXml))
            {
                XDocument doc = XDocument.Parse(autofillXml);
                StringBuilder fields = new StringBuilder();
                bool isFirstItem = true;
                foreach (XElement field in doc.Element("FormFields").Elements("Field"))
                {
                    if (!isFirstItem)
                    {
                        fields.Append(',');
                    }

                    fields.Append(field.Attribute("type").Value);
                    isFirstItem = false;
                }

                Tracing.Instance.LogTrace("TraceInfo", "AutoFill", "Form fields detected: " + fields.ToString());
            }
        }

        /// <summary>
        /// LogTraceFieldsFilled method used for logging
        /// </summary>
        /// <param name="autofillXml">Autofill Xml string</param>
        /// <returns>returns Filled fields</returns>
        private static string LogTraceFieldsFilled(string autofillXml)
        {
            if (string.IsNullOrEmpty(autofillXml))
            {
                return string.Empty;
            }

            // Same XML shape plus a value attribute. No try block here, so a parse error
            // propagates out of LogButtonClick.
            XDocument doc = XDocument.Parse(autofillXml);
            StringBuilder fields = new StringBuilder();
            List<string> fieldList = new List<string>();
            string fieldType;
            bool isFirstItem = true;
            foreach (XElement field in doc.Element("FormFields").Elements("Field"))
            {
                // Example: FirstName "Ann", City "", FirstName "Ann", EmailAddress "a@b" gives
                // "FirstName,EmailAddress".
                if (!string.IsNullOrEmpty(field.Attribute("value").Value))
                {
                    fieldType = field.Attribute("type").Value;
                    if (!fieldList.Contains(fieldType))
                    {
                        if (!isFirstItem)
                        {
                            fields.Append(',');
                        }

                        fieldList.Add(fieldType);
                        fields.Append(fieldType);
                        isFirstItem = false;
                    }
                }
            }

            Tracing.Instance.LogTrace("TraceInfo", "AutoFill", "Form fields filled: " + fields.ToString());
            return fields.ToString();
        }

        /// <summary>
        /// Browser_FormDataPost method is executed when valid web form is being posted to the server.
        /// </summary>
        /// <param name="sessionId">Session Id</param>
        /// <param name="data">The top level document URL and all Form Credential data extracted from the page in a delimited fashion. Empty value (" ") if nothing found. URL;name:value:type;name:value:type;...</param>
        private void Browser_FormDataPost(long sessionId, string data)
        {
            FormFields fields = null;
            // Posted data merges into the same per-session list as detected forms, keyed by the
            // sessionId argument.
            if (!this.formDetectedMap.TryGetValue(sessionId, out fields))
            {
                fields = new FormFields();
                this.formDetectedMap.Add(sessionId, fields);
            }

            FormFields.ParsePostData(data, fields);
        }

        /// <summary>
        /// Updates the tooltip according to the current state.
        /// </summary>
        private void UpdateTooltip()
        {
            AppStrings appStrings = AppStrings.Instance;
            ProfileManager manager = new ProfileManager();
            // Order matters: no profile, then a page already marked fillable, then re-validation
            // of stored fields; the first match wins.
            if (string.IsNullOrEmpty(manager.LoadLastProfile()))
            {
                this.Tooltip = appStrings.GetString("AutofillTooltipNoProfile");
                return;
            }

            bool isCodePath = false;
            if (this.canFillFormMap.TryGetValue(this.activeSessionId, out isCodePath) && isCodePath == true)
            {
                this.Tooltip = appStrings.GetString("AutofillTooltipFormFill");
                return;
            }

            FormFields fields = null;
            bool isSessionIdPresent = this.formDetectedMap.TryGetValue(this.activeSessionId, out fields);
            // After Browser_BeforeNavigate clears the list, HasFields is false and the no-form
            // tooltip is shown.
            if (isSessionIdPresent && fields.HasFields && ValidateFormWithProfileData(fields))
            {
                this.Tooltip = appStrings.GetString("AutofillTooltipFormFill");
            }
            else
            {
                this.Tooltip = appStrings.GetString("AutofillTooltipNoForm");
            }
        }
    }
}
