using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Threading;
using System.Windows.Browser;
using System.Windows.Threading;

namespace Microsoft.Msn.PlatformExtension
{
     /// <summary>
     ///This class is a wrapper over all the System Information stored in the Registry using the Native APIs.
     /// </summary>
    [ScriptableType]
    public sealed class SystemInformation : IDisposable
    {
        /// <summary>
        /// Carries one read across threads: the caller blocks on CompletedEvent until the UI-thread
        /// handler has filled Value.
        /// </summary>
        private class ProcessingReadState
        {
            private string propName;
            private object value;
            private ManualResetEvent completedEvent;

            public ProcessingReadState(string propName)
            {
                this.propName = propName;
                completedEvent = new ManualResetEvent(false);
            }

            public string PropName
            {
                get { return propName; }
            }

            public ManualResetEvent CompletedEvent
            {
                get { return completedEvent; }
            }

            public object Value
            {
                get { return value; }
                set { this.value = value; }
            }
        }

        # region Private variables

        /// <summary>
        /// With these constants a wheel notch that scrolls 3 lines gives -3 * 30 / 120 = -0.75, the
        /// fallback returned by GetMouseWheelScrollMultiple.
        /// </summary>
        const double MouseScrollPixelsPerLine = 30.0;
        const double MouseScrollLinesPerPage = 100.0;
        const double WheelDelta = 120;

        const string FirstRun = "FirstRun";
        const string WriteString = "Write";
        const string ReadString = "Read";
        const string ReadStringSpecial = "read";
        const string RemoveString = "remove";
        const string SysInfo = "SystemInformation";
        const string PRCode = "ProductCode";
        static string formCodeBase;

        /// <summary>
        /// Both script objects are non-null once either constructor returns, so the properties
        /// below never check them.
        /// </summary>
        private ScriptObject sysInfoPropBag = null;
        private ScriptObject nativeuserSysInfoRegStore = null;
        /// <summary>
        /// Stays empty for the "AppManager" and "FirstRun" components, so their app-isolated reads
        /// and writes use the bare property name.
        /// </summary>
        private string rootPath = string.Empty;
        private double? mouseWheelDelta = null;
        private Dispatcher dispatcher = null;
        # endregion

        /// <summary>
        /// Throws ObjectDisposedException through the chained constructor if the native host or
        /// custom bridge is unavailable.
        /// </summary>
        public SystemInformation(Guid componentId) : this(PlatformApplicationBase.NativeHost.Platform, PlatformApplicationBase.CustomBridge)
        {
            ClientData component = PlatformApplicationBase.Current.GetComponentData(componentId);

            //AppName names created during install do not fit into this rule
            if ((component.Name != "AppManager") && (component.Name != FirstRun))
            {
                rootPath = component.Path;
            }
        } 

        /// <summary>
        /// interface to get the platform property bag object from Native code.
        /// </summary>
        /// <param name="platform">reference to the platform class</param>
        /// <param name="customBridge">reference to the customBridge class</param>
        internal SystemInformation(ScriptObject platform, ScriptObject customBridge)
        {
            if (platform != null && customBridge != null)
            {
                // Both objects must be obtained before the null check below; the dispatcher is
                // only captured when the host objects exist.
                sysInfoPropBag = (ScriptObject)platform.Invoke("GetSystemInformation");
                nativeuserSysInfoRegStore = (ScriptObject)customBridge.Invoke("GetUserSysInfoRegStore");
                dispatcher = PlatformApplicationBase.Current.RootVisual.Dispatcher;
            }

            //avoiding if property access in the properties defined below by examining it in the constructor
            if (sysInfoPropBag == null || nativeuserSysInfoRegStore == null)
            {
                // Throwing here lets every property skip null checks on the two script objects.
                throw new ObjectDisposedException("this.propBagOnRegKeySDK");
            }
        }

