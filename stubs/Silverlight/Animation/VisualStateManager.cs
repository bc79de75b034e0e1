// Plain stand-in for the Silverlight runtime: visual states (GoToState applies the state's storyboard end values).
using System.Collections;
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using System.Windows.Controls;
using System.Windows.Markup;
using System.Windows.Media.Animation;

namespace System.Windows
{
    public class VisualStateManager : DependencyObject
    {
        private static readonly ConditionalWeakTable<FrameworkElement, List<VisualStateGroup>> Groups = new ConditionalWeakTable<FrameworkElement, List<VisualStateGroup>>();

        public VisualStateManager()
        {
        }

        // The groups attached to obj (the list the XAML loader adds <VisualStateManager.VisualStateGroups> to).
        public static IList GetVisualStateGroups(FrameworkElement obj)
        {
            if (obj == null)
                throw new ArgumentNullException("obj");
            return Groups.GetValue(obj, delegate { return new List<VisualStateGroup>(); });
        }

        // The groups are looked for on the control, then on its first visual child (template root or content root).
        public static bool GoToState(Control control, string stateName, bool useTransitions)
        {
            // useTransitions is ignored in this stub, so no VisualTransition runs and the state
            // switches at once; Silverlight plays the group's transitions when it is true.
            if (control == null)
                throw new ArgumentNullException("control");
            FrameworkElement holder = control;
            List<VisualStateGroup> groups;
            if (!Groups.TryGetValue(control, out groups) || groups.Count == 0)
            {
                groups = null;
                foreach (UIElement child in control.StandInChildren)
                {
                    holder = child as FrameworkElement;
                    if (holder != null)
                        Groups.TryGetValue(holder, out groups);
                    break;
                }
            }
            if (groups == null)
                return false;
            foreach (VisualStateGroup group in groups)
            {
                foreach (VisualState state in group.States)
                {
                    if (state.Name == stateName)
                    {
                        group.GoTo(state, holder);
                        return true;
                    }
                }
            }
            return false;
        }
    }

    [ContentProperty("States")]
    public sealed class VisualStateGroup : DependencyObject
    {
        private readonly List<VisualState> states = new List<VisualState>();

        public VisualStateGroup()
        {
        }

        public event EventHandler<VisualStateChangedEventArgs> CurrentStateChanging;

        public string Name { get; internal set; }

        public IList States
        {
            get { return this.states; }
        }

        internal VisualState CurrentState { get; private set; }

        // Stops the current state's storyboard (its values go back) and begins the new state's.
        internal void GoTo(VisualState state, FrameworkElement holder)
        {
            VisualState old = this.CurrentState;
            if (old == state)
                return;
            // Only CurrentStateChanging is raised here, and its arguments carry just the new
            // state; Silverlight also raises CurrentStateChanged and passes the old state and the
            // control.
            if (this.CurrentStateChanging != null)
                this.CurrentStateChanging(this, new VisualStateChangedEventArgs(state));
            if (old != null && old.Storyboard != null)
                old.Storyboard.Stop();
            if (state.Storyboard != null)
            {
                state.Storyboard.StandInOwner = holder;
                state.Storyboard.Begin();
            }
            this.CurrentState = state;
        }
    }

    [ContentProperty("Storyboard")]
    public sealed class VisualState : DependencyObject
    {
        public VisualState()
        {
        }

        public string Name { get; internal set; }

        public Storyboard Storyboard { get; set; }
    }

    public sealed class VisualStateChangedEventArgs : EventArgs
    {
        internal VisualStateChangedEventArgs(VisualState newState)
        {
            this.NewState = newState;
        }

        public VisualState NewState { get; private set; }
    }
}
