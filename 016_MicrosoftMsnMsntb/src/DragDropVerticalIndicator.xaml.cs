/*
 * A user control with no logic of its own; its appearance comes entirely from its markup.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media.Animation;

namespace Microsoft.Msn.Msntb
{
    public partial class DragDropVerticalIndicator : UserControl
    {
        /// <summary>
        /// Constructor
        /// </summary>
        public DragDropVerticalIndicator()
        {
            // Loads the paired XAML; without this call the control shows nothing.
            this.InitializeComponent();
        }
    }
}
