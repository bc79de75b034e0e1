// Plain stand-in for the Silverlight runtime: the XAML loader behind Application.LoadComponent (System.Xml.Linq based).
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text.RegularExpressions;
using System.Windows.Controls;
using System.Windows.Markup;
using System.Windows.Resources;
using System.Xml;
using System.Xml.Linq;

namespace System.Windows.Markup
{
    // A XAML file could not be applied: names the file and line.
    internal sealed class XamlParseException : Exception
    {
        /// <summary>
        /// Silverlight's XamlParseException is public and has LineNumber and LinePosition
        /// properties; here the position exists only in the message, which Error writes as
        /// file(line,column): text.
        /// </summary>
        internal XamlParseException(string message, Exception inner)
            : base(message, inner)
        {
        }
    }
}

namespace System.Windows.Xaml
{
    // A template's XAML kept unparsed, with what is needed to build it later.
    internal sealed class XamlTemplateContent
    {
        internal XElement Element { get; set; }
        internal string File { get; set; }
        internal Assembly Assembly { get; set; }

        internal DependencyObject Load(DependencyObject templatedParent)
        {
            // The template instance gets a name scope of its own, stored on the built root, so its
            // names stay out of the page's scope.
            XamlLoader.Context ctx = new XamlLoader.Context(this.File, this.Assembly, null);
            ctx.TemplatedParent = templatedParent;
            object root = XamlLoader.CreateObject(this.Element, ctx);
            UIElement element = root as UIElement;
            if (element != null)
                element.StandInNameScope = ctx.Scope;
            ContentControl owner = templatedParent as ContentControl;
            if (owner != null && ctx.Presenter != null)
                ctx.Presenter.AttachTo(owner);
            return root as DependencyObject;
        }
    }

    internal static class XamlLoader
    {
        internal const string PresentationNs = "http://schemas.microsoft.com/winfx/2006/xaml/presentation";
        internal const string ClientNs = "http://schemas.microsoft.com/client/2007";
        internal const string XNs = "http://schemas.microsoft.com/winfx/2006/xaml";
        private const string DesignNs = "http://schemas.microsoft.com/expression/blend/2008";
        private const string CompatibilityNs = "http://schemas.openxmlformats.org/markup-compatibility/2006";

        // The stand-in namespaces the presentation xmlns maps to, searched in this order.
        private static readonly string[] PresentationClrNamespaces =
        {
            "System.Windows", "System.Windows.Controls", "System.Windows.Controls.Primitives", "System.Windows.Shapes",
            "System.Windows.Media", "System.Windows.Media.Animation", "System.Windows.Media.Imaging",
            "System.Windows.Media.Effects", "System.Windows.Documents", "System.Windows.Input", "System.Windows.Automation",
        };

        private static readonly Dictionary<Assembly, ResourceDictionary> GenericThemes = new Dictionary<Assembly, ResourceDictionary>();

        internal sealed class Context
        {
            internal Context(string file, Assembly assembly, object root)
            {
                this.File = file;
                this.Assembly = assembly;
                this.Root = root;
                this.Scope = new NameScope();
                this.Stack = new List<object>();
            }

            internal string File { get; private set; }
            internal Assembly Assembly { get; private set; }
            internal object Root { get; private set; }
            internal NameScope Scope { get; private set; }
            internal List<object> Stack { get; private set; }
            internal DependencyObject TemplatedParent { get; set; }
            internal ContentPresenter Presenter { get; set; }
        }

