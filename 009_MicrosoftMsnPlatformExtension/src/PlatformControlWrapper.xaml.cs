namespace Microsoft.Msn.PlatformExtension
{
    using System;
    using System.Collections.Generic;
    using System.Windows;
    using System.Windows.Controls;
    using System.Windows.Media;

    /// <summary>
    /// Top-most wrapper OnTop of any control supplied by a silverlight component developer,
    /// Only needed if you need to wrap a UI control you've created on behalf of the component, most don't
    /// need this class.
    /// </summary>
    public partial class PlatformControlWrapper : UserControl, ICommitableControl
    {
        /// <summary>
        /// Callback that closes the flyout window
        /// </summary>
        private Action closeFlyoutCallback;

        /// <summary>
        /// Initializes a new instance of the <see cref="PlatformControlWrapper"/> class
        /// </summary>
        public PlatformControlWrapper()
        {
            this.InitializeComponent();
        }

        /// <summary>
        /// Gets or sets the type.
        /// </summary>
        /// <value>The type.</value>
        public ControlType Type { get; set; }
        
        /// <summary>
        /// We need to set the background to the wrapper to allow composited background color settings
        /// </summary>
        public Brush LayoutRootBackground
        {
            get
            {
                return this.layoutRoot.Background;
            }

            set
            {
                this.layoutRoot.Background = value;
            }
        }

        /// <summary>
        /// Gets or sets the control root visual.
        /// </summary>
        /// <value>The control root visual.</value>
        public FrameworkElement ControlRootVisual
        {
            get
            {
                FrameworkElement control = null;
                if (this.layoutRoot.Children.Count > 0)
                {
                    control = this.layoutRoot.Children[0] as FrameworkElement;
                }

                return control;
            }

            set
            {
                // At most one child is kept, and ControlRootVisual reads back index 0.
                this.layoutRoot.Children.Clear();
                this.layoutRoot.Children.Add(value);

                ICommitableControl commitChildControl = this.ControlRootVisual as ICommitableControl;
                if (commitChildControl != null)
                {
                    // A new child receives any callback that was set earlier, so the set order
                    // does not matter.
                    commitChildControl.SetCloseFlyoutCallback(this.closeFlyoutCallback);
                }
            }
        }

        /// <summary>
        /// Tells the ControlRootVisual to save all unsaved settings
        /// </summary>
        public void CommitChanges()
        {
            ICommitableControl commitChildControl = this.ControlRootVisual as ICommitableControl;
            if (commitChildControl != null)
            {
                commitChildControl.CommitChanges();
            }
        }

        /// <summary>
        /// Retrieves events needed for seaport logging
        /// </summary>
        /// <returns>list of seaportEvents</returns>
        public List<KeyValuePair<string, string>> GetSeaPortLogStream()
        {
            // Returns null, not an empty list, when the child does not implement
            // ICommitableControl.
            List<KeyValuePair<string, string>> parameters = null;
            ICommitableControl commitChildControl = this.ControlRootVisual as ICommitableControl;

            if (commitChildControl != null)
            {
                parameters = commitChildControl.GetSeaPortLogStream();
            }

            return parameters;
        }

        /// <summary>
        /// This callback closes the flyout when the developer determines a close needs to occur.  
        /// MUST BE CALLED here and the callback must be set on the ControlRootVisual
        /// </summary>
        /// <param name="callback">callback that needs to be invoked for the flyout window to close</param>
        public void SetCloseFlyoutCallback(Action callback)
        {
            this.closeFlyoutCallback = callback;
            // The callback is stored first, so a child assigned later still receives it.
            ICommitableControl commitChildControl = this.ControlRootVisual as ICommitableControl;
            if (commitChildControl != null)
            {
                commitChildControl.SetCloseFlyoutCallback(this.closeFlyoutCallback);
            }
        }

        /// <summary>
        /// Gets the post event button description
        /// </summary>
        /// <returns>description of the button tooltip</returns>
        public string GetButtonDescription()
        {
            ICommitableControl commitChildControl = this.ControlRootVisual as ICommitableControl;
            string description = string.Empty;

            if (commitChildControl != null)
            {
                description = commitChildControl.GetButtonDescription();
            }

            return description;
        }
    }
}
