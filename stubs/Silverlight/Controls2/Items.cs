// Plain stand-in for the Silverlight runtime: items controls and selection (ListBox, ComboBox, TabControl).
using System.Collections;
using System.Collections.Generic;
using System.Windows.Automation.Peers;
using System.Windows.Controls.Primitives;
using System.Windows.Input;
using System.Windows.Markup;

namespace System.Windows.Controls
{
    public delegate void SelectionChangedEventHandler(object sender, SelectionChangedEventArgs e);

    public class SelectionChangedEventArgs : RoutedEventArgs
    {
        public SelectionChangedEventArgs(IList removedItems, IList addedItems)
        {
            this.RemovedItems = removedItems;
            this.AddedItems = addedItems;
        }

        public IList AddedItems { get; private set; }
        public IList RemovedItems { get; private set; }
    }

    // The items of an ItemsControl; an element item becomes the control's child (it is its own container).
    public sealed class ItemCollection : PresentationFrameworkCollection<object>
    {
        private readonly ItemsControl owner;

        internal ItemCollection(ItemsControl owner)
        {
            this.owner = owner;
        }

        internal override void OnStandInAdding(object item)
        {
            UIElement element = item as UIElement;
            if (element != null && element.StandInParent != null)
                throw new InvalidOperationException("Element is already the child of another element.");
        }

        internal override void OnStandInAdded(object item)
        {
            // An item that is not an element adds no child here, so it is never laid out or shown.
            // Silverlight instead wraps such an item in a generated container, such as a
            // ListBoxItem in a list box.
            this.owner.StandInAddChild(item as UIElement);
            this.owner.OnStandInItemAdded(item);
        }

        internal override void OnStandInRemoved(object item)
        {
            this.owner.StandInRemoveChild(item as UIElement);
        }

        internal override void OnStandInChanged()
        {
            this.owner.OnStandInItemsChanged();
        }
    }

    // Shows its element items stacked top to bottom.
    [ContentProperty("Items")]
    public class ItemsControl : Control
    {
        public ItemsControl()
        {
            this.Items = new ItemCollection(this);
        }

        /// <summary>
        /// Items is the only source of items here, with no ItemsSource or ItemTemplate. In
        /// Silverlight, items can also come from a bound ItemsSource and be drawn through a
        /// template.
        /// </summary>
        public ItemCollection Items { get; private set; }

        internal override IEnumerable<UIElement> StandInChildren
        {
            get
            {
                foreach (object item in this.Items)
                    if (item is UIElement)
                        yield return (UIElement)item;
            }
        }

        internal virtual void OnStandInItemAdded(object item)
        {
        }

        internal virtual void OnStandInItemsChanged()
        {
            this.InvalidateMeasure();
        }

        protected override Size MeasureOverride(Size availableSize)
        {
            double width = 0, height = 0;
            foreach (UIElement child in this.StandInChildren)
            {
                child.Measure(new Size(availableSize.Width, double.PositiveInfinity));
                width = Math.Max(width, child.DesiredSize.Width);
                height += child.DesiredSize.Height;
            }
            return new Size(width, height);
        }

        protected override Size ArrangeOverride(Size finalSize)
        {
            double y = 0;
            foreach (UIElement child in this.StandInChildren)
            {
                child.Arrange(new Rect(0, y, finalSize.Width, child.DesiredSize.Height));
                y += child.DesiredSize.Height;
            }
            return finalSize;
        }

        // The text a user sees on an item: its own text, else the first text inside it.
        internal static string ItemText(object item)
        {
            UIElement element = item as UIElement;
            if (element == null)
                return item == null ? null : item.ToString();
            string text = element.StandInText;
            if (!string.IsNullOrEmpty(text))
                return text;
            foreach (UIElement child in element.StandInChildren)
            {
                text = ItemText(child);
                if (!string.IsNullOrEmpty(text))
                    return text;
            }
            return null;
        }
    }

