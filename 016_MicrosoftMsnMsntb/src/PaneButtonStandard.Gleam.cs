namespace Microsoft.Msn.Msntb
{
    /// <summary>
    /// The gleam states of a button: new content, or breaking news.
    /// </summary>
    internal enum ButtonGleamState
    {
        New,
        Alert
    }

    public partial class PaneButtonStandard
    {
        /// <summary>
        /// Gleams the button in the visual state of that gleam state.
        /// </summary>
        internal void StartStateButtonGleam(ButtonGleamState buttonState)
        {
            this.StartStateButtonGleam(buttonState == ButtonGleamState.Alert ? this.Alert : this.New);
        }
    }
}
