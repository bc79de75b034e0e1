using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
namespace Microsoft.Msn.Toolbar.Common.ToolbarControls
{
    /// <summary>
    /// An item that can be flowed.
    /// </summary>
    public interface IFlowItem
    {
        /// <summary>
        /// Gets the text the item displays.
        /// </summary>
        string Text { get; }

        /// <summary>
        /// Gets a value indicating whether or not this item closes the current line.
        /// </summary>
        bool ClosesLine { get; }

        /// <summary>
        /// Gets the size that this item will render.
        /// </summary>
        Size TextSize { get; }

        /// <summary>
        /// Gets or sets the style dicitionary containing the styles we set from the parent control.
        /// </summary>
        Dictionary<string, Style> Styles { get; set; }

        /// <summary>
        /// Creates a clone of this item with new text.
        /// </summary>
        /// <remarks>
        /// Cloned items do not need to reference the same underlying control and only need to be
        /// semantically comparable.
        /// </remarks>
        /// <param name="text">The text to use for the clone.</param>
        /// <returns>The cloned item.</returns>
        IFlowItem CreateClone(string text);

        /// <summary>
        /// Replaces the text in this item.
        /// </summary>
        /// <param name="newText">The text to use.</param>
        void ReplaceText(string newText);

        /// <summary>
        /// Truncates this item to fit in a given width.
        /// </summary>
        /// <param name="maxWidth">The maximum width the final item can occupy.</param>
        /// <param name="useEllipse">Whether an ellipsis should be used to signify that the item is truncated.</param>
        /// <param name="wordbreak">Whether to truncate on a word boundry.</param>
        /// <returns>The part of the text that is removed.</returns>
        string Truncate(double maxWidth, bool useEllipse, bool wordbreak);

        /// <summary>
        /// Displays this item in a given display panel.
        /// </summary>
        /// <param name="displayPanel">The panel to display this item in.</param>
        void AddToPanel(Panel displayPanel);
    }
}
