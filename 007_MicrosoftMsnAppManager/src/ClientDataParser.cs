using System;
using System.Collections.Generic;
using System.IO;
using System.Xml;
using System.Xml.Linq;
using Microsoft.Msn.PlatformExtension;

namespace Microsoft.Msn.AppManager
{
    /// <summary>
    /// This Class handles the parsing of the client settings 
    /// </summary>
    internal class ClientDataParser
    {
        #region Members

        /// <summary>
        /// Element Names used to parse Client.xml
        /// </summary>
        private const string AppMajorElementName = "Applications";
        private const string ToolbarElement = "Toolbar";
        private const string AppElementName = "Application";

        #endregion

        #region Constructor

        /// <summary>
        /// Initializes a new instance of the <see cref="ClientDataParser"/> class.
        /// </summary>
        /// <param name="streamR">The stream to parse</param>
        internal ClientDataParser(Stream streamR)
        {
            // The stream is read in full here; the XElement it yields stays as the document that
            // callers edit and write back.
            if (streamR == null)
            {
                throw new ArgumentNullException();
            }

            this.xmlData = XElement.Load(streamR);
            if (!this.xmlData.HasElements)
            {
                throw new ArgumentException();
            }
        }

        #endregion

        #region internal Properties

        /// <summary>
        /// Gets XMl Data
        /// </summary>
        internal XElement XmlData
        {
            get
            {
                return this.xmlData;
            }
        }

        #endregion

        #region Parsing Functions

        /// <summary>
        /// Populates the Member data structure with the Client Data Manifest parameters
        /// </summary>
        internal void PopulateClientDataStructure(Dictionary<string, ClientData> clientAppDict)
        {
            if (clientAppDict == null)
            {
                throw new ArgumentNullException();
            }

            // The expected shape is Applications/Toolbar/Application. A missing Applications
            // element raises a NullReferenceException, and a missing Toolbar raises XmlException.
            var applications = this.xmlData.Element(AppMajorElementName);
            var toolbarElement = applications.Element(ToolbarElement);
            if (toolbarElement == null)
            {
                throw new XmlException();
            }

            var appElements = toolbarElement.Elements(AppElementName);
            foreach (XElement app in appElements)
            {
                ClientManifest.ParseClientApp(app, clientAppDict);
            }
        }

        #endregion

        #region Members

        /// <summary>
        /// XML Data stored
        /// </summary>
        private XElement xmlData;

        #endregion
    }
}
