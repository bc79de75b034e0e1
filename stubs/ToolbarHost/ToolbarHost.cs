// Part of the plain stand-in for the native toolbar program: the program itself, its start and its typed commands.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading;

namespace NativeToolbar
{
    public sealed class ToolbarHostOptions
    {
        public string Profile = "profile";
        public string Web = "web";
        /// <summary>The host settings file; null for the hostsettings.xml shipped next to the host.</summary>
        public string Settings;
        public TextWriter Out = Console.Out;
        /// <summary>A page to start instead of the toolbar (elmenia: the suggestion drop-down); null for the toolbar.</summary>
        public string Page;
    }

    /// <summary>
    /// The native toolbar program and the browser around it: it lays out the profile, starts the task host and
    /// the toolbar instances, answers their native calls, and takes the user's typed commands.
    /// </summary>
    public sealed partial class ToolbarHost : IDisposable
    {
        private const int LoadTimeoutMs = 60000;
        private readonly ToolbarHostOptions options;
        private readonly List<PluginInstanceHost> instances = new List<PluginInstanceHost>();
        private readonly List<BrowserTab> tabs = new List<BrowserTab>();
        private readonly SeaPortLoggerNode seaPortLogger;
        private readonly object printLock = new object();
        private StringBuilder capture;
        private long lastTabId;
        private DropDownPage dropDown;
        private readonly SearchAppNode searchApp;

        public ToolbarHost(ToolbarHostOptions options)
        {
            this.options = options;
            Profile = Path.GetFullPath(options.Profile);
            string template = Path.Combine(AppContext.BaseDirectory, "profile-template");
            if (!Directory.Exists(Profile))
            {
                if (Directory.Exists(template))
                {
                    AppFileSystem.Copy(template, Profile);
                }
                Directory.CreateDirectory(Profile);
                Print("profile " + Profile + " laid out" + (Directory.Exists(template) ? " from " + template : " empty (no profile-template)"));
            }
            Settings = new HostSettings(options.Settings ?? Path.Combine(AppContext.BaseDirectory, "hostsettings.xml"), Path.Combine(Profile, "hostsettings.xml"));
            Datastore = new Datastore(Profile);
            Registry = new RegistryFile(Path.Combine(Profile, "registry.xml"));
            SystemInformation = new SystemInformationBag(Settings);
            UserSysInfo = new UserSysInfoStore(Path.Combine(Profile, "usersysinfo.xml"));
            seaPortLogger = new SeaPortLoggerNode(Path.Combine(Profile, "seaport.log"));
            Security = new BrowserSecurity(this);
            searchApp = new SearchAppNode(this);
            WebStandIn.Use(Profile, Path.GetFullPath(options.Web));
        }

        public string Profile { get; }
        public HostSettings Settings { get; }
        public Datastore Datastore { get; }
        public RegistryFile Registry { get; }
        public SystemInformationBag SystemInformation { get; }
        public UserSysInfoStore UserSysInfo { get; }
        public EventHub Events { get; } = new EventHub();
        public BrowserSecurity Security { get; }
        public List<string> Launched { get; } = new List<string>();
        public bool Quit { get; private set; }
        public BrowserTab ActiveTab { get; private set; }

        /// <summary>
        /// Starts the task host (Highlander) and the toolbar (Chameleon) as the native program does. Returns false,
        /// having printed why, when a .xap is missing from the profile; throws when a step fails.
        /// </summary>
        public bool Start()
        {
            if (options.Page != null)
            {
                dropDown = new DropDownPage(this, options.Page, Path.GetFullPath(options.Web));
                instances.Add(dropDown.Instance);
                return dropDown.Start();
            }
            string[] missing = new[] { "Highlander", "Chameleon" }.Where(app => !Datastore.FileExists("Applications\\" + app + ".xap")).ToArray();
            foreach (string app in missing)
            {
                Print("missing Applications\\" + app + ".xap in the profile " + Profile + ": nothing to start");
            }
            if (missing.Length > 0)
            {
                return false;
            }
            BrowserTab tab = OpenTab();
            Print("tab " + tab.Id + " published (WEBBROWSER " + tab.Ns + ")");
            StartInstance("taskhost", "Highlander");
            StartInstance("toolbar", "Chameleon");
            return true;
        }

        /// <summary>Runs one typed command; returns what it printed (also written to the options' writer).</summary>
        public string Execute(string line)
        {
            StringBuilder output = new StringBuilder();
            lock (printLock)
            {
                capture = output;
            }
            try
            {
                Command(line.Trim());
            }
            catch (Exception e)
            {
                Print("error: " + e.GetType().Name + ": " + e.Message);
            }
            finally
            {
                lock (printLock)
                {
                    capture = null;
                }
            }
            return output.ToString();
        }

