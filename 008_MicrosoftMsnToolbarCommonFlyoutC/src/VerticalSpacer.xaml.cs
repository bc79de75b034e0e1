namespace Microsoft.Msn.Toolbar.Common.FlyoutControl
{
    using System;
    using System.Windows;
    using System.Windows.Controls;
    using System.Windows.Ink;
    using System.Windows.Media.Animation;

    /// <summary>
    /// Class definition for VerticalSpacer
    /// </summary>
    [System.CLSCompliant(false)]
    public partial class VerticalSpacer : UserControl
    {
        /// <summary>
        /// Initializes a new instance of the VerticalSpacer class
        /// </summary>
        public VerticalSpacer()
        {
            // All layout lives in the XAML. The code-behind only loads it.
            InitializeComponent();
        }
    }
}
