// Stand-in for Silverlight's System.Windows: the property store, the element tree with its plain layout, and
// Application, as the project, its XAML and the drag and drop replacement call them.
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Animation;
using System.Windows.Threading;

namespace System.Windows;

public class DependencyObject
{
    static readonly Dispatcher MainDispatcher = new();
    readonly Dictionary<DependencyProperty, object> values = new();

    public Dispatcher Dispatcher => MainDispatcher;

    public object GetValue(DependencyProperty dp) =>
        dp.Clr != null ? dp.Clr.GetValue(this) : values.TryGetValue(dp, out var value) ? value : dp.Metadata?.DefaultValue;

    public void SetValue(DependencyProperty dp, object value)
    {
        if (dp.Clr != null)
        {
            dp.Clr.SetValue(this, value);
            return;
        }
        values[dp] = value;
        // The callback runs on every SetValue, even when the value is unchanged, and its arguments
        // carry no OldValue. Silverlight calls it only when the effective value changes.
        dp.Metadata?.Changed?.Invoke(this, new DependencyPropertyChangedEventArgs { NewValue = value });
    }
}

// An attached property's values stay in the store; For() makes one that reaches a plain property by reflection.
public class DependencyProperty
{
    internal Type Type;
    internal PropertyMetadata Metadata;
    internal PropertyInfo Clr;

    /// <summary>
    /// The name and owner type are not kept; only the property type and the metadata are.
    /// </summary>
    public static DependencyProperty RegisterAttached(string name, Type propertyType, Type ownerType, PropertyMetadata defaultMetadata) =>
        new DependencyProperty { Type = propertyType, Metadata = defaultMetadata };

    internal static DependencyProperty For(Type owner, string name)
    {
        if (owner.GetField(name + "Property", BindingFlags.Public | BindingFlags.Static | BindingFlags.FlattenHierarchy)?.GetValue(null) is DependencyProperty dp)
        {
            return dp;
        }
        var clr = owner.GetProperty(name);
        return new DependencyProperty { Type = clr.PropertyType, Clr = clr };
    }
}

public class PropertyMetadata
{
    internal object DefaultValue;
    internal PropertyChangedCallback Changed;

    public PropertyMetadata(object defaultValue, PropertyChangedCallback propertyChangedCallback) =>
        (DefaultValue, Changed) = (defaultValue, propertyChangedCallback);
}

public delegate void PropertyChangedCallback(DependencyObject d, DependencyPropertyChangedEventArgs e);

public class DependencyPropertyChangedEventArgs : EventArgs
{
    public object NewValue { get; internal set; }
}

public class UIElement : DependencyObject
{
    public Visibility Visibility { get; set; }
    public bool IsHitTestVisible { get; set; } = true;
    public Transform RenderTransform { get; set; }

    public event MouseButtonEventHandler MouseLeftButtonDown, MouseLeftButtonUp;
    public event MouseEventHandler MouseMove;

    internal void RaiseMouse(string gesture, MouseButtonEventArgs e)
    {
        if (gesture == "down") MouseLeftButtonDown?.Invoke(this, e);
        else if (gesture == "move") MouseMove?.Invoke(this, e);
        else MouseLeftButtonUp?.Invoke(this, e);
    }
}

public class FrameworkElement : UIElement
{
    FrameworkElement parent, visualChild;
    object dataContext;
    bool hasDataContext;
    Style style;
    internal Dictionary<string, object> NameScope;
    internal readonly List<(DependencyProperty Property, string Path)> Bindings = new();
    // The top left corner in root coordinates.
    internal double X, Y;

    public string Name { get; set; }
    public DependencyObject Parent => parent;
    public Thickness Margin { get; set; }
    public double Height { get; set; } = double.NaN;
    public HorizontalAlignment HorizontalAlignment { get; set; }
    public VerticalAlignment VerticalAlignment { get; set; }
    public ResourceDictionary Resources { get; } = new();
    public double ActualWidth { get; private set; }
    public double ActualHeight { get; private set; }

    public object DataContext
    {
        get => hasDataContext ? dataContext : parent?.DataContext;
        set
        {
            dataContext = value;
            hasDataContext = true;
            ApplyBindings(this);
        }
    }

