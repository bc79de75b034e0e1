using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Automation;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using Microsoft.Msn.PlatformExtension;
using Microsoft.Msn.Toolbar.Common.FlyoutControl;
using Microsoft.Msn.Toolbar.Common.ToolbarControls;
using Microsoft.Toolbar.Chameleon.Config;

namespace Microsoft.Toolbar.Chameleon
{
    public partial class SettingsFlyout : UserControl
    {
        /// <summary>
        /// These are the storage key and the config key for the help address.
        /// </summary>
        internal const string StoragePath = "SettingsFlyout";
        internal const string HelpUrl = "HelpUrl";

        private const string ColorType = "Color";
        private const string AboutType = "About";
        private const string UpdateType = "Update";
        private const string QualityType = "Quality";
        private const string ButtonsType = "Buttons";
        private const string AutoFillType = "AutoFill";
        private const string SearchType = "Search";

        /// <summary>
        /// The buttons and autofill tabs are both provided by the same hosted app name, and search
        /// by a different one.
        /// </summary>
        private const string ButtonsAppName = "Obsidian";
        private const string AutoFillAppName = "Obsidian";
        private const string SearchAppName = "Kiev";

        private const string SettingsFlyoutIcon = "SettingsFlyoutIcon";

        private static EtwTrace closeTrace;

        private SettingsFlyoutColorContent colorContentControl;
        private bool flyoutDeactivated;

        private int selectedPanelIndex;

        private SmallVerticalTabFlyout settingsFlyoutContent = new SmallVerticalTabFlyout();
        private VerticalTabsItem previousSelection;

        private EtwTrace vtabsSelectionChangeTrace;
        private Dictionary<string, FrameworkElement> contentCache = new Dictionary<string, FrameworkElement>();
        private App currentApp = PlatformApplicationBase.Current as App;