        public void Print(string line)
        {
            lock (printLock)
            {
                options.Out.WriteLine(line);
                options.Out.Flush();
                capture?.AppendLine(line);
            }
        }

        /// <summary>Records the tab's new address and raises BeforeNavigate (1010) and DocumentComplete (1000) on its node.</summary>
        public void Navigate(BrowserTab tab, string url)
        {
            string title = url;
            string page = Uri.TryCreate(url, UriKind.Absolute, out Uri uri) && (uri.Scheme == "http" || uri.Scheme == "https") ? WebStandIn.MapUrl(uri) : null;
            // The title is read from the file the URL maps to, with no request; unlike a browser,
            // a missing page raises no error and leaves the URL as the title.
            if (page != null && File.Exists(page))
            {
                Match match = Regex.Match(File.ReadAllText(page), "<title>(.*?)</title>", RegexOptions.IgnoreCase | RegexOptions.Singleline);
                title = match.Success ? System.Net.WebUtility.HtmlDecode(match.Groups[1].Value.Trim()) : url;
            }
            tab.Url = url;
            tab.Title = title;
            Events.Raise("WEBBROWSER", tab.Ns, 1010, new object[] { url, string.Empty, string.Empty, string.Empty, "GET", url, true, tab.Id });
            Events.Raise("WEBBROWSER", tab.Ns, 1000, new object[] { title, url, true, uri == null ? string.Empty : tab.CookiesOf(uri.Host), tab.Id });
            Security.Navigated(tab);
            Print("tab " + tab.Id + ": navigated to " + url);
            DetectForms(tab, page);
        }

        /// <summary>The directory's nodes: each tab's WEBBROWSER, the SEAPORT_LOGGER, then nodes published by managed code.</summary>
        public NativeObject FindNode(string nodeType, string ns)
        {
            lock (tabs)
            {
                BrowserTab tab = tabs.FirstOrDefault(t => nodeType == "WEBBROWSER" && t.Ns == ns);
                if (tab != null)
                {
                    return tab.Node;
                }
            }
            if (nodeType == "NODETYPE_SEARCHAPP" && ns == "NAMESPACE_SEARCHAPP")
            {
                return searchApp;
            }
            return nodeType == "SEAPORT_LOGGER" && ns == "SEAPORT_LOGGER" ? seaPortLogger : Events.FindManagedNode(nodeType, ns);
        }

        public void Dispose()
        {
            // Open flyout windows close first; closing one ends its instance.
            foreach (PluginInstanceHost flyout in Snapshot().Where(i => i.IsFlyout))
            {
                CloseWindow(flyout);
            }
            WaitPending();
            foreach (PluginInstanceHost instance in Snapshot().Where(i => !i.IsFlyout))
            {
                try
                {
                    if (instance.ApplicationLoaded.IsSet)
                    {
                        instance.InvokeScriptable("App", "PlatformUnloaded");
                    }
                }
                catch (Exception e)
                {
                    Print(instance.Name + ": PlatformUnloaded failed: " + e.Message);
                }
                try
                {
                    instance.Shutdown();
                }
                catch (Exception e)
                {
                    Print(instance.Name + ": shutdown failed: " + e.Message);
                }
            }
            instances.Clear();
        }

        private void StartInstance(string name, string app)
        {
            PluginInstanceHost instance = new PluginInstanceHost(name, AppContext.BaseDirectory) { StartupApp = app, GlobalId = instances.Count + 1 };
            if (name == "toolbar")
            {
                instance.Width = Settings.HostNumber("ToolbarWidth");
                instance.Height = Settings.HostNumber("ToolbarHeight");
            }
            instances.Add(instance);
            LoadInstance(instance, "Toolbar", string.Empty, ActiveTab?.Id);
            if (name == "toolbar")
            {
                instance.SetWidth(instance.Width);
            }
        }

