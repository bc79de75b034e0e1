namespace Microsoft.Msn.Msntb
{
    using System.Windows;
    using System.Windows.Automation.Peers;

    /// <summary>
    /// Automation peer class for the channel button holster.
    /// </summary>
    public class ChannelButtonHolsterAutomationPeer : FrameworkElementAutomationPeer
    {
        /// <summary>
        /// Initializes a new instance of the ChannelButtonHolsterAutomationPeer class.
        /// </summary>
        /// <param name="owner">ChannelButtonHolster object that owns this instance.</param>
        [System.CLSCompliant(false)]
        public ChannelButtonHolsterAutomationPeer(ChannelButtonHolster owner)
            : base(owner)
        {
        }

        /// <summary>
        /// Method that gets the class name of the image.
        /// </summary>
        /// <returns>ChannelButtonHolsterAutomationPeer Class Name</returns>
        protected override string GetClassNameCore()
        {
            // Fixed class name, matching the owner type's name.
            return "ChannelButtonHolster";
        }

        /// <summary>
        /// Method that gets the automation id for the image.
        /// </summary>
        /// <returns>ChannelButtonHolsterAutomationPeer conditional string</returns>
        protected override string GetAutomationIdCore()
        {
            // A constant id, so every holster instance reports the same automation id.
            return "Page-ChannelButtonHolster";
        }
    }
}
