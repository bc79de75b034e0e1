namespace Microsoft.Toolbar.Chameleon
{
    using System;
    using System.Collections.Generic;
    using System.Windows.Controls;
    using Microsoft.Msn.PlatformExtension;
    using Microsoft.Toolbar.Chameleon.Config;

    /// <summary>
    /// The Quality tab: whether the user takes part in the customer experience improvement program. The
    /// choice is kept under SettingsFlyout\Quality\ParticipateRadioButtons (the task host writes the same
    /// value when the choice is made elsewhere) and saved only on OK.
    /// </summary>
    public partial class SettingsFlyoutQualityContent : UserControl, ICommitableControl
    {
        /// <summary>
        /// Usage log key of the choice, followed by 1 (takes part) or 0.
        /// </summary>
        private const string ParticipateLogKey = "qp";

        private bool participateOnLoad;
        private Action closeFlyoutCallback;

        public SettingsFlyoutQualityContent()
        {
            this.InitializeComponent();

            this.qualityDescription.Text = AppStrings.QualityDescriptionText;
            this.participateRadioButton.Content = AppStrings.QualityParticipateText;
            this.doNotParticipateRadioButton.Content = AppStrings.QualityDoNotParticipateText;

            // Nothing saved counts as not taking part.
            this.participateOnLoad = App.Storage.GetBooleanValue(ChameleonConstants.QualitySettingsPath, ChameleonConstants.ParticipateRadioButtons, true) ?? false;
            this.participateRadioButton.IsChecked = this.participateOnLoad;
            this.doNotParticipateRadioButton.IsChecked = !this.participateOnLoad;
        }

        public void CommitChanges()
        {
            App.Storage.SetBooleanValue(ChameleonConstants.QualitySettingsPath, ChameleonConstants.ParticipateRadioButtons, this.Participate, true);
        }

        /// <summary>
        /// The choice, when it changed; null (nothing to log) otherwise.
        /// </summary>
        public List<KeyValuePair<string, string>> GetSeaPortLogStream()
        {
            List<KeyValuePair<string, string>> entries = null;
            if (this.Participate != this.participateOnLoad)
            {
                entries = new List<KeyValuePair<string, string>>();
                entries.Add(new KeyValuePair<string, string>(ParticipateLogKey, this.Participate ? "1" : "0"));
            }

            return entries;
        }

        public void SetCloseFlyoutCallback(Action closeFlyoutCallback)
        {
            this.closeFlyoutCallback = closeFlyoutCallback;
        }

        public string GetButtonDescription()
        {
            return AppStrings.QualityDescriptionText;
        }

        private bool Participate
        {
            get { return this.participateRadioButton.IsChecked == true; }
        }
    }
}