        #region Public static properties
        /// <summary>
        /// Returns 0 when no native app is present; -1 from the host stands for page scrolling.
        /// </summary>
        public static double GetScrollLines
        {
            get
            {
                double mouseScrollLines = 0.0;
                ScriptObject nativeApp = PlatformApplicationBase.NativeApp;
                if (nativeApp != null)
                {
                    // The bridge returns the number as a double, so this cast fails if the host
                    // hands back another type.
                    mouseScrollLines = (double)nativeApp.Invoke("GetScrollLines");
                }
                return mouseScrollLines;
            }
        }

        public static string FormCodeBase
        {
            get
            {
                //SearchBoxFormCode was used to set FormCodeBase previously anywhere across toolbar
                //If we get FormCodeBase and its value is null, it indicates that SearchBoxFormCode has not been changed anywhere so far.
                //Hence we use SearchBoxFormCode having OIT formcode and send first 4 chars as FROMCODE
                //This is to avoid any code change for other Form code properties anywhere across toolbar
                if (string.IsNullOrEmpty(formCodeBase) && SearchBoxFormCode != null && SearchBoxFormCode.Length >= 4)
                {
                    return SearchBoxFormCode.Substring(0,4);
                }
                else
                {
                    return formCodeBase;
                }
            }

            set
            {
                formCodeBase = value;
            }
        }

        public static string PartnerCode { get; set; }

        public static string SearchBoxFormCode { get; set; }
        
        public static string SearchGhostFormCode { get; set; }

        public static string CashbackFormCode { get; set; } 

        public static string DefaultManagerFormCode { get; set; }

        public static string SearchHistoryFormCode { get; set; }

        public static string SearchSuggestionsFormCode {get; set;}

        public static string OCID { get; set; }
        #endregion

        #region Public properties


        /// <summary>
        /// Retrieves the Horizontal DPI of the screen
        /// </summary>
        public double DpiX
        {
            get
            {
                // The read goes straight to the property bag on the calling thread, not through
                // the UI-thread dispatch used by ReadValue.
                return (double)sysInfoPropBag.Invoke(ReadStringSpecial, "DPIX");
            }
        }

        /// <summary>
        /// Retrieves the Vertical DPI of the screen
        /// </summary>
        public double DpiY
        {
            get
            {
                return (double)sysInfoPropBag.Invoke(ReadStringSpecial, "DPIY");
            }
        }

        /// <summary>
        /// Return whether this system is 64 bit OS 
        /// </summary>
        public bool Is64BitOS
        {
            get
            {
                return (bool)sysInfoPropBag.Invoke(ReadStringSpecial, "IsOS64Bit");
            }
        }

        /// <summary>
        /// Return FireFox browser version.
        /// </summary>
        public string FireFoxVersion
        {
            get
            {
                return (string)sysInfoPropBag.Invoke(ReadStringSpecial, "FireFoxVersion");
            }
        }

        ///<summary>
        ///Returns the Platform version. This is available from the platform.dll. In our case thePlatform.dll will be a proxy for toolbar.dll.
        ///</summary>
        public string PlatformVersion
        {
            get
            {
                return (string)sysInfoPropBag.Invoke(ReadStringSpecial, "PlatformVersion");
            }
        }

        ///<summary>
        ///Returns the IEVersion of the installed IE
        ///</summary>
        public string IEVersion
        {
            get
            {
                return (string)sysInfoPropBag.Invoke(ReadStringSpecial, "IEVersion");
            }
        }

        ///<summary>
        ///Returns the OSVersion of the system
        ///</summary>
        public string OSVersion
        {
            get
            {
                return (string)sysInfoPropBag.Invoke(ReadStringSpecial, "OSVersion");
            }
        }
        ///<summary>
        ///Returns the UAC.
        ///</summary>
        public string UAC
        {
            get
            {
                // If UAC property not set read install GUID if it's not then install should fail.
                string uac = (string)sysInfoPropBag.Invoke(ReadStringSpecial, "InstallGUID");
                if (String.IsNullOrEmpty(uac))
                {
                    uac = (string)sysInfoPropBag.Invoke(ReadStringSpecial, "UAC");
                }

                // Ensure UAC property is validate GUID if not return null, so that install fails.
                try
                {
                    new Guid(uac);
                }
                catch (FormatException)
                {
                    uac = null;
                }
                catch (ArgumentNullException)
                {
                    uac = null;
                }
                catch (OverflowException)
                {
                    uac = null;
                }

                // check for { } in the UAC and remove it
                if ((!String.IsNullOrEmpty(uac)) && uac.StartsWith("{", StringComparison.OrdinalIgnoreCase) && uac.EndsWith("}", StringComparison.OrdinalIgnoreCase))
                {
                    uac = uac.Remove(0, 1);
                    uac = uac.Remove(uac.Length - 1, 1);
                }

                return uac;
            }
        }

