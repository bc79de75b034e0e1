using System;

namespace Microsoft.Msn.AppManager
{
    /// <summary>
    /// Exception raised for an application that is blacklisted.
    /// </summary>
    public class BlacklistedAppException : Exception
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="BlacklistedAppException"/> class.
        /// </summary>
        public BlacklistedAppException()
        {
        }
    }
}
