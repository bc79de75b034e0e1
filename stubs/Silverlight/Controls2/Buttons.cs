// Plain stand-in for the Silverlight runtime: buttons (click on press and release, toggle, radio groups, links).
using System.Collections.Generic;
using System.Windows.Controls.Primitives;
using System.Windows.Input;

namespace System.Windows.Controls.Primitives
{
    // A press then a release on the button raises Click; both mouse events are marked handled.
    public abstract class ButtonBase : ContentControl
    {
        private bool pressed;

        protected ButtonBase()
        {
        }

        public event RoutedEventHandler Click;

        protected virtual void OnClick()
        {
            if (this.Click != null)
            {
                RoutedEventArgs e = new RoutedEventArgs();
                e.OriginalSource = this;
                this.Click(this, e);
            }
        }

        protected override void OnMouseLeftButtonDown(MouseButtonEventArgs e)
        {
            base.OnMouseLeftButtonDown(e);
            if (e.Handled)
                return;
            e.Handled = true;
            this.pressed = this.IsEnabled;
        }

        protected override void OnMouseLeftButtonUp(MouseButtonEventArgs e)
        {
            base.OnMouseLeftButtonUp(e);
            if (e.Handled)
                return;
            e.Handled = true;
            // The release raises Click wherever the pointer is by then, and the press takes no
            // mouse capture. Silverlight's button captures the mouse and raises Click only if the
            // release happens over the button.
            if (this.pressed)
            {
                this.pressed = false;
                this.OnClick();
            }
        }

        // A user click: a disabled button does nothing.
        internal override void OnStandInClick()
        {
            if (this.IsEnabled)
                this.OnClick();
        }
    }

    public class ToggleButton : ButtonBase
    {
        public static readonly DependencyProperty IsCheckedProperty = DependencyProperty.Register("IsChecked", typeof(bool?), typeof(ToggleButton), new PropertyMetadata(new PropertyChangedCallback(OnIsCheckedChanged)) { DefaultValue = false });

        public ToggleButton()
        {
        }

        public event RoutedEventHandler Checked;
        public event RoutedEventHandler Unchecked;

        public bool? IsChecked
        {
            get { return (bool?)this.GetValue(IsCheckedProperty); }
            set { this.SetValue(IsCheckedProperty, value); }
        }

        protected override void OnClick()
        {
            this.OnToggle();
            base.OnClick();
        }

        protected virtual void OnToggle()
        {
            this.IsChecked = this.IsChecked != true;
        }

        internal virtual void OnStandInChecked()
        {
        }

        private static void OnIsCheckedChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            ToggleButton button = (ToggleButton)d;
            RoutedEventArgs args = new RoutedEventArgs();
            args.OriginalSource = button;
            bool? value = (bool?)e.NewValue;
            if (value == true)
            {
                button.OnStandInChecked();
                if (button.Checked != null)
                    button.Checked(button, args);
            }
            else if (value == false && button.Unchecked != null)
            {
                button.Unchecked(button, args);
            }
        }
    }
}

namespace System.Windows.Controls
{
    public class Button : ButtonBase
    {
        public Button()
        {
        }
    }

    public class HyperlinkButton : ButtonBase
    {
        public HyperlinkButton()
        {
        }

        /// <summary>
        /// NavigateUri and TargetName are only stored. A click raises Click but navigates nowhere,
        /// unlike Silverlight's HyperlinkButton, which navigates to NavigateUri when clicked.
        /// </summary>
        public Uri NavigateUri { get; set; }
        public string TargetName { get; set; }
    }

    public class CheckBox : ToggleButton
    {
        public CheckBox()
        {
        }
    }

    // Checking a radio button unchecks the others of its group: the same GroupName under the same root element,
    // or, without a GroupName, the other unnamed ones of the same parent.
    public class RadioButton : ToggleButton
    {
        public RadioButton()
        {
        }

        public string GroupName { get; set; }

        protected override void OnToggle()
        {
            this.IsChecked = true;
        }

        internal override void OnStandInChecked()
        {
            List<RadioButton> group = new List<RadioButton>();
            if (string.IsNullOrEmpty(this.GroupName))
            {
                UIElement parent = this.StandInParent as UIElement;
                if (parent != null)
                    foreach (UIElement sibling in parent.StandInChildren)
                        if (sibling is RadioButton && string.IsNullOrEmpty(((RadioButton)sibling).GroupName))
                            group.Add((RadioButton)sibling);
            }
            else
            {
                UIElement root = this;
                while (root.StandInParent is UIElement)
                    root = (UIElement)root.StandInParent;
                Collect(root, this.GroupName, group);
            }
            foreach (RadioButton other in group)
                if (other != this && other.IsChecked == true)
                    other.IsChecked = false;
        }

        private static void Collect(UIElement element, string groupName, List<RadioButton> group)
        {
            RadioButton radio = element as RadioButton;
            if (radio != null && radio.GroupName == groupName)
                group.Add(radio);
            foreach (UIElement child in element.StandInChildren)
                Collect(child, groupName, group);
        }
    }
}
