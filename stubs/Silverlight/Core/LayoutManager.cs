// Plain stand-in for the Silverlight runtime: the layout pass and the Loaded/SizeChanged/LayoutUpdated events.
using System.Collections.Generic;
using System.Windows.Threading;

namespace System.Windows
{
    internal static class LayoutManager
    {
        private static readonly List<UIElement> Roots = new List<UIElement>();
        private static readonly List<UIElement> PendingLoaded = new List<UIElement>();
        private static readonly List<KeyValuePair<UIElement, Size>> PendingSizeChanged = new List<KeyValuePair<UIElement, Size>>();
        private static bool passQueued;
        private static bool inPass;
        private static bool raising;
        private static bool dirty;

        // The plug-in's width when the host gives one: the root is laid out that wide, else at its own size.
        internal static double RootWidth = double.PositiveInfinity;

        // Makes element a layout root (the RootVisual): its tree becomes live and gets Loaded and layout.
        internal static void SetRoot(UIElement old, UIElement root)
        {
            if (old != null && Roots.Remove(old))
                MarkDead(old);
            if (root != null && !Roots.Contains(root))
            {
                Roots.Add(root);
                MarkLive(root);
            }
            Invalidate();
        }

        internal static void MarkLive(UIElement element)
        {
            if (element.IsLive)
                return;
            element.IsLive = true;
            PendingLoaded.Add(element);
            foreach (UIElement child in Snapshot(element))
                MarkLive(child);
            Invalidate();
        }

        internal static void MarkDead(UIElement element)
        {
            if (!element.IsLive)
                return;
            element.IsLive = false;
            PendingLoaded.Remove(element);
            foreach (UIElement child in Snapshot(element))
                MarkDead(child);
            Invalidate();
        }

        internal static void SizeChanged(UIElement element, Size old)
        {
            PendingSizeChanged.Add(new KeyValuePair<UIElement, Size>(element, old));
            if (!inPass)
                Invalidate();
        }

        // Queues one layout pass (and the pending events) on the UI thread.
        internal static void Invalidate()
        {
            dirty = true;
            if (passQueued || inPass || raising)
                return;
            passQueued = true;
            Dispatcher.Main.BeginInvoke(new Action(RunPass));
        }

        internal static void UpdateLayout(UIElement element)
        {
            UIElement top = element;
            while (top.StandInParent is UIElement)
                top = (UIElement)top.StandInParent;
            if (Roots.Contains(top))
            {
                Layout();
            }
            else
            {
                top.Measure(new Size(double.PositiveInfinity, double.PositiveInfinity));
                top.Arrange(new Rect(top.StandInOffset, top.DesiredSize));
            }
        }

        // Lays out and raises the events until handlers stop changing the tree (at most ten rounds).
        private static void RunPass()
        {
            passQueued = false;
            // If handlers keep changing the tree, this stops quietly after ten rounds, whereas
            // Silverlight raises a layout-cycle error.
            for (int round = 0; round < 10; round++)
            {
                Layout();
                dirty = false;
                RaiseEvents();
                if (!dirty)
                    break;
            }
        }

        private static void Layout()
        {
            bool wasInPass = inPass;
            inPass = true;
            try
            {
                foreach (UIElement root in Roots.ToArray())
                {
                    // The root gets unbounded height and keeps its desired height, and also its
                    // desired width when RootWidth is infinite; Silverlight sizes the root visual
                    // to the plug-in's area.
                    root.Measure(new Size(RootWidth, double.PositiveInfinity));
                    root.Arrange(new Rect(0, 0, double.IsInfinity(RootWidth) ? root.DesiredSize.Width : RootWidth, root.DesiredSize.Height));
                }
            }
            finally
            {
                inPass = wasInPass;
            }
        }

        private static void RaiseEvents()
        {
            raising = true;
            try
            {
                while (PendingSizeChanged.Count > 0 || PendingLoaded.Count > 0)
                {
                    List<KeyValuePair<UIElement, Size>> sizes = new List<KeyValuePair<UIElement, Size>>(PendingSizeChanged);
                    PendingSizeChanged.Clear();
                    foreach (KeyValuePair<UIElement, Size> pair in sizes)
                    {
                        FrameworkElement fe = pair.Key as FrameworkElement;
                        if (fe != null)
                            Guard(delegate { fe.RaiseSizeChanged(pair.Value, fe.RenderSize); });
                    }
                    List<UIElement> loaded = new List<UIElement>(PendingLoaded);
                    PendingLoaded.Clear();
                    foreach (UIElement element in loaded)
                    {
                        FrameworkElement fe = element as FrameworkElement;
                        if (fe != null && fe.IsLive)
                            Guard(fe.RaiseLoaded);
                    }
                }
                List<FrameworkElement> all = new List<FrameworkElement>();
                foreach (UIElement root in Roots.ToArray())
                    Collect(root, all);
                foreach (FrameworkElement fe in all)
                    Guard(delegate { fe.RaiseLayoutUpdated(); });
            }
            finally
            {
                raising = false;
            }
        }

        private static void Collect(UIElement element, List<FrameworkElement> all)
        {
            FrameworkElement fe = element as FrameworkElement;
            if (fe != null)
                all.Add(fe);
            foreach (UIElement child in Snapshot(element))
                Collect(child, all);
        }

        private static List<UIElement> Snapshot(UIElement element)
        {
            return new List<UIElement>(element.StandInChildren);
        }

        private static void Guard(Action action)
        {
            try
            {
                action();
            }
            catch (Exception e)
            {
                Application.ReportUnhandled(e);
            }
        }
    }
}
