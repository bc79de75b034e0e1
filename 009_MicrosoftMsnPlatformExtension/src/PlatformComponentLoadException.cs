namespace Microsoft.Msn.PlatformExtension
{
    using System;
    using System.Diagnostics.CodeAnalysis;

    /// <summary>
    /// An Extension that fails during Load or deployment throws this exception
    /// </summary>
    public class PlatformComponentLoadException : Exception
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="PlatformComponentLoadException"/> class.
        /// </summary>
        /// <param name="message">Associated message</param>
        public PlatformComponentLoadException(string message)
            : base(message)
        {
        }
    }
}
