// Part of the plain stand-in for the native toolbar program: the web page that hosts the suggestion drop-down (ELMENIA).
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using System.Threading;

namespace NativeToolbar
{
    /// <summary>
    /// The HTML page around the drop-down plug-in. It runs ELMENIA as its own instance ("elmenia"); when the plug-in
    /// has registered "thePage" it sets thePage.DropWindowCallback to its callback object, which prints each call the
    /// drop-down makes; what the drop-down runs through HtmlPage.Window.Eval (its error reports) is printed as a
    /// script error. Typed "page" commands are the page's script calling thePage.
    /// </summary>
    public sealed class DropDownPage
    {
        private const int PageTimeoutMs = 10000;
        private readonly ToolbarHost host;
        private readonly string web;
        private readonly object callback;
        private int scriptErrors;

        public DropDownPage(ToolbarHost host, string page, string web)
        {
            if (page != "elmenia")
            {
                throw new ArgumentException("no page " + page + " (pages: elmenia)");
            }
            this.host = host;
            this.web = web;
            Instance = new PluginInstanceHost("elmenia", AppContext.BaseDirectory);
            callback = Instance.Wrap(new DropWindowCallback(host));
        }

        public PluginInstanceHost Instance { get; }

        /// <summary>
        /// Lays out a web folder that does not exist from web-template/ next to the host (the packed ELMENIALoc.xap),
        /// starts ELMENIA and waits for its page.
        /// </summary>
        public bool Start()
        {
            string template = Path.Combine(AppContext.BaseDirectory, "web-template");
            if (!Directory.Exists(web) && Directory.Exists(template))
            {
                AppFileSystem.Copy(template, web);
                host.Print("web folder " + web + " laid out from " + template);
            }
            Func<string, object> eval = Eval;
            Instance.GetType("Silverlight", "System.Windows.Hosting.PluginInstance").GetProperty("WindowEvalHandler").SetValue(null, eval);
            Instance.Start("ELMENIA", "ELMENIA.App", new Dictionary<string, string>());
            host.Print("elmenia: ELMENIA started");
            for (int waited = 0; !HasPage(); waited += 50)
            {
                if (waited >= PageTimeoutMs || scriptErrors > 0)
                {
                    host.Print("elmenia: no thePage: the drop-down did not create its page");
                    return true;
                }
                Thread.Sleep(50);
            }
            host.Print("elmenia: thePage registered");
            Instance.InvokeScriptable("thePage", "DropWindowCallback", callback);
            host.Print("elmenia: thePage.DropWindowCallback set");
            Instance.WaitIdle(PageTimeoutMs);
            return true;
        }

        /// <summary>
        /// page &lt;member&gt; [args...]: calls thePage.member with the arguments as strings ("quoted text" is one
        /// argument, @file the file's text); page DropWindowCallback = callback|null sets the callback object.
        /// </summary>
        public void Execute(string line)
        {
            List<string> words = Regex.Matches(line, "\"([^\"]*)\"|(\\S+)").Cast<Match>()
                .Select(m => m.Groups[1].Success ? m.Groups[1].Value : m.Groups[2].Value.StartsWith("@") ? File.ReadAllText(m.Groups[2].Value.Substring(1)) : m.Groups[2].Value)
                .ToList();
            if (words.Count == 4 && words[1] == "DropWindowCallback" && words[2] == "=")
            {
                Instance.InvokeScriptable("thePage", "DropWindowCallback", words[3] == "null" ? null : callback);
                host.Print("thePage.DropWindowCallback set to " + words[3]);
            }
            else
            {
                object result = Instance.InvokeScriptable("thePage", words[1], words.Skip(2).Cast<object>().ToArray());
                host.Print("thePage." + words[1] + " returned " + (result ?? "null"));
            }
            Instance.WaitIdle(PageTimeoutMs);
        }

        private bool HasPage()
        {
            try
            {
                Instance.InvokeScriptable("thePage", "DropWindowCallback");
                return true;
            }
            catch (InvalidOperationException)
            {
                return false;
            }
        }

        private object Eval(string script)
        {
            Interlocked.Increment(ref scriptErrors);
            host.Print("elmenia: script error: " + script.Split('\n')[0].TrimEnd());
            return null;
        }

        /// <summary>The page's callback object: each call the drop-down makes is printed.</summary>
        public sealed class DropWindowCallback : NativeObject
        {
            private readonly ToolbarHost host;

            public DropWindowCallback(ToolbarHost host)
            {
                this.host = host;
            }

            public void SetHeight(int height) => Report("SetHeight", height);

            public void ItemSelected(string type, string url, string title, int index) => Report("ItemSelected", type, url, title, index);

            public void ItemClick(string type, string url, string title, int index) => Report("ItemClick", type, url, title, index);

            public void DeleteItem(string sectionType, string url, string title) => Report("DeleteItem", sectionType, url, title);

            public void LinkClick(string linkId) => Report("LinkClick", linkId);

            private void Report(string name, params object[] args) =>
                host.Print("elmenia: " + name + "(" + string.Join(", ", args.Select(a => a is string s ? "\"" + s + "\"" : System.Convert.ToString(a, CultureInfo.InvariantCulture))) + ")");
        }
    }
}
