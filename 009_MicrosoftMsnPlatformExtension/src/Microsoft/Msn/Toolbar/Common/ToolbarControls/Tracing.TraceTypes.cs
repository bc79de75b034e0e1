namespace Microsoft.Msn.Toolbar.Common.ToolbarControls
{
    /// <summary>
    /// The trace types callers pass to LogTrace and BeginTrace, also reachable on Tracing itself.
    /// </summary>
    public partial class Tracing
    {
        public const string TraceInfo = Trace.TraceInfo;
        public const string TraceError = Trace.TraceError;
        public const string TracePerformance = Trace.TracePerformance;
    }
}