        internal static void LoadComponent(object component, Uri resourceLocator)
        {
            if (component == null)
                throw new ArgumentNullException("component");
            if (resourceLocator == null)
                throw new ArgumentNullException("resourceLocator");
            string file = resourceLocator.OriginalString;
            StreamResourceInfo info = Application.GetResourceStream(resourceLocator);
            if (info == null)
                throw new XamlParseException("XAML resource '" + file + "' was not found.", null);
            int marker = file.IndexOf(";component/", StringComparison.OrdinalIgnoreCase);
            // The assembly comes from the locator's prefix, so "/Lib;component/Page.xaml" gives
            // "Lib"; without ";component/" the component's own assembly is used.
            Assembly assembly = marker >= 0 ? Application.FindAssembly(file.Substring(0, marker).TrimStart('/')) : component.GetType().Assembly;
            XDocument doc;
            using (Stream s = info.Stream)
                doc = XDocument.Load(s, LoadOptions.SetLineInfo | LoadOptions.PreserveWhitespace);
            Context ctx = new Context(file, assembly, component);
            XElement root = doc.Root;
            // x:Class is never read, so the root element only has to name a type the component
            // already is, such as its base class.
            Type rootType = ResolveType(root.Name, root, ctx);
            if (!rootType.IsInstanceOfType(component))
                throw Error(ctx, root, "the root element " + rootType.Name + " does not match " + component.GetType().FullName, null);
            UIElement element = component as UIElement;
            if (element != null)
                element.StandInNameScope = ctx.Scope;
            ApplyElement(component, root, ctx);
        }

        // The default style of a control: an Application resource under the key, else the key type's assembly's
        // themes/generic.xaml.
        internal static Style FindDefaultStyle(object key)
        {
            foreach (Application app in Application.All)
            {
                Style style = app.Resources[key] as Style;
                if (style != null)
                    return style;
            }
            Type type = key as Type;
            if (type == null)
                return null;
            ResourceDictionary theme;
            lock (GenericThemes)
            {
                // A missing themes/generic.xaml is cached as null too, so each assembly is
                // searched only once.
                if (!GenericThemes.TryGetValue(type.Assembly, out theme))
                {
                    theme = LoadDictionary(type.Assembly, "themes/generic.xaml");
                    GenericThemes[type.Assembly] = theme;
                }
            }
            return theme == null ? null : theme[key] as Style;
        }

        private static ResourceDictionary LoadDictionary(Assembly assembly, string path)
        {
            Stream stream = Application.OpenManifestResource(assembly, path);
            if (stream == null)
                return null;
            XDocument doc;
            // Whitespace-only text is not preserved here as it is in LoadComponent, so the single
            // space ApplyChildren adds between two inline elements never appears in generic.xaml
            // content.
            using (stream)
                doc = XDocument.Load(stream, LoadOptions.SetLineInfo);
            Context ctx = new Context("/" + assembly.GetName().Name + ";component/" + path, assembly, null);
            return CreateObject(doc.Root, ctx) as ResourceDictionary;
        }

        // Builds the object an element stands for (templates keep their XAML unparsed).
        internal static object CreateObject(XElement el, Context ctx)
        {
            Type type = ResolveType(el.Name, el, ctx);
            object obj;
            try
            {
                obj = Activator.CreateInstance(type);
            }
            catch (TargetInvocationException e)
            {
                throw Error(ctx, el, "creating " + type.Name + " failed: " + e.InnerException.Message, e.InnerException);
            }
            catch (MissingMethodException e)
            {
                throw Error(ctx, el, type.Name + " has no public parameterless constructor", e);
            }
            if (obj is FrameworkTemplate)
            {
                FrameworkTemplate template = (FrameworkTemplate)obj;
                ApplyAttributes(obj, el, ctx);
                // Only the first child element is kept; it is parsed anew each time
                // XamlTemplateContent.Load builds the template.
                XElement content = el.Elements().FirstOrDefault();
                if (content != null)
                    template.Content = new XamlTemplateContent { Element = content, File = ctx.File, Assembly = ctx.Assembly };
                return obj;
            }
            if (obj is ContentPresenter && ctx.TemplatedParent is ContentControl && ctx.Presenter == null && el.Attribute("Content") == null)
                ctx.Presenter = (ContentPresenter)obj;
            ApplyElement(obj, el, ctx);
            return obj;
        }

        // Applies an element's attributes and children to obj.
        private static void ApplyElement(object obj, XElement el, Context ctx)
        {
            DependencyObject d = obj as DependencyObject;
            if (d != null)
                d.StandInXamlScope = ctx.Scope;
            ctx.Stack.Add(obj);
            try
            {
                ApplyAttributes(obj, el, ctx);
                ApplyChildren(obj, el, ctx);
            }
            finally
            {
                ctx.Stack.RemoveAt(ctx.Stack.Count - 1);
            }
        }

