namespace Microsoft.Msn.Toolbar.Common.ToolbarControls
{
    /// <summary>
    /// Kinds of text that come from outside the resources and are processed by
    /// ResourceMgr.ProcessNonLocalizedString.
    /// </summary>
    public enum NonLocalizedStringType
    {
        FeedData
    }
}
