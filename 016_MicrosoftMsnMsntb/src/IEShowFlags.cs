namespace IEHost
{
    /// <summary>
    /// Navigation flags of the IE host, passed to WebBrowser.Navigate(url, flags).
    /// </summary>
    public static class IEShowFlags
    {
        /// <summary>
        /// navNoReadFromCache | navNoWriteToCache: open the page without the cached cookies.
        /// </summary>
        public const long ShowDoNotCacheCookies = 0x04 | 0x08;
    }
}