        ///<summary>
        /// Returns the Silverlight version loaded in the browser.
        ///</summary>
        public string SLVersion
        {
            get
            {
                return (string)sysInfoPropBag.Invoke(ReadStringSpecial, "SLVersion");
            }
        }

        /// <summary>
        ///This property represents if the EULA has been agreed to or not
        /// </summary>
        public long EULA
        {
            get
            {
                // Returns 0 when the value is absent in both stores.
                return ReadDWord("EULA");
            }
        }

        /// <summary>
        ///This property gets a string containing all the locale in the system
        /// </summary>
        public string Locale
        {
            get
            {
                string locale = Read("Locale");
                if (!String.IsNullOrEmpty(locale))
                {
                    // Lowercased with the invariant culture so comparisons do not depend on the
                    // user's locale.
                    locale = locale.ToLower(CultureInfo.InvariantCulture);
                }
                return locale;
            }
        }

        /// <summary>
        ///This property represents the brand as set in the app catalog.
        /// </summary>
        public string Brand
        {
            get
            {
                return Read("Brand");
            }
        }

        /// <summary>
        ///This property returns the information about the appID and ContentID
        /// </summary>
        public string DistribConfig
        {
            get
            {
                // Scoped under rootPath, unlike Brand and Distributor, which use the global
                // lookup.
                return ReadAppIsolated("DistribConfig");
            }
        }

        /// <summary>
        /// Returns the name of the installer service, that should be largely reflective of the partner to which the toolbar 
        /// was shipped to. 
        /// </summary>
        public string InstallerService
        {
            get
            {
                return (string)sysInfoPropBag.Invoke(ReadStringSpecial, "InstallerService");
            }
        }

        /// <summary>
        ///This property the gets the name of the INSTANCE REGISTRY KEY
        /// </summary>
        public string InstanceConfig
        {
            get
            {
                // Read directly from the user store with no rootPath prefix and no UI-thread
                // dispatch.
                return (string)nativeuserSysInfoRegStore.Invoke(ReadString, "InstanceXML");
            }
        }

        /// <summary>
        ///This property gets the distributor name 
        /// </summary>
        public string Distributor
        {
            get
            {
                return Read("Distributor");
            }
        }

        /// <summary>
        ///This property gets the mouse wheel scroll multiple value 
        /// </summary>
        public double GetMouseWheelScrollMultiple
        {
            get
            {
                // Computed once per instance; later changes to the system scroll setting are not
                // picked up.
                if (!mouseWheelDelta.HasValue)
                {
                    // Read the current mouse scroll pages. If that's the "1 page" case then use the
                    // "MouseScrollLinesPerPage" constant. Then convert into the mouse scroll multiple
                    // by treating each line scrolled the same as 30 pixels dragged and then dividing
                    // that value by the "wheel delta" - which is the minimimum detection for a wheel-
                    // scroll event.
                    double mouseScrollLines = GetScrollLines;
                    // -1 means "one page per notch", which is treated as 100 lines: -100 * 30 /
                    // 120 = -25.
                    if (mouseScrollLines == -1) // WHEEL_PAGESCROLL
                    {
                        mouseScrollLines = MouseScrollLinesPerPage;
                    }
                    // The negative scroll must be taken into account.
                    mouseWheelDelta = -mouseScrollLines * MouseScrollPixelsPerLine / WheelDelta;
                }
                return mouseWheelDelta ?? -0.75;
            }
        }

        /// <summary>
        /// Write-only; changing it redirects all later app-isolated reads and writes.
        /// </summary>
        internal string RootPath
        {
            set { rootPath = value; }
        }
        #endregion

