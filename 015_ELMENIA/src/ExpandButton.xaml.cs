/*
 * Turns mouse input into visual-state changes for a two-state expand/collapse control. Enter,
 * leave and left-button down each move to one pointer state. Left-button up plays MouseUp, then
 * Expanded or Collapsed depending on IsExpanded, and only after that flips IsExpanded.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Ink;
using System.Windows.Input;
using System.Windows.Media.Animation;

namespace ELMENIA
{
    public partial class ExpandButton : UserControl
    {
        public ExpandButton()
        {
            InitializeComponent();
            MouseEnter += new MouseEventHandler(ExpandButton_MouseEnter);
            MouseLeave += new MouseEventHandler(ExpandButton_MouseLeave);
            MouseLeftButtonDown += new MouseButtonEventHandler(ExpandButton_MouseLeftButtonDown);
            MouseLeftButtonUp += new MouseButtonEventHandler(ExpandButton_MouseLeftButtonUp);
        }

        /// <summary>
        /// Setting this directly changes no visuals. It only decides which state the next button
        /// release moves to.
        /// </summary>
        public bool IsExpanded { get; set; }

        void ExpandButton_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            VisualStateManager.GoToState(this, "MouseUp", true);
            // The chosen state is the opposite of the current value. For example, false leads to
            // Expanded, and the flag then becomes true.
            if (IsExpanded)
            {
                VisualStateManager.GoToState(this, "Collapsed", true);
            }
            else
            {
                VisualStateManager.GoToState(this, "Expanded", true);
            }

            IsExpanded = !IsExpanded;
        }

        void ExpandButton_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            VisualStateManager.GoToState(this, "MouseDown", true);
        }

        void ExpandButton_MouseLeave(object sender, MouseEventArgs e)
        {
            VisualStateManager.GoToState(this,"MouseOut",true);
        }

        void ExpandButton_MouseEnter(object sender, MouseEventArgs e)
        {
            VisualStateManager.GoToState(this,"MouseOver",true);
        }
    }
}