        private static void ApplyAttributes(object obj, XElement el, Context ctx)
        {
            XAttribute name = el.Attribute(XName.Get("Name", XNs)) ?? el.Attribute("Name");
            if (name != null)
                RegisterName(obj, name.Value, el, ctx);
            foreach (XAttribute a in el.Attributes())
            {
                if (a.IsNamespaceDeclaration)
                    continue;
                string ns = a.Name.NamespaceName;
                // x:Key, x:Name and x:Class are skipped here: x:Name was handled above, x:Key is
                // read by AddResource, and x:Class is not read at all.
                if (ns == XNs || ns == DesignNs || ns == CompatibilityNs)
                    continue;
                if (ns.Length == 0 && a.Name.LocalName == "Name" && obj is FrameworkElement)
                    continue;
                // An attribute in another xmlns is dropped only when an enclosing element lists
                // its prefix in mc:Ignorable; otherwise it goes on to SetAttribute like any other
                // attribute.
                if (ns.Length != 0 && ns != PresentationNs && ns != ClientNs && !ns.StartsWith("clr-namespace:", StringComparison.Ordinal))
                {
                    if (IsIgnorable(el, ns))
                        continue;
                }
                try
                {
                    SetAttribute(obj, el, a, ctx);
                }
                catch (XamlParseException)
                {
                    throw;
                }
                catch (Exception e)
                {
                    throw Error(ctx, a, "attribute " + a.Name.LocalName + "=\"" + a.Value + "\": " + e.Message, e);
                }
            }
        }

        private static bool IsIgnorable(XElement el, string ns)
        {
            for (XElement e = el; e != null; e = e.Parent)
            {
                XAttribute ignorable = e.Attribute(XName.Get("Ignorable", CompatibilityNs));
                if (ignorable == null)
                    continue;
                foreach (string prefix in ignorable.Value.Split(new[] { ' ' }, StringSplitOptions.RemoveEmptyEntries))
                {
                    XNamespace x = el.GetNamespaceOfPrefix(prefix);
                    if (x != null && x.NamespaceName == ns)
                        return true;
                }
            }
            return false;
        }

        private static void RegisterName(object obj, string name, XElement el, Context ctx)
        {
            try
            {
                ctx.Scope.Register(name, obj);
            }
            catch (ArgumentException e)
            {
                throw Error(ctx, el, e.Message, e);
            }
            PropertyInfo p = FindProperty(obj.GetType(), "Name");
            if (p != null && p.PropertyType == typeof(string))
            {
                MethodInfo setter = p.GetSetMethod(true);
                if (setter != null)
                    setter.Invoke(obj, new object[] { name });
            }
        }

        private static void SetAttribute(object obj, XElement el, XAttribute a, Context ctx)
        {
            string local = a.Name.LocalName;
            string text = a.Value;
            int dot = local.IndexOf('.');
            if (dot > 0)
            {
                XNamespace ns = a.Name.Namespace == XNamespace.None ? el.GetDefaultNamespace() : a.Name.Namespace;
                Type owner = ResolveType(ns + local.Substring(0, dot), el, ctx);
                string property = local.Substring(dot + 1);
                if (owner.IsInstanceOfType(obj) && FindProperty(obj.GetType(), property) != null)
                {
                    SetProperty(obj, FindProperty(obj.GetType(), property), text, el, ctx);
                    return;
                }
                MethodInfo set = owner.GetMethod("Set" + property, BindingFlags.Public | BindingFlags.Static);
                if (set == null || set.GetParameters().Length != 2)
                    throw Error(ctx, a, "unknown attached property " + local, null);
                object value = Evaluate(text, set.GetParameters()[1].ParameterType, ctx, a);
                if (value != Skip)
                    set.Invoke(obj, new[] { obj, value });
                return;
            }
            if (obj is Setter && local == "Property")
            {
                ResolveSetterProperty((Setter)obj, text, el, ctx);
                return;
            }
            PropertyInfo p = FindProperty(obj.GetType(), local);
            EventInfo ev = p == null ? obj.GetType().GetEvent(local, BindingFlags.Public | BindingFlags.Instance) : null;
            // Root is null for templates and theme dictionaries, so in those an event attribute
            // ends in the unknown-attribute error below.
            if (ev != null && ctx.Root != null)
            {
                AddHandler(obj, ev, text.Trim(), a, ctx);
                return;
            }
            if (p == null)
                throw Error(ctx, a, "unknown attribute " + local + " on " + obj.GetType().Name, null);
            SetProperty(obj, p, text, a, ctx);
        }

