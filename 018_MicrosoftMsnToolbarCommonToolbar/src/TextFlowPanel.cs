namespace Microsoft.Msn.Toolbar.Common.ToolbarControls {
    using System;
    using System.Collections.Generic;
    using System.Windows;
    using System.Windows.Controls;

    /// <summary>
    /// Renders a list of text and links.
    /// </summary>
    /// <example>
    /// <!--Example TextFlowPanel definition in XAML-->
    /// <local:TextFlowPanel x:Name="flowPanel">
	///     <local:TextFlowPanel.ContentItems>
    ///	    	<toolbarcommon:FlowText Text="You just rolled the highest score ever! Now that's " />
	///		    <toolbarcommon:FlowLink Text="what I call dice magic." />
    ///		    <toolbarcommon:FlowText Text="Powered by" />
	///		    <toolbarcommon:FlowLink Text="SilverLight" />
	///	    </local:TextFlowPanel.ContentItems>		
    /// </local:TextFlowPanel>
    /// </example>
    [TemplatePart(Name = "RootPanel", Type = typeof(StackPanel))]
    public class TextFlowPanel : Control
    {
        #region Fields

        /// <summary>
        /// Changing ContentItems reflows immediately and clears textArranged, so the next measure
        /// pass reflows again with the new available width.
        /// </summary>
        public static readonly DependencyProperty ContentItemsProperty = DependencyProperty.Register(
            "ContentItems",
            typeof(IEnumerable<IFlowItem>),
            typeof(TextFlowPanel),
            new PropertyMetadata(OnContentChanged));
        public static readonly DependencyProperty LinkStyleProperty = DependencyProperty.Register(
            "LinkStyle",
            typeof(Style),
            typeof(TextFlowPanel),
            new PropertyMetadata(LinkStyleChanged));
        /// <summary>
        /// The default int.MaxValue means the line limit is effectively unlimited. A value of 1 or
        /// less sends every item that does not fit into the final ellipsis branch of FlowText.
        /// </summary>
        public static readonly DependencyProperty MaxLinesProperty = DependencyProperty.Register(
            "MaxLines",
            typeof(int),
            typeof(TextFlowPanel),
            new PropertyMetadata(int.MaxValue));
        public static readonly DependencyProperty TextStyleProperty = DependencyProperty.Register(
            "TextStyle",
            typeof(Style),
            typeof(TextFlowPanel),
            new PropertyMetadata(TextStyleChanged));

        private double maxLineWidth;
        /// <summary>
        /// This dictionary is handed to every item by reference. Style changes made through
        /// UpdateStyle are therefore seen by the items, but only take effect on their next size or
        /// display sync.
        /// </summary>
        private Dictionary<string, Style> styleDictionary = new Dictionary<string, Style>();
        private StackPanel rootPanel;
        private bool textArranged;
        /// <summary>
        /// The setter has no getter. The value is forwarded to Truncate as the wordbreak flag for
        /// items split across lines.
        /// </summary>
        private bool wordWrap = true;

        #endregion Fields

        /// <summary>
        /// Initializes a new instance of the TextFlowPanel class.
        /// </summary>
        public TextFlowPanel()
        {
            this.DefaultStyleKey = typeof(TextFlowPanel);
        }

        #region Properties

        /// <summary>
        /// Gets or sets the collection of items that should be rendered.
        /// </summary>
        public IEnumerable<IFlowItem> ContentItems
        {
            get { return (IEnumerable<IFlowItem>)GetValue(ContentItemsProperty); }
            set { SetValue(ContentItemsProperty, value); }
        }

        /// <summary>
        /// Gets or sets the style used for links.
        /// </summary>
        public Style LinkStyle
        {
            get { return (Style)GetValue(LinkStyleProperty); }
            set { SetValue(LinkStyleProperty, value); }
        }

        /// <summary>
        /// Gets or sets the maximum number of lines the control can use.
        /// </summary>
        public int MaxLines
        {
            get { return (int)GetValue(MaxLinesProperty); }
            set { SetValue(MaxLinesProperty, value); }
        }

        /// <summary>
        /// Gets or sets the style used for text.
        /// </summary>
        public Style TextStyle
        {
            get { return (Style)GetValue(TextStyleProperty); }
            set { SetValue(TextStyleProperty, value); }
        }

        /// <summary>
        /// Sets this value when word wrap behavior should be altered.
        /// </summary>
        public bool WordWrap
        {
            set { this.wordWrap = value; }
        }

        /// <summary>
        /// Gets or sets the maximum width a single line can occupy.
        /// </summary>
        public double MaxLineWidth
        {
            get { return this.maxLineWidth; }
            set
            {
                maxLineWidth = value;
                // Setting the width reflows at once, but it does not clear textArranged. The next
                // MeasureOverride will therefore not overwrite this width with the available size.
                FlowText();
            }
        }

        #endregion Properties

        #region Methods

        /// <summary>
        /// Template application event.
        /// </summary>
        public override void OnApplyTemplate()
        {
            base.OnApplyTemplate();

            // FlowText returns early while rootPanel is null, so no layout happens before the
            // template has been applied.
            this.rootPanel = this.GetTemplateChild("RootPanel") as StackPanel;
            if (this.rootPanel == null)
            {
                throw new InvalidOperationException("rootPanel cannot be null. Ensure there is a stack panel called RootPanel in the template.");
            }
        }

        protected override Size MeasureOverride(Size availableSize)
        {
            // The available width is adopted only on the first measure after a content change.
            // Later measures reuse the flowed lines, so resizing does not reflow unless
            // MaxLineWidth or ContentItems changes.
            if (!this.textArranged)
            {
                this.maxLineWidth = availableSize.Width;
                this.FlowText();
            }

            this.rootPanel.Measure(availableSize);
            return this.rootPanel.DesiredSize;
        }

        /// <summary>
        /// Executed whenever ContentItems changes.
        /// </summary>
        /// <param name="source">The control that the property has been changed on.</param>
        /// <param name="args">Arguments indicating the property that changed and what changed.</param>
        private static void OnContentChanged(DependencyObject source, DependencyPropertyChangedEventArgs args)
        {
            TextFlowPanel textFlowPanel = source as TextFlowPanel;
            if (textFlowPanel != null)
            {
                textFlowPanel.textArranged = false;
                textFlowPanel.FlowText();
            }
        }

        /// <summary>
        /// Updates the text style when it is changed.
        /// </summary>
        /// <param name="source">The control the property was changed on.</param>
        /// <param name="args">Data about the property change.</param>
        private static void TextStyleChanged(DependencyObject source, DependencyPropertyChangedEventArgs args)
        {
            // Updating a style does not reflow. The new style reaches the items on the next
            // FlowText.
            TextFlowPanel.UpdateStyle("TextStyle", source, args.NewValue as Style);
        }

        /// <summary>
        /// Updates the link style when it is changed.
        /// </summary>
        /// <param name="source">The control the property was changed on.</param>
        /// <param name="args">Data about the property change.</param>
        private static void LinkStyleChanged(DependencyObject source, DependencyPropertyChangedEventArgs args)
        {
            TextFlowPanel.UpdateStyle("LinkStyle", source, args.NewValue as Style);
        }
        /// <summary>
        /// Updates the style dictionary with a new style to put in.
        /// </summary>
        /// <param name="name">The name to use as the key.</param>
        /// <param name="source">The control the property was changed on.</param>
        /// <param name="style">The style to associate with the key.</param>
        private static void UpdateStyle(string name, DependencyObject source, Style style)
        {
            TextFlowPanel textFlowPanel = source as TextFlowPanel;
            if (textFlowPanel != null)
            {
                if (textFlowPanel.styleDictionary.ContainsKey(name))
                {
                    // The indexer assignment would also add a missing key. The two branches behave
                    // the same, and a null style is stored as a value rather than removed.
                    textFlowPanel.styleDictionary[name] = style;
                }
                else
                {
                    textFlowPanel.styleDictionary.Add(name, style);
                }
            }
        }

        /// <summary>
        /// This is the main method that renders the items into lines.
        /// </summary>
        private void FlowText()
        {
            if (this.ContentItems == null || this.rootPanel == null)
            {
                return;
            }

            // Every flow rebuilds all lines from scratch. Items are moved into the new line panels
            // by AddToPanel.
            this.rootPanel.Children.Clear();

            int currentLine = 1;
            // This variable tracks the width still free on the current line, not the width already
            // used.
            double currentLineWidth = this.maxLineWidth;
            
            StackPanel currentLinePanel = new StackPanel()
            {
                Orientation = Orientation.Horizontal,
                HorizontalAlignment = HorizontalAlignment.Left,
            };
            this.rootPanel.Children.Add(currentLinePanel);

            foreach (IFlowItem flowItem in this.ContentItems)
            {
                flowItem.Styles = this.styleDictionary;
                Size flowItemSize = flowItem.TextSize;

                // The comparison is strict, so an item exactly as wide as the remaining space goes
                // to a later branch.
                if (flowItemSize.Width < currentLineWidth)
                {
                    currentLineWidth -= flowItemSize.Width;

                    flowItem.AddToPanel(currentLinePanel);

                    // A \r on the item forces a new line.
                    if (flowItem.ClosesLine)
                    {
                        currentLinePanel = this.NewLine();
                        currentLine++;
                        currentLineWidth = this.maxLineWidth;
                    }
                }
                else if (currentLine < this.MaxLines && flowItemSize.Width < this.maxLineWidth)
                {
                    IFlowItem tempFlowItem = flowItem;
                    // The ellipsis is never used here because the item continues on the next line.
                    string removedText = tempFlowItem.Truncate(currentLineWidth, false, this.wordWrap);
                    tempFlowItem.AddToPanel(currentLinePanel);

                    tempFlowItem = tempFlowItem.CreateClone(removedText);
                    flowItemSize = tempFlowItem.TextSize;                            
                    currentLinePanel = this.NewLine();
                    // The new line starts with the remainder already placed on it, so its free
                    // width is the full width minus that remainder's width.
                    currentLineWidth = this.maxLineWidth - flowItemSize.Width;
                    tempFlowItem.AddToPanel(currentLinePanel);

                    // A \r on the item forces a new line.
                    if (tempFlowItem.ClosesLine)
                    {
                        currentLinePanel = this.NewLine();
                        currentLine++;
                        currentLineWidth = this.maxLineWidth;
                    }

                    currentLine++;
                }
                else if (flowItemSize.Width > this.maxLineWidth && currentLine < this.MaxLines)
                {
                    IFlowItem flowItemToProcess = flowItem;
                    while (flowItemSize.Width > this.maxLineWidth)
                    {
                        string removedText = flowItemToProcess.Truncate(currentLineWidth, currentLine == MaxLines, this.wordWrap);
                        flowItemToProcess.AddToPanel(currentLinePanel);

                        if (currentLine == this.MaxLines)
                        {
                            // On the last allowed line the truncated piece has already been
                            // placed, and the rest is dropped.
                            break;
                        }

                        currentLinePanel = this.NewLine();
                        currentLine++;
                        currentLineWidth = this.maxLineWidth;

                        flowItemToProcess = flowItemToProcess.CreateClone(removedText);
                        flowItemSize = flowItemToProcess.TextSize;                            
                    }

                    // A piece still too wide was cut with an ellipsis on the last allowed line, which
                    // ends the flow; otherwise the rest of the item goes on the current line.
                    if (flowItemSize.Width > this.maxLineWidth)
                    {
                        break;
                    }

                    flowItemToProcess.AddToPanel(currentLinePanel);
                    currentLineWidth = this.maxLineWidth - flowItemSize.Width;
                }
                else
                {
                    flowItem.Truncate(currentLineWidth, true, false);
                    if (string.IsNullOrEmpty(flowItem.Text))
                    {
                        // When nothing of the item fits, a single-character ellipsis still marks
                        // that content was cut.
                        flowItem.ReplaceText("…");
                    }

                    flowItem.AddToPanel(currentLinePanel);
                    break;
                }
            }

            // This flag stops MeasureOverride from reflowing again until the content changes.
            textArranged = true;
        }

        /// <summary>
        /// Adds a new line to the rendering.
        /// </summary>
        /// <returns>A new stack panel to use as the new line.</returns>
        private StackPanel NewLine()
        {
            StackPanel newPanel = new StackPanel()
            {
                Orientation = Orientation.Horizontal,
                HorizontalAlignment = HorizontalAlignment.Left
            };

            this.rootPanel.Children.Add(newPanel);
            return newPanel;
        }

        #endregion Methods
    }
}
