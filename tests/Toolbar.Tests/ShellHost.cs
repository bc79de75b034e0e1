// Test helper: starts the real program (the shell .xap files of the build) through the host stand-in in-process, on a
// fresh profile laid out from the host's profile-template, after the test has prepared the profile and the web folder.
using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Text;
using NativeToolbar;
using Xunit;

namespace Toolbar.Tests
{
    public sealed class ShellHost : IDisposable
    {
        private readonly string root = Path.Combine(Path.GetTempPath(), "toolbar-shell-" + Guid.NewGuid().ToString("N"));
        private readonly StringWriter text = new StringWriter();
        private readonly TextWriter output;

        public ShellHost()
        {
            Profile = Path.Combine(root, "profile");
            Web = Path.Combine(root, "web");
            AppFileSystem.Copy(Path.Combine(AppContext.BaseDirectory, "profile-template"), Profile);
            Directory.CreateDirectory(Web);
            output = TextWriter.Synchronized(text);
        }

        public string Profile { get; }
        public string Web { get; }
        public ToolbarHost Host { get; private set; }
        /// <summary>Everything the host printed so far.</summary>
        public string Output
        {
            get
            {
                lock (output)
                {
                    return text.ToString();
                }
            }
        }

        /// <summary>Starts the program (again, after Stop) on the profile as it is; the commands run before the start (e.g. listen).</summary>
        public void Start(params string[] commands)
        {
            Host = new ToolbarHost(new ToolbarHostOptions { Profile = Profile, Web = Web, Out = output });
            foreach (string command in commands)
            {
                Host.Execute(command);
            }
            Assert.True(Host.Start());
        }

        public void Stop()
        {
            Host.Dispose();
            Host = null;
        }

        /// <summary>Lets the program run until done() or 30 s have passed; returns done().</summary>
        public bool Until(Func<bool> done)
        {
            for (int waited = 0; !Try(done) && waited < 30000; waited += 100)
            {
                Host.Execute("wait 100");
            }
            return Try(done);
        }

        /// <summary>A file the program is writing at that moment, or a value not written yet, reads as not done yet.</summary>
        private static bool Try(Func<bool> done)
        {
            try
            {
                return done();
            }
            catch (Exception e) when (e is IOException || e is FormatException)
            {
                return false;
            }
        }

        public string ProfileFile(string path) => File.ReadAllText(Path.Combine(Profile, path));

        public void ProfileFile(string path, string text) => Write(Path.Combine(Profile, path), Encoding.UTF8.GetBytes(text));

        /// <summary>The application manager's count of failed updates in storage (root of the store, version independent); -1 while there is none.</summary>
        public int FailedUpdates()
        {
            try
            {
                return new BinaryReader(new MemoryStream(File.ReadAllBytes(Path.Combine(Profile, "VersionIndependent", "Updates", "FailedUpdates")))).ReadInt32();
            }
            catch (Exception e) when (e is IOException)
            {
                return -1;
            }
        }

        /// <summary>Lets the next update check run one second after the start, as a stored interval the launch takes once.</summary>
        public void CheckSoon()
        {
            MemoryStream value = new MemoryStream();
            new BinaryWriter(value).Write(TimeSpan.FromSeconds(1).Ticks.ToString());
            Write(Path.Combine(Profile, "VersionIndependent", "Updates", "UpdateInterval"), value.ToArray());
        }

        /// <summary>A cabinet in the web folder at url's place holding the named files (name, text, name, text ...).</summary>
        public void WebCabinet(string url, params string[] files)
        {
            string folder = Path.Combine(root, "cab-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(folder);
            ProcessStartInfo gcab = new ProcessStartInfo("gcab") { WorkingDirectory = folder };
            gcab.ArgumentList.Add("-c");
            gcab.ArgumentList.Add("-n");
            gcab.ArgumentList.Add(WebPath(url));
            for (int i = 0; i < files.Length; i += 2)
            {
                File.WriteAllText(Path.Combine(folder, files[i]), files[i + 1]);
                gcab.ArgumentList.Add(files[i]);
            }
            Directory.CreateDirectory(Path.GetDirectoryName(WebPath(url)));
            using Process process = Process.Start(gcab);
            process.WaitForExit();
            Assert.Equal(0, process.ExitCode);
        }

        public string WebPath(string url) => Path.Combine(Web, new Uri(url).Host, new Uri(url).AbsolutePath.Trim('/'));

        public void WebFile(string url, string text) => Write(WebPath(url), Encoding.UTF8.GetBytes(text));

        public void Dispose()
        {
            Host?.Dispose();
            try
            {
                Directory.Delete(root, true);
            }
            catch (Exception e) when (e is IOException || e is FormatException)
            {
            }
        }

        private static void Write(string path, byte[] data)
        {
            Directory.CreateDirectory(Path.GetDirectoryName(path));
            File.WriteAllBytes(path, data);
        }
    }
}
