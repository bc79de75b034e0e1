// Plain stand-in for the Silverlight runtime: the collection base of the element tree (Add returns void, as in Silverlight).
using System.Collections;
using System.Collections.Generic;

namespace System.Windows
{
    // Subclasses hook OnStandInAdded/OnStandInRemoved to keep parents or owners up to date.
    public abstract class PresentationFrameworkCollection<T> : DependencyObject, IList<T>, IList
    {
        private readonly List<T> items = new List<T>();

        protected PresentationFrameworkCollection()
        {
        }

        public int Count
        {
            get { return this.items.Count; }
        }

        public T this[int index]
        {
            get
            {
                return this.items[index];
            }
            // Replacing an item by index skips OnStandInAdding in this stub, so a
            // UIElementCollection accepts an element that already has a parent, unlike
            // Silverlight, which refuses such an element.
            set
            {
                T old = this.items[index];
                this.OnStandInRemoved(old);
                this.items[index] = value;
                this.OnStandInAdded(value);
                this.OnStandInChanged();
            }
        }

        bool ICollection<T>.IsReadOnly { get { return false; } }
        bool IList.IsReadOnly { get { return false; } }
        bool IList.IsFixedSize { get { return false; } }
        bool ICollection.IsSynchronized { get { return false; } }
        object ICollection.SyncRoot { get { return this.items; } }

        object IList.this[int index]
        {
            get { return this[index]; }
            set { this[index] = (T)value; }
        }

        public void Add(T value)
        {
            this.Insert(this.items.Count, value);
        }

        public void Insert(int index, T value)
        {
            if (value == null)
                throw new ArgumentNullException("value");
            this.OnStandInAdding(value);
            this.items.Insert(index, value);
            this.OnStandInAdded(value);
            this.OnStandInChanged();
        }

        public bool Remove(T value)
        {
            int index = this.items.IndexOf(value);
            if (index < 0)
                return false;
            this.RemoveAt(index);
            return true;
        }

        public void RemoveAt(int index)
        {
            T old = this.items[index];
            this.items.RemoveAt(index);
            this.OnStandInRemoved(old);
            this.OnStandInChanged();
        }

        public void Clear()
        {
            T[] old = this.items.ToArray();
            this.items.Clear();
            foreach (T item in old)
                this.OnStandInRemoved(item);
            this.OnStandInChanged();
        }

        public bool Contains(T value)
        {
            return this.items.Contains(value);
        }

        public int IndexOf(T value)
        {
            return this.items.IndexOf(value);
        }

        public void CopyTo(T[] array, int index)
        {
            this.items.CopyTo(array, index);
        }

        public IEnumerator<T> GetEnumerator()
        {
            return this.items.GetEnumerator();
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return this.items.GetEnumerator();
        }

        int IList.Add(object value)
        {
            this.Add((T)value);
            return this.items.Count - 1;
        }

        bool IList.Contains(object value)
        {
            return value is T && this.Contains((T)value);
        }

        int IList.IndexOf(object value)
        {
            return value is T ? this.IndexOf((T)value) : -1;
        }

        void IList.Insert(int index, object value)
        {
            this.Insert(index, (T)value);
        }

        void IList.Remove(object value)
        {
            if (value is T)
                this.Remove((T)value);
        }

        void ICollection.CopyTo(Array array, int index)
        {
            ((ICollection)this.items).CopyTo(array, index);
        }

        // Called before an item goes in (may throw to refuse it), after it went in, after it left, after any change.
        internal virtual void OnStandInAdding(T item) { }
        internal virtual void OnStandInAdded(T item) { }
        internal virtual void OnStandInRemoved(T item) { }
        internal virtual void OnStandInChanged() { }
    }
}

namespace System.Windows.Controls
{
    // The children of a Panel: adding sets the child's parent (and queues Loaded when the panel is live).
    public sealed class UIElementCollection : PresentationFrameworkCollection<UIElement>
    {
        private readonly UIElement owner;

        internal UIElementCollection(UIElement owner)
        {
            this.owner = owner;
        }

        internal override void OnStandInAdding(UIElement item)
        {
            if (item.StandInParent != null)
                throw new InvalidOperationException("Element is already the child of another element.");
        }

        internal override void OnStandInAdded(UIElement item)
        {
            this.owner.StandInAddChild(item);
        }

        internal override void OnStandInRemoved(UIElement item)
        {
            this.owner.StandInRemoveChild(item);
        }
    }
}
