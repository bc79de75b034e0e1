namespace Microsoft.Msn.PlatformExtension
{
    using System;
    using System.Collections.Generic;
    using System.Diagnostics;
    using System.Globalization;
    using System.Text;
    using System.Windows;
    using System.Windows.Browser;
    using System.Windows.Controls;

    /// <summary>
    /// Flyout Class which aggregates the native flyout functionality and is used to expose
    /// flyout capabilities to Third Party Silverlight Developers
    /// </summary>
    public class Flyout : IDisposable
    {
        /// <summary>
        /// Used to encode the pipe character if it occurs in a command or response 
        /// string because it is used an escape sequence - | is replaced with &pipe;
        /// </summary>
        public const string DataDelimiter = "|";
        /// <summary>
        /// Any pipe inside a key or value would split the serialized data wrongly; this is the
        /// replacement text meant for that case.
        /// </summary>
        public const string DataDelimiterEncode = "&pipe;";
        
        /// <summary>
        /// Package name handed to the native bridge as the content to load in every flyout this
        /// class creates.
        /// </summary>
        private const string FlyoutXap = "Chameleon.xap";
        /// <summary>
        /// MinValue means no Rendering report has been seen since the last create; OverrideState
        /// starts its five second window from the first report after that.
        /// </summary>
        private DateTime prevRenderingStateTime = DateTime.MinValue;
        private string flyoutData;
        private ScriptObject nativeFlyoutObj = null;
        private string trace;

        /// <summary>
        /// Initializes a new instance of the <see cref="Flyout"/> class
        /// this constructor needs to be called when birthing a new flyout
        /// </summary>
        /// <param name="componentId">Application Component Id of the flyout</param>
        /// <param name="data">Key value pairs which represent the user data that is passed back and forth between the main window and flyout</param>
        public Flyout(Guid componentId, Dictionary<string, string> data)
        {
            // Throws KeyNotFoundException if the component id was never added to the component
            // data table.
            ClientData clientData = PlatformApplicationBase.Current.GetComponentData(componentId);
            StringBuilder sb = new StringBuilder();
            sb.Append(clientData.Name);
            // Serialized form is the component name followed by "|key|value" for each entry. For
            // example, Name plus {a:1} gives "Name|a|1". Any pipe inside a key or value is
            // replaced with DataDelimiterEncode.
            foreach (string key in data.Keys)
            {
                sb.Append(DataDelimiter + key.Replace(DataDelimiter, DataDelimiterEncode) + DataDelimiter + (data[key] ?? string.Empty).Replace(DataDelimiter, DataDelimiterEncode));
            }

            this.flyoutData = sb.ToString();
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="Flyout"/> class
        /// this non-public constructor needs to be called by the framework
        /// when a flyout window is being revived
        /// </summary>
        /// <param name="data">String representing the serialized Flyoutdata</param>
        internal Flyout(string data)
        {
            this.flyoutData = data;
        }

        /// <summary>
        /// Flyout Destructor
        /// </summary>
        ~Flyout()
        {
        }

        /// <summary>
        /// Gets the screen width
        /// </summary>
        public static int GetScreenX
        {
            // Native size is divided by the DPI scale, so callers get logical units. For example,
            // 2880 at a scale of 1.5 gives 1920. With no native app this returns 0.
            get
            {
                double width = 0;
                ScriptObject nativeApp = PlatformApplicationBase.NativeApp;
                if (nativeApp != null)
                {
                    width = (double)nativeApp.Invoke("GetScreenX");
                }

                // The scale is never below 1 once SetApplicationDpiScales has run. Before that
                // call it is 0, and the double division gives infinity or NaN before the int cast.
                return (int)(width / PlatformApplicationBase.Current.DpiXscale);
            }
        }

        /// <summary>
        /// Gets the screen height
        /// </summary>
        public static int GetScreenY
        {
            get
            {
                double height = 0;
                ScriptObject nativeApp = PlatformApplicationBase.NativeApp;
                if (nativeApp != null)
                {
                    height = (double)nativeApp.Invoke("GetScreenY");
                }

                return (int)(height / PlatformApplicationBase.Current.DpiYscale);
            }
        }

        /// <summary>
        /// Gets the window width
        /// </summary>
        public static int GetWindowWidth
        {
            get
            {
                double width = 0;
                ScriptObject nativeApp = PlatformApplicationBase.NativeApp;
                if (nativeApp != null)
                {
                    width = (double)nativeApp.Invoke("GetWindowWidth");
                }

                return (int)(width / PlatformApplicationBase.Current.DpiXscale);
            }
        }

        /// <summary>
        /// Gets the window height
        /// </summary>
        public static int GetWindowHeight
        {
            get
            {
                double height = 0;
                ScriptObject nativeApp = PlatformApplicationBase.NativeApp;
                if (nativeApp != null)
                {
                    height = (double)nativeApp.Invoke("GetWindowHeight");
                }

                return (int)(height / PlatformApplicationBase.Current.DpiYscale);
            }
        }

        /// <summary>
        /// Gets the current rendering state of the flyout process
        /// </summary>
        public FlyoutState CurrentState
        {
            get
            {
                FlyoutState state = FlyoutState.Destroyed;

                if (this.nativeFlyoutObj != null)
                {
                    // The native call returns a double, so it is unboxed as a double first and
                    // then truncated to an int before matching the enum values.
                    int nativeState = (int)((double)this.nativeFlyoutObj.Invoke("GetRenderState"));

                    // An unknown native value falls through and leaves the Destroyed default in
                    // place.
                    switch (nativeState)
                    {
                        case (int)FlyoutState.Rendering:
                            // A flyout that keeps reporting Rendering for more than five seconds
                            // is treated as Rendered, so callers that wait on the state still make
                            // progress.
                            if (this.OverrideState() == true)
                            {
                                state = FlyoutState.Rendered;
                            }
                            else
                            {
                                state = FlyoutState.Rendering;
                            }

                            break;

                        case (int)FlyoutState.Rendered:
                            state = FlyoutState.Rendered;
                            break;

                        case (int)FlyoutState.Destroying:
                            state = FlyoutState.Destroying;
                            break;

                        case (int)FlyoutState.Destroyed:
                            state = FlyoutState.Destroyed;
                            break;
                    }
                }

                return state;
            }
        }

        /// <summary>
        /// Clear tooltips and close the window
        /// </summary>
        public static void Close()
        {
            // The tooltip is cleared before the window goes away.
            WindowEvents.ClearToolTip();
            ScriptObject nativeApp = PlatformApplicationBase.NativeApp;
            if (nativeApp != null)
            {
                nativeApp.Invoke("CloseWindow");
            }
        }

        /// <summary>
        /// Show the flyout
        /// </summary>
        public static void Show()
        {
            ScriptObject nativeApp = PlatformApplicationBase.NativeApp;
            if (nativeApp != null)
            {
                nativeApp.Invoke("ShowWindow");
            }
        }

        /// <summary>
        /// Set the window to top-most
        /// </summary>
        public static void SetActive()
        {
            ScriptObject nativeApp = PlatformApplicationBase.NativeApp;
            if (nativeApp != null)
            {
                nativeApp.Invoke("SetActive");
            }
        }

        /// <summary>
        /// Hide the flyout Window
        /// </summary>
        public static void Hide()
        {
            ScriptObject nativeApp = PlatformApplicationBase.NativeApp;
            if (nativeApp != null)
            {
                nativeApp.Invoke("HideWindow");
            }
        }

        /// <summary>
        /// Resize the flyout Window
        /// </summary>
        /// <param name="width">required width</param>
        /// <param name="height">required height</param>
        public static void Resize(int width, int height)
        {
            ScriptObject nativeApp = PlatformApplicationBase.NativeApp;
            if (nativeApp != null)
            {
                // The caller gives logical units, and the native window takes physical pixels, so
                // both sizes are multiplied by the scale.
                nativeApp.Invoke("ResizeWindow", width * PlatformApplicationBase.Current.DpiXscale, height * PlatformApplicationBase.Current.DpiYscale);
            }

            // When the scale is above 1, the viewbox is widened to the physical width. A right
            // margin of the extra width keeps the flyout control at its logical size. For example,
            // a width of 300 at a scale of 1.5 gives a viewbox of 450 and a right margin of 150.
            if (PlatformApplicationBase.Current.DpiXscale > 1 && 
                PlatformApplicationBase.Current.SupportViewbox != null &&
                PlatformApplicationBase.Current.FlyoutControl != null)
            {
                PlatformApplicationBase.Current.SupportViewbox.Width = width * PlatformApplicationBase.Current.DpiXscale;
                Thickness margin = new Thickness(0);
                margin.Right = width * PlatformApplicationBase.Current.DpiXscale - width;
                PlatformApplicationBase.Current.FlyoutControl.Height = height;
                PlatformApplicationBase.Current.FlyoutControl.Margin = margin;
            }
        }

        /// <summary>
        /// Move the flyout Window
        /// </summary>
        /// <param name="x">top left corner position x</param>
        /// <param name="y">top left corner position y</param>
        /// <param name="width">required width</param>
        /// <param name="height">required height</param>
        public static void MoveWindow(int x, int y, int width, int height)
        {
            ScriptObject nativeApp = PlatformApplicationBase.NativeApp;
            if (nativeApp != null)
            {
                // Each value is scaled and then truncated toward zero. For example, 101 * 1.25 =
                // 126.25 becomes 126.
                int newScaledX = (int)(x * PlatformApplicationBase.Current.DpiXscale);
                int newScaledY = (int)(y * PlatformApplicationBase.Current.DpiYscale);
                int newScaledWidth = (int)(width * PlatformApplicationBase.Current.DpiXscale);
                int newScaledHeight = (int)(height * PlatformApplicationBase.Current.DpiYscale);
                nativeApp.Invoke("MoveWindow", newScaledX, newScaledY, newScaledWidth, newScaledHeight);
                nativeApp = null;
            }
        }

        /// <summary>
        /// Moves the flyout window to the desired location
        /// </summary>
        /// <param name="rect">Flyout coordinates location and width</param>
        public void SetWindowPos(Rect rect)
        {
            if (this.nativeFlyoutObj != null)
            {
                // Unlike MoveWindow, the rect is passed as given, with no DPI scaling.
                this.nativeFlyoutObj.Invoke("SetWindowPos", rect.X, rect.Y, rect.Width, rect.Height);
            }
        }

        /// <summary>
        /// Primary store for Flyout creation
        /// </summary>
        /// <param name="left">Flyout X position</param>
        /// <param name="top">Flyout Y position</param>
        /// <param name="width">Flyout width</param>
        /// <param name="height">Flyout height</param>
        /// <param name="style">Flyout WindowStyle</param>
        /// <param name="extStyle">ExtendedWindow style</param>
        [CLSCompliant(false)]
        public void CreateModal(int left, int top, int width, int height, WindowStyle style, WindowStyleExtended extStyle)
        {
            // A max size of (0, 0) is passed when the caller gives none.
            this.PlatformCreateFlyout("CreateModal", new Rect(left, top, width, height), new System.Windows.Size(0, 0), style, extStyle);
        }

        /// <summary>
        /// Primary store for Flyout creation
        /// </summary>
        /// <param name="initialRect">Flyout position and width</param>
        /// <param name="maxSize">Flyout maximum size</param>
        /// <param name="style">Flyout WindowStyle</param>
        /// <param name="extStyle">ExtendedWindow style</param>
        [CLSCompliant(false)]
        public void CreateModal(Rect initialRect, System.Windows.Size maxSize, WindowStyle style, WindowStyleExtended extStyle)
        {
            this.PlatformCreateFlyout("CreateModal", initialRect, maxSize, style, extStyle);
        }

        /// <summary>
        /// Primary store for Flyout creation
        /// </summary>
        /// <param name="left">Flyout X position</param>
        /// <param name="top">Flyout Y position</param>
        /// <param name="width">Flyout width</param>
        /// <param name="height">Flyout height</param>
        /// <param name="style">Flyout WindowStyle</param>
        /// <param name="extStyle">ExtendedWindow style</param>
        [CLSCompliant(false)]
        public void Create(int left, int top, int width, int height, WindowStyle style, WindowStyleExtended extStyle)
        {
            this.Create(new Rect(left, top, width, height), new System.Windows.Size(0, 0), style, extStyle);
        }

        /// <summary>
        /// Primary store for Flyout creation
        /// </summary>
        /// <param name="initial">Flyout position and width</param>
        /// <param name="maxSize">Flyout maximum size</param>
        /// <param name="style">Flyout WindowStyle</param>
        /// <param name="extStyle">ExtendedWindow style</param>
        [CLSCompliant(false)]
        public void Create(Rect initial, System.Windows.Size maxSize, WindowStyle style, WindowStyleExtended extStyle)
        {
            this.PlatformCreateFlyout("CreateFlyout", initial, maxSize, style, extStyle);
        }

        /// <summary>
        /// Close the Flyout
        /// </summary>
        public void CloseFlyout()
        {
            if (this.nativeFlyoutObj != null)
            {
                this.nativeFlyoutObj.Invoke("Close");
            }

            // The reference is cleared even when it was already null, so CurrentState reports
            // Destroyed afterward.
            this.nativeFlyoutObj = null;
        }

        /// <summary>
        /// Clean up the silverlight flyout instance.
        /// </summary>
        public void Dispose()
        {
            // Only the reference is dropped here. The native window is not asked to close;
            // CloseFlyout does that.
            this.nativeFlyoutObj = null;
        }

        [ConditionalAttribute("DEBUG")]
        private void CaptureTrace()
        {
            // Craft a stack trace
            StackTrace stackFrame = new StackTrace();
            StackFrame[] frames = stackFrame.GetFrames();

            StringBuilder builder = new StringBuilder();
            builder.Append("Stack trace of object creation:\n");
            // The loop starts at 1 to skip the frame of this method.
            for (int i = 1; i < frames.Length; i++)
            {
                builder.Append(string.Format(CultureInfo.InvariantCulture, "{0}:{1}.{2}\n", i, frames[i].GetMethod().ReflectedType.FullName, frames[i].GetMethod().Name));
            }

            this.trace = builder.ToString();
        }

        private void PlatformCreateFlyout(string nativeFunctionName, Rect initial, System.Windows.Size maxSize, WindowStyle style, WindowStyleExtended extStyle)
        {
            ScriptObject scriptObject = PlatformApplicationBase.CustomBridge;
            if (scriptObject != null)
            {
                // Each create restarts the Rendering timeout, so a stale timestamp cannot force an
                // early Rendered.
                this.ResetPrevRenderingStateTime();
                // The unscaled logical width is appended as an extra key/value pair, formatted
                // with the invariant culture so the decimal separator is always the same.
                string dataWithFlyoutDims = this.flyoutData + Flyout.DataDelimiter + "FlyoutWidth" + Flyout.DataDelimiter + initial.Width.ToString(CultureInfo.InvariantCulture);
                Rect scaledRect = new Rect(initial.X * PlatformApplicationBase.Current.DpiXscale, initial.Y * PlatformApplicationBase.Current.DpiYscale, initial.Width * PlatformApplicationBase.Current.DpiXscale, initial.Height * PlatformApplicationBase.Current.DpiYscale);
                System.Windows.Size scaledMaxSize = new System.Windows.Size(maxSize.Width * PlatformApplicationBase.Current.DpiXscale, maxSize.Height * PlatformApplicationBase.Current.DpiYscale);
                int globalId = PlatformApplicationBase.GlobalId;
                long sessionId = PlatformApplicationBase.StateManager.ActiveSession.SessionId;
                // The native side takes the edges as left, top, right and bottom, not as width and
                // height, so right and bottom are computed from the scaled rect. If ActiveSession
                // is null this throws before the call.
                this.nativeFlyoutObj = (ScriptObject)scriptObject.Invoke(
                            nativeFunctionName,
                            FlyoutXap,
                            dataWithFlyoutDims,
                            globalId,
                            scaledRect.X,                               // Left
                            scaledRect.Y,                               // Top
                            scaledRect.X + scaledRect.Width,            // Right
                            scaledRect.Y + scaledRect.Height,           // Bottom
                            (int)(uint)style,
                            (int)(uint)extStyle,
                            sessionId,
                            scaledMaxSize.Width,
                            scaledMaxSize.Height);
                scriptObject = null;
            }
        }

        /// <summary>
        /// returns true if the state reports RENDERING for a period of more than 5 seconds.
        /// </summary>
        /// <returns>returns true if rendering, using historical information about the last call to the native function</returns>
        private bool OverrideState()
        {
            bool state = false;

            // The first call stores the timestamp and reports false. Later calls report true once
            // more than 5 s have passed since that first call, however often they poll.
            if (this.prevRenderingStateTime == DateTime.MinValue)
            {
                this.prevRenderingStateTime = DateTime.Now;
            }
            else if (DateTime.Now.Subtract(this.prevRenderingStateTime).TotalMilliseconds > 5000)
            {
                state = true;
            }

            return state;
        }

        private void ResetPrevRenderingStateTime()
        {
            this.prevRenderingStateTime = DateTime.MinValue;
        }
    }
}
