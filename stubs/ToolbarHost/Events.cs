// Part of the plain stand-in for the native toolbar program: the event registrar, the object directory and its nodes.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;

namespace NativeToolbar
{
    /// <summary>Subscriptions and managed nodes of every instance; events go to each subscriber on its own UI thread.</summary>
    public sealed class EventHub
    {
        private readonly List<Subscription> subscriptions = new List<Subscription>();
        private readonly List<Subscription> nodes = new List<Subscription>();

        public void Subscribe(PluginInstanceHost owner, object target, string method, string nodeType, string ns, int eventId)
        {
            lock (subscriptions)
            {
                subscriptions.Add(new Subscription { Owner = owner, Target = target, Method = method, NodeType = nodeType, Ns = ns, EventId = eventId });
            }
        }

        public void Unsubscribe(object target, string nodeType, string ns, int? eventId)
        {
            lock (subscriptions)
            {
                subscriptions.RemoveAll(s => s.Target == target && (nodeType == null || s.Matches(nodeType, ns, eventId.Value)));
            }
        }

        /// <summary>Queues the event on the UI thread of every subscriber; returns how many there are.</summary>
        public int Raise(string nodeType, string ns, int eventId, object[] args)
        {
            List<Subscription> targets;
            lock (subscriptions)
            {
                targets = subscriptions.Where(s => s.Matches(nodeType, ns, eventId)).ToList();
            }
            foreach (Subscription s in targets)
            {
                if (s.Listener != null)
                {
                    s.Listener(args ?? new object[0]);
                    continue;
                }
                s.Owner.Post(() => Deliver(s, args ?? new object[0]));
            }
            return targets.Count;
        }

        /// <summary>The native program itself listens to an event (the typed command listen): listener gets its arguments.</summary>
        public void Listen(string nodeType, string ns, int eventId, Action<object[]> listener)
        {
            lock (subscriptions)
            {
                subscriptions.Add(new Subscription { Listener = listener, NodeType = nodeType, Ns = ns, EventId = eventId });
            }
        }

        public void RegisterNode(PluginInstanceHost owner, object target, string nodeType, string ns)
        {
            lock (nodes)
            {
                nodes.Add(new Subscription { Owner = owner, Target = target, NodeType = nodeType, Ns = ns });
            }
        }

        public void UnregisterNode(object target)
        {
            lock (nodes)
            {
                nodes.RemoveAll(n => n.Target == target);
            }
        }

        public NativeObject FindManagedNode(string nodeType, string ns)
        {
            lock (nodes)
            {
                Subscription node = nodes.LastOrDefault(n => n.NodeType == nodeType && n.Ns == ns);
                return node == null ? null : new ManagedNode(node.Owner, node.Target);
            }
        }

        /// <summary>Forgets what an instance subscribed and published (it is gone).</summary>
        public void Forget(PluginInstanceHost owner)
        {
            lock (subscriptions)
            {
                subscriptions.RemoveAll(s => s.Owner == owner);
            }
            lock (nodes)
            {
                nodes.RemoveAll(n => n.Owner == owner);
            }
        }

        private static void Deliver(Subscription s, object[] args)
        {
            MethodInfo method = ManagedNode.Method(s.Target, s.Method, args.Length);
            NativeObject.Call(s.Owner, s.Target, method, args);
        }

        private sealed class Subscription
        {
            public PluginInstanceHost Owner;
            public object Target;
            public string Method, NodeType, Ns;
            public int EventId;
            public Action<object[]> Listener;

            public bool Matches(string nodeType, string ns, int eventId) => NodeType == nodeType && Ns == ns && EventId == eventId;
        }
    }

    /// <summary>The event registrar of one instance (GetEventRegistrar).</summary>
    public sealed class EventRegistrar : NativeObject
    {
        private readonly EventHub hub;
        private readonly PluginInstanceHost owner;

        public EventRegistrar(EventHub hub, PluginInstanceHost owner)
        {
            this.hub = hub;
            this.owner = owner;
        }

        public void Subscribe(object target, string callbackMethod, string nodeType, string ns, int eventId) =>
            hub.Subscribe(owner, target, callbackMethod, nodeType, ns, eventId);

