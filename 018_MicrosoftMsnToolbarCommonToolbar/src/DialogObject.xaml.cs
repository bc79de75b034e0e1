using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Automation;


using Microsoft.Msn.PlatformExtension;


namespace Microsoft.Msn.Toolbar.Common.ToolbarControls
{
    /// <summary>
    /// Define constructors methods properties for the UI object for the dialog
    /// built in UI guidelines
    /// </summary>
    public partial class DialogObject : UserControl
    {
        /// <summary>
        /// constructor initializes the class and the resource.
        /// When the "whiteBlack" color is active the dialog
        /// and the shared button resources are switched to black.
        /// </summary>
        public DialogObject()
        {
            // The theme check has to come after InitializeComponent because it edits the resources
            // that call loads.
            InitializeComponent();
            // Exact, case-sensitive match on the color id.
            if (string.Equals(PlatformApplicationBase.Current.ColorId, "whiteBlack"))
            {
                SetDialogBlackColor();
            }

        }

        /// <summary>
        /// Simple property to access the control
        /// from the application business logic.
        /// </summary>
        public Button DialogOKButton
        {
            get
            {
                // Returns null if the named element is not a Button.
                return this.OkButton as Button;
            }

        }

        /// <summary>
        /// Simple property to access the control
        /// from the application business logic.
        /// </summary>
        public Button DialogCancelButton
        {
            get
            {
                return this.CancelButton as Button;
            }

        }

        /// <summary>
        /// Simple property to access the control
        /// from the application business logic.
        /// </summary>
        public Image DialogImage
        {
            get
            {
                return this.Image as Image;
            }

        }

        /// <summary>
        /// Simple property to access the control
        /// from the application business logic.
        /// </summary>
        public TextBlock DialogText
        {
            get
            {
                return this.Text as TextBlock;
            }
        }

        /// <summary>
        /// Simple property to access the control
        /// from the application business logic.
        /// </summary>
        public CheckBox NotAgainCheckBox
        {
            get
            {
                return notAgainCheckBox as CheckBox;
            }

        }

        /// <summary>
        /// Simple property to access the control
        /// from the application business logic.
        /// </summary>
        public Button LinkButton
        {
            get
            {
                return linkButton as Button;
            }
        }


        /// <summary>
        /// Simple property to access the control
        /// from the application business logic.
        /// </summary>
        public string LinkText
        {
            get
            {
                return linkText.Text;

            }
            set
            {
                // Setting null clears the link text.
                linkText.Text = (string)value;
                return;
            }
        }

        /// <summary>
        /// Simple property to access the control
        /// from the application business logic.
        /// </summary>
        public object DialogContent
        {
            // Write-only; the content cannot be read back through this property.
            set
            {
                dialogContent.Content = value;
            }
        }

        /// <summary>
        /// Switches the dialog background and the shared button resources
        /// to black and the dialog foreground to white.
        ///  </summary>
        private void SetDialogBlackColor()
        {
            // Changes the brush instances in place, so everything that uses these brushes is
            // affected, not just this dialog.
            RadialGradientBrush dialogObject_BackgroundColor = this.Resources["DialogObject_BackgroundColor"] as RadialGradientBrush;
            if (dialogObject_BackgroundColor != null)
            {
                int i = 0;
                for (i = 0; i < dialogObject_BackgroundColor.GradientStops.Count; i++)
                {
                    dialogObject_BackgroundColor.GradientStops[i].Color = Colors.Black;
                }
            }


            //In some scenarios user clicks not ask again and reboot the system which causes
            //Dispose to set the white color theme, so we have to set the proper glossy themes 
            //in app.xaml
            LinearGradientBrush THEMEColorOpacity = PlatformApplicationBase.Current.Resources["THEMEColorOpacity"] as LinearGradientBrush;
            if (THEMEColorOpacity != null)
            {
                int j = 0;
                for (j = 0; j < THEMEColorOpacity.GradientStops.Count; j++)
                {
                    // Every stop is set to transparent black.
                    THEMEColorOpacity.GradientStops[j].Color = System.Windows.Media.Color.FromArgb((byte)0x00, (byte)0x00, (byte)0x00, (byte)0x00);
                }
            }

            RadialGradientBrush ButtonStaticGlossLeft = PlatformApplicationBase.Current.Resources["ButtonStaticGlossLeft"] as RadialGradientBrush;
            if (ButtonStaticGlossLeft != null)
            {
                int j = 0;
                for (j = 0; j < ButtonStaticGlossLeft.GradientStops.Count; j++)
                {
                    ButtonStaticGlossLeft.GradientStops[j].Color = Colors.Black;
                }
            }
            // The variable is reused for the right gloss brush, which is made black in the same
            // way.
            ButtonStaticGlossLeft = PlatformApplicationBase.Current.Resources["ButtonStaticGlossRight"] as RadialGradientBrush;
            if (ButtonStaticGlossLeft != null)
            {
                int j = 0;
                for (j = 0; j < ButtonStaticGlossLeft.GradientStops.Count; j++)
                {
                    ButtonStaticGlossLeft.GradientStops[j].Color = Colors.Black;
                }
            }

            // Foreground switches to white to stand out against the black background.
            SolidColorBrush DialogObject_ColorForeground = this.Resources["DialogObject_ColorForeground"] as SolidColorBrush;
            if (DialogObject_ColorForeground != null)
            {
                DialogObject_ColorForeground.Color = Colors.White;
            }
        }

    }
}
