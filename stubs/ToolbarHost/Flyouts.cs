// Part of the plain stand-in for the native toolbar program: flyout windows, each a plug-in instance of its own.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;

namespace NativeToolbar
{
    public sealed partial class ToolbarHost
    {
        private readonly List<Task> pending = new List<Task>();
        private readonly Dictionary<PluginInstanceHost, Task> loads = new Dictionary<PluginInstanceHost, Task>();
        private int lastFlyout;
        private PluginInstanceHost active;

        /// <summary>
        /// The custom bridge's CreateFlyout/CreateModal: a new window with its own instance, "flyout1", "flyout2", ...,
        /// in which the Loader loads the .xap (StartupApp = its name) and which gets CreateInstance(Flyout, data,
        /// globalId) and the caller's tab (sessionId) as its active context. Returns the window at once; the instance
        /// starts in the background (wait lets it finish). The window shows when the flyout calls ShowWindow.
        /// </summary>
        public FlyoutWindow OpenFlyout(string xap, string data, int globalId, double left, double top, double right, double bottom, long sessionId, bool modal)
        {
            PluginInstanceHost instance = new PluginInstanceHost("flyout" + Interlocked.Increment(ref lastFlyout), AppContext.BaseDirectory)
            {
                StartupApp = Path.GetFileNameWithoutExtension(xap),
                GlobalId = globalId,
                IsFlyout = true,
                Visible = false,
                X = left,
                Y = top,
                Width = right - left,
                Height = bottom - top,
            };
            lock (instances)
            {
                instances.Add(instance);
            }
            Print(instance.Name + ": " + (modal ? "CreateModal " : "CreateFlyout ") + xap + " " + data + ", window " + left + "," + top + " " + instance.Width + "x" + instance.Height);
            Task load = Later(instance.Name, () => LoadInstance(instance, "Flyout", data, sessionId));
            lock (loads)
            {
                loads[instance] = load;
            }
            Activate(instance, true);
            return new FlyoutWindow(this, instance);
        }

        /// <summary>
        /// A window closes (CloseWindow, or Close on a flyout window). A flyout's instance then ends as the native
        /// program ends it: PlatformUnloaded, and its load context goes away.
        /// </summary>
        public void CloseWindow(PluginInstanceHost instance)
        {
            lock (instance)
            {
                if (instance.Closed)
                {
                    return;
                }
                instance.Closed = true;
            }
            if (!instance.IsFlyout)
            {
                return;
            }
            instance.Visible = false;
            Print(instance.Name + ": window closed");
            Task load;
            lock (loads)
            {
                loads.TryGetValue(instance, out load);
            }
            Later(instance.Name, () =>
            {
                load?.Wait();
                try
                {
                    instance.InvokeScriptable("App", "PlatformUnloaded");
                }
                finally
                {
                    Events.Forget(instance);
                    instance.Shutdown();
                    Print(instance.Name + ": unloaded");
                }
            });
        }

        /// <summary>
        /// The user acts in an instance (click, type, key, select), or a new flyout window opens: that window becomes the
        /// active one, and the flyout window active before is deactivated as the native program does, once it has loaded,
        /// by the call the typed command call &lt;flyout&gt; WindowEvents OnWindowDeactivated makes, when it closes on
        /// deactivation (SetCloseOnDeactivate). The flyout's own handlers then close it; a window they leave open closes
        /// itself, as WindowEvents.CloseOnDeactivate says. A new flyout doesn't wait for that. Returns the instance.
        /// </summary>
        public PluginInstanceHost Activate(PluginInstanceHost instance, bool later = false)
        {
            PluginInstanceHost left = Interlocked.Exchange(ref active, instance);
            if (left == null || left == instance || !left.IsFlyout)
            {
                return instance;
            }
            Task load;
            lock (loads)
            {
                loads.TryGetValue(left, out load);
            }
            Task deactivated = Later(left.Name, () =>
            {
                load?.Wait();
                if (!left.Closed && left.CloseOnDeactivate)
                {
                    Print(left.Name + ": window deactivated");
                    left.InvokeScriptable("WindowEvents", "OnWindowDeactivated");
                    CloseWindow(left);
                }
            });
            if (!later)
            {
                deactivated.Wait();
            }
            return instance;
        }

        private List<PluginInstanceHost> Snapshot()
        {
            lock (instances)
            {
                return instances.ToList();
            }
        }

        /// <summary>Runs work the native program does asynchronously (flyout start and end, new tabs); failures are printed.</summary>
        private Task Later(string name, Action action)
        {
            Task task = Task.Run(() =>
            {
                try
                {
                    action();
                }
                catch (Exception e)
                {
                    Print(name + ": " + e.GetType().Name + ": " + e.Message);
                }
            });
            lock (pending)
            {
                pending.Add(task);
            }
            return task;
        }

        /// <summary>Waits for the asynchronous work started so far; true when there was none.</summary>
        private bool WaitPending()
        {
            bool none = true;
            while (true)
            {
                Task[] tasks;
                lock (pending)
                {
                    tasks = pending.ToArray();
                    pending.Clear();
                }
                if (tasks.Length == 0)
                {
                    return none;
                }
                none = false;
                Task.WaitAll(tasks, LoadTimeoutMs);
            }
        }

        /// <summary>A browser command to open an address in a new tab, which becomes the active one.</summary>
        public void NavigateNewTab(string url)
        {
            Later("tab", () =>
            {
                BrowserTab tab = OpenTab();
                Print("tab " + tab.Id + " opened");
                ForEachApp("CreateContext", tab.Id);
                ForEachApp("ActivateContext", tab.Id);
                Navigate(tab, url);
            });
        }
    }

    /// <summary>The native flyout window the custom bridge's CreateFlyout/CreateModal returns.</summary>
    public sealed class FlyoutWindow : NativeObject
    {
        private readonly ToolbarHost host;
        private readonly PluginInstanceHost instance;

        public FlyoutWindow(ToolbarHost host, PluginInstanceHost instance)
        {
            this.host = host;
            this.instance = instance;
        }

        /// <summary>0 rendering (the instance is starting), 1 rendered, 3 destroyed (closed).</summary>
        public double GetRenderState() => instance.Closed ? 3 : instance.Rendered ? 1 : 0;

        public void SetWindowPos(double x, double y, double width, double height)
        {
            instance.X = x;
            instance.Y = y;
            instance.Width = width;
            instance.Height = height;
        }

        public void Close() => host.CloseWindow(instance);
    }
}
