namespace Microsoft.Msn.Toolbar.Common.ToolbarControls
{
    /// <summary>
    /// Called when a ResourceMgr has loaded or reloaded its resources.
    /// </summary>
    public delegate void ResourcesLoadedDelegate();
}
