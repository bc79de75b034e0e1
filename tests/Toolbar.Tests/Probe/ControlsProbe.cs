// Test helper: uses the control libraries (FlyoutControl, ToolbarControls) inside the toolbar instance of the probe
// host, on its UI thread; elements a test clicks or selects are shown in the instance's root visual.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Windows;
using System.Windows.Browser;
using System.Windows.Controls;
using System.Windows.Hosting;
using System.Windows.Media;
using Microsoft.Msn.PlatformExtension;
using Microsoft.Msn.Toolbar.Common.FlyoutControl;
using Microsoft.Msn.Toolbar.Common.ToolbarControls;

namespace Toolbar.Tests
{
    public static class ControlsProbe
    {
        /// <summary>
        /// Handlers from the methods below append to this list; it is shared by every probe call
        /// and is emptied only by TakeEvents.
        /// </summary>
        private static readonly List<string> Events = new List<string>();
        /// <summary>
        /// Holds the element last added by Show, so that the next Show or Clear can remove it from
        /// the root visual.
        /// </summary>
        private static UIElement shown;

        /// <summary>What the controls' handlers saw since the last call.</summary>
        public static string TakeEvents() => OnUi(() =>
        {
            // Events are joined in the order the handlers fired, then cleared so the next call
            // reports only newer ones.
            string text = string.Join(";", Events);
            Events.Clear();
            return text;
        });

        public static string FitText() => OnUi(() =>
        {
            TextBlock line = new TextBlock { FontSize = 10, Text = "Hello wonderful world" };
            // Returns whether the text had to be shortened to fit 60 pixels; the text in the
            // TextBlock itself is changed.
            bool cut = FlyoutControlUtilities.SetTextToWidth(line, 60);
            TextBlock fits = new TextBlock { FontSize = 10, Text = "Short" };
            bool notCut = FlyoutControlUtilities.SetTextToWidth(fits, 60);
            // The fixed Width of 50 with wrapping makes the text span several rows, so limiting it
            // to 2 rows is exercised.
            TextBlock rows = new TextBlock { FontSize = 10, Width = 50, TextWrapping = TextWrapping.Wrap, Text = "aaaa bbbb cccc dddd eeee ffff gggg" };
            bool rowsCut = FlyoutControlUtilities.AddEllipsisMaxRows(rows, 2);

            TruncatedTextBlock truncated = new TruncatedTextBlock { UseEllipsis = true, ShowTooltip = true, FontSize = 10 };
            // The block is placed in a 60-pixel grid before its text is set, so the truncation is
            // worked out against a real width.
            Show(new Grid { Width = 60, Children = { truncated } });
            truncated.Text = "Hello wonderful world";
            truncated.UpdateLayout();
            // Single() fails unless the truncated block has exactly one TextBlock in its visual
            // tree; the tooltip is read from that inner block.
            ToolTip tip = (ToolTip)Descendants(truncated).OfType<TextBlock>().Single().GetValue(ToolTipService.ToolTipProperty);
            // Results come back in a fixed order: each cut text with its flag, the row-limited
            // text, its flag and height, then the truncated block's text and its tooltip.
            return string.Join("|", line.Text, cut, fits.Text, notCut, rows.Text, rowsCut, rows.ActualHeight, truncated.DisplayedText, tip.Content, tip.Visibility);
        });

