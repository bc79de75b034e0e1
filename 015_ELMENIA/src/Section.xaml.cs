/*
 * Hosts a titled group of items, scaling its list and divider margins by App.DPIFactor and showing
 * Title in txtSectionTitle. The remaining properties only store values for other code to read.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Ink;
using System.Windows.Media.Animation;

namespace ELMENIA
{
    public partial class Section : UserControl
    {
        string title;

        public Section()
        {
            InitializeComponent();

            txtSectionTitle.FontSize = App.TitleFontSize;

            // Both item panels start 20 units below the title, scaled by DPI. For example, a
            // factor of 1.5 gives 30.
            this.spItemsMain.Margin = new Thickness(0, 20 * App.DPIFactor, 0, 0);
            this.spItemsImageSuggestion.Margin = new Thickness(0, 20 * App.DPIFactor, 0, 0);

            this.recTitleDividerRight.Margin = new Thickness(0, 10 * App.DPIFactor, 5, 0);
            this.recTitleDividerLeft.Margin = new Thickness(0, 10 * App.DPIFactor, 0, 0);
        }

        public string SectionType { get; set; }

        public int SectionPosition { get; set; }

        public int ItemCount { get; set; }

        public int maxItems { get; set; }

        public bool IsSelected { get; set; }

        public string Title
        {
            get { return title; }
            set
            {
                title = value;
                txtSectionTitle.Text = value;
            }
        }
    }
}
