namespace Microsoft.Msn.Toolbar.Common.FlyoutControl
{
    /// <summary>
    /// Defines the interface for handling mouse wheel events.
    /// </summary>
    public interface IMouseWheelHandler
    {
        /// <summary>
        /// Handle the mouse wheel scroll event.
        /// </summary>
        /// <param name="delta">Given mouse wheel delta</param>
        void HandleMouseWheelEvent(double delta);
    }
}
