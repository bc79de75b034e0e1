namespace Microsoft.Toolbar.Chameleon
{
    using System.Windows.Controls;

    /// <summary>
    /// One entry of the Colour tab's list: a sample of the colour's bar gradient and its name.
    /// </summary>
    public partial class SettingsFlyoutColorControlColorItem : UserControl
    {
        public SettingsFlyoutColorControlColorItem()
        {
            this.InitializeComponent();
        }
    }
}
