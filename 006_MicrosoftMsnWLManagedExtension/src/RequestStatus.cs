namespace Microsoft.Msn.WLManagedExtension
{
    /// <summary>
    /// State of the last mail request; the host's mail object reports it as a number.
    /// </summary>
    public enum RequestStatus
    {
        REQ_NONE = 0
    }
}
