// Plain stand-in for the Silverlight runtime: timelines, storyboards and animations (Begin applies the end values at once).
using System.Collections.Generic;
using System.Reflection;
using System.Windows.Markup;

namespace System.Windows
{
    // A property path: a dependency property, or text such as "Opacity" or
    // "(UIElement.RenderTransform).(RotateTransform.Angle)", resolved step by step by property name.
    public sealed class PropertyPath : DependencyObject
    {
        public PropertyPath(DependencyProperty parameter)
        {
            this.StandInProperty = parameter;
        }

        public PropertyPath(string path, params object[] pathParameters)
        {
            this.StandInPath = path;
        }

        internal DependencyProperty StandInProperty { get; private set; }
        internal string StandInPath { get; private set; }

        // The steps of a text path: property names, or "[n]" for an index.
        internal List<string> Steps()
        {
            List<string> steps = new List<string>();
            string path = this.StandInPath ?? string.Empty;
            int i = 0;
            while (i < path.Length)
            {
                char c = path[i];
                if (c == '.' || char.IsWhiteSpace(c))
                {
                    i++;
                }
                else if (c == '(')
                {
                    int end = path.IndexOf(')', i);
                    if (end < 0)
                        throw new FormatException("Bad property path '" + path + "'.");
                    string token = path.Substring(i + 1, end - i - 1).Trim();
                    // Only the name after the last dot is kept, so "(UIElement.RenderTransform)"
                    // becomes a lookup of RenderTransform by name on whatever object the walk has
                    // reached. In this stub the written owner type is ignored, whereas Silverlight
                    // resolves the property on that owner type.
                    steps.Add(token.Substring(token.LastIndexOf('.') + 1));
                    i = end + 1;
                }
                else if (c == '[')
                {
                    int end = path.IndexOf(']', i);
                    if (end < 0)
                        throw new FormatException("Bad property path '" + path + "'.");
                    steps.Add(path.Substring(i, end - i + 1));
                    i = end + 1;
                }
                else
                {
                    int end = i;
                    while (end < path.Length && path[end] != '.' && path[end] != '[')
                        end++;
                    steps.Add(path.Substring(i, end - i).Trim());
                    i = end;
                }
            }
            return steps;
        }
    }
}

namespace System.Windows.Media.Animation
{
    public enum FillBehavior { HoldEnd, Stop }

    public enum EasingMode { EaseOut, EaseIn, EaseInOut }

    public struct RepeatBehavior
    {
        private readonly double count;
        private readonly bool forever;

        public RepeatBehavior(double count)
        {
            if (count < 0 || double.IsNaN(count) || double.IsInfinity(count))
                throw new ArgumentOutOfRangeException("count");
            this.count = count;
            this.forever = false;
        }

        private RepeatBehavior(bool forever)
        {
            this.count = 0;
            this.forever = forever;
        }

        public static RepeatBehavior Forever
        {
            get { return new RepeatBehavior(true); }
        }

        internal bool IsForever
        {
            get { return this.forever; }
        }

        // XAML text: "Forever" or a count such as "3x".
        internal static RepeatBehavior Parse(string text)
        {
            string t = text.Trim();
            if (string.Equals(t, "Forever", StringComparison.OrdinalIgnoreCase))
                return Forever;
            if (t.EndsWith("x", StringComparison.OrdinalIgnoreCase))
                return new RepeatBehavior(double.Parse(t.Substring(0, t.Length - 1), Globalization.CultureInfo.InvariantCulture));
            // A repeat length given as a time span is accepted by Silverlight's RepeatBehavior but
            // throws FormatException in this stub, which knows only "Forever" and counts ending in
            // "x".
            throw new FormatException("Bad RepeatBehavior '" + text + "'.");
        }
    }

    // A key frame's time; XAML gives it as a TimeSpan ("0", "00:00:00.0010000").
    public struct KeyTime
    {
        private readonly TimeSpan timeSpan;

        private KeyTime(TimeSpan timeSpan)
        {
            this.timeSpan = timeSpan;
        }

        public TimeSpan TimeSpan
        {
            get { return this.timeSpan; }
        }

        public static implicit operator KeyTime(TimeSpan timeSpan)
        {
            return new KeyTime(timeSpan);
        }
    }

    // Easing shapes an animation's progress; with end values applied at once only the end (1 -> 1) matters.
    public interface IEasingFunction
    {
    }