        /// <summary>
        /// Starts the Loader in a new instance as the native program does: PlatformLoaded, ApplicationLoaded, the DPI
        /// scales, CreateInstance(type, data, GlobalId), then CreateContext for each tab and ActivateContext(activeTab).
        /// </summary>
        private void LoadInstance(PluginInstanceHost instance, string type, string data, long? activeTab)
        {
            string name = instance.Name, app = instance.StartupApp;
            Print(name + ": load context created");
            instance.Start("Loader", "Microsoft.Msn.Toolbar.Loader.App", new Dictionary<string, string> { { "StartupApp", app } });
            Print(name + ": Loader started (StartupApp=" + app + ")");
            instance.InvokeScriptable("App", "PlatformLoaded", instance.Wrap(new NativeApp(this, instance)), 0x10000 + instance.GlobalId);
            Print(name + ": PlatformLoaded called, loading Applications\\" + app + ".xap");
            for (int waited = 0; !instance.ApplicationLoaded.Wait(100); waited += 100)
            {
                if (instance.Errors.Count > 0 || waited >= LoadTimeoutMs)
                {
                    throw new InvalidOperationException(name + ": no ApplicationLoaded" + string.Concat(instance.Errors.Select(e => Environment.NewLine + e)));
                }
            }
            Print(name + ": ApplicationLoaded");
            double dpiX = Convert.ToDouble(SystemInformation.read("DPIX") ?? 96.0), dpiY = Convert.ToDouble(SystemInformation.read("DPIY") ?? 96.0);
            instance.InvokeScriptable("App", "SetApplicationDpiScales", dpiX, dpiY, 96.0);
            Print(name + ": SetApplicationDpiScales(" + dpiX + ", " + dpiY + ", 96)");
            Type instanceType = instance.GetType("PlatformExtension", "Microsoft.Msn.PlatformExtension.InstanceType");
            instance.InvokeScriptable("App", "CreateInstance", Convert.ToInt32(Enum.Parse(instanceType, type)), data, instance.GlobalId);
            Print(name + ": CreateInstance(" + type + ", \"" + data + "\", " + instance.GlobalId + ")");
            instance.Rendered = true;
            List<BrowserTab> open;
            lock (tabs)
            {
                open = tabs.ToList();
            }
            foreach (BrowserTab tab in open)
            {
                instance.InvokeScriptable("App", "CreateContext", tab.Id);
                Print(name + ": CreateContext(" + tab.Id + ")");
            }
            if (activeTab != null)
            {
                instance.InvokeScriptable("App", "ActivateContext", activeTab.Value);
                Print(name + ": ActivateContext(" + activeTab.Value + ")");
            }
        }

        private BrowserTab OpenTab()
        {
            BrowserTab tab = new BrowserTab(this, ++lastTabId);
            lock (tabs)
            {
                tabs.Add(tab);
            }
            ActiveTab = tab;
            return tab;
        }

        public PluginInstanceHost Instance(string name)
        {
            PluginInstanceHost instance = Snapshot().FirstOrDefault(i => i.Name == name) ?? throw new ArgumentException("no instance " + name + " (see: instances)");
            return instance.IsFlyout && instance.Closed ? throw new ArgumentException(name + " is closed") : instance;
        }

        private BrowserTab Tab(string number)
        {
            lock (tabs)
            {
                return tabs.FirstOrDefault(t => t.Ns == number) ?? throw new ArgumentException("no tab " + number);
            }
        }

        /// <summary>Calls "App".member(id) on every loaded instance.</summary>
        private void ForEachApp(string member, long id)
        {
            foreach (PluginInstanceHost instance in Snapshot().Where(i => i.ApplicationLoaded.IsSet && !(i.IsFlyout && i.Closed)))
            {
                instance.InvokeScriptable("App", member, id);
                Print(instance.Name + ": " + member + "(" + id + ")");
            }
        }

