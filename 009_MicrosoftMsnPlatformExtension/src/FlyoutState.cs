namespace Microsoft.Msn.PlatformExtension
{
    /// <summary>
    /// Rendering state of a flyout window. Rendering, Rendered, Destroying and Destroyed are the
    /// codes the native GetRenderState returns; the other names are aliases used by callers, and
    /// the states nothing reports have values of their own so every switch keeps distinct labels.
    /// </summary>
    public enum FlyoutState
    {
        Rendering = 0,
        Creating = Rendering,
        Initializing = Rendering,

        Rendered = 1,
        Created = Rendered,

        Destroying = 2,
        Closing = Destroying,

        Destroyed = 3,
        Closed = Destroyed,
        Disposed = Destroyed,

        Disposing = 4,
        Failed = 5,
        CreatedFromForce = 6
    }
}
