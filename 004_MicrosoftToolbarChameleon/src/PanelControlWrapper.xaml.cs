namespace Microsoft.Toolbar.Chameleon
{
    using System.Collections.Generic;
    using System.Windows.Controls;
    using Microsoft.Msn.PlatformExtension;

    /// <summary>
    /// One component panel of the toolbar: the component and data its control is created from, and the place
    /// (Control, moved by Position) the control goes in, created when the panel is first shown.
    /// </summary>
    public partial class PanelControlWrapper : UserControl
    {
        public PanelControlWrapper()
        {
            this.InitializeComponent();
        }

        internal ClientData ComponentApp { get; set; }

        internal Dictionary<string, string> Data { get; set; }

        internal int Id { get; set; }
    }
}
