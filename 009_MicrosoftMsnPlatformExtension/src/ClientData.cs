/*
 * Holds one client application's manifest record: its name, versions, path, enabled flag, assembly
 * name, optional XML names and custom DLLs. Records come from the internal constructor, or from
 * CreateClientDataObject, which builds them only for the component named AppManager. Id and
 * Component are not set by the constructor and stay at their defaults until a caller assigns them.
 * Static helpers also translate between ControlType values and short string codes such as "F" or
 * "SI", including the comma-separated list form read by ParseControl.
 */
namespace Microsoft.Msn.PlatformExtension
{
    using System;
    using System.Collections.Generic;
    using System.Windows.Browser;

    public class ClientData
    {
        private const string ErrorNullEmptyString = "Passed in arguements are null or empty string";
        private string name;
        private Version version;
        private string path;
        private bool enabled;
        /// <summary>
        /// May hold null if the constructor was given null, and CopyCustomDll then throws when it
        /// enumerates the list.
        /// </summary>
        private List<CustomDll> customDLL;
        private Version platformLowVersion;
        private Version platformHighVersion;
        /// <summary>
        /// Guid.Empty until the Id setter is called.
        /// </summary>
        private Guid id;
        /// <summary>
        /// Null until it is assigned through Component.
        /// </summary>
        private PlatformComponentBase component;
        
        /// <summary>
        /// distribXml, instanceXml and customDll are not checked and may be null; every other
        /// string must be non-empty.
        /// </summary>
        internal ClientData(string name, string version, string path, bool enabled, List<CustomDll> customDll, string platformLowVersion, string platformHighVersion, string assembly, string distribXml, string instanceXml)
        {
            bool nameIsNullOrEmpty = string.IsNullOrEmpty(name);
            bool versionIsNullOrEmpty = string.IsNullOrEmpty(version);
            bool pathIsNullOrEmpty = string.IsNullOrEmpty(path);
            bool lowVersionNullOrEmpty = string.IsNullOrEmpty(platformLowVersion);
            bool highVersionNullOrEmpty = string.IsNullOrEmpty(platformHighVersion);
            bool assemblyisNullOrEmpty = string.IsNullOrEmpty(assembly);

            // One combined check reports any missing value with the same message, so the exception
            // does not say which argument was empty.
            if (nameIsNullOrEmpty || versionIsNullOrEmpty || assemblyisNullOrEmpty || pathIsNullOrEmpty || lowVersionNullOrEmpty || highVersionNullOrEmpty)
            {
                throw new ArgumentNullException(ErrorNullEmptyString);
            }
            this.name = name;
            this.version = new Version(version);
            this.path = path;
            this.enabled = enabled;
            this.customDLL = customDll;
            this.platformLowVersion = new Version(platformLowVersion);
            this.platformHighVersion = new Version(platformHighVersion);

            Assembly = assembly;
            DistribXml = distribXml;
            InstanceXml = instanceXml;
        }

        public Version PlatformLowVersion 
        {
            get
            {
                return platformLowVersion;
            }
            // This setter accepts null, unlike the Version setter; ClientManifest.InsertElement
            // calls ToString on this value.
            set
            {
                platformLowVersion = value;
            }
        }

        public Version PlatformHighVersion
        {
            get
            {
                return platformHighVersion;
            }
            set
            {
                platformHighVersion = value;
            }
        }

        public string Assembly { get; set; }

        public string DistribXml { get; set; }

        public string InstanceXml { get; set; }
    
        /// <summary>
        /// Short codes used in serialized control lists. ControlTypeToString and
        /// StringToControlType map them in both directions, and ControlType.Panel pairs with "P".
        /// </summary>
        private const string Task = "T";
        private const string Dummy = "D";
        private const string Jewel = "J";
        private const string Flyout = "F";
        private const string Search = "S";
        private const string Pane = "P";
        private const string SignIn = "SI";
        private const string FirstRun = "FR";
        private const string AutoFillOptions = "AO";
        private const string ButtonOptions = "BO";
        private const string SearchOptions = "SO";
        private const string Security = "SE";

        /// <summary>
        /// Getter for Name
        /// </summary>
        public string Name
        {
            get
            {
                return name;
            }
        }

        /// <summary>
        /// Internal Usage Only: A copy of all CustomDLL object
        /// </summary>
        public List<CustomDll> CustomDLL
        {
            get
            {
                return customDLL;
            }
            // Null is rejected here, although the constructor accepts a null list.
            set
            {
                if (value == null)
                {
                    throw new ArgumentException();
                }
                customDLL = value;
            }
        }

        /// <summary>
        /// Getter and Setter for Version
        /// </summary>
        public Version Version
        {
            get
            {
                return version;
            }
            set
            {
                if (value == null)
                {
                    throw new ArgumentException();
                }
                version = value;
            }
        }

        /// <summary>
        /// Getter and Setter for Path
        /// </summary>
        public string Path
        {
            get
            {
                return path;
            }
            // Rejects both null and empty strings, the same rule the constructor applies to path.
            set
            {
                CheckStringNull(value);
                path = value;
            }
        }

        /// <summary>
        /// Getter and Setter for Enabled
        /// </summary>
        public bool Enabled
        {
            get
            {
                return enabled;
            }
            set
            {
                enabled = value;
            }
        }

