/*
 * Bootstraps a toolbar application in Silverlight. At startup it installs an empty root visual,
 * and it registers itself with script as "App" so the host can call PlatformLoaded. That call
 * picks a XAP and an entry assembly, saves them in static fields together with the platform object
 * and window handle, and starts an asynchronous read of the XAP. When the read completes, the
 * assemblies named in the manifest are loaded, the entry class is created as IPlatformApplication
 * and given the platform and handle, and the platform is sent ApplicationLoaded.
 */
using System;
using System.IO;
using System.Net;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Ink;
using System.Windows.Media.Animation;
using System.Windows.Resources;
using System.Windows.Browser;
using System.Reflection;
using Microsoft.Msn.PlatformExtension;

namespace Microsoft.Msn.Toolbar.Loader
{
    public partial class App
    {
        /// <summary>
        /// These fields are static because the static XapStreamLoaded callback reads them after
        /// PlatformLoaded has returned.
        /// </summary>
        private static string entryClass;
        private static string asmName;
        private static int hwnd;
        private static ScriptObject platform;

        public App()
        {
            this.Startup += this.Application_Startup;
            this.Exit += this.Application_Exit;
            this.UnhandledException += this.Application_UnhandledException;

            HtmlPage.RegisterScriptableObject("App", this);

            this.InitializeComponent();
            // Shares this application's resource dictionary through the static Rsrc property.
            PlatformApplicationCore.Rsrc = this.Resources;
        }

        [ScriptableMember]
        public void PlatformLoaded(ScriptObject platform, int hwnd)
        {
            ScriptObject nativeSdk = (ScriptObject)platform.Invoke("GetPlatformBridge", new object[] {});
            string assemblyXap = @"Applications\Chameleon.xap";
            string asmName = @"Chameleon.dll";
            string entryClass = "Microsoft.Toolbar.Chameleon.App";
            // Highlander keeps the Chameleon entry class name; only the XAP path and the assembly
            // name change.
            if (Application.Current.Host.InitParams["StartupApp"] == "Highlander")
            {
                assemblyXap = @"Applications\Highlander.xap";
                asmName = @"Highlander.dll";
            }
            App.entryClass = entryClass;
            App.asmName = asmName;
            App.platform = platform;
            App.hwnd = hwnd;
            // Disposing the store right after starting the read is harmless, since the read runs
            // on its own WebClient and Dispose only clears the manager.
            using (PlatformStorageCore platformStore = new PlatformStorageCore(nativeSdk))
            {
                platformStore.OpenReadOnlyStream(assemblyXap, XapStreamLoaded);
            }
            nativeSdk = null;
        }

        private static void XapStreamLoaded(object sender, OpenReadCompletedEventArgs e)
        {
            Stream zipStream = e.Result;
            if (zipStream == null)
                throw new ArgumentException("Xap stream was not loaded");

            // Manifest assemblies are loaded first, so the entry assembly's dependencies are
            // already present when the entry class is created.
            LoadAssemblies(zipStream);
            StreamResourceInfo entryStream = Application.GetResourceStream(new StreamResourceInfo(zipStream, null), new Uri(asmName, UriKind.Relative));
            AssemblyPart entryAssembly = new AssemblyPart();
            Assembly asm = entryAssembly.Load(entryStream.Stream);
            IPlatformApplication entryApp = asm.CreateInstance(entryClass) as IPlatformApplication;
            // The platform and handle saved by PlatformLoaded are forwarded unchanged to the
            // loaded application.
            entryApp.PlatformLoaded(platform, hwnd);
            platform.Invoke("ApplicationLoaded");
            platform = null;
        }

        private static void LoadAssemblies(Stream xapStream)
        {
            StreamResourceInfo zipResource = new StreamResourceInfo(xapStream, null);
            StreamResourceInfo appManifest = Application.GetResourceStream(zipResource, new Uri("AppManifest.xaml", UriKind.Relative));
            using (System.Xml.XmlReader r = System.Xml.XmlReader.Create(appManifest.Stream))
            {
                // The Source attribute of each AssemblyPart element names an assembly inside the
                // XAP; names with no matching resource are skipped.
                while (r.ReadToFollowing("AssemblyPart"))
                {
                    r.MoveToAttribute("Source");
                    StreamResourceInfo asmStream = Application.GetResourceStream(new StreamResourceInfo(xapStream, null), new Uri(r.Value, UriKind.Relative));
                    AssemblyPart asmPart = new AssemblyPart();
                    if (asmStream != null)
                        asmPart.Load(asmStream.Stream);
                }
            }
        }

        private void Application_Startup(object sender, StartupEventArgs e)
        {
            // Load the main control here
            this.RootVisual = new PlatformApplicationRootVisual();
        }

        private void Application_Exit(object sender, EventArgs e)
        {
        }

        private void Application_UnhandledException(object sender, ApplicationUnhandledExceptionEventArgs e)
        {
        }
    }
}
