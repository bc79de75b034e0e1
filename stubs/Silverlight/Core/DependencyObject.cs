// Plain stand-in for the Silverlight runtime: dependency objects and properties (a per-instance value store).
using System.Collections.Generic;
using System.Windows.Threading;

namespace System.Windows
{
    public delegate void PropertyChangedCallback(DependencyObject d, DependencyPropertyChangedEventArgs e);

    public struct DependencyPropertyChangedEventArgs
    {
        /// <summary>
        /// The property argument is dropped in this stub, so handlers cannot tell which property
        /// changed, unlike Silverlight, whose event args also carry the Property.
        /// </summary>
        internal DependencyPropertyChangedEventArgs(DependencyProperty property, object oldValue, object newValue)
        {
            this.OldValue = oldValue;
            this.NewValue = newValue;
        }

        public object OldValue { get; private set; }
        public object NewValue { get; private set; }
    }

    public class PropertyMetadata
    {
        public PropertyMetadata(object defaultValue)
        {
            this.DefaultValue = defaultValue;
        }

        public PropertyMetadata(PropertyChangedCallback propertyChangedCallback)
        {
            this.PropertyChangedCallback = propertyChangedCallback;
        }

        public object DefaultValue { get; set; }
        public PropertyChangedCallback PropertyChangedCallback { get; set; }
    }

    public class DependencyProperty
    {
        private DependencyProperty(string name, Type propertyType, Type ownerType, PropertyMetadata metadata, bool attached)
        {
            this.Name = name;
            this.PropertyType = propertyType;
            this.OwnerType = ownerType;
            this.Metadata = metadata;
            this.IsAttached = attached;
        }

        internal string Name { get; private set; }
        internal Type PropertyType { get; private set; }
        internal Type OwnerType { get; private set; }
        internal PropertyMetadata Metadata { get; private set; }
        internal bool IsAttached { get; private set; }

        // Value inherited down the element tree when not set locally (fonts, foreground, DataContext, Language ...).
        internal bool Inherits { get; private set; }

        internal static DependencyProperty RegisterInherited(string name, Type propertyType, Type ownerType, PropertyMetadata typeMetadata)
        {
            DependencyProperty dp = new DependencyProperty(name, propertyType, ownerType, typeMetadata, false);
            dp.Inherits = true;
            return dp;
        }

        public static DependencyProperty Register(string name, Type propertyType, Type ownerType, PropertyMetadata typeMetadata)
        {
            return new DependencyProperty(name, propertyType, ownerType, typeMetadata, false);
        }

        public static DependencyProperty RegisterAttached(string name, Type propertyType, Type ownerType, PropertyMetadata defaultMetadata)
        {
            return new DependencyProperty(name, propertyType, ownerType, defaultMetadata, true);
        }

        internal object DefaultValue
        {
            get
            {
                if (this.Metadata != null && this.Metadata.DefaultValue != null)
                    return this.Metadata.DefaultValue;
                return this.PropertyType.IsValueType && Nullable.GetUnderlyingType(this.PropertyType) == null
                    ? Activator.CreateInstance(this.PropertyType) : null;
            }
        }

        public override string ToString()
        {
            return this.OwnerType.Name + "." + this.Name;
        }
    }

    public abstract class DependencyObject
    {
        private Dictionary<DependencyProperty, object> values;

        protected DependencyObject()
        {
        }

        public Dispatcher Dispatcher
        {
            get { return Dispatcher.Main; }
        }

        public bool CheckAccess()
        {
            return this.Dispatcher.CheckAccess();
        }

        public object GetValue(DependencyProperty dp)
        {
            if (dp == null)
                throw new ArgumentNullException("dp");
            object value;
            if (this.values != null && this.values.TryGetValue(dp, out value))
                return value;
            if (dp.Inherits)
            {
                for (DependencyObject p = this.InheritanceParent; p != null; p = p.InheritanceParent)
                    if (p.values != null && p.values.TryGetValue(dp, out value))
                        return value;
            }
            return dp.DefaultValue;
        }

        // Elements shown on screen belong to the UI thread: changing them from another thread fails, as in Silverlight.
        internal virtual void VerifyStandInAccess()
        {
        }

        // The object inherited values come from (the parent element).
        internal virtual DependencyObject InheritanceParent
        {
            get { return null; }
        }

        public void SetValue(DependencyProperty dp, object value)
        {
            if (dp == null)
                throw new ArgumentNullException("dp");
            this.VerifyStandInAccess();
            // A value of the wrong type is run through the XAML value conversion here, unlike
            // Silverlight, whose SetValue throws an ArgumentException for a value that does not
            // match the property type.
            if (value != null && !dp.PropertyType.IsInstanceOfType(value))
                value = Xaml.XamlValues.ConvertTo(value, dp.PropertyType);
            object old = this.GetValue(dp);
            if (this.values == null)
                this.values = new Dictionary<DependencyProperty, object>();
            this.values[dp] = value;
            this.Changed(dp, old, value);
        }

        private void Changed(DependencyProperty dp, object old, object value)
        {
            if (object.Equals(old, value))
                return;
            this.OnStandInPropertyChanged(dp, old, value);
            if (dp.Metadata != null && dp.Metadata.PropertyChangedCallback != null)
                dp.Metadata.PropertyChangedCallback(this, new DependencyPropertyChangedEventArgs(dp, old, value));
        }

        // The x:Name scope of the XAML this object was loaded from (TargetName lookups of storyboards use it).
        internal Xaml.NameScope StandInXamlScope { get; set; }

        // Stand-in hook: called after a dependency property of this object changed (before the metadata callback).
        internal virtual void OnStandInPropertyChanged(DependencyProperty dp, object oldValue, object newValue)
        {
        }
    }
}
