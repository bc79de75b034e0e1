// Plain stand-in for the Silverlight runtime: resource dictionaries, styles, setters and templates.
using System.Collections;
using System.Collections.Generic;
using System.Reflection;
using System.Windows.Markup;

namespace System.Windows
{
    // Keys map to values; a missing key reads as null (as Silverlight's lookups of absent theme keys expect).
    public class ResourceDictionary : DependencyObject, IDictionary<object, object>
    {
        /// <summary>
        /// There is no MergedDictionaries here, so lookups see only this dictionary's own entries;
        /// Silverlight's ResourceDictionary also has MergedDictionaries.
        /// </summary>
        private readonly Dictionary<object, object> items = new Dictionary<object, object>();

        public ResourceDictionary()
        {
        }

        // The element or application whose Resources this is (set by its owner).
        internal object Owner { get; set; }

        public object this[object key]
        {
            get
            {
                object value;
                return this.TryGetValue(key, out value) ? value : null;
            }
            set
            {
                this.items[key] = value;
            }
        }

        public int Count
        {
            get { return this.items.Count; }
        }

        public ICollection<object> Keys
        {
            get { return this.items.Keys; }
        }

        public ICollection<object> Values
        {
            get { return this.items.Values; }
        }

        bool ICollection<KeyValuePair<object, object>>.IsReadOnly
        {
            get { return false; }
        }

        public void Add(object key, object value)
        {
            if (key == null)
                throw new ArgumentNullException("key");
            this.items.Add(key, value);
        }

        public bool Contains(object key)
        {
            object value;
            return key != null && this.TryGetValue(key, out value);
        }

        bool IDictionary<object, object>.ContainsKey(object key)
        {
            return this.Contains(key);
        }

        public bool Remove(object key)
        {
            return this.items.Remove(key);
        }

        public void Clear()
        {
            this.items.Clear();
        }

        public bool TryGetValue(object key, out object value)
        {
            if (key != null && this.items.TryGetValue(key, out value))
                return true;
            value = null;
            return false;
        }

        void ICollection<KeyValuePair<object, object>>.Add(KeyValuePair<object, object> item)
        {
            this.Add(item.Key, item.Value);
        }

        bool ICollection<KeyValuePair<object, object>>.Contains(KeyValuePair<object, object> item)
        {
            return ((ICollection<KeyValuePair<object, object>>)this.items).Contains(item);
        }

        void ICollection<KeyValuePair<object, object>>.CopyTo(KeyValuePair<object, object>[] array, int arrayIndex)
        {
            ((ICollection<KeyValuePair<object, object>>)this.items).CopyTo(array, arrayIndex);
        }

        bool ICollection<KeyValuePair<object, object>>.Remove(KeyValuePair<object, object> item)
        {
            return ((ICollection<KeyValuePair<object, object>>)this.items).Remove(item);
        }

        public IEnumerator<KeyValuePair<object, object>> GetEnumerator()
        {
            return this.items.GetEnumerator();
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return this.items.GetEnumerator();
        }
    }

    [ContentProperty("Setters")]
    public sealed class Style : DependencyObject
    {
        private readonly List<Setter> setters = new List<Setter>();

        public Style()
        {
        }

        public Type TargetType { get; set; }

        public IList<Setter> Setters
        {
            get { return this.setters; }
        }

        // Sets each setter's value on the element, converting text values to the property's type.
        internal void ApplyTo(FrameworkElement element)
        {
            // Only this style's own setters run, because there is no BasedOn chain here, which
            // Silverlight's Style has.
            foreach (Setter setter in this.setters)
                setter.ApplyTo(element);
        }
    }

    public sealed class Setter : DependencyObject
    {
        public Setter()
        {
        }

        public DependencyProperty Property { get; set; }
        public object Value { get; set; }

        // The property name as written in XAML (used for stand-in properties that are plain CLR properties).
        internal string StandInPropertyName { get; set; }

