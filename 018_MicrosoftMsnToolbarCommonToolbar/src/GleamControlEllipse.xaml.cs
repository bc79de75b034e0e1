/*
 * Works the same way as GleamControl, but on its own XAML markup: the storyboard is only exposed,
 * and callers decide when it runs.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media.Animation;

namespace Microsoft.Msn.Toolbar.Common.ToolbarControls
{
    public partial class GleamControlEllipse : UserControl
    {
        public GleamControlEllipse()
        {
            InitializeComponent();
        }

        public Storyboard GleamAnimation { get { return gleamAnimation; } }
    }
}
