namespace Microsoft.Msn.Msntb
{
    /// <summary>
    /// Install state of the Windows Live sign-in assistant, as the platform's
    /// GetSigninAssistantInstallStatus reports it (a number).
    /// </summary>
    internal enum IdcrlInstallStatus
    {
        IS_NOT_INSTALLED = 0,
        STATUS_ERROR = 2,
        NotInstalled = IS_NOT_INSTALLED
    }
}
