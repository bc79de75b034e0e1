namespace Microsoft.Toolbar.Chameleon
{
    using Microsoft.Msn.PlatformExtension;

    /// <summary>
    /// What the task host reports to the platform about a configure round: the event id it raises
    /// on the Highlander node, and the two result codes sent instead of a progress percentage.
    /// </summary>
    internal static class ClientApi
    {
        internal enum ExtensionToPlatform
        {
            Event = PlatformExtensionCommon.ConfigureStatusEventId,
            Complete = PlatformExtensionCommon.ConfigureCompleteInt,
            Terminate = PlatformExtensionCommon.ConfigureErrorInt
        }
    }
}
