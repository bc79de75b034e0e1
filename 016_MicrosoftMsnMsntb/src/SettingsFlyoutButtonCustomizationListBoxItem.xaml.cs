/*
 * List item showing one toolbar button with an enable checkbox, an image and a label. Toggling the
 * checkbox by mouse, or with Space or Enter on the item, sets the static ButtonCustomized flag and
 * selects the item. The label is cut to one row with an ellipsis, and when it is cut the full text
 * becomes its tooltip. Accessibility uses a custom automation peer.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Automation.Peers;
using System.Windows.Input;

using Microsoft.Msn.Msntb.Config;
using Microsoft.Msn.Msntb.ObsidianCommon;
using Microsoft.Msn.PlatformExtension;
using Microsoft.Msn.Toolbar.Common.FlyoutControl;

namespace Microsoft.Msn.Msntb
{
    public partial class SettingsFlyoutButtonCustomizationListBoxItem : ListBoxItem
    {
        /// <summary>
        /// Assigned by the content control; CommitChanges finds this reference in its initial list
        /// to work out the reorder index.
        /// </summary>
        private ButtonConfigBase config;

        public SettingsFlyoutButtonCustomizationListBoxItem()
        {
            InitializeComponent();
            ButtonEnabled.Checked += this.ButtonEnabled_Checked;
            ButtonEnabled.Unchecked += this.ButtonEnabled_Unchecked;
            this.ButtonLabel.Loaded += this.ButtonLabel_Loaded;
            this.KeyDown += this.SettingsFlyoutButtonCustomizationListBoxItem_KeyDown;
        }

        internal ButtonConfigBase Config
        {
            get
            {
                return config;
            }
            set
            {
                config = value;
            }
        }

        /// <summary>
        /// Set to the label text when the item is created.
        /// </summary>
        internal string AutomationName { get; set; }

        protected override AutomationPeer OnCreateAutomationPeer()
        {
            return new ButtonCustomizationListboxItemAutomationPeer(this);
        }

        private void ButtonEnabled_Unchecked(object sender, RoutedEventArgs e)
        {
            SettingsFlyoutButtonCustomizationContent.ButtonCustomized = true;
            // Selecting the item raises the list's SelectionChanged, which moves the tab stop and
            // focus to this item.
            this.IsSelected = true;
        }

        private void ButtonEnabled_Checked(object sender, RoutedEventArgs e)
        {
            SettingsFlyoutButtonCustomizationContent.ButtonCustomized = true;
            this.IsSelected = true;
        }


        private void ButtonLabel_Loaded(object sender, RoutedEventArgs e)
        {
            // Kept before the ellipsis call, so the tooltip shows the full label when that call
            // returns true.
            string text = this.ButtonLabel.Text;

            if(FlyoutControlUtilities.AddEllipsisMaxRows(ButtonLabel, 1))
            {
                ToolbarToolTip.SetToolTip(this.ButtonLabel, text);
            }
        }
                

        private void SettingsFlyoutButtonCustomizationListBoxItem_KeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Space || e.Key == Key.Enter) 
            {
                // Negating a nullable bool keeps null as null; otherwise it flips the value and
                // raises the Checked or Unchecked handler above.
                ButtonEnabled.IsChecked = !ButtonEnabled.IsChecked;    
            }
        }
    }
}
