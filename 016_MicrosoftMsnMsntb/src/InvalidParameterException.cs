namespace Microsoft.Msn.Msntb
{
    using System;

    /// <summary>
    /// A required argument was null or empty; the message names it.
    /// </summary>
    public class InvalidParameterException : Exception
    {
        public InvalidParameterException(string parameterName)
            : base("Invalid parameter: " + parameterName)
        {
        }
    }
}
