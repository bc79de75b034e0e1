namespace Microsoft.Msn.PlatformExtension
{
    /// <summary>
    /// The browser hosting the toolbar. Uninitialized must stay the default value, since
    /// WebBrowser uses it to mean "not asked yet".
    /// </summary>
    public enum WebBrowserType
    {
        Uninitialized = 0,
        InternetExplorer = 1,
        IE = InternetExplorer,
        Firefox = 2,
        FireFox = Firefox,
        FF = Firefox,
        Unknown = 3
    }
}
