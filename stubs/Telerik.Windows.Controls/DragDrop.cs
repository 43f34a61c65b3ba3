// Replacement for Telerik's Telerik.Windows.Controls.DragDrop: a left-button drag from an element whose
// AllowDrag is true onto one whose AllowDrop is true, told to the handlers in the library's sequence.
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;
using System.Windows.Media;

namespace Telerik.Windows.Controls.DragDrop;

public static class RadDragAndDropManager
{
    public static readonly DependencyProperty AllowDragProperty = DependencyProperty.RegisterAttached("AllowDrag", typeof(bool),
        typeof(RadDragAndDropManager), new PropertyMetadata(false, (d, e) => ((UIElement)d).MouseLeftButtonDown += OnButtonDown));
    public static readonly DependencyProperty AllowDropProperty = DependencyProperty.RegisterAttached("AllowDrop", typeof(bool),
        typeof(RadDragAndDropManager), new PropertyMetadata(false, null));

    static readonly DependencyProperty DragQuery = Handlers(), DropQuery = Handlers(), DragInfo = Handlers(), DropInfo = Handlers();

    static UIElement root;
    static FrameworkElement source;
    static Point start;
    // Set once DragQuery lets the drag run.
    static DragDropOptions options;
    static Popup cuePopup;

    static DependencyProperty Handlers() => DependencyProperty.RegisterAttached("Handlers", typeof(Delegate), typeof(RadDragAndDropManager), null);

    static void AddHandler(DependencyObject target, DependencyProperty handlers, Delegate handler) =>
        target.SetValue(handlers, Delegate.Combine((Delegate)target.GetValue(handlers), handler));

    public static void AddDragQueryHandler(DependencyObject target, EventHandler<DragDropQueryEventArgs> handler) => AddHandler(target, DragQuery, handler);

    public static void AddDropQueryHandler(DependencyObject target, EventHandler<DragDropQueryEventArgs> handler) => AddHandler(target, DropQuery, handler);

    public static void AddDragInfoHandler(DependencyObject target, EventHandler<DragDropEventArgs> handler) => AddHandler(target, DragInfo, handler);

    public static void AddDropInfoHandler(DependencyObject target, EventHandler<DragDropEventArgs> handler) => AddHandler(target, DropInfo, handler);

    public static DragVisualCue GenerateVisualCue(FrameworkElement associatedObject) => new DragVisualCue();

    static FrameworkElement Nearest(object element, DependencyProperty flag)
    {
        var e = element as DependencyObject;
        while (e != null && !(bool)e.GetValue(flag)) e = VisualTreeHelper.GetParent(e);
        return (FrameworkElement)e;
    }

    // On the element, then on each visual parent with handlers, until Handled; gives the last QueryResult.
    static bool? Raise(DragStatus status, DependencyObject element, DependencyProperty handlers)
    {
        options.Status = status;
        DragDropEventArgs args = null;
        for (var e = element; e != null && args?.Handled != true; e = VisualTreeHelper.GetParent(e))
        {
            var handler = e.GetValue(handlers);
            if (handler is EventHandler<DragDropQueryEventArgs> query) query(e, (DragDropQueryEventArgs)(args = new DragDropQueryEventArgs { Options = options }));
            else (handler as EventHandler<DragDropEventArgs>)?.Invoke(e, args = new DragDropEventArgs { Options = options });
        }
        return (args as DragDropQueryEventArgs)?.QueryResult;
    }

    static void OnButtonDown(object sender, MouseButtonEventArgs e)
    {
        source = Nearest(e.OriginalSource, AllowDragProperty);
        start = e.GetPosition(null);
        options = null;
        if (root != Application.Current.RootVisual)
        {
            root = Application.Current.RootVisual;
            root.MouseMove += OnMouseMove;
            root.MouseLeftButtonUp += OnButtonUp;
        }
    }

    // The drag starts with the first move more than 4 px away.
    static void OnMouseMove(object sender, MouseEventArgs e)
    {
        var point = e.GetPosition(null);
        if (source == null || options == null && Math.Abs(point.X - start.X) <= 4 && Math.Abs(point.Y - start.Y) <= 4) return;
        if (options == null)
        {
            options = new DragDropOptions { Source = source, CurrentDragPoint = point };
            if (Raise(DragStatus.DragQuery, source, DragQuery) != true)
            {
                source = null;
                options = null;
                return;
            }
            if (options.DragCue is UIElement cue) cuePopup = new Popup { Child = cue, IsOpen = true };
            Raise(DragStatus.DragInProgress, source, DragInfo);
        }
        DragOver(point, e.OriginalSource);
    }

    static void DragOver(Point point, object elementUnderPointer)
    {
        options.CurrentDragPoint = point;
        if (cuePopup != null)
        {
            cuePopup.HorizontalOffset = point.X;
            cuePopup.VerticalOffset = point.Y;
        }
        var destination = Nearest(elementUnderPointer, AllowDropProperty);
        if (options.Destination != null && options.Destination != destination) Raise(DragStatus.DropCancel, options.Destination, DropInfo);
        options.Destination = destination;
        if (destination == null)
        {
            Raise(DragStatus.DragInProgress, source, DragInfo);
            return;
        }
        var sourceAllows = Raise(DragStatus.DropSourceQuery, source, DragQuery) == true;
        var destinationAllows = Raise(DragStatus.DropDestinationQuery, destination, DropQuery) == true;
        var status = sourceAllows && destinationAllows ? DragStatus.DropPossible : DragStatus.DropImpossible;
        Raise(status, source, DragInfo);
        Raise(status, destination, DropInfo);
    }

    // The source gives the item up (DragComplete) before the destination takes it (DropComplete).
    static void OnButtonUp(object sender, MouseButtonEventArgs e)
    {
        if (options != null)
        {
            DragOver(e.GetPosition(null), e.OriginalSource);
            if (cuePopup != null) cuePopup.IsOpen = false;
            if (options.Status == DragStatus.DropPossible)
            {
                Raise(DragStatus.DragComplete, source, DragInfo);
                Raise(DragStatus.DropComplete, options.Destination, DropInfo);
            }
            else
            {
                if (options.Destination != null) Raise(DragStatus.DropCancel, options.Destination, DropInfo);
                Raise(DragStatus.DragCancel, source, DragInfo);
            }
        }
        source = null;
        options = null;
        cuePopup = null;
    }
}

public class DragVisualCue : ContentControl
{
}

public class DragDropOptions
{
    public FrameworkElement Source { get; set; }
    public FrameworkElement Destination { get; set; }
    public DragStatus Status { get; set; }
    public object Payload { get; set; }
    public object DragCue { get; set; }
    public Point CurrentDragPoint { get; set; }
}

public class DragDropEventArgs : EventArgs
{
    public DragDropOptions Options { get; internal set; }
    public bool Handled { get; set; }
}

public class DragDropQueryEventArgs : DragDropEventArgs
{
    public bool? QueryResult { get; set; }
}

public enum DragStatus
{
    DragQuery, DragInProgress, DragComplete, DragCancel, DropSourceQuery, DropDestinationQuery, DropPossible, DropImpossible, DropComplete, DropCancel
}