        // An event attribute (Click="Handler") hooks the root object's method of that name (any visibility).
        private static void AddHandler(object obj, EventInfo ev, string method, XAttribute a, Context ctx)
        {
            for (Type t = ctx.Root.GetType(); t != null; t = t.BaseType)
            {
                // DeclaredOnly at each level also finds private handlers of base classes. Two
                // overloads on one level make GetMethod throw AmbiguousMatchException, which
                // ApplyAttributes reports with the attribute's position.
                MethodInfo m = t.GetMethod(method, BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.DeclaredOnly);
                if (m != null)
                {
                    ev.AddEventHandler(obj, Delegate.CreateDelegate(ev.EventHandlerType, ctx.Root, m));
                    return;
                }
            }
            throw Error(ctx, a, "no method " + method + " on " + ctx.Root.GetType().Name + " for event " + ev.Name, null);
        }

        private static readonly object Skip = new object();

        private static void SetProperty(object obj, PropertyInfo p, string text, XObject where, Context ctx)
        {
            if (p.PropertyType == typeof(Type))
            {
                p.SetValue(obj, ResolveTypeName(text, where as XElement ?? ((XAttribute)where).Parent, ctx));
                return;
            }
            object value = Evaluate(text, p.PropertyType, ctx, where);
            if (value == Skip)
                return;
            MethodInfo setter = p.GetSetMethod();
            if (setter == null)
                throw Error(ctx, where, "property " + p.Name + " is read-only", null);
            setter.Invoke(obj, new[] { value });
        }

        // Converts attribute text (or a markup extension) to a value of type; Skip when the value cannot be shown
        // by the stand-in (path data without a parser).
        private static object Evaluate(string text, Type type, Context ctx, XObject where)
        {
            string t = text.Trim();
            if (t.StartsWith("{}", StringComparison.Ordinal))
                return XamlValues.ConvertTo(t.Substring(2), type);
            if (t.StartsWith("{", StringComparison.Ordinal) && t.EndsWith("}", StringComparison.Ordinal))
                return MarkupExtension(t.Substring(1, t.Length - 2).Trim(), type, ctx, where);
            try
            {
                return XamlValues.ConvertTo(text, type);
            }
            catch (FormatException)
            {
                if (IsGeometry(type))
                    return Skip;
                throw;
            }
        }

        private static bool IsGeometry(Type type)
        {
            for (Type t = type; t != null; t = t.BaseType)
                if (t.FullName == "System.Windows.Media.Geometry")
                    return true;
            return false;
        }

        private static object MarkupExtension(string body, Type type, Context ctx, XObject where)
        {
            int space = body.IndexOf(' ');
            string name = space < 0 ? body : body.Substring(0, space);
            string arg = space < 0 ? string.Empty : body.Substring(space + 1).Trim();
            int eq = arg.IndexOf('=');
            // A named argument is reduced to its value when there is no comma, so "StaticResource
            // ResourceKey=Accent" looks up "Accent".
            if (eq > 0 && arg.IndexOf(',') < 0)
                arg = arg.Substring(eq + 1).Trim();
            // Only x:Null, StaticResource and TemplateBinding are understood; Silverlight's
            // {Binding} and {RelativeSource} reach the default branch and fail the load.
            switch (name)
            {
                case "x:Null":
                    return null;
                case "StaticResource":
                    return XamlValues.ConvertTo(FindResource(arg, ctx, where), type);
                case "TemplateBinding":
                    if (ctx.TemplatedParent == null)
                        return Skip;
                    PropertyInfo p = FindProperty(ctx.TemplatedParent.GetType(), arg);
                    if (p == null)
                        throw Error(ctx, where, "TemplateBinding: no property " + arg + " on " + ctx.TemplatedParent.GetType().Name, null);
                    // Unlike Silverlight's TemplateBinding, which follows later changes of the
                    // templated parent's property, the value is copied once when the template is
                    // built.
                    return XamlValues.ConvertTo(p.GetValue(ctx.TemplatedParent), type);
                default:
                    throw Error(ctx, where, "markup extension {" + name + "} is not supported", null);
            }
        }

