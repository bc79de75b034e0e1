namespace Microsoft.Msn.Toolbar.Common.FlyoutControl
{
  using System;
  using System.Linq;
  using System.Windows;
  using System.Windows.Controls;
  using System.Windows.Documents;
  using System.Windows.Ink;
  using System.Windows.Input;
  using System.Windows.Media;
  using System.Windows.Media.Animation;
  using System.Windows.Media.Imaging;

  /// <summary>
  /// Title Container control
  /// </summary>
  [CLSCompliant(false)]
  public partial class TitleContainer : UserControl
  {
    /// <summary>
    /// This class only stores these links. Handlers of IconClick and TitleClick decide what to do
    /// with them.
    /// </summary>
    private Uri iconLink = null;
    private Uri titleLink = null;

    /// <summary>
    /// Define event handler delegate
    /// </summary>
    /// <param name="sender">TitleContainer control where the event was triggered</param>
    public delegate void TitleContainerControlClick(TitleContainer sender);

    /// <summary>
    /// Fired when the user clicks the icon
    /// </summary>
    public event TitleContainerControlClick IconClick;

    /// <summary>
    /// Fired when the user clicks the title text
    /// </summary>
    public event TitleContainerControlClick TitleClick;

    /// <summary>
    /// Initializes a new instance of the TitleContainer class.
    /// </summary>
    public TitleContainer()
    {
      this.InitializeComponent();

      // Focus swaps the help image just as the mouse does, so keyboard users get the same
      // highlight.
      this.btnHelp.MouseEnter += new MouseEventHandler(this.BtnHelp_MouseEnter);
      this.btnHelp.MouseLeave += new MouseEventHandler(this.BtnHelp_MouseLeave);
      this.btnHelp.GotFocus += new RoutedEventHandler(this.BtnHelp_GotFocus);
      this.btnHelp.LostFocus += new RoutedEventHandler(this.BtnHelp_LostFocus);
      this.btnTitle.Click += new RoutedEventHandler(this.OnTitleClick);
      // The icon has no button, so its click is raised on left button release.
      this.icon.MouseLeftButtonUp += new System.Windows.Input.MouseButtonEventHandler(OnIconMouseLeftButtonUp);
      this.icon.ImageFailed += new EventHandler<ExceptionRoutedEventArgs>(IconImageFailed);
    }

    /// <summary>
    /// With no subscribers the icon click is ignored.
    /// </summary>
    private void OnIconMouseLeftButtonUp(object sender, System.Windows.Input.MouseButtonEventArgs e)
    {
      if (this.IconClick != null)
      {
        this.IconClick(this);
      }
    }

    /// <summary>
    /// Gets or sets the icon image source.
    /// </summary>
    public System.Windows.Media.ImageSource IconImage
    {
      get
      {
        return this.icon.Source;
      }

      set
      {
        this.icon.Source = value;
      }
    }

    /// <summary>
    /// Gets the Icon Image 
    /// </summary>
    public Image Icon
    {
      get { return this.icon; }
    }

    /// <summary>
    /// Gets or sets the cursor for the icon
    /// </summary>
    public Cursor IconCursor
    {
      get { return this.icon.Cursor; }
      set { this.icon.Cursor = value; }
    }

    /// <summary>
    /// Gets or sets the Title button
    /// </summary>
    public Button TitleButton
    {
      get { return this.btnTitle; }
      set { this.btnTitle = value; }
    }

    /// <summary>
    /// Gets or sets the title text.
    /// </summary>
    public string TitleText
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
    /// Gets the Title Text Block
    /// </summary>
    public TextBlock Title
    {
      get { return this.title; }
    }

    /// <summary>
    /// Gets or sets the cursor for the Title
    /// </summary>
    public Cursor TitleCursor
    {
      get { return this.title.Cursor; }
      set { this.title.Cursor = value; }
    }

    /// <summary>
    /// Gets or sets the icon link Uri.
    /// </summary>
    public Uri IconLink
    {
      get
      {
        return this.iconLink;
      }

      set
      {
        this.iconLink = value;
      }
    }

    /// <summary>
    /// Gets or sets the title link Uri.
    /// </summary>
    public Uri TitleLink
    {
      get
      {
        return this.titleLink;
      }

      set
      {
        this.titleLink = value;
      }
    }

    /// <summary>
        /// Gets the IconArea 
        /// </summary>
    public ContentControl IconArea
    {
      get { return this.iconArea; }
    }    

    /// <summary>
    /// Gets the HelpGrid
    /// </summary>
    public Grid HelpGrid
    {
      get { return this.helpGrid; }
    }

    /// <summary>
    /// Gets The Help Button
    /// </summary>
    public Button HelpButton
    {
      get { return this.btnHelp; }
    }

    /// <summary>
    /// Ensure the help icon is hidden when the user mouses away
    /// from the TitlePanel control.
    /// </summary>
    private void BtnHelp_MouseLeave(object sender, MouseEventArgs e)
    {
      this.ChangeHelpIconToUnselected();
    }

    /// <summary>
    /// Ensure the help icon is displayed when the user mouses over
    /// from the TitlePanel control.
    /// </summary>
    private void BtnHelp_MouseEnter(object sender, MouseEventArgs e)
    {
      this.ChangeHelpIconToSelected();
    }

    /// <summary>
    /// Ensure the help icon is hidden when the user loses focus from
    /// from the TitlePanel control.
    /// </summary>
    private void BtnHelp_LostFocus(object sender, RoutedEventArgs e)
    {
      this.ChangeHelpIconToUnselected();
    }

    /// <summary>
    /// Ensure the help icon is displayed when the user gets focus from
    /// from the TitlePanel control.
    /// </summary>
    private void BtnHelp_GotFocus(object sender, RoutedEventArgs e)
    {
      this.ChangeHelpIconToSelected();
    }

    /// <summary>
    /// Change to "over" icon.
    /// </summary>
    private void ChangeHelpIconToSelected()
    {
      // Each change loads a new BitmapImage from a path relative to the application. The two image
      // paths must exist there.
      this.iconHelp.Source = new BitmapImage(new Uri("images/help-button-over.png", UriKind.Relative));
    }

    /// <summary>
    /// Change to "unselected" icon.
    /// </summary>
    private void ChangeHelpIconToUnselected()
    {
      // Mouse leave and focus loss both call this, so either event restores the plain help image.
      this.iconHelp.Source = new BitmapImage(new Uri("images/help-button.png", UriKind.Relative));
    }

    /// <summary>
    /// Invoked when the title button is clicked
    /// </summary>
    /// <param name="sender">Event sender</param>
    /// <param name="e">Event arguments</param>
    private void OnTitleClick(object sender, RoutedEventArgs e)
    {
      // With no subscribers the title click is ignored.
      if (this.TitleClick != null)
      {
        this.TitleClick(this);
      }
    }

    // An error occurs when the icon image could not be downloaded.
    // In this case, the icon source is cleared.
    private void IconImageFailed(object sender, ExceptionRoutedEventArgs e)
    {
      // Clearing the source leaves the icon blank, and IconImage then returns null.
      this.icon.Source = null;
    }
  }
}
