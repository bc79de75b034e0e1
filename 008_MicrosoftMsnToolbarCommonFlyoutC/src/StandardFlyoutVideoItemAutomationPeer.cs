namespace Microsoft.Msn.Toolbar.Common.FlyoutControl
{
  using System.Windows;
  using System.Windows.Automation;
  using System.Windows.Automation.Peers;
  using System.Windows.Controls;

  /// <summary>
  /// Implements automation for StandardFlyoutVideoItem.
  /// </summary>
  public class StandardFlyoutVideoItemAutomationPeer : FrameworkElementAutomationPeer
  {
    /// <summary>
    /// Owner StandardFlyoutVideoItem object
    /// </summary>
    private StandardFlyoutVideoItem peerOwnerVideoItem;

    /// <summary>
    /// Initializes a new instance of the StandardFlyoutVideoItemAutomationPeer class.
    /// </summary>
    /// <param name="owner">Owner StandardFlyoutVideoItem object.</param>
    internal StandardFlyoutVideoItemAutomationPeer(StandardFlyoutVideoItem owner)
      : base(owner)
    {
      // The typed owner is kept so its Title can be read for the automation name.
      this.peerOwnerVideoItem = owner;
    }

    /// <summary>
    /// Returns class name for StandardFlyoutVideoItem.
    /// </summary>
    /// <returns>Required class name.</returns>
    protected override string GetClassNameCore()
    {
      // A fixed class name is reported to UI automation, whatever the runtime type is.
      return "StandardFlyoutVideoItem";
    }

    /// <summary>
    /// Returns current name of StandardFlyoutVideoItem.
    /// </summary>
    /// <returns>Current StandardFlyoutVideoItem name.</returns>
    protected override string GetNameCore()
    {
      // The automation name follows the current title, so assistive tools announce the visible
      // text.
      return this.peerOwnerVideoItem.Title;
    }
  }
}
