/*
 * Has no code behaviour; the constructor only loads the XAML markup that sets the control's
 * content.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media.Animation;

namespace Microsoft.Msn.Toolbar.Common.ToolbarControls
{
    public partial class Spacer : UserControl
    {
        public Spacer()
        {
            InitializeComponent();
        }
    }
}