    public Style Style
    {
        get => style;
        set
        {
            style = value;
            value?.Setters.ForEach(s => SetValue(s.Property, Xaml.Convert(s.Value, s.Property.Type)));
        }
    }

    // A binding is read once, when a DataContext is set on the element or above it.
    static void ApplyBindings(FrameworkElement element)
    {
        var source = element.DataContext;
        foreach (var (property, path) in element.Bindings)
        {
            element.SetValue(property, Xaml.Convert(source?.GetType().GetProperty(path)?.GetValue(source), property.Type));
        }
        foreach (var child in element.VisualChildren) ApplyBindings(child);
    }

    public object FindName(string name)
    {
        var e = this;
        while (e.NameScope == null && e.parent != null) e = e.parent;
        return e.NameScope?.GetValueOrDefault(name);
    }

    /// <summary>
    /// Only layout offsets count here: a RenderTransform on either element or on their ancestors is
    /// left out, unlike Silverlight's TransformToVisual.
    /// </summary>
    public GeneralTransform TransformToVisual(UIElement visual) =>
        new TranslateTransform { X = X - ((visual as FrameworkElement)?.X ?? 0), Y = Y - ((visual as FrameworkElement)?.Y ?? 0) };

    internal T Adopt<T>(T child) where T : FrameworkElement
    {
        if (child != null) child.parent = this;
        return child;
    }

    internal FrameworkElement VisualChild { get => visualChild; set => visualChild = Adopt(value); }

    internal virtual IEnumerable<FrameworkElement> VisualChildren => new[] { visualChild }.Where(c => c != null);

    internal virtual Thickness Inset => default;

    // False where the element takes its Natural() height, not its slot's.
    internal virtual bool Fills => true;

    internal virtual double Natural() => Inset.Top + Inset.Bottom + VisualChildren.Select(c => c.Measure()).DefaultIfEmpty().Max();

    internal double Measure() =>
        Visibility == Visibility.Collapsed ? 0 : Margin.Top + Margin.Bottom + (double.IsNaN(Height) ? Natural() : Height);

    /// <summary>
    /// HorizontalAlignment and VerticalAlignment are never read. A child takes its slot's full
    /// width, and its height comes from Height, its slot or Natural(). Silverlight instead aligns a
    /// smaller child within its slot.
    /// </summary>
    internal void Arrange(double x, double y, double width, double height)
    {
        X = x + Margin.Left;
        Y = y + Margin.Top;
        ActualWidth = width - Margin.Left - Margin.Right;
        ActualHeight = !double.IsNaN(Height) ? Height : Fills ? height - Margin.Top - Margin.Bottom : Natural();
        ArrangeChildren(X + Inset.Left, Y + Inset.Top, ActualWidth - Inset.Left - Inset.Right, ActualHeight - Inset.Top - Inset.Bottom);
    }

    internal virtual void ArrangeChildren(double x, double y, double width, double height)
    {
        foreach (var child in VisualChildren) child.Arrange(x, y, width, height);
    }

    // The deepest visible, hit-test-visible element whose box holds the point, last child first.
    internal FrameworkElement HitTest(Point p)
    {
        // The box tested is the arranged one. The RenderTransform offsets that Render draws are
        // not applied here, unlike Silverlight's hit testing.
        if (Visibility == Visibility.Collapsed || !IsHitTestVisible || p.X < X || p.Y < Y || p.X >= X + ActualWidth || p.Y >= Y + ActualHeight)
        {
            return null;
        }
        return VisualChildren.Reverse().Select(c => c.HitTest(p)).FirstOrDefault(hit => hit != null) ?? this;
    }
}

public class Application
{
    public Application() => Current = this;

    public static Application Current { get; private set; }
    public ResourceDictionary Resources { get; } = new();
    public UIElement RootVisual { get; set; }

    public event StartupEventHandler Startup;
    public event EventHandler Exit;
    public event EventHandler<ApplicationUnhandledExceptionEventArgs> UnhandledException;

