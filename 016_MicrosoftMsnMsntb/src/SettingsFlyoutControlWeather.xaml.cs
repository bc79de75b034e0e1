/*
 * Settings panel for the weather flyout where the user picks Fahrenheit or Celsius, types a city
 * or ZIP, searches a web service for matching locations, and picks one from a list that can also
 * show configured locations or stored history. A search starts on the UI thread in
 * SearchWeatherLocation and builds its request URL on a thread-pool thread in
 * PerformLocationLookup. OnLocationSearchResponse receives the reply through the download manager,
 * and UpdateListBox rebuilds the list on the list box's dispatcher. One list box holds configured
 * locations, history or search results, and each filling path clears it first. Keyboard focus in
 * the list follows a single item tab stop tracked by itemIndex. Location and unit choices are
 * passed on to the owning WeatherFlyout.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Net;
using System.Text;
using System.Threading;
using System.Windows;
using System.Windows.Automation;
using System.Windows.Automation.Peers;
using System.Windows.Controls;
using System.Windows.Input;
using System.Xml;
using System.Xml.Linq;
using Microsoft.Msn.Msntb.Config;
using Microsoft.Msn.Msntb.Tasks;
using Microsoft.Msn.Msntb.ObsidianCommon;
using Microsoft.Msn.PlatformExtension;
using Microsoft.Msn.Toolbar.Common.FlyoutControl;
using Microsoft.Msn.Toolbar.Common.ToolbarControls;

namespace Microsoft.Msn.Msntb
{
    [CLSCompliant(false)]
    public partial class SettingsFlyoutControlWeather : UserControl
    {
        /// <summary>
        /// Value name, under the "Weather" storage section and in the isolated system store, where
        /// location history strings are kept. GetPreviousLocations reads it and
        /// ClearLocations_Click overwrites it.
        /// </summary>
        private const string weatherLocaltionHistory = "LocationHistory";
        /// <summary>
        /// Padding subtracted from a button's ActualWidth before its label is fitted, so a 120-wide
        /// button leaves 100 for its text.
        /// </summary>
        private const int TextBuffer = 20;
        
        /// <summary>
        /// Holds "C" or "F". SetInitialValues loads it from storage and the unit click handlers
        /// change it. Search results are converted into this unit, and ChangeSearchTemperatureUnits
        /// converts shown rows into it.
        /// </summary>
        private string currentTemperatureUnit;
        /// <summary>
        /// Owning flyout. Every list item is built with it, and it is told about chosen locations
        /// and unit changes.
        /// </summary>
        private WeatherFlyout mainFlyout;
        /// <summary>
        /// Index of the list item that currently owns the list's single tab stop, or -1 before
        /// anything is selected. The mouse handler uses it to find the item whose tab stop must be
        /// cleared.
        /// </summary>
        private int itemIndex = -1;
        /// <summary>
        /// Per-search bundle that travels with the download request from the worker side back to
        /// UpdateListBox. It holds the original request data, the parsed results and a failure
        /// flag.
        /// </summary>
        internal class LocationSearchState
        {
            /// <summary>
            /// OnLocationSearchResponse sets this to true before processing and clears it only once
            /// processing completes. An exception therefore leaves it set, and UpdateListBox then
            /// shows the service-down text.
            /// </summary>
            private bool errorEncountered;
            private SettingsFlyoutControlWeather.StateInfo stateInfo;
            /// <summary>
            /// Null when the reply text was empty. Empty when the reply had no weather element with
            /// a code, or was not well-formed XML.
            /// </summary>
            private List<SettingsFlyoutControlWeather.LocationWeather> locWeather;
            
            internal bool ErrorEncountered
            {
                get
                {
                    return errorEncountered;
                }
                set
                {
                    errorEncountered = value;
                }
            }
            
            internal SettingsFlyoutControlWeather.StateInfo StateInfo
            {
                get
                {
                    return stateInfo;
                }
                set
                {
                    stateInfo = value;
                }
            }
            
            internal List<SettingsFlyoutControlWeather.LocationWeather> LocWeather
            {
                get
                {
                    return locWeather;
                }
                set
                {
                    locWeather = value;
                }
            }
        }
        
        /// <summary>
        /// One location parsed from a search reply, holding values ready to be copied into a list
        /// item.
        /// </summary>
        internal class LocationWeather
        {
            private string weatherLocationName;
            private string weatherLocationCode;
            /// <summary>
            /// Holds either the converted number formatted with the invariant culture or the
            /// localized not-available string, so it is not always numeric.
            /// </summary>
            private string temperature;
            private string degreeType;
            /// <summary>
            /// Zero when the reply has no parsable sky code. UpdateListBox uses it to choose the
            /// sun/moon and condition images.
            /// </summary>
            private int skyCode;
            
            internal string WeatherLocationName
            {
                get
                {
                    return weatherLocationName;
                }
                set
                {
                    weatherLocationName = value;
                }
            }
            
            internal string WeatherLocationCode
            {
                get
                {
                    return weatherLocationCode;
                }
                set
                {
                    weatherLocationCode = value;
                }
            }
            
            internal string Temperature
            {
                get
                {
                    return temperature;
                }
                set
                {
                    temperature = value;
                }
            }
            
            internal string DegreeType
            {
                get
                {
                    return degreeType;
                }
                set
                {
                    degreeType = value;
                }
            }
            
            internal int SkyCode
            {
                get
                {
                    return skyCode;
                }
                set
                {
                    skyCode = value;
                }
            }
        }
        
        /// <summary>
        /// Input to one lookup: the trimmed search text and the list box whose Dispatcher is used
        /// to get back to the UI thread.
        /// </summary>
        internal class StateInfo
        {
            private string cityZip;
            
            private ListBox userControl;
            
            internal string CityZip
            {
                get
                {
                    return cityZip;
                }
                set
                {
                    cityZip = value;
                }
            }
            
            internal ListBox UserControl
            {
                get
                {
                    return userControl;
                }
                set
                {
                    userControl = value;
                }
            }
        }

        /// <summary>
        /// Matches UpdateListBox so that method can be queued through Dispatcher.BeginInvoke with
        /// the search state as its argument.
        /// </summary>
        private delegate void OneArgDelegate(LocationSearchState arg);

        /// <summary>
        /// Wires the handlers and loads the unit and labels. It then either fills the list from the
        /// configured location list or, when there is none, switches to the search visual state.
        /// </summary>
        public SettingsFlyoutControlWeather(WeatherFlyout mainFlyout)
        {
            InitializeComponent();
            Loaded += new RoutedEventHandler(this.SettingsFlyoutControlWeather_Loaded);

            // The list box itself stays out of tab order. Keyboard focus reaches the list only
            // through the one item whose IsTabStop is set.
            this.WeatherLocation.VerticalTabsListBox.IsTabStop = false;

            this.WeatherLocation.VerticalTabsListBox.KeyUp += new System.Windows.Input.KeyEventHandler(this.VerticalTabsListBox_KeyUp);
            this.WeatherLocation.VerticalTabsListBox.MouseLeftButtonUp += new System.Windows.Input.MouseButtonEventHandler(this.VerticalTabsListBox_MouseLeftButtonUp);
            this.WeatherLocation.VerticalTabsListBox.SelectionChanged += new System.Windows.Controls.SelectionChangedEventHandler(this.VerticalTabsListBox_SelectionChanged);            
            // Must be assigned before the list is filled below, because each list item takes the
            // flyout in its constructor.
            this.mainFlyout = mainFlyout;
            // Sets currentTemperatureUnit from storage, which later conversions in this class rely
            // on.
            this.SetInitialValues();
            this.SearchButton.Click += new System.Windows.RoutedEventHandler(this.SearchButton_Click);
            this.ClearLocations.Click += new System.Windows.RoutedEventHandler(this.ClearLocations_Click);
            this.CityZip.MouseLeftButtonUp += new System.Windows.Input.MouseButtonEventHandler(this.CityZip_MouseLeftButtonUp);
            this.CityZip.LostFocus += new System.Windows.RoutedEventHandler(this.CityZip_LostFocus);
            this.CityZip.KeyDown += new System.Windows.Input.KeyEventHandler(this.CityZip_KeyDown);
            this.CityZip.GotFocus += new System.Windows.RoutedEventHandler(this.CityZip_GotFocus);
            this.CityZip.Loaded += new RoutedEventHandler(this.OnCityZipLoaded);

            this.Fahrenheit.Click += new RoutedEventHandler(this.Fahrenheit_Click);
            this.Celcius.Click += new RoutedEventHandler(this.Celcius_Click);

            // A null configured list means there are no saved locations. The search state is shown
            // and the list is left as loaded from XAML.
            if (SettingsConfig.Instance.WeatherSettings.LocationList == null)
            {
                VisualStateManager.GoToState(this, this.ShowSearch.Name, true);
            }
            else if (SettingsConfig.Instance.WeatherSettings.LocationList != null)
            {
                this.WeatherLocation.VerticalTabsListBox.Items.Clear();

                // Each configured entry becomes a row with a name and code only. No temperature or
                // images are set on this path.
                for (int i = 0; i < SettingsConfig.Instance.WeatherSettings.LocationList.Count; i++)
                {
                    SettingsFlyoutControlWeatherListBoxItem settingsFlyoutControlWeatherListBoxItem = new SettingsFlyoutControlWeatherListBoxItem(this.mainFlyout);
                    settingsFlyoutControlWeatherListBoxItem.Location.Text = SettingsConfig.Instance.WeatherSettings.LocationList[i].LocationName;
                    settingsFlyoutControlWeatherListBoxItem.WeatherCode = SettingsConfig.Instance.WeatherSettings.LocationList[i].LocationCode;
                    ListBoxItem item = new ListBoxItem { HorizontalContentAlignment = HorizontalAlignment.Stretch, VerticalContentAlignment = VerticalAlignment.Stretch, Content = settingsFlyoutControlWeatherListBoxItem };
                    item.IsTabStop = false;
                    this.WeatherLocation.VerticalTabsListBox.Items.Add(item);
                    AutomationProperties.SetName(item, settingsFlyoutControlWeatherListBoxItem.Location.Text);
                }

                this.CityZip.IsTabStop = false;

                // Selects the first row and gives it the tab stop, keeping itemIndex in step with
                // that choice.
                if (this.WeatherLocation.VerticalTabsListBox.Items.Count > 0)
                {
                    ListBoxItem firstItem = this.WeatherLocation.VerticalTabsListBox.Items[0] as ListBoxItem;
                    this.WeatherLocation.VerticalTabsListBox.SelectedItem = firstItem;
                    firstItem.IsTabStop = true;
                    itemIndex = 0;
                }
                                
                this.NoResults.Visibility = Visibility.Collapsed;
                VisualStateManager.GoToState(this, this.HideSearch.Name, true);

                // While the list shows configured locations, the clear-history button is hidden.
                this.ClearLocations.Visibility = Visibility.Collapsed;
            }
            
            // Each automation name joins the Degree heading with the option text, so a screen
            // reader announces both together.
            AutomationProperties.SetName(this.Fahrenheit, AppStrings.Instance.GetString("SettingsDegree") + AppStrings.Instance.GetString("FahenheitDegree"));
            AutomationProperties.SetName(this.Celcius, AppStrings.Instance.GetString("SettingsDegree") + AppStrings.Instance.GetString("CelciusDegree"));
            AutomationProperties.SetName(this.FindNewLocation, AppStrings.Instance.GetString("SettingsFindNewLocation"));
            AutomationProperties.SetName(this.CityZip, AppStrings.Instance.GetString("SettingsCitiesZip"));
            AutomationProperties.SetName(this.SearchButton, AppStrings.Instance.GetString("SearchButton") + AppStrings.Instance.GetString("SettingsCitiesZip"));           
            AutomationProperties.SetName(this.ClearLocations, AppStrings.Instance.GetString("SettingsClearLocationHistory"));
        }

        /// <summary>
        /// Loads location history into the list. Each stored string is split on '@' and needs at
        /// least three parts: "A@B@C" gives the name A and the code B, while "A@B" still adds a
        /// row, but with empty name and code.
        /// </summary>
        internal void GetPreviousLocations()
        {
            List<string> locationList = App.Storage.GetMultiStringValue("Weather", SettingsFlyoutControlWeather.weatherLocaltionHistory, true);
            // Falls back to the isolated system store only when storage returns nothing. A value
            // found there is copied into storage so the next call reads it from storage directly.
            if (locationList == null)
            {
                locationList = App.SystemInformation.ReadMultiStringAppIsolated(weatherLocaltionHistory);

                if (locationList != null)
                {
                    App.Storage.SetMultiStringValue("Weather", weatherLocaltionHistory, locationList, true);
                }
            }

            if (locationList != null)
            {
                // Sorting whole strings orders rows by location name, because the name is the
                // first '@'-separated part.
                locationList.Sort();
            }

            this.NoResults.Visibility = Visibility.Collapsed;
            
            if (locationList != null)
            {
                this.WeatherLocation.VerticalTabsListBox.Items.Clear();
                // Gathers "name," for each row, such as "A,B," for two entries with its trailing
                // comma. The result becomes the list box's automation name.
                StringBuilder locationListString = new StringBuilder(null);

                for (int i = 0; i < locationList.Count; i++)
                {
                    string[] location = locationList[i].Split('@');
                    SettingsFlyoutControlWeatherListBoxItem settingsFlyoutControlWeatherListBoxItem = new SettingsFlyoutControlWeatherListBoxItem(this.mainFlyout);
                    
                    if (location.Length >= 3)
                    {
                        // History rows get a blank temperature. ChangeSearchTemperatureUnits skips
                        // them because empty text does not parse as a number.
                        settingsFlyoutControlWeatherListBoxItem.Temperature.Text = string.Empty;
                        settingsFlyoutControlWeatherListBoxItem.Location.Text = location[0];
                        settingsFlyoutControlWeatherListBoxItem.WeatherCode = location[1];
                    }
                    else
                    {
                        settingsFlyoutControlWeatherListBoxItem.Location.Text = string.Empty;
                        settingsFlyoutControlWeatherListBoxItem.WeatherCode = string.Empty;
                    }

                    locationListString.AppendFormat(
                        App.ResourceMgr.CurrentCulture,
                        "{0},",
                        settingsFlyoutControlWeatherListBoxItem.Location.Text);                    

                    ListBoxItem item = new ListBoxItem { HorizontalContentAlignment = HorizontalAlignment.Stretch, VerticalContentAlignment = VerticalAlignment.Stretch, Content = settingsFlyoutControlWeatherListBoxItem };
                    item.IsTabStop = false;
                    AutomationProperties.SetName(item, settingsFlyoutControlWeatherListBoxItem.Location.Text);
                    this.WeatherLocation.VerticalTabsListBox.Items.Add(item);                    
                }

                // Only non-empty history enables the clear button and selects the first row. An
                // empty list leaves the button as it was and the list box's automation name empty.
                if (locationList.Count > 0)
                {
                    this.ClearLocations.IsEnabled = true;
                    this.WeatherLocation.VerticalTabsListBox.SelectedIndex = 0;
                    itemIndex = 0;
                }

                AutomationProperties.SetName(this.WeatherLocation.VerticalTabsListBox, locationListString.ToString());
            }
        }

        /// <summary>
        /// Forwards scroll input to the WeatherLocation control.
        /// </summary>
        internal void HandleMouseWheelEvent(double delta)
        {
            this.WeatherLocation.HandleMouseWheelEvent(delta);
        }

        /// <summary>
        /// Resets the search box to its prompt, gives it focus and empties the list.
        /// </summary>
        internal void SetInitialFocus()
        {
            this.SetInitialCityZip();
            this.WeatherLocation.VerticalTabsListBox.Items.Clear();
        }

        /// <summary>
        /// Takes the unit buttons, search box, buttons, location control and selected row out of
        /// keyboard tab order.
        /// </summary>
        internal void RemoveTabStops()
        {
            this.Celcius.IsTabStop = false;
            this.Fahrenheit.IsTabStop = false;
            this.SearchButton.IsTabStop = false;
            this.CityZip.IsTabStop = false;
            this.ClearLocations.IsTabStop = false;
            this.WeatherLocation.IsTabStop = false;
            ListBoxItem selectedItem = this.WeatherLocation.VerticalTabsListBox.SelectedItem as ListBoxItem;
            if (selectedItem != null)
            {
                selectedItem.IsTabStop = false;
            }
        }

        /// <summary>
        /// Puts the unit buttons, search box, buttons and the selected row back into tab order.
        /// </summary>
        internal void AddTabStops()
        {
            this.Celcius.IsTabStop = true;
            this.Fahrenheit.IsTabStop = true;
            this.SearchButton.IsTabStop = true;
            this.CityZip.IsTabStop = true;
            this.ClearLocations.IsTabStop = true;
            ListBoxItem selectedItem = this.WeatherLocation.VerticalTabsListBox.SelectedItem as ListBoxItem;
            if (selectedItem != null)
            {
                selectedItem.IsTabStop = true;
            }
        }

        /// <summary>
        /// Supplies a custom automation peer for UI Automation clients.
        /// </summary>
        protected override AutomationPeer OnCreateAutomationPeer()
        {
            return new SettingsFlyoutControlWeatherAutomationPeer(this);
        }

        /// <summary>
        /// Returns null when the element is null or lacks the attribute, because the explicit
        /// string conversion of a missing XAttribute yields null.
        /// </summary>
        private static string GetWeatherAttributeValue(XElement location, string attribute)
        {
            string value = null;
            if (location != null)
            {
                value = (string)location.Attribute(attribute);
            }
            return value;
        }

        /// <summary>
        /// Returns null for empty text. Otherwise it keeps each "weather" element, at any depth,
        /// that has a non-empty weatherlocationcode. If the text is not well-formed XML, Parse
        /// throws before any entry is added. The caller then gets an empty list, and UpdateListBox
        /// shows the no-locations message rather than the service-down one.
        /// </summary>
        private List<LocationWeather> ProcessLocationSearchResponse(string response)
        {
            if (string.IsNullOrEmpty(response))
            {
                return null;
            }

            List<LocationWeather> locationList = null;

            try
            {
                locationList = new List<LocationWeather>();
                XDocument doc = XDocument.Parse(response);
                var settingsConfig = from items in doc.Descendants("weather") 
                                     select items;
                foreach (XElement script in settingsConfig)
                {
                    string weatherLocationCode = GetWeatherAttributeValue(script, "weatherlocationcode");

                    if (!string.IsNullOrEmpty(weatherLocationCode))
                    {
                        LocationWeather locWeather = new LocationWeather();

                        locWeather.WeatherLocationCode = weatherLocationCode;
                        locWeather.WeatherLocationName = GetWeatherAttributeValue(script, "weatherlocationname");
                        locWeather.DegreeType = GetWeatherAttributeValue(script, "degreetype");

                        int tempSkyCode;
                        // The "current" child may be missing. Both lookups then see null and fall
                        // back, giving a sky code of 0 and the not-available temperature.
                        if (!int.TryParse(GetWeatherAttributeValue(script.Element("current"), "skycode"), out tempSkyCode))
                        {
                            tempSkyCode = default(int);
                        }

                        locWeather.SkyCode = tempSkyCode;

                        double tempTemperature;
                        string currentTemperature = GetWeatherAttributeValue(script.Element("current"), "temperature");
                        // A temperature that does not parse becomes the localized not-available
                        // string. A number is converted from the reply's degreetype to the panel's
                        // current unit.
                        if (!double.TryParse(currentTemperature, out tempTemperature))
                        {
                            locWeather.Temperature = AppStrings.Instance.GetString("NotAvailable");
                        }
                        else
                        {
                            // Formatted with the invariant culture. UpdateListBox shows this text
                            // unchanged.
                            locWeather.Temperature = WeatherUtility.ConvertTemperature(tempTemperature, locWeather.DegreeType, this.currentTemperatureUnit).ToString(CultureInfo.InvariantCulture);
                        }

                        locationList.Add(locWeather);
                    }
                }
            }
            catch (XmlException)
            {
                // above error just means weathers did not marshal. just use the defaults
            }
            
            return locationList;
        }

        private void SetInitialValues()
        {
            this.Degree.Text = AppStrings.Instance.GetString("SettingsDegree");
            this.FindNewLocation.Text = AppStrings.Instance.GetString("SettingsFindNewLocation");
            this.CityZip.Text = AppStrings.Instance.GetString("SettingsCitiesZip");
            this.SearchButtonText.Text = AppStrings.Instance.GetString("SearchButton");
            this.ClearLocationsText.Text = AppStrings.Instance.GetString("SettingsClearLocationHistory");

            this.FahrenheitText.Text = AppStrings.Instance.GetString("FahenheitDegree");
            this.CelciusText.Text = AppStrings.Instance.GetString("CelciusDegree");
            
            // Any stored value other than "C", in any letter case, selects Fahrenheit; this
            // includes an empty or missing value.
            string tempString = App.Storage.GetStringValue("Weather", "Degree", true);
            if (string.Equals(tempString, "C", StringComparison.OrdinalIgnoreCase))
            {
                this.Celcius.IsChecked = true;
                this.currentTemperatureUnit = "C";
            }
            else
            {
                this.Fahrenheit.IsChecked = true;
                this.currentTemperatureUnit = "F";
            }
        }

        /// <summary>
        /// Fits each label to the width available after layout. When a fitting helper returns true,
        /// the full localized string is attached as a tooltip on the label or its button.
        /// </summary>
        private void SettingsFlyoutControlWeather_Loaded(object sender, RoutedEventArgs e)
        {
            if (FlyoutControlUtilities.SetTextToWidthInParent(this.FindNewLocation, 0))
            {
                ToolbarToolTip.SetToolTip(this.FindNewLocation, AppStrings.Instance.GetString("SettingsFindNewLocation"));
            }

            if (FlyoutControlUtilities.SetTextToWidthInParent(this.Degree, 0))
            {
                ToolbarToolTip.SetToolTip(this.Degree, AppStrings.Instance.GetString("SettingsDegree"));
            }
                       
            if (FlyoutControlUtilities.SetTextToWidth(this.SearchButtonText, this.SearchButton.ActualWidth - TextBuffer))
            {
                ToolbarToolTip.SetToolTip(this.SearchButton, AppStrings.Instance.GetString("SearchButton"));
            }

            if (FlyoutControlUtilities.SetTextToWidth(this.ClearLocationsText, this.ClearLocations.ActualWidth - TextBuffer))
            {
                ToolbarToolTip.SetToolTip(this.ClearLocations, AppStrings.Instance.GetString("SettingsClearLocationHistory"));
            }

            if (FlyoutControlUtilities.SetTextToWidth(this.FahrenheitText, this.Fahrenheit.ActualWidth - TextBuffer))
            {
                ToolbarToolTip.SetToolTip(this.Fahrenheit, AppStrings.Instance.GetString("FahenheitDegree"));
            }

            if (FlyoutControlUtilities.SetTextToWidth(this.CelciusText, this.Celcius.ActualWidth - TextBuffer))
            {
                ToolbarToolTip.SetToolTip(this.Celcius, AppStrings.Instance.GetString("CelciusDegree"));
            }
        }

        /// <summary>
        /// Moves the single tab stop to the clicked row and focuses it. The previous owner is found
        /// through itemIndex. If that index is out of range, such as -1 or past the end after the
        /// list was rebuilt, row 0 loses its tab stop instead.
        /// </summary>
        private void VerticalTabsListBox_MouseLeftButtonUp(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            ListBoxItem item;

            // A click on an empty list, or beside its rows, selects nothing.
            if (this.WeatherLocation.VerticalTabsListBox.SelectedIndex < 0)
            {
                // Nothing is selected, so the tab stop and itemIndex stay where they are.
                return;
            }

            if (itemIndex < 0 || itemIndex >= this.WeatherLocation.VerticalTabsListBox.Items.Count)
            {
                item = this.WeatherLocation.VerticalTabsListBox.Items[0] as ListBoxItem;
                item.IsTabStop = false;
            }
            else
            {
                item = this.WeatherLocation.VerticalTabsListBox.Items[itemIndex] as ListBoxItem;
                item.IsTabStop = false;
            }

            // Read only after the old owner's tab stop is cleared, so the clicked row ends up as
            // the only tab stop.
            itemIndex = this.WeatherLocation.VerticalTabsListBox.SelectedIndex;
            item = this.WeatherLocation.VerticalTabsListBox.Items[itemIndex] as ListBoxItem;
            item.IsTabStop = true;
            (this.WeatherLocation.VerticalTabsListBox.SelectedItem as ListBoxItem).Focus();
        }

        /// <summary>
        /// Enter on a selected row logs the action, then passes the row's weather code and location
        /// name to the flyout's UpdateLocation. Every row is expected to be a ListBoxItem whose
        /// content is a weather list item.
        /// </summary>
        private void VerticalTabsListBox_KeyUp(object sender, System.Windows.Input.KeyEventArgs e)
        {
            if (e.Key == Key.Enter && this.WeatherLocation.VerticalTabsListBox.SelectedItem != null)
            {
                Logging.Current.SeaportAppend("el", "asc", App.ResourceMgr, App.AppVersion);
                string weatherId = (((this.WeatherLocation.VerticalTabsListBox.SelectedItem as ListBoxItem).Content) as SettingsFlyoutControlWeatherListBoxItem).WeatherCode;
                string location = (((this.WeatherLocation.VerticalTabsListBox.SelectedItem as ListBoxItem).Content) as SettingsFlyoutControlWeatherListBoxItem).Location.Text;
                this.mainFlyout.UpdateLocation(weatherId, location);
            }    
        }

        /// <summary>
        /// Moves the tab stop on keyboard or code-driven selection changes: every removed item
        /// loses it and the new selection gets it. When the selection is cleared, nothing changes
        /// and itemIndex keeps its old value.
        /// </summary>
        private void VerticalTabsListBox_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            ListBox listBoxControl = sender as ListBox;
            if (listBoxControl != null)
            {
                ListBoxItem selectedItem = listBoxControl.SelectedItem as ListBoxItem;

                if (selectedItem != null)
                {
                    foreach (object oldSelectedItem in e.RemovedItems)
                    {
                        Control lbItem = oldSelectedItem as Control;
                        if (lbItem != null)
                        {
                            lbItem.IsTabStop = false;
                        }
                    }

                    selectedItem.IsTabStop = true;
                    this.itemIndex = this.WeatherLocation.VerticalTabsListBox.SelectedIndex;
                }
            }
        }

        /// <summary>
        /// IsReadOnly also serves as the flag that the prompt text is showing. The click and key
        /// handlers clear the box and make it editable on first use, and searching ignores the box
        /// while the flag is set.
        /// </summary>
        private void SetInitialCityZip()
        {
            this.CityZip.IsReadOnly = true;
            this.CityZip.Focus();
            this.CityZip.Text = AppStrings.Instance.GetString("SettingsCitiesZip");
        }

        /// <summary>
        /// Empties the list and overwrites stored history with an empty list rather than removing
        /// the value. The button stays disabled until GetPreviousLocations loads non-empty history.
        /// </summary>
        private void ClearLocations_Click(object sender, RoutedEventArgs e)
        {
            Logging.Current.SeaportAppend("el", "cll", App.ResourceMgr, App.AppVersion);
            this.WeatherLocation.VerticalTabsListBox.Items.Clear();
            App.Storage.SetMultiStringValue("Weather", weatherLocaltionHistory, new List<string>() { }, true);
            this.ClearLocations.IsEnabled = false;
        }

        /// <summary>
        /// Selects all text only when it is user input. The read-only prompt is not selected.
        /// </summary>
        private void CityZip_GotFocus(object sender, RoutedEventArgs e)
        {
            if (!this.CityZip.IsReadOnly)
            {
                this.CityZip.Select(0, this.CityZip.Text.Length);
            }
        }

        /// <summary>
        /// A box left empty reverts to the read-only prompt when it loses focus, so
        /// SearchWeatherLocation will not send it.
        /// </summary>
        private void CityZip_LostFocus(object sender, RoutedEventArgs e)
        {
            if (string.IsNullOrEmpty(this.CityZip.Text))
            {
                this.CityZip.IsReadOnly = true;
                this.CityZip.Text = AppStrings.Instance.GetString("SettingsCitiesZip");
            }
        }

        /// <summary>
        /// The first click on the prompt clears it and makes the box editable. Later clicks leave
        /// the text alone.
        /// </summary>
        private void CityZip_MouseLeftButtonUp(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            if (this.CityZip.IsReadOnly)
            {
                this.CityZip.IsReadOnly = false;
                this.CityZip.Text = string.Empty;
            }
        }

        /// <summary>
        /// There are only two units, so switching to F means the shown search temperatures are in
        /// C. That is why "C" is passed as the previous unit. The choice is stored and the flyout
        /// is told before the list is converted.
        /// </summary>
        private void Fahrenheit_Click(object sender, RoutedEventArgs e)
        {
            if (this.currentTemperatureUnit != "F")
            {
                Logging.Current.SeaportAppend("el", "cft", App.ResourceMgr, App.AppVersion);                
                App.Storage.SetStringValue("Weather", "Degree", "F", true);
                this.currentTemperatureUnit = "F";
                
                this.mainFlyout.ChangeTemperatureUnits("F");
                this.ChangeSearchTemperatureUnits("C");
            }
        }

        /// <summary>
        /// Mirror of Fahrenheit_Click: switching to C means the shown temperatures are in F.
        /// </summary>
        private void Celcius_Click(object sender, RoutedEventArgs e)
        {
            if (this.currentTemperatureUnit != "C")
            {
                Logging.Current.SeaportAppend("el", "cft", App.ResourceMgr, App.AppVersion);
                App.Storage.SetStringValue("Weather", "Degree", "C", true);
                this.currentTemperatureUnit = "C";

                this.mainFlyout.ChangeTemperatureUnits("C");
                this.ChangeSearchTemperatureUnits("F");
            }
        }

        /// <summary>
        /// After a search the list holds results rather than history, so the clear-history button
        /// is disabled.
        /// </summary>
        private void SearchButton_Click(object sender, RoutedEventArgs e)
        {
            Logging.Current.SeaportAppend("el", "sec", App.ResourceMgr, App.AppVersion);
            this.SearchWeatherLocation();
            this.ClearLocations.IsEnabled = false;
        }

        /// <summary>
        /// Enter starts a search. Tab leaves the prompt in place so moving through the panel does
        /// not wipe it. Any other key on the prompt clears it and makes the box editable, so typed
        /// text starts in an empty box.
        /// </summary>
        private void CityZip_KeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Enter)
            {
                this.SearchWeatherLocation();
                this.ClearLocations.IsEnabled = false;
            }
            else if (e.Key != Key.Tab && this.CityZip.IsReadOnly)
            {
                this.CityZip.IsReadOnly = false;
                this.CityZip.Text = string.Empty;
            }
        }

        /// <summary>
        /// Empties the list and hides any earlier message before starting the loading animation.
        /// UpdateListBox stops the animation when results arrive.
        /// </summary>
        private void DisplaySearching()
        {
            this.WeatherLocation.VerticalTabsListBox.Items.Clear();
            this.NoResults.Visibility = Visibility.Collapsed;
            this.loadingAnimation.StartAnimation();
        }

        /// <summary>
        /// Runs on a thread-pool thread. The configured URL template has two placeholders:
        /// "[search_string]" gets the URL-escaped input, so "New York" becomes "New%20York", and
        /// "[current_culture]" gets the flyout's culture string. The request carries the state, the
        /// response callback and the list box's dispatcher.
        /// </summary>
        private void PerformLocationLookup(object stateInfo)
        {
            LocationSearchState locationSearchState = null;
            StateInfo state = (StateInfo)stateInfo;
            
            try
            {
                locationSearchState = new LocationSearchState();
                locationSearchState.StateInfo = state;

                string searchString = SettingsConfig.Instance.WeatherSettings.WeatherSearch.Replace(
                    "[search_string]", 
                    Uri.EscapeDataString(state.CityZip));
                searchString = searchString.Replace("[current_culture]", this.mainFlyout.Culture);

                WeatherDownloadRequest dRequest = new WeatherDownloadRequest(
                    locationSearchState,
                    new Uri(searchString),
                    DownloadType.Message,
                    new DownloadResponseProcessingDelegate(this.OnLocationSearchResponse),
                    state.UserControl.Dispatcher);

                DownloadManager.Instance.DownloadContentOnDemand(dRequest);
            }
            catch (ThreadAbortException)
            {
                // On thread abort, post-processing still runs so the UI thread gets an update and
                // the animation can stop.
                this.LocationSearchPostProcess(locationSearchState);
            }
        }

        /// <summary>
        /// Ignores requests that are not weather requests. Otherwise the finally block always
        /// queues the UI update.
        /// </summary>
        private void OnLocationSearchResponse(IDownloadRequest downloadRequest)
        {
            if (downloadRequest == null)
            {
                return;
            }

            WeatherDownloadRequest dRequest = downloadRequest as WeatherDownloadRequest;
            if (dRequest != null)
            {
                LocationSearchState state = dRequest.LocationSearchState;
                // Set before processing and cleared only after, so a WebException or thread abort
                // leaves it true. An empty reply skips parsing and leaves LocWeather null, which
                // UpdateListBox also treats as a service failure.
                state.ErrorEncountered = true;

                try
                {
                    if (!string.IsNullOrEmpty(dRequest.DownloadResponse as string))
                    {
                        state.LocWeather = this.ProcessLocationSearchResponse(dRequest.DownloadResponse as string);
                    }
                    
                    state.ErrorEncountered = false;
                }
                catch (WebException)
                {                    
                }
                catch (ThreadAbortException)
                {
                }
                finally
                {
                    this.LocationSearchPostProcess(state);
                }
            }
        }

        /// <summary>
        /// This may run off the UI thread, so the list update is queued on the list box's own
        /// dispatcher.
        /// </summary>
        private void LocationSearchPostProcess(SettingsFlyoutControlWeather.LocationSearchState state)
        {
            ListBox lb = state.StateInfo.UserControl;
            lb.Dispatcher.BeginInvoke(new OneArgDelegate(this.UpdateListBox), state);
        }

        /// <summary>
        /// Runs on the UI thread and has three outcomes. A failure or null results show the
        /// service-down message. An empty result shows the no-locations message. Otherwise it
        /// builds one row per location and selects the first.
        /// </summary>
        private void UpdateListBox(SettingsFlyoutControlWeather.LocationSearchState state)
        {
            loadingAnimation.StopAnimation();
            
            ListBox lb = state.StateInfo.UserControl;
            
            lb.IsTabStop = false;
            lb.Items.Clear();
            
            if (!state.ErrorEncountered && state.LocWeather != null)
            {
                if (state.LocWeather.Count == 0)
                {
                    this.NoResults.Visibility = Visibility.Visible;
                    this.NoResults.Text = AppStrings.Instance.GetString("NoLocationsFound");
                    // Only in the no-results case does the list box itself become a tab stop, with
                    // the message as its automation name.
                    lb.IsTabStop = true;
                    AutomationProperties.SetName(lb, this.NoResults.Text);
                }
                else
                {
                    for (int i = 0; i < state.LocWeather.Count; i++)
                    {
                        SettingsFlyoutControlWeatherListBoxItem settingsFlyoutControlWeatherListBoxItem = new SettingsFlyoutControlWeatherListBoxItem(this.mainFlyout);
                        // Temperature is already a string, so this ToString call returns it
                        // unchanged, keeping the invariant format set during parsing.
                        settingsFlyoutControlWeatherListBoxItem.Temperature.Text = state.LocWeather[i].Temperature.ToString(App.ResourceMgr.CurrentCulture);
                        settingsFlyoutControlWeatherListBoxItem.Location.Text = state.LocWeather[i].WeatherLocationName;
                        settingsFlyoutControlWeatherListBoxItem.WeatherCode = state.LocWeather[i].WeatherLocationCode;
                        // The sun/moon image depends on both the sky code and the current local
                        // time. The condition image depends only on the sky code.
                        settingsFlyoutControlWeatherListBoxItem.SunMoon.Source = App.ResourceMgr.GetLocalImageFile(@"Images/" + WeatherUtility.GetSunMoonImage(state.LocWeather[i].SkyCode, DateTime.Now));
                        settingsFlyoutControlWeatherListBoxItem.WeatherCondition.Source = App.ResourceMgr.GetLocalImageFile(@"Images/" + WeatherUtility.GetWeatherImage(state.LocWeather[i].SkyCode));
                        settingsFlyoutControlWeatherListBoxItem.itemWeatherCondition.Visibility = Visibility.Visible;

                        ListBoxItem item = new ListBoxItem { HorizontalContentAlignment = HorizontalAlignment.Stretch, VerticalContentAlignment = VerticalAlignment.Stretch, Content = settingsFlyoutControlWeatherListBoxItem };
                        item.IsTabStop = false;
                        lb.Items.Add(item);
                        AutomationProperties.SetName(item, settingsFlyoutControlWeatherListBoxItem.Location.Text);
                    }

                    if (state.LocWeather.Count > 0)
                    {
                        ListBoxItem firstItem = lb.Items[0] as ListBoxItem;
                        lb.SelectedItem = firstItem;
                        firstItem.IsTabStop = true;
                        itemIndex = 0;
                        // Queued on the dispatcher, so the scroll reset runs after this method has
                        // finished filling the list.
                        this.Dispatcher.BeginInvoke(new System.Action(() => this.WeatherLocation.ResetVerticalScrollBar()));
                    }
                }
            }
            else
            {
                this.NoResults.Visibility = Visibility.Visible;
                this.NoResults.Text = AppStrings.Instance.GetString("WeatherServiceDown");
                AutomationProperties.SetName(lb, this.NoResults.Text);
            }
        }

        /// <summary>
        /// Searches only for real input: the trimmed text must be non-empty and the box must not be
        /// showing the prompt. For example, "  12345 " is sent as "12345". Blank input or the
        /// prompt shows the no-locations message without sending any request.
        /// </summary>
        private void SearchWeatherLocation()
        {
            string cityZip = this.CityZip.Text.Trim();

            if (!string.IsNullOrEmpty(cityZip) && !this.CityZip.IsReadOnly)
            {
                DisplaySearching();

                StateInfo s = new StateInfo();
                s.CityZip = cityZip;
                s.UserControl = this.WeatherLocation.VerticalTabsListBox;
                
                /** kick off search */
                ThreadPool.QueueUserWorkItem(new WaitCallback(this.PerformLocationLookup), s);
            }
            else
            { 
                // Stop the loading animation and clear the search items
                this.loadingAnimation.StopAnimation();
                this.WeatherLocation.VerticalTabsListBox.Items.Clear();

                // Display the "No locations found" message
                this.NoResults.Visibility = Visibility.Visible;
                this.NoResults.Text = AppStrings.Instance.GetString("NoLocationsFound");
                AutomationProperties.SetName(this.WeatherLocation.VerticalTabsListBox, this.NoResults.Text);
            }
        }

        private void OnCityZipLoaded(object sender, RoutedEventArgs e)
        {
            this.SetInitialCityZip();
        }

        /// <summary>
        /// Converts each shown temperature from previousUnit to currentTemperatureUnit, which
        /// callers update before calling this. Rows whose text does not parse, such as blank
        /// history rows or the not-available text, are left unchanged. Every item must be a
        /// ListBoxItem whose content is a weather list item.
        /// </summary>
        private void ChangeSearchTemperatureUnits(string previousUnit)
        {
            double temperature = double.MinValue;
            SettingsFlyoutControlWeatherListBoxItem templateItem = null;

            for (int i = 0; i < this.WeatherLocation.VerticalTabsListBox.Items.Count; i++)
            {
                templateItem = (this.WeatherLocation.VerticalTabsListBox.Items[i] as ListBoxItem).Content as SettingsFlyoutControlWeatherListBoxItem;
                if (double.TryParse(templateItem.Temperature.Text, out temperature))
                {
                    templateItem.Temperature.Text = WeatherUtility.ConvertTemperature(
                        temperature,
                        previousUnit,
                        this.currentTemperatureUnit).ToString(App.ResourceMgr.CurrentCulture);
                }
            }
        }
    }
}
