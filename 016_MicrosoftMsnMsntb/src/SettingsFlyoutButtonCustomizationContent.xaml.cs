/*
 * Builds a reorderable list of toolbar buttons, each with an enable checkbox, and writes the
 * user's choices back to storage when the settings flyout commits. The constructor wires the
 * handlers, then CreateButtonList merges the configured buttons with the saved order and saved
 * disabled set into ButtonList items. The move and restore handlers and the item checkboxes set
 * the static ButtonCustomized flag, which CommitChanges reads before doing any work. CommitChanges
 * compares the list against a baseline, records log pairs, stores the new order and disabled ids,
 * and raises toolbar events. It also updates a shared registry value and the search app for the
 * rewards button.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Ink;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Animation;

using Microsoft.Msn.Msntb;
using Microsoft.Msn.Msntb.Config;
using Microsoft.Msn.Msntb.ObsidianCommon;
using Microsoft.Msn.PlatformExtension;
using Microsoft.Msn.Toolbar.Common.FlyoutControl;
using System.Globalization;
using System.Windows.Automation;
using System.Windows.Automation.Peers;

namespace Microsoft.Msn.Msntb
{
    public partial class SettingsFlyoutButtonCustomizationContent : System.Windows.Controls.UserControl, ICommitableControl, IDisposable
    {
        #region Event Logging Constants
        private const string SomeLabels = "BCSomeLabels";
        private const string AllLabels = "BCAllLabels";
        private const string NoLabels = "BCNoLabels";
        #endregion

        /// <summary>
        /// Static, so it is shared by all instances; it stays false until the first
        /// CreateButtonList finishes, and ButtonCustomized ignores writes until then.
        /// </summary>
        private static bool layoutComplete = false;
        /// <summary>
        /// Static flag read by CommitChanges; it is set from this class and from the list item
        /// checkbox handlers.
        /// </summary>
        private static bool buttonCustomized = false;
        /// <summary>
        /// Set by RestoreDefaults_Click; it makes CommitChanges compare each checkbox against the
        /// button's DefaultButton value instead of the saved disabled list.
        /// </summary>
        private bool restoredState = false;
        /// <summary>
        /// Sorted copy of the configured buttons that CreateButtonList builds. It is the baseline
        /// for the reorder check, found by reference through each item's Config.
        /// </summary>
        private List<ButtonConfigBase> initialList;

        /// <summary>
        /// Key/value pairs added on every commit that changes something, and handed out by
        /// GetSeaPortLogStream.
        /// </summary>
        private List<KeyValuePair<string, string>> logCustomizationData = new List<KeyValuePair<string, string>>();
        /// <summary>
        /// Filled before the constructor body runs; it may be null, so CreateButtonList replaces
        /// null with an empty list.
        /// </summary>
        private List<string> disabledButtons = ObsidianUtils.GetDisabledButtons(App.Storage);
        /// <summary>
        /// Button ids in their saved order; an empty list leaves each button's CurrentOrder
        /// unchanged.
        /// </summary>
        private List<string> sortedButtons = Page.GetSortedButtonList();
        private MouseWheelHandler mouseWheelHandler;

        public SettingsFlyoutButtonCustomizationContent()
        {
            InitializeComponent();
            MoveButtonUp.MouseEnter += this.MoveButtonUp_MouseEnter;
            MoveButtonUp.MouseLeave += this.MoveButtonUp_MouseLeave;
            MoveButtonDown.MouseEnter += this.MoveButtonDown_MouseEnter;
            MoveButtonDown.MouseLeave += this.MoveButtonDown_MouseLeave;
            MoveButtonUp.Click += this.MoveButtonUp_Click;
            MoveButtonDown.Click += this.MoveButtonDown_Click;
            RestoreDefaults.Click += this.RestoreDefaults_Click;
            // Subscribed before CreateButtonList selects index 0, so that first selection runs the
            // handler that enables the move buttons.
            ButtonList.SelectionChanged += this.ButtonList_SelectionChanged;

            // Disable up/down buttons to start with
            MoveButtonDown.IsEnabled = false;
            MoveButtonUp.IsEnabled = false;
           
            // Localize strings
            ButtonCustomizationHeader.Text = AppStrings.Instance.GetString("BCHeader");
            RestoreDefaultsLabel.Text = AppStrings.Instance.GetString("BCRestoreDefaults");
            AutomationProperties.SetName(MoveButtonUp, AppStrings.Instance.GetString("MoveUp"));
            AutomationProperties.SetName(MoveButtonDown, AppStrings.Instance.GetString("MoveDown"));
            
            // Runs after the handlers are attached and the strings are set, and before the wheel
            // handler is created around the filled list.
            CreateButtonList();

            // Create mousewheelhandler that will glue scrolling to a control
            this.mouseWheelHandler = new MouseWheelHandler(ButtonList);
            // WindowEvents is a singleton, so this subscription holds the control until Dispose
            // removes it.
            WindowEvents.Instance.MouseWheel += this.MouseWheelEventHandler;
        }

        #region Properties
        /// <summary>
        /// Writes made before layoutComplete is true are dropped. This discards the Checked events
        /// raised while CreateButtonList first sets each checkbox, so loading the list alone never
        /// counts as a customization.
        /// </summary>
        internal static bool ButtonCustomized
        {
            get
            {
                return buttonCustomized;
            }

            set
            {
                if (layoutComplete)
                {
                    buttonCustomized = value;
                }
            }
        }
        #endregion

        #region Methods
        public void Dispose()
        {
            WindowEvents.Instance.MouseWheel -= this.MouseWheelEventHandler;
        }

        /// <summary>
        /// Does nothing unless ButtonCustomized is true. Items are walked in display order; a
        /// button that was off in the baseline and is now checked adds its ButtonCode to disabled,
        /// and one that was on and is now unchecked adds it to enabled.
        /// </summary>
        public void CommitChanges()
        {
            #region Check for changes
            if (ButtonCustomized)
            {
                // Get the order of the buttons
                List<string> sortedButtonList = new List<string>();
                List<string> disabledButtonList = new List<string>();
                bool isRewardsDisabled = false;
                int currentIndex = 0;
                int initialIndex = 0;
                bool layout = false;
                StringBuilder disabled = new StringBuilder();
                StringBuilder enabled = new StringBuilder();


                foreach (SettingsFlyoutButtonCustomizationListBoxItem ButtonItem in ButtonList.Items)
                {
                    bool isChecked = ButtonItem.ButtonEnabled.IsChecked.GetValueOrDefault(false);
                    // The position in initialList is compared with the display position further
                    // down. Example: initialList is A,B,C and the user moved C up to give A,C,B;
                    // at C, currentIndex is 1 and initialIndex is 2, so layout becomes true.
                    initialIndex = initialList.IndexOf(ButtonItem.Config);

                    // After restore defaults, the baseline is the button's DefaultButton value
                    // rather than the disabledButtons list.
                    if (restoredState == true)
                    {
                        if (!initialList[initialIndex].DefaultButton && isChecked != false)
                        {
                            disabled.Append(string.Format(CultureInfo.InvariantCulture, "{0},", ButtonItem.Config.ButtonCode));
                        }
                        else if (initialList[initialIndex].DefaultButton && !isChecked)
                        {
                            enabled.Append(string.Format(CultureInfo.InvariantCulture, "{0},", ButtonItem.Config.ButtonCode));
                        }
                    }
                    else
                    {
                        initialIndex = initialList.IndexOf(ButtonItem.Config);

                        if (disabledButtons.Contains(ButtonItem.Config.Id) && isChecked != false)
                        {
                            disabled.Append(string.Format(CultureInfo.InvariantCulture, "{0},", ButtonItem.Config.ButtonCode));
                        }
                        else if (!disabledButtons.Contains(ButtonItem.Config.Id) && !isChecked)
                        {
                            enabled.Append(string.Format(CultureInfo.InvariantCulture, "{0},", ButtonItem.Config.ButtonCode));
                        }
                    }

                    // we need to establish if any layout was changed.
                    // this is done by checking the index change assuming the list order stored in SettingsConfig was correct.
                    if (layout == false && (initialIndex != currentIndex))
                    {
                        layout = true;
                    }

                    // Every unchecked item is stored as disabled, whether it changed or not; an
                    // unchecked item of Rewards type raises the rewards flag.
                    if (!isChecked)
                    {
                        disabledButtonList.Add(ButtonItem.Config.Id);
                        if (ButtonItem.Config.Type == ButtonConfigType.Rewards)
                        {
                            isRewardsDisabled = true;
                        }
                    }

                    sortedButtonList.Add(ButtonItem.Config.Id);
                    currentIndex++;
                }
                // rs is 1 when restore defaults was used, and ro is 1 when any item sits at a
                // different index than in initialList.
                this.logCustomizationData.Add(new KeyValuePair<string, string>("rs", this.restoredState == true ? "1" : "0"));
                this.logCustomizationData.Add(new KeyValuePair<string, string>("ro", layout == true ? "1" : "0"));
                if (disabled.Length > 0)
                {
                    // Drops the trailing separator, so "X,Y," becomes "X,Y"; an empty builder is
                    // logged as an empty string.
                    disabled.Remove(disabled.Length - 1, 1); // remove the last comma
                }
                this.logCustomizationData.Add(new KeyValuePair<string, string>("vs", disabled.ToString()));
                if (enabled.Length > 0)
                {
                    enabled.Remove(enabled.Length - 1, 1);
                }
                this.logCustomizationData.Add(new KeyValuePair<string, string>("nv", enabled.ToString()));
                #endregion

                // Set buttons config values in settings config so that the settings config can be saved (persisted)
                App.Storage.SetMultiStringValue("ButtonOverride", "Disabled", disabledButtonList, true);
                App.Storage.SetMultiStringValue("ButtonOverride", "Order", sortedButtonList, true);

                // Indicate that channel's buttons were updated
                ToolbarEvents.Instance.FireChannelButtonsUpdated();

                // Indicate that all buttons were updated
                ToolbarEvents.Instance.FireOnButtonCustomizationComplete();

                // check if rewards button is disabled to disable it in search slider
                if (isRewardsDisabled)
                {
                    // The DWORD value 1 or 0 follows whether any rewards button ended up
                    // unchecked, and the search app is told the same through a broadcast.
                    PlatformApplicationBase.NativeHost.SharedRegistry.SetDWORDValue("SearchApp\\RewardsButton", "Disable", 1);
                    DisableRewardsButtonInSearchSlider(true);
                }
                else
                {
                    PlatformApplicationBase.NativeHost.SharedRegistry.SetDWORDValue("SearchApp\\RewardsButton", "Disable", 0);
                    DisableRewardsButtonInSearchSlider(false);
                }
            }
        }

        /// <summary>
        /// Returns the live list, not a copy, so entries from earlier commits remain in it.
        /// </summary>
        public List<KeyValuePair<string, string>> GetSeaPortLogStream()
        {
            return this.logCustomizationData;
        }

        /// <summary>
        /// The callback is neither stored nor invoked.
        /// </summary>
        public void SetCloseFlyoutCallback(System.Action callback)
        {

        }

        public string GetButtonDescription()
        {
            return ButtonCustomizationHeader.Text;
        }

        /// <summary>
        /// Raises ToggleRewardsButton through the native host's broadcaster for the search app
        /// node, passing isHidden as its single argument.
        /// </summary>
        private static void DisableRewardsButtonInSearchSlider(bool isHidden)
        {
            Broadcaster b = PlatformApplicationBase.NativeHost.EventRegistrar.Notify_Broadcaster("SearchAppEventNode", "SearchAppEventNamespace", SearchAppEvent.ToggleRewardsButton);
            b.RaiseEvent(SearchAppEvent.ToggleRewardsButton, new object[] { isHidden });
            b = null;
        }

        /// <summary>
        /// Rebuilds the list items from SettingsConfig; it is called once by the constructor and
        /// again by RestoreDefaults_Click after the items are cleared.
        /// </summary>
        private void CreateButtonList()
        {
            if (this.sortedButtons == null)
            {
                this.sortedButtons = new List<string>();
            }

            if (this.disabledButtons == null)
            {
                this.disabledButtons = new List<string>();
            }

            // Only the list is copied. Its elements are reference types, since their properties
            // are assigned through the indexer below, so CurrentOrder changes also reach the
            // objects held by SettingsConfig.
            this.initialList = new List<ButtonConfigBase>(SettingsConfig.Instance.ButtonList);
            // Each button gets its position in sortedButtons as CurrentOrder, e.g. saved order B,A
            // gives A 1 and B 0; ids missing from sortedButtons keep their previous value.
            for (int i = 0; i < this.initialList.Count; i++)
            {
                for (int j = 0; j < this.sortedButtons.Count; j++)
                {
                    if (this.initialList[i].Id == this.sortedButtons[j])
                    {
                        this.initialList[i].CurrentOrder = j;
                        break;
                    }
                }
            }

            Utilities.InsertionSort<ButtonConfigBase>(this.initialList);
            // On Windows XP, the two messenger buttons of the WindowsLiveCommon type get no list
            // item, so they are not saved in the order list either.
            bool xp = ObsidianHelper.IsWinXP();
            int index = 0;
            foreach (ButtonConfigBase buttonConfig in this.initialList)
            {
                // Skip messenger buttons on Windows XP
                if (buttonConfig.Type == ButtonConfigType.WindowsLiveCommon && xp&&
                    (buttonConfig.Id == "ShareMsgr" || buttonConfig.Id == "Messenger"))
                {
                    continue;
                }

                // Create a listbox item object
                SettingsFlyoutButtonCustomizationListBoxItem ButtonItem = new SettingsFlyoutButtonCustomizationListBoxItem();

                // Store command config
                ButtonItem.Config = buttonConfig;

                // Set active
                ButtonItem.ButtonEnabled.IsChecked = !this.disabledButtons.Contains(buttonConfig.Id);

                // Set title text
                ButtonItem.ButtonLabel.Text = buttonConfig.Title + " - " + buttonConfig.Tooltip;

                // Set image
                ButtonItem.ButtonImage.Source = (ImageSource)App.ResourceMgr.GetImageFile("Images/" + buttonConfig.Image);

                ButtonItem.IsTabStop = false;
                // index rises only for items that are added, so automation ids stay consecutive
                // even when XP buttons are skipped.
                ObsidianHelper.SetAutomationId(ButtonItem, "ButtonItem" + index++);
                ButtonItem.AutomationName = ButtonItem.ButtonLabel.Text;
                // Add button item to button list for all custom buttons
                ButtonList.Items.Add(ButtonItem);
            }

            // Selecting the first item raises SelectionChanged, which sets up the move buttons and
            // the tab stop.
            if (ButtonList.Items.Count > 0)
                ButtonList.SelectedIndex = 0;

            // Set last, so the Checked events raised while the checkboxes were set above were
            // ignored by ButtonCustomized.
            layoutComplete = true;
        }

        private void MoveButtonDown_MouseLeave(object sender, System.Windows.Input.MouseEventArgs e)
        {
            WindowEvents.ClearToolTip();
        }

        private void MoveButtonUp_MouseLeave(object sender, System.Windows.Input.MouseEventArgs e)
        {
            WindowEvents.ClearToolTip();
        }

        private void MoveButtonDown_MouseEnter(object sender, System.Windows.Input.MouseEventArgs e)
        {
            WindowEvents.SetToolTipText(AppStrings.Instance.GetString("MoveDown"));
        }

        private void MoveButtonUp_MouseEnter(object sender, System.Windows.Input.MouseEventArgs e)
        {
            WindowEvents.SetToolTipText(AppStrings.Instance.GetString("MoveUp"));
        }

        /// <summary>
        /// Moves the selected item one place down by removing and reinserting it. Removal clears
        /// the selection, so selecting the new index is queued on the dispatcher and runs after
        /// this handler returns.
        /// </summary>
        private void MoveButtonDown_Click(object sender, RoutedEventArgs e)
        {
            // Save off the current item
            SettingsFlyoutButtonCustomizationListBoxItem SelectedButtonItem = ButtonList.SelectedItem as SettingsFlyoutButtonCustomizationListBoxItem;

            if (SelectedButtonItem != null)
            {
                int selectedIndex = ButtonList.SelectedIndex;
                // The last item cannot move down; with 5 items only indexes 0 to 3 move.
                if (selectedIndex < ButtonList.Items.Count - 1)
                {
                    // Move the item down one
                    ButtonList.Items.RemoveAt(selectedIndex);
                    selectedIndex++;
                    ButtonList.Items.Insert(selectedIndex, SelectedButtonItem);
                    PlatformApplicationBase.Current.RootVisual.Dispatcher.BeginInvoke(new Action<int>(SelectNewButtonListIndex), new object[] { selectedIndex });
                    ButtonCustomized = true;
                }
            }
        }

        private void MoveButtonUp_Click(object sender, RoutedEventArgs e)
        {
            // Save off the current item
            SettingsFlyoutButtonCustomizationListBoxItem SelectedButtonItem = ButtonList.SelectedItem as SettingsFlyoutButtonCustomizationListBoxItem;

            if (SelectedButtonItem != null)
            {
                int selectedIndex = ButtonList.SelectedIndex;
                // The first item cannot move up.
                if (selectedIndex > 0)
                {
                    // Move the item up one
                    ButtonList.Items.RemoveAt(selectedIndex);
                    selectedIndex--;
                    ButtonList.Items.Insert(selectedIndex, SelectedButtonItem);
                    PlatformApplicationBase.Current.RootVisual.Dispatcher.BeginInvoke(new Action<int>(SelectNewButtonListIndex), new object[] { selectedIndex });
                    ButtonCustomized = true;
                }
            }
        }

        private void SelectNewButtonListIndex(int selectedIndex)
        {
            ButtonList.SelectedIndex = selectedIndex;          
        }

        /// <summary>
        /// Enables the move buttons from the selected index; with 5 items, index 0 disables Up and
        /// index 4 disables Down. Only the selected item stays a tab stop and takes focus, while
        /// items that lost the selection stop being tab stops.
        /// </summary>
        private void ButtonList_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // Move up/down buttons
            if (ButtonList.SelectedIndex == 0)
            {
                MoveButtonUp.IsEnabled = false;
            }
            else
            {
                MoveButtonUp.IsEnabled = true;
            }

            if (ButtonList.SelectedIndex == ButtonList.Items.Count - 1)
            {
                MoveButtonDown.IsEnabled = false;
            }
            else
            {
                MoveButtonDown.IsEnabled = true;
            }

            ListBoxItem item = this.ButtonList.SelectedItem as ListBoxItem;
            if (item != null)
            {
                foreach (object removedItem in e.RemovedItems)
                {
                    Control con = removedItem as Control;
                    if (con != null)
                        con.IsTabStop = false;
                }
                item.IsTabStop = true;
                item.Focus();

            }
        }
        
        /// <summary>
        /// Resets every configured button to its InitialOrder and marks non-default buttons as
        /// disabled. Clearing sortedButtons keeps CreateButtonList from overwriting the reset
        /// orders before it rebuilds the items.
        /// </summary>
        private void RestoreDefaults_Click(object sender, RoutedEventArgs e)
        {
            this.disabledButtons.Clear();
            foreach (ButtonConfigBase button in SettingsConfig.Instance.ButtonList)
            {
                button.CurrentOrder = button.InitialOrder;
                if (!button.DefaultButton)
                {
                    this.disabledButtons.Add(button.Id);
                }
            }

            this.sortedButtons.Clear();
            this.ButtonList.Items.Clear();
            CreateButtonList();

            // Both are set after the rebuild; layoutComplete is already true, so ButtonCustomized
            // takes the value and the next commit compares against defaults.
            restoredState = true;
            ButtonCustomized = true;
        }

        private void MouseWheelEventHandler(object source, PlatformExtension.MouseWheelEventArgs e)
        {
            // The wheel delta is scaled by the system scroll multiple before it is passed to the
            // handler bound to ButtonList.
            this.mouseWheelHandler.HandleMouseWheelEvent(e.ZDelta * App.SystemInformation.GetMouseWheelScrollMultiple);
        }
        #endregion
    }
}
