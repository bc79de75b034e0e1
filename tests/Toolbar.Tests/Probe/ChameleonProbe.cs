// Test helper: runs inside an instance of the real shell (Chameleon) the host started: reads what the user sees of the
// theme (the shell's brushes, the cover's theme image), and plays a component with one toolbar panel, which the shell
// tests list in the component manifest (Assembly="Toolbar.Tests").
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Hosting;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using Microsoft.Msn.PlatformExtension;

[assembly: ComponentEntryPoint("Toolbar.Tests.PanelProbeComponent")]

namespace Toolbar.Tests
{
    public static class ChameleonProbe
    {
        /// <summary>A theme brush of the shell: "#AARRGGBB" or its stops "#AARRGGBB offset, ...".</summary>
        public static string Brush(string key) => OnUi(() =>
        {
            object brush = PlatformApplicationCore.Rsrc[key];
            SolidColorBrush solid = brush as SolidColorBrush;
            GradientBrush gradient = brush as GradientBrush;
            return solid != null ? solid.Color.ToString() : string.Join(", ", gradient.GradientStops.Select(s => s.Color + " " + s.Offset));
        });

        /// <summary>The image file the cover's left back theme image shows, or "none".</summary>
        public static string ThemeImage() => OnUi(() =>
        {
            Image image = (Image)Find(Application.Current.RootVisual, "THEMEImageLeftBack");
            BitmapImage source = image.Source as BitmapImage;
            return source == null ? "none" : source.UriSource.OriginalString;
        });

        private static FrameworkElement Find(DependencyObject parent, string name)
        {
            for (int i = 0; i < VisualTreeHelper.GetChildrenCount(parent); i++)
            {
                DependencyObject child = VisualTreeHelper.GetChild(parent, i);
                FrameworkElement found = (child as FrameworkElement)?.Name == name ? (FrameworkElement)child : Find(child, name);
                if (found != null)
                {
                    return found;
                }
            }

            return null;
        }

        private static T OnUi<T>(Func<T> func)
        {
            T result = default(T);
            PluginInstance.Run(() => result = func());
            return result;
        }
    }

    /// <summary>A component with one toolbar panel showing "panel n", n counting the components made in the instance.</summary>
    public class PanelProbeComponent : PlatformComponentBase
    {
        private static int made;
        private readonly int number = ++made;

        public override List<string> ResourceKeyList => new List<string>();

        public override void CreateTask(Guid componentId)
        {
        }

        public override void DestroyTask()
        {
        }

        public override FrameworkElement CreateControl(ControlType type, Dictionary<string, string> data, Guid componentId, int id) =>
            type == ControlType.ApplicationControl ? new TextBlock { Text = "panel " + number } : null;

        public override void DestroyControls()
        {
        }
    }
}
