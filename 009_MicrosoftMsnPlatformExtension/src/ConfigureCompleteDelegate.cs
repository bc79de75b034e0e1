namespace Microsoft.Msn.PlatformExtension
{
    using System;

    /// <summary>
    /// Called by a component when its configuration has finished.
    /// </summary>
    /// <param name="componentId">id of the component</param>
    public delegate void ConfigureCompleteDelegate(Guid componentId);
}
