namespace Microsoft.Msn.PlatformExtension {
    using System;
    using System.Windows.Browser;

    /// <summary>
    /// Wraps the host's logging node; every logging call is a silent no-op returning false when the
    /// node was not found.
    /// </summary>
    public class SeaPortLogger : IDisposable {
        public const string SeaPortStreamSeparator = "|";

        // Constants
        private const string NodeTypeSeaPortLogger      = "SEAPORT_LOGGER";
        private const string NamespaceSeaPortLogger     = "SEAPORT_LOGGER";

        private ScriptObject seaPortLogger;
        private bool loggerAvailable;

        public SeaPortLogger() {
            this.Initialize();
        }

        public bool LoggerAvailable {
            get { return this.loggerAvailable; }
        }

        /// <summary>
        /// Feature codes must be exactly two characters; anything else is rejected before the
        /// shared registry is touched.
        /// </summary>
        public static bool ReportDailyPing(string featureCode, string pingInformation) {
            if (string.IsNullOrEmpty(featureCode) || featureCode.Length != 2) {
                return false;
            }

            return PlatformApplicationBase.NativeHost.SharedRegistry.SetStringValue(
                "DailyPing", featureCode, pingInformation);
        }

        /// <summary>
        /// Stores the engagement level as its integer value, so reordering EngagementLevel members
        /// changes what is recorded.
        /// </summary>
        public static bool ReportFeatureEngagementLevel(string featureCode, EngagementLevel level) {
             if (string.IsNullOrEmpty(featureCode) || featureCode.Length != 2) {
                return false;
            }

            return PlatformApplicationBase.NativeHost.SharedRegistry.SetDWORDValue(
                    PlatformExtensionCommon.FeatureEngagementStateSubKey, featureCode, (int)level);
        }

        /// <summary>
        /// Only drops the reference; the logger stays unavailable-safe because every call checks
        /// for null first.
        /// </summary>
        public void Dispose() {
            this.seaPortLogger = null;
        }

        /// <summary>
        /// Uses the configured destination and the interaction link id as defaults.
        /// </summary>
        public bool Log(long eventId, string eventValue) {
            return this.Log(PlatformApplicationBase.SeaportLoggingDestination, PlatformApplicationBase.SeaportLoggingInteractionLinkId,
                                      eventId, eventValue);
        }

        public bool Log(long linkId, long eventId, string eventValue) {
            return this.Log(PlatformApplicationBase.SeaportLoggingDestination, linkId, eventId, eventValue);
        }

        /// <summary>
        /// Fire-and-forget: failures are swallowed and the caller gets no result.
        /// </summary>
        public void LogToolbarEnableDisable(bool browserIsIE, long linkId, string eventValue, long toolbarEnabledState) {
            if (this.seaPortLogger != null && this.loggerAvailable && PlatformApplicationBase.SeaportLoggingEnabled) {
                try {
                    this.seaPortLogger.Invoke("DispInvokeAsync", "LogToolbarEnableDisable", new object[] { browserIsIE, 
                                                PlatformApplicationBase.SeaportLoggingDestination, linkId, eventValue, toolbarEnabledState });
                }
                catch (ExecutionEngineException) {
                    // Just like the Log method, I don't want to act on the exception
                }
                catch (Exception) {
                    // Just like the Log method, if this fails for whatever reason I don't want to act on the exception
                }
            }
        }

        /// <summary>
        /// Any failure leaves loggerAvailable false, so the toolbar still loads without logging.
        /// </summary>
        private void Initialize() {
            // FindNode either returns the logger node, returns null, or throws an exception.
            try {
                this.seaPortLogger = PlatformApplicationBase.NativeHost.ObjectDirectory.FindNode(
                                                SeaPortLogger.NodeTypeSeaPortLogger, SeaPortLogger.NamespaceSeaPortLogger);
            }
            catch (NullReferenceException) {
                // Caught silently so that the toolbar still loads; only logging is affected.
            }
            catch (ExecutionEngineException) {
                // I don't actually want to do anything here. If for whatever reason this fails,
                // we simply do not have the option to log
            }
            catch (Exception) {
                // Any other failure also just leaves logging unavailable.
            }

            if (this.seaPortLogger == null) {
                return;
            }

            this.loggerAvailable = true;
        }

        /// <summary>
        /// Returns true only when the asynchronous invoke was dispatched without throwing, not when
        /// the event was delivered.
        /// </summary>
        private bool Log(string destination, long linkId, long eventId, string eventValue) {
            bool succeeded = false;
            // Logging is skipped entirely when the global switch is off, even if the node exists.
            if (this.seaPortLogger != null && this.loggerAvailable && PlatformApplicationBase.SeaportLoggingEnabled) {
                try {
                    this.seaPortLogger.Invoke("DispInvokeAsync", "LinkIdReport", new object[] { destination,
                                              linkId, eventId, eventValue });
                    succeeded = true;
                }
                catch (ExecutionEngineException) {
                    succeeded = false;
                }
                catch (Exception) {
                }
            }
            return succeeded;
        }
    }
}
