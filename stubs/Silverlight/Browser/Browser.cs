// Plain stand-in for the Silverlight runtime: the browser bridge (script objects, scriptable objects, HTML window, URL helpers).
using System.Collections.Generic;
using System.Net;
using System.Windows.Threading;

namespace System.Windows.Browser
{
    // A native (script) object: Invoke hands the call to the handler the host gave it.
    public class ScriptObject
    {
        internal ScriptObject(Func<string, object[], object> handler)
        {
            this.Handler = handler;
        }

        internal Func<string, object[], object> Handler { get; private set; }

        public Dispatcher Dispatcher
        {
            get { return Dispatcher.Main; }
        }

        public virtual object Invoke(string name, params object[] args)
        {
            if (name == null)
                throw new ArgumentNullException("name");
            if (this.Handler == null)
                throw new InvalidOperationException("The script object has no member '" + name + "'.");
            return this.Handler(name, args ?? new object[0]);
        }
    }

    public class HtmlObject : ScriptObject
    {
        internal HtmlObject(Func<string, object[], object> handler)
            : base(handler)
        {
        }
    }

    public sealed class HtmlWindow : HtmlObject
    {
        /// <summary>
        /// With a null handler, Invoke on the window always throws InvalidOperationException here;
        /// Silverlight's HtmlWindow.Invoke calls the named script function of the page.
        /// </summary>
        internal HtmlWindow()
            : base(null)
        {
        }

        // Runs script in the page: the host's handler answers it; without one there is no page script (null).
        public object Eval(string code)
        {
            Func<string, object> eval = Hosting.PluginInstance.WindowEvalHandler;
            return eval == null ? null : eval(code);
        }
    }

    public static class HtmlPage
    {
        private static readonly Dictionary<string, object> Scriptable = new Dictionary<string, object>();
        private static readonly HtmlWindow WindowObject = new HtmlWindow();

        public static HtmlWindow Window
        {
            get { return WindowObject; }
        }

        /// <summary>
        /// Any non-null key and instance are stored, a repeated key replacing the old one;
        /// Silverlight rejects an empty key or a type with no scriptable members.
        /// </summary>
        public static void RegisterScriptableObject(string scriptKey, object instance)
        {
            if (scriptKey == null)
                throw new ArgumentNullException("scriptKey");
            if (instance == null)
                throw new ArgumentNullException("instance");
            lock (Scriptable)
                Scriptable[scriptKey] = instance;
        }

        internal static object FindScriptable(string scriptKey)
        {
            object instance;
            lock (Scriptable)
                return Scriptable.TryGetValue(scriptKey, out instance) ? instance : null;
        }
    }

    [AttributeUsage(AttributeTargets.Method | AttributeTargets.Property | AttributeTargets.Event, AllowMultiple = false)]
    public sealed class ScriptableMemberAttribute : Attribute
    {
        public ScriptableMemberAttribute()
        {
        }
    }

    [AttributeUsage(AttributeTargets.Class, AllowMultiple = false)]
    public sealed class ScriptableTypeAttribute : Attribute
    {
        public ScriptableTypeAttribute()
        {
        }
    }

    public static class HttpUtility
    {
        public static string HtmlDecode(string html)
        {
            return WebUtility.HtmlDecode(html);
        }

        public static string UrlDecode(string url)
        {
            return WebUtility.UrlDecode(url);
        }

        public static string UrlEncode(string url)
        {
            return WebUtility.UrlEncode(url);
        }
    }
}