        /// <summary>
        /// Initializes a new SettingsFlyout object.
        /// </summary>
        public SettingsFlyout(int selectedPanelIndex)
        {
            this.InitializeComponent();

            // When a required update is pending, the flyout closes before any handlers or tabs are
            // set up. CloseSettingsFlyout then finds nothing to unhook, and the
            // colorContentControl field is null.
            if (App.UpdateType == ChameleonConstants.PlatformUpdateType.Required)
            {
                CloseSettingsFlyout();
                return;
            }

            settingsFlyoutWindow.Close += CloseSettingsFlyout;

            AutomationProperties.SetName(settingsFlyoutWindow.WindowButtonClose, AppStrings.CloseButtonTooltipText);

            currentApp.DestroyingControl += CloseSettingsFlyout;

            this.settingsFlyoutWindow.WindowButtonClose.MouseEnter += this.WindowButtonClose_MouseEnter;
            this.settingsFlyoutWindow.WindowButtonClose.MouseLeave += this.WindowButtonClose_MouseLeave;

            settingsFlyoutContent.VerticalTabsListBox.Loaded += VerticalTabsListBox_Loaded;
            settingsFlyoutContent.TitleContainerControl.Title.Loaded += Title_Loaded;

            AutomationProperties.SetName(settingsFlyoutContent.TitleContainerControl.HelpButton, AppStrings.HelpButtonTooltipText);
            // The icon file name comes from the settings config and is looked up under the
            // "Images/" folder.
            settingsFlyoutContent.TitleContainerControl.IconImage = (ImageSource)App.ResourceMgr.GetImageFile("Images/" + SettingsConfig.Instance.GetResourceStringValue(SettingsFlyoutIcon));
            AutomationProperties.SetName(settingsFlyoutContent.TitleContainerControl.Icon, settingsFlyoutContent.TitleContainerControl.TitleText);
            settingsFlyoutContent.TitleContainerControl.IconCursor = Cursors.Arrow;
            settingsFlyoutContent.TitleContainerControl.TitleText = AppStrings.SettingsFlyoutTitle;
            settingsFlyoutContent.TitleContainerControl.TitleCursor = Cursors.Arrow;
            // The title stays visible but ignores input, so it acts as a plain label.
            settingsFlyoutContent.TitleContainerControl.TitleButton.IsHitTestVisible = false; // the title text shouldn't highlight on hover.
            settingsFlyoutContent.TitleContainerControl.TitleButton.IsTabStop = false; // title text is not a tab stop.
            settingsFlyoutContent.TitleContainerControl.HelpGrid.Visibility = Visibility.Visible;
            settingsFlyoutContent.TitleContainerControl.HelpButton.Click += HelpButton_Click;
            settingsFlyoutContent.TitleContainerControl.HelpButton.MouseEnter += HelpButton_MouseEnter;
            settingsFlyoutContent.TitleContainerControl.HelpButton.MouseLeave += HelpButton_MouseLeave;

            this.settingsFlyoutWindow.Height = 460;

            // The optional tabs come first and in a fixed order. The index passed to the
            // constructor counts against this order.
            if (App.UpdateType == ChameleonConstants.PlatformUpdateType.Recommended)
            {
                VerticalTabsItem updateTabsItem = new VerticalTabsItem()
                {
                    Title = AppStrings.UpdateTitle,
                    Type = UpdateType,
                    IsTabStop = false // VerticalTabsListBox does not properly support keyboard navigation of VerticalTabsItems from two different sources.
                };
                Utilities.SetAutomationId(updateTabsItem, "Chameleon", "VerticalTabsItem-" + UpdateType);
                settingsFlyoutContent.VerticalTabsListBox.Items.Add(updateTabsItem);
            }

            // Only add the button controls if the current app supports the buttons control.
            if (currentApp.IsControlSupported(ButtonsAppName, ControlType.Buttons))
            {
                VerticalTabsItem buttonsTabsItem = new VerticalTabsItem()
                {
                    Title = AppStrings.ButtonsTitle,
                    Type = ButtonsType,
                    IsTabStop = false // VerticalTabsListBox does not properly support keyboard navigation of VerticalTabsItems from two different sources.
                };
                Utilities.SetAutomationId(buttonsTabsItem, "Chameleon", "VerticalTabsItem-" + ButtonsType);
                settingsFlyoutContent.VerticalTabsListBox.Items.Add(buttonsTabsItem);
            }

            // Only add the search control if the current app supports the search control.
            if (currentApp.IsControlSupported(SearchAppName, ControlType.SearchOptions))
            {
                VerticalTabsItem searchTabsItem = new VerticalTabsItem()
                {
                    Title = AppStrings.SearchTitle,
                    Type = SearchType,
                    IsTabStop = false // VerticalTabsListBox does not properly support keyboard navigation of VerticalTabsItems from two different sources.
                };
                Utilities.SetAutomationId(searchTabsItem, "Chameleon", "VerticalTabsItem-" + SearchType);
                settingsFlyoutContent.VerticalTabsListBox.Items.Add(searchTabsItem);
            }

            // Only add the autofill control if the current app supports the autofill control.
            if (currentApp.IsControlSupported(AutoFillAppName, ControlType.AutoFill))
            {
                VerticalTabsItem autoFillTabsItem = new VerticalTabsItem()
                {
                    Title = AppStrings.AutoFillTitle,
                    Type = AutoFillType,
                    IsTabStop = false // VerticalTabsListBox does not properly support keyboard navigation of VerticalTabsItems from two different sources.
                };
                Utilities.SetAutomationId(autoFillTabsItem, "Chameleon", "VerticalTabsItem-" + AutoFillType);
                settingsFlyoutContent.VerticalTabsListBox.Items.Add(autoFillTabsItem);
            }

            VerticalTabsItem colorTabsItem = new VerticalTabsItem()
            {
                Title = AppStrings.ColorTitle,
                Type = ColorType,
                IsTabStop = false // VerticalTabsListBox does not properly support keyboard navigation of VerticalTabsItems from two different sources.
            };
            Utilities.SetAutomationId(colorTabsItem, "Chameleon", "VerticalTabsItem-" + ColorType);
            settingsFlyoutContent.VerticalTabsListBox.Items.Add(colorTabsItem);

            VerticalTabsItem qualityTabsItem = new VerticalTabsItem()
            {
                Title = AppStrings.QualityTitle,
                Type = QualityType,
                IsTabStop = false // VerticalTabsListBox does not properly support keyboard navigation of VerticalTabsItems from two different sources.
            };
            Utilities.SetAutomationId(qualityTabsItem, "Chameleon", "VerticalTabsItem-" + QualityType);
            settingsFlyoutContent.VerticalTabsListBox.Items.Add(qualityTabsItem);

            VerticalTabsItem aboutTabsItem = new VerticalTabsItem()
            {
                Title = AppStrings.AboutTitle,
                Type = AboutType,
                IsTabStop = false // VerticalTabsListBox does not properly support keyboard navigation of VerticalTabsItems from two different sources.
            };
            Utilities.SetAutomationId(aboutTabsItem, "Chameleon", "VerticalTabsItem-" + AboutType);
            settingsFlyoutContent.VerticalTabsListBox.Items.Add(aboutTabsItem);

            // The commit buttons is common across all views of the Settings Flyout.
            UserActionFooter commitButtonsControl = new UserActionFooter();
            commitButtonsControl.okButton.Click += new RoutedEventHandler(OkButtonClick);
            commitButtonsControl.cancelButton.Click += new RoutedEventHandler(CancelButtonClick);

            // Assign the Commit buttons control to the content control.
            settingsFlyoutContent.OptionsContainerContentControl.Content = commitButtonsControl;
            // The OK and Cancel footer is shared by all tabs and stays visible whichever tab is
            // selected.
            settingsFlyoutContent.OptionsContainerContentControl.Visibility = Visibility.Visible;

            settingsFlyoutWindow.WindowContent.Content = settingsFlyoutContent;

            // Saving off the value to initialize it with after the layout is completed.
            this.selectedPanelIndex = selectedPanelIndex;

            // This handler is attached last, so the tab items added above do not raise it before
            // the flyout is fully built.
            settingsFlyoutContent.VerticalTabsListBox.SelectionChanged += VerticalTabsListBoxSelectionChanged;
        }

