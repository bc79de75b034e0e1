namespace Microsoft.Msn.PlatformExtension
{
    using System.Windows;
    using System.Windows.Browser;
    using Microsoft.Msn.ApplicationMgrExtension;

    /// <summary>
    /// Component base for the application manager; it adds one shared ApplicationSdk for all
    /// instances.
    /// </summary>
    public abstract class AppManagerComponentBase : PlatformComponentBase
    {
        /// <summary>
        /// Application Instance
        /// </summary>
        protected static ApplicationSdk AppSdk { get; set; }

        /// <summary>
        /// Method to create the AppMgr managed object
        /// </summary>
        /// <param name="nativeObj">Native object passed in from .js</param>
        public static void CreateManagedObjects(ScriptObject nativeObj)
        {
            // Replaces any earlier instance, so the last native object passed in is the one used
            // by all subclasses.
            AppSdk = new ApplicationSdk(nativeObj);
        }
    }
}
