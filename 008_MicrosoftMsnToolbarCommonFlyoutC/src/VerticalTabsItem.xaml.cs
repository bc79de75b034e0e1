namespace Microsoft.Msn.Toolbar.Common.FlyoutControl
{
    using System;
    using System.Globalization;
    using System.Windows;
    using System.Windows.Automation.Peers;
    using System.Windows.Controls;
    using System.Windows.Ink;
    using System.Windows.Media.Animation;

    /// <summary>
    /// Represents a button in VerticalTabs.
    /// </summary>
    [System.CLSCompliant(false)]
    public partial class VerticalTabsItem : ListBoxItem
    {
        /// <summary>
        /// Defines the automation name.
        /// </summary>
        private string automationName;

        /// <summary>
        ///  Defines the type.
        /// </summary>
        private string type;

        /// <summary>
        /// Defines the tab category.
        /// </summary>
        private string category;

        /// <summary>
        /// Defines the data.
        /// </summary>
        private object data;

        /// <summary>
        /// Defines the culture.
        /// </summary>
        private CultureInfo currentCulture = new CultureInfo("en-US");

        /// <summary>
        /// Initializes a new instance of the VerticalTabsItem class.
        /// </summary>
        public VerticalTabsItem()
        {
            this.InitializeComponent();
        }

        /// <summary>
        ///  Set the culture.
        /// </summary>
        public CultureInfo CurrentCulture
        {
            // This is write-only and affects only how later NewItemsNumber values are formatted,
            // not text already shown. The default is en-US.
            set
            {
                this.currentCulture = value;
            }
        }

        /// <summary>
        ///  Gets or sets the automation name.
        /// </summary>
        /// <value>
        ///  Automation name.
        /// </value>
        public string AutomationName
        {
            get
            {
                return this.automationName;
            }

            // VerticalTabsItemAutomationPeer returns this as the item's UI Automation name.
            set
            {
                this.automationName = value;
            }
        }

        /// <summary>
        /// Gets or sets the title.
        /// </summary>
        /// <value>
        /// The title from ListBoxItem.
        /// </value>
        public string Title
        {
            get
            {
                // The title is read from and written to the XAML text block directly and is not
                // stored separately.
                return this.title.Text;
            }

            set
            {
                this.title.Text = value;
            }
        }

        /// <summary>
        ///  Gets or sets a value indicating whether the type.
        /// </summary>
        public string Type
        {
            get
            {
                return this.type;
            }

            set
            {
                this.type = value;
            }
        }

        /// <summary>
        ///  Gets or sets a value indicating If need to put the data here.
        /// </summary>
        /// <value>
        ///  Data.
        /// </value>
        public object Data
        {
            get
            {
                return this.data;
            }

            // Data, Type and Category are plain storage for callers; this class never reads them
            // itself.
            set
            {
                this.data = value;
            }
        }

        /// <summary>
        /// Sets the new rss item number from recommended category RSS source.
        /// </summary>
        /// <value>
        /// The new item number.
        /// </value>
        public int NewItemsNumber
        {
            set
            {
                // Zero or a negative value hides the badge and leaves the old number text in
                // place. For example, 3 shows "3", formatted with CurrentCulture.
                if (value > 0)
                {
                    this.recommendedItems.Visibility = Visibility.Visible;
                    this.newItemsNumber.Text = value.ToString(this.currentCulture);
                }
                else
                {
                    this.recommendedItems.Visibility = Visibility.Collapsed;
                }
            }
        }

        /// <summary>
        ///  Gets or sets a value indicating if the item category.
        /// </summary>
        /// <value>
        ///  Category.
        /// </value>
        public string Category
        {
            get
            {
                return this.category;
            }

            set
            {
                this.category = value;
            }
        }

        /// <summary>
        /// Overrides System.Windows.Controls.Control.OnCreateAutomationPeer().
        /// Creates a publicly exposed automation class.
        /// </summary>
        /// <returns> Public exposed automation class.</returns>
        protected override AutomationPeer OnCreateAutomationPeer()
        {
            return new VerticalTabsItemAutomationPeer(this);
        }
    }
}