        private void Command(string line)
        {
            string[] words = line.Split(new[] { ' ', '\t' }, StringSplitOptions.RemoveEmptyEntries);
            string Rest(int skip) => Regex.Match(line, @"^(\S+\s+){" + skip + @"}(.*)$").Groups[2].Value;
            int n = words.Length;
            switch (n == 0 ? string.Empty : words[0])
            {
                case "":
                    break;
                case "instances" when n == 1:
                    foreach (PluginInstanceHost i in Snapshot())
                    {
                        Print(i.Name + " (" + i.StartupApp + ") " + (i.ApplicationLoaded.IsSet ? "loaded" : "loading") + ", window " + i.X + "," + i.Y + " " + i.Width + "x" + i.Height
                            + (i.Visible ? "" : " hidden") + (i.Active ? " active" : "") + (i.Closed ? " closed" : "")
                            + (i.ToolTip == null ? "" : ", tooltip \"" + i.ToolTip + "\"") + ", " + i.Errors.Count + " errors");
                    }
                    break;
                case "tree" when n == 2:
                    Print(Instance(words[1]).DumpTree().TrimEnd());
                    break;
                case "click" when n == 3:
                    Print(Activate(Instance(words[1])).Click(words[2]) ?? "clicked " + words[2]);
                    break;
                case "hover" when n == 3:
                    Print(Instance(words[1]).Hover(words[2]) ?? "mouse over " + words[2]);
                    break;
                case "type" when n >= 4:
                    Print(Activate(Instance(words[1])).TypeText(words[2], Rest(3)) ?? "typed into " + words[2]);
                    break;
                case "key" when n == 4:
                    Print(Activate(Instance(words[1])).PressKey(words[2], words[3]) ?? "pressed " + words[3] + " on " + words[2]);
                    break;
                case "select" when n >= 4:
                    Print(Activate(Instance(words[1])).Select(words[2], Rest(3)) ?? "selected " + Rest(3) + " in " + words[2]);
                    break;
                case "call" when n >= 4:
                    object result = Instance(words[1]).InvokeScriptable(words[2], words[3], words.Skip(4).Select(Argument).ToArray());
                    Print(words[2] + "." + words[3] + " returned " + (result ?? "null"));
                    break;
                case "tab" when n == 2 || n == 3:
                    TabCommand(words);
                    break;
                case "navigate" when n == 2:
                    Navigate(ActiveTab ?? throw new InvalidOperationException("no tab open"), words[1]);
                    break;
                case "event" when n >= 4:
                    Security.Observe(words[1], words[2], int.Parse(words[3], CultureInfo.InvariantCulture), words.Skip(4).Cast<object>().ToArray());
                    int count = Events.Raise(words[1], words[2], int.Parse(words[3], CultureInfo.InvariantCulture), words.Skip(4).Cast<object>().ToArray());
                    Print("event " + words[3] + " sent to " + count + " subscriber(s)");
                    break;
                case "wl" when n >= 2:
                    WindowsLive.Command(words);
                    break;
                case "rewards" when n == 1:
                    Print(SyncRewards());
                    break;
                case "listen" when n == 4:
                    string heard = words[1] + " " + words[2] + " " + words[3];
                    Events.Listen(words[1], words[2], int.Parse(words[3], CultureInfo.InvariantCulture), args => Print("heard " + heard + ": " + string.Join(", ", args)));
                    Print("listening to " + heard);
                    break;
                case "wait" when n == 2:
                    Thread.Sleep(int.Parse(words[1], CultureInfo.InvariantCulture));
                    WaitIdle();
                    Print("waited " + words[1] + " ms");
                    break;
                case "errors" when n == 1:
                    List<string> errors = Snapshot().SelectMany(i => i.Errors.Concat(i.CatastrophicUI).Select(e => i.Name + ": " + e)).ToList();
                    Print(errors.Count == 0 ? "no errors" : string.Join(Environment.NewLine, errors));
                    break;
                case "page" when n >= 2 && dropDown != null:
                    dropDown.Execute(line);
                    break;
                case "quit" when n == 1:
                    Quit = true;
                    break;
                default:
                    Print("unknown command: " + line + " (instances, tree, click, hover, type, key, select, call, tab, navigate, event, listen, wl, rewards, wait, errors, quit)");
                    break;
            }
        }

        private void TabCommand(string[] words)
        {
            if (words[1] == "open")
            {
                BrowserTab tab = OpenTab();
                Print("tab " + tab.Id + " opened");
                ForEachApp("CreateContext", tab.Id);
                ForEachApp("ActivateContext", tab.Id);
                if (words.Length == 3)
                {
                    Navigate(tab, words[2]);
                }
            }
            else if (words[1] == "activate" && words.Length == 3)
            {
                ActiveTab = Tab(words[2]);
                ForEachApp("ActivateContext", ActiveTab.Id);
            }
            else if (words[1] == "close" && words.Length == 3)
            {
                BrowserTab tab = Tab(words[2]);
                Events.Raise("WEBBROWSER", tab.Ns, 7002, new object[] { tab.Url });
                WaitIdle();
                ForEachApp("DestroyContext", tab.Id);
                bool wasActive = ActiveTab == tab;
                lock (tabs)
                {
                    tabs.Remove(tab);
                    ActiveTab = wasActive ? tabs.LastOrDefault() : ActiveTab;
                }
                Print("tab " + tab.Id + " closed");
                if (wasActive && ActiveTab != null)
                {
                    ForEachApp("ActivateContext", ActiveTab.Id);
                }
            }
            else
            {
                Print("usage: tab open [url] | tab activate <n> | tab close <n>");
            }
        }

        /// <summary>Waits until every instance's UI queue is empty, several rounds since events cross instances.</summary>
        private void WaitIdle()
        {
            for (int round = 0; round < 10; round++)
            {
                bool idle = WaitPending();
                foreach (PluginInstanceHost instance in Snapshot().Where(i => !(i.IsFlyout && i.Closed)))
                {
                    idle &= instance.WaitIdle(10000);
                }
                if (idle && round > 0)
                {
                    break;
                }
                Thread.Sleep(10);
            }
        }

        /// <summary>A typed argument: a number, true/false, or else text.</summary>
        private static object Argument(string word)
        {
            if (double.TryParse(word, NumberStyles.Float, CultureInfo.InvariantCulture, out double number))
            {
                return number;
            }
            return bool.TryParse(word, out bool flag) ? flag : (object)word;
        }
    }
}
