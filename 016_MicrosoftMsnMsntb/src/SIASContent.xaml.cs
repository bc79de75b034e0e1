using System.Windows;
using System.Windows.Controls;
using System.Windows.Ink;
using System.Windows.Media.Animation;
using System.Windows.Automation;
using Microsoft.Msn.Msntb.ObsidianCommon;

namespace Microsoft.Msn.Msntb
{
    /// <summary>
    /// This class represents the content of the flyout offering the Hotmail and Messenger download.
    /// </summary>
    public partial class SIASContent : UserControl
    {
        /// <summary>
        /// Constructor
        /// </summary>
        public SIASContent()
        {
            InitializeComponent();

            // globalize
            txtHotmailAndMessenger.Text = AppStrings.Instance.GetString("HotmailAndMessenger");
            // These texts must be set before the accessible name below is built from them. The
            // name joins them with no separator between parts.
            txtHotmailDesc.Text         = AppStrings.Instance.GetString("HotmailDesc");
            txtMessengerDesc.Text       = AppStrings.Instance.GetString("MessengerDesc");
            txtInstallSIAS.Text         = AppStrings.Instance.GetString("InstallSIAS");

            // The accessible name of the download button holds all the text shown in the flyout
            AutomationProperties.SetName(btnDownload, 
                                         txtHotmailAndMessenger.Text +
                                         txtHotmailDesc.Text +
                                         txtMessengerDesc.Text +
                                         txtInstallSIAS.Text +
                                         AppStrings.Instance.GetString("Download"));

            // The Later button's accessible name holds only its own label. Its visible content is
            // set by SIASFlyout.
            AutomationProperties.SetName(btnLater, AppStrings.Instance.GetString("Later"));
        }
    }
}
