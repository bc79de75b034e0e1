namespace Microsoft.Msn.Toolbar.Common.ToolbarControls
{
    /// <summary>
    /// Trace types by level, as Tracing.LogTrace takes them.
    /// </summary>
    internal static class TracingLevel
    {
        internal const string TraceError = Tracing.TraceError;
    }
}
