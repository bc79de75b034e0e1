namespace Microsoft.Msn.Msntb
{
    using System.Collections.Generic;
    using System.Globalization;
    using System.Windows;
    using Microsoft.Msn.PlatformExtension;
    using Microsoft.Msn.Toolbar.Common.ToolbarControls;

    /// <summary>
    /// A class representing a management class for the single instance of flyout
    /// </summary>
    internal class FlyoutMgr
    {
        /// <summary>
        /// Style for the Flyout Window
        /// </summary>
        private const WindowStyle FlyoutStyle = WindowStyle.Popup | WindowStyle.Visible | WindowStyle.ClipSiblings;

        /// <summary>
        /// Extended Style for the Flyout Window
        /// </summary>
        private const WindowStyleExtended FlyoutExtStyle = 0;

        /// <summary>
        /// Single instance of FlyoutMgr
        /// </summary>
        private static FlyoutMgr instance = new FlyoutMgr();

        /// <summary>
        /// A flyout represents a secondary window
        /// </summary>
        private Flyout flyout;

        /// <summary>
        /// Creates an instance of FlyoutMgr
        /// </summary>
        private FlyoutMgr()
        {
        }

        /// <summary>
        /// Gets the singleton instance of FlyoutMgr
        /// </summary>
        internal static FlyoutMgr Instance
        {
            get
            {
                // The single instance is created on first use of the class and never replaced, so
                // every caller shares the one flyout field.
                return FlyoutMgr.instance;
            }
        }

        /// <summary>
        /// Closes a Flyout
        /// </summary>
        internal static void Close()
        {
            // Close and Dispose clear the field after releasing the flyout, so a second call does
            // nothing and FlyoutReadyToOpen then sees no flyout.
            if (FlyoutMgr.instance.flyout != null)
            {
                FlyoutMgr.instance.flyout.CloseFlyout();
                FlyoutMgr.instance.flyout = null;
            }
        }

        /// <summary>
        /// Disposes the Flyout
        /// </summary>
        internal static void Dispose()
        {
            if (FlyoutMgr.instance.flyout != null)
            {
                FlyoutMgr.instance.flyout.Dispose();
                FlyoutMgr.instance.flyout = null;
            }
        }

        /// <summary>
        /// Closes all child channel flyouts
        /// </summary>
        internal static void CloseOpenedFlyout()
        {
            Flyout.Close();
        }

        /// <summary>
        /// Resize this flyout window
        /// </summary>
        /// <param name="width">New width</param>
        /// <param name="height">New height</param>
        internal static void ResizeOpenedFlyout(int width, int height)
        {
            Flyout.Resize(width, height);
        }

        /// <summary>
        /// Creates, displays and positions the Flyout
        /// </summary>
        /// <param name="name">Name of the flyout, e.g., MSN Package, Jewel </param>
        /// <param name="rect">Absolute screen position of the flyout window</param>
        internal void OpenFlyout(string name, Rect rect)
        {
            // An empty id still becomes the ButtonConfigId entry, so that key is always present in
            // the data sent to the flyout.
            this.OpenFlyout(name, string.Empty, rect, new Size(0.0, 0.0));
        }

        /// <summary>
        /// Creates, displays and positions the Flyout
        /// </summary>
        /// <param name="name">Name of the flyout, e.g., MSN Package, Jewel </param>
        /// <param name="id">Id of the button using flyout</param>
        /// <param name="initialRect">Initial box for the flyout window</param>
        /// <param name="maxSize">Total size of box (can be larger)</param>
        internal void OpenFlyout(string name, string id, Rect initialRect, Size maxSize)
        {
            Dictionary<string, string> data = new Dictionary<string, string>();
            data["ButtonConfigId"] = id;
            this.OpenFlyout(name, data, initialRect, maxSize);
        }

        /// <summary>
        /// Creates, displays and positions the Flyout
        /// </summary>
        /// <param name="name">Name of the flyout, e.g., MSN Package, Jewel </param>
        /// <param name="data">Hash map of data to be sent to flyout channel</param>
        /// <param name="id">Id of the button using flyout (config ID)</param>
        /// <param name="position">Position of the button in the config list</param>
        /// <param name="initialRect">Initial rectangle for the flyout window</param>
        /// <param name="maxSize">Total size of box (can be larger)</param>
        /// <param name="btnClickTime">Time when the button was clicked by the user</param>
        internal void OpenFlyout(string name, Dictionary<string, string> data, string id, int position, Rect initialRect, Size maxSize, System.DateTime btnClickTime)
        {
            // These keys overwrite any same-named entries, and the caller's dictionary is changed
            // in place. The "o" round-trip format keeps the click time to the tick and, for a
            // local time such as DateTime.Now, its offset.
            data["ButtonConfigId"] = id;
            data["ButtonPosition"] = position.ToString(CultureInfo.InvariantCulture);
            data["ButtonClickTime"] = btnClickTime.ToString("o", CultureInfo.InvariantCulture);
            this.OpenFlyout(name, data, initialRect, maxSize);
        }

        /// <summary>
        /// Creates, displays and positions the Flyout
        /// </summary>
        /// <param name="name">Name of the flyout, e.g., MSN Package, Jewel </param>
        /// <param name="data">Hash map of data to be sent to flyout channel</param>
        /// <param name="rect">Position of the flyout window with respect to the parent window</param>
        internal void OpenFlyout(string name, Dictionary<string, string> data, Rect rect)
        {
            this.OpenFlyout(name, data, rect, new Size(0.0, 0.0));
        }

        /// <summary>
        /// Creates, displays and positions the Flyout
        /// </summary>
        /// <param name="name">Name of the flyout, e.g., MSN Package, Jewel </param>
        /// <param name="data">Hash map of data to be sent to flyout channel</param>
        /// <param name="rect">Position of the flyout window with respect to the parent window</param>
        /// <param name="maxSize">Total size of box (can be larger)</param>
        internal void OpenFlyout(string name, Dictionary<string, string> data, Rect rect, Size maxSize)
        {
            // FlyoutReadyToOpen is not a pure check: it also disposes or closes a failed, disposed,
            // closing or open flyout and clears the field. A false result means a flyout is still
            // initializing, and this request is dropped without telling the caller.
            if (!this.FlyoutReadyToOpen())
            {
                // An existing flyout is popped up and can't change to another flyout
                Tracing.Instance.LogTrace("TraceInfo", "Obsidian", "Flyout not ready: " + name);
                return;
            }

            Tracing.Instance.LogTrace("TraceInfo", "Obsidian", "Opening Flyout: " + name);

            // create a new flyout
            data["FlyoutType"] = name;
            // The same data dictionary, now also holding FlyoutType, is handed to the new Flyout.
            this.flyout = new Flyout(App.PanelComponentId, data);

            // Rect is a value type, so shifting it changes only this copy. The offsets turn a
            // parent-relative rectangle into screen coordinates: X 100 with GetScreenX 400 gives
            // 500.
            rect.X += Flyout.GetScreenX;
            rect.Y += Flyout.GetScreenY;
            this.flyout.Create(rect, maxSize, FlyoutStyle, FlyoutExtStyle);
        }

        /// <summary>
        /// Sets the position of the Flyout
        /// </summary>
        /// <param name="rect">Position of the flyout window with respect to the parent window</param>
        internal void SetFlyoutPos(Rect rect)
        {
            // With no flyout open the call is ignored rather than creating one.
            if (this.flyout == null)
            {
                return;
            }

            // Same parent-to-screen shift as in OpenFlyout, applied to a copy of rect.
            rect.X += Flyout.GetScreenX;
            rect.Y += Flyout.GetScreenY;
            this.flyout.SetWindowPos(rect);
        }

        /// <summary>
        /// Determines if we can open a flyout at this time
        /// </summary>
        /// <returns>Whether the FlyoutMgr is ready to open a Flyout</returns>
        internal bool FlyoutReadyToOpen()
        {
            // Opening is refused only while the current flyout is initializing; any other
            // flyout is released, and an open one is closed first.
            bool flyoutReady = true;

            // The flyout is currently open.
            if (this.flyout != null)
            {
                // Failed, Disposed and Closing flyouts are released and forgotten, and an open one
                // is closed, so a new one can replace them. Only Initializing blocks, which stops a
                // second click from starting another flyout while the first is being created.
                switch (this.flyout.CurrentState)
                {
                    case FlyoutState.Failed:
                    case FlyoutState.Disposed:

                        // Dispose of the old flyout and create a new one.
                        this.flyout.Dispose();
                        this.flyout = null;
                        break;
                    case FlyoutState.Closing:

                        // Close the old flyout and create a new one.
                        this.flyout.CloseFlyout();
                        this.flyout = null;
                        break;
                    case FlyoutState.Initializing:

                        // Don't open another flyout if we're already opening one
                        flyoutReady = false;
                        break;
                    default:

                        // Close the open flyout before another one replaces it.
                        this.flyout.CloseFlyout();
                        this.flyout.Dispose();
                        this.flyout = null;
                        break;
                }
            }

            return flyoutReady;
        }
    }
}
