using System.Windows;
using System.Windows.Input;

namespace Microsoft.Msn.PlatformExtension
{
    /// <summary>
    /// This class will be used to show the toolbar tooltip text while the mouse is over an element.
    /// </summary>
    public class ToolbarToolTip
    {
        private string toolTipText;

        private ToolbarToolTip()
        {
        }

        /// <summary>
        ///  Injects the Tooltip into the framework element
        /// </summary>
        /// <param name="element">element to be injected to</param>
        /// <param name="tooltipText">tooltip's text</param>
        public static void SetToolTip(FrameworkElement element, string tooltipText)
        {
            // Each call adds another handler pair; calling it twice on one element registers both
            // texts.
            ToolbarToolTip tp = new ToolbarToolTip();
            tp.toolTipText = tooltipText;
            element.MouseEnter += new MouseEventHandler(tp.Element_MouseEnter);
            element.MouseLeave += new MouseEventHandler(tp.Element_MouseLeave);

        }

        void Element_MouseLeave(object sender, MouseEventArgs e)
        {
            WindowEvents.ClearToolTip();
        }

        void Element_MouseEnter(object sender, MouseEventArgs e)
        {
            WindowEvents.SetToolTipText(toolTipText);
        }

    }
}
