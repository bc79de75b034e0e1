/*
 * Settings panel with one checkbox that turns breaking news on or off for a single button. The
 * value lives in storage under the "BreakingNewsEnabled" section, keyed by the button id. It is
 * read once during construction and written back on every check or uncheck.
 */
using System;
using System.Diagnostics;
using System.Windows;
using System.Windows.Automation;
using System.Windows.Controls;
using System.Windows.Input;
using Microsoft.Msn.Msntb;
using Microsoft.Msn.Msntb.ObsidianCommon;

namespace Microsoft.Msn.Msntb
{
    [CLSCompliant(false)]
    public class SettingsFlyoutControlMSNButton : UserControl
    {
        private string buttonId = string.Empty;
        internal CheckBox chkBreakingNews;
        internal TextBlock chkBreakingNewsText;
        private bool _contentLoaded;

        public SettingsFlyoutControlMSNButton(string buttonId)
        {
            this.InitializeComponent();
            // InitializeComponent must come before localization, which sets text on a bound
            // element.
            this.LocalizeControl();
            this.buttonId = buttonId;
            // When nothing is stored the result is null, which GetValueOrDefault(true) turns into
            // checked.
            bool? booleanValue = App.Storage.GetBooleanValue("BreakingNewsEnabled", this.buttonId, true);
            this.chkBreakingNews.IsChecked = new bool?(booleanValue.GetValueOrDefault(true));
            // Handlers are attached after the initial IsChecked assignment, so loading the stored
            // value does not write it back.
            this.chkBreakingNews.Loaded += new RoutedEventHandler(this.ChkBreakingNews_Loaded);
            this.chkBreakingNews.Checked += new RoutedEventHandler(this.OnEnableBreakingNewsChecked);
            this.chkBreakingNews.Unchecked += new RoutedEventHandler(this.OnEnableBreakingNewsUnchecked);
            this.chkBreakingNews.KeyDown += new KeyEventHandler(this.ChkBreakingNews_KeyDown);
            AutomationProperties.SetName(this.chkBreakingNews, AppStrings.Instance.GetString("ChkBreakingNews"));
        }

        internal void RemoveTabStops()
        {
            this.chkBreakingNews.IsTabStop = false;
        }

        internal void AddTabStops()
        {
            this.chkBreakingNews.IsTabStop = true;
        }

        /// <summary>
        /// Gives the checkbox keyboard focus as soon as it appears.
        /// </summary>
        private void ChkBreakingNews_Loaded(object sender, RoutedEventArgs e)
        {
            this.chkBreakingNews.Focus();
        }

        private void OnEnableBreakingNewsUnchecked(object sender, RoutedEventArgs e)
        {
            // The accessible name becomes the text of the new state, for example "False",
            // replacing the localized label set in the constructor.
            AutomationProperties.SetName(this.chkBreakingNews, this.chkBreakingNews.IsChecked.GetValueOrDefault().ToString(App.ResourceMgr.CurrentCulture));
            App.Storage.SetBooleanValue("BreakingNewsEnabled", this.buttonId, false, true);
        }

        private void OnEnableBreakingNewsChecked(object sender, RoutedEventArgs e)
        {
            AutomationProperties.SetName(this.chkBreakingNews, this.chkBreakingNews.IsChecked.GetValueOrDefault().ToString(App.ResourceMgr.CurrentCulture));
            App.Storage.SetBooleanValue("BreakingNewsEnabled", this.buttonId, true, true);
        }

        private void ChkBreakingNews_KeyDown(object sender, KeyEventArgs e)
        {
            // Enter toggles the checkbox, and the change raises Checked or Unchecked, which saves
            // it; Handled stops further processing of the key.
            if (e.Key == Key.Enter)
            {
                this.chkBreakingNews.IsChecked = !this.chkBreakingNews.IsChecked;
                e.Handled = true;
            }
        }

        private void LocalizeControl()
        {
            this.chkBreakingNewsText.Text = AppStrings.Instance.GetString("ChkBreakingNews");
            this.chkBreakingNewsText.TextWrapping = TextWrapping.Wrap;
        }

        [DebuggerNonUserCode]
        public void InitializeComponent()
        {
            if (!this._contentLoaded)
            {
                this._contentLoaded = true;
                Application.LoadComponent(this, new Uri("/ObsidianApp;component/SettingsFlyoutControlMSNButton.xaml", UriKind.Relative));
                this.chkBreakingNews = (CheckBox) base.FindName("chkBreakingNews");
                this.chkBreakingNewsText = (TextBlock) base.FindName("chkBreakingNewsText");
            }
        }
    }
}
