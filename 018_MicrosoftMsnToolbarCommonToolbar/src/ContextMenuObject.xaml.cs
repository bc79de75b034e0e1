/*
 * Holds context menu entries in a stack panel that callers fill through MenuItems. Pressing Escape
 * raises CloseWindow so the owner can dismiss the menu.
 */
using System;
using System.Windows;
using System.Windows.Automation;
using System.Windows.Controls;
using System.Windows.Input;

namespace Microsoft.Msn.Toolbar.Common.ToolbarControls
{
    [System.CLSCompliant(false)]
    public partial class ContextMenuObject : UserControl
    {
        public ContextMenuObject()
        {
            InitializeComponent();
            this.KeyDown += new KeyEventHandler(ContextMenuObject_KeyDown);
        }

        /// <summary>
        /// Starts with an empty handler, so raising it needs no null check even with no
        /// subscribers.
        /// </summary>
        public event Action CloseWindow = delegate { };

        public StackPanel MenuItems { get { return menuItems; } }

        void ContextMenuObject_KeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Escape)
            {
                this.CloseWindow();
            }
        }
    }
}
