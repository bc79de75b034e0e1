namespace Microsoft.Msn.Toolbar.Common.FlyoutControl
{
  using System.Windows.Controls;
  using System.Windows.Input;

  /// <summary>
  /// Implements a Text box which allows clicks.
  /// </summary>
  public class TextBoxClickEnabled : TextBox
  {
    /// <summary>
    /// Handles the mouse left button down event
    /// </summary>
    /// <param name="e">Mouse button event arguments</param>
    protected override void OnMouseLeftButtonDown(MouseButtonEventArgs e)
    {
      // The base call keeps normal text box behaviour. Resetting Handled afterwards lets the press
      // keep bubbling to click handlers on parent elements.
      base.OnMouseLeftButtonDown(e);
      e.Handled = false;
    }

    /// <summary>
    /// Handles the mouse left button up event
    /// </summary>
    /// <param name="e">Mouse button event arguments</param>
    protected override void OnMouseLeftButtonUp(MouseButtonEventArgs e)
    {
      // Same as for the press: the release keeps bubbling so a containing control still sees the
      // click.
      base.OnMouseLeftButtonUp(e);
      e.Handled = false;
    }
  }
}