        #region remove

        /// <summary>
        /// Removes a value from both AppRoot and generic locations
        /// </summary>
        /// <param name="propName">The propname to remove</param>
        public void Remove(string propName)
        {
            // Removal goes only through the property bag, not the user registry store.
            sysInfoPropBag.Invoke(RemoveString, propName);
        }

        #endregion

        #region Read prop value

        /// <summary>
        /// Reads out a value appID/generic propName from the registry, but will always return a string.
        /// </summary>
        /// <param name="propName">App ID/registry value name</param>
        /// <returns>String representation of value</returns>
        public string Read(string propName)
        {
            // Checks the user store first, then falls back to the property bag.
            object val = ReadValue(propName);

            if (val != null)
            {
                return val.ToString();
            }

            return null;
        }

        /// <summary>
        /// Reads out a DWORD value
        /// </summary>
        /// <param name="propName">Property name</param>
        /// <returns>the value, else 0</returns>
        public long ReadDWord(string propName)
        {
            long retVal = 0;

            object val = ReadValue(propName);

            if (val != null)
            {
                // Values cross the bridge as doubles, so unboxing must go through double first;
                // fractions are truncated.
                retVal = (long)(double)val;
            }

            return retVal;
        }

        /// <summary>
        /// Reads out an app isolated string value
        /// </summary>
        /// <param name="propName">Property name</param>
        /// <returns>the string, else null</returns>
        public string ReadAppIsolated(string propName)
        {
            ProcessingReadState readState = new ProcessingReadState(propName);

            // Make sure we always execute on the UI thread to avoid cross-apartment calls
            // This happens when the COM marshaller has to run a finalizer but the GC happens on a thread without
            // a proper apartment state, such as the media thread
            if (!dispatcher.CheckAccess())
            {
                dispatcher.BeginInvoke(new Action<ProcessingReadState>(ProcessReadAppIsolated), readState);

                // Wait for the async call to finish executing before returning
                readState.CompletedEvent.WaitOne();
            }
            else
            {
                ProcessReadAppIsolated(readState);
            }

            return readState.Value as string;
        }

        /// <summary>
        /// Reads out a DWORD value
        /// </summary>
        /// <param name="propName">Property name</param>
        /// <returns>the value, else null</returns>
        public long? ReadDwordAppIsolated(string propName)
        {
            long? retVal = null;

            ProcessingReadState readState = new ProcessingReadState(propName);

            // Make sure we always execute on the UI thread to avoid cross-apartment calls
            // This happens when the COM marshaller has to run a finalizer but the GC happens on a thread without
            // a proper apartment state, such as the media thread
            if (!dispatcher.CheckAccess())
            {
                dispatcher.BeginInvoke(new Action<ProcessingReadState>(ProcessReadAppIsolated), readState);

                // Wait for the async call to finish executing before returning
                readState.CompletedEvent.WaitOne();
            }
            else
            {
                ProcessReadAppIsolated(readState);
            }

            if (readState.Value != null)
            {
                // Converts with the invariant culture; a non-numeric string throws FormatException
                // here.
                retVal = Convert.ToInt64(readState.Value, CultureInfo.InvariantCulture);
            }

            return retVal;
        }

        /// <summary>
        /// Reads out a MULTI_STR RegValue as a List
        /// </summary>
        /// <param name="propName">Property name</param>
        /// <returns>the list of strings, else null</returns>
        public List<string> ReadMultiStringAppIsolated(string propName)
        {
            List<string> retValue = null;

            ProcessingReadState readState = new ProcessingReadState(propName);

            // Make sure we always execute on the UI thread to avoid cross-apartment calls
            // This happens when the COM marshaller has to run a finalizer but the GC happens on a thread without
            // a proper apartment state, such as the media thread
            if (!dispatcher.CheckAccess())
            {
                dispatcher.BeginInvoke(new Action<ProcessingReadState>(ProcessReadAppIsolated), readState);

                // Wait for the async call to finish executing before returning
                readState.CompletedEvent.WaitOne();
            }
            else
            {
                ProcessReadAppIsolated(readState);
            }

            // A multi-string value arrives as one string with newline separators; empty entries
            // are dropped, and an empty or missing value gives null, not an empty list.
            string valueAllStrings = readState.Value as string;

            // Split out full multi-string value into individual string array
            if (!string.IsNullOrEmpty(valueAllStrings))
            {
                string[] valueSplitOut = valueAllStrings.Split(new char[] { '\n' }, StringSplitOptions.RemoveEmptyEntries);

                retValue = new List<string>(valueSplitOut);
            }

            return retValue;
        }