    /// <summary>
    /// Selection here is single only, with no SelectionMode or SelectedItems. Silverlight's ListBox
    /// can also select several items at once.
    /// </summary>
    public class ListBox : Selector
    {
        private Style itemContainerStyle;

        public ListBox()
        {
        }

        // Given to each ListBoxItem that has no style of its own.
        public Style ItemContainerStyle
        {
            get
            {
                return this.itemContainerStyle;
            }
            set
            {
                this.itemContainerStyle = value;
                foreach (object item in this.Items)
                    this.ApplyContainerStyle(item);
            }
        }

        // The stand-in's list box does not scroll by itself, so every item is already in view.
        public void ScrollIntoView(object item)
        {
        }

        internal override void OnStandInItemAdded(object item)
        {
            base.OnStandInItemAdded(item);
            this.ApplyContainerStyle(item);
        }

        private void ApplyContainerStyle(object item)
        {
            ListBoxItem container = item as ListBoxItem;
            if (container != null && this.itemContainerStyle != null && container.Style == null)
                container.Style = this.itemContainerStyle;
        }

        // Up and Down move the selection.
        protected override void OnKeyDown(KeyEventArgs e)
        {
            base.OnKeyDown(e);
            if (e.Handled || this.Items.Count == 0)
                return;
            if (e.Key == Key.Down)
            {
                this.SelectedIndex = Math.Min(this.Items.Count - 1, this.SelectedIndex + 1);
                e.Handled = true;
            }
            else if (e.Key == Key.Up)
            {
                this.SelectedIndex = Math.Max(0, this.SelectedIndex - 1);
                e.Handled = true;
            }
        }
    }

    // A press selects the item in its owner (the selector it is an item of).
    public class ListBoxItem : ContentControl
    {
        public static readonly DependencyProperty IsSelectedProperty = DependencyProperty.Register("IsSelected", typeof(bool), typeof(ListBoxItem), new PropertyMetadata(new PropertyChangedCallback(OnIsSelectedChanged)));

        public ListBoxItem()
        {
        }

        public bool IsSelected
        {
            get { return (bool)this.GetValue(IsSelectedProperty); }
            set { this.SetValue(IsSelectedProperty, value); }
        }

        protected override void OnMouseLeftButtonDown(MouseButtonEventArgs e)
        {
            base.OnMouseLeftButtonDown(e);
            if (e.Handled)
                return;
            e.Handled = true;
            if (this.IsEnabled)
                this.IsSelected = true;
        }

        protected override AutomationPeer OnCreateAutomationPeer()
        {
            return new ListBoxItemAutomationPeer(this);
        }

