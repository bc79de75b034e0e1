using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;

namespace Microsoft.Msn.Toolbar.Common.FlyoutControl
{
    /// <summary>
    /// Standard flyout image for Flyout Photos and Accordion Flyouts
    /// </summary>
    [System.CLSCompliant(false)]
    public partial class StandardFlyoutImage : UserControl
    {
        #region fields
        /// <summary>
        /// This is the Y offset the photo content scrolls to. AdjustLayout sets it relative to the
        /// photo item, and AddPhotoItem then shifts it to be relative to the whole list.
        /// </summary>
        private double verticalPos;
        /// <summary>
        /// SetIndex and Index locate this image in StandardFlyoutPhotoContent's photo sets. They
        /// are assigned in AddPhotoItem.
        /// </summary>
        private int setIndex;
        private int index;
        private string imageCaption;
        /// <summary>
        /// Starts true because the constructor already subscribes to the mouse events.
        /// EnableMouseOver relies on this flag matching the subscriptions.
        /// </summary>
        private bool mouseOverEnabled = true;
        #endregion

        #region Constructor
        /// <summary>
        /// Standard flyout image constructor
        /// </summary>
        public StandardFlyoutImage()
        {
            InitializeComponent();

            this.MouseEnter += this.ImageControlMouseEnter;
            this.MouseLeave += this.ImageControlMouseLeave;
            // Only this Image raises ImageFailed here, which is what lets the handler cast sender
            // to Image.
            image.ImageFailed += this.ImageFailed;
        }
        #endregion

        #region Public Properties

        /// <summary>
        /// Image's source
        /// </summary>
        public ImageSource ImageSource
        {
            get { return this.image.Source; }
            set { this.image.Source = value; }
        }

        /// <summary>
        /// Image's (iamge control) caption
        /// </summary>
        public string ImageCaption
        {
            get { return this.imageCaption; }
            set { this.imageCaption = value; }
        }

        /// <summary>
        /// Image border
        /// </summary>
        public bool HideBorder
        {
            // Write-only. rect3 and rect4 make up the border.
            set
            {
                if (true == value)
                {
                    this.rect3.Visibility = Visibility.Collapsed;
                    this.rect4.Visibility = Visibility.Collapsed;
                }
                else
                {
                    this.rect3.Visibility = Visibility.Visible;
                    this.rect4.Visibility = Visibility.Visible;
                }
            }
        }
        /// <summary>
        /// Enable mouse over event.
        /// </summary>
        public bool EnableMouseOver
        {
            set
            {
                // Acting only on a real change keeps the handlers from being added twice or
                // removed when they are not attached.
                if (value == true && mouseOverEnabled == false)
                {
                    mouseOverEnabled = true;
                    this.MouseEnter += this.ImageControlMouseEnter;
                    this.MouseLeave += this.ImageControlMouseLeave;
                }
                else if (value == false && mouseOverEnabled == true)
                {
                    mouseOverEnabled = false;
                    this.MouseEnter -= this.ImageControlMouseEnter;
                    this.MouseLeave -= this.ImageControlMouseLeave;
                }
            }
        }
        #endregion

        #region Internal & Public Properties
        /// <summary>
        /// Gets or sets image's Y position.
        /// </summary>
        internal double VerticalPos
        {
            get { return this.verticalPos; }
            set { this.verticalPos = value; }
        }

        /// <summary>
        /// Gets or sets image set index.
        /// </summary>
        internal int SetIndex
        {
            get { return this.setIndex; }
            set { this.setIndex = value; }
        }

        /// <summary>
        /// Gets or sets index of an image in an image set.
        /// </summary>
        internal int Index
        {
            get { return this.index; }
            set { this.index = value; }
        }
        #endregion

        #region Public Methods
        /// <summary>
        /// Goes to the selected state.  This is used by the flyout control for simulating mouse enter.
        /// </summary>
        public void TransitionToSelectedState()
        {
            // Selected and Unselected live in a group apart from Normal and MouseOver, so hover
            // and selection apply independently.
            VisualStateManager.GoToState(this, this.Selected.Name, true);
        }

        /// <summary>
        /// Goes to the unselected state.  This is used by the flyout control for simulating mouse leave.
        /// </summary>
        public void TransitionToUnselectedState()
        {
            VisualStateManager.GoToState(this, this.Unselected.Name, true);
        }
        #endregion

        #region Mouse Events

        /// <summary>
        /// Mouse switches to mouse-over state.
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        void ImageControlMouseEnter(object sender, MouseEventArgs e)
        {
            VisualStateManager.GoToState(this, this.MouseOver.Name, true);
        }

        /// <summary>
        /// Mouse exits to normal state.
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        void ImageControlMouseLeave(object sender, MouseEventArgs e)
        {
            VisualStateManager.GoToState(this, this.Normal.Name, true);
        }
        #endregion

        /// <summary>
        /// Handler for Image Failed. Clear the image and hide this control.
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        void ImageFailed(object sender, ExceptionRoutedEventArgs e)
        {
            // The source is cleared and the whole control is collapsed, so a failed image takes no
            // layout space.
            Image img = (Image)sender;
            img.Source = null;
            this.Visibility = Visibility.Collapsed;
        }
    }
}
