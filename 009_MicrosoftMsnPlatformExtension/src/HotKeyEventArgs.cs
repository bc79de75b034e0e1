namespace Microsoft.Msn.PlatformExtension
{
    using System;

    /// <summary>
    /// Tells which registered hot key was pressed.
    /// </summary>
    public class HotKeyEventArgs : EventArgs
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="HotKeyEventArgs"/> class.
        /// </summary>
        /// <param name="identifier">identifier returned by WindowEvents.RegisterHotKey</param>
        public HotKeyEventArgs(double identifier)
        {
            this.Identifier = identifier;
        }

        /// <summary>
        /// Gets the identifier of the hot key.
        /// </summary>
        public double Identifier { get; private set; }
    }
}
