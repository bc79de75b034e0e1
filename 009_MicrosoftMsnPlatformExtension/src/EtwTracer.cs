namespace Microsoft.Msn.PlatformExtension
{
    using System;
    using System.Diagnostics;

    /// <summary>
    /// Writes trace messages to the trace listeners; after Dispose nothing more is written.
    /// </summary>
    public class EtwTracer : IDisposable
    {
        private bool disposed;

        /// <summary>
        /// Writes one trace message.
        /// </summary>
        /// <param name="message">the message</param>
        internal void Write(string message)
        {
            if (!this.disposed)
            {
                Trace.WriteLine(message);
            }
        }

        /// <summary>
        /// Stops the tracer.
        /// </summary>
        public void Dispose()
        {
            this.disposed = true;
            GC.SuppressFinalize(this);
        }
    }
}
