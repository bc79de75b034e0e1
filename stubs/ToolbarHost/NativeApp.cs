// Part of the plain stand-in for the native toolbar program: the native app object and its bridges.
using System;
using System.IO;
using System.IO.Compression;

namespace NativeToolbar
{
    /// <summary>The native app object handed to PlatformLoaded: bridges, load notice, catastrophic UI and the instance's window.</summary>
    public sealed class NativeApp : NativeObject
    {
        private readonly ToolbarHost host;
        private readonly PluginInstanceHost instance;
        private readonly PlatformBridge platform;
        private readonly CustomBridge custom;

        public NativeApp(ToolbarHost host, PluginInstanceHost instance)
        {
            this.host = host;
            this.instance = instance;
            platform = new PlatformBridge(host, instance);
            custom = new CustomBridge(host);
        }

        public PlatformBridge GetPlatformBridge() => platform;

        public CustomBridge GetCustomBridge() => custom;

        public void ApplicationLoaded() => instance.ApplicationLoaded.Set();

        public void InvokeCatastrophicUI(string source, string version, string exceptionText, uint code)
        {
            string text = "catastrophic UI " + code + " from " + source + " " + version + ": " + exceptionText;
            lock (instance.CatastrophicUI)
            {
                instance.CatastrophicUI.Add(text);
            }
            host.Print(instance.Name + ": " + text.Split('\n')[0].TrimEnd());
        }

        /// <summary>Native extension DLLs do not exist here: null, which the caller reports as not found.</summary>
        public object LoadExtension(string path)
        {
            host.Print(instance.Name + ": LoadExtension " + path + ": not found");
            return null;
        }

        public double GetScrollLines() => host.Settings.HostNumber("ScrollLines");

        public double GetScreenX() => instance.X;

        public double GetScreenY() => instance.Y;

        public double GetWindowWidth() => instance.Width;

        public double GetWindowHeight() => instance.Height;

        public void CloseWindow() => instance.Closed = true;

        public void ShowWindow() => instance.Visible = true;

        public void HideWindow() => instance.Visible = false;

        public void SetActive() => instance.Active = true;

        public void ResizeWindow(double width, double height)
        {
            instance.Width = width;
            instance.Height = height;
        }

        public void MoveWindow(int x, int y, int width, int height)
        {
            instance.X = x;
            instance.Y = y;
            ResizeWindow(width, height);
        }

        public void SetCloseOnDeactivate(bool close) => instance.CloseOnDeactivate = close;

        public void SetToolTipText(string text) => instance.ToolTip = text;

        public void ClearToolTip() => instance.ToolTip = null;

        /// <summary>Registers a hot key; the user presses it with: call &lt;instance&gt; WindowEvents OnHotKey &lt;id&gt;.</summary>
        public double RegisterHotKey(int modifiers, int keyCode)
        {
            host.Print(instance.Name + ": hot key " + (++instance.HotKeys) + " registered (modifiers " + modifiers + ", key " + keyCode + ")");
            return instance.HotKeys;
        }
    }

    /// <summary>The platform bridge (GetPlatformBridge, NativeHost.Platform).</summary>
    public sealed class PlatformBridge : NativeObject
    {
        private readonly ToolbarHost host;
        private readonly PluginInstanceHost instance;
        private readonly EventRegistrar registrar;
        private readonly ObjectDirectory directory;

        public PlatformBridge(ToolbarHost host, PluginInstanceHost instance)
        {
            this.host = host;
            this.instance = instance;
            registrar = new EventRegistrar(host.Events, instance);
            directory = new ObjectDirectory(host, instance);
        }

        public Datastore GetDatastore() => host.Datastore;

        public ProcessLauncher GetProcessLauncher() => new ProcessLauncher(host);

        public SystemInformationBag GetSystemInformation() => host.SystemInformation;

        public EventRegistrar GetEventRegistrar() => registrar;

        public ObjectDirectory GetObjectDirectory() => directory;

        public RegistryStore CreateRegistryStore(string topLevelKey) => new RegistryStore(host.Registry, topLevelKey);

        public void StartPrivateBrowsing() => host.Print(instance.Name + ": StartPrivateBrowsing (a private browser window would open)");

        public void ClearUpdateCEIPKey(string name) => host.Settings.RemoveSystemInformation(name);