        /// <summary>
        /// Event that is called when the OK button has been clicked. This event handler should be implemented
        /// by any content class that is contained inside of the Settings Flyout that requires committing
        /// any changes when the OK button has been clicked.
        /// </summary>
        private event Action OkButtonClicked;

        /// <summary>
        /// Event that is called when the Cancel button has been clicked. This event handler should be implemented
        /// by any content class that is contained inside of the Settings Flyout that requires reverting
        /// any changes when the Cancel button has been clicked.
        /// </summary>
        private event Action CancelButtonClicked;

        /// <summary>
        /// Gets or sets the Tracing event to denote the settings flyout closing to calculate time spent in settings flyout
        /// </summary>
        internal static EtwTrace CloseTrace
        {
            get { return SettingsFlyout.closeTrace; }
            set { SettingsFlyout.closeTrace = value; }
        }

        /// <summary>
        /// Closes the Settings Flyout. This closes the root window and sets the stored
        /// reference to this window to null.
        /// </summary>
        internal void CloseSettingsFlyout()
        {
            // The flag makes closing run once, however many of the close window, Cancel, OK,
            // deactivation, control teardown and child callbacks fire. It is set before anything
            // else, so a handler that fires again while the window is closing returns at once.
            if (!this.flyoutDeactivated)
            {
                this.flyoutDeactivated = true;

                // Unhook the destruction event from architecture
                (PlatformApplicationBase.Current as App).DestroyingControl -= this.CloseSettingsFlyout;
                this.settingsFlyoutWindow.Close -= this.CloseSettingsFlyout;

                WindowEvents.Instance.WindowDeactivated -= OnFlyoutWindowDeactivated;

                // Unhook the window deactivated handler.
                if (this.colorContentControl != null)
                {
                    // These handlers are unhooked before Dispose, so a later deactivation or close
                    // cannot reach a disposed control.
                    WindowEvents.Instance.WindowDeactivated -= this.colorContentControl.CancelColorThemeChanges;
                    this.settingsFlyoutWindow.Close -= this.colorContentControl.CancelColorThemeChanges;
                    this.colorContentControl.Dispose();
                }

                // The trace is started here and stored in the static CloseTrace. Code elsewhere
                // that uses it can then measure the time taken to close the flyout.
                closeTrace = Tracing.Instance.BeginTrace("TracePerformance", "Chameleon", "Closing Settings Flyout");

                Flyout.Close();
            }
        }

