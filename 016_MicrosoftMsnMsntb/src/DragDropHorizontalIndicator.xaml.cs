/*
 * Code-behind for a user control used as a horizontal drop-position indicator; it only loads its
 * markup.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Ink;
using System.Windows.Media.Animation;

namespace Microsoft.Msn.Msntb
{
    public partial class DragDropHorizontalIndicator : UserControl
    {
        public DragDropHorizontalIndicator()
        {
            InitializeComponent();
        }
    }
}
