namespace Microsoft.Msn.PlatformExtension
{
    using System;
    using System.Windows.Browser;

    /// <summary>
    /// The native host as seen from one Silverlight control: the native app object handed to
    /// PlatformLoaded, the platform bridge it returns, and the event registrar, object directory
    /// and registry stores reached through that bridge.
    /// </summary>
    public class NativeHost : IDisposable
    {
        /// <summary>
        /// Name of the method on the native app object that returns the platform bridge.
        /// </summary>
        private const string GetPlatformBridge = "GetPlatformBridge";
        private const string GetEventRegistrar = "GetEventRegistrar";
        private const string GetObjectDirectory = "GetObjectDirectory";
        private const string CreateRegistryStoreString = "CreateRegistryStore";

        private ScriptObject nativeApp;
        private ScriptObject platform;
        private EventRegistrar eventRegistrar;
        private ObjectDirectory objectDirectory;
        private Registry sharedRegistry;
        private object registryLock = new object();

        /// <summary>
        /// Initializes a new instance of the <see cref="NativeHost"/> class.
        /// </summary>
        /// <param name="nativeApp">The script object representing the native application.</param>
        internal NativeHost(ScriptObject nativeApp)
        {
            if (nativeApp == null)
            {
                throw new ArgumentNullException("nativeApp");
            }

            this.nativeApp = nativeApp;
            this.platform = (ScriptObject)nativeApp.Invoke(GetPlatformBridge);
            if (this.platform == null)
            {
                throw new ObjectDisposedException("platform");
            }

            this.eventRegistrar = new EventRegistrar((ScriptObject)this.platform.Invoke(GetEventRegistrar));
            this.objectDirectory = new ObjectDirectory((ScriptObject)this.platform.Invoke(GetObjectDirectory));
        }

        /// <summary>
        /// Gets the platform bridge script object.
        /// </summary>
        public ScriptObject Platform
        {
            get { return this.platform; }
        }

        /// <summary>
        /// Gets the native app object: the window that hosts this Silverlight control.
        /// </summary>
        public ScriptObject NativeAppHost
        {
            get { return this.nativeApp; }
        }

        /// <summary>
        /// Gets the registrar through which managed objects subscribe to and raise events.
        /// </summary>
        public EventRegistrar EventRegistrar
        {
            get { return this.eventRegistrar; }
        }

        /// <summary>
        /// Gets the directory of named native and managed objects.
        /// </summary>
        public ObjectDirectory ObjectDirectory
        {
            get { return this.objectDirectory; }
        }

        /// <summary>
        /// Gets the registry store for settings shared across components. It is made on first use,
        /// because the Registry constructor reads PlatformApplicationBase.NativeHost, which is not
        /// set while this constructor runs.
        /// </summary>
        public Registry SharedRegistry
        {
            get
            {
                lock (this.registryLock)
                {
                    if (this.sharedRegistry == null)
                    {
                        this.sharedRegistry = new Registry(PlatformExtensionCommon.SharedRegistryTopLevelKey);
                    }

                    return this.sharedRegistry;
                }
            }
        }

        /// <summary>
        /// Creates a native registry store rooted at the given top-level key.
        /// </summary>
        /// <param name="topLevelKey">name of the top-level key</param>
        /// <returns>the native registry store</returns>
        public ScriptObject CreateRegistryStore(string topLevelKey)
        {
            return (ScriptObject)this.platform.Invoke(CreateRegistryStoreString, topLevelKey);
        }

        /// <summary>
        /// Releases the shared registry store. The registrar and directory stay usable, since
        /// sessions are torn down after the host is disposed.
        /// </summary>
        public void Dispose()
        {
            lock (this.registryLock)
            {
                if (this.sharedRegistry != null)
                {
                    this.sharedRegistry.Dispose();
                    this.sharedRegistry = null;
                }
            }

            GC.SuppressFinalize(this);
        }
    }
}