    internal void RaiseStartup() => Startup?.Invoke(this, new StartupEventArgs());
    internal void RaiseExit() => Exit?.Invoke(this, EventArgs.Empty);
    internal void RaiseUnhandledException(ApplicationUnhandledExceptionEventArgs e) => UnhandledException?.Invoke(this, e);

    public static void LoadComponent(object component, Uri resourceLocator)
    {
        var parts = resourceLocator.OriginalString.TrimStart('/').Split(";component/");
        using var stream = Assembly.Load(parts[0]).GetManifestResourceStream(parts[1]);
        Xaml.Build(System.Xml.Linq.XElement.Load(stream), null, component);
    }
}

public class StartupEventArgs : EventArgs
{
}

public delegate void StartupEventHandler(object sender, StartupEventArgs e);

public class ApplicationUnhandledExceptionEventArgs : EventArgs
{
    public ApplicationUnhandledExceptionEventArgs(Exception ex, bool handled) => (ExceptionObject, Handled) = (ex, handled);

    public Exception ExceptionObject { get; set; }
    public bool Handled { get; set; }
}

public class Deployment : DependencyObject
{
    public static Deployment Current { get; } = new();
}

public class ResourceDictionary : Dictionary<object, object>
{
}

public class Style : DependencyObject
{
    public Type TargetType { get; set; }
    public List<Setter> Setters { get; } = new();
}

public class Setter : DependencyObject
{
    public DependencyProperty Property { get; set; }
    public object Value { get; set; }
}

// A template keeps its XAML and builds a new tree, in a namescope of its own, each time.
public class FrameworkTemplate : DependencyObject
{
    internal System.Xml.Linq.XElement Root;
}

public class DataTemplate : FrameworkTemplate
{
    public DependencyObject LoadContent() => Xaml.Build(Root, null);
}

public static class VisualStateManager
{
    public static readonly DependencyProperty VisualStateGroupsProperty =
        DependencyProperty.RegisterAttached("VisualStateGroups", typeof(IList), typeof(VisualStateManager), null);

    /// <summary>
    /// useTransitions is ignored, and the new state takes effect at once.
    /// </summary>
    public static bool GoToState(Control control, string stateName, bool useTransitions)
    {
        var root = (FrameworkElement)VisualTreeHelper.GetChild(control, 0);
        var group = ((IList)root.GetValue(VisualStateGroupsProperty))?.Cast<VisualStateGroup>().FirstOrDefault(g => g.States.Any(s => s.Name == stateName));
        group?.GoTo(group.States.First(s => s.Name == stateName), root);
        return group != null;
    }
}

public class VisualStateGroup : DependencyObject
{
    // What the current state set, to be undone when the group leaves it.
    readonly List<(DependencyObject Target, DependencyProperty Property, object Value)> undo = new();

    public string Name { get; set; }
    public List<VisualState> States { get; } = new();

    internal void GoTo(VisualState state, FrameworkElement root)
    {
        undo.ForEach(u => u.Target.SetValue(u.Property, u.Value));
        undo.Clear();
        foreach (var animation in state.Storyboard?.Children ?? new List<ObjectAnimationUsingKeyFrames>())
        {
            var target = (DependencyObject)root.FindName((string)animation.GetValue(Storyboard.TargetNameProperty));
            var property = DependencyProperty.For(target.GetType(), (string)animation.GetValue(Storyboard.TargetPropertyProperty));
            undo.Add((target, property, target.GetValue(property)));
            // Only the last key frame's value is applied, and at once, whatever its KeyTime.
            // Silverlight plays the frames over time.
            target.SetValue(property, Xaml.Convert(animation.KeyFrames.Last().Value, property.Type));
        }
    }
}

public class VisualState : DependencyObject
{
    public string Name { get; set; }
    public Storyboard Storyboard { get; set; }
}

public record struct Point(double X, double Y);

public record struct Thickness(double Left, double Top, double Right, double Bottom);

// "Auto" or, by default, "*".
public record struct GridLength(bool IsAuto);

public enum Visibility { Visible, Collapsed }

public enum HorizontalAlignment { Left, Center, Right, Stretch }

public enum VerticalAlignment { Top, Center, Bottom, Stretch }