        private static void OnIsSelectedChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            Selector owner = ((UIElement)d).StandInParent as Selector;
            if (owner != null)
                owner.OnStandInItemSelected(d, (bool)e.NewValue);
        }
    }

    // A closed combo box shows one item at a time; a press on it opens or closes the drop-down.
    public class ComboBox : Selector
    {
        private bool isDropDownOpen;

        public ComboBox()
        {
        }

        public event EventHandler DropDownOpened;
        public event EventHandler DropDownClosed;

        public bool IsDropDownOpen
        {
            get
            {
                return this.isDropDownOpen;
            }
            set
            {
                if (value == this.isDropDownOpen)
                    return;
                this.isDropDownOpen = value;
                EventHandler handler = value ? this.DropDownOpened : this.DropDownClosed;
                if (handler != null)
                    handler(this, EventArgs.Empty);
            }
        }

        protected override void OnMouseLeftButtonDown(MouseButtonEventArgs e)
        {
            base.OnMouseLeftButtonDown(e);
            if (e.Handled)
                return;
            e.Handled = true;
            if (this.IsEnabled)
                this.IsDropDownOpen = !this.IsDropDownOpen;
        }

        internal override string StandInText
        {
            get { return ItemText(this.SelectedItem); }
        }

        protected override Size MeasureOverride(Size availableSize)
        {
            double width = 0, height = 0;
            foreach (UIElement child in this.StandInChildren)
            {
                child.Measure(availableSize);
                width = Math.Max(width, child.DesiredSize.Width);
                height = Math.Max(height, child.DesiredSize.Height);
            }
            return new Size(width, height);
        }

        protected override Size ArrangeOverride(Size finalSize)
        {
            // Every item is laid over the same box, so a later item covers an earlier one. In
            // Silverlight, a closed combo box shows only the selected item, and the items are
            // shown in a separate drop-down popup.
            foreach (UIElement child in this.StandInChildren)
                child.Arrange(new Rect(0, 0, finalSize.Width, finalSize.Height));
            return finalSize;
        }
    }

    // Choosing an item closes the drop-down.
    public class ComboBoxItem : ListBoxItem
    {
        public ComboBoxItem()
        {
        }

        protected override void OnMouseLeftButtonDown(MouseButtonEventArgs e)
        {
            base.OnMouseLeftButtonDown(e);
            ComboBox owner = this.StandInParent as ComboBox;
            if (owner != null)
                owner.IsDropDownOpen = false;
        }
    }

    // The toolkit's tab control selects like a Selector; a tab shows its content only while selected, and the first
    // tab is selected as soon as there is one.
    public class TabControl : Selector
    {
        public TabControl()
        {
        }

        internal override void OnStandInItemsChanged()
        {
            base.OnStandInItemsChanged();
            if (this.SelectedIndex < 0)
            {
                for (int i = 0; i < this.Items.Count; i++)
                {
                    Control tab = this.Items[i] as Control;
                    if (tab == null || tab.IsEnabled)
                    {
                        this.SelectedIndex = i;
                        break;
                    }
                }
            }
        }
    }

    public class TabItem : ContentControl
    {
        public static readonly DependencyProperty HeaderProperty = DependencyProperty.Register("Header", typeof(object), typeof(TabItem), null);
        public static readonly DependencyProperty IsSelectedProperty = DependencyProperty.Register("IsSelected", typeof(bool), typeof(TabItem), new PropertyMetadata(new PropertyChangedCallback(OnIsSelectedChanged)));

        public TabItem()
        {
        }

        public object Header
        {
            get { return this.GetValue(HeaderProperty); }
            set { this.SetValue(HeaderProperty, value); }
        }

        public bool IsSelected
        {
            get { return (bool)this.GetValue(IsSelectedProperty); }
            set { this.SetValue(IsSelectedProperty, value); }
        }

        public bool IsFocused
        {
            get { return Control.StandInFocused == this; }
        }

        internal override IEnumerable<UIElement> StandInChildren
        {
            get { return this.IsSelected ? base.StandInChildren : new UIElement[0]; }
        }

        internal override string StandInText
        {
            get { return this.Header == null || this.Header is UIElement ? null : this.Header.ToString(); }
        }

        // An unselected tab shows only its header.
        protected override Size MeasureOverride(Size availableSize)
        {
            // A selected tab measures and lays out its content inside itself. In Silverlight, the
            // selected tab's content is shown in the tab control's own content area, apart from
            // the row of headers.
            if (this.IsSelected)
                return base.MeasureOverride(availableSize);
            return ContentPresenter.MeasureContent(this.Header, this, this.Padding, availableSize);
        }

        protected override Size ArrangeOverride(Size finalSize)
        {
            return this.IsSelected ? base.ArrangeOverride(finalSize) : finalSize;
        }

        // A press on the tab selects it (and leaves the event to the tab's handlers).
        protected override void OnMouseLeftButtonDown(MouseButtonEventArgs e)
        {
            base.OnMouseLeftButtonDown(e);
            if (!e.Handled && this.IsEnabled)
                this.IsSelected = true;
        }

        private static void OnIsSelectedChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            TabItem tab = (TabItem)d;
            UIElement content = tab.Content as UIElement;
            if (content != null && tab.IsLive)
            {
                if ((bool)e.NewValue)
                    LayoutManager.MarkLive(content);
                else
                    LayoutManager.MarkDead(content);
            }
            Selector owner = tab.StandInParent as Selector;
            if (owner != null)
                owner.OnStandInItemSelected(tab, (bool)e.NewValue);
        }
    }
}