        /// <summary>
        /// Event Handler for Title loading
        /// Verifies if a ToolTip is needed and associates it with the button
        /// </summary>
        /// <param name="sender">Object that fires the event</param>
        /// <param name="e">Event data for the event</param>
        private void Title_Loaded(object sender, RoutedEventArgs e)
        {
            // A tooltip with the full title is added only when SetTextToWidthInParent reports that
            // the title had to be fitted to the available width.
            if (FlyoutControlUtilities.SetTextToWidthInParent(settingsFlyoutContent.TitleContainerControl.Title, 0))
            {
                ToolbarToolTip.SetToolTip(settingsFlyoutContent.TitleContainerControl.Title, AppStrings.SettingsFlyoutTitle);
            }
        }

        /// <summary>
        /// Event Handler for SettingsFlyoutVertTabsListBox loaded
        /// </summary>
        /// <param name="sender">Object that fires the event</param>
        /// <param name="e">Event data for the event</param>
        private void VerticalTabsListBox_Loaded(object sender, RoutedEventArgs e)
        {
            AutomationProperties.SetName(settingsFlyoutContent.VerticalTabsListBox, settingsFlyoutContent.TitleContainerControl.TitleText);

            // The requested index is applied only once the list has loaded. Its valid range
            // depends on which optional tabs were added. With all tabs present, the order is
            // Update, Buttons, Search, AutoFill, Color, Quality, About, so 4 selects Color.
            // Without Update and Buttons, the same 4 selects About.
            settingsFlyoutContent.VerticalTabsListBox.SelectedIndex = selectedPanelIndex;

            settingsFlyoutContent.VerticalTabsListBox.Focus();
            // The deactivation handler is hooked here, after focus moves into the list, not in the
            // constructor. Each Loaded event adds the handler again, and CloseSettingsFlyout
            // removes it only once.
            WindowEvents.Instance.WindowDeactivated += OnFlyoutWindowDeactivated;
        }

        /// <summary>
        /// Changes the text in the tool tip when hovered over the help button
        /// </summary>
        /// <param name="sender">The control this event was triggered on</param>
        /// <param name="e">The event arguments</param>
        private void HelpButton_MouseEnter(object sender, MouseEventArgs e)
        {
            WindowEvents.SetToolTipText(AppStrings.HelpButtonTooltipText);
        }

        /// <summary>
        /// Method to set the tooltip text to null when the mouse leaves the help button.
        /// </summary>
        /// <param name="sender">The control this event was triggered on</param>
        /// <param name="e">The event arguments</param>
        private void HelpButton_MouseLeave(object sender, MouseEventArgs e)
        {
            WindowEvents.ClearToolTip();
        }

        /// <summary>
        /// Event Handler for 'Help' button for the flyout
        /// </summary>
        /// <param name="sender">Object that fires the event</param>
        /// <param name="e">Event data for the event</param>
        private void HelpButton_Click(object sender, RoutedEventArgs e)
        {
            // Help opens in a new foreground tab, at the address read from the settings config
            // under the HelpUrl key.
            App.Navigate(SettingsConfig.Instance.GetResourceStringValue(HelpUrl), BrowserNavConstants.NewForegroundTab);
        }

        /// <summary>
        /// Changes the text in the tool tip when hovered over the x button
        /// </summary>
        /// <param name="sender">The control this event was triggered on</param>
        /// <param name="e">The event arguments</param>
        private void WindowButtonClose_MouseEnter(object sender, MouseEventArgs e)
        {
            WindowEvents.SetToolTipText(AppStrings.CloseButtonTooltipText);
        }

