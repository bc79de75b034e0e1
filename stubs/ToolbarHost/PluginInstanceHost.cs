// Part of the plain stand-in for the native toolbar program: one plug-in instance in its own load context.
using System;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using System.Runtime.CompilerServices;
using System.Runtime.ExceptionServices;
using System.Runtime.Loader;
using System.Threading;

namespace NativeToolbar
{
    /// <summary>
    /// One plug-in instance as Silverlight ran it: its own load context (so every static of the stand-in and of
    /// the project's assemblies is its own) with its own UI thread. The host talks to it only through BCL types,
    /// calling System.Windows.Hosting.PluginInstance of that context by reflection.
    /// </summary>
    public sealed class PluginInstanceHost
    {
        private readonly InstanceLoadContext context;
        private readonly Type plugin;
        private readonly ConditionalWeakTable<NativeObject, object> scriptObjects = new ConditionalWeakTable<NativeObject, object>();
        private readonly ConditionalWeakTable<Delegate, NativeObject> natives = new ConditionalWeakTable<Delegate, NativeObject>();

        public PluginInstanceHost(string name, string pluginFolder)
        {
            Name = name;
            context = new InstanceLoadContext(name, pluginFolder);
            plugin = context.LoadFromAssemblyName(new AssemblyName("Silverlight")).GetType("System.Windows.Hosting.PluginInstance", true);
        }

        public string Name { get; }

        /// <summary>The .xap the Loader starts in this instance (InitParams StartupApp).</summary>
        public string StartupApp { get; set; }

        public int GlobalId { get; set; }

        /// <summary>Set when the instance's ApplicationLoaded call arrives.</summary>
        public ManualResetEventSlim ApplicationLoaded { get; } = new ManualResetEventSlim(false);

        /// <summary>The native window of this instance, as the window commands see it.</summary>
        public double X, Y, Width, Height;
        public bool Visible = true, Active, Closed, CloseOnDeactivate = true;
        public string ToolTip;
        public int HotKeys;

        /// <summary>A flyout window's instance (its window closing ends it), and whether CreateInstance has returned.</summary>
        public bool IsFlyout, Rendered;

        /// <summary>What InvokeCatastrophicUI showed.</summary>
        public List<string> CatastrophicUI { get; } = new List<string>();

        public void Start(string appAssemblyName, string appTypeName, IDictionary<string, string> initParams) =>
            Call("Start", appAssemblyName, appTypeName, initParams);

        public object InvokeScriptable(string objectName, string memberName, params object[] args) =>
            Call("InvokeScriptable", objectName, memberName, args);

        public void Post(Action action) => Call("Post", action);

        public void Run(Action action) => Call("Run", action);

        public bool WaitIdle(int timeoutMs) => (bool)Call("WaitIdle", timeoutMs);

        public string DumpTree() => (string)RunFunc("DumpTree");

        /// <summary>Lays the instance's root visual out as wide as its window.</summary>
        public void SetWidth(double width) => Call("SetWidth", width);

        public string Click(string element) => (string)RunFunc("Click", element);

        public string Hover(string element) => (string)RunFunc("Hover", element);

        public string TypeText(string element, string text) => (string)RunFunc("TypeText", element, text);

        public string PressKey(string element, string key) => (string)RunFunc("PressKey", element, key);

        public string Select(string element, string item) => (string)RunFunc("Select", element, item);

        public IList<string> Errors => (IList<string>)plugin.GetProperty("Errors").GetValue(null);

        public void Shutdown() => Call("Shutdown");

        /// <summary>A type of an assembly loaded in this instance (e.g. an enum the platform code defines).</summary>
        public Type GetType(string assemblyName, string typeName) =>
            context.LoadFromAssemblyName(new AssemblyName(assemblyName)).GetType(typeName, true);

        /// <summary>The ScriptObject of this instance through which its code calls the host object.</summary>
        public object Wrap(NativeObject native)
        {
            lock (scriptObjects)
            {
                if (!scriptObjects.TryGetValue(native, out object scriptObject))
                {
                    Func<string, object[], object> handler = (name, args) => native.Invoke(this, name, args ?? new object[0]);
                    scriptObject = Call("CreateScriptObject", handler);
                    scriptObjects.Add(native, scriptObject);
                    natives.Add(handler, native);
                }
                return scriptObject;
            }
        }

        /// <summary>The host object behind a ScriptObject made by Wrap, else null.</summary>
        public NativeObject Unwrap(object scriptObject)
        {
            Delegate handler = (Delegate)Call("GetScriptObjectHandler", scriptObject);
            return handler != null && natives.TryGetValue(handler, out NativeObject native) ? native : null;
        }

        private object RunFunc(string method, params object[] args)
        {
            object result = null;
            Run(() => result = Call(method, args));
            return result;
        }

        private object Call(string method, params object[] args)
        {
            try
            {
                return plugin.GetMethod(method).Invoke(null, args);
            }
            catch (TargetInvocationException e)
            {
                ExceptionDispatchInfo.Capture(e.InnerException).Throw();
                throw;
            }
        }

        /// <summary>
        /// Resolves Assembly.Load by name: an assembly of that name already in the context (e.g. loaded from a
        /// .xap), else the project's and stand-in assemblies from the plug-in folder, else the BCL (null).
        /// </summary>
        private sealed class InstanceLoadContext : AssemblyLoadContext
        {
            private readonly string folder;

            public InstanceLoadContext(string name, string folder) : base(name)
            {
                this.folder = folder;
            }

            protected override Assembly Load(AssemblyName assemblyName)
            {
                foreach (Assembly loaded in Assemblies)
                {
                    if (string.Equals(loaded.GetName().Name, assemblyName.Name, StringComparison.OrdinalIgnoreCase))
                    {
                        return loaded;
                    }
                }
                string path = Path.Combine(folder, assemblyName.Name + ".dll");
                return assemblyName.Name != "ToolbarHost" && File.Exists(path) ? LoadFromAssemblyPath(path) : null;
            }
        }
    }
}
