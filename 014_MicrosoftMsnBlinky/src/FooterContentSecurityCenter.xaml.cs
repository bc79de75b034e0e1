/*
 * Sets up the security flyout's footer: the progress bar is labeled for automation by its text
 * block, and the learn-more text is underlined when the platform color id is whiteBlack or
 * blackWhite.
 */
using System;
using System.Windows;
using System.Windows.Automation;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Ink;
using System.Windows.Media.Animation;
using Microsoft.Msn.PlatformExtension;

namespace Microsoft.Msn.Blinky
{
    public partial class FooterContentSecurityCenter : UserControl
    {
        public FooterContentSecurityCenter()
        {
            InitializeComponent();
            AutomationProperties.SetLabeledBy(progresBar, txtProgressLabel);

            if (string.Equals(PlatformApplicationBase.Current.ColorId, "whiteBlack") || string.Equals(PlatformApplicationBase.Current.ColorId, "blackWhite"))
            {
                txtLearnMore.TextDecorations = TextDecorations.Underline;
            }
        }
    }
}
