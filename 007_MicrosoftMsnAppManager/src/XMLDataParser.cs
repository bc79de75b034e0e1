using System;
using System.Collections.Generic;
using System.IO;
using System.Xml;
using System.Xml.Linq;
using Microsoft.Msn.PlatformExtension;

namespace Microsoft.Msn.AppManager
{
    /// <summary>
    /// Parses the server manifest (SM.xml). It has the client manifest's shape with more
    /// attributes per application, and may name a platform update:
    /// &lt;ServerManifest UpdateLink="url of the manifest cab"&gt;
    ///   &lt;Platform Name Version PlatformLowVersion PlatformHighVersion DownloadURL UpdateType HelpUrl/&gt;
    ///   &lt;Applications&gt;&lt;Toolbar&gt;
    ///     &lt;Application Name Path Version Assembly PlatformLowVersion PlatformHighVersion
    ///                  [Locale] [DownloadURL] [AppVersionLow] [AppVersionHigh] [DistribXml] [InstanceXml]&gt;
    ///       &lt;CustomDll Name Path/&gt;
    /// Locale defaults to "*" (every market); without AppVersionLow/AppVersionHigh the entry applies
    /// to every installed version.
    /// </summary>
    internal class XMLDataParser
    {
        private const string PlatformElement = "Platform";
        private const string LocaleAttribute = "Locale";
        private const string DownloadUrlAttribute = "DownloadURL";
        private const string AppVersionLowAttribute = "AppVersionLow";
        private const string AppVersionHighAttribute = "AppVersionHigh";
        private const string UpdateTypeAttribute = "UpdateType";
        private const string HelpUrlAttribute = "HelpUrl";
        private const string ErrorSameApp = "Server app with same name detected";

        private XElement xmlData;

        internal XMLDataParser(Stream stream)
        {
            if (stream == null)
            {
                throw new ArgumentNullException("stream");
            }

            this.xmlData = XElement.Load(stream);
        }

        internal XElement XmlData
        {
            get { return this.xmlData; }
        }

        /// <summary>
        /// Gets a value indicating whether the manifest names a platform newer than the running
        /// one; applications are then not updated until the platform is.
        /// </summary>
        internal bool PlatformUpdate { get; private set; }

        /// <summary>
        /// Adds every application of the manifest, by name, and reads the platform entry.
        /// </summary>
        internal void PopulateServerDataStructure(Dictionary<string, AppData> appDataDict)
        {
            XElement toolbar = this.xmlData.Element(ClientManifest.AppMajorElementName).Element(ClientManifest.ToolbarElement);
            foreach (XElement app in toolbar.Elements(ClientManifest.AppElementName))
            {
                AppData appData = ParseServerApp(app);
                if (appDataDict.ContainsKey(appData.Name))
                {
                    throw new XmlException(ErrorSameApp);
                }

                appDataDict.Add(appData.Name, appData);
            }

            XElement platform = this.xmlData.Element(PlatformElement);
            if (platform != null)
            {
                PlatformData platformData = new PlatformData(
                    (string)platform.Attribute(ClientManifest.NameElement),
                    (string)platform.Attribute(ClientManifest.VersionElement),
                    (string)platform.Attribute(ClientManifest.LowPlatformVersion),
                    (string)platform.Attribute(ClientManifest.HighPlatformVersion),
                    (string)platform.Attribute(DownloadUrlAttribute),
                    (string)platform.Attribute(UpdateTypeAttribute),
                    (string)platform.Attribute(HelpUrlAttribute),
                    null);
                this.PlatformUpdate = platformData.Version > new Version(App.SysInfo.PlatformVersion);
            }
        }

        private static AppData ParseServerApp(XElement app)
        {
            AppData appData = new AppData();
            appData.Name = (string)app.Attribute(ClientManifest.NameElement);
            appData.Path = (string)app.Attribute(ClientManifest.PathElement);
            appData.Assembly = (string)app.Attribute(ClientManifest.AssemblyElement);
            appData.Locale = (string)app.Attribute(LocaleAttribute) ?? "*";
            appData.DownloadURL = (string)app.Attribute(DownloadUrlAttribute);
            appData.DistribXml = (string)app.Attribute(ClientManifest.DistribXmlElement);
            appData.InstanceXml = (string)app.Attribute(ClientManifest.InstanceXmlElement);
            appData.Version = new Version((string)app.Attribute(ClientManifest.VersionElement));
            appData.MinPlatfVersion = new Version((string)app.Attribute(ClientManifest.LowPlatformVersion));
            appData.MaxPlatfVersion = new Version((string)app.Attribute(ClientManifest.HighPlatformVersion));
            string low = (string)app.Attribute(AppVersionLowAttribute);
            string high = (string)app.Attribute(AppVersionHighAttribute);
            appData.AppVersionLow = low == null ? new Version(0, 0, 0, 0) : new Version(low);
            appData.AppVersionHigh = high == null ? new Version(int.MaxValue, int.MaxValue, int.MaxValue, int.MaxValue) : new Version(high);

            appData.CustomDLL = new List<CustomDll>();
            foreach (XElement dll in app.Elements(ClientManifest.CustomDllElement))
            {
                appData.CustomDLL.Add(CustomDll.CreateCustomDll(App.CompGuid, (string)dll.Attribute(ClientManifest.NameElement), (string)dll.Attribute(ClientManifest.PathElement)));
            }

            return appData;
        }
    }
}
