/*
 * Works out the user's locale and brand/distributor and reports the result through the
 * ConfigureLocaleComplete event. DetermineCorrectLocale writes a default brand and distributor
 * when either is missing, and raises the event at once if a locale is already stored. Otherwise
 * the default browser language is looked up in the embedded master language-market list, with
 * en-us as the fallback, and the result is mapped through a brand/distributor-specific installer
 * config, with the generic config as the fallback, before the locale is stored and reported.
 * Errors on that path are reported through the same event with a null locale.
 */
using System;
using System.Reflection;
using Microsoft.Msn.Toolbar.Common.ToolbarControls;
using System.Xml.Linq;

namespace Microsoft.Msn.AppManager
{
    internal class LocaleOrganizer
    {
        private const string SupportedCulture = "SupportedCulture";
        private const string SupportLM = "supportLangMarket";
        private const string LocaleInfo = "LocaleInfo";
        private const string LanguageMetrics = "LanguageMetrics";
        private const string InstallerConfig = "installerconfig";
        private const string Countries = "countries";
        private const string Default = "Default";
        private const string BrowserLocale = "BrowserLocale";
        private const string US = "us";
        private const string Master = BrandDist + "LangMarketList.xml";

        private const string BrandDist = "CONFIGDATA/";
        private const string BrandDistFileName = "installerconfig.xml";

        // Resource strings
        private const string EmbeddedXmlResourceRoot = "Microsoft.Msn.AppManager.XML.";
        private const string BrandDistFolder = "BrandDist.";
        private const string ConfigDataResourceName = ".configdata.";
        private const string LangMarketXml = "LangMarketList.xml";
        private const string InstallerConfigXml = "installerconfig.xml";
        private const string LocaleOrganizerFileName = "LocaleOrganizer.cs";

        // Defaults value strings
        private const string DefaultBrand = "Bing";
        private const string DefaultDist = "Microsoft";

        // Generic brand and distributor used when no specific configuration exists
        private const string GenericBrandDist = "GEN";

        /// <summary>
        /// Brand and distributor used to build the resource name; TryLocalBrandDist may replace
        /// both with GenericBrandDist.
        /// </summary>
        private string brand;
        private string dist;
        /// <summary>
        /// Working locale, updated in turn by the master list and then by the brand/distributor
        /// config.
        /// </summary>
        private string locale;
        private string browserLocale;

        internal LocaleOrganizer()
        {
        }

        private string installerServiceUrl = "https://install.toolbar.example/installerservice60/installerservice/";
        internal delegate void LocaleOrganizerHandler(Exception error, string locale);
        internal event LocaleOrganizerHandler ConfigureLocaleComplete;


        #region First Run Determination

        /// <summary>
        /// Checks to see if there is current locale entry
        /// </summary>
        internal static bool CheckLocaleEntry()
        {
            // True when system info holds a non-empty locale.
            return !String.IsNullOrEmpty(App.SysInfo.Locale);
        }

        internal static void SetDefaultBD()
        {
            App.SysInfo.WriteAppIsolated("Distributor", DefaultDist);
            App.SysInfo.WriteAppIsolated("Brand", DefaultBrand);
        }

        internal void DetermineCorrectLocale()
        {
            this.locale = App.SysInfo.Locale;

            // If either value is missing, both are replaced by the Bing/Microsoft defaults.
            if (string.IsNullOrEmpty(App.SysInfo.Brand) || string.IsNullOrEmpty(App.SysInfo.Distributor))
            {
                SetDefaultBD();
                Tracing.Instance.LogTrace(Tracing.TraceInfo, "AppManager", "Installed Brand and Distrib are null setting to default locale");
            }

            this.brand = App.SysInfo.Brand;
            this.dist = App.SysInfo.Distributor;

            if (String.IsNullOrEmpty(this.locale))
            {
                this.MasterFallBack();
                return;
            }

            // A locale that is already stored is reported as is, without the brand/distributor
            // mapping.
            this.ConfigureLocaleComplete(null, this.locale);
            Tracing.Instance.LogTrace(Tracing.TraceInfo, "AppManager", "User locale is " + this.locale);
        }

        #endregion

