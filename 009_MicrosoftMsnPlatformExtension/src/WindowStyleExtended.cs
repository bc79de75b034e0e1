namespace Microsoft.Msn.PlatformExtension
{
    using System;

    /// <summary>
    /// Win32 extended window styles for flyout windows; callers pass none.
    /// </summary>
    [Flags]
    [CLSCompliant(false)]
    public enum WindowStyleExtended : uint
    {
        None = 0
    }
}
