/*
 * Has no behaviour in code; the constructor just loads the XAML markup that defines the control's
 * appearance.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media.Animation;

namespace Microsoft.Msn.Toolbar.Common.ToolbarControls
{
    public partial class DividerVertical : UserControl
    {
        public DividerVertical()
        {
            InitializeComponent();
        }
    }
}