        internal void ApplyTo(DependencyObject target)
        {
            if (this.Property != null)
            {
                target.SetValue(this.Property, Xaml.XamlValues.ConvertTo(this.Value, this.Property.PropertyType));
                return;
            }
            PropertyInfo p = this.StandInPropertyName == null ? null : target.GetType().GetProperty(this.StandInPropertyName, BindingFlags.Public | BindingFlags.Instance);
            if (p == null || !p.CanWrite)
                throw new InvalidOperationException("Setter: no property '" + this.StandInPropertyName + "' on " + target.GetType().Name + ".");
            p.SetValue(target, Xaml.XamlValues.ConvertTo(this.Value, p.PropertyType));
        }
    }

    // Holds a template's XAML unparsed; each LoadContent builds a fresh element tree with its own namescope.
    public abstract class FrameworkTemplate : DependencyObject
    {
        internal Xaml.XamlTemplateContent Content { get; set; }

        internal DependencyObject StandInLoadContent(DependencyObject templatedParent)
        {
            return this.Content == null ? null : this.Content.Load(templatedParent);
        }
    }

    public class DataTemplate : FrameworkTemplate
    {
        public DataTemplate()
        {
        }

        public DependencyObject LoadContent()
        {
            return this.StandInLoadContent(null);
        }
    }

    [AttributeUsage(AttributeTargets.Class, AllowMultiple = true)]
    public sealed class TemplatePartAttribute : Attribute
    {
        public TemplatePartAttribute()
        {
        }

        public string Name { get; set; }
        public Type Type { get; set; }
    }

    public sealed class TextDecorationCollection
    {
        internal TextDecorationCollection(string name)
        {
            this.Name = name;
        }

        internal string Name { get; private set; }
    }

    public static class TextDecorations
    {
        private static readonly TextDecorationCollection UnderlineValue = new TextDecorationCollection("Underline");

        public static TextDecorationCollection Underline
        {
            get { return UnderlineValue; }
        }
    }

    // The system's colours as the host's display settings give them (default Windows theme).
    public static class SystemColors
    {
        /// <summary>
        /// Each colour is a fixed value, whereas Silverlight reads them from the host system's
        /// current settings.
        /// </summary>
        public static Media.Color DesktopColor { get { return Media.Color.FromArgb(0xFF, 0x00, 0x00, 0x00); } }
        public static Media.Color HighlightColor { get { return Media.Color.FromArgb(0xFF, 0x33, 0x99, 0xFF); } }
        public static Media.Color HighlightTextColor { get { return Media.Color.FromArgb(0xFF, 0xFF, 0xFF, 0xFF); } }
        public static Media.Color MenuColor { get { return Media.Color.FromArgb(0xFF, 0xF0, 0xF0, 0xF0); } }
        public static Media.Color WindowTextColor { get { return Media.Color.FromArgb(0xFF, 0x00, 0x00, 0x00); } }
    }

    public static class SystemParameters
    {
        public static bool HighContrast
        {
            // Always false here, whereas Silverlight reports whether the host system is in
            // high-contrast mode.
            get { return false; }
        }
    }
}

namespace System.Windows.Controls
{
    public sealed class ControlTemplate : FrameworkTemplate
    {
        public ControlTemplate()
        {
        }

        public Type TargetType { get; set; }
    }
}

namespace System.Windows.Markup
{
    // Names the property that an element's XAML children (its content) go to.
    [AttributeUsage(AttributeTargets.Class, AllowMultiple = false, Inherited = true)]
    public sealed class ContentPropertyAttribute : Attribute
    {
        public ContentPropertyAttribute(string name)
        {
            this.Name = name;
        }

        public string Name { get; private set; }
    }

    public sealed class XmlLanguage
    {
        private XmlLanguage(string ietfLanguageTag)
        {
            this.IetfLanguageTag = ietfLanguageTag;
        }

        public string IetfLanguageTag { get; private set; }

        public static XmlLanguage GetLanguage(string ietfLanguageTag)
        {
            if (ietfLanguageTag == null)
                throw new ArgumentNullException("ietfLanguageTag");
            return new XmlLanguage(ietfLanguageTag);
        }

        public override bool Equals(object obj)
        {
            XmlLanguage other = obj as XmlLanguage;
            return other != null && string.Equals(other.IetfLanguageTag, this.IetfLanguageTag, StringComparison.OrdinalIgnoreCase);
        }

        public override int GetHashCode()
        {
            return this.IetfLanguageTag.ToLowerInvariant().GetHashCode();
        }
    }
}