        /// <summary>
        /// Method to set the tooltip text to null when the mouse leaves the x button.
        /// </summary>
        /// <param name="sender">The control this event was triggered on</param>
        /// <param name="e">The event arguments</param>
        private void WindowButtonClose_MouseLeave(object sender, MouseEventArgs e)
        {
            WindowEvents.ClearToolTip();
        }

        /// <summary>
        /// Event Handler used to populate the selected item's content container when the
        /// vertical tabs listbox's selection changes.
        /// </summary>
        /// <param name="sender">Object that fires the event.</param>
        /// <param name="e">Event data for the event.</param>
        private void VerticalTabsListBoxSelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // A selection can change to no item or to a non-tab item. In that case nothing is
            // traced, and the content stays as it was.
            VerticalTabsItem itemSelected = settingsFlyoutContent.VerticalTabsListBox.SelectedItem as VerticalTabsItem;

            if (itemSelected != null)
            {
                Tracing.Instance.LogTrace("TraceInfo", "SettingsFlyout.VerticalTabsListBoxSelectionChanged", "Selection changed to: " + itemSelected.Title);
                // This trace is ended by TabContent_Loaded. Switching to a cached tab may not
                // raise Loaded again, which leaves this trace unended.
                vtabsSelectionChangeTrace = Tracing.Instance.BeginTrace("TracePerformance", "SettingsFlyout.VerticalTabsListBoxSelectionChanged", "Selection changed to: " + itemSelected.Title);

                // Only one tab at a time is a tab stop. The previous one is dropped before the new
                // selection is marked.
                if (previousSelection != null)
                {
                    previousSelection.IsTabStop = false;
                }

                this.previousSelection = itemSelected;

                itemSelected.IsTabStop = true;
                itemSelected.Focus();

                FrameworkElement contentControl;

                // Each tab's content is built on its first selection and then reused from the
                // cache, keyed by tab type. Returning to a tab keeps its unsaved edits and does
                // not subscribe its CommitChanges to OkButtonClicked a second time.
                if (!this.contentCache.TryGetValue(itemSelected.Type, out contentControl))
                {
                    switch (itemSelected.Type)
                    {
                        case ColorType:
                            {
                                // The color content is kept in its own field as well as in the
                                // cache, so CloseSettingsFlyout can unhook its handlers and
                                // dispose it. It is only created if the Color tab was opened.
                                if (this.colorContentControl == null)
                                {
                                    this.colorContentControl = new SettingsFlyoutColorContent();
                                    this.OkButtonClicked += this.colorContentControl.CommitChanges;
                                    this.CancelButtonClicked += this.colorContentControl.CancelColorThemeChanges;

                                    // Color theme edits are reverted when the window is closed or
                                    // loses activation, not only on Cancel. Only OK commits them.
                                    this.settingsFlyoutWindow.Close += this.colorContentControl.CancelColorThemeChanges;
                                    WindowEvents.Instance.WindowDeactivated += this.colorContentControl.CancelColorThemeChanges;

                                    // The automation name is set only when the color content is
                                    // first created. Later visits reuse the cached content and
                                    // keep that name.
                                    itemSelected.AutomationName = AppStrings.ColorTitle + AppStrings.ColorSliderTitleText + AppStrings.ColorThemeTitleText;
                                }

                                contentControl = this.colorContentControl;
                                break;
                            }

                        case AboutType:
                            {
                                SettingsFlyoutAboutContent aboutContentControl = new SettingsFlyoutAboutContent();
                                // The About page can close the flyout itself through this
                                // callback. The callback runs the same once-only close path.
                                aboutContentControl.SetCloseFlyoutCallback(this.CloseSettingsFlyout);
                                contentControl = aboutContentControl;

                                // The automation name joins the visible labels and values of the
                                // About page, so a screen reader reads the whole page from the
                                // tab.
                                itemSelected.AutomationName = AppStrings.AboutTitle + AppStrings.AboutToolbarVersionTitle + aboutContentControl.toolbarVersion.Text + AppStrings.AboutSilverlightVersionTitle + aboutContentControl.silverlightVersion.Text + AppStrings.AboutOperatingSystemVersionTitle + aboutContentControl.operatingSystemVersion.Text + aboutContentControl.browserVersionTitle.Text + aboutContentControl.browserVersion.Text;

                                break;
                            }

                        case UpdateType:
                            {
                                SettingsFlyoutUpdateContent updateContentControl = new SettingsFlyoutUpdateContent();
                                this.OkButtonClicked += updateContentControl.CommitChanges;
                                // Update is subscribed to OK directly, because it is known to be
                                // commitable.
                                updateContentControl.SetCloseFlyoutCallback(this.CloseSettingsFlyout);
                                contentControl = updateContentControl;

                                itemSelected.AutomationName = AppStrings.UpdateTitle + AppStrings.UpdateAvailableText + AppStrings.UpdateGetLatestText;

                                break;
                            }

                        case QualityType:
                            {
                                contentControl = new SettingsFlyoutQualityContent();
                                // Tab content that does not implement ICommitableControl still
                                // shows. It just adds no OK handler, no close callback and no
                                // extra automation text.
                                ICommitableControl commitableQualityControl = contentControl as ICommitableControl;

                                string qualityAutomationAddition = string.Empty;
                                if (commitableQualityControl != null)
                                {
                                    commitableQualityControl.SetCloseFlyoutCallback(this.CloseSettingsFlyout);
                                    this.OkButtonClicked += commitableQualityControl.CommitChanges;
                                    qualityAutomationAddition = commitableQualityControl.GetButtonDescription();
                                }

                                itemSelected.AutomationName = AppStrings.QualityTitle + qualityAutomationAddition;

                                break;
                            }

                        case ButtonsType:
                            {
                                Dictionary<string, string> parameters = new Dictionary<string, string>();
                                // The buttons, search and autofill tabs are hosted controls
                                // created through the app. The constructor adds their tabs only
                                // when IsControlSupported reports them, and each gets an empty
                                // parameter set.
                                contentControl = currentApp.CreateControl(ButtonsAppName, ControlType.Buttons, parameters);
                                ICommitableControl commitableButtonsControl = contentControl as ICommitableControl;

                                string buttonsAutomationAddition = string.Empty;
                                if (commitableButtonsControl != null)
                                {
                                    commitableButtonsControl.SetCloseFlyoutCallback(this.CloseSettingsFlyout);
                                    this.OkButtonClicked += commitableButtonsControl.CommitChanges;
                                    buttonsAutomationAddition = commitableButtonsControl.GetButtonDescription();
                                }

                                itemSelected.AutomationName = AppStrings.ButtonsTitle + buttonsAutomationAddition;

                                break;
                            }
                        case AutoFillType:
                            {
                                Dictionary<string, string> parameters = new Dictionary<string, string>();
                                contentControl = currentApp.CreateControl(AutoFillAppName, ControlType.AutoFill, parameters);
                                ICommitableControl commitableAutoFillControl = contentControl as ICommitableControl;

                                string autoFillAutomationAddition = string.Empty;
                                if (commitableAutoFillControl != null)
                                {
                                    commitableAutoFillControl.SetCloseFlyoutCallback(this.CloseSettingsFlyout);
                                    this.OkButtonClicked += commitableAutoFillControl.CommitChanges;
                                    autoFillAutomationAddition = commitableAutoFillControl.GetButtonDescription();
                                }

                                itemSelected.AutomationName = AppStrings.AutoFillTitle + autoFillAutomationAddition;

                                break;
                            }

                        case SearchType:
                            {
                                Dictionary<string, string> parameters = new Dictionary<string, string>();
                                contentControl = currentApp.CreateControl(SearchAppName, ControlType.SearchOptions, parameters);
                                ICommitableControl commitableSearchControl = contentControl as ICommitableControl;

                                string searchAutomationAddition = string.Empty;
                                if (commitableSearchControl != null)
                                {
                                    commitableSearchControl.SetCloseFlyoutCallback(this.CloseSettingsFlyout);
                                    this.OkButtonClicked += commitableSearchControl.CommitChanges;
                                    searchAutomationAddition = commitableSearchControl.GetButtonDescription();
                                }

                                itemSelected.AutomationName = AppStrings.SearchTitle + searchAutomationAddition;

                                break;
                            }
                    }

                    // The Loaded handler is attached once, when the content is created.
                    // vtabsSelectionChangeTrace is replaced on every selection, so a Loaded event
                    // ends whichever trace is current at that moment.
                    contentControl.Loaded += TabContent_Loaded;

                    this.contentCache.Add(itemSelected.Type, contentControl);
                }

                // Assign the control's visuals to the content control.
                settingsFlyoutContent.FlyoutContentControl.Content = contentControl;
                // The flyout is resized to the same 460 height given to the window in the
                // constructor, every time the content changes.
                Flyout.Resize(460, 460);
            }
        }

