using System.Windows.Browser;
using System.Windows.Controls;
using Microsoft.Msn.WLManagedExtension;

namespace Microsoft.Msn.Msntb
{
    /// <summary>
    /// Interaction logic for WLMessenger.xaml
    /// </summary>
    [System.CLSCompliantAttribute(false)]
    public partial class WLMessenger : UserControl
    {
        /// <summary>
        /// set up control
        /// </summary>
        public WLMessenger()
        {
            // Loads the title, contact list, loading animation and message; the last three share
            // row one.
            this.InitializeComponent();
        }
    }
}
