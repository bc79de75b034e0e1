namespace Microsoft.Msn.Toolbar.Common.FlyoutControl
{
    /// <summary>
    /// FlyoutControl constants defined.
    /// </summary>
    public static class FlyoutControlConstants
    {
        /// <summary>
        /// Defines the flyout control assembly name.
        /// </summary>
        internal const string AssemblyName = "FlyoutControl";

        /// <summary>
        /// Defines a scroll bar top offset.
        /// </summary>
        public const double ScrollBarTopOffset = 0;
    }
}
