// Plain stand-in for the Silverlight runtime: the bridge the native-host stand-in drives one plug-in instance through.
using System.Collections.Generic;
using System.Globalization;
using System.Reflection;
using System.Text;
using System.Windows.Browser;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Threading;

namespace System.Windows.Hosting   // stand-in plumbing, not Silverlight API
{
    public static class PluginInstance
    {
        private static readonly List<string> ErrorList = new List<string>();
        private static readonly List<UIElement> Hovered = new List<UIElement>();

        // What HtmlPage.Window.Eval(code) answers; null when the page runs no script.
        public static Func<string, object> WindowEvalHandler { get; set; }

        public static void Start(string appAssemblyName, string appTypeName, IDictionary<string, string> initParams)
        {
            Run(delegate
            {
                Application.CurrentHost.SetInitParams(initParams);
                Assembly assembly = Application.StandInLoadContext.LoadFromAssemblyName(new AssemblyName(appAssemblyName));
                Type type = assembly.GetType(appTypeName, true);
                Application app = (Application)Activator.CreateInstance(type);
                app.RaiseStartup();
            });
        }

        public static object InvokeScriptable(string objectName, string memberName, object[] args)
        {
            object result = null;
            Run(delegate
            {
                object target = HtmlPage.FindScriptable(objectName);
                if (target == null)
                    throw new InvalidOperationException("No scriptable object is registered as '" + objectName + "'.");
                result = CallScriptable(target, memberName, args ?? new object[0]);
            });
            return result;
        }

        // Calls a [ScriptableMember] method (or property getter, or setter with one argument) of target, converting the arguments.
        internal static object CallScriptable(object target, string memberName, object[] args)
        {
            foreach (MethodInfo m in target.GetType().GetMethods(BindingFlags.Public | BindingFlags.Instance))
            {
                if (m.Name != memberName || m.GetParameters().Length != args.Length || !IsScriptable(m))
                    continue;
                ParameterInfo[] ps = m.GetParameters();
                object[] converted = new object[args.Length];
                for (int i = 0; i < args.Length; i++)
                    converted[i] = ConvertArgument(args[i], ps[i].ParameterType);
                try
                {
                    return m.Invoke(target, converted);
                }
                catch (TargetInvocationException e)
                {
                    Runtime.ExceptionServices.ExceptionDispatchInfo.Capture(e.InnerException).Throw();
                }
            }
            PropertyInfo p = target.GetType().GetProperty(memberName, BindingFlags.Public | BindingFlags.Instance);
            if (p != null && args.Length == 0 && p.IsDefined(typeof(ScriptableMemberAttribute), true))
                return p.GetValue(target);
            // One argument sets the property, as a script assignment does (thePage.DropWindowCallback = obj).
            if (p != null && args.Length == 1 && p.CanWrite && p.IsDefined(typeof(ScriptableMemberAttribute), true))
            {
                p.SetValue(target, ConvertArgument(args[0], p.PropertyType));
                return null;
            }
            throw new MissingMethodException(target.GetType().FullName, memberName);
        }

        // Marked [ScriptableMember] itself, on a method it overrides, or on the interface method it implements.
        private static bool IsScriptable(MethodInfo method)
        {
            if (method.IsDefined(typeof(ScriptableMemberAttribute), true))
                return true;
            foreach (Type itf in method.ReflectedType.GetInterfaces())
            {
                InterfaceMapping map = method.ReflectedType.GetInterfaceMap(itf);
                for (int i = 0; i < map.TargetMethods.Length; i++)
                {
                    if (map.TargetMethods[i].MethodHandle == method.MethodHandle && map.InterfaceMethods[i].IsDefined(typeof(ScriptableMemberAttribute), false))
                        return true;
                }
            }
            return false;
        }

        internal static object ConvertArgument(object value, Type type)
        {
            if (value == null || type.IsInstanceOfType(value))
                return value;
            Type underlying = Nullable.GetUnderlyingType(type) ?? type;
            if (underlying.IsEnum)
                return value is string ? Enum.Parse(underlying, (string)value, true) : Enum.ToObject(underlying, Convert.ToInt64(value, CultureInfo.InvariantCulture));
            if (value is IConvertible && typeof(IConvertible).IsAssignableFrom(underlying))
                return Convert.ChangeType(value, underlying, CultureInfo.InvariantCulture);
            return value;
        }

        public static object CreateScriptObject(Func<string, object[], object> handler)
        {
            if (handler == null)
                throw new ArgumentNullException("handler");
            return new ScriptObject(handler);
        }

