/*
 * Shows the current weather on a toolbar pane button and opens a flyout when the button is
 * clicked. The constructor draws the button once and subscribes UpdateWeatherButton to the shared
 * weather-updated event, and Dispose removes that subscription.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Windows;
using Microsoft.Msn.Toolbar.Common.ToolbarControls;

namespace Microsoft.Msn.Msntb
{
    internal class PaneButtonWeather : PaneButtonStandardGleam, IDisposable
    {
        internal PaneButtonWeather(ButtonData buttonData)
            : base(buttonData, 78.0)
        {
            // Draw once now so the button is already correct before the first update event
            // arrives.
            this.UpdateWeatherButton();
            ToolbarEvents.Instance.WeatherDataUpdated += new Action(this.UpdateWeatherButton);
        }

        public override void Dispose()
        {
            // Removing the handler stops the shared event instance from keeping this button alive
            // and calling into it after disposal.
            ToolbarEvents.Instance.WeatherDataUpdated -= new Action(this.UpdateWeatherButton);
            base.Dispose();
        }

        internal override void Button_Click(object sender, RoutedEventArgs e)
        {
            Tracing.Instance.LogTrace("TraceInfo", "Obsidian App", "weather button click. Opening flyout");
            Dictionary<string, string> dicOpenOptions = new Dictionary<string, string>();
            this.OpenFlyout("StandardFlyout", 580, 290, new Size(780.0, 290.0), dicOpenOptions);
        }

        private void UpdateWeatherButton()
        {
            string str = WeatherUtility.GetUserDegreeType();
            string title = ButtonConfig.Title;
            WeatherData weatherButtonData = WeatherUtility.GetWeatherButtonData(null);
            // With no weather data the button keeps its configured title and its current image.
            if (weatherButtonData != null)
            {
                // double.MinValue is treated as no reading, so the configured title stays, but the
                // sky icon below still changes.
                if (weatherButtonData.CurrentTemperature != double.MinValue)
                {
                    // The temperature is converted from the data's unit to the user's unit; for
                    // example, user unit "F" gives the converted value followed by "°F".
                    title = string.Concat(WeatherUtility.ConvertTemperature(weatherButtonData.CurrentTemperature, weatherButtonData.DegreeType, str), "°", str);
                }
                // Invariant culture keeps the number as plain digits, so SkyCode 26 loads
                // "Images/paneMSNIconWeather26.png".
                this.buttonImage.Source = App.ResourceMgr.GetLocalImageFile("Images/paneMSNIconWeather" + weatherButtonData.SkyCode.ToString(CultureInfo.InvariantCulture) + ".png");
            }
            this.buttonTitle.Text = title;
        }
    }
}
