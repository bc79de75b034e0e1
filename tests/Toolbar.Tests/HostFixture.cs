// Test helper: starts the program through the host stand-in in-process, on a fresh profile and web folder.
using System;
using System.IO;
using System.IO.Compression;
using System.Reflection;
using NativeToolbar;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Toolbar.Tests
{
    /// <summary>
    /// Shared by every test class in the "probe" collection. xUnit creates it once before the first
    /// of those tests and disposes it after the last, and the assembly attribute stops the
    /// collections from running in parallel.
    /// </summary>
    public sealed class ProbeHost : IDisposable
    {
        public ProbeHost()
        {
            string root = Path.Combine(Path.GetTempPath(), "toolbar-tests-" + Guid.NewGuid().ToString("N"));
            Profile = Path.Combine(root, "profile");
            Web = Path.Combine(root, "web");
            // ZipFile.Open in Create mode does not create folders, so Applications must exist
            // before PackProbe runs.
            Directory.CreateDirectory(Path.Combine(Profile, "Applications"));
            Directory.CreateDirectory(Web);
            // Both packages hold this test assembly under the app's name, with the same entry
            // type.
            PackProbe("Highlander");
            PackProbe("Chameleon");
            Out = new StringWriter();
            Host = new ToolbarHost(new ToolbarHostOptions { Profile = Profile, Web = Web, Out = Out });
            // The fixture fails at construction if the host cannot start.
            Assert.True(Host.Start());
        }

        public string Profile { get; }
        public string Web { get; }
        public StringWriter Out { get; }
        public ToolbarHost Host { get; }

        /// <summary>Calls a static method of the probe application inside an instance, from a non-UI thread.</summary>
        public object Probe(string instance, string method, params object[] args)
        {
            // The type is looked up inside the running instance, not in this test's own load of
            // the assembly.
            Type probe = Host.Instance(instance).GetType("Toolbar.Tests", "Microsoft.Toolbar.Chameleon.App");
            try
            {
                return probe.GetMethod(method).Invoke(null, args);
            }
            catch (TargetInvocationException e)
            {
                // Rethrows the probe's own exception so the test reports it rather than the
                // reflection wrapper.
                throw e.InnerException;
            }
        }

        public void WebFile(string relativePath, string text)
        {
            string path = Path.Combine(Web, relativePath);
            // Creates any missing parent folders of the relative path under Web.
            Directory.CreateDirectory(Path.GetDirectoryName(path));
            File.WriteAllText(path, text);
        }

        public void Dispose()
        {
            Host.Dispose();
        }

        /// <summary>The probe assembly packed as the shell's .xap, as the Loader reads it.</summary>
        private void PackProbe(string app)
        {
            using ZipArchive xap = ZipFile.Open(Path.Combine(Profile, "Applications", app + ".xap"), ZipArchiveMode.Create);
            using (StreamWriter manifest = new StreamWriter(xap.CreateEntry("AppManifest.xaml").Open()))
            {
                // The manifest names the assembly part app.dll, which is the entry the next step
                // adds.
                manifest.Write("<Deployment xmlns=\"http://schemas.microsoft.com/client/2007/deployment\" xmlns:x=\"http://schemas.microsoft.com/winfx/2006/xaml\" EntryPointAssembly=\"" + app +
                    "\" EntryPointType=\"Microsoft.Toolbar.Chameleon.App\"><Deployment.Parts><AssemblyPart x:Name=\"" + app + "\" Source=\"" + app + ".dll\" /></Deployment.Parts></Deployment>");
            }
            // Packs the currently loaded test assembly file as app.dll.
            xap.CreateEntryFromFile(typeof(ProbeHost).Assembly.Location, app + ".dll");
        }
    }

    /// <summary>
    /// Binds the collection name used in [Collection("probe")] to the ProbeHost fixture.
    /// </summary>
    [CollectionDefinition("probe")]
    public sealed class ProbeCollection : ICollectionFixture<ProbeHost>
    {
    }
}
