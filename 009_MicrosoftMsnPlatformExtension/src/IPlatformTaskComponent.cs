namespace Microsoft.Msn.PlatformExtension
{
    /// <summary>
    /// Marks a component that runs background tasks.
    /// </summary>
    public interface IPlatformTaskComponent
    {
    }
}