    /// <summary>
    /// Unlike Silverlight's IEasingFunction, the interface in this stub has no Ease method. No
    /// easing is ever computed, and EasingMode is only stored.
    /// </summary>
    public abstract class EasingFunctionBase : DependencyObject, IEasingFunction
    {
        protected EasingFunctionBase()
        {
        }

        public EasingMode EasingMode { get; set; }
    }

    public class QuarticEase : EasingFunctionBase
    {
        public QuarticEase()
        {
        }
    }

    public abstract class Timeline : DependencyObject
    {
        protected Timeline()
        {
            this.BeginTime = TimeSpan.Zero;
            this.Duration = Duration.Automatic;
            this.RepeatBehavior = new RepeatBehavior(1);
            this.SpeedRatio = 1.0;
        }

        public event EventHandler Completed;

        public bool AutoReverse { get; set; }
        /// <summary>
        /// In this stub BeginTime, SpeedRatio and any finite Duration are stored but never used for
        /// timing; only Duration.Forever and RepeatBehavior.Forever change what Begin does. In
        /// Silverlight these properties decide when the animation starts and how long it runs.
        /// </summary>
        public TimeSpan? BeginTime { get; set; }
        public Duration Duration { get; set; }
        public FillBehavior FillBehavior { get; set; }
        public RepeatBehavior RepeatBehavior { get; set; }
        public double SpeedRatio { get; set; }

        // Storyboard.Target / TargetName / TargetProperty of this timeline (inherited by a storyboard's children).
        internal DependencyObject StandInTarget { get; set; }
        internal string StandInTargetName { get; set; }
        internal PropertyPath StandInTargetProperty { get; set; }

        // Never ends: repeats forever or lasts forever.
        internal virtual bool StandInIsForever
        {
            get { return this.RepeatBehavior.IsForever || this.Duration.Equals(Duration.Forever); }
        }

        // The value the animation leaves the property at, given the property's value before it ran.
        internal virtual object StandInEndValue(object baseValue)
        {
            return baseValue;
        }

        internal void RaiseCompleted()
        {
            if (this.Completed != null)
                this.Completed(this, EventArgs.Empty);
        }
    }

    public sealed class TimelineCollection : PresentationFrameworkCollection<Timeline>
    {
        public TimelineCollection()
        {
        }
    }

    // Plays its children. The stand-in has no clock: Begin sets every animated property to its end value at once
    // and raises Completed through the dispatcher (never for a storyboard that repeats forever); Stop puts back the
    // values the properties had before Begin.
    [ContentProperty("Children")]
    public sealed class Storyboard : Timeline
    {
        private readonly List<KeyValuePair<PropertyAccess, object>> held = new List<KeyValuePair<PropertyAccess, object>>();
        private int run;

        public Storyboard()
        {
            this.Children = new TimelineCollection();
        }

        public TimelineCollection Children { get; private set; }

        // The element whose namescope resolves TargetName when the storyboard did not come from XAML with one
        // (a VisualState's control).
        internal FrameworkElement StandInOwner { get; set; }

        public static void SetTarget(Timeline element, DependencyObject value)
        {
            if (element == null)
                throw new ArgumentNullException("element");
            element.StandInTarget = value;
        }

        public static void SetTargetName(Timeline element, string name)
        {
            if (element == null)
                throw new ArgumentNullException("element");
            element.StandInTargetName = name;
        }

        public static void SetTargetProperty(Timeline element, PropertyPath path)
        {
            if (element == null)
                throw new ArgumentNullException("element");
            element.StandInTargetProperty = path;
        }

        internal override bool StandInIsForever
        {
            get
            {
                if (base.StandInIsForever)
                    return true;
                foreach (Timeline child in this.Children)
                    if (child.StandInIsForever)
                        return true;
                return false;
            }
        }

        public void Begin()
        {
            List<KeyValuePair<PropertyAccess, Timeline>> animations = new List<KeyValuePair<PropertyAccess, Timeline>>();
            this.Collect(this, null, null, null, animations);
            foreach (KeyValuePair<PropertyAccess, Timeline> pair in animations)
            {
                object current = pair.Key.Get();
                if (!this.held.Exists(h => h.Key.SameAs(pair.Key)))
                    this.held.Add(new KeyValuePair<PropertyAccess, object>(pair.Key, current));
                pair.Key.Set(this.AutoReverse ? current : pair.Value.StandInEndValue(current));
            }
            int thisRun = ++this.run;
            if (this.StandInIsForever)
                return;
            // Silverlight raises Completed once the storyboard's time has run out, but here it is
            // raised on the next dispatcher turn. A later Begin or Stop increments run, so an
            // older queued callback finds a stale thisRun and does nothing.
            this.Dispatcher.BeginInvoke(new Action(delegate
            {
                if (thisRun != this.run)
                    return;
                if (this.FillBehavior == FillBehavior.Stop)
                    this.Restore();
                this.RaiseCompleted();
            }));
        }

