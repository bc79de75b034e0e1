// Part of the plain stand-in for the native toolbar program: the native app object and its bridges.
using System;
using System.ComponentModel;
using System.Diagnostics;
using System.IO;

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

        /// <summary>Native extension DLLs do not exist here: the security center's is played by SecurityExtension;
        /// any other is null, which the caller reports as not found.</summary>
        public object LoadExtension(string path)
        {
            if (SecurityExtension.IsPath(path))
            {
                return new SecurityExtension(host);
            }
            NativeObject extension = host.ComponentExtension(path);
            if (extension != null)
            {
                return extension;
            }
            host.Print(instance.Name + ": LoadExtension " + path + ": not found");
            return null;
        }

        public double GetScrollLines() => host.Settings.HostNumber("ScrollLines");

        public double GetScreenX() => instance.X;

        public double GetScreenY() => instance.Y;

        public double GetWindowWidth() => instance.Width;

        public double GetWindowHeight() => instance.Height;

        public void CloseWindow() => host.CloseWindow(instance);

        public void ShowWindow() => instance.Visible |= !instance.Closed;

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

        /// <summary>IE's InPrivate browsing: a new private browser window, played by a new active tab in private mode.</summary>
        public void StartPrivateBrowsing() => host.OpenPrivateTab();

        /// <summary>The drag image of a dragged button (screen pixels); the drop is played by the DragDropBridge calls.</summary>
        public void CaptureDragImage(int x, int y, int width, int height) => host.Print(instance.Name + ": drag image " + x + "," + y + " " + width + "x" + height);

        /// <summary>The native drag loop: it ends at once here; the user drops with: call &lt;instance&gt; DragDropBridge ...</summary>
        public void BeginDragDrop(string id) => host.Print(instance.Name + ": dragging " + id);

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

        /// <summary>A new flyout window with its own instance of the .xap (see ToolbarHost.OpenFlyout); the rectangle is left, top, right, bottom.</summary>
        public FlyoutWindow CreateFlyout(string xap, string data, int globalId, double left, double top, double right, double bottom, int style, int extStyle, long sessionId, double maxWidth, double maxHeight) =>
            host.OpenFlyout(xap, data, globalId, left, top, right, bottom, sessionId, false);

        public FlyoutWindow CreateModal(string xap, string data, int globalId, double left, double top, double right, double bottom, int style, int extStyle, long sessionId, double maxWidth, double maxHeight) =>
            host.OpenFlyout(xap, data, globalId, left, top, right, bottom, sessionId, true);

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

    /// <summary>The process launcher: records and prints the launch, which succeeds when registry.xml holds the value; nothing is started.</summary>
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
            bool found = host.Registry.Exists(hive + "\\" + key, valueName);
            host.Print("launch the program named in " + hive + "\\" + key + "\\" + valueName + (found ? "" : ": no such value in registry.xml, nothing launched"));
            return found;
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

    /// <summary>
    /// The application manager's package tools. A package is a cabinet (.cab); the cabinet tool gcab (Debian package
    /// gcab) lists and extracts it. There are no certificates here: a package passes the check when it is a readable cabinet.
    /// </summary>
    public sealed class AppDownloader : NativeObject
    {
        private readonly Datastore store;

        public AppDownloader(Datastore store)
        {
            this.store = store;
        }

        public bool VerifyPackageCert(string path) => store.FileExists(path) && Cabinet("-t", store.Map(path));

        public bool Extract(string cabPath, string extractTo) => store.FileExists(cabPath) && Cabinet("-x", "-C", store.Map(extractTo), store.Map(cabPath));

        /// <summary>Runs gcab; true when it succeeds.</summary>
        private static bool Cabinet(params string[] arguments)
        {
            ProcessStartInfo start = new ProcessStartInfo("gcab") { RedirectStandardOutput = true, RedirectStandardError = true };
            foreach (string argument in arguments)
            {
                start.ArgumentList.Add(argument);
            }
            try
            {
                using (Process process = Process.Start(start))
                {
                    process.StandardOutput.ReadToEnd();
                    process.StandardError.ReadToEnd();
                    process.WaitForExit();
                    return process.ExitCode == 0;
                }
            }
            catch (Win32Exception e)
            {
                throw new InvalidOperationException("gcab is needed to read cabinets (apt-get install gcab): " + e.Message, e);
            }
        }
    }
}
