namespace Microsoft.Msn.PlatformExtension
{
    using System;
    using System.Collections.Generic;
    using System.IO;
    using System.Linq;
    using System.Xml;
    using System.Xml.Linq;

    public static class ClientManifest
    {
        public const string LowPlatformVersion = "PlatformLowVersion";
        public const string HighPlatformVersion = "PlatformHighVersion";
        public const string VersionElement = "Version";
        public const string EnabledElement = "Enabled";
        public const string AppMajorElementName = "Applications";
        public const string ToolbarElement = "Toolbar";
        public const string AppElementName = "Application";
        public const string NameElement = "Name";
        public const string AssemblyElement = "Assembly";
        public const string DistribXmlElement = "DistribXml";
        public const string InstanceXmlElement = "InstanceXml";
        public const string Locale = "Locale";
        public const string PathElement = "Path";
        public const string ProtectedElement = "Protected";
        public const string CustomDllElement = "CustomDll";
        private const string ErrorSameApp = "Client app with same name detected";

        // Both null and empty is checked
        private const string ErrorNullEmptyString = "Passed in arguements are null or empty string";

        /// <summary>
        /// This method populates all the necessary data structures from the ClientManifest.xml
        /// </summary>
        /// <param name="streamR">Input stream pointing to the client manifest</param>
        /// <param name="xmlData">Xml document</param>
        /// <returns>Returns a dictionary containing all client data</returns>
        public static Dictionary<string, ClientData> PopulateClientDataStructure(Stream streamR, out XElement xmlData)
        {
            Dictionary<string, ClientData> clientAppDict = new Dictionary<string, ClientData>();

            if (streamR == null)
            {
                throw new ArgumentNullException();
            }

            xmlData = XElement.Load(streamR);
            if (!xmlData.HasElements)
            {
                throw new ArgumentException();
            }

            XElement appMajorElement = xmlData.Element(AppMajorElementName);
            // The file must have an Applications element at the top; without it this line throws a
            // null reference rather than XmlException.
            XElement toolbarElement = appMajorElement.Element(ToolbarElement);

            if (toolbarElement == null)
            {
                throw new XmlException();
            }
            {
                foreach (var app in (toolbarElement.Elements(AppElementName)))
                {
                    ParseClientApp(app, clientAppDict);
                }
            }

            return clientAppDict;
        }

        /// <summary>
        /// This method updates the data stream before it is written back to the Client Manifest
        /// </summary>
        /// <param name="rootElement">Root element of the XML document</param>
        /// <param name="clientAppDict">Dictionary containing the Client Manifest</param>
        public static void UpdateDataStream(XElement rootElement, Dictionary<string, ClientData> clientAppDict)
        {
            XElement application = rootElement.Element(AppMajorElementName).Element(ToolbarElement);
            // All existing Toolbar children are removed and rebuilt from the dictionary, so order
            // follows dictionary enumeration and unknown children are lost.
            application.RemoveNodes();
            foreach (var clientappData in (clientAppDict.Values))
            {
                InsertElement(application, clientappData);
            }
        }

        /// <summary>
        /// This method parses a node that represents client app data in ClientManifest semantics.
        /// Adds that node to the dictionary and returns the [C#] object.
        /// </summary>
        /// <param name="app">Node to parse</param>
        /// <param name="clientAppDict">Client app data dictionary to add the parsed data to</param>
        /// <returns>[C#] object corresponding to the node</returns>
        public static ClientData ParseClientApp(XElement app, Dictionary<string, ClientData> clientAppDict)
        {
            if (app == null || clientAppDict == null)
            {
                throw new ArgumentNullException(ErrorNullEmptyString);
            }
            {
                string name = (string)(app.Attribute(NameElement));
                string path = (string)(app.Attribute(PathElement));
                string version = (string)(app.Attribute(VersionElement));
                // The Enabled attribute must be an integer; only 1 counts as enabled, and a
                // missing attribute throws on the int cast.
                bool enabled = ((int)(app.Attribute(EnabledElement)) == 1) ? true : false;
                string platformLow = (string)(app.Attribute(LowPlatformVersion));
                string platformHigh = (string)(app.Attribute(HighPlatformVersion));
                string assembly = (string)(app.Attribute(AssemblyElement));
                List<CustomDll> customDll = new List<CustomDll>();
                foreach (var dll in app.Elements(CustomDllElement))
                {
                    CustomDll customDllObj = new CustomDll((string)(dll.Attribute(NameElement)), (string)(dll.Attribute(PathElement)));
                    customDll.Add(customDllObj);
                }
                // Application names are the dictionary key, so a second entry with the same name
                // fails the whole manifest.
                if (clientAppDict.ContainsKey(name))
                {
                    throw new XmlException(ErrorSameApp);
                }
                // DistribXml and InstanceXml are optional; without them they are null.
                ClientData temp = new ClientData(name, version, path, enabled, customDll, platformLow, platformHigh, assembly, (string)app.Attribute(DistribXmlElement), (string)app.Attribute(InstanceXmlElement));
                clientAppDict.Add(name, temp);
                return temp;
            }
        }

        /// <summary>
        /// This method inserts client app data in ClientManifest semantics to a node in an
        /// [C#] object.
        /// </summary>
        /// <param name="xmlNode">XElement to insert the client app data to</param>
        /// <param name="clientData">ClientData to insert in node</param>
        public static void InsertElement(XElement xmlNode, ClientData clientData)
        {
            List<XElement> xmlCustomDll = new List<XElement>();

            foreach (var customDll in clientData.CustomDLL)
            {
                xmlCustomDll.Add(new XElement(
                                    CustomDllElement,
                                    new XAttribute(NameElement, customDll.Name),
                                    new XAttribute(PathElement, customDll.Path)
                                 ));
            }

            // DistribXml and InstanceXml are written only when set, matching ParseClientApp; a null
            // Path or Assembly throws when building the attribute.
            xmlNode.Add(new XElement(
                             AppElementName,
                             new XAttribute(EnabledElement, clientData.Enabled ? "1" : "0"),
                             new XAttribute(NameElement, clientData.Name),
                             new XAttribute(PathElement, clientData.Path),
                             new XAttribute(VersionElement, clientData.Version),
                             new XAttribute(LowPlatformVersion, clientData.PlatformLowVersion.ToString()),
                             new XAttribute(HighPlatformVersion, clientData.PlatformHighVersion.ToString()),
                             new XAttribute(AssemblyElement, clientData.Assembly),
                             clientData.DistribXml == null ? null : new XAttribute(DistribXmlElement, clientData.DistribXml),
                             clientData.InstanceXml == null ? null : new XAttribute(InstanceXmlElement, clientData.InstanceXml),
                             xmlCustomDll
                        ));
        }
    }
}