        public void Stop()
        {
            this.run++;
            this.Restore();
        }

        private void Restore()
        {
            for (int i = this.held.Count - 1; i >= 0; i--)
                this.held[i].Key.Set(this.held[i].Value);
            this.held.Clear();
        }

        // The animations under timeline with the property each one sets (targets inherit from the parent storyboard).
        private void Collect(Timeline timeline, DependencyObject target, string targetName, PropertyPath path, List<KeyValuePair<PropertyAccess, Timeline>> result)
        {
            if (timeline.StandInTarget != null || timeline.StandInTargetName != null)
            {
                target = timeline.StandInTarget;
                targetName = timeline.StandInTargetName;
            }
            if (timeline.StandInTargetProperty != null)
                path = timeline.StandInTargetProperty;
            Storyboard board = timeline as Storyboard;
            if (board != null)
            {
                foreach (Timeline child in board.Children)
                    this.Collect(child, target, targetName, path, result);
                return;
            }
            if (target == null)
                target = this.FindTarget(timeline, targetName);
            if (path == null)
                throw new InvalidOperationException("Cannot resolve TargetProperty: no Storyboard.TargetProperty is set.");
            result.Add(new KeyValuePair<PropertyAccess, Timeline>(PropertyAccess.Resolve(target, path), timeline));
        }

        private DependencyObject FindTarget(Timeline timeline, string name)
        {
            if (name == null)
                throw new InvalidOperationException("Cannot resolve a target: no Storyboard.TargetName or Target is set.");
            object found = null;
            if (timeline.StandInXamlScope != null)
                found = timeline.StandInXamlScope.Find(name);
            if (found == null && this.StandInXamlScope != null)
                found = this.StandInXamlScope.Find(name);
            if (found == null && this.StandInOwner != null)
                found = this.StandInOwner.FindName(name);
            DependencyObject target = found as DependencyObject;
            if (target == null)
                throw new InvalidOperationException("Cannot resolve TargetName " + name + ".");
            return target;
        }
    }

    // One animated property of one object: a dependency property, or a public CLR property found by name.
    internal sealed class PropertyAccess
    {
        private readonly object target;
        private readonly DependencyProperty dp;
        private readonly PropertyInfo property;

        private PropertyAccess(object target, DependencyProperty dp, PropertyInfo property)
        {
            this.target = target;
            this.dp = dp;
            this.property = property;
        }

        internal static PropertyAccess Resolve(DependencyObject target, PropertyPath path)
        {
            if (path.StandInProperty != null)
                return new PropertyAccess(target, path.StandInProperty, null);
            List<string> steps = path.Steps();
            if (steps.Count == 0)
                throw new InvalidOperationException("Cannot resolve TargetProperty: the path is empty.");
            object current = target;
            for (int i = 0; i < steps.Count - 1; i++)
            {
                current = Step(current, steps[i], path);
                if (current == null)
                    throw new InvalidOperationException("Cannot resolve TargetProperty " + path.StandInPath + ": " + steps[i] + " is null.");
            }
            PropertyInfo p = Xaml.XamlLoader.FindProperty(current.GetType(), steps[steps.Count - 1]);
            if (p == null || p.GetSetMethod() == null)
                throw new InvalidOperationException("Cannot resolve TargetProperty " + path.StandInPath + " on " + current.GetType().Name + ".");
            return new PropertyAccess(current, null, p);
        }

        private static object Step(object current, string step, PropertyPath path)
        {
            if (step.StartsWith("[", StringComparison.Ordinal))
            {
                Collections.IList list = current as Collections.IList;
                if (list == null)
                    throw new InvalidOperationException("Cannot resolve TargetProperty " + path.StandInPath + ": " + current.GetType().Name + " has no items.");
                return list[int.Parse(step.Substring(1, step.Length - 2), Globalization.CultureInfo.InvariantCulture)];
            }
            PropertyInfo p = Xaml.XamlLoader.FindProperty(current.GetType(), step);
            if (p == null)
                throw new InvalidOperationException("Cannot resolve TargetProperty " + path.StandInPath + ": " + current.GetType().Name + " has no property " + step + ".");
            return p.GetValue(current);
        }

