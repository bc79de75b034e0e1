/*
 * Wraps button content defined in XAML: a text block and an icon image. The text block is handed
 * out whole, so callers can change its text or style directly, while the icon source is passed
 * straight through to the image.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Media.Animation;
using System.Windows.Automation;
namespace Microsoft.Msn.Toolbar.Common.ToolbarControls
{
    [System.CLSCompliant(false)]
    public partial class ButtonContentExtender : UserControl
    {
        public ButtonContentExtender()
        {
            // Must run before ButtonText or ButtonIconSource is used, because it creates the named
            // elements they return.
            InitializeComponent();
        }

        /// <summary>
        /// Exposing ButtonText as public property
        /// </summary>
        public TextBlock ButtonText { get { return buttonText; } }

        /// <summary>
        /// Exposing ButtonImage as public property
        /// </summary>
        public ImageSource ButtonIconSource
        {
            get
            {
                return buttonIcon.Source;
            }

            set
            {
                buttonIcon.Source = value;
            }
        }
    }
}