        public static Func<string, object[], object> GetScriptObjectHandler(object scriptObject)
        {
            ScriptObject so = scriptObject as ScriptObject;
            return so == null || so is HtmlWindow ? null : so.Handler;
        }

        public static void Post(Action action)
        {
            Dispatcher.Main.BeginInvoke(action);
        }

        public static void Run(Action action)
        {
            Dispatcher.Main.Invoke(action);
        }

        // The plug-in's width (the native window's): RootVisual is laid out that wide from now on.
        public static void SetWidth(double width)
        {
            Run(delegate
            {
                LayoutManager.RootWidth = width;
                LayoutManager.Invalidate();
            });
        }

        public static bool WaitIdle(int timeoutMs)
        {
            return Dispatcher.Main.WaitIdle(timeoutMs);
        }

        public static bool IsUIThread
        {
            get { return Dispatcher.Main.CheckAccess(); }
        }

        public static IList<string> Errors
        {
            get
            {
                lock (ErrorList)
                    return ErrorList.ToArray();
            }
        }

        internal static void AddError(Exception e)
        {
            lock (ErrorList)
                ErrorList.Add(e.ToString());
        }

        public static void Shutdown()
        {
            try
            {
                Run(Application.RaiseExit);
            }
            finally
            {
                Dispatcher.Main.Shutdown();
            }
        }

        public static string DumpTree()
        {
            string text = null;
            Run(delegate
            {
                StringBuilder sb = new StringBuilder();
                UIElement root = Application.Current == null ? null : Application.Current.RootVisual;
                if (root != null)
                    Dump(root, 0, false, sb);
                text = sb.ToString();
            });
            return text;
        }

        private static void Dump(UIElement element, int depth, bool hiddenAbove, StringBuilder sb)
        {
            bool hidden = hiddenAbove || element.Visibility == Visibility.Collapsed || element.Opacity == 0;
            sb.Append(' ', depth * 2).Append(element.GetType().Name);
            FrameworkElement fe = element as FrameworkElement;
            if (fe != null && !string.IsNullOrEmpty(fe.Name))
                sb.Append(" #").Append(fe.Name);
            string text = element.StandInText;
            if (!string.IsNullOrEmpty(text))
                sb.Append(" \"").Append(text.Replace("\\", "\\\\").Replace("\r", "\\r").Replace("\n", "\\n").Replace("\"", "\\\"")).Append('"');
            if (hidden)
                sb.Append(" hidden");
            sb.Append('\n');
            foreach (UIElement child in new List<UIElement>(element.StandInChildren))
                Dump(child, depth + 1, hidden, sb);
        }

        public static string Click(string elementName)
        {
            return OnElement(elementName, true, delegate(UIElement element)
            {
                MoveMouseTo(element);
                element.OnStandInClick();
                return null;
            });
        }

        // Hover: the mouse moves onto the element (MouseEnter on it and its ancestors, MouseLeave on what it left).
        public static string Hover(string elementName)
        {
            return OnElement(elementName, true, delegate(UIElement element)
            {
                MoveMouseTo(element);
                return null;
            });
        }

        public static string TypeText(string elementName, string text)
        {
            return OnElement(elementName, true, delegate(UIElement element)
            {
                Control control = element as Control;
                if (control != null)
                    control.Focus();
                if (element.StandInTypeText(text ?? string.Empty))
                    return null;
                foreach (char c in text ?? string.Empty)
                {
                    KeyEventArgs down = KeyEventArgs.ForCharacter(c);
                    down.OriginalSource = element;
                    element.RaiseKeyDown(down);
                    KeyEventArgs up = KeyEventArgs.ForCharacter(c);
                    up.OriginalSource = element;
                    element.RaiseKeyUp(up);
                }
                return null;
            });
        }

        // key: a Key name ("Enter", "Escape", "Up", "Delete", "A" ...), optionally after "Control+", "Shift+", "Alt+".
        public static string PressKey(string elementName, string key)
        {
            ModifierKeys modifiers = ModifierKeys.None;
            string name = key ?? string.Empty;
            int plus;
            while ((plus = name.IndexOf('+')) > 0 && plus < name.Length - 1)
            {
                ModifierKeys m;
                if (!Enum.TryParse(name.Substring(0, plus).Replace("Ctrl", "Control"), true, out m))
                    return "unknown modifier in '" + key + "'";
                modifiers |= m;
                name = name.Substring(plus + 1);
            }
            Key k;
            if (!Enum.TryParse(name, true, out k) || !Enum.IsDefined(typeof(Key), k))
                return "unknown key '" + key + "'";
            return OnElement(elementName, true, delegate(UIElement element)
            {
                Control control = element as Control;
                if (control != null)
                    control.Focus();
                Keyboard.StandInModifiers = modifiers;
                try
                {
                    KeyEventArgs down = new KeyEventArgs(k, KeyEventArgs.VirtualKeyOf(k));
                    down.OriginalSource = element;
                    element.RaiseKeyDown(down);
                    KeyEventArgs up = new KeyEventArgs(k, KeyEventArgs.VirtualKeyOf(k));
                    up.OriginalSource = element;
                    element.RaiseKeyUp(up);
                }
                finally
                {
                    Keyboard.StandInModifiers = ModifierKeys.None;
                }
                return null;
            });
        }