        public void Unsubscribe(object target, string nodeType, string ns, int eventId) => hub.Unsubscribe(target, nodeType, ns, eventId);

        public void UnsubscribeAll(object target) => hub.Unsubscribe(target, null, null, null);

        public Broadcaster GetBroadcaster(string nodeType, string ns, int eventId) => new Broadcaster(hub, nodeType, ns);
    }

    /// <summary>Raises an event of one node to every subscriber of every instance.</summary>
    public sealed class Broadcaster : NativeObject
    {
        private readonly EventHub hub;
        private readonly string nodeType, ns;

        public Broadcaster(EventHub hub, string nodeType, string ns)
        {
            this.hub = hub;
            this.nodeType = nodeType;
            this.ns = ns;
        }

        public void DispatchEvent(int eventId, object[] args) => hub.Raise(nodeType, ns, eventId, args);
    }

    /// <summary>The object directory of one instance (GetObjectDirectory).</summary>
    public sealed class ObjectDirectory : NativeObject
    {
        private readonly ToolbarHost host;
        private readonly PluginInstanceHost owner;

        public ObjectDirectory(ToolbarHost host, PluginInstanceHost owner)
        {
            this.host = host;
            this.owner = owner;
        }

        public void RegisterNode(object target, string nodeType, string ns) => host.Events.RegisterNode(owner, target, nodeType, ns);

        public void UnregisterNode(object target) => host.Events.UnregisterNode(target);

        public NativeObject FindNode(string nodeType, string ns) => host.FindNode(nodeType, ns);

        public NativeObject FindChild(NativeObject parentNode, string nodeType, string ns) =>
            parentNode is BrowserNode browser && nodeType == "WEBBROWSER_INFO" && ns == "WEBBROWSER_INFO" ? browser.Tab.Info : null;
    }

    /// <summary>A node published by managed code: Invoke calls the object's method on its owner's UI thread.</summary>
    public sealed class ManagedNode : NativeObject
    {
        private readonly PluginInstanceHost owner;
        private readonly object target;

        public ManagedNode(PluginInstanceHost owner, object target)
        {
            this.owner = owner;
            this.target = target;
        }

        public static MethodInfo Method(object target, string name, int argCount)
        {
            MethodInfo[] methods = target.GetType().GetMethods(BindingFlags.Public | BindingFlags.Instance).Where(m => m.Name == name).ToArray();
            return methods.FirstOrDefault(m => m.GetParameters().Length == argCount) ?? methods.FirstOrDefault()
                ?? throw new MissingMethodException(target.GetType().FullName, name);
        }

        public override object Invoke(PluginInstanceHost caller, string name, object[] args)
        {
            MethodInfo method = Method(target, name, args.Length);
            object result = null;
            owner.Run(() => result = Call(owner, target, method, args));
            return result;
        }
    }

    /// <summary>One browser tab: its address, title, cookies and properties, and its two directory nodes.</summary>
    public sealed class BrowserTab
    {
        public BrowserTab(ToolbarHost host, long id)
        {
            Id = id;
            Node = new BrowserNode(host, this);
            Info = new BrowserInfoNode(host, this);
        }

        public long Id { get; }
        public string Url = string.Empty, Title = string.Empty;
        public double InPrivateMode;
        public bool TheaterMode;
        public Dictionary<string, string> Cookies { get; } = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
        public Dictionary<string, object> Properties { get; } = new Dictionary<string, object>(StringComparer.OrdinalIgnoreCase);
        public BrowserNode Node { get; }
        public BrowserInfoNode Info { get; }

        public string Ns => Id.ToString(CultureInfo.InvariantCulture);

        /// <summary>The cookies of a domain as a page sees them: "name=value; name=value".</summary>
        public string CookiesOf(string domain)
        {
            lock (Cookies)
            {
                return string.Join("; ", Cookies.Where(c => c.Key.StartsWith(domain + "|", StringComparison.OrdinalIgnoreCase))
                    .Select(c => c.Key.Substring(domain.Length + 1) + "=" + c.Value));
            }
        }
    }

    /// <summary>The WEBBROWSER node of a tab: browser commands (DispInvokeAsync) and GetForms.</summary>
    public sealed class BrowserNode : NativeObject
    {
        private readonly ToolbarHost host;

