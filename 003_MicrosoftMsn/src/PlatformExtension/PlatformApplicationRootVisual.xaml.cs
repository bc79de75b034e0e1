/*
 * Root UserControl that hosts elements inside the XAML-defined panel addRoot, where children are
 * added, removed or cleared, and whose vertical alignment is exposed as a property. The loader
 * sets a new instance as RootVisual at startup.
 */
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Ink;
using System.Windows.Media.Animation;

namespace Microsoft.Msn.PlatformExtension
{
    public partial class PlatformApplicationRootVisual : UserControl
    {
        public PlatformApplicationRootVisual()
        {
            InitializeComponent();
        }

        public VerticalAlignment RootVisualVerticalAlignment
        {
            get
            {
                return addRoot.VerticalAlignment;
            }
            set
            {
                addRoot.VerticalAlignment = value;
            }
        }

        public void AddChild(UIElement child)
        {
            addRoot.Children.Add(child);
        }

        /// <summary>
        /// Returns false when the element was not a child of the panel.
        /// </summary>
        public bool RemoveChild(UIElement child)
        {
            return addRoot.Children.Remove(child);
        }

        public void Clear()
        {
            addRoot.Children.Clear();
        }
    }
}
