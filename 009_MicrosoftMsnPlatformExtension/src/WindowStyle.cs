namespace Microsoft.Msn.PlatformExtension
{
    using System;

    /// <summary>
    /// Win32 window styles for flyout windows, under the three spellings the callers use.
    /// </summary>
    [Flags]
    [CLSCompliant(false)]
    public enum WindowStyle : uint
    {
        Popup = 0x80000000,
        WS_POPUP = Popup,
        FLY_POPUP = Popup,
        Visible = 0x10000000,
        WS_VISIBLE = Visible,
        FLY_VISIBLE = Visible,
        ClipSiblings = 0x04000000,
        WS_CLIPSIBLINGS = ClipSiblings,
        FLY_CLIPSIBLINGS = ClipSiblings
    }
}