        // {StaticResource key}: resources of the enclosing XAML elements, then the root's ancestors, then the
        // applications' resources (the Loader's, into which components merge theirs).
        private static object FindResource(string key, Context ctx, XObject where)
        {
            object value;
            for (int i = ctx.Stack.Count - 1; i >= 0; i--)
            {
                ResourceDictionary dict = ctx.Stack[i] as ResourceDictionary;
                FrameworkElement fe = ctx.Stack[i] as FrameworkElement;
                if (dict == null && fe != null && fe.HasResources)
                    dict = fe.Resources;
                Application app = ctx.Stack[i] as Application;
                if (dict == null && app != null)
                    dict = app.Resources;
                if (dict != null && dict.TryGetValue(key, out value))
                    return value;
            }
            for (UIElement e = ctx.Root as UIElement; e != null; e = e.StandInParent as UIElement)
            {
                FrameworkElement fe = e as FrameworkElement;
                if (fe != null && fe.HasResources && fe.Resources.TryGetValue(key, out value))
                    return value;
            }
            for (DependencyObject p = ctx.TemplatedParent; p is UIElement; p = ((UIElement)p).StandInParent)
            {
                FrameworkElement fe = p as FrameworkElement;
                if (fe != null && fe.HasResources && fe.Resources.TryGetValue(key, out value))
                    return value;
            }
            foreach (Application app in Application.All)
            {
                if (app.Resources != null && app.Resources.TryGetValue(key, out value))
                    return value;
            }
            throw Error(ctx, where, "cannot find a resource with the key '" + key + "'", null);
        }

        private static void ResolveSetterProperty(Setter setter, string text, XElement el, Context ctx)
        {
            Style style = null;
            for (int i = ctx.Stack.Count - 1; i >= 0 && style == null; i--)
                style = ctx.Stack[i] as Style;
            Type target = style == null ? null : style.TargetType;
            string property = text.Trim();
            int dot = property.IndexOf('.');
            if (dot > 0)
            {
                target = ResolveTypeName(property.Substring(0, dot), el, ctx);
                property = property.Substring(dot + 1);
            }
            if (target == null)
                throw Error(ctx, el, "Setter.Property '" + text + "' needs a Style TargetType", null);
            for (Type t = target; t != null; t = t.BaseType)
            {
                FieldInfo f = t.GetField(property + "Property", BindingFlags.Public | BindingFlags.Static | BindingFlags.DeclaredOnly);
                if (f != null && f.FieldType == typeof(DependencyProperty))
                {
                    setter.Property = (DependencyProperty)f.GetValue(null);
                    return;
                }
            }
            // Silverlight accepts only dependency properties in Setter.Property, but this stub
            // also takes a public CLR property and keeps just its name.
            if (FindProperty(target, property) == null)
                throw Error(ctx, el, "Setter.Property: " + target.Name + " has no property " + property, null);
            setter.StandInPropertyName = property;
        }