        private void OnFlyoutWindowDeactivated(object src, EventArgs e)
        {
            CloseSettingsFlyout();
        }

        private void CancelButtonClick(object sender, RoutedEventArgs e)
        {
            // Cancel reverts through the subscribed handlers, which are only ever the color
            // content's. Tabs that were never opened have nothing to revert.
            if (this.CancelButtonClicked != null)
            {
                this.CancelButtonClicked();
            }

            CloseSettingsFlyout();
        }

        /// <summary>
        /// Called when the OK button has been clicked. This method raises the OkButtonClicked event.
        /// Any classes requiring setting changes of any kind should be on the event handler for
        /// that event.
        /// </summary>
        /// <param name="sender">The object that triggered the event.</param>
        /// <param name="e">Event data for the event.</param>
        private void OkButtonClick(object sender, RoutedEventArgs e)
        {
            // Each opened tab commits its changes before any usage is logged, so the log strings
            // read below show the committed state.
            if (this.OkButtonClicked != null)
            {
                this.OkButtonClicked();
            }

            // The closing "|btset" marker is written only when some settings usage was logged,
            // from the color tab or from any cached commitable content.
            bool shouldFlushSeaportBuffer = false;

            if (!string.IsNullOrEmpty(SettingsFlyoutColorContent.LogColorString))
            {
                shouldFlushSeaportBuffer = true;
                Logging.Instance.AddLogString(SettingsFlyoutColorContent.LogColorString);
            }

            // Check to see if any of the cached content implements ICommitable.
            // If it does, get it's log stream and add those entries to the Logging.
            foreach (FrameworkElement currentContentControl in contentCache.Values)
            {
                ICommitableControl commitableControl = currentContentControl as ICommitableControl;

                if (commitableControl != null)
                {
                    // A null stream means the control has nothing to log and does not set the
                    // marker. An empty list still sets it.
                    List<KeyValuePair<string, string>> controlLogEntries = commitableControl.GetSeaPortLogStream();

                    if (controlLogEntries != null)
                    {
                        foreach (KeyValuePair<string, string> logEntry in controlLogEntries)
                        {
                            // Each entry is written as "|" followed by its key and then its value,
                            // with no separator between them. A key "ab" with value "1" gives
                            // "|ab1".
                            Logging.Instance.AddLogString("|" + logEntry.Key + logEntry.Value);
                        }

                        shouldFlushSeaportBuffer = true;
                    }
                }
            }

            if (shouldFlushSeaportBuffer)
            {
                Logging.Instance.AddLogString("|btset");
            }

            // The click stream is flushed only on OK. Cancel and the other close paths log nothing
            // here.
            Logging.Instance.FlushClickStream();
            Logging.Instance.Dispose();

            CloseSettingsFlyout();
        }

        /// <summary>
        /// Called when any content has been loaded. This method ends the timing session started from VerticalTabsListBoxSelectionChanged.
        /// </summary>
        /// <param name="sender">The object that triggered the event.</param>
        /// <param name="e">Event data for the event.</param>
        private void TabContent_Loaded(object sender, RoutedEventArgs e)
        {
            // vtabsSelectionChangeTrace is always set by the time Loaded fires, because content is
            // created and shown only inside the selection handler, after the trace has begun.
            this.vtabsSelectionChangeTrace.EndTrace();
        }
    }
}
