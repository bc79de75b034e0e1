namespace Microsoft.Msn.PlatformExtension
{
    /// <summary>
    /// Status of a browser security feature, as the native side reports it. The order is the
    /// severity order: a higher value is worse, the button-only states sit below Safe and every
    /// state that needs attention sits above it. AtRisk and AdminAttention show as Warning,
    /// Phishing as Unsafe and DoesNotExist as Unknown.
    /// </summary>
    public enum SecurityStatus
    {
        Initialize = 0,
        Scanning = 1,
        ScanComplete = 2,
        Safe = 3,
        Processing = 4,
        ProcessingPopupBlocker = 5,
        ProcessingPhishFilter = 6,
        Unknown = 7,
        DoesNotExist = Unknown,
        PolicyDisabled = 8,
        Warning = 9,
        AtRisk = Warning,
        AdminAttention = Warning,
        Unsafe = 10,
        Phishing = Unsafe
    }
}
