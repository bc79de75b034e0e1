/*
 * Fills a service details panel with localized labels and, once it is loaded, fits its text to the
 * space that layout gave it. The constructor sets the strings and tags before layout. The Loaded
 * handler runs later because it needs the ActualHeight and ActualWidth of the parent containers.
 * It cuts the title and description with ellipses and fits each label to its parent's width.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Ink;
using System.Windows.Media.Animation;
using Microsoft.Msn.Toolbar.Common.FlyoutControl;

namespace Microsoft.Msn.Msntb
{
    [System.CLSCompliant(false)]
    public partial class ServiceDetails : UserControl
    {
        public ServiceDetails()
        {
            InitializeComponent();
            InitializeControl();
            this.Loaded += ServiceDetails_Loaded;
        }

        void InitializeControl()
        {
            this.Access.Text = ObsidianCommon.AppStrings.Instance.GetString("access");
            this.WorksGreatWith.Text = ObsidianCommon.AppStrings.Instance.GetString("WorksGreatWith");

            this.Online.Text = ObsidianCommon.AppStrings.Instance.GetString("onlineAccess");
            this.Mobile.Text = ObsidianCommon.AppStrings.Instance.GetString("MobileAccess");
            this.Desktop.Text = ObsidianCommon.AppStrings.Instance.GetString("desktopAccess");

            // The three service elements get the fixed tags "Button1" to "Button3".
            this.Service1.Tag = "Button1";
            this.Service2.Tag = "Button2";
            this.Service3.Tag = "Button3";
        }

        /// <summary>
        /// This runs on Loaded because the actual sizes it reads are only measured once layout has
        /// run.
        /// </summary>
        void ServiceDetails_Loaded(object sender, RoutedEventArgs e)
        {
            FlyoutControlUtilities.AddEllipsis(this.ServiceTitle, this.ServiceTitleGrid.ActualHeight);
            FlyoutControlUtilities.AddEllipsis(this.ServiceDescription, this.ServiceDescriptionGrid.ActualHeight);

            FlyoutControlUtilities.SetTextToWidth(this.Access, (this.Access.Parent as FrameworkElement).ActualWidth);
            FlyoutControlUtilities.SetTextToWidth(this.WorksGreatWith, (this.WorksGreatWith.Parent as FrameworkElement).ActualWidth);

            FlyoutControlUtilities.SetTextToWidth(this.Online, (this.Online.Parent as FrameworkElement).ActualWidth);
            FlyoutControlUtilities.SetTextToWidth(this.Mobile, (this.Mobile.Parent as FrameworkElement).ActualWidth);
            FlyoutControlUtilities.SetTextToWidth(this.Desktop, (this.Desktop.Parent as FrameworkElement).ActualWidth);

            double desiredTextBlockWidth = (this.LearnMore.Parent as FrameworkElement).ActualWidth;
            TextBlock buttonContent = this.LearnMore.Content as TextBlock;
            // The Learn More text is shrunk only when it is at least as wide as its parent, and
            // then to 20 less. For example, with a parent of 120 and text of 130, the text is
            // fitted to 100. Setting the content again puts the fitted block back into the button.
            if (buttonContent.ActualWidth >= desiredTextBlockWidth)
            {
                FlyoutControlUtilities.SetTextToWidth(buttonContent, desiredTextBlockWidth - 20);
                this.LearnMore.Content = buttonContent;
            }
        }
    }
}