        internal bool SameAs(PropertyAccess other)
        {
            return this.target == other.target && this.dp == other.dp && this.property == other.property;
        }

        internal object Get()
        {
            return this.dp != null ? ((DependencyObject)this.target).GetValue(this.dp) : this.property.GetValue(this.target);
        }

        internal void Set(object value)
        {
            if (this.dp != null)
                ((DependencyObject)this.target).SetValue(this.dp, value);
            else
                this.property.SetValue(this.target, Xaml.XamlValues.ConvertTo(value, this.property.PropertyType));
        }
    }

    public sealed class DoubleAnimation : Timeline
    {
        public DoubleAnimation()
        {
        }

        public double? From { get; set; }
        public double? To { get; set; }
        public double? By { get; set; }

        internal override object StandInEndValue(object baseValue)
        {
            double start = this.From ?? Convert.ToDouble(baseValue, Globalization.CultureInfo.InvariantCulture);
            if (this.AutoReverse)
                return start;
            if (this.To.HasValue)
                return this.To.Value;
            if (this.By.HasValue)
                return start + this.By.Value;
            return baseValue;
        }
    }

    public abstract class DoubleKeyFrame : DependencyObject
    {
        protected DoubleKeyFrame()
        {
        }

        public KeyTime KeyTime { get; set; }
        public double Value { get; set; }
    }

    /// <summary>
    /// This stub's SplineDoubleKeyFrame has no KeySpline property, unlike Silverlight's, so a
    /// KeySpline set in XAML has nothing to bind to.
    /// </summary>
    public sealed class SplineDoubleKeyFrame : DoubleKeyFrame
    {
        public SplineDoubleKeyFrame()
        {
        }
    }

    public sealed class EasingDoubleKeyFrame : DoubleKeyFrame
    {
        public EasingDoubleKeyFrame()
        {
        }

        public IEasingFunction EasingFunction { get; set; }
    }

    public sealed class DoubleKeyFrameCollection : PresentationFrameworkCollection<DoubleKeyFrame>
    {
        public DoubleKeyFrameCollection()
        {
        }
    }

    [ContentProperty("KeyFrames")]
    public sealed class DoubleAnimationUsingKeyFrames : Timeline
    {
        public DoubleAnimationUsingKeyFrames()
        {
            this.KeyFrames = new DoubleKeyFrameCollection();
        }

        public DoubleKeyFrameCollection KeyFrames { get; private set; }

        internal override object StandInEndValue(object baseValue)
        {
            DoubleKeyFrame last = null;
            foreach (DoubleKeyFrame frame in this.KeyFrames)
                if (last == null || frame.KeyTime.TimeSpan >= last.KeyTime.TimeSpan)
                    last = frame;
            return last == null || this.AutoReverse ? baseValue : last.Value;
        }
    }

    public abstract class ObjectKeyFrame : DependencyObject
    {
        protected ObjectKeyFrame()
        {
        }

        public KeyTime KeyTime { get; set; }
        public object Value { get; set; }
    }

    public sealed class DiscreteObjectKeyFrame : ObjectKeyFrame
    {
        public DiscreteObjectKeyFrame()
        {
        }
    }

    public sealed class ObjectKeyFrameCollection : PresentationFrameworkCollection<ObjectKeyFrame>
    {
        public ObjectKeyFrameCollection()
        {
        }
    }

    [ContentProperty("KeyFrames")]
    public sealed class ObjectAnimationUsingKeyFrames : Timeline
    {
        public ObjectAnimationUsingKeyFrames()
        {
            this.KeyFrames = new ObjectKeyFrameCollection();
        }

        public ObjectKeyFrameCollection KeyFrames { get; private set; }

        internal override object StandInEndValue(object baseValue)
        {
            ObjectKeyFrame last = null;
            foreach (ObjectKeyFrame frame in this.KeyFrames)
                if (last == null || frame.KeyTime.TimeSpan >= last.KeyTime.TimeSpan)
                    last = frame;
            return last == null || this.AutoReverse ? baseValue : last.Value;
        }
    }
}
