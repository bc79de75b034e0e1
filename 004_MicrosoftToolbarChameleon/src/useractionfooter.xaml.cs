/*
 * Sets the OK and Cancel button captions from AppStrings and gives each button the same text as
 * its UI Automation name.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media.Animation;
using System.Windows.Automation;

using Microsoft.Toolbar.Chameleon.Config;

namespace Microsoft.Toolbar.Chameleon
{
    /// <summary>
    /// The OK / Cancel buttons at the bottom of the window
    /// </summary>
    public partial class UserActionFooter : UserControl
    {
        #region Constructors
        /// <summary>
        /// Constructor
        /// </summary>
        public UserActionFooter()
        {
            // Must run first, since the named buttons are created by the XAML load.
            InitializeComponent();
            this.okButton.Content = AppStrings.OkButtonText;
            // Keeps the screen-reader name identical to the visible caption.
            AutomationProperties.SetName(okButton, AppStrings.OkButtonText);

            this.cancelButton.Content = AppStrings.CancelButtonText;
            AutomationProperties.SetName(cancelButton, AppStrings.CancelButtonText);
        }
        #endregion
    }
}