        private static void ApplyChildren(object obj, XElement el, Context ctx)
        {
            List<object> content = new List<object>();
            foreach (XNode node in el.Nodes())
            {
                XElement child = node as XElement;
                if (child == null)
                {
                    XText text = node as XText;
                    if (text != null && !string.IsNullOrWhiteSpace(text.Value))
                        content.Add(Regex.Replace(text.Value, @"\s+", " ").Trim());
                    // Whitespace between two inline elements of a TextBlock reads as one space.
                    else if (text != null && obj.GetType().GetProperty("Inlines") != null && IsInline(node.PreviousNode) && IsInline(node.NextNode))
                        content.Add(" ");
                    continue;
                }
                if (child.Name.LocalName.IndexOf('.') > 0)
                {
                    ApplyPropertyElement(obj, child, ctx);
                    continue;
                }
                try
                {
                    object value = CreateObject(child, ctx);
                    content.Add(new KeyValuePair<XElement, object>(child, value));
                }
                catch (XamlParseException)
                {
                    throw;
                }
                catch (Exception e)
                {
                    throw Error(ctx, child, e.Message, e);
                }
            }
            if (content.Count == 0)
                return;
            // Every child is built before any is added, so a StaticResource inside a
            // <ResourceDictionary> element cannot see its siblings, while under <X.Resources>
            // ApplyPropertyElement adds each item as soon as it is built.
            if (obj is ResourceDictionary)
            {
                foreach (object item in content)
                    AddResource((ResourceDictionary)obj, item, ctx, el);
                return;
            }
            ContentPropertyAttribute cp = (ContentPropertyAttribute)Attribute.GetCustomAttribute(obj.GetType(), typeof(ContentPropertyAttribute), true);
            if (cp == null)
                throw Error(ctx, el, obj.GetType().Name + " cannot have content", null);
            PropertyInfo p = FindProperty(obj.GetType(), cp.Name);
            if (p == null)
                throw Error(ctx, el, obj.GetType().Name + " has no content property " + cp.Name, null);
            try
            {
                AddToProperty(obj, p, content, ctx, el);
            }
            catch (XamlParseException)
            {
                throw;
            }
            catch (Exception e)
            {
                throw Error(ctx, el, "content of " + obj.GetType().Name + ": " + e.Message, e);
            }
        }

        private static bool IsInline(XNode node)
        {
            XElement element = node as XElement;
            return element != null && element.Name.LocalName.IndexOf('.') < 0;
        }

        // <Owner.Property> children: set the property, or add to the collection it holds (or the attached one).
        private static void ApplyPropertyElement(object obj, XElement child, Context ctx)
        {
            string local = child.Name.LocalName;
            int dot = local.IndexOf('.');
            Type owner = ResolveType(child.Name.Namespace + local.Substring(0, dot), child, ctx);
            string property = local.Substring(dot + 1);
            List<object> values = new List<object>();
            ctx.Stack.Add(obj);
            try
            {
                PropertyInfo p = owner.IsInstanceOfType(obj) ? FindProperty(obj.GetType(), property) : null;
                // A lone <ResourceDictionary> child skips this branch and takes the general path,
                // where AddToProperty assigns it to Resources if that property has a public
                // setter, else adds it as a keyed resource.
                if (p != null && p.Name == "Resources" && p.GetValue(obj) is ResourceDictionary && !(child.Elements().Count() == 1 && child.Elements().First().Name.LocalName == "ResourceDictionary"))
                {
                    ResourceDictionary dict = (ResourceDictionary)p.GetValue(obj);
                    ctx.Stack.Add(dict);
                    try
                    {
                        foreach (XElement item in child.Elements())
                            AddResource(dict, new KeyValuePair<XElement, object>(item, CreateObject(item, ctx)), ctx, item);
                    }
                    finally
                    {
                        ctx.Stack.RemoveAt(ctx.Stack.Count - 1);
                    }
                    return;
                }
                foreach (XNode node in child.Nodes())
                {
                    XElement e = node as XElement;
                    if (e != null)
                    {
                        values.Add(new KeyValuePair<XElement, object>(e, CreateObject(e, ctx)));
                        continue;
                    }
                    XText text = node as XText;
                    if (text != null && !string.IsNullOrWhiteSpace(text.Value))
                        values.Add(text.Value.Trim());
                }
                if (p != null)
                {
                    AddToProperty(obj, p, values, ctx, child);
                    return;
                }
                MethodInfo get = owner.GetMethod("Get" + property, BindingFlags.Public | BindingFlags.Static);
                // An attached collection (a static GetX returning an IList) is filled in place;
                // otherwise one value goes through the static SetX, converted to its parameter
                // type.
                if (get != null && get.GetParameters().Length == 1)
                {
                    object collection = get.Invoke(null, new[] { obj });
                    if (collection is IList)
                    {
                        foreach (object v in values)
                            ((IList)collection).Add(Unwrap(v));
                        return;
                    }
                }
                MethodInfo set = owner.GetMethod("Set" + property, BindingFlags.Public | BindingFlags.Static);
                if (set != null && values.Count == 1)
                {
                    set.Invoke(null, new[] { obj, XamlValues.ConvertTo(Unwrap(values[0]), set.GetParameters()[1].ParameterType) });
                    return;
                }
                throw Error(ctx, child, "unknown property element " + local, null);
            }
            catch (XamlParseException)
            {
                throw;
            }
            catch (Exception e)
            {
                throw Error(ctx, child, local + ": " + e.Message, e);
            }
            finally
            {
                ctx.Stack.RemoveAt(ctx.Stack.Count - 1);
            }
        }