        /// <summary>
        /// Internal Usage Only: Id (GUID) of this object
        /// </summary>
        public Guid Id 
        {
            get 
            { 
                return id; 
            }

            set
            {
                id = value;
            }
        }

        /// <summary>
        /// Internal Usage Only: Client component for each individual client application
        /// </summary>
        public PlatformComponentBase Component
        {
            get
            {
                return component;
            }
            set
            {
                component = value;
            }
        }

        /// <summary>
        /// Static factory method to create ClientData, only for the AppManager component
        /// </summary>
        public static ClientData CreateClientDataObject(Guid guid,
                                                         string name, string version, string path, bool enabled, List<CustomDll> customDll,
                                                         string platformLowVersion, string platformHighVersion, string assembly, string distribXml, string instanceXml)
        {
            // A record is created only when the component data registered under guid is named
            // exactly "AppManager", compared case-sensitively; any other guid gets null rather
            // than an exception.
            if ("AppManager" == PlatformApplicationBase.Current.GetComponentData(guid).Name)
            {
                return new ClientData(name, version, path, enabled, customDll, platformLowVersion, platformHighVersion, assembly, distribXml, instanceXml);
            }
            else
            {
                return null;
            }
        }

        /// <summary>
        /// Convert a controlType to its corresponding string
        /// </summary>
        /// <param name="control">ControlType type</param>
        /// <returns>Converted String</returns>
        public static string ControlTypeToString(ControlType control)
        {
            switch (control)
            {
                case ControlType.Flyout:
                    return Flyout;
                case ControlType.Jewel:
                    return Jewel;
                case ControlType.Panel:
                    return Pane;
                case ControlType.Task:
                    return Task;
                case ControlType.Search:
                    return Search;
                case ControlType.SignIn:
                    return SignIn;
                case ControlType.FirstRun:
                    return FirstRun;
                case ControlType.AutoFillOptions:
                    return AutoFillOptions;
                case ControlType.ButtonOptions:
                    return ButtonOptions;
                case ControlType.SearchOptions:
                    return SearchOptions;
                case ControlType.Security:
                    return Security;
                case ControlType.Dummy:
                    return Dummy;
                // Any ControlType not listed above maps to null, including a value cast from an
                // arbitrary integer.
                default:
                    return null;
            }
        }

        /// <summary>
        /// Convert a string to its corresponding controlType
        /// </summary>
        /// <param name="control">String type</param>
        /// <returns>Converted ControlType</returns>
        public static ControlType StringToControlType(string control)
        {
            // Matching is exact and case-sensitive, so "f" or " F" is not recognized.
            switch (control)
            {
                case Flyout:
                    return ControlType.Flyout;
                case Jewel:
                    return ControlType.Jewel;
                case Pane:
                    return ControlType.Panel;
                case Task:
                    return ControlType.Task;
                case Search:
                    return ControlType.Search;
                case SignIn:
                    return ControlType.SignIn;
                case FirstRun:
                    return ControlType.FirstRun;
                case AutoFillOptions:
                    return ControlType.AutoFillOptions;
                case ButtonOptions:
                    return ControlType.ButtonOptions;
                case SearchOptions:
                    return ControlType.SearchOptions;
                case Security:
                    return ControlType.Security;
                case Dummy:
                    return ControlType.Dummy;
                // An unknown or null code throws, with the offending code as the exception
                // message.
                default:
                    throw new InvalidOperationException(control);
            }
        }

        /// <summary>
        /// This function is used to return all available customDLL object as a copied list.
        /// </summary>
        /// <param name="client">ClientData object from which we will return the custom DLL</param>
        /// <returns>Returns a list of customDLL</returns>
        public static List<CustomDll> CopyCustomDll(ClientData client)
        {
            // The list is new, but it holds the same CustomDll instances as client, not clones;
            // adding or removing entries here leaves client's list unchanged.
            List<CustomDll> customDllList = new List<CustomDll>();
            foreach(var customDll in client.CustomDLL)
            {
                customDllList.Add(customDll);
            }
            return customDllList;
        }

        /// <summary>
        /// Converts string control values to ControlType
        /// </summary>
        /// <param name="type">The list of controls to parse</param>
        /// <returns>The list of controls converted to ControlType</returns>
        public static List<ControlType> ParseControl(string type)
        {
            List<ControlType> types = new List<ControlType>();

            // A null type throws at Split. Empty pieces from doubled or trailing commas are
            // dropped, but spaces are not trimmed; for example, "F,J,,F" gives [Flyout, Jewel].
            string[] values = type.Split(new string[] { "," }, StringSplitOptions.RemoveEmptyEntries);
            foreach (string value in values)
            {
                ControlType controlType = StringToControlType(value);
                // Duplicates are skipped while first-seen order is kept. A single unknown code
                // anywhere in the string makes the whole call throw, so no partial list is
                // returned.
                if (!types.Contains(controlType))
                {
                    types.Add(controlType);
                }
            }
            return types;
        }

        /// <summary>
        /// Helper method used to check for null
        /// </summary>
        /// <param name="checkString">String to be check if its null</param>
        private static void CheckStringNull(string checkString)
        {
            // Used by the Path setter; it rejects empty strings as well as null.
            if(string.IsNullOrEmpty(checkString))
            {
                throw new ArgumentException();
            }
        }
    }
}
