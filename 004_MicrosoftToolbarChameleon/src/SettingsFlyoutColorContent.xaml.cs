namespace Microsoft.Toolbar.Chameleon
{
    using System;
    using System.Collections.Generic;
    using System.Globalization;
    using System.Windows;
    using System.Windows.Controls;
    using System.Windows.Input;
    using System.Windows.Media;
    using Microsoft.Msn.PlatformExtension;
    using Microsoft.Msn.Toolbar.Common.FlyoutControl;
    using Microsoft.Msn.Toolbar.Common.ToolbarControls;
    using Microsoft.Toolbar.Chameleon.Config;

    /// <summary>
    /// This class encapsulates the logic for handling the three selectors in the
    /// color settings panel. The three configurations has a correlation, but traditional binding isn't enough to
    /// represent the goal. A user friendly representation of color has the settings:
    /// Colors : A color selector
    /// Colors enabled : A checkbox
    /// Tint : A color selector specific to the current color selection
    /// </summary>
    public partial class SettingsFlyoutColorContent : UserControl, IDisposable
    {
        /// <summary>
        /// Every value this panel persists lives under this storage path, except the values it
        /// keeps under "Background".
        /// </summary>
        private const String StoragePath = @"SettingsFlyout\Color";
        private const String SliderColorSelection = "SliderColorSelection";
        private const String ColorCodePrefix = "cs";
        private const String SceneCodePrefix = "sc";
        private const String NoneSceneCode = "non";
        private static string logColorString;
        private bool tintEnabledOnLoad;
        private string themeNameOnLoad;
        private string colorNameOnLoad;
        /// <summary>
        /// The four OnLoad fields hold the values read at construction. CancelColorThemeChanges
        /// broadcasts them again to undo a live preview.
        /// </summary>
        private Color tintValueOnLoad;

        private Color currentTint;
        private bool tintValueChanged;
        private bool themeSelectionChanged;
        private bool colorSelectionChanged;
        /// <summary>
        /// These flags record which previews were broadcast. Cancel restores only the parts whose
        /// flag is set, and only while changesCommited is false.
        /// </summary>
        private bool changesCommited;

        private ScrollableListBox colorsListBox;
        private ScrollableListBox themesListBox;
        private bool ignoreHighContrast;

        /// <summary>
        /// Initializes a new instance of the <see cref="SettingsFlyoutColorContent" /> class.
        /// </summary>
        public SettingsFlyoutColorContent()
        {
            this.InitializeComponent();

            this.colorTitle.Text = AppStrings.ColorSliderTitleText;
            this.themeTitle.Text = AppStrings.ColorThemeTitleText;
            this.enableColors.Content = AppStrings.ColorEnableColorsCheckboxText;

            // The tint shown before the user moves the slider is the one the app already holds,
            // not one derived from the slider.
            this.currentTint = App.CurrentTint;

            bool? colorsEnabled = App.Storage.GetBooleanValue(
                "Background",
                "EnableColorsCheckbox",
                true);
            // A missing stored value counts as unchecked. The slider follows the checkbox state
            // from the start.
            this.tintEnabledOnLoad = colorsEnabled ?? false;
            this.enableColors.IsChecked = this.tintEnabledOnLoad;
            this.sliderColorSelection.IsEnabled = this.tintEnabledOnLoad;
            // Handlers are attached only after the initial IsChecked is set, so loading stored
            // state does not broadcast a tint change.
            this.enableColors.Checked += new RoutedEventHandler(this.EnableColorsChecked);
            this.enableColors.Unchecked += new RoutedEventHandler(this.EnableColorsUnchecked);
            this.enableColors.KeyDown += new KeyEventHandler(this.EnableColorsKeyDown);

            this.sliderColorSelection.KeyDown += new KeyEventHandler(this.SliderColorSelectionKeyDown);

            double? sliderValue = App.Storage.GetDoubleValue(
                StoragePath,
                SliderColorSelection,
                true);
            // The value is set before ValueChanged is hooked, so restoring it does not preview or
            // set tintValueChanged. A missing value gives 0.
            this.sliderColorSelection.Value = sliderValue ?? 0d;
            // The tint to restore on cancel is derived from App.CurrentColor as it stands at load
            // time. It is not read back from storage.
            ConvertSliderValueToColor(this.sliderColorSelection.Value, out this.tintValueOnLoad);
            this.sliderColorSelection.ValueChanged += new RoutedPropertyChangedEventHandler<double>(this.SliderValueChangedHandler);

            bool? hcIgnoreValue = App.Storage.GetBooleanValue(
                "Background",
                "IgnoreHighContras",
                true);
            // LoadColors reads this flag to choose between the platform color and the stored
            // color, so it must be set before LoadColors runs.
            this.ignoreHighContrast = hcIgnoreValue ?? false;

            // LoadColors also sets the initial enableColors state for a high-contrast color, so it
            // must run after the checkbox has been initialised.
            this.LoadColors();
            this.LoadThemes();

            // The handlers are attached after both lists are filled and preselected, so the
            // initial selection is not treated as a user change.
            this.themesListBox.SelectionChanged += new SelectionChangedEventHandler(this.ThemesListBox_SelectionChanged);
            this.colorsListBox.SelectionChanged += new SelectionChangedEventHandler(this.ColorsListBox_SelectionChanged);
        }

        /// <summary>
        /// Gets the Color ID and Scene ID to be logged in ETW.
        /// </summary>
        internal static string LogColorString
        {
            get
            {
                return logColorString;
            }
        }

        /// <summary>
        /// Unhooks the mouse wheel handlers of the color and theme lists.
        /// </summary>
        public void Dispose()
        {
            // Clean up
            WindowEvents.Instance.MouseWheel -= new WindowEvents.MouseWheelHandler(
               this.themesListBox.MouseWheelEventHandler);
            // These removals undo the MouseWheel subscriptions made in LoadThemes and LoadColors,
            // which would otherwise keep the list boxes reachable from the WindowEvents singleton.
            WindowEvents.Instance.MouseWheel -= new WindowEvents.MouseWheelHandler(
               this.colorsListBox.MouseWheelEventHandler);
        }

        /// <summary>
        /// This is a part of the code is coming from the FlyoutControl. This function is called when the
        /// changes submit button is pressed.
        /// </summary>
        internal void CommitChanges()
        {
            // The tint, checkbox and slider are written on every commit, whether or not they
            // changed.
            App.Storage.SetUintValue("Background", "ToolbarBackgroundTint", App.ConvertColorToValue(this.currentTint), true);
            App.Storage.SetBooleanValue("Background", "EnableColorsCheckbox", this.enableColors.IsChecked ?? false, true);
            App.Storage.SetDoubleValue(StoragePath, SliderColorSelection, this.sliderColorSelection.Value, true);

            var themeSelectedItem = this.themesListBox.SelectedItem as ListBoxItem;
            if (themeSelectedItem != null)
            {
                var themeObject = themeSelectedItem.Tag as ColorSceneTagObject;
                // The empty Id belongs to the "none" entry. It is stored as
                // AppStrings.ColorNoneTheme, which ThemesListBox_SelectionChanged also uses for
                // that entry.
                string themeId = string.Empty;
                if (themeObject != null)
                {
                    themeId = themeObject.Id;
                    // logColorString is rebuilt here from the theme part, and the color code is
                    // appended below. Example: theme code "non" and color code "x" give
                    // "|scnon|csx".
                    logColorString = "|" + SceneCodePrefix + themeObject.Code;
                }

                App.Storage.SetStringValue("Background", "ThemeSelection", string.IsNullOrEmpty(themeId) ? AppStrings.ColorNoneTheme : themeId, true);
            }

            var colorSelectedItem = this.colorsListBox.SelectedItem as ListBoxItem;
            if (colorSelectedItem != null)
            {
                var colorObject = colorSelectedItem.Tag as ColorSceneTagObject;
                string colorId = string.Empty;
                if (colorObject != null)
                {
                    colorId = colorObject.Id;
                    logColorString = logColorString + "|" + ColorCodePrefix + colorObject.Code;
                }
                
                // The color and the high-contrast override are written only when the user picked a
                // color during this session.
                if (this.colorSelectionChanged)
                {
                    App.Storage.SetStringValue("Background", "ColorSelection", string.IsNullOrEmpty(colorId) ? App.DefaultColorName : colorId, true);
                    // A color picked while the system is in high contrast is saved as an explicit
                    // override, so later loads show it instead of the platform color.
                    if (SystemParameters.HighContrast == true)
                    {
                        Tracing.Instance.LogTrace("TraceInfo", "Chameleon", @"SettingsFlyoutColorContent\CommittChanges, Color = " + colorId + "writing to ignoreHighContrastFile, value= true");
                        App.Storage.SetBooleanValue("Background", "IgnoreHighContras", true, true);
                        PlatformApplicationBase.Current.SetApplicationColorId(colorId);
                    }
                    else
                    {
                        Tracing.Instance.LogTrace("TraceInfo", "Chameleon", @"SettingsFlyoutColorContent\CommittChanges, Color = " + colorId + "writing to ignoreHighContrastFile, value= false");
                        App.Storage.SetBooleanValue("Background", "IgnoreHighContras", false, true);
                    }
                }
            }

            // Once this is set, CancelColorThemeChanges does nothing, even if it is still called
            // when the flyout closes.
            this.changesCommited = true;
        }

        /// <summary>
        /// This is a callback function. If any of the color, theme or tint values are changed and the settings flyout
        /// is closed with the cancel button, this function is called to broadcast the original colors to the toolbar.
        /// The values are changed and saved only when the settings button is clicked and this function is not called
        /// at this point at all.
        /// </summary>
        internal void CancelColorThemeChanges()
        {
            if ((this.changesCommited == false) && (this.colorSelectionChanged == true))
            {
                // In high contrast without an override, the list showed the platform color, so
                // that color is restored with tint disabled.
                if ((this.ignoreHighContrast == false) && (SystemParameters.HighContrast == true))
                {
                    BroadcastBackgroundColor(PlatformApplicationBase.Current.ColorId, false, 0);
                }
                else
                {
                    BroadcastBackgroundColor(this.colorNameOnLoad, this.tintEnabledOnLoad, App.ConvertColorToValue(this.tintValueOnLoad));
                }
            }

            // Each restore is independent. Only the aspects that were previewed are broadcast
            // again.
            if ((this.changesCommited == false) && (this.themeSelectionChanged == true))
            {
                BroadcastBackgroundTheme(this.themeNameOnLoad);
            }

            if ((this.changesCommited == false) && (this.tintValueChanged == true))
            {
                BroadcastBackgroundTint(this.tintEnabledOnLoad, App.ConvertColorToValue(this.tintValueOnLoad));
            }
        }

        /// <summary>
        /// This is a callback function. If any of the color, theme or tint values are changed and the settings flyout
        /// is closed with the cancel button, this function is called to broadcast the original colors to the toolbar.
        /// The values are changed and saved only when the settings button is clicked and this function is not called
        /// at this point at all.
        /// </summary>
        /// <param name="sender">This an event sender.</param>
        /// <param name="e">This is an event arg.</param>
        internal void CancelColorThemeChanges(object sender, EventArgs e)
        {
            // This overload lets the cancel logic be attached directly as an event handler.
            this.CancelColorThemeChanges();
        }

        /// <summary>
        /// This function is the algorithm which would convert the color meter value into a color
        /// </summary>
        /// <param name="value">This is the slider value to convert to an actual value</param>
        /// <param name="toolbarColor">This is the resultant color based on the input slider value and the active Color</param>
        private static void ConvertSliderValueToColor(double value, out Color toolbarColor)
        {
            double lightsAverage = 0.0;
            double darksAverage = 0.0;
            double mediumsAverage = 0.0;
            // The 0..100 slider is split into six bands of 100/6 ≈ 16.667. The increment is scaled
            // so that colorChange covers exactly TintHi − TintLo over one band. Example: TintLo
            // 20, TintHi 120 gives an increment of 6.
            double metersIncrement = (App.CurrentColor.TintHi - App.CurrentColor.TintLo) / 16.666666666666668;

            // In each band one channel ramps between TintLo and TintHi while the other two stay at
            // an end. This walks the hue around the range. Values outside 0..100 match no band, so
            // all channels stay 0 before the offset.
            if ((value >= 0) && (value <= 16.666666666666668))
            {// lightsAverage varies the darkHi -> lightHi
                double meterLowerLimit = 0;
                double metersDifference = value - meterLowerLimit;
                double colorChange = metersDifference * metersIncrement;

                lightsAverage = App.CurrentColor.TintHi;
                darksAverage = App.CurrentColor.TintLo + colorChange;
                mediumsAverage = App.CurrentColor.TintLo;
            }
            else if ((value > 16.666666666666668) && (value <= 33.333333333333336))
            {// darksAverage varies from lightHi -> darkHi
                // Example: with TintLo 20 and TintHi 120, a value of 25 is 8.333 into this band,
                // which gives a change of 50. The channels become R 70, G 120, B 20, and after the
                // offset R 115, G 165, B 65.
                double meterLowerLimit = 16.666666666666668;
                double metersDifference = value - meterLowerLimit;
                double colorChange = metersDifference * metersIncrement;

                lightsAverage = App.CurrentColor.TintHi - colorChange;
                darksAverage = App.CurrentColor.TintHi;
                mediumsAverage = App.CurrentColor.TintLo;
            }
            else if ((value > 33.333333333333336) && (value <= 50))
            {// mediumsAverage varies from mediumLo -> mediumHi
                double meterLowerLimit = 33.333333333333336;
                double metersDifference = value - meterLowerLimit;
                double colorChange = metersDifference * metersIncrement;

                lightsAverage = App.CurrentColor.TintLo;
                darksAverage = App.CurrentColor.TintHi;
                mediumsAverage = App.CurrentColor.TintLo + colorChange;
            }
            else if ((value > 50) && (value <= 66.66666666666667))
            {// lightsAverage varies mediumHi -> mediumLO
                double meterLowerLimit = 50.0;
                double metersDifference = value - meterLowerLimit;
                double colorChange = metersDifference * metersIncrement;

                lightsAverage = App.CurrentColor.TintLo;
                darksAverage = App.CurrentColor.TintHi - colorChange;
                mediumsAverage = App.CurrentColor.TintHi;
            }
            else if ((value > 66.66666666666667) && (value <= 83.33333333333334))
            {
                double meterLowerLimit = 66.66666666666667;
                double metersDifference = value - meterLowerLimit;
                double colorChange = metersDifference * metersIncrement;

                lightsAverage = App.CurrentColor.TintLo + colorChange;
                darksAverage = App.CurrentColor.TintLo;
                mediumsAverage = App.CurrentColor.TintHi;
            }
            else if ((value > 83.33333333333334) && (value <= 100))
            {
                double meterLowerLimit = 83.33333333333334;
                double metersDifference = value - meterLowerLimit;
                double colorChange = metersDifference * metersIncrement;

                lightsAverage = App.CurrentColor.TintHi;
                darksAverage = App.CurrentColor.TintLo;
                mediumsAverage = App.CurrentColor.TintHi - colorChange;
            }

            // The same offset is added to all three channels after the band choice. Clamping
            // follows, so any TintLo/TintHi pair still yields bytes.
            lightsAverage += 45;
            darksAverage += 45;
            mediumsAverage += 45;

            // Clamping keeps Convert.ToByte from throwing OverflowException. Convert.ToByte also
            // rounds fractional values rather than truncating them.
            if (lightsAverage < 0)
            {
                lightsAverage = 0;
            }
            else if (lightsAverage > 255.0)
            {
                lightsAverage = 255;
            }

            if (darksAverage < 0)
            {
                darksAverage = 0;
            }
            else if (darksAverage > 255)
            {
                darksAverage = 255;
            }

            if (mediumsAverage < 0)
            {
                mediumsAverage = 0;
            }
            else if (mediumsAverage > 255)
            {
                mediumsAverage = 255;
            }

            // Alpha is always opaque here. Only EnableColorsUnchecked produces a fully transparent
            // tint.
            toolbarColor = Color.FromArgb(255, Convert.ToByte(lightsAverage), Convert.ToByte(darksAverage), Convert.ToByte(mediumsAverage));
        }

        /// <summary>
        /// This function broadcasts a notification to the core toolbar (toolbar.cs) with the actual tint color and its
        /// associated values
        /// </summary>
        /// <param name="tintEnabled">This is a boolean which determines whether the Tint is enabled</param>
        /// <param name="newToolbarColor">This the packed color of the currently selected tint</param>
        private static void BroadcastBackgroundTint(bool tintEnabled, uint newToolbarColor)
        {
            // Event id 203 carries (bool enabled, uint packed tint). The receiver expects this
            // argument order.
            Broadcaster broadcaster = PlatformApplicationBase.NativeHost.EventRegistrar.Notify_Broadcaster("ChameleonEventNode", "ChameleonEventNameSpace", 203);
            broadcaster.RaiseEvent(203, new object[] { tintEnabled, newToolbarColor });
            broadcaster = null;
        }

        /// <summary>
        /// This function broadcasts to the core toolbar (toolbar.cs) with the themename so that it can in turn change
        /// the toolbar theme colors
        /// </summary>
        /// <param name="themeId">This is the id of the theme to broadcast</param>
        private static void BroadcastBackgroundTheme(string themeId)
        {
            // Event id 201 carries a single theme id.
            Broadcaster broadcaster = PlatformApplicationBase.NativeHost.EventRegistrar.Notify_Broadcaster("ChameleonEventNode", "ChameleonEventNameSpace", 201);
            broadcaster.RaiseEvent(201, new object[] { themeId });
            broadcaster = null;
        }

        /// <summary>
        /// This function broadcasts to the core toolbar (toolbar.cs) with the color config id so that it can in
        /// turn change the toolbar colors
        /// </summary>
        /// <param name="colorId">This is the config id of the color theme to broadcast</param>
        /// <param name="tintEnabled">use tint</param>
        /// <param name="tintValue">tint value</param>
        private static void BroadcastBackgroundColor(string colorId, bool tintEnabled, uint tintValue)
        {
            // Event id 200 carries (color id, tint enabled, packed tint), so a color change also
            // re-sends the tint.
            Broadcaster broadcaster = PlatformApplicationBase.NativeHost.EventRegistrar.Notify_Broadcaster("ChameleonEventNode", "ChameleonEventNameSpace", 200);
            broadcaster.RaiseEvent(200, new object[] { colorId, tintEnabled, tintValue });
            broadcaster = null;
        }

        /// <summary>
        /// This function creates a gradient brush to display the current color that is being configured.
        /// This function is usually called when the color config file is parsed
        /// </summary>
        /// <param name="barBackground">The definition of the gradient is provided by this json object</param>
        /// <returns>The generated brush</returns>
        private static LinearGradientBrush CreateLinearGradientColorSettingBrush(List<GradientStop> barBackground)
        {
            // The gradient runs top to bottom through the horizontal centre of the sample.
            LinearGradientBrush colorGradientBrush = new LinearGradientBrush();
            colorGradientBrush.StartPoint = new Point(0.5, 0);
            colorGradientBrush.EndPoint = new Point(0.5, 1);

            foreach (GradientStop stop in barBackground)
            {
                // New stops are created rather than reusing the config's GradientStop objects,
                // because a stop can belong to only one brush's collection.
                GradientStop gradientStop = new GradientStop();
                gradientStop.Color = stop.Color;
                gradientStop.Offset = stop.Offset;
                colorGradientBrush.GradientStops.Add(gradientStop);
            }

            return colorGradientBrush;
        }

        private void LoadThemes()
        {
            this.themesListBox = new ScrollableListBox();
            this.themesListBox.IsTabStop = false;
            this.themesListBox.Margin = new Thickness(0.0, 10.0, 0.0, 0.0);
            this.themesListBox.SetValue(Grid.RowProperty, 1);
            this.themesListBox.Style = PlatformApplicationCore.Rsrc["StyleListBox"] as Style;
            this.themesListBox.ItemContainerStyle = PlatformApplicationCore.Rsrc["StyleListBoxItem"] as Style;
            Utilities.SetAutomationId(this.themesListBox, "Chameleon", "ThemeListbox");
            WindowEvents.Instance.MouseWheel += new WindowEvents.MouseWheelHandler(
               this.themesListBox.MouseWheelEventHandler);

            // The "none" entry has an empty Id. Elsewhere an empty Id is mapped to
            // AppStrings.ColorNoneTheme.
            var noneListItem = new ColorSceneTagObject();
            noneListItem.Id = string.Empty;
            noneListItem.Code = SettingsFlyoutColorContent.NoneSceneCode;
            themeNameOnLoad = App.Storage.GetStringValue("Background", "ThemeSelection", true);

            var noneVti = new VerticalTabsItem() { Content = AppStrings.ColorNoneTheme, Tag = noneListItem, IsTabStop = false, AutomationName = AppStrings.ColorNoneTheme };
            // This is the fallback when no stored theme id matches, so exactly one theme is always
            // selected.
            ListBoxItem selectedListBoxItem = noneVti;
            this.themesListBox.Items.Add(noneVti);

            int themesCounter = 0;

            foreach (var theme in SettingsConfig.Instance.Themes.Values)
            {
                var themeVti = new VerticalTabsItem() { Content = theme.Display, Tag = new ColorSceneTagObject() { Id = theme.Id, Code = theme.Code }, IsTabStop = false, AutomationName = theme.Display };

                Utilities.SetAutomationId(themeVti, "Chameleon", "ListBox-ThemeItem-" + themesCounter.ToString(CultureInfo.InvariantCulture));

                // Ordinal comparison: stored ids must match config ids exactly, including case.
                if (string.Compare(themeNameOnLoad, theme.Id, StringComparison.Ordinal) == 0)
                {
                    selectedListBoxItem = themeVti;
                }

                themesCounter++;
                this.themesListBox.Items.Add(themeVti);
            }

            // Only the selected item is a tab stop, so Tab enters the list at the current choice.
            selectedListBoxItem.IsTabStop = true;
            this.themesListBox.SelectedItem = selectedListBoxItem;

            this.themeGrid.Children.Add(this.themesListBox);
        }

        private void LoadColors()
        {
            this.colorsListBox = new ScrollableListBox();
            this.colorsListBox.IsTabStop = false;
            this.colorsListBox.Margin = new Thickness(0.0, 10.0, 0.0, 0.0);
            this.colorsListBox.SetValue(Grid.RowProperty, 1);
            this.colorsListBox.Style = PlatformApplicationCore.Rsrc["StyleListBox"] as Style;
            this.colorsListBox.ItemContainerStyle = PlatformApplicationCore.Rsrc["StyleListBoxItem"] as Style;
            Utilities.SetAutomationId(this.colorsListBox, "Chameleon", "ColorListbox");
            WindowEvents.Instance.MouseWheel += new WindowEvents.MouseWheelHandler(
              this.colorsListBox.MouseWheelEventHandler);

            this.colorNameOnLoad = App.Storage.GetStringValue("Background", "ColorSelection", true);

            // A missing or empty stored color falls back to the application default.
            if (string.IsNullOrEmpty(this.colorNameOnLoad))
            {
                this.colorNameOnLoad = App.DefaultColorName;
            }

            int colorsCounter = 0;
            string fetchColorName;
            // In high contrast without a saved override, the list preselects the platform color
            // instead of the stored one.
            if ((this.ignoreHighContrast == false) && (SystemParameters.HighContrast == true))
            {
                fetchColorName = PlatformApplicationBase.Current.ColorId;
            }
            else
            {
                fetchColorName = this.colorNameOnLoad;
            }

            foreach (var color in SettingsConfig.Instance.Colors.Values)
            {
                var colorObject = new ColorSceneTagObject();
                colorObject.Id = color.Id;
                colorObject.Code = color.Code;
                var colorSettingsListItem = new VerticalTabsItem() { Content = color.Display, Tag = colorObject, AutomationName = color.Display };
                var verticalTabsItemContent = colorSettingsListItem;
                verticalTabsItemContent.HorizontalContentAlignment = System.Windows.HorizontalAlignment.Stretch;
                verticalTabsItemContent.VerticalContentAlignment = VerticalAlignment.Stretch;
                var colorsListItemControl = new SettingsFlyoutColorControlColorItem();
                colorsListItemControl.ColorSample.Background = CreateLinearGradientColorSettingBrush(
                           color.BarBackground);
                colorsListItemControl.ColorName.Text = color.Display;
                colorSettingsListItem.AutomationName = color.Display;
                verticalTabsItemContent.Content = colorsListItemControl;
                Utilities.SetAutomationId(verticalTabsItemContent, "Chameleon", "ListBox-ColorItem-" + colorsCounter.ToString(CultureInfo.InvariantCulture));
                colorsCounter++;

                this.colorsListBox.Items.Add(colorSettingsListItem);

                // If several ids match, the last match stays selected.
                if (string.Compare(fetchColorName, color.Id, StringComparison.Ordinal) == 0)
                {
                    // This is done after adding the item into the color listbox, because this ensures that the item is 
                    // visible to the user, and gets accessibility
                    verticalTabsItemContent.IsTabStop = true;
                    this.colorsListBox.SelectedItem = colorSettingsListItem;
                    // A high-contrast color cannot be tinted, so the checkbox is forced off. Its
                    // Unchecked handler still runs here even though cancel state is not yet set
                    // up.
                    if (color.HighContrast)
                    {
                        this.enableColors.IsChecked = false;
                        this.enableColors.IsEnabled = false;
                    }
                }
                else
                {
                    // The first item is selected as a fallback, and a later exact match replaces
                    // it. If the list is empty, nothing is selected.
                    if (colorsCounter == 1)
                    {
                        verticalTabsItemContent.IsTabStop = true;
                        this.colorsListBox.SelectedItem = colorSettingsListItem;
                    }
                    else
                    {
                        verticalTabsItemContent.IsTabStop = false;
                    }
                }
            }

            this.colorGrid.Children.Add(this.colorsListBox);
        }

        private void SliderValueChangedHandler(object sender, RoutedPropertyChangedEventArgs<double> e)
        {
            EtwTrace trace = Tracing.Instance.BeginTrace("TracePerformance", "SettingsFlyoutColorContent.xaml.cs", @"Setting color");

            // The tint is recomputed against the currently selected color, which
            // ColorsListBox_SelectionChanged keeps in App.CurrentColor.
            ConvertSliderValueToColor(e.NewValue, out this.currentTint);
            // The tint is applied locally and broadcast, so the toolbar previews it before commit.
            App.SetBackgroundTint(this.sliderColorSelection.IsEnabled, this.currentTint);
            BroadcastBackgroundTint(this.sliderColorSelection.IsEnabled, App.ConvertColorToValue(this.currentTint));
            this.tintValueChanged = true;

            Tracing.EndTrace(trace);
        }

        private void ThemesListBox_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            EtwTrace trace = Tracing.Instance.BeginTrace("TracePerformance", "SettingsFlyoutColorContent.xaml.cs", @"Setting Themes");

            var lbi = this.themesListBox.SelectedItem as ListBoxItem;
            var colorObject = lbi.Tag as ColorSceneTagObject;
            string themeId = string.Empty;

            if (colorObject != null)
            {
                themeId = colorObject.Id;
            }

            if (string.IsNullOrEmpty(themeId))
            {
                themeId = AppStrings.ColorNoneTheme;
            }

            ThemeConfig themeConfig;
            // TryGetValue leaves themeConfig null for the "none" entry and for unknown ids, and
            // both broadcast the none theme.
            SettingsConfig.Instance.Themes.TryGetValue(themeId, out themeConfig);
            BroadcastBackgroundTheme(((themeConfig != null) ? themeConfig.Id : AppStrings.ColorNoneTheme));
            this.themeSelectionChanged = true;

            // Moving the single tab stop to the new selection keeps keyboard navigation entering
            // at the chosen item.
            foreach (object item in e.RemovedItems)
            {
                var cont = item as Control;
                if (cont != null)
                {
                    cont.IsTabStop = false;
                }
            }

            lbi.IsTabStop = true;
            lbi.Focus();
            Tracing.EndTrace(trace);
        }

        private void EnableColorsChecked(object sender, RoutedEventArgs e)
        {
            this.sliderColorSelection.IsEnabled = true;
            this.sliderColorSelection.IsTabStop = true;

            // The tint is applied only when high contrast is off or overridden. Otherwise checking
            // only re-enables the slider.
            if ((SystemParameters.HighContrast == false)   ||
                ((this.ignoreHighContrast == true) && (SystemParameters.HighContrast == true)))
            {
                this.tintValueChanged = true;

                ConvertSliderValueToColor(this.sliderColorSelection.Value, out this.currentTint);
                App.SetBackgroundTint(this.sliderColorSelection.IsEnabled, this.currentTint);
                BroadcastBackgroundTint(true, App.ConvertColorToValue(this.currentTint));
            }
        }

        private void EnableColorsUnchecked(object sender, RoutedEventArgs e)
        {
            this.sliderColorSelection.IsEnabled = false;
            this.sliderColorSelection.IsTabStop = false;
            this.tintValueChanged = true;
            // A fully transparent tint stands for "no tint" in both the local apply and the
            // broadcast.
            this.currentTint = Color.FromArgb(0, 0, 0, 0);

            App.SetBackgroundTint(this.sliderColorSelection.IsEnabled, this.currentTint);
            BroadcastBackgroundTint(false, App.ConvertColorToValue(this.currentTint));
        }

        private void EnableColorsKeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Enter)
            {
                // A null (indeterminate) state stays null. Otherwise Enter toggles the checkbox,
                // which in turn fires Checked or Unchecked.
                this.enableColors.IsChecked = this.enableColors.IsChecked == null ? (bool?)null : !(bool)this.enableColors.IsChecked;
                e.Handled = true;
            }
        }

        private void ColorsListBox_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            EtwTrace trace = Tracing.Instance.BeginTrace("TracePerformance", "SettingsFlyoutColorContent.xaml.cs", @"Setting Color");
            var lbi = this.colorsListBox.SelectedItem as ListBoxItem;
            var colorObject = lbi.Tag as ColorSceneTagObject;
            string colorId = string.Empty;

            if (colorObject != null)
            {
                colorId = colorObject.Id;
            }

            if (string.IsNullOrEmpty(colorId))
            {
                // An entry without an Id falls back to the default color id, both for the lookup
                // and for the broadcast.
                colorId = App.DefaultColorName;
            }

            ColorConfig colorConfig;
            SettingsConfig.Instance.Colors.TryGetValue(colorId, out colorConfig);

            if (colorConfig != null)
            {
                // App.CurrentColor must be updated before the tint is recomputed, because
                // ConvertSliderValueToColor reads TintLo and TintHi from it.
                App.CurrentColor = colorConfig;
                if (colorConfig.HighContrast == true)
                {
                    this.enableColors.IsChecked = false;
                    this.enableColors.IsEnabled = false;
                }
                else
                {
                    this.enableColors.IsEnabled = true;
                }
            }

            // With the slider disabled, currentTint keeps its last value. Disabling it through the
            // checkbox sets that value to transparent.
            if (this.sliderColorSelection.IsEnabled)
            {
                ConvertSliderValueToColor(this.sliderColorSelection.Value, out this.currentTint);
            }

            // ChangeColor receives colorConfig even when the lookup failed and it is null.
            App.ChangeColor(colorConfig, this.sliderColorSelection.IsEnabled, this.currentTint);
            BroadcastBackgroundColor(colorId, this.sliderColorSelection.IsEnabled, App.ConvertColorToValue(this.currentTint));
            this.colorSelectionChanged = true;

            foreach (object item in e.RemovedItems)
            {
                var cont = item as Control;
                if (cont != null)
                {
                    cont.IsTabStop = false;
                }
            }

            lbi.IsTabStop = true;
            lbi.Focus();
            Tracing.EndTrace(trace);
        }

        private void SliderColorSelectionKeyDown(object sender, KeyEventArgs e)
        {
            switch (e.Key)
            {
                case Key.Left:
                    // The arrow keys step by one slider unit. The slider's Minimum and Maximum
                    // bound the result.
                    this.sliderColorSelection.Value -= 1;
                    break;
                case Key.Right:
                    this.sliderColorSelection.Value += 1;
                    break;
            }
        }

        /// <summary>
        /// Contains the mapping between the config ID and the intId for color and scene
        /// </summary>
        internal class ColorSceneTagObject
        {
            private string id;
            private string code;

            /// <summary>
            /// Gets or sets the config ID for scene and color
            /// </summary>
            internal string Id
            {
                get
                {
                    return this.id;
                }

                set
                {
                    this.id = value;
                }
            }

            /// <summary>
            /// Gets or sets the intID for scene and color
            /// </summary>
            internal string Code
            {
                get
                {
                    return this.code;
                }

                set
                {
                    this.code = value;
                }
            }
        }
    }
}
