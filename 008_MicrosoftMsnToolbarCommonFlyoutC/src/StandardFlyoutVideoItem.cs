namespace Microsoft.Msn.Toolbar.Common.FlyoutControl
{
  using System;
  using System.Windows;
  using System.Windows.Automation.Peers;
  using System.Windows.Controls;
  using System.Windows.Ink;
  using System.Windows.Input;
  using System.Windows.Media;
  using System.Windows.Media.Animation;

  /// <summary>
  /// Implements Standard Flyout Video Item class.
  /// </summary>
  [CLSCompliant(false)]
  public partial class StandardFlyoutVideoItem : UserControl, IDisposable
  {
    /// <summary>
    /// Delegate that contains the signature of event raised handler when a Video Item is clicked.
    /// </summary>
    /// <param name="sender">StandardFlyoutVideoItem who raised the event.</param>
    public delegate void VideoItemClickHandler(StandardFlyoutVideoItem sender);

    /// <summary>
    /// Event raised handler when a Video Item is clicked.
    /// </summary>
    public event VideoItemClickHandler VideoItemClickEvent;

    /// <summary>
    /// Title height used by AddEllipsis when the item loads.
    /// </summary>
    private const double MaxTitleHeight = 40;

    private Uri itemLink;

    /// <summary>
    /// Initializes a new instance of the StandardFlyoutVideoItem class.
    /// </summary>
    public StandardFlyoutVideoItem()
    {
      this.InitializeComponent();
      this.Loaded += new RoutedEventHandler(this.OnStandardFlyoutVideoItemLoaded);
      // Focus drives the same visual states as the mouse, so the item chosen with the arrow keys
      // looks hovered.
      this.GotFocus += new RoutedEventHandler(this.StandardFlyoutVideoItem_GotFocus);
      this.LostFocus += new RoutedEventHandler(this.StandardFlyoutVideoItem_LostFocus);
      this.LayoutRoot.MouseEnter += new MouseEventHandler(this.VideoItemMouseEnter);
      this.LayoutRoot.MouseLeave += new MouseEventHandler(this.VideoItemMouseLeave);
      // The click is raised on button release anywhere over LayoutRoot.
      this.LayoutRoot.MouseLeftButtonUp += new MouseButtonEventHandler(this.VideoItemClick);
    }
    
    /// <summary>
    /// Gets or sets the video item address.
    /// </summary>
    public Uri ItemLink
    {
      get
      {
        return this.itemLink;
      }

      set
      {
        this.itemLink = value;
      }
    }

    /// <summary>
    /// Gets or sets the video item title.
    /// </summary>
    public string Title
    {
      get
      {
        return this.title.Text;
      }

      set
      {
        this.title.Text = value;
      }
    }

    /// <summary>
    /// Gets or sets the Video Watch Button Text
    /// </summary>
    public string VideoWatchButtonText
    {
      get
      {
        return this.videoWatchButton.Content as string;
      }

      set
      {
        this.videoWatchButton.Content = value;
      }
    }

    /// <summary>
    /// Gets the Video Watch Button
    /// </summary>
    public Button VideoWatchButton
    {
      get { return this.videoWatchButton; }
    }

    /// <summary>
    /// Gets The Video Play Button
    /// </summary>
    public Button VideoPlayButton
    {
      get { return this.videoPlayButton; }
    }

    /// <summary>
    /// Gets or sets the Image Source
    /// </summary>
    public ImageSource ImageSource
    {
      get { return this.imageViewer.ImageSource; }
      set
      {
        this.imageViewer.ImageSource = value;
        // The image and its reflection share one source, so set the image through this property to
        // keep them matched.
        this.imageViewerReflection.ImageSource = value;
      }
    }

    /// <summary>
    /// Gets the Standard Flyout Image 
    /// </summary>
    public StandardFlyoutImage ImageViewer
    {
      get { return this.imageViewer; }
    }

    #region IDisposable Members

    /// <summary>
    /// To dispose all the controls in the StandardFlyoutVideoItem.
    /// </summary>
    public void Dispose()
    {
      // unsubscribe every handler of the click event
      if (this.VideoItemClickEvent != null)
      {
        // GetInvocationList returns a copy, so removing handlers inside the loop is allowed. With
        // no subscribers, or on a second call, nothing happens.
        foreach (VideoItemClickHandler item in this.VideoItemClickEvent.GetInvocationList())
        {
          this.VideoItemClickEvent -= item;
        }
      }
    }
    #endregion

    /// <summary>
    /// Returns automation peers for StandardFlyoutVideoItem
    /// </summary>
    /// <returns>StandardFlyoutVideoItem automation implementation</returns>
    protected override AutomationPeer OnCreateAutomationPeer()
    {
      return new StandardFlyoutVideoItemAutomationPeer(this);
    }

    /// <summary>
    /// Invoked when the current video item gets focus.
    /// </summary>
    /// <param name="sender">Event sender</param>
    /// <param name="e">Event Arguments</param>
    private void StandardFlyoutVideoItem_GotFocus(object sender, RoutedEventArgs e)
    {
      // "MouseOver" and "Normal" must match state names in the button templates. If a state is
      // missing, GoToState changes nothing.
      VisualStateManager.GoToState(this.videoWatchButton, "MouseOver", true);
      VisualStateManager.GoToState(this.videoPlayButton, "MouseOver", true);
      // The image viewer uses its own named state objects rather than fixed strings.
      VisualStateManager.GoToState(this.imageViewer, this.imageViewer.MouseOver.Name, true);
    }

    /// <summary>
    /// Invoked when the current video item losses focus.
    /// </summary>
    /// <param name="sender">Event sender</param>
    /// <param name="e">Event Arguments</param>
    private void StandardFlyoutVideoItem_LostFocus(object sender, RoutedEventArgs e)
    {
      // Losing focus resets the hover look even if the pointer is still over the item.
      VisualStateManager.GoToState(this.videoWatchButton, "Normal", true);
      VisualStateManager.GoToState(this.videoPlayButton, "Normal", true);
      VisualStateManager.GoToState(this.imageViewer, this.ImageViewer.Normal.Name, true);
    }

    /// <summary>
    /// Invoked when a mouse enters the current video item.
    /// </summary>
    /// <param name="sender">Event sender</param>
    /// <param name="e">Event Arguments</param>
    private void VideoItemMouseEnter(object sender, MouseEventArgs e)
    {
      VisualStateManager.GoToState(this.videoWatchButton, "MouseOver", true);
      VisualStateManager.GoToState(this.videoPlayButton, "MouseOver", true);
      VisualStateManager.GoToState(this.imageViewer, this.ImageViewer.MouseOver.Name, true);
    }

    /// <summary>
    /// Invoked when a mouse leaves the current video item area.
    /// </summary>
    /// <param name="sender">Event sender</param>
    /// <param name="e">Event Arguments</param>
    private void VideoItemMouseLeave(object sender, MouseEventArgs e)
    {
      // Leaving with the mouse resets the look even while the item still has focus.
      VisualStateManager.GoToState(this.videoWatchButton, "Normal", true);
      VisualStateManager.GoToState(this.videoPlayButton, "Normal", true);
      VisualStateManager.GoToState(this.imageViewer, this.imageViewer.Normal.Name, true);
    }

    /// <summary>
    /// Invoked when a mouse left button clicks on a video item area.
    /// </summary>
    /// <param name="sender">Event sender</param>
    /// <param name="e">Event Arguments</param>
    private void VideoItemClick(object sender, RoutedEventArgs e)
    {
      // With no subscribers the click is ignored.
      if (this.VideoItemClickEvent != null)
      {
        this.VideoItemClickEvent(this);
      }
    }

    /// <summary>
    /// Invoked when a StandardFlyoutVideoItem gets loaded.
    /// </summary>
    /// <param name="sender">Event sender</param>
    /// <param name="e">Event Arguments</param>
    private void OnStandardFlyoutVideoItemLoaded(object sender, RoutedEventArgs e)
    {
      // The ellipsis is applied only once, on Loaded. Setting Title after the item has loaded does
      // not trim the text again.
      FlyoutControlUtilities.AddEllipsis(this.title, MaxTitleHeight);
    }
  }
}
