using System;
using System.Windows;
using System.Windows.Automation;
using System.Windows.Automation.Peers;
using System.Windows.Controls;
using System.Windows.Ink;
using System.Windows.Input;
using System.Windows.Media.Animation;

namespace Microsoft.Msn.Toolbar.Common.FlyoutControl
{
    /// <summary>
    /// Standard flyout accordion item
    /// </summary>
    [System.CLSCompliant(false)]
    public partial class StandardFlyoutAccordionItem : UserControl, IDisposable
    {
        #region Constants
        /// <summary>
        /// Maximum height of the description text block
        /// </summary>
        private const double MaxDescriptionHeight = 40;

        /// <summary>
        /// Maximum width of the title text block
        /// </summary>
        private const int MaxTitleWidth = 400;
        #endregion

        #region Fields
        /// <summary>
        /// The item's link
        /// </summary>
        private Uri itemLink;

        /// <summary>
        /// Item's full description if it was truncated
        /// </summary>
        private string fullDescription;
        #endregion
       
        #region Events
        /// <summary>
        /// Handler for AccordionItemClickEvent. It receives the clicked item itself and carries no
        /// event arguments.
        /// </summary>
        public delegate void AccordionItemClickHandler(StandardFlyoutAccordionItem sender);

        /// <summary>
        /// Raised from MouseLeftButtonUp anywhere on the root grid. Nothing is raised when there
        /// are no subscribers.
        /// </summary>
        public event AccordionItemClickHandler AccordionItemClickEvent;

        /// <summary>
        /// Triggers when this item is selected.
        /// </summary>
        public event Action<StandardFlyoutAccordionItem> AccordionItemSelectedEvent;
        #endregion

        #region Constructors
        /// <summary>
        /// The item starts in the Selected visual state. Only the image viewer's state follows the
        /// mouse after that.
        /// </summary>
        public StandardFlyoutAccordionItem()
        {
            InitializeComponent();

            this.MouseEnter += this.ItemMouseEnter;
            this.MouseLeave += this.ItemMouseLeave;
            // The root grid has a Transparent background, so clicks on its empty areas are
            // hit-tested and reach this handler too.
            this.LayoutRoot.MouseLeftButtonUp += this.AccordionItemClick;
            // Truncation runs once, on Loaded. Text assigned to Description after that is not
            // passed through the ellipsis step here.
            this.description.Loaded += this.DescriptionTextBlockLoaded;

            // Assistive tools read the Selected state's name as the item status, so renaming that
            // state in XAML changes what they report.
            AutomationProperties.SetItemStatus(this, Selected.Name);
            VisualStateManager.GoToState(this, Selected.Name, true);
        }
        #endregion

        #region Properties
        /// <summary>
        /// Gets or sets the item's link.
        /// </summary>
        public Uri ItemLink
        {
            get { return itemLink; }
            set { itemLink = value; }
        }

        /// <summary>
        /// Gets or sets the title.
        /// </summary>
        public string Title
        {
            get { return this.title.Text; }
            set
            {
                this.title.Text = value;
                // The title text block does not wrap, so it is fitted to MaxTitleWidth (400) on
                // every assignment.
                FlyoutControlUtilities.SetTextToWidth(this.title, MaxTitleWidth);
            }
        }

        /// <summary>
        /// Gets or sets the description.
        /// </summary>
        public string Description
        {
            get { return this.fullDescription; }
            set 
            { 
                // The getter returns this copy rather than the text block's text, so it is
                // unaffected by what the ellipsis step does to the displayed text.
                this.fullDescription = value;
                this.description.Text = value;
            }
        }

        /// <summary>
        /// Gets or sets the read button text.
        /// </summary>
        public string ReadButtonText
        {
            // Returns null when Content has been set to something other than a string.
            get { return this.readButton.Content as string; }
            set { this.readButton.Content = value; }
        }

        public Button ReadButton
        {
            get { return this.readButton; }
        }

        /// <summary>
        /// Gets the flyout image viewer for this flyout item.
        /// </summary>
        public StandardFlyoutImage FlyoutImageViewer
        {
            get { return this.flyoutImageViewer; }
        }

        public Button TitleButton
        {
            get { return this.titleButton; }
        }
        #endregion

        #region IDisposable Members
        
        /// <summary>
        /// Dispose all the allocated resources.
        /// </summary>
        public void Dispose()
        {
            // Every subscriber is removed from both events, so the item no longer references their
            // targets. GetInvocationList returns a snapshot, so removing handlers inside the loop
            // is allowed.
            if (this.AccordionItemClickEvent != null)
            {
                foreach (Delegate d in this.AccordionItemClickEvent.GetInvocationList())
                {
                    AccordionItemClickHandler handler = (AccordionItemClickHandler)d;
                    this.AccordionItemClickEvent -= handler;
                }
            }

            if (this.AccordionItemSelectedEvent != null)
            {
                foreach (Delegate d in this.AccordionItemSelectedEvent.GetInvocationList())
                {
                    Action<StandardFlyoutAccordionItem> handler = (Action<StandardFlyoutAccordionItem>)d;
                    this.AccordionItemSelectedEvent -= handler;
                }
            }
        }
        #endregion

        /// <summary>
        /// Simulate mouse enter, showing the accordion item as selected..
        /// </summary>
        public void SimulateMouseEnter()
        {
            // Only the image viewer changes state. The item's own visual state stays as the
            // constructor set it.
            this.flyoutImageViewer.TransitionToSelectedState();
        }

        /// <summary>
        /// Creates the automation peer for this accordion item.
        /// </summary>
        /// <returns>Accordian item automation peer</returns>
        protected override AutomationPeer OnCreateAutomationPeer()
        {
            return new StandardFlyoutAccordionItemAutomationPeer(this);
        }

        #region Event Handlers
        /// <summary>
        /// Raise the click event when this item is clicked.
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void AccordionItemClick(object sender, RoutedEventArgs e)
        {
            if (this.AccordionItemClickEvent != null)
            {
                this.AccordionItemClickEvent(this);
            }
        }

        /// <summary>
        /// Adding ellipsis into the layout to accommodate item description text fitted into MaxDescriptionHeight
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void DescriptionTextBlockLoaded(object sender, EventArgs e)
        {
            FlyoutControlUtilities.AddEllipsis(this.description, MaxDescriptionHeight);
        }

        /// <summary>
        /// The mouse enter event handler.  This event handler will transition this item to the Selected state.
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        void ItemMouseEnter(object sender, MouseEventArgs e)
        {
            this.SimulateMouseEnter();
        }

        /// <summary>
        /// The mouse leave event handler.  This event handler will transition this item to the Unselected state.
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        void ItemMouseLeave(object sender, MouseEventArgs e)
        {
            // Mirrors SimulateMouseEnter, and touches only the image viewer's state.
            this.flyoutImageViewer.TransitionToUnselectedState();
        }
        #endregion
    }
}
