namespace Microsoft.Toolbar.Blinky.Config
{
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using System.Xml.Linq;
    using Microsoft.Msn.Toolbar.Common.ToolbarControls;

    /// <summary>
    /// Strong type accessor to AppStrings.xml (in Settings folder of Resources).
    /// 
    /// Use example:
    /// 
    ///    string test = AppStrings.SecurityTooltipGreen;
    /// </summary>
    [CLSCompliant(false)]
    public class AppStrings
    {            
        public const string Namespace = "BlinkyNamespace";

        public const string PrimaryXmlFileName = @"Settings/appsettings.xml";

        public const string ResourcePath = @"Resources";

        public const string ResourceAssemblyName = @"BlinkyAppRsrc";

        #region Private Attributes

        /// <summary>
        /// App strings file name.
        /// </summary>
        private const string AppStringsFileName = @"Settings/AppStrings.xml";

        /// <summary>
        /// String element
        /// </summary>
        private const string StringElement = @"String";

        /// <summary>
        /// Id attribute
        /// </summary>
        private const string IdAttribute = @"Id";

        /// <summary>
        /// Created eagerly by the static initializer; every static property reads through this one
        /// shared instance.
        /// </summary>
        private static readonly AppStrings instance = new AppStrings();

        /// <summary>
        /// Volatile so the unlocked first check in GetString sees the flag written under the lock
        /// by another thread.
        /// </summary>
        private volatile bool initialized;

        private object lockObj = new object();

        /// <summary>
        /// Weak reference to the resource framework.
        /// </summary>
        private WeakReference resourceMgr;

        /// <summary>
        /// A dictionary to store all the string from the XML file
        /// </summary>
        private Dictionary<string, string> stringTable = new Dictionary<string, string>();

        #endregion

        #region Constructors

        /// <summary>
        /// Prevents a default instance of the <see cref="AppStrings" /> class from being created.
        /// </summary>
        private AppStrings()
        {
        }

        #endregion

        #region properties

        /// <summary>
        /// Gets secure string returned for SecurityTooltipGreen based on the context
        /// </summary>
        public static string SecurityTooltipGreen
        {
            get
            {
                return instance.GetString("SecurityTooltipGreen");
            }
        }

        /// <summary>
        /// Gets secure string returned for SecurityTooltipPhishing based on the context
        /// </summary>
        public static string SecurityTooltipPhishing
        {
            get
            {
                return instance.GetString("SecurityTooltipPhishing");
            }
        }

        /// <summary>
        /// Gets secure string returned for SecurityTooltipRed based on the context
        /// </summary>
        public static string SecurityTooltipRed
        {
            get
            {
                return instance.GetString("SecurityTooltipRed");
            }
        }

        /// <summary>
        /// Gets secure string returned for SecurityTooltipScanning based on the context
        /// </summary>
        public static string SecurityTooltipScanning
        {
            get
            {
                return instance.GetString("SecurityTooltipScanning");
            }
        }

        /// <summary>
        /// Gets secure string returned for SecurityTooltipUnknown based on the context
        /// </summary>
        public static string SecurityTooltipUnknown
        {
            get
            {
                return instance.GetString("SecurityTooltipUnknown");
            }
        }

        /// <summary>
        /// Gets Instance for public use
        /// </summary>
        public static AppStrings Instance
        {
            get
            {
                return instance;
            }
        }

        /// <summary>
        /// Gets the ResourceMgr that can be used to access the Toolbar App's resource.
        /// </summary>
        public ResourceMgr ResourceMgr
        {
            get { return this.resourceMgr.Target as ResourceMgr; }
        }

        /// <summary>
        /// Indexer that take a key and return the value
        /// </summary>
        /// <param name="key">Key to look for</param>
        /// <returns>Value return</returns>
        public string this[string key]
        {
            get { return this.GetString(key); }
        }

        #endregion

        #region Public Methods

        /// <summary>
        /// Initializes app string with a resource framework.
        /// </summary>
        /// <param name="mgr">The resource framework.</param>
        public static void Initialize(ResourceMgr mgr)
        {
            lock (AppStrings.instance.lockObj)
            {
                // Held weakly, so if the manager is collected the ResourceMgr property returns
                // null and a later load throws a NullReferenceException.
                AppStrings.instance.resourceMgr = new WeakReference(mgr);
                // Clearing the flag makes the next GetString reload the table through the new
                // manager; strings already read stay until then.
                AppStrings.instance.initialized = false;
            }
        }

        #endregion

        #region Private Methods

        /// <summary>
        /// Given a key, get the corresponding value as a string
        /// </summary>
        /// <param name="key">Key to look for</param>
        /// <returns>Value return</returns>
        private string GetString(string key)
        {
            // Dictionary lookups reject null keys, so a null key is reported before any load is
            // attempted.
            if (key == null)
            {
                throw new ArgumentNullException("key");
            }

            string value;

            // The first call after Initialize loads the table under the lock; the second check
            // stops a thread that waited on the lock from reading the file again.
            if (!this.initialized)
            {
                lock (this.lockObj)
                {
                    if (!this.initialized)
                    {
                        this.ReadAppStrings();
                        // Set only after ReadAppStrings returns, so a parse or resource failure
                        // leaves the flag false and the next call tries the load again.
                        this.initialized = true;
                    }
                }
            }

            // Attempt to fetch from the string table. Be careful to handle keys not found properly
            this.stringTable.TryGetValue(key, out value);

            return value;
        }

        /// <summary>
        /// read the string from the Settings xml for localization purpose
        /// </summary>
        private void ReadAppStrings()
        {
            // Cleared first so Ids dropped from the XML do not survive a reload; a failure after
            // this leaves the table empty.
            this.stringTable.Clear();
            string xmlText = this.ResourceMgr.GetTextFile(AppStringsFileName);

            var doc = XDocument.Parse(xmlText);

            IEnumerable<XElement> appStringsList = doc.Descendants(StringElement).Select(c => c);

            foreach (var stringElement in appStringsList)
            {
                // A String element without an Id attribute throws here; a repeated Id keeps the
                // last value in document order.
                this.stringTable[stringElement.Attribute(IdAttribute).Value] = stringElement.Value;
            }
        }

        #endregion
    }
}