        public object GetSigninAssistantInstallStatus() => host.Settings.Host.TryGetValue("SigninAssistantInstallStatus", out object status) ? status : null;

        public void RepairToolbar() => host.Print(instance.Name + ": RepairToolbar (the installer would repair the toolbar)");
    }

    /// <summary>The custom bridge (GetCustomBridge): user sysinfo store, flyouts, application-manager helpers.</summary>
    public sealed class CustomBridge : NativeObject
    {
        private readonly ToolbarHost host;

        public CustomBridge(ToolbarHost host)
        {
            this.host = host;
        }

        public UserSysInfoStore GetUserSysInfoRegStore() => host.UserSysInfo;

        public object CreateFlyout(string xap, string data)
        {
            host.Print("CreateFlyout " + xap + " " + data + ": not yet");
            return null;
        }

        public object CreateModal(string xap, string data)
        {
            host.Print("CreateModal " + xap + " " + data + ": not yet");
            return null;
        }

        public AppFileSystem GetFileSystem() => new AppFileSystem(host.Datastore);

        public AppMgrUtils GetAppMgrUtils() => new AppMgrUtils(host);

        public AppDownloader GetDownloader() => new AppDownloader(host.Datastore);

        /// <summary>Promotes the prepared Updates\ folder to Applications\, as the native side does before a relaunch.</summary>
        public void TriggerApplicationUpdate()
        {
            AppFileSystem.Copy(host.Datastore.Map("Updates"), host.Datastore.Map("Applications"));
            host.Print("TriggerApplicationUpdate: Updates\\ copied to Applications\\ (takes effect at the next start)");
        }
    }

    /// <summary>The process launcher: records and prints the launch; nothing is started.</summary>
    public sealed class ProcessLauncher : NativeObject
    {
        private readonly ToolbarHost host;

        public ProcessLauncher(ToolbarHost host)
        {
            this.host = host;
        }

        public bool LaunchProcessFromRegistry(string hive, string key, string valueName)
        {
            lock (host.Launched)
            {
                host.Launched.Add(hive + "\\" + key + "\\" + valueName);
            }
            host.Print("launch the program named in " + hive + "\\" + key + "\\" + valueName);
            return true;
        }
    }

    /// <summary>The application manager's file system (store-relative paths).</summary>
    public sealed class AppFileSystem : NativeObject
    {
        private readonly Datastore store;

        public AppFileSystem(Datastore store)
        {
            this.store = store;
        }

        public bool CopyFile(string source, string destination)
        {
            if (!store.FileExists(source))
            {
                return false;
            }
            Directory.CreateDirectory(Path.GetDirectoryName(store.Map(destination)));
            File.Copy(store.Map(source), store.Map(destination), true);
            return true;
        }

        public bool CopyFolder(string source, string destination) => store.DirectoryExists(source) && Copy(store.Map(source), store.Map(destination));

        public static bool Copy(string source, string destination)
        {
            if (!Directory.Exists(source))
            {
                return false;
            }
            foreach (string file in Directory.GetFiles(source, "*", SearchOption.AllDirectories))
            {
                string target = Path.Combine(destination, Path.GetRelativePath(source, file));
                Directory.CreateDirectory(Path.GetDirectoryName(target));
                File.Copy(file, target, true);
            }
            return true;
        }
    }

    /// <summary>The application manager's utilities.</summary>
    public sealed class AppMgrUtils : NativeObject
    {
        private readonly ToolbarHost host;

        public AppMgrUtils(ToolbarHost host)
        {
            this.host = host;
        }

        public string GetDefaultBrowserLanguage() => host.Settings.HostString("BrowserLanguage");
    }

    /// <summary>The application manager's package tools. A package (.cab) here is a zip; there are no certificates to check.</summary>
    public sealed class AppDownloader : NativeObject
    {
        private readonly Datastore store;

        public AppDownloader(Datastore store)
        {
            this.store = store;
        }

        public bool VerifyPackageCert(string path) => store.FileExists(path);

        public bool Extract(string cabPath, string extractTo)
        {
            try
            {
                ZipFile.ExtractToDirectory(store.Map(cabPath), store.Map(extractTo), true);
                return true;
            }
            catch (Exception e) when (e is IOException || e is InvalidDataException || e is UnauthorizedAccessException)
            {
                return false;
            }
        }
    }
}
