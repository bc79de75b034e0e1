/*
 * Marks a forced line end in a flow of items. It reports that it closes the line, yet it carries
 * no text, takes zero size and adds nothing to the panel, so layout code can handle it like any
 * other flow item.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Collections.Generic;

namespace Microsoft.Msn.Toolbar.Common.ToolbarControls
{
    /// <summary>
    /// Class to depict a line break
    /// </summary>    
    public sealed class FlowLineBreak : IFlowItem
    {
        #region IFlowItem Members

        bool IFlowItem.ClosesLine
        {
            get { return true; }
        }

        string IFlowItem.Text
        {
            get { return (String.Empty); }
        }

        Size IFlowItem.TextSize
        {
            get { return new Size(0, 0); }
        }

        /// <summary>
        /// Sets the styles for line break
        /// </summary>
        public Dictionary<string, System.Windows.Style> Styles { get; set; }

        void IFlowItem.AddToPanel(Panel displayPanel)
        {
        }

        /// <summary>
        /// Ignores the text argument, since a break has no content to copy.
        /// </summary>
        IFlowItem IFlowItem.CreateClone(string text)
        {
            return new FlowLineBreak();
        }

        void IFlowItem.ReplaceText(string newText)
        {
        }

        /// <summary>
        /// Returns an empty string whatever the width or flags, because there is no text to cut.
        /// </summary>
        string IFlowItem.Truncate(double maxWidth, bool useEllipse, bool wordBreak)
        {
            return (String.Empty);
        }

        #endregion
    }
}
