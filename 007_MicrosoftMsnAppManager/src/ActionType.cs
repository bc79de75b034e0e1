namespace Microsoft.Msn.AppManager
{
    /// <summary>
    /// What an update does with one application of the client manifest.
    /// </summary>
    internal enum ActionType
    {
        ACTION_TYPE_NONE,
        ACTION_TYPE_INSTALL,
        ACTION_TYPE_UPDATE,
        ACTION_TYPE_UNINSTALL
    }
}