        private static object Unwrap(object item)
        {
            return item is KeyValuePair<XElement, object> ? ((KeyValuePair<XElement, object>)item).Value : item;
        }

        // Sets p to the single value, or adds each value to the collection p holds.
        private static void AddToProperty(object obj, PropertyInfo p, List<object> values, Context ctx, XElement el)
        {
            object current = p.GetIndexParameters().Length == 0 ? p.GetValue(obj) : null;
            bool single = values.Count == 1;
            object first = single ? Unwrap(values[0]) : null;
            bool isCollection = current is IList || current is IDictionary || current is ResourceDictionary;
            // A lone value is assigned when the property has a public setter and is either not a
            // collection or the value is itself of the property's type; anything else is added
            // item by item to the collection the property holds.
            if (single && p.GetSetMethod() != null && (!isCollection || p.PropertyType.IsInstanceOfType(first)))
            {
                if (first is string && !p.PropertyType.IsInstanceOfType(first))
                {
                    object run = TextToCollectionItem((string)first, p.PropertyType);
                    if (run == null)
                        first = XamlValues.ConvertTo(first, p.PropertyType);
                    else
                        first = run;
                }
                p.SetValue(obj, first);
                return;
            }
            if (current is ResourceDictionary)
            {
                foreach (object v in values)
                    AddResource((ResourceDictionary)current, v, ctx, el);
                return;
            }
            IList list = current as IList;
            if (list == null)
                throw Error(ctx, el, "property " + p.Name + " of " + obj.GetType().Name + " takes one value", null);
            foreach (object v in values)
            {
                object item = Unwrap(v);
                if (item is string)
                    item = TextToCollectionItem((string)item, current.GetType()) ?? item;
                list.Add(item);
            }
        }

        // Text inside an inline collection becomes a Run (as in <TextBlock>text<Run/></TextBlock>).
        private static object TextToCollectionItem(string text, Type collectionType)
        {
            if (collectionType.FullName != "System.Windows.Documents.InlineCollection")
                return null;
            Type run = typeof(UIElement).Assembly.GetType("System.Windows.Documents.Run");
            if (run == null)
                return null;
            object r = Activator.CreateInstance(run);
            run.GetProperty("Text").SetValue(r, text);
            return r;
        }

