using System.Text;
using System.Windows;
using System.Windows.Controls;

namespace Microsoft.Msn.Toolbar.Common.FlyoutControl
{
    /// <summary>
    /// A collction of utilities for the flyout controls.
    /// </summary>
    public static class FlyoutControlUtilities
    {
        #region Public methods

        /// <summary>
        /// Given a block of text that is too large, truncate it with an ellipsis.
        /// </summary>
        /// <param name="textBlock">Block of text to check.</param>
        /// <param name="maxHeight">Max height of block.</param>
        /// <returns>Whether any truncation was necessary.</returns>
        public static bool AddEllipsis(TextBlock textBlock, double maxHeight)
        {
            // Calculate the height of a single row
            string tmpText = textBlock.Text;
            // The row height is measured with the text cleared, and the original text is put back
            // before truncating.
            textBlock.Text = string.Empty;
            double rowHeight = textBlock.ActualHeight;
            textBlock.Text = tmpText;
            return AddEllipsis(textBlock, rowHeight, maxHeight);
        }

        /// <summary>
        /// Given a block of text that has too many rows, truncate it with an ellipsis.
        /// </summary>
        /// <param name="textBlock">Block of text to check.</param>
        /// <param name="maxRows">Max allowed number of displayed rows.</param>
        /// <returns>Whether any truncation was necessary.</returns>
        public static bool AddEllipsisMaxRows(TextBlock textBlock, int maxRows)
        {
            // Calculate the height of a single row, and the maximum allowed height
            string tmpText = textBlock.Text;
            textBlock.Text = string.Empty;
            double rowHeight = textBlock.ActualHeight;
            // For example, 3 rows of 16 units each give a maximum height of 48.
            double maxHeight = rowHeight * maxRows;
            textBlock.Text = tmpText;
            return AddEllipsis(textBlock, rowHeight, maxHeight);
        }

        /// <summary>
        /// Truncates text to fit the width of the parent container.
        /// </summary>
        /// <param name="textblock">The texblock to truncate text from.</param>
        /// <param name="buffer">The amount in pixels to decrease the text allowance by.</param>
        /// <returns>Whether truncation was necessary.</returns>
        public static bool SetTextToWidthInParent(TextBlock textblock, double buffer)
        {
            bool result = false;

            // The cast throws if the parent is not a FrameworkElement; a null parent leaves the
            // text untouched and returns false.
            FrameworkElement parent = (FrameworkElement)textblock.Parent;

            if (parent != null)
            {
                // The buffer reserves space, e.g. a parent 300 wide with a buffer of 20 allows
                // 280.
                result = SetTextToWidth(textblock, parent.ActualWidth - buffer);
            }

            return result;
        }

        /// <summary>
        /// Truncates text to fit a particular width.
        /// </summary>
        /// <param name="textBlock">TextBlock to adjust.</param>
        /// <param name="maxWidth">The width to constrict the textBlock to.</param>
        /// <returns>Whether truncation was necessary.</returns>
        public static bool SetTextToWidth(TextBlock textBlock, double maxWidth)
        {
            bool result = false;

            // If no text has been set, then we are done.
            // If the width of the block is less than the max width then we are done.
            if (!string.IsNullOrEmpty(textBlock.Text)
                && System.Math.Round(textBlock.ActualWidth) > maxWidth)
            {
                StringBuilder textBlockString = new StringBuilder(textBlock.Text);

                // The text block must have "..." appended, or its last character is removed during that process.
                textBlockString.Append("...");

                // Index starts at the end of the original text, so each removal takes the
                // character just before the "..."; at 0 only the ellipsis remains.
                int index = textBlockString.Length - 3;
                for (; textBlock.ActualWidth > maxWidth && index > 0; index--)
                {
                    StringBuilder sb = textBlockString.Remove(index - 1, 1);
                    // The loop condition depends on ActualWidth reflecting the text assigned here.
                    textBlock.Text = sb.ToString();
                }

                result = true;
            }

            return result;
        }

        #endregion

        /// <summary>
        /// Given a block of text that is too high, truncate it with an ellipsis.
        /// </summary>
        /// <param name="textBlock">Block of text to check.</param>
        /// <param name="rowHeight">Height of a block row.</param>
        /// <param name="maxHeight">Max height of block.</param>
        /// <returns>Whether any truncation was necessary.</returns>
        private static bool AddEllipsis(TextBlock textBlock, double rowHeight, double maxHeight)
        {
            // Empty text or text that already fits is left unchanged and false is returned.
            if (string.IsNullOrEmpty(textBlock.Text) || textBlock.ActualHeight <= maxHeight)
            {
                return false;
            }

            // make a guess about the final text string length
            double maxNumberOfRows = textBlock.ActualHeight / rowHeight;
            double scaledMax = maxHeight / rowHeight;

            // Estimated length, e.g. 300 characters over 5 rows with a 3-row limit: 300 / (5 - 1)
            // = 75 per row, times 3 = 225 characters.
            double charactersPerRow = textBlock.Text.Length / (maxNumberOfRows - 1);
            int newTextLength = (int)((charactersPerRow) * scaledMax);
            StringBuilder textBlockString;
            // The estimate can exceed the text length; the whole text is kept then.
            if (newTextLength > textBlock.Text.Length)
            {
                textBlockString = new StringBuilder(textBlock.Text);
            }
            else
            {
                textBlockString = new StringBuilder(textBlock.Text.Substring(0, newTextLength));
            }

            // Marks the end of the kept text so the loop below trims only before the "...".
            int index = textBlockString.Length;

            // The text block must have "..." appended, or its last character is removed during that process.
            textBlockString.Append("...");
            textBlock.Text = textBlockString.ToString();

            // While we are over the max height delete characters from the back.
            // There is a pretty good chacne that our size guess is either exactly
            // right or a little bit to big. That is the reason for the while loop.
            for (; textBlock.ActualHeight > maxHeight && index > 0; index--)
            {
                StringBuilder sb = textBlockString.Remove(index - 1, 1);
                textBlock.Text = sb.ToString();
            }

            // True even when trimming reached index 0 and only "..." is left.
            return true;
        }
    }
}