        public static string Select(string elementName, string item)
        {
            return OnElement(elementName, true, delegate(UIElement element)
            {
                return element.StandInSelect(item) ? null : elementName + " has no item '" + item + "' to select";
            });
        }

        private static string OnElement(string elementName, bool mustBeUsable, Func<UIElement, string> action)
        {
            string result = null;
            Run(delegate
            {
                UIElement root = Application.Current == null ? null : Application.Current.RootVisual;
                UIElement element = root == null ? null : Find(root, elementName);
                if (element == null)
                {
                    result = "no element named '" + elementName + "'";
                    return;
                }
                string why = mustBeUsable ? WhyUnusable(element) : null;
                if (why != null)
                {
                    result = elementName + " " + why;
                    return;
                }
                result = action(element);
            });
            return result;
        }

        // The element with that x:Name in RootVisual's tree: by Name first, then through the namescopes met, then by
        // AutomationProperties.AutomationId or its end (elements made in code have no name). "outer/inner" finds inner
        // inside the element outer (names repeat across controls).
        private static UIElement Find(UIElement root, string name)
        {
            int slash = name.LastIndexOf('/');
            if (slash > 0)
            {
                UIElement outer = Find(root, name.Substring(0, slash));
                return outer == null ? null : Find(outer, name.Substring(slash + 1));
            }

            List<UIElement> all = new List<UIElement>();
            Collect(root, all);
            foreach (UIElement e in all)
            {
                FrameworkElement fe = e as FrameworkElement;
                if (fe != null && fe.Name == name)
                    return e;
            }
            foreach (UIElement e in all)
            {
                UIElement found = e.StandInNameScope == null ? null : e.StandInNameScope.Find(name) as UIElement;
                if (found != null)
                    return found;
            }
            foreach (UIElement e in all)
            {
                if (Automation.AutomationProperties.GetAutomationId(e) == name)
                    return e;
            }
            // The end of an AutomationId, after a '-' ("Button-Standard-News" for "...-Button-Standard-News").
            foreach (UIElement e in all)
            {
                string id = Automation.AutomationProperties.GetAutomationId(e);
                if (id != null && id.EndsWith("-" + name, StringComparison.Ordinal))
                    return e;
            }
            return null;
        }

        private static void Collect(UIElement element, List<UIElement> all)
        {
            all.Add(element);
            foreach (UIElement child in new List<UIElement>(element.StandInChildren))
                Collect(child, all);
        }

        private static string WhyUnusable(UIElement element)
        {
            for (UIElement e = element; e != null; e = e.StandInParent as UIElement)
            {
                if (e.Visibility == Visibility.Collapsed || e.Opacity == 0)
                    return "is hidden";
                if (!e.IsHitTestVisible)
                    return "is not hit-test visible";
                Control c = e as Control;
                if (c != null && !c.IsEnabled)
                    return "is disabled";
            }
            return element.IsLive ? null : "is not in the visual tree";
        }

        // The mouse moves onto element: MouseLeave for what it left, MouseEnter for what it entered.
        private static void MoveMouseTo(UIElement element)
        {
            List<UIElement> chain = new List<UIElement>();
            for (UIElement e = element; e != null; e = e.StandInParent as UIElement)
                chain.Add(e);
            foreach (UIElement e in Hovered.ToArray())
            {
                if (!chain.Contains(e))
                {
                    Hovered.Remove(e);
                    MouseEventArgs leave = new MouseEventArgs();
                    leave.OriginalSource = e;
                    e.RaiseMouseLeave(leave);
                }
            }
            for (int i = chain.Count - 1; i >= 0; i--)
            {
                if (Hovered.Contains(chain[i]))
                    continue;
                Hovered.Add(chain[i]);
                MouseEventArgs enter = new MouseEventArgs();
                enter.OriginalSource = chain[i];
                chain[i].RaiseMouseEnter(enter);
            }
        }
    }
}