        private static void AddResource(ResourceDictionary dict, object item, Context ctx, XElement where)
        {
            if (!(item is KeyValuePair<XElement, object>))
                throw Error(ctx, where, "text is not allowed in a ResourceDictionary", null);
            KeyValuePair<XElement, object> pair = (KeyValuePair<XElement, object>)item;
            XAttribute key = pair.Key.Attribute(XName.Get("Key", XNs));
            XAttribute name = pair.Key.Attribute(XName.Get("Name", XNs)) ?? pair.Key.Attribute("Name");
            object k;
            // Keys are tried in order: x:Key, the name, then a Style's or ControlTemplate's
            // TargetType, so an unkeyed Style with TargetType Button is stored under
            // typeof(Button).
            if (key != null)
                k = key.Value;
            else if (name != null)
                k = name.Value;
            else if (pair.Value is Style && ((Style)pair.Value).TargetType != null)
                k = ((Style)pair.Value).TargetType;
            else if (pair.Value is ControlTemplate && ((ControlTemplate)pair.Value).TargetType != null)
                k = ((ControlTemplate)pair.Value).TargetType;
            else
                throw Error(ctx, pair.Key, "a resource needs an x:Key", null);
            try
            {
                dict.Add(k, pair.Value);
            }
            catch (ArgumentException e)
            {
                throw Error(ctx, pair.Key, "duplicate resource key '" + k + "'", e);
            }
        }

        // "prefix:Name" or "Name" (presentation namespace) as written in TargetType and Setter.Property values.
        private static Type ResolveTypeName(string text, XElement el, Context ctx)
        {
            string t = text.Trim();
            if (t.StartsWith("{x:Type ", StringComparison.Ordinal) && t.EndsWith("}", StringComparison.Ordinal))
                t = t.Substring(8, t.Length - 9).Trim();
            int colon = t.IndexOf(':');
            XNamespace ns = colon < 0 ? el.GetDefaultNamespace() : el.GetNamespaceOfPrefix(t.Substring(0, colon));
            if (ns == null)
                throw Error(ctx, el, "unknown prefix in '" + text + "'", null);
            return ResolveType(ns + (colon < 0 ? t : t.Substring(colon + 1)), el, ctx);
        }

        internal static Type ResolveType(XName name, XObject where, Context ctx)
        {
            string ns = name.NamespaceName;
            string local = name.LocalName;
            Type type = null;
            if (ns == PresentationNs || ns == ClientNs)
            {
                Assembly standIn = typeof(UIElement).Assembly;
                // The first public match in PresentationClrNamespaces order wins.
                foreach (string clr in PresentationClrNamespaces)
                {
                    type = standIn.GetType(clr + "." + local);
                    if (type != null && type.IsPublic)
                        break;
                    type = null;
                }
            }
            else if (ns.StartsWith("clr-namespace:", StringComparison.Ordinal))
            {
                string clrNamespace = ns.Substring("clr-namespace:".Length);
                string assemblyName = null;
                int semi = clrNamespace.IndexOf(';');
                if (semi >= 0)
                {
                    string rest = clrNamespace.Substring(semi + 1).Trim();
                    clrNamespace = clrNamespace.Substring(0, semi).Trim();
                    if (rest.StartsWith("assembly=", StringComparison.Ordinal))
                        assemblyName = rest.Substring("assembly=".Length).Trim();
                }
                // Without assembly= the type is looked for in the assembly of the XAML being
                // loaded.
                Assembly assembly = string.IsNullOrEmpty(assemblyName) ? ctx.Assembly : Application.FindAssembly(assemblyName);
                if (assembly != null)
                    type = assembly.GetType(clrNamespace + "." + local);
            }
            if (type == null)
                throw Error(ctx, where, "unknown element type " + local + " (xmlns " + ns + ")", null);
            return type;
        }

        // The public instance property of that name, the most derived one when a subclass hides a base property.
        internal static PropertyInfo FindProperty(Type type, string name)
        {
            for (Type t = type; t != null; t = t.BaseType)
            {
                PropertyInfo p = t.GetProperty(name, BindingFlags.Public | BindingFlags.Instance | BindingFlags.DeclaredOnly);
                if (p != null && p.GetIndexParameters().Length == 0)
                    return p;
            }
            return null;
        }

        private static XamlParseException Error(Context ctx, XObject where, string message, Exception inner)
        {
            IXmlLineInfo line = where as IXmlLineInfo;
            string position = line != null && line.HasLineInfo() ? "(" + line.LineNumber + "," + line.LinePosition + ")" : string.Empty;
            return new XamlParseException((ctx == null ? "XAML" : ctx.File) + position + ": " + message, inner);
        }
    }
}