        /// <summary>Flows text and a link over three lines of 100 pixels; the visible link is named flowLinkMore.</summary>
        public static string FlowText() => OnUi(() =>
        {
            FontFamily font = new FontFamily("Georgia");
            FlowText first = new FlowText { Text = "aaaa bbbb cccc" };
            FlowLink link = new FlowLink { Text = "read more", NavigationUri = new Uri("http://news.example/more") };
            // Georgia is set only on the link and the last text, not the first, so the "G" marks
            // below show which pieces kept their font after flowing.
            link.DisplayLink.FontFamily = font;
            link.DisplayLink.Click += (sender, e) => Events.Add("link clicked");
            FlowText last = new FlowText { Text = "dddd eeee ffff gggg" };
            last.DisplayText.FontFamily = font;
            TextFlowPanel panel = new TextFlowPanel { MaxLines = 3 };
            Show(new Grid { Width = 100, Children = { panel } });
            // Items are set after the panel is already shown in a 100-pixel grid, so they are laid
            // out at that width with at most 3 lines.
            panel.ContentItems = new List<IFlowItem> { first, link, last };
            panel.UpdateLayout();

            // Assumes the panel's first visual child is a StackPanel whose children are one
            // StackPanel per line; any other shape throws on these casts.
            StackPanel root = (StackPanel)VisualTreeHelper.GetChild(panel, 0);
            List<string> lines = new List<string>();
            foreach (StackPanel line in root.Children)
            {
                // Each line becomes its pieces joined by "+": texts in quotes, links in brackets,
                // each followed by "G" when it carries Georgia.
                lines.Add(string.Join("+", line.Children.Select(c => c is TextBlock
                    ? "'" + ((TextBlock)c).Text + "'" + (((TextBlock)c).FontFamily == font ? "G" : string.Empty)
                    : "[" + ((HyperlinkButton)c).Content + "]" + (((HyperlinkButton)c).FontFamily == font ? "G" : string.Empty))));
            }
            // Exactly one link piece must have non-empty content; it gets a fixed name so that it
            // can be found by that name and clicked.
            HyperlinkButton shownLink = Descendants(panel).OfType<HyperlinkButton>().Single(h => !string.IsNullOrEmpty((string)h.Content));
            shownLink.Name = "flowLinkMore";
            return string.Join(" | ", lines);
        });

        /// <summary>Five 40-pixel buttons and a 20-pixel overflow button in a horizontal holster of the given width.</summary>
        public static string Holster(double width) => OnUi(() =>
        {
            // Five 40-pixel buttons need 200 pixels, plus 20 for the overflow button.
            Holster holster = new Holster { Orientation = Orientation.Horizontal, Height = 20 };
            Button overflow = new Button { Width = 20, Height = 20 };
            holster.Overflow = overflow;
            for (int i = 0; i < 5; i++)
            {
                holster.Children.Add(new Button { Width = 40, Height = 20, Content = "b" + i });
            }
            Show(new Grid { Width = width, Children = { holster } });
            holster.UpdateLayout();
            // Lists each button that is neither the overflow button nor moved to overflow, with
            // its X offset inside the holster.
            string placed = string.Join(",", holster.Children.OfType<Button>().Where(b => b != overflow && !holster.OverflowChildren.Contains(b))
                .Select(b => b.Content + "@" + b.TransformToVisual(holster).Transform(new Point(0, 0)).X));
            // Reports "hidden" when the overflow button itself is among the overflow children,
            // else its X offset.
            string overflowAt = holster.OverflowChildren.Contains(overflow) ? " hidden" : "@" + overflow.TransformToVisual(holster).Transform(new Point(0, 0)).X;
            // The result reads placed buttons | visible count | overflowed buttons | overflow
            // button position.
            return placed + "|" + holster.VisibleChildrenCount + "|" + string.Join(",", holster.OverflowChildren.Where(b => b != overflow).Select(b => ((Button)b).Content)) + "|overflow" + overflowAt;
        });

        /// <summary>Vertical tabs with three items; the list box is verticalTabsListBox.</summary>
        public static string ShowTabs() => OnUi(() =>
        {
            VerticalTabs tabs = new VerticalTabs();
            foreach (string title in new[] { "News", "Sports", "Weather" })
            {
                // Only Sports has a new-items count (3), so the other two show the zero case.
                tabs.VerticalTabsListBox.Items.Add(new VerticalTabsItem { Title = title, NewItemsNumber = title == "Sports" ? 3 : 0 });
            }
            // Each selection is logged with the selected item's title and index, to be read
            // through TakeEvents.
            tabs.VerticalTabsListBox.SelectionChanged += (sender, e) =>
                Events.Add("selected " + ((VerticalTabsItem)tabs.VerticalTabsListBox.SelectedItem).Title + " " + tabs.VerticalTabsListBox.SelectedIndex);
            Show(tabs);
            return "shown";
        });

        /// <summary>A dialog whose OK and Cancel buttons report the choice; the colour id is set before it is built.</summary>
        public static string ShowDialog(string colorId) => OnUi(() =>
        {
            // The colour id is in effect only while the dialog is constructed and is reset to null
            // right after, so no later control picks it up.
            PlatformApplicationBase.Current.SetApplicationColorId(colorId);
            DialogObject dialog = new DialogObject();
            PlatformApplicationBase.Current.SetApplicationColorId(null);
            dialog.DialogText.Text = "Proceed?";
            dialog.DialogOKButton.Click += (sender, e) => Events.Add("OK");
            dialog.DialogCancelButton.Click += (sender, e) => Events.Add("Cancel");
            Show(dialog);
            // The casts assume the dialog's resources hold these brush types under these keys; a
            // missing key or other type throws.
            RadialGradientBrush background = (RadialGradientBrush)dialog.Resources["DialogObject_BackgroundColor"];
            SolidColorBrush foreground = (SolidColorBrush)dialog.Resources["DialogObject_ColorForeground"];
            return string.Join(",", background.GradientStops.Select(s => s.Color.ToString())) + "|" + foreground.Color;
        });

