// Stand-in for Silverlight's System.Windows.Media, .Controls.Primitives, .Media.Animation, .Shapes, .Input,
// .Threading and .Browser: the members that the project, its XAML and the drag and drop replacement call.
using System.Collections.Generic;
using System.Linq;

namespace System.Windows.Media
{
    public static class VisualTreeHelper
    {
        public static DependencyObject GetParent(DependencyObject reference) => (reference as FrameworkElement)?.Parent;

        public static DependencyObject GetChild(DependencyObject reference, int childIndex) => ((FrameworkElement)reference).VisualChildren.ElementAt(childIndex);

        public static int GetChildrenCount(DependencyObject reference) => ((FrameworkElement)reference).VisualChildren.Count();
    }

    public abstract class GeneralTransform : DependencyObject
    {
        public abstract Point Transform(Point point);
    }

    public abstract class Transform : GeneralTransform
    {
    }

    public class TranslateTransform : Transform
    {
        public double X { get; set; }
        public double Y { get; set; }

        public override Point Transform(Point point) => new Point(point.X + X, point.Y + Y);
    }

    public class Brush : DependencyObject
    {
    }

    public class SolidColorBrush : Brush
    {
    }
}

namespace System.Windows.Controls.Primitives
{
    // The host lays out and renders an open popup at its offsets, above the page; it is never hit.
    public class Popup : FrameworkElement
    {
        internal static readonly List<Popup> Open = new();

        public UIElement Child { get => VisualChild; set => VisualChild = (FrameworkElement)value; }
        public double HorizontalOffset { get; set; }
        public double VerticalOffset { get; set; }

        public bool IsOpen
        {
            get => Open.Contains(this);
            set
            {
                Open.Remove(this);
                if (value) Open.Add(this);
            }
        }
    }
}

namespace System.Windows.Media.Animation
{
    public class Storyboard : DependencyObject
    {
        public static readonly DependencyProperty TargetNameProperty = DependencyProperty.RegisterAttached("TargetName", typeof(string), typeof(Storyboard), null);
        public static readonly DependencyProperty TargetPropertyProperty = DependencyProperty.RegisterAttached("TargetProperty", typeof(string), typeof(Storyboard), null);

        public List<ObjectAnimationUsingKeyFrames> Children { get; } = new();
    }

    public class ObjectAnimationUsingKeyFrames : DependencyObject
    {
        public List<DiscreteObjectKeyFrame> KeyFrames { get; } = new();
    }

    public class DiscreteObjectKeyFrame : DependencyObject
    {
        public string KeyTime { get; set; }
        public object Value { get; set; }
    }
}

namespace System.Windows.Shapes
{
    public class Rectangle : FrameworkElement
    {
        public Media.Brush Fill { get; set; }
    }
}

namespace System.Windows.Input
{
    public class MouseEventArgs : EventArgs
    {
        // In root coordinates.
        internal Point Position;

        public object OriginalSource { get; internal set; }

        public Point GetPosition(UIElement relativeTo)
        {
            var origin = ((FrameworkElement)relativeTo)?.TransformToVisual(null).Transform(default) ?? default;
            return new Point(Position.X - origin.X, Position.Y - origin.Y);
        }
    }

    public class MouseButtonEventArgs : MouseEventArgs
    {
        public bool Handled { get; set; }
    }

    public delegate void MouseEventHandler(object sender, MouseEventArgs e);

    public delegate void MouseButtonEventHandler(object sender, MouseButtonEventArgs e);
}

namespace System.Windows.Threading
{
    // The host runs the queue after start and after each gesture.
    public class Dispatcher
    {
        internal readonly Queue<Action> Queue = new();

        /// <summary>
        /// Returns nothing, where Silverlight returns a DispatcherOperation. The action runs only
        /// when the host drains the queue.
        /// </summary>
        public void BeginInvoke(Action a) => Queue.Enqueue(a);
    }
}

namespace System.Windows.Browser
{
    public static class HtmlPage
    {
        public static HtmlWindow Window { get; internal set; }
    }

    public class HtmlWindow
    {
        internal readonly List<string> Scripts = new();

        /// <summary>
        /// Records the script and returns null without running it. Silverlight's HtmlWindow.Eval
        /// runs the code in the page and returns its result.
        /// </summary>
        public object Eval(string code)
        {
            Scripts.Add(code);
            return null;
        }
    }
}
