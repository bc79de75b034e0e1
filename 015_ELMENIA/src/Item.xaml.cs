/*
 * Displays one entry of a result list (search history, search suggestion, answer or image
 * suggestion) and drives its hover, selection and removal visuals. ItemType must be set before
 * Title, ImageSource and ImageAltText, because those setters pick their target elements from
 * itemType at the moment they run. The hover handlers and the selection-state handler share
 * isMouseOver and isSelected, so the remove button and high-contrast colors follow whichever of
 * the two is active. Clicking the remove button passes ItemData to the root Page's DeleteItem and
 * animates the item's height to zero. It then collapses the item and calls the Page's
 * HideEmptySection with the item type.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Ink;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Animation;

namespace ELMENIA
{
    public partial class Item : UserControl
    {
        /// <summary>
        /// Set by MouseEnter and MouseLeave and cleared when Title changes. While it is true, the
        /// selection handler leaves the button state and colors alone.
        /// </summary>
        bool isMouseOver = false;
        /// <summary>
        /// Tracks whether the selection group's newest state is Selected. While it is true,
        /// MouseLeave keeps the remove button enabled and the highlight colors on.
        /// </summary>
        bool isSelected = false;
        string itemType;
        string title;
        int[] titleHighlightPos;
        string url;
        bool isRemoveEnabled;
        string answerDesc;
        string answerAttribution;
        string imageSource;
        string imageAltText;
        double tempHeight;

        public double textBlockWidth;

        public Item()
        {
            InitializeComponent();

            // The minimum row height scales with DPI. For example, a DPIFactor of 1.5 gives 24 ×
            // 1.5 = 36.
            this.grdDefault.MinHeight = 24 * App.DPIFactor;

            this.MouseEnter += new MouseEventHandler(Item_MouseEnter);
            this.MouseLeave += new MouseEventHandler(Item_MouseLeave);
            this.MouseLeftButtonUp += new MouseButtonEventHandler(Item_MouseLeftButtonUp);

            this.btnRemoveItem.Click += new RoutedEventHandler(btnRemoveItem_Click);

            // Index 1 relies on the order of the visual state groups declared on LayoutRoot, and
            // the second group is treated as the selection group. CurrentStateChanging lets the
            // flags and the button update as the transition starts.
            VisualStateGroup visualStateGroupSelect = (VisualStateGroup)VisualStateManager.GetVisualStateGroups(this.LayoutRoot)[1];
            visualStateGroupSelect.CurrentStateChanging += new EventHandler<VisualStateChangedEventArgs>(visualStateGroupSelect_CurrentStateChanging);

            // The null-conditional leaves the tooltip's Text null when App.ResourceMan is null
            // instead of throwing.
            TextBlock toolTip = new TextBlock {
                TextWrapping = TextWrapping.Wrap,
                FontFamily = new FontFamily(App.MainFontFamily),
                FontSize = App.ToolTipFontSize,
                Text = App.ResourceMan?.GetString("DeleteButton"),
            };
            ToolTipService.SetToolTip(this.btnRemoveItem, toolTip);

            txtAnswerDesc.FontSize = App.MainFontSize;
            txtAnswerAttribution.FontSize = App.AttributionFontSize;
        }

        /// <summary>
        /// The object handed to the Page's DeleteItem when the remove button is clicked.
        /// </summary>
        public Item2 ItemData { get; set; }

        /// <summary>
        /// Only the four listed values change anything, and each check runs independently. An
        /// unrecognized type leaves the current layout and remove-button visibility as they were.
        /// </summary>
        public string ItemType
        {
            get { return itemType; }
            set
            {
                itemType = value;

                if (itemType == "SearchHistory")
                {
                    this.IsRemoveEnabled = true;
                }

                if (itemType == "SearchSuggestion")
                {
                    this.IsRemoveEnabled = false;
                }

                if (itemType == "Answer")
                {
                    // Answer and image-suggestion items give the second grid column zero width and
                    // replace the plain title with their own content.
                    this.grdDefault.ColumnDefinitions[1].Width = new GridLength(0);
                    this.ItemTitle.Visibility = Visibility.Collapsed;
                    this.grdAnswer.Visibility = Visibility.Visible;
                    this.imgAnswerImage.Visibility = Visibility.Visible;

                    this.IsRemoveEnabled = false;
                }

                if (itemType == "ImageSuggestion")
                {
                    this.grdDefault.ColumnDefinitions[1].Width = new GridLength(0);
                    this.ItemTitle.Visibility = Visibility.Collapsed;
                    this.grdAnswer.Visibility = Visibility.Collapsed;
                    this.imgAnswerImage.Visibility = Visibility.Collapsed;
                    this.imgImageSuggestion.Visibility = Visibility.Visible;

                    this.IsRemoveEnabled = false;
                }
            }
        }

        /// <summary>
        /// Writes to txtAnswerTitle for Answer items and to ItemTitle otherwise, which is why
        /// ItemType has to be set first.
        /// </summary>
        public string Title
        {
            get { return title; }
            set
            {
                title = value;

                if (itemType == "Answer")
                {
                    txtAnswerTitle.Text = value;
                }
                else
                {
                    ItemTitle.Text = value;
                }

                
                // Resets the hover visuals without animation. The item looks un-hovered, and its
                // remove button stays disabled until the next MouseEnter or a Selected state
                // enables it.
                VisualStateManager.GoToState(this, "MouseOut", false);
                this.isMouseOver = false;
                btnRemoveItem.IsEnabled = false;
            }
        }

        public int[] TitleHighlightPos
        {
            get { return titleHighlightPos; }
            set
            {
                titleHighlightPos = value;

                // The positions go unchanged to ItemTitle's Highlights, so they appear only where
                // ItemTitle is visible, which excludes Answer and ImageSuggestion items.
                ItemTitle.Highlights = value;
            }
        }

        public string Url
        {
            get { return url; }
            set { url = value; }
        }

        /// <summary>
        /// Decides whether the remove button takes part in layout at all. Whether it can be clicked
        /// is governed separately by IsEnabled, which the hover and selection handlers toggle.
        /// </summary>
        public bool IsRemoveEnabled
        {
            get { return isRemoveEnabled; }
            set
            {
                isRemoveEnabled = value;
                if (isRemoveEnabled)
                {
                    btnRemoveItem.Visibility = Visibility.Visible;
                }
                else
                {
                    btnRemoveItem.Visibility = Visibility.Collapsed;
                }
            }
        }

        public string AnswerDesc
        {
            get { return answerDesc; }
            set
            {
                answerDesc = value;
                txtAnswerDesc.Text = value;
            }
        }

        public string AnswerAttribution
        {
            get { return answerAttribution; }
            set
            {
                answerAttribution = value;
                txtAnswerAttribution.Text = value;
                // Collapsing the text block, rather than leaving it empty, frees the space the
                // attribution line would otherwise take.
                if (String.IsNullOrEmpty(value))
                {
                    this.txtAnswerAttribution.Visibility = Visibility.Collapsed;
                }
                else
                {
                    this.txtAnswerAttribution.Visibility = Visibility.Visible;
                }
            }
        }

        public string ImageSource
        {
            get { return imageSource; }
            set
            {
                imageSource = value;

                // Null or empty values are stored but leave the current image untouched.
                // RelativeOrAbsolute accepts both relative paths and full URIs, and items of other
                // types keep the value without showing it.
                if (!String.IsNullOrEmpty(value))
                {
                    if (itemType == "Answer")
                    {
                        imgAnswerImage.Source = new System.Windows.Media.Imaging.BitmapImage(new Uri(imageSource, UriKind.RelativeOrAbsolute));
                    }

                    if (itemType == "ImageSuggestion")
                    {
                        imgImageSuggestion.Source = new System.Windows.Media.Imaging.BitmapImage(new Uri(imageSource, UriKind.RelativeOrAbsolute));
                    }
                }
            }
        }

        public string ImageAltText
        {
            get { return imageAltText; }
            set
            {
                imageAltText = value;

                // Null or empty text leaves any existing tooltip in place. Answer items get the
                // text on the answer image only, while image-suggestion items attach it to the
                // whole item.
                if (!String.IsNullOrEmpty(value))
                {
                    if (itemType == "Answer")
                    {
                        TextBlock toolTip = new TextBlock {
                            TextWrapping = TextWrapping.Wrap,
                            FontFamily = new FontFamily(App.MainFontFamily),
                            FontSize = App.ToolTipFontSize,
                            Text = imageAltText,
                        };
                        ToolTipService.SetToolTip(this.imgAnswerImage, toolTip);
                    }

                    if (itemType == "ImageSuggestion")
                    {
                        TextBlock toolTip = new TextBlock {
                            TextWrapping = TextWrapping.Wrap,
                            FontFamily = new FontFamily(App.MainFontFamily),
                            FontSize = App.ToolTipFontSize,
                            Text = imageAltText,
                        };
                        
                        ToolTipService.SetToolTip(this, toolTip);
                    }
                }
            }
        }

        /// <summary>
        /// Tracks selection from the Selected/Unselected states. While the pointer is over
        /// the item, MouseEnter already enabled the button and set highlight colors, so only a
        /// non-hovered item is updated here.
        /// </summary>
        void visualStateGroupSelect_CurrentStateChanging(object sender, VisualStateChangedEventArgs e)
        {
            if (e.NewState.Name == "Selected")
            {
                isSelected = true;
            }
            else
            {
                isSelected = false;
            }

            // For example, selecting an item the pointer is not over enables its button here.
            // Moving the pointer off a selected item later keeps the button enabled, because
            // MouseLeave checks isSelected.
            if (!isMouseOver)
            {
                if (e.NewState.Name == "Selected")
                {
                    btnRemoveItem.IsEnabled = true;

                    // Only high-contrast mode swaps the text brushes to system colors; otherwise
                    // the visual states alone style the text.
                    if (SystemParameters.HighContrast)
                    {
                        ItemTitle.Foreground = new SolidColorBrush(SystemColors.HighlightTextColor);
                        txtAnswerTitle.Foreground = new SolidColorBrush(SystemColors.HighlightTextColor);
                        txtAnswerDesc.Foreground = new SolidColorBrush(SystemColors.HighlightTextColor);
                        txtAnswerAttribution.Foreground = new SolidColorBrush(SystemColors.HighlightTextColor);
                    }
                }
                else
                {
                    btnRemoveItem.IsEnabled = false;

                    if (SystemParameters.HighContrast)
                    {
                        ItemTitle.Foreground = new SolidColorBrush(SystemColors.WindowTextColor);
                        txtAnswerTitle.Foreground = new SolidColorBrush(SystemColors.WindowTextColor);
                        txtAnswerDesc.Foreground = new SolidColorBrush(SystemColors.WindowTextColor);
                        txtAnswerAttribution.Foreground = new SolidColorBrush(SystemColors.WindowTextColor);
                    }
                }
            }
        }

        /// <summary>
        /// Deletion of the data is requested before the animation starts, so the Page sees the
        /// removal at once while the item stays visible for the 0.2-second collapse.
        /// </summary>
        void btnRemoveItem_Click(object sender, RoutedEventArgs e)
        {
            Page rootPage = (Page)App.Current.RootVisual;
            rootPage.DeleteItem(this.ItemData);
            this.RemoveItem();
        }

        /// <summary>
        /// Animates the control's Height from LayoutRoot's current rendered height to 0 over 0.2
        /// seconds. FillBehavior.Stop drops the animated value once the storyboard ends, and the
        /// completed handler then hides the item.
        /// </summary>
        public void RemoveItem()
        {
            Storyboard storyboard;
            Duration duration = new Duration(TimeSpan.FromSeconds(0.20));

            DoubleAnimation collapseAnimationWidth = new DoubleAnimation();
            collapseAnimationWidth.From = LayoutRoot.ActualHeight;
            // The control's own Height before collapsing is kept so the completed handler can
            // restore it on the element the animation changed.
            tempHeight = this.Height;
            collapseAnimationWidth.To = 0;
            collapseAnimationWidth.Duration = duration;

            Storyboard.SetTarget(collapseAnimationWidth, this);
            Storyboard.SetTargetProperty(collapseAnimationWidth, new PropertyPath("(UIElement.Height)"));

            storyboard = new Storyboard();
            storyboard.Duration = duration;
            storyboard.AutoReverse = false;
            storyboard.Children.Add(collapseAnimationWidth);
            storyboard.Completed += new EventHandler(storyboard_Completed);
            storyboard.FillBehavior = FillBehavior.Stop;
            storyboard.Begin();

            // Unselected is applied right away rather than after the animation, so the selection
            // visuals are gone while the item shrinks.
            VisualStateManager.GoToState(this, "Unselected", false);
        }

        /// <summary>
        /// Runs once the collapse finishes and passes the item's type to the Page's
        /// HideEmptySection.
        /// </summary>
        void storyboard_Completed(object sender, EventArgs e)
        {
            // Collapsing before restoring Height avoids a visible jump back to full size.
            this.Visibility = Visibility.Collapsed;
            this.Height = tempHeight;

            Page rootPage = (Page)App.Current.RootVisual;
            rootPage.HideEmptySection(itemType);
        }

        void Item_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            // Any left-button release on the item is handed to App.ClickItem together with this
            // control.
            App.ClickItem(this);
        }

        void Item_MouseLeave(object sender, MouseEventArgs e)
        {
            VisualStateManager.GoToState(this, "MouseOut", true);
            this.isMouseOver = false;
            // A selected item keeps its enabled button and highlight colors after the pointer
            // leaves; only an unselected one reverts.
            if (!isSelected)
            {
                btnRemoveItem.IsEnabled = false;
                if (SystemParameters.HighContrast)
                {
                    ItemTitle.Foreground = new SolidColorBrush(SystemColors.WindowTextColor);
                    txtAnswerTitle.Foreground = new SolidColorBrush(SystemColors.WindowTextColor);
                    txtAnswerDesc.Foreground = new SolidColorBrush(SystemColors.WindowTextColor);
                    txtAnswerAttribution.Foreground = new SolidColorBrush(SystemColors.WindowTextColor);
                }
            }
        }

        void Item_MouseEnter(object sender, MouseEventArgs e)
        {
            VisualStateManager.GoToState(this, "MouseOver", true);
            this.isMouseOver = true;
            // A selected item already had its button enabled by the selection handler, so only the
            // unselected case needs it here. Under high contrast, the highlight colors are set in
            // both cases.
            if (!isSelected)
            {
                btnRemoveItem.IsEnabled = true;
            }

            if (SystemParameters.HighContrast)
            {
                ItemTitle.Foreground = new SolidColorBrush(SystemColors.HighlightTextColor);
                txtAnswerTitle.Foreground = new SolidColorBrush(SystemColors.HighlightTextColor);
                txtAnswerDesc.Foreground = new SolidColorBrush(SystemColors.HighlightTextColor);
                txtAnswerAttribution.Foreground = new SolidColorBrush(SystemColors.HighlightTextColor);
            }
        }
    }
}
