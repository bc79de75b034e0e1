/*
 * Loads its XAML markup and exposes the gleamAnimation storyboard, so callers can start or stop
 * the effect themselves; nothing here begins it.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media.Animation;

namespace Microsoft.Msn.Toolbar.Common.ToolbarControls
{
    public partial class GleamControl : UserControl
    {
        public GleamControl()
        {
            InitializeComponent();
        }

        public Storyboard GleamAnimation { get { return gleamAnimation; } }
    }
}
