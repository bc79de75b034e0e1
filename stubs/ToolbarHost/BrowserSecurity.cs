// Part of the plain stand-in for the native toolbar program: the browser's security settings, the security extension DLL and the search app node.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;

namespace NativeToolbar
{
    /// <summary>
    /// The browser's pop-up blocker and phishing filter (on or off: kept in the registry file under
    /// Browser\Security, first taken from the host settings PopupBlocker and PhishingFilter) and what the browser
    /// last reported of each tab's page (event 9005: a reported phishing site or not). Their state is raised as the
    /// browser raises it, the native status code as argument: Internet Explorer 9003 (pop-up blocker) and 9004
    /// (phishing filter) on SECURITYCENTER_EVENTS_NODE/SECURITYCENTER_EVENTS and 9005 (the page) on
    /// WEBBROWSER/&lt;tab&gt;; Firefox 9000 (pop-up blocker), 9001 (phishing filter) and 9002 (private mode) on
    /// WEBBROWSER/&lt;tab&gt;.
    /// </summary>
    public sealed class BrowserSecurity
    {
        /// <summary>The native status codes (PlatformExtension's SecurityStatus names them).</summary>
        public const double Safe = 3, Warning = 9;

        private const string Key = "Browser\\Security";
        private readonly ToolbarHost host;
        private readonly Dictionary<string, double> pages = new Dictionary<string, double>();

        public BrowserSecurity(ToolbarHost host)
        {
            this.host = host;
        }

        private bool IsInternetExplorer => host.Settings.HostString("BrowserInfo") == "Internet Explorer";

        /// <summary>Whether PopupBlocker or PhishingFilter is on.</summary>
        public bool IsOn(string setting)
        {
            try
            {
                return Convert.ToDouble(host.Registry.Get(Key, setting), CultureInfo.InvariantCulture) != 0;
            }
            catch (InvalidOperationException)
            {
                return host.Settings.Host.TryGetValue(setting, out object value) && Convert.ToBoolean(value, CultureInfo.InvariantCulture);
            }
        }

        public void TurnOn(string setting)
        {
            host.Registry.Set(Key, setting, 1.0);
            host.Print("browser: " + setting + " turned on");
        }

        /// <summary>Raises the state of both settings (Firefox: on the tab's node, with its private mode).</summary>
        public void RaiseSettings(BrowserTab tab)
        {
            object[] popup = { IsOn("PopupBlocker") ? Safe : Warning };
            object[] phishing = { IsOn("PhishingFilter") ? Safe : Warning };
            if (IsInternetExplorer)
            {
                host.Events.Raise("SECURITYCENTER_EVENTS_NODE", "SECURITYCENTER_EVENTS", 9003, popup);
                host.Events.Raise("SECURITYCENTER_EVENTS_NODE", "SECURITYCENTER_EVENTS", 9004, phishing);
            }
            else if (tab != null)
            {
                host.Events.Raise("WEBBROWSER", tab.Ns, 9000, popup);
                host.Events.Raise("WEBBROWSER", tab.Ns, 9001, phishing);
                host.Events.Raise("WEBBROWSER", tab.Ns, 9002, new object[] { tab.InPrivateMode });
            }
        }

        /// <summary>Raises again what the browser last reported of the tab's page (Safe when nothing was).</summary>
        public void RaisePhishingSite(BrowserTab tab)
        {
            double status;
            lock (pages)
            {
                status = pages.TryGetValue(tab.Ns, out double reported) ? reported : Safe;
            }
            host.Events.Raise("WEBBROWSER", tab.Ns, 9005, new object[] { status });
        }

        /// <summary>A new page in the tab: nothing is reported of it yet, so Internet Explorer raises it as safe.</summary>
        public void Navigated(BrowserTab tab)
        {
            lock (pages)
            {
                pages.Remove(tab.Ns);
            }
            if (IsInternetExplorer)
            {
                RaisePhishingSite(tab);
            }
        }

        /// <summary>Keeps a page report (event 9005 on WEBBROWSER/&lt;tab&gt;) that was raised by hand.</summary>
        public void Observe(string nodeType, string ns, int eventId, object[] args)
        {
            if (nodeType == "WEBBROWSER" && eventId == 9005 && args.Length > 0 &&
                double.TryParse(Convert.ToString(args[0], CultureInfo.InvariantCulture), NumberStyles.Float, CultureInfo.InvariantCulture, out double status))
            {
                lock (pages)
                {
                    pages[ns] = status;
                }
            }
        }
    }

    /// <summary>
    /// The security center's extension DLL (LoadExtension of a path ending in SecurityCenterExtension.dll): it
    /// starts the monitors, reads and changes the browser's settings through BrowserSecurity and raises their
    /// state after each call.
    /// </summary>
    public sealed class SecurityExtension : NativeObject
    {
        public const string FileName = "SecurityCenterExtension.dll";

        private readonly ToolbarHost host;

        public SecurityExtension(ToolbarHost host)
        {
            this.host = host;
        }

        public static bool IsPath(string path) =>
            string.Equals(Path.GetFileName((path ?? string.Empty).Replace('\\', '/')), FileName, StringComparison.OrdinalIgnoreCase);

        public void InitializeMonitors()
        {
            host.Print("security extension: monitors started");
            host.Security.RaiseSettings(host.ActiveTab);
        }

        public void InitializeSecurityCenter() => host.Security.RaiseSettings(host.ActiveTab);

        public void OpenSettings(long globalId)
        {
            host.Print("security extension: the browser's pop-up blocker settings open (toolbar " + globalId + ")");
            host.Security.RaiseSettings(host.ActiveTab);
        }

        public void EnableIEPopUpBlocker()
        {
            host.Security.TurnOn("PopupBlocker");
            host.Security.RaiseSettings(host.ActiveTab);
        }

        public void EnableIEPhishing()
        {
            host.Security.TurnOn("PhishingFilter");
            host.Security.RaiseSettings(host.ActiveTab);
        }
    }

    /// <summary>
    /// The search app's node (NODETYPE_SEARCHAPP/NAMESPACE_SEARCHAPP), which the search box's script publishes in
    /// the browser: DispInvoke0 answers the browser language and the rewards client state (host settings
    /// BrowserLanguage and BingRewardsClientState; null when not set).
    /// </summary>
    public sealed class SearchAppNode : NativeObject
    {
        private readonly ToolbarHost host;

        public SearchAppNode(ToolbarHost host)
        {
            this.host = host;
        }

        public object DispInvoke0(string method)
        {
            switch (method)
            {
                case "GetBrowserLanguage":
                    return host.Settings.HostString("BrowserLanguage");
                case "GetBingRewardsClientState":
                    return host.Settings.Host.TryGetValue("BingRewardsClientState", out object state) ? state : null;
                default:
                    throw new MissingMethodException("search app", method);
            }
        }
    }
}
