namespace Microsoft.Msn.PlatformExtension
{
    using System;
    using System.Diagnostics;
    using System.Globalization;

    /// <summary>
    /// One timed trace: the message is written when the trace begins, and again with the elapsed
    /// time when it ends. Ending it more than once writes only the first end.
    /// </summary>
    public class EtwTrace : IDisposable
    {
        private EtwTracer tracer;
        private string message;
        private Stopwatch stopwatch;

        /// <summary>
        /// Initializes a new instance of the <see cref="EtwTrace"/> class and begins the trace.
        /// </summary>
        /// <param name="tracer">the tracer to write to</param>
        /// <param name="message">the trace message</param>
        public EtwTrace(EtwTracer tracer, string message)
        {
            this.tracer = tracer;
            this.message = message;
            this.stopwatch = Stopwatch.StartNew();
            if (this.tracer != null)
            {
                this.tracer.Write("Begin " + message);
            }
        }

        /// <summary>
        /// Ends the trace and writes the elapsed time.
        /// </summary>
        public void EndTrace()
        {
            if (this.stopwatch != null)
            {
                this.stopwatch.Stop();
                if (this.tracer != null)
                {
                    this.tracer.Write(string.Format(CultureInfo.InvariantCulture, "End {0} ({1} ms)", this.message, this.stopwatch.ElapsedMilliseconds));
                }

                this.stopwatch = null;
            }
        }

        /// <summary>
        /// Ends the trace.
        /// </summary>
        public void Dispose()
        {
            this.EndTrace();
            GC.SuppressFinalize(this);
        }
    }
}
