/*
 * Renders a line of text as a row of TextBlocks in spMain, painting highlighted runs in blue and
 * ending the row with an ellipsis when the text is wider than App.TextBlockWidth. Assigning Text
 * rebuilds the row through UpdateUI, which splits the text into plain and highlighted segments and
 * then calls AddEllipsis to trim them and set a full-text tooltip. Highlights is read only during
 * that rebuild, so it must be assigned before Text.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Ink;
using System.Windows.Media;
using System.Windows.Media.Animation;
using System.Text;

namespace ELMENIA
{
    public partial class TextBlockEx : UserControl
    {
        private string text;
        private int[] highlights;

        public TextBlockEx()
        {
            InitializeComponent();
        }

        public double TextBlockWidth { get; set; }

        /// <summary>
        /// Start positions of highlighted runs, each App.HighlightLength characters long. They must
        /// be ascending, non-overlapping and inside the text, or Substring throws.
        /// </summary>
        public int[] Highlights
        {
            get { return highlights; }
            set { highlights = value; }
        }

        public string Text
        {
            get { return text; }
            set { text = value; UpdateUI();  }
        }

        private void UpdateUI()
        {
            int highlightLength = App.HighlightLength;
            spMain.Children.Clear();
            if (string.IsNullOrEmpty(text))
                return;            
            if (highlights == null)
            {
                TextBlock txt = new TextBlock();
                txt.FontSize = App.MainFontSize;
                txt.FontFamily = new FontFamily(App.MainFontFamily);
                txt.Text = text;
                spMain.Children.Add(txt);
            }
            else
            {
                // index marks the end of the last emitted segment. Example: text "CNN News" with
                // highlights {0} and HighlightLength 3 gives a blue "CNN", then a plain " News"
                // after the loop.
                int index = 0;
                for (int i = 0; i < highlights.Length; i++)
                {
                    TextBlock p;

                    if (index < highlights[i])
                    {
                        p = new TextBlock();
                        p.FontSize = App.MainFontSize;
                        p.FontFamily = new FontFamily(App.MainFontFamily);
                        p.Text = text.Substring(index, highlights[i] - index);
                        spMain.Children.Add(p);
                    }

                    p = new TextBlock();
                    p.FontSize = App.MainFontSize;
                    p.FontFamily = new FontFamily(App.MainFontFamily);
                    p.Foreground = new SolidColorBrush(Color.FromArgb(255, 0x00, 0x66, 0xff));
                    p.Text = text.Substring(highlights[i], highlightLength);
                    spMain.Children.Add(p);
                    index = highlights[i] + highlightLength;
                }

                if (index < text.Length)
                {
                    TextBlock p = new TextBlock();
                    p.FontSize = App.MainFontSize;
                    p.FontFamily = new FontFamily(App.MainFontFamily);
                    p.Text = text.Substring(index);
                    spMain.Children.Add(p);
                }
            }

            AddEllipsis();
        }

        private void AddEllipsis()
        {
            // The full text is measured in a TextBlock that is never added to the tree; sb ends up
            // holding the prefix that fits.
            StringBuilder sb = new StringBuilder(text);
            TextBlock tmp = new TextBlock();
            tmp.FontSize = App.MainFontSize;
            tmp.FontFamily = new FontFamily(App.MainFontFamily);
            tmp.Text = text;

            if (tmp.ActualWidth > App.TextBlockWidth)
            {
                TextBlock t2 = new TextBlock();
                t2.TextWrapping = TextWrapping.Wrap;
                t2.FontFamily = new FontFamily(App.MainFontFamily);
                t2.FontSize = App.ToolTipFontSize;
                t2.Text = Text;
                ToolTipService.SetToolTip(this, t2);
            }
            else
            {
                ToolTipService.SetToolTip(this, null);
            }

            // Drops one character at a time and measures the prefix plus "..." until it fits; sb
            // keeps the prefix without the dots.
            while (tmp.ActualWidth > App.TextBlockWidth)
            {
                sb.Length = sb.Length - 1;
                tmp.Text = sb.ToString() + "...";
            }

            // Adds up segment lengths in order. The first segment whose running total passes
            // sb.Length is cut and given the dots, and every later segment is emptied. Example:
            // segments "CNN" and " News" with sb.Length 5 become "CNN" and " N...". When the text
            // fits, sb.Length equals its length and nothing is cut.
            int n = 0;
            bool flag = false;
            foreach (TextBlock p in spMain.Children)
            {
                if (flag)
                {
                    p.Text = string.Empty;
                }
                else
                {
                    n += p.Text.Length;
                    if (n > sb.Length)
                    {
                        p.Text = p.Text.Substring(0, p.Text.Length - (n - sb.Length)) + "...";
                        flag = true;
                    }
                }
            }
        }
    }
}