        public BrowserNode(ToolbarHost host, BrowserTab tab)
        {
            this.host = host;
            Tab = tab;
        }

        public BrowserTab Tab { get; }

        public void DispInvokeAsync(string method, object[] args)
        {
            args = args ?? new object[0];
            switch (method)
            {
                case "Navigate":
                    // The flags are BrowserNavConstants; navOpenNewForegroundTab (0x10000) opens the address in a new tab.
                    if ((System.Convert.ToInt64(args.Length > 1 ? args[1] : 0) & 0x10000) != 0)
                    {
                        host.NavigateNewTab((string)args[0]);
                    }
                    else
                    {
                        host.Navigate(Tab, (string)args[0]);
                    }
                    break;
                case "NavigateHomePage":
                    host.Navigate(Tab, host.Settings.HostString("HomePage"));
                    break;
                case "InitializeSecurityCenter":
                    host.Security.RaiseSettings(Tab);
                    break;
                case "EnablePopupBlocker":
                case "EnablePhishingFilter":
                    host.Security.TurnOn(method.Substring("Enable".Length));
                    host.Security.RaiseSettings(Tab);
                    break;
                case "GetPhishSite":
                    host.Security.RaisePhishingSite(Tab);
                    break;
                case "StartPrivateBrowsing":
                case "StopPrivateBrowsing":
                    host.SetPrivateMode(Tab, method == "StartPrivateBrowsing" ? 1 : 0);
                    break;
                case "OpenSettings":
                    host.Print("tab " + Tab.Id + ": the browser's pop-up blocker settings open");
                    host.Security.RaiseSettings(Tab);
                    break;
                default:
                    host.Print("tab " + Tab.Id + ": " + method + "(" + string.Join(", ", args.Select(a => a is object[] list ? string.Join(", ", list) : a)) + ")");
                    break;
            }
        }

        public string GetForms() => string.Empty;
    }

    /// <summary>The WEBBROWSER_INFO node of a tab: what the browser tells about itself and its page.</summary>
    public sealed class BrowserInfoNode : NativeObject
    {
        private readonly ToolbarHost host;
        private readonly BrowserTab tab;

        public BrowserInfoNode(ToolbarHost host, BrowserTab tab)
        {
            this.host = host;
            this.tab = tab;
        }

        public bool GetTheaterMode() => tab.TheaterMode;

        public string GetUrl() => tab.Url;

        public string GetTitle() => tab.Title;

        public string GetBrowserLanguage() => host.Settings.HostString("BrowserLanguage");

        public string GetBrowserVersion() => host.Settings.HostString("BrowserVersion");

        public string GetBrowserInfo() => host.Settings.HostString("BrowserInfo");

        public double GetInPrivateMode() => tab.InPrivateMode;

        public object GetProperty(string name)
        {
            lock (tab.Properties)
            {
                return tab.Properties.TryGetValue(name, out object value) ? value : null;
            }
        }

        public void PutProperty(string name, object[] value)
        {
            lock (tab.Properties)
            {
                tab.Properties[name] = value?.FirstOrDefault();
            }
        }

        public string GetCookie(string domain, string name)
        {
            lock (tab.Cookies)
            {
                return tab.Cookies.TryGetValue(domain + "|" + name, out string data) ? data : null;
            }
        }

        public void SetCookie(string domain, string name, string data)
        {
            lock (tab.Cookies)
            {
                tab.Cookies[domain + "|" + name] = data;
            }
        }
    }

    /// <summary>The SEAPORT_LOGGER node: usage reports are appended to seaport.log in the profile.</summary>
    public sealed class SeaPortLoggerNode : NativeObject
    {
        private readonly string file;

        public SeaPortLoggerNode(string file)
        {
            this.file = file;
        }

        public void DispInvokeAsync(string method, object[] args)
        {
            lock (this)
            {
                File.AppendAllText(file, method + "\t" + string.Join("\t", (args ?? new object[0]).Select(a => System.Convert.ToString(a, CultureInfo.InvariantCulture))) + Environment.NewLine);
            }
        }
    }
}