namespace System.Windows.Controls.Primitives
{
    // Keeps one selected item; the item's IsSelected follows the selection and selects it when set.
    public abstract class Selector : ItemsControl
    {
        private int selectedIndex = -1;
        private object selectedItem;
        private bool syncing;

        protected Selector()
        {
        }

        public event SelectionChangedEventHandler SelectionChanged;

        // An index outside the items is ignored.
        public int SelectedIndex
        {
            get
            {
                return this.selectedIndex;
            }
            set
            {
                if (value >= -1 && value < this.Items.Count)
                    this.Select(value);
            }
        }

        // An object that is not one of the items is ignored.
        public object SelectedItem
        {
            get
            {
                return this.selectedItem;
            }
            set
            {
                int index = value == null ? -1 : this.Items.IndexOf(value);
                if (value == null || index >= 0)
                    this.Select(index);
            }
        }

        // By index number, or by the text or name of an item.
        internal override bool StandInSelect(string item)
        {
            int index;
            if (int.TryParse(item, out index))
            {
                if (index < 0 || index >= this.Items.Count)
                    return false;
                this.SelectedIndex = index;
                return this.SelectedIndex == index;
            }
            for (int i = 0; i < this.Items.Count; i++)
            {
                FrameworkElement element = this.Items[i] as FrameworkElement;
                if (ItemText(this.Items[i]) == item || (element != null && element.Name == item))
                {
                    this.SelectedIndex = i;
                    return this.SelectedIndex == i;
                }
            }
            return false;
        }

        internal void OnStandInItemSelected(object item, bool selected)
        {
            if (this.syncing)
                return;
            if (selected)
                this.SelectedItem = item;
            else if (item == this.selectedItem)
                this.Select(-1);
        }

        // An item added as selected becomes the selection.
        internal override void OnStandInItemAdded(object item)
        {
            base.OnStandInItemAdded(item);
            if ((item is ListBoxItem && ((ListBoxItem)item).IsSelected) || (item is TabItem && ((TabItem)item).IsSelected))
                this.SelectedItem = item;
        }

        // A removed selected item clears the selection; other changes keep the selected item.
        internal override void OnStandInItemsChanged()
        {
            base.OnStandInItemsChanged();
            int index = this.selectedItem == null ? -1 : this.Items.IndexOf(this.selectedItem);
            if (this.selectedItem != null && index < 0)
                this.Select(-1);
            else
                this.selectedIndex = index;
        }

        private void Select(int index)
        {
            object item = index < 0 ? null : this.Items[index];
            if (index == this.selectedIndex && item == this.selectedItem)
                return;
            object old = this.selectedItem;
            this.selectedIndex = index;
            this.selectedItem = item;
            this.syncing = true;
            try
            {
                SetItemSelected(old, false);
                SetItemSelected(item, true);
            }
            finally
            {
                this.syncing = false;
            }
            if (this.SelectionChanged != null)
            {
                SelectionChangedEventArgs e = new SelectionChangedEventArgs(
                    old == null ? new object[0] : new[] { old },
                    item == null ? new object[0] : new[] { item });
                e.OriginalSource = this;
                this.SelectionChanged(this, e);
            }
        }

        private static void SetItemSelected(object item, bool selected)
        {
            if (item is ListBoxItem)
                ((ListBoxItem)item).IsSelected = selected;
            else if (item is TabItem)
                ((TabItem)item).IsSelected = selected;
        }
    }
}
