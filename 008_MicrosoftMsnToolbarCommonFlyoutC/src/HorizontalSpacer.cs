using System.Windows.Controls;

namespace Microsoft.Msn.Toolbar.Common.FlyoutControl
{
    /// <summary>
    /// A horizontal grid row divider control.
    /// </summary>
    [System.CLSCompliant(false)]
    public partial class HorizontalSpacer : UserControl
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="HorizontalSpacer"/> class.
        /// </summary>
        public HorizontalSpacer()
        {
            // Layout and look come entirely from the XAML; no behaviour is added in code.
            this.InitializeComponent();
        }
    }
}
