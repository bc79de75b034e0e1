using System;
using System.Windows;
using System.Windows.Browser;
using System.IO;

namespace Microsoft.Msn.PlatformExtension
{
    public class CustomDll
    {
        private const string LoadExtensionString  = "LoadExtension";
        private string name;
        private string path;

        internal CustomDll(string name, string path)
        {
            this.name = name;
            this.path = path;
        }

        #region Getters

        /// <summary>
        /// Getter for customDLL Name
        /// </summary>
        public string Name
        {
            get
            {
                return name;
            }
        }

        /// <summary>
        /// Getter for customDLL Path
        /// </summary>
        public string Path
        {
            get
            {
                return path;
            }
        }

        #endregion

        /// <summary>
        /// Static factory method to create CustomDLL
        /// </summary>
        /// <param name="guid">Client Guid</param>
        /// <param name="name">CustomDLL name</param>
        /// <param name="path">CustomDLL path</param>
        /// <returns>CustomDll object or null</returns>
        public static CustomDll CreateCustomDll(Guid guid, string name, string path)
        {
            // Only the component named "AppManager" may create instances; others get null.
            if ("AppManager" == PlatformApplicationBase.Current.GetComponentData(guid).Name)
            {
                return new CustomDll(name, path);
            }
            else
            {
                return null;
            }
        }

        /// <summary>
        /// This method will clone the object
        /// </summary>
        public CustomDll Clone()
        {
            return new CustomDll(name, path);
        }

        /// <summary>
        /// This method will load the custom DLL through the native JavaScript
        /// </summary>
        /// <returns>A ScriptObject representing the entry function of the dynamically loaded library</returns>
        public ScriptObject Load()
        {
            // The path is always taken relative to the Applications folder using a backslash
            // separator.
            object[] args = { ("Applications\\" + Path) };
            ScriptObject extensionObj = (ScriptObject)PlatformApplicationBase.NativeApp.Invoke(LoadExtensionString, args);
            if (extensionObj == null)
            {
                // A null result from the native loader is reported as a missing file.
                throw new FileNotFoundException();
            }
            return extensionObj;
        }
    }
}
