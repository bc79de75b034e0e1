// Test helper: runs inside the toolbar instance of the real program, where the main component (ObsidianApp) is loaded,
// and calls its classes: the button order and overflow rules, the AutoFill field mapping.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Hosting;
using Microsoft.Msn.Msntb;
using Microsoft.Msn.Msntb.AutoFill;
using Microsoft.Msn.Msntb.Config;
using Microsoft.Msn.Toolbar.Common.ToolbarControls;

namespace Toolbar.Tests
{
    public static class ObsidianProbe
    {
        /// <summary>The enabled buttons in the order the toolbar shows them (internal rules of the panel).</summary>
        public static string EnabledButtonOrder() => OnUi(() =>
        {
            Type dragDrop = typeof(TlbDragDrop);
            object buttons = dragDrop.GetMethod("GetEnabledButtons", BindingFlags.NonPublic | BindingFlags.Static).Invoke(null, null);
            dragDrop.GetMethod("SortEnabledButtons", BindingFlags.NonPublic | BindingFlags.Static).Invoke(null, new[] { buttons });
            return string.Join(",", ((IEnumerable<PaneButtonStandard>)buttons).Select(Id));
        });

        /// <summary>The tooltip of the toolbar's button of that id.</summary>
        public static string Tooltip(string id) => OnUi(() =>
        {
            List<PaneButtonStandard> buttons = (List<PaneButtonStandard>)typeof(Page).GetProperty("AllButtons", BindingFlags.NonPublic | BindingFlags.Static).GetValue(null);
            PaneButtonStandard button = buttons.First(b => Id(b) == id);
            return (string)typeof(PaneButtonStandard).GetProperty("Tooltip", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(button);
        });

        /// <summary>Stores a ButtonOverride list (Order or Disabled) as the user's choice.</summary>
        public static void Store(string name, string[] ids)
        {
            Storage storage = (Storage)typeof(App).GetProperty("Storage", BindingFlags.NonPublic | BindingFlags.Static).GetValue(null);
            PluginInstance.Run(() => storage.SetMultiStringValue("ButtonOverride", name, ids.ToList(), true));
        }

        /// <summary>How many of count buttons width wide a panel width wide moves under its More button.</summary>
        public static int Overflowing(double width, int count, double buttonWidth) => OnUi(() =>
        {
            ChannelButtonHolster panel = new ChannelButtonHolster { Orientation = Orientation.Horizontal, Overflow = new Border { Width = 24, Height = 36 } };
            for (int i = 0; i < count; i++)
            {
                panel.Children.Add(new Border { Width = buttonWidth, Height = 36 });
            }
            panel.Measure(new Size(width, 36));
            panel.Arrange(new Rect(0, 0, width, 36));
            // With nothing to move the panel lists its More button there.
            return panel.OverflowChildren.Count(c => c != panel.Overflow);
        });


        /// <summary>The AutoFill XML for the form fields given, from a new profile holding the values given (name, value, ...).</summary>
        public static string AutoFillXml(string formFields, string[] profile) => OnUi(() =>
        {
            ProfileManager profiles = new ProfileManager();
            string name = profiles.NewProfile();
            for (int i = 0; i < profile.Length; i += 2)
            {
                profiles.SetValue(name, profile[i], profile[i + 1]);
            }
            profiles.SaveProfile(name);
            FormFields fields = new FormFields();
            FormFields.ParseFormData(formFields, fields);
            return FormFields.ConstructAutoFillXml(fields);
        });

        private static string Id(PaneButtonStandard button) =>
            ((ButtonConfigBase)typeof(PaneButtonStandard).GetProperty("ButtonConfig", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(button)).Id;

        private static T OnUi<T>(Func<T> func)
        {
            T result = default(T);
            PluginInstance.Run(() => result = func());
            return result;
        }
    }
}
