/*
 * Static guard helpers that throw when an argument is null or, for strings, empty, so a caller can
 * check an input in one call before using it.
 */
using System;

namespace Microsoft.Msn.PlatformExtension
{
    public static class ArgumentChecker
    {

        public static void CheckNullOrEmpty(string text, string paramName)
        {
            if (string.IsNullOrEmpty(text))
            {

                // When no parameter name is supplied, the literal name "paramName" is reported
                // instead, so the exception never carries an empty name.
                if (string.IsNullOrEmpty(paramName))
                {
                    throw new ArgumentNullException("paramName", "text is null or empty");
                }
                else
                {
                    throw new ArgumentNullException(paramName, "text is null or empty");
                }
            }
        }

        public static void CheckNull(object obj, string paramName)
        {
            if(obj == null)
            {
                if (string.IsNullOrEmpty(paramName))
                {
                    throw new ArgumentNullException("paramName", "Obj is null");
                }
                else
                {
                    throw new ArgumentNullException(paramName, "Object is null");
                }

            }
        }
        
        /// <summary>
        /// Here a null means the object is in the wrong state rather than that an argument is bad,
        /// so InvalidOperationException is thrown; an empty message falls back to that exception's
        /// default message.
        /// </summary>
        public static void InvalidIfNull(object obj, string message)
        {
            if (obj == null)
            {
                if (string.IsNullOrEmpty(message))
                {
                    throw new InvalidOperationException();
                }
                else
                {
                    throw new InvalidOperationException(message);
                }
            }
        }

    }
}