        /// <summary>
        /// For each render state: the flyout the managers hold answers it; reports whether a next open is let through,
        /// whether the flyout is kept, and what the native flyout was asked to do. In the Rendering state an open is tried.
        /// </summary>
        public static string FlyoutStates(params int[] states) => OnUi(() =>
        {
            // Reflection reaches the manager's private static flyout field and a flyout's private
            // native object; renaming either field breaks this probe.
            FieldInfo held = typeof(FlyoutMgr).GetField("flyout", BindingFlags.NonPublic | BindingFlags.Static);
            FieldInfo native = typeof(Flyout).GetField("nativeFlyoutObj", BindingFlags.NonPublic | BindingFlags.Instance);
            FlyoutMgr manager = new FlyoutMgr(Microsoft.Toolbar.Chameleon.App.AddComponent("Blinky"));
            List<string> result = new List<string>();
            foreach (int state in states)
            {
                Flyout flyout = new Flyout(Microsoft.Toolbar.Chameleon.App.AddComponent("Blinky"), new Dictionary<string, string>());
                // The fake native object answers every call with the state under test as a double,
                // and records the name of any call other than GetRenderState.
                native.SetValue(flyout, (ScriptObject)PluginInstance.CreateScriptObject((name, args) =>
                {
                    if (name != "GetRenderState")
                    {
                        result.Add(name);
                    }
                    return (double)state;
                }));
                // The flyout is put straight into the manager's static field, as if the managers
                // held it already.
                held.SetValue(null, flyout);
                // Appends e.g. "2:ready kept": the state, whether another open is allowed, and
                // whether the held flyout is still the one put in.
                result.Add(state + ":" + (FlyoutMgr.FlyoutReadyToOpen() ? "ready" : "refused") + (held.GetValue(null) == flyout ? " kept" : " dropped"));
                if (state == (int)FlyoutState.Rendering)
                {
                    // Only in the Rendering state is an open tried; "refused" means the held
                    // flyout was not replaced.
                    manager.OpenFlyout("Blinky", new Dictionary<string, string>(), new Rect(40, 0, 580, 290));
                    result.Add("open " + (held.GetValue(null) == flyout ? "refused" : "done"));
                }
            }
            // The static field is reset so that the fake flyout does not stay with the manager
            // after this call.
            held.SetValue(null, null);
            return string.Join(",", result);
        });

        public static void Clear() => OnUi(() =>
        {
            // Show(null) removes the last shown element and adds none; the 0 only gives OnUi a
            // value to return.
            Show(null);
            return 0;
        });

        /// <summary>Shows one element in the instance's root visual, in place of the last one shown.</summary>
        private static void Show(UIElement element)
        {
            PlatformApplicationRootVisual root = (PlatformApplicationRootVisual)Application.Current.RootVisual;
            if (shown != null)
            {
                // Only one element is kept shown, so the previous one is taken out first.
                root.RemoveChild(shown);
            }
            shown = element;
            if (element != null)
            {
                root.AddChild(element);
                // Laying out at once lets callers measure or search the element right after Show.
                element.UpdateLayout();
            }
        }

        /// <summary>
        /// Walks the whole visual tree depth-first, yielding each parent before its children.
        /// </summary>
        private static IEnumerable<DependencyObject> Descendants(DependencyObject parent)
        {
            for (int i = 0; i < VisualTreeHelper.GetChildrenCount(parent); i++)
            {
                DependencyObject child = VisualTreeHelper.GetChild(parent, i);
                yield return child;
                foreach (DependencyObject d in Descendants(child))
                {
                    yield return d;
                }
            }
        }

        private static T OnUi<T>(Func<T> func)
        {
            T result = default(T);
            // The delegate is handed to PluginInstance.Run and its value is passed back through
            // the captured variable; result stays default if the delegate has not run by the time
            // Run returns.
            PluginInstance.Run(() => result = func());
            return result;
        }
    }
}
