using System;
using System.Collections.Generic;
using System.Windows;

using Microsoft.Msn.PlatformExtension;
using System.Globalization;
using System.Windows.Controls;

namespace Microsoft.Msn.Toolbar.Common.ToolbarControls
{
    /// <summary>
    /// Opens one flyout window at a time; the open flyout is held in a static field, so every
    /// FlyoutMgr instance shares it.
    /// </summary>
    public class FlyoutMgr
    {
        #region constants
        public const String FlyoutTypeKey = "FlyoutType";

        public const String FlyoutDataKey = "ChannelFlyoutType";
                
        public const string ButtonPositionKey = "ButtonPosition";

        /// <summary>
        /// ButtonClickTimeKey holds the time when the button was clicked so that 
        /// flyouts can calculate how long they have been open
        /// </summary>
        public const String ButtonClickTimeKey = "ButtonClickTime";
        #endregion

        #region members
        /// <summary>
        /// A visible popup window that clips its siblings, with no extended styles.
        /// </summary>
        private const WindowStyle FlyoutStyle = WindowStyle.WS_POPUP | WindowStyle.WS_VISIBLE | WindowStyle.WS_CLIPSIBLINGS;
        private const WindowStyleExtended FlyoutExtStyle = 0;
        /// <summary>
        /// Shared across all instances, so opening from one manager replaces a flyout opened by
        /// another.
        /// </summary>
        private static Flyout flyout = null;
        private Guid componentId;
        #endregion

        public FlyoutMgr(Guid componentId)
        {
            this.componentId = componentId;
        }

        public static void CloseOpenedFlyout()
        {
            Flyout.Close();
        }

        /// <summary>
        /// Clears out a finished or closing flyout so a new one can open; returns false only while
        /// the current flyout is still being created. Any other state closes and disposes the flyout
        /// and returns true.
        /// </summary>
        public static bool FlyoutReadyToOpen()
        {
            bool readyToOpen = true;
            if (flyout != null)
            {
                switch (flyout.CurrentState)
                {
                    case FlyoutState.Disposing:
                    case FlyoutState.Closed:
                        flyout.Dispose();
                        flyout = null;
                        break;
                    case FlyoutState.Closing:
                        // A closing flyout is finished off here rather than disposed, then
                        // dropped.
                        flyout.CloseFlyout();
                        flyout = null;
                        break;
                    case FlyoutState.Creating:
                        // A second open during creation is refused instead of starting a parallel
                        // window.
                        readyToOpen = false;
                        break;
                    default:
                        flyout.CloseFlyout();
                        flyout.Dispose();
                        flyout = null;
                        break;
                }
            }

            return (readyToOpen);
        }

        public static void Dispose()
        {
            if (flyout != null)
            {
                flyout.Dispose();
                flyout = null;
            }
        }

        public void OpenFlyout(string name, Dictionary<string, string> data, Rect rect)
        {
            OpenFlyout(name, data, rect, new Size(0, 0));
        }


        public void OpenFlyout(string name, Dictionary<string, string> data, Rect rect, Size maxSize)
        {
            // Data is written into the caller's dictionary, so the caller sees the added keys
            // afterwards.
            if (FlyoutReadyToOpen()) // Will close already open flyout and will return status
            {
                // Store the time so that flyouts can calculate how long they've been open
                data[ButtonClickTimeKey] = DateTime.Now.ToString("o", CultureInfo.InvariantCulture); // round-trip DateTime format

                Tracing.Instance.LogTrace("TraceInfo", "FlyoutManager", "Opening Flyout: " + name);
                data[FlyoutTypeKey] = name;
                // The new flyout is stored before Create runs, so a second call during creation
                // sees the Creating state.
                flyout = new Flyout(componentId, data);

                // The rect arrives in toolbar-relative coordinates and is shifted by the screen
                // offset; for example X 40 with a screen offset of 300 becomes 340.
                rect.X += Flyout.GetScreenX;
                rect.Y += Flyout.GetScreenY;
                // Initialize flyout settings and then create flyout window
                flyout.Create(rect, maxSize, FlyoutStyle, FlyoutExtStyle);
            }
            else
            {
                Tracing.Instance.LogTrace("TraceInfo", "FlyoutManager", "Flyout not ready: " + name);
            }
        }
    }
}
