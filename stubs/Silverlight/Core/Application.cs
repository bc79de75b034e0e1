// Plain stand-in for the Silverlight runtime: Application, its host, resources in assemblies and .xap zips, AssemblyPart.
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using System.Reflection;
using System.Reflection.Metadata;
using System.Reflection.PortableExecutable;
using System.Runtime.CompilerServices;
using System.Runtime.Loader;
using System.Windows.Interop;
using System.Windows.Resources;

namespace System.Windows
{
    public class Application
    {
        private static readonly object Sync = new object();
        private static readonly List<Application> Instances = new List<Application>();
        private static readonly SilverlightHost SharedHost = new SilverlightHost();
        private static Application current;
        private static UIElement rootVisual;

        private ResourceDictionary resources = new ResourceDictionary();

        public Application()
        {
            lock (Sync)
            {
                if (current == null)
                    current = this;
                Instances.Add(this);
            }
        }

        public event StartupEventHandler Startup;
        public event EventHandler Exit;
        public event EventHandler<ApplicationUnhandledExceptionEventArgs> UnhandledException;

        // The first Application constructed in this plug-in instance.
        public static Application Current
        {
            get { return current; }
        }

        public SilverlightHost Host
        {
            get { return SharedHost; }
        }

        public ResourceDictionary Resources
        {
            get { return this.resources; }
        }

        // One root visual per plug-in instance, whichever Application object sets or reads it.
        public UIElement RootVisual
        {
            get { return rootVisual; }
            // This stub lets the root visual be replaced any number of times, each time handing
            // the old and new roots to LayoutManager, unlike Silverlight, which lets RootVisual be
            // set only once.
            set
            {
                UIElement old = rootVisual;
                rootVisual = value;
                LayoutManager.SetRoot(old, value);
            }
        }

        internal static SilverlightHost CurrentHost
        {
            get { return SharedHost; }
        }

        internal static Application[] All
        {
            get
            {
                lock (Sync)
                {
                    return Instances.ToArray();
                }
            }
        }

        public static void LoadComponent(object component, Uri resourceLocator)
        {
            Xaml.XamlLoader.LoadComponent(component, resourceLocator);
        }

        // "/Asm;component/path" (or "Asm;component/path"): a resource embedded in assembly Asm; a plain relative
        // path: a resource of the application's assembly. Null when there is none.
        public static StreamResourceInfo GetResourceStream(Uri uriResource)
        {
            if (uriResource == null)
                throw new ArgumentNullException("uriResource");
            string text = uriResource.OriginalString;
            string assemblyName;
            string path;
            int marker = text.IndexOf(";component/", StringComparison.OrdinalIgnoreCase);
            if (marker >= 0)
            {
                assemblyName = text.Substring(0, marker).TrimStart('/');
                path = text.Substring(marker + ";component/".Length);
            }
            else
            {
                // A plain relative path is read from the application's own assembly in this stub,
                // unlike Silverlight, which looks for it among the files of the .xap package.
                Application app = current;
                if (app == null)
                    return null;
                assemblyName = app.GetType().Assembly.GetName().Name;
                path = text.TrimStart('/');
            }
            Assembly assembly = FindAssembly(assemblyName);
            if (assembly == null)
                return null;
            // The resource is found by matching the assembly's manifest resource names, with
            // ContentType left null, unlike Silverlight, which reads Resource items from the
            // assembly's compiled .g.resources.
            Stream stream = OpenManifestResource(assembly, path);
            return stream == null ? null : new StreamResourceInfo(stream, null);
        }

        // An entry of a zip (.xap) package: a fresh copy each call; the package stream is rewound and left open.
        public static StreamResourceInfo GetResourceStream(StreamResourceInfo zipPackageStreamResourceInfo, Uri uriResource)
        {
            if (zipPackageStreamResourceInfo == null)
                throw new ArgumentNullException("zipPackageStreamResourceInfo");
            if (uriResource == null)
                throw new ArgumentNullException("uriResource");
            Stream zip = zipPackageStreamResourceInfo.Stream;
            if (!zip.CanSeek)
                zip = SeekableCopies.GetValue(zip, CopyOf);
            string part = uriResource.OriginalString.Replace('\\', '/').TrimStart('/');
            lock (zip)
            {
                zip.Position = 0;
                using (ZipArchive archive = new ZipArchive(zip, ZipArchiveMode.Read, true))
                {
                    foreach (ZipArchiveEntry entry in archive.Entries)
                    {
                        if (!string.Equals(entry.FullName.Replace('\\', '/'), part, StringComparison.OrdinalIgnoreCase))
                            continue;
                        MemoryStream copy = new MemoryStream();
                        using (Stream s = entry.Open())
                            s.CopyTo(copy);
                        copy.Position = 0;
                        zip.Position = 0;
                        return new StreamResourceInfo(copy, null);
                    }
                }
                zip.Position = 0;
            }
            return null;
        }

