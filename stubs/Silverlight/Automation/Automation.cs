// Plain stand-in for the Silverlight runtime: UI automation properties and peers.
using System.Reflection;
using System.Runtime.CompilerServices;
using System.Windows.Controls;

namespace System.Windows.Automation
{
    public static class AutomationProperties
    {
        public static readonly DependencyProperty NameProperty = DependencyProperty.RegisterAttached("Name", typeof(string), typeof(AutomationProperties), new PropertyMetadata(string.Empty));
        public static readonly DependencyProperty AutomationIdProperty = DependencyProperty.RegisterAttached("AutomationId", typeof(string), typeof(AutomationProperties), new PropertyMetadata(string.Empty));
        public static readonly DependencyProperty HelpTextProperty = DependencyProperty.RegisterAttached("HelpText", typeof(string), typeof(AutomationProperties), new PropertyMetadata(string.Empty));
        public static readonly DependencyProperty ItemStatusProperty = DependencyProperty.RegisterAttached("ItemStatus", typeof(string), typeof(AutomationProperties), new PropertyMetadata(string.Empty));
        public static readonly DependencyProperty LabeledByProperty = DependencyProperty.RegisterAttached("LabeledBy", typeof(UIElement), typeof(AutomationProperties), null);

        public static void SetName(DependencyObject element, string value)
        {
            Check(element).SetValue(NameProperty, value);
        }

        public static string GetName(DependencyObject element)
        {
            return (string)Check(element).GetValue(NameProperty);
        }

        public static void SetAutomationId(DependencyObject element, string value)
        {
            Check(element).SetValue(AutomationIdProperty, value);
        }

        public static string GetAutomationId(DependencyObject element)
        {
            return (string)Check(element).GetValue(AutomationIdProperty);
        }

        /// <summary>
        /// HelpText, ItemStatus and LabeledBy have only setters in this stub; Silverlight also has
        /// GetHelpText, GetItemStatus and GetLabeledBy.
        /// </summary>
        public static void SetHelpText(DependencyObject element, string value)
        {
            Check(element).SetValue(HelpTextProperty, value);
        }

        public static void SetItemStatus(DependencyObject element, string value)
        {
            Check(element).SetValue(ItemStatusProperty, value);
        }

        public static void SetLabeledBy(DependencyObject element, UIElement value)
        {
            Check(element).SetValue(LabeledByProperty, value);
        }

        private static DependencyObject Check(DependencyObject element)
        {
            if (element == null)
                throw new ArgumentNullException("element");
            return element;
        }
    }
}

namespace System.Windows.Automation.Peers
{
    /// <summary>
    /// The enum holds only these three members; Silverlight's AutomationControlType has many more,
    /// such as Button and Hyperlink.
    /// </summary>
    public enum AutomationControlType { Custom, ListItem, Pane }

    // What an assistive tool asks of an element; subclasses override the *Core methods.
    public abstract class AutomationPeer : DependencyObject
    {
        protected AutomationPeer()
        {
        }

        /// <summary>
        /// Only GetBoundingRectangle and GetParent are public here; Silverlight also has public
        /// wrappers such as GetName, GetClassName and IsOffscreen over the matching Core methods.
        /// </summary>
        public Rect GetBoundingRectangle()
        {
            return this.GetBoundingRectangleCore();
        }

        public AutomationPeer GetParent()
        {
            return this.GetParentCore();
        }

        protected virtual string GetClassNameCore()
        {
            return string.Empty;
        }

        protected virtual string GetAutomationIdCore()
        {
            return string.Empty;
        }

        protected virtual string GetNameCore()
        {
            return string.Empty;
        }

        protected virtual AutomationControlType GetAutomationControlTypeCore()
        {
            return AutomationControlType.Custom;
        }

        protected virtual bool IsKeyboardFocusableCore()
        {
            return false;
        }

        protected virtual bool IsOffscreenCore()
        {
            return false;
        }

        protected virtual Rect GetBoundingRectangleCore()
        {
            return new Rect(0, 0, 0, 0);
        }

        internal virtual AutomationPeer GetParentCore()
        {
            return null;
        }
    }

    // The peer of an element; its answers come from the element (automation properties, state, place on screen).
    public class FrameworkElementAutomationPeer : AutomationPeer
    {
        private static readonly ConditionalWeakTable<UIElement, AutomationPeer> Peers = new ConditionalWeakTable<UIElement, AutomationPeer>();
        private static readonly MethodInfo CreatePeer = typeof(UIElement).GetMethod("OnCreateAutomationPeer", BindingFlags.Instance | BindingFlags.NonPublic);

        public FrameworkElementAutomationPeer(FrameworkElement owner)
        {
            if (owner == null)
                throw new ArgumentNullException("owner");
            this.Owner = owner;
        }

        public UIElement Owner { get; private set; }

        protected override string GetClassNameCore()
        {
            return this.Owner.GetType().Name;
        }

        protected override string GetAutomationIdCore()
        {
            return AutomationProperties.GetAutomationId(this.Owner);
        }

        protected override string GetNameCore()
        {
            return AutomationProperties.GetName(this.Owner);
        }

        protected override bool IsKeyboardFocusableCore()
        {
            Control control = this.Owner as Control;
            return control != null && control.IsTabStop && control.IsEnabled;
        }

        protected override bool IsOffscreenCore()
        {
            return !this.Owner.IsLive || !Control.IsShown(this.Owner);
        }

        protected override Rect GetBoundingRectangleCore()
        {
            return new Rect(this.Owner.StandInAbsoluteOffset(), this.Owner.RenderSize);
        }

        // The peer of the nearest ancestor that has one.
        internal override AutomationPeer GetParentCore()
        {
            for (UIElement e = this.Owner.StandInParent as UIElement; e != null; e = e.StandInParent as UIElement)
            {
                AutomationPeer peer = Peers.GetValue(e, delegate(UIElement element) { return (AutomationPeer)CreatePeer.Invoke(element, null); });
                if (peer != null)
                    return peer;
            }
            return null;
        }
    }

    public class ListBoxItemAutomationPeer : FrameworkElementAutomationPeer
    {
        public ListBoxItemAutomationPeer(ListBoxItem owner)
            : base(owner)
        {
        }

        protected override AutomationControlType GetAutomationControlTypeCore()
        {
            return AutomationControlType.ListItem;
        }
    }

    // Invoke clicks the link as a user would; a disabled link does nothing.
    public class HyperlinkButtonAutomationPeer : FrameworkElementAutomationPeer, Provider.IInvokeProvider
    {
        /// <summary>
        /// No control-type override is made, so this peer reports Custom; Silverlight reports
        /// Hyperlink for it.
        /// </summary>
        public HyperlinkButtonAutomationPeer(HyperlinkButton owner)
            : base(owner)
        {
        }

        void Provider.IInvokeProvider.Invoke()
        {
            ((HyperlinkButton)this.Owner).OnStandInClick();
        }
    }

    public class ScrollViewerAutomationPeer : FrameworkElementAutomationPeer
    {
        public ScrollViewerAutomationPeer(ScrollViewer owner)
            : base(owner)
        {
        }

        protected override AutomationControlType GetAutomationControlTypeCore()
        {
            return AutomationControlType.Pane;
        }
    }
}

namespace System.Windows.Automation.Provider
{
    public interface IInvokeProvider
    {
        void Invoke();
    }
}
