/*
 * Progress bar control whose appearance comes entirely from its markup; the code only loads that
 * markup.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media.Animation;

namespace Microsoft.Msn.Blinky
{
    public partial class ProgressBarSecurityCenter : UserControl
    {
        public ProgressBarSecurityCenter()
        {
            // Required to initialize variables
            InitializeComponent();
        }
    }
}
