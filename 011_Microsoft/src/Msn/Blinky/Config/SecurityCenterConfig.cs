namespace Microsoft.Msn.Blinky.Config
{
    using System.Xml;
    using System.Xml.Linq;
    using Microsoft.Msn.Toolbar.Common.ToolbarControls;

    /// <summary>
    /// Strong type accessor to settings.xml (in Settings folder of Resources).
    /// 
    /// Use example:
    /// 
    ///    SecurityCenterConfig.Instance[SecConfig.LinkUpgradeIE]; // The key is comming from the enum defined in BlinkySettings.cs which has all the settings that can be read from the settings file
    /// </summary>
    [System.CLSCompliant(false)]
    public class SecurityCenterConfig
    {
        /// <summary>
        /// Settings file name.
        /// </summary>
        private const string SettingsFileName = @"Settings/settings.xml";
        
        #region Private Attributes
        
        private static SecurityCenterConfig instance = new SecurityCenterConfig();

        private XElement root;

        #endregion

        #region Constructors

        /// <summary>
        /// Prevents a default instance of the <see cref="SecurityCenterConfig" /> class from being created.
        /// </summary>
        private SecurityCenterConfig()
        {
        }

        #endregion

        #region Properties

        /// <summary>
        /// Gets Instance for public use
        /// </summary>
        public static SecurityCenterConfig Instance
        {
            get
            {
                return instance;
            }
        }

        /// <summary>
        /// Indexer that take a config setting and return the value
        /// </summary>
        /// <param name="config">enum name to look for</param>
        /// <returns>Setting in the xml</returns>
        public string this[SecConfig config]
        {
            get
            {
                // Looks up a direct child of the root whose element name is exactly the enum
                // member's name, so renaming a member breaks its lookup.
                XElement value = this.root.Element(config.ToString());
                if (value != null)
                {
                    return value.Value;
                }

                // A missing setting is an error rather than a null, so callers never get an empty
                // link by accident.
                throw new XmlException(config.ToString() + " node not found in settings.xml");
            }
        }

        #endregion

        #region Public Methods

        /// <summary>
        /// Initializes string with a resource framework.
        /// </summary>
        /// <param name="mgr">The resource framework.</param>
        public void Initialize(ResourceMgr mgr)
        {
            string settings = mgr.GetTextFile(SecurityCenterConfig.SettingsFileName);
            var doc = XDocument.Parse(settings);
            // Until Initialize runs, root is null and the indexer throws a NullReferenceException.
            this.root = doc.Root;
        }

        #endregion
    }
}