        /// <summary>
        /// Loads the specific brand dist xml. 
        /// </summary>
        /// <returns>An xmldocument representing the full parsed xml.</returns>
        private XElement AttemptBrandDist()
        {
            // GetManifestResourceStream matches names case-sensitively, so the built name is first
            // compared case-insensitively against every resource name; brand Bing and dist
            // Microsoft give
            // Microsoft.Msn.AppManager.XML.BrandDist.Bing.Microsoft.configdata.installerconfig.xml.
            // Returns null when nothing matches.
            string branddistpath = EmbeddedXmlResourceRoot + BrandDistFolder + this.brand + "." + this.dist + ConfigDataResourceName + InstallerConfigXml;
            XElement rootElement = null;
            Assembly currAssembly = this.GetType().Assembly;
            string[] errorResourcePaths = currAssembly.GetManifestResourceNames();

            foreach (string path in errorResourcePaths)
            {
                if (branddistpath.Equals(path, StringComparison.OrdinalIgnoreCase))
                {
                    rootElement = XElement.Load(currAssembly.GetManifestResourceStream(path));
                    break;
                }
            }

            return rootElement;
        }

        private XElement TryLocalBrandDist()
        {
            XElement rootElement = null;
            // Determine which file to parse.
            rootElement = this.AttemptBrandDist();

            if (rootElement == null)
            {
                // No config exists for this brand and distributor, so it retries with GEN for
                // both, which also changes the fields for the rest of this instance.
                this.dist = GenericBrandDist;
                this.brand = GenericBrandDist;
                rootElement = this.AttemptBrandDist();
            }
            return rootElement;
        }

        private void MasterFallBack()
        {
            try
            {
                Tracing.Instance.LogTrace(Tracing.TraceInfo, "AppManager", "Processing master lang market list xml");
                Assembly currAssembly = this.GetType().Assembly;
                string resourcenamespace = EmbeddedXmlResourceRoot + LangMarketXml;
                XElement rootElement = XElement.Load(currAssembly.GetManifestResourceStream(resourcenamespace));
                this.QueryMasterXml(rootElement);
            }
            catch (Exception e)
            {
                // Any exception from the lookup, including one thrown by a handler of the success
                // event, ends up here and is reported with a null locale.
                Utilities.TraceException(e);
                //Failed to parse or retrieve the master xml file.
                this.ConfigureLocaleComplete(e, null);
            }
        }

        private void QueryMasterXml(XElement rootElement)
        {
            this.ParseMasterXml(rootElement);

            // Not found in master either, default to English.
            if (String.IsNullOrEmpty(this.locale))
            {
                this.locale = "en-us";
                Tracing.Instance.LogTrace(Tracing.TraceInfo, "AppManager", "Parsing MasterXMl failed, setting to default locale (en-US)");
            }
            this.BrandDistFallBack();
        }

        private void ParseMasterXml(XElement rootElement)
        {
            // Compared case-insensitively with the BrowserLocale attribute of each
            // supportLangMarket element under LanguageMetrics; the first match's text becomes the
            // locale, and with no match the locale stays empty.
            this.browserLocale = App.AppSDK.GetDefaultBrowserLanguage();

            Tracing.Instance.LogTrace(Tracing.TraceInfo, "AppManager", "Browser Locale: " + this.browserLocale);

            foreach (var e in rootElement.Elements(LanguageMetrics).Elements(SupportLM))
            {
                string bl = (string)e.Attribute(BrowserLocale);
                if (String.Compare(bl, this.browserLocale, StringComparison.CurrentCultureIgnoreCase) == 0)
                {
                    this.locale = e.Value;
                    break;
                }
            }
        }

        private void BrandDistFallBack()
        {
            Tracing.Instance.LogTrace(Tracing.TraceInfo, "AppManager", "Getting B/D specific xml file for language detection.");
            // If neither the specific nor the generic config resource exists, rootElem is null,
            // and parsing it throws into the catch in MasterFallBack.
            XElement rootElem = this.TryLocalBrandDist();
            this.ParseBrandDistXml(rootElem);
            // Only this fallback path stores the locale; a locale that was already present is not
            // rewritten.
            App.SysInfo.WriteAppIsolated("Locale", locale);
            Tracing.Instance.LogTrace(Tracing.TraceInfo, "AppManager", "OEM Locale Detected: " + this.locale);
            this.ConfigureLocaleComplete(null, this.locale);
        }

        private void ParseBrandDistXml(XElement rootElement)
        {
            // Maps the locale through countries/LanguageMetrics/SupportedCulture: the first
            // element whose Default attribute equals the locale exactly, with case counted,
            // supplies the new value; with no match the locale stays as it was.
            foreach (var e in rootElement.Elements(Countries).Elements(LanguageMetrics).Elements(SupportedCulture))
            {
                string defaultAttri = (string)e.Attribute(Default);
                if (defaultAttri == this.locale)
                {
                   
                    locale = e.Value;
                    break;
                }
            }
        }
    }
}
