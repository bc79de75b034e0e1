/*
 * Autofill settings panel, backed by a ProfileManager, that shows either a first-run welcome or
 * the saved profile fields. The constructor loads the XAML, wires the buttons, fills in localized
 * text and reads the last used profile into profileInfo; when there is no such profile it shows
 * the first-run states instead. Get started creates the profile if needed and switches to the
 * Normal state. CommitChanges writes the edited fields back, saves them and raises the
 * profile-updated event. Two color ids recolor shared resources during construction.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Windows;
using System.Windows.Automation;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Media.Effects;
using Microsoft.Msn.PlatformExtension;
using Microsoft.Msn.Msntb;
using Microsoft.Msn.Msntb.AutoFill;
using Microsoft.Msn.Msntb.Config;
using Microsoft.Msn.Msntb.ObsidianCommon;
using Microsoft.Msn.Toolbar.Common.ToolbarControls;


namespace Microsoft.Msn.Msntb
{
    public class SettingsFlyoutAutofillContent : UserControl, ICommitableControl
    {
        /// <summary>
        /// Created during field initialization, before the constructor body runs, so it is ready
        /// for the profile read there.
        /// </summary>
        private ProfileManager profileManager = new ProfileManager();
        internal VisualState Normal;
        internal VisualState FirstRun;
        internal VisualState WithoutData;
        internal TextBlock autofillDescription;
        internal AutofillProfileInfoControl profileInfo;
        internal Border autoFillFirstRunBorder;
        internal DropShadowEffect DropShadow;
        internal TextBlock welcomeTagLine1;
        internal TextBlock welcomeInstructions1;
        internal TextBlock welcomeConfidential1;
        internal Button getStartedButton;
        internal Grid autofillFirstRunWithData;
        internal TextBlock welcomeTagLine;
        internal TextBlock welcomeInstructions;
        internal TextBlock welcomeConfidential;
        internal TextBlock welcomeSubmit;
        internal Button yesButton;
        internal Button noButton;
        private bool _contentLoaded;

        public SettingsFlyoutAutofillContent()
        {
            // Must run first, because every named element field stays null until it has been
            // bound.
            this.InitializeComponent();
            this.yesButton.Click += new RoutedEventHandler(this.Yes_Click);
            this.noButton.Click += new RoutedEventHandler(this.No_Click);
            this.getStartedButton.Click += new RoutedEventHandler(this.GetStarted_Click);
            base.SizeChanged += new SizeChangedEventHandler(this.SettingsFlyoutAutofillContent_SizeChanged);
            AppStrings instance = AppStrings.Instance;
            this.autofillDescription.Text = instance.GetString("AutofillDescription");
            this.welcomeTagLine.Text = instance.GetString("AutofillTagLine");
            this.welcomeInstructions.Text = instance.GetString("AutoFillInstructions");
            this.welcomeTagLine1.Text = instance.GetString("AutofillTagLine");
            this.welcomeInstructions1.Text = instance.GetString("AutoFillInstructions");
            this.welcomeSubmit.Text = instance.GetString("AutofillSubmit");
            this.yesButton.Content = instance.GetString("AutofillYes");
            this.noButton.Content = instance.GetString("AutofillNo");
            this.getStartedButton.Content = instance.GetString("AutofillGetStarted");
            this.welcomeConfidential.Text = instance.GetString("AutofillConfidential");
            this.welcomeConfidential1.Text = instance.GetString("AutofillConfidential");
            // The button's accessible name joins the tag line, instructions, confidentiality text
            // and a space plus the caption, so UI Automation clients announce the whole prompt
            // with the button.
            AutomationProperties.SetName(this.getStartedButton, this.welcomeTagLine.Text + this.welcomeInstructions.Text + this.welcomeConfidential.Text + " " + this.getStartedButton.Content.ToString());
            // Besides returning the name, this also caches that profile in profileManager.
            string str = this.profileManager.LoadLastProfile();
            if (string.IsNullOrEmpty(str))
            {
                // Turning tab stops off keeps keyboard focus out of the profile fields while the
                // welcome is shown; the welcome buttons turn them back on.
                this.profileInfo.EnableTabStops = false;
                VisualStateManager.GoToState(this, this.FirstRun.Name, true);
                VisualStateManager.GoToState(this, this.WithoutData.Name, true);
            }
            else
            {
                // A last profile exists in this branch, so LoadProfile only reloads it; each
                // GetValue then reads from the cache because the name matches.
                string profileName = this.LoadProfile();
                // Fields are keyed by FieldType names; for example, FieldType.PostalCode is stored
                // under "PostalCode" and shown as ZipCode. CommitChanges uses the same pairs.
                this.profileInfo.FirstName = this.profileManager.GetValue(profileName, FieldType.FirstName.ToString());
                this.profileInfo.LastName = this.profileManager.GetValue(profileName, FieldType.LastName.ToString());
                this.profileInfo.Address1 = this.profileManager.GetValue(profileName, FieldType.Address1.ToString());
                this.profileInfo.Address2 = this.profileManager.GetValue(profileName, FieldType.Address2.ToString());
                this.profileInfo.City = this.profileManager.GetValue(profileName, FieldType.City.ToString());
                this.profileInfo.State = this.profileManager.GetValue(profileName, FieldType.StateRegion.ToString());
                this.profileInfo.ZipCode = this.profileManager.GetValue(profileName, FieldType.PostalCode.ToString());
                this.profileInfo.Phone1 = this.profileManager.GetValue(profileName, FieldType.HomePhone1_3.ToString());
                this.profileInfo.Phone2 = this.profileManager.GetValue(profileName, FieldType.HomePhone2_3.ToString());
                this.profileInfo.Phone3 = this.profileManager.GetValue(profileName, FieldType.HomePhone3_3.ToString());
                this.profileInfo.Email = this.profileManager.GetValue(profileName, FieldType.EmailAddress.ToString());
            }
            // For the "blackWhite" color id, both gradient stops become white, the text black and
            // the shadow fully opaque; "whiteBlack" only raises the shadow opacity. The brushes
            // are edited in place in this control's resources.
            if (string.Equals(PlatformApplicationBase.Current.ColorId, "blackWhite"))
            {
                LinearGradientBrush brush = base.Resources["AutofillBorderBackground"] as LinearGradientBrush;
                brush.GradientStops[0].Offset = 0.0;
                brush.GradientStops[0].Color = Colors.White;
                brush.GradientStops[1].Offset = 1.0;
                brush.GradientStops[1].Color = Colors.White;
                SolidColorBrush brush2 = base.Resources["AutofillTextForeground"] as SolidColorBrush;
                brush2.Color = Colors.Black;
                this.DropShadow.Opacity = 1.0;
            }
            else if (PlatformApplicationBase.Current.ColorId == "whiteBlack")
            {
                this.DropShadow.Opacity = 1.0;
            }
            Tracing.Instance.LogTrace("TraceInfo", "AutoFill", "Autofill settings flyout opened");
        }

        /// <summary>
        /// Saves only when a last-used profile exists, so nothing is written before Get started has
        /// created one. The eleven SetValue calls change only the cached document, SaveProfile
        /// persists it in one write, and the event is raised only after that save.
        /// </summary>
        public void CommitChanges()
        {
            string str = this.profileManager.LoadLastProfile();
            if (!string.IsNullOrEmpty(str))
            {
                this.profileManager.SetValue(str, FieldType.FirstName.ToString(), this.profileInfo.FirstName);
                this.profileManager.SetValue(str, FieldType.LastName.ToString(), this.profileInfo.LastName);
                this.profileManager.SetValue(str, FieldType.Address1.ToString(), this.profileInfo.Address1);
                this.profileManager.SetValue(str, FieldType.Address2.ToString(), this.profileInfo.Address2);
                this.profileManager.SetValue(str, FieldType.City.ToString(), this.profileInfo.City);
                this.profileManager.SetValue(str, FieldType.StateRegion.ToString(), this.profileInfo.State);
                this.profileManager.SetValue(str, FieldType.PostalCode.ToString(), this.profileInfo.ZipCode);
                this.profileManager.SetValue(str, FieldType.HomePhone1_3.ToString(), this.profileInfo.Phone1);
                this.profileManager.SetValue(str, FieldType.HomePhone2_3.ToString(), this.profileInfo.Phone2);
                this.profileManager.SetValue(str, FieldType.HomePhone3_3.ToString(), this.profileInfo.Phone3);
                this.profileManager.SetValue(str, FieldType.EmailAddress.ToString(), this.profileInfo.Email);
                this.profileManager.SaveProfile(str);
                ToolbarEvents.Instance.FireAutoFillProfileDataUpdated();
            }
        }

        public List<KeyValuePair<string, string>> GetSeaPortLogStream()
        {
            return null;
        }

        public void SetCloseFlyoutCallback(Action callback)
        {
        }

        /// <summary>
        /// Returns the localized description set in the constructor.
        /// </summary>
        public string GetButtonDescription()
        {
            return this.autofillDescription.Text;
        }

        /// <summary>
        /// Clips drawing to the control's current bounds; the rectangle holds fixed sizes, so it is
        /// rebuilt on each resize.
        /// </summary>
        private void SettingsFlyoutAutofillContent_SizeChanged(object sender, SizeChangedEventArgs e)
        {
            RectangleGeometry geometry = new RectangleGeometry();
            geometry.Rect = new Rect(0.0, 0.0, base.ActualWidth, base.ActualHeight);
            base.Clip = geometry;
        }

        /// <summary>
        /// LoadProfile creates and saves a new profile when none exists, which also marks it last
        /// used, so a later CommitChanges or reopening finds it.
        /// </summary>
        private void GetStarted_Click(object sender, RoutedEventArgs e)
        {
            this.LoadProfile();
            // Engagement is reported for the first configured button whose Id is "AutoFill"; if
            // none matches, nothing is reported.
            foreach (ButtonConfigBase base2 in SettingsConfig.Instance.ButtonList)
            {
                if (base2.Id == "AutoFill")
                {
                    Logging.ReportEngagementLevel(base2.ButtonCode, EngagementLevel.buttonEngaged);
                    break;
                }
            }
            VisualStateManager.GoToState(this, this.Normal.Name, true);
            // Tab stops come back with the Normal state, and focus moves to the first name field
            // so typing can begin.
            this.profileInfo.EnableTabStops = true;
            ToolbarEvents.Instance.FireAutoFillProfileDataUpdated();
            this.profileInfo.FirstNameControl.Focus();
        }

        /// <summary>
        /// Yes and No do the same thing: they leave the welcome for the Normal state and re-enable
        /// tab stops, without touching stored data.
        /// </summary>
        private void Yes_Click(object sender, RoutedEventArgs e)
        {
            VisualStateManager.GoToState(this, this.Normal.Name, true);
            this.profileInfo.EnableTabStops = true;
        }

        private void No_Click(object sender, RoutedEventArgs e)
        {
            VisualStateManager.GoToState(this, this.Normal.Name, true);
            this.profileInfo.EnableTabStops = true;
        }

        /// <summary>
        /// Returns the last used profile name, or creates a new profile when none is recorded, so
        /// the result is never empty.
        /// </summary>
        private string LoadProfile()
        {
            string profileName = this.profileManager.LoadLastProfile();
            if (string.IsNullOrEmpty(profileName))
            {
                profileName = this.profileManager.NewProfile();
            }
            return profileName;
        }

        /// <summary>
        /// Loads the XAML only once, guarded by _contentLoaded, then binds each named element to
        /// its field by name.
        /// </summary>
        [DebuggerNonUserCode]
        public void InitializeComponent()
        {
            if (!this._contentLoaded)
            {
                this._contentLoaded = true;
                Application.LoadComponent(this, new Uri("/ObsidianApp;component/SettingsFlyoutAutofillContent.xaml", UriKind.Relative));
                this.Normal = (VisualState) base.FindName("Normal");
                this.FirstRun = (VisualState) base.FindName("FirstRun");
                this.WithoutData = (VisualState) base.FindName("WithoutData");
                this.autofillDescription = (TextBlock) base.FindName("autofillDescription");
                this.profileInfo = (AutofillProfileInfoControl) base.FindName("profileInfo");
                this.autoFillFirstRunBorder = (Border) base.FindName("autoFillFirstRunBorder");
                this.DropShadow = (DropShadowEffect) base.FindName("DropShadow");
                this.welcomeTagLine1 = (TextBlock) base.FindName("welcomeTagLine1");
                this.welcomeInstructions1 = (TextBlock) base.FindName("welcomeInstructions1");
                this.welcomeConfidential1 = (TextBlock) base.FindName("welcomeConfidential1");
                this.getStartedButton = (Button) base.FindName("getStartedButton");
                this.autofillFirstRunWithData = (Grid) base.FindName("autofillFirstRunWithData");
                this.welcomeTagLine = (TextBlock) base.FindName("welcomeTagLine");
                this.welcomeInstructions = (TextBlock) base.FindName("welcomeInstructions");
                this.welcomeConfidential = (TextBlock) base.FindName("welcomeConfidential");
                this.welcomeSubmit = (TextBlock) base.FindName("welcomeSubmit");
                this.yesButton = (Button) base.FindName("yesButton");
                this.noButton = (Button) base.FindName("noButton");
            }
        }
    }
}
