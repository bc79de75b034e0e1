namespace Microsoft.Msn.PlatformExtension
{
    /// <summary>
    /// Marks a component that creates UI controls.
    /// </summary>
    public interface IPlatformUIComponent
    {
    }
}
