using System.Globalization;

using Microsoft.Msn.PlatformExtension;

namespace Microsoft.Msn.Toolbar.Common.ToolbarControls
{
    /// <summary>
    /// This class includes the list of supported trace types
    /// And the corresponding tracing function with all the type 
    /// </summary>
    public partial class Tracing
    {
        private Tracing()
        {
        }

        public static Tracing Instance 
        { 
            get
            {
                // Classic double checked locking is evil apparently, but this works
                if (instance == null)
                {
                    lock (lockObject)
                    {
                        if (instance == null)
                        {
                            instance = new Tracing();
                        }
                    }
                }
                return instance;
            }
        }
        /// <summary>
        /// A later Instance call creates a fresh Tracing with a new EtwTracer.
        /// </summary>
        public static void Dispose()
        {
            lock (lockObject)
            {
                if (instance != null)
                {
                    if (instance.etwTracer != null)
                    {
                        instance.etwTracer.Dispose();
                        instance.etwTracer = null;
                    }
                    instance = null;
                }
            }
        }
        /// <summary>
        /// End Trace and Log Data to Output File.
        /// </summary>
        public static void EndTrace(EtwTrace trace)
        {            
            trace.EndTrace();
        }
        /// <summary>
        /// Adds the logs to output stream
        /// </summary>
        /// <param name="traceType">a string represents the messages type</param>
        /// <param name="fileInformation">a string represents file and line where the trace is written</param>
        /// <param name="description">a string the trace message itself</param>
        public void LogTrace(string traceType, string fileInformation, string description)
        {            
            // The formatted text is built but not written anywhere.
            string formattedData = GetFormattedTracingString(traceType, fileInformation, description);            
        }

        /// <summary>
        /// Adds the logs to output stream and starts the tracing for performance calculation
        /// </summary>
        /// <param name="traceType">a string represents the messages type</param>
        /// <param name="fileInformation">a string represents file and line where the trace is written</param>
        /// <param name="description">a string the trace message itself</param>
        public EtwTrace BeginTrace(string traceType, string fileInformation, string description)
        {
            string formattedData = GetFormattedTracingString(traceType, fileInformation, description);
            // The returned trace logs when EndTrace is called on it.
            EtwTrace trace = new EtwTrace(etwTracer, formattedData);           
            return trace;
            
        }
        /// <summary>
        /// Format the string to append the filename and line number of the trace
        /// </summary>
        /// <param name="traceType">the type of the trace message</param>
        /// <param name="fileInformation">file name and line number</param>
        /// <param name="description">The message to be logged</param>
        /// <returns></returns>
        private static string GetFormattedTracingString(string traceType, string fileInformation, string description)
        {
            // "TraceError: File.cs 10: failed" is the shape produced.
            return string.Format(CultureInfo.InvariantCulture, "{0}: {1}: {2}", traceType, fileInformation, description);
        }

        /// <summary>
        /// Lists the supported Trace Types
        /// </summary>
        public struct Trace
        {
            public const string TraceInfo = "TraceInfo";
            public const string TraceError = "TraceError";
            public const string TraceWarning = "TraceWarning";
            public const string TraceVerbose = "TraceVerbose";
            public const string TracePerformance = "TracePerformance";
        }

        private EtwTracer etwTracer = new EtwTracer();
        private static Tracing instance;
        static private volatile object lockObject = new object();
    }
}
