namespace Microsoft.Msn.PlatformExtension
{
    /// <summary>
    /// The members of the platform application that each application supplies or may replace.
    /// </summary>
    public abstract partial class PlatformApplicationBase
    {
        /// <summary>
        /// Gets the destination that usage logging reports to.
        /// </summary>
        protected abstract string SeaportLoggingDestinationProtected { get; }

        /// <summary>
        /// Gets the link id that interaction logging uses by default.
        /// </summary>
        protected abstract int SeaportLoggingInteractionLinkIdProtected { get; }

        /// <summary>
        /// Gets a value indicating whether usage logging is turned on.
        /// </summary>
        protected abstract bool SeaportLoggingEnabledProtected { get; }

        /// <summary>
        /// Opens the settings flyout; an application without one does nothing.
        /// </summary>
        public virtual void OpenSettingsFlyout()
        {
        }

        /// <summary>
        /// Widens the search slider; an application without one grants no width.
        /// </summary>
        /// <param name="desiredWidth">the width asked for</param>
        /// <returns>the width granted</returns>
        public virtual double ExpandSearchSlider(double desiredWidth)
        {
            return 0;
        }

        /// <summary>
        /// Returns the search slider to its normal width; an application without one does nothing.
        /// </summary>
        public virtual void CollapseSearchSlider()
        {
        }
    }
}
