namespace Microsoft.Toolbar.Chameleon
{
    /// <summary>
    /// Where the browser opens an address (the flags of WebBrowser.Navigate).
    /// </summary>
    internal enum BrowserNavConstants
    {
        /// <summary>
        /// In the current tab.
        /// </summary>
        Default = 0,

        /// <summary>
        /// In a new tab, which becomes the active one.
        /// </summary>
        NewForegroundTab = 0x10000,
    }
}
