namespace Microsoft.Msn.PlatformExtension
{
    using System;
    using System.Collections.Generic;
    using System.Windows.Browser;
    using System.Windows.Input;

    /// <summary>
    /// Events and settings of the native window that hosts this Silverlight control. The single
    /// instance is registered as the scriptable object "WindowEvents" when it is first used, and
    /// the native side calls its ScriptableMember methods when the window is deactivated, the
    /// mouse wheel turns or a registered hot key is pressed.
    /// </summary>
    [ScriptableType]
    public class WindowEvents
    {
        private const string ScriptableObjectName = "WindowEvents";

        private static readonly object lockObject = new object();
        private static WindowEvents instance;
        private static bool closeOnDeactivate = true;
        private static Dictionary<double, EventHandler<HotKeyEventArgs>> hotKeyHandlers = new Dictionary<double, EventHandler<HotKeyEventArgs>>();

        private WindowDeactivatedHandler windowDeactivated;
        private MouseWheelHandler mouseWheel;

        private WindowEvents()
        {
        }

        /// <summary>
        /// Handles the deactivation of the window.
        /// </summary>
        public delegate void WindowDeactivatedHandler(object sender, EventArgs e);

        /// <summary>
        /// Handles a turn of the mouse wheel over the window.
        /// </summary>
        public delegate void MouseWheelHandler(object source, MouseWheelEventArgs e);

        /// <summary>
        /// Raised when the window loses activation.
        /// </summary>
        public event WindowDeactivatedHandler WindowDeactivated
        {
            add { lock (lockObject) { this.windowDeactivated += value; } }
            remove { lock (lockObject) { this.windowDeactivated -= value; } }
        }

        /// <summary>
        /// Raised when the mouse wheel turns over the window.
        /// </summary>
        public event MouseWheelHandler MouseWheel
        {
            add { lock (lockObject) { this.mouseWheel += value; } }
            remove { lock (lockObject) { this.mouseWheel -= value; } }
        }

        /// <summary>
        /// Gets the single instance, registering it with the native side on first use.
        /// </summary>
        public static WindowEvents Instance
        {
            get
            {
                lock (lockObject)
                {
                    if (instance == null)
                    {
                        instance = new WindowEvents();
                        HtmlPage.RegisterScriptableObject(ScriptableObjectName, instance);
                    }

                    return instance;
                }
            }
        }

        /// <summary>
        /// Gets or sets a value indicating whether the native window closes itself when it loses
        /// activation.
        /// </summary>
        public static bool CloseOnDeactivate
        {
            get
            {
                return closeOnDeactivate;
            }

            set
            {
                closeOnDeactivate = value;
                ScriptObject nativeApp = NativeWindow;
                if (nativeApp != null)
                {
                    nativeApp.Invoke("SetCloseOnDeactivate", value);
                }
            }
        }

        /// <summary>
        /// Gets the native app object of the window, or null before the platform is loaded.
        /// </summary>
        private static ScriptObject NativeWindow
        {
            get
            {
                if (PlatformApplicationBase.Current == null || PlatformApplicationBase.NativeHost == null)
                {
                    return null;
                }

                return PlatformApplicationBase.NativeApp;
            }
        }

        /// <summary>
        /// Shows the native tooltip with the given text.
        /// </summary>
        /// <param name="text">tooltip text</param>
        public static void SetToolTipText(string text)
        {
            ScriptObject nativeApp = NativeWindow;
            if (nativeApp != null)
            {
                nativeApp.Invoke("SetToolTipText", text);
            }
        }

        /// <summary>
        /// Hides the native tooltip.
        /// </summary>
        public static void ClearToolTip()
        {
            ScriptObject nativeApp = NativeWindow;
            if (nativeApp != null)
            {
                nativeApp.Invoke("ClearToolTip");
            }
        }

        /// <summary>
        /// Registers a system-wide hot key with the native window.
        /// </summary>
        /// <param name="modifiers">modifier keys of the hot key</param>
        /// <param name="keyCode">virtual key code of the hot key</param>
        /// <param name="handler">called when the hot key is pressed</param>
        /// <returns>the identifier of the hot key, also passed to the handler</returns>
        public static double RegisterHotKey(ModifierKeys modifiers, int keyCode, EventHandler<HotKeyEventArgs> handler)
        {
            // The instance must be registered for the native side to report the key.
            WindowEvents events = Instance;
            double identifier = (double)NativeWindow.Invoke("RegisterHotKey", (int)modifiers, keyCode);
            lock (lockObject)
            {
                hotKeyHandlers[identifier] = handler;
            }

            return identifier;
        }

        /// <summary>
        /// Called by the native side when the window loses activation.
        /// </summary>
        [ScriptableMember]
        public void OnWindowDeactivated()
        {
            WindowDeactivatedHandler handler = this.windowDeactivated;
            if (handler != null)
            {
                handler(this, EventArgs.Empty);
            }
        }

        /// <summary>
        /// Called by the native side when the mouse wheel turns over the window.
        /// </summary>
        /// <param name="mouseKeys">pressed mouse buttons and keys</param>
        /// <param name="delta">wheel movement</param>
        /// <param name="x">x position of the cursor</param>
        /// <param name="y">y position of the cursor</param>
        [ScriptableMember]
        public void OnMouseWheel(int mouseKeys, int delta, int x, int y)
        {
            MouseWheelHandler handler = this.mouseWheel;
            if (handler != null)
            {
                handler(this, new MouseWheelEventArgs(mouseKeys, delta, x, y));
            }
        }

        /// <summary>
        /// Called by the native side when a registered hot key is pressed.
        /// </summary>
        /// <param name="identifier">identifier returned by RegisterHotKey</param>
        [ScriptableMember]
        public void OnHotKey(double identifier)
        {
            EventHandler<HotKeyEventArgs> handler;
            lock (lockObject)
            {
                hotKeyHandlers.TryGetValue(identifier, out handler);
            }

            if (handler != null)
            {
                handler(this, new HotKeyEventArgs(identifier));
            }
        }
    }
}