        // A package stream that cannot seek is read once into memory, then reused for each entry.
        private static readonly ConditionalWeakTable<Stream, Stream> SeekableCopies = new ConditionalWeakTable<Stream, Stream>();

        private static Stream CopyOf(Stream stream)
        {
            MemoryStream copy = new MemoryStream();
            stream.CopyTo(copy);
            return copy;
        }

        // The assembly of that simple name in this plug-in's load context, loading it by name when not loaded yet.
        internal static Assembly FindAssembly(string simpleName)
        {
            AssemblyLoadContext alc = StandInLoadContext;
            foreach (Assembly a in alc.Assemblies)
                if (string.Equals(a.GetName().Name, simpleName, StringComparison.OrdinalIgnoreCase))
                    return a;
            if (string.Equals(simpleName, "System.Windows.Controls", StringComparison.OrdinalIgnoreCase) ||
                string.Equals(simpleName, "System.Windows", StringComparison.OrdinalIgnoreCase))
                return typeof(Application).Assembly;
            try
            {
                return alc.LoadFromAssemblyName(new AssemblyName(simpleName));
            }
            catch (IOException)
            {
                return null;
            }
            catch (BadImageFormatException)
            {
                return null;
            }
        }

        internal static AssemblyLoadContext StandInLoadContext
        {
            get { return AssemblyLoadContext.GetLoadContext(typeof(Application).Assembly) ?? AssemblyLoadContext.Default; }
        }

        // The embedded resource whose logical name is path (ignoring case and slash direction), or null.
        internal static Stream OpenManifestResource(Assembly assembly, string path)
        {
            string wanted = path.Replace('\\', '/').TrimStart('/');
            foreach (string name in assembly.GetManifestResourceNames())
            {
                if (string.Equals(name.Replace('\\', '/').TrimStart('/'), wanted, StringComparison.OrdinalIgnoreCase))
                    return assembly.GetManifestResourceStream(name);
            }
            return null;
        }

        internal void RaiseStartup()
        {
            if (this.Startup != null)
                this.Startup(this, new StartupEventArgs());
        }

        internal static void RaiseExit()
        {
            foreach (Application app in All)
            {
                if (app.Exit != null)
                    app.Exit(app, EventArgs.Empty);
            }
        }

        // An exception escaped a dispatcher operation or timer: every Application's UnhandledException handlers
        // run; one left unhandled is recorded for the host.
        internal static void ReportUnhandled(Exception exception)
        {
            ApplicationUnhandledExceptionEventArgs args = new ApplicationUnhandledExceptionEventArgs(exception, false);
            foreach (Application app in All)
            {
                if (app.UnhandledException == null)
                    continue;
                try
                {
                    app.UnhandledException(app, args);
                }
                catch (Exception inner)
                {
                    Hosting.PluginInstance.AddError(inner);
                }
            }
            if (!args.Handled)
                Hosting.PluginInstance.AddError(exception);
        }
    }

    public sealed class Deployment : DependencyObject
    {
        private static readonly Deployment Instance = new Deployment();

        private Deployment()
        {
        }

        public static Deployment Current
        {
            get { return Instance; }
        }
    }

    public class AssemblyPart : DependencyObject
    {
        public AssemblyPart()
        {
        }

        // Returns the already loaded assembly of the stream's name, else loads the stream into this plug-in's context.
        public Assembly Load(Stream assemblyStream)
        {
            if (assemblyStream == null)
                throw new ArgumentNullException("assemblyStream");
            MemoryStream copy = new MemoryStream();
            assemblyStream.CopyTo(copy);
            string name;
            copy.Position = 0;
            using (PEReader pe = new PEReader(copy, PEStreamOptions.LeaveOpen))
            {
                MetadataReader md = pe.GetMetadataReader();
                name = md.GetString(md.GetAssemblyDefinition().Name);
            }
            AssemblyLoadContext alc = Application.StandInLoadContext;
            foreach (Assembly a in alc.Assemblies)
                if (string.Equals(a.GetName().Name, name, StringComparison.OrdinalIgnoreCase))
                    return a;
            copy.Position = 0;
            return alc.LoadFromStream(copy);
        }
    }
}

namespace System.Windows.Interop
{
    public class SilverlightHost
    {
        private IDictionary<string, string> initParams = new Dictionary<string, string>();

        internal SilverlightHost()
        {
        }

        public IDictionary<string, string> InitParams
        {
            get { return this.initParams; }
        }

        internal void SetInitParams(IDictionary<string, string> values)
        {
            this.initParams = new Dictionary<string, string>(values ?? new Dictionary<string, string>());
        }
    }
}

namespace System.Windows.Resources
{
    public class StreamResourceInfo
    {
        public StreamResourceInfo(Stream stream, string contentType)
        {
            this.Stream = stream;
            this.ContentType = contentType;
        }

        public Stream Stream { get; private set; }
        public string ContentType { get; private set; }
    }
}