        /// <summary>
        /// Writes an app isolated value
        /// </summary>
        /// <param name="propName">PropName</param>
        /// <param name="propValue">PropVal</param>
        public void WriteAppIsolated(string propName, string propValue)
        {
            // The key is rootPath concatenated with no separator, so rootPath must carry its own
            // trailing delimiter if one is needed.
            nativeuserSysInfoRegStore.Invoke(WriteString, rootPath + propName, propValue);
        }

        /// <summary>
        /// Writes an app isolated value
        /// </summary>
        /// <param name="propName">PropName</param>
        /// <param name="propValue">PropVal</param>
        public void WriteAppIsolated(string propName, long propValue)
        {
            nativeuserSysInfoRegStore.Invoke(WriteString, rootPath + propName, propValue);
        }

        #endregion

        #region IDisposable Members

        /// <summary>
        ///This method is used suppress the finalize on the object. 
        /// </summary>
        public void Dispose()
        {
            // Only suppresses finalization; the script objects are not released here.
            GC.SuppressFinalize(this);
        }

        #endregion

        /// <summary>
        /// Reads the property
        /// </summary>
        /// <param name="propName">App Isolated property name</param>
        /// <returns>the value, else null</returns>
        private object ReadValue(string propName)
        {
            // Reading a value is processed on the foreground dispatcher (UI Thread) due to the
            // potential for reading dependency properties on a cross domain COM object due to
            // "Calls out of process to dependency object where the owner is in a different
            // domain." This was causing application hangs when the update process is taking
            // place at the same time as this call. This scenario cannot be encapsulated within
            // a semaphor because there is no guarantee that the UI Thread call will actually
            // happen when outside code finalizes COM objects that owns the dependency property

            ProcessingReadState readState = new ProcessingReadState(propName);

            // Make sure we always execute on the UI thread to avoid cross-apartment calls
            // This happens when the COM marshaller has to run a finalizer but the GC happens on a thread without
            // a proper apartment state, such as the media thread
            if (!dispatcher.CheckAccess())
            {
                dispatcher.BeginInvoke(new Action<ProcessingReadState>(ProcessRead), readState);

                // Wait for the async call to finish executing before returning
                readState.CompletedEvent.WaitOne();
            }
            else
            {
                ProcessRead(readState);
            }

            // Null when neither store holds the property.
            return readState.Value;
        }

        /// <summary>
        /// Process the read state delegate
        /// </summary>
        private void ProcessRead(ProcessingReadState readState)
        {
            if (readState == null)
            {
                throw new ArgumentNullException("readState");
            }

            try
            {
                // The user store wins; the property bag is consulted only when this returns null.
                readState.Value = nativeuserSysInfoRegStore.Invoke(ReadString, readState.PropName);
                if (readState.Value == null)
                {
                    readState.Value = sysInfoPropBag.Invoke(ReadStringSpecial, readState.PropName);
                }
            }
            finally
            {
                // Signal the wait handle that this call has completed
                readState.CompletedEvent.Set();
            }
        }

        /// <summary>
        /// Process the read state delegate
        /// </summary>
        private void ProcessReadAppIsolated(ProcessingReadState readState)
        {
            if (readState == null)
            {
                throw new ArgumentNullException("readState");
            }

            try
            {
                // Unlike ProcessRead, there is no fallback to the property bag.
                readState.Value = nativeuserSysInfoRegStore.Invoke(ReadString, rootPath + readState.PropName);
            }
            finally
            {
                // Signal the wait handle that this call has completed
                readState.CompletedEvent.Set();
            }
        }
    }
}
