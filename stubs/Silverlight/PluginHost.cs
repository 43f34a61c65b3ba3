// Stand-in for the browser plug-in that hosts a Silverlight application: a 640 x 480 root, left-button
// gestures, the dispatcher, unhandled exceptions, and the screen as text.
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Browser;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Shapes;

namespace Silverlight;

public class PluginHost
{
    readonly Application app;

    public PluginHost(Application app)
    {
        this.app = app;
        HtmlPage.Window = new HtmlWindow();
        Guard(app.RaiseStartup);
        RunDispatcher();
    }

    public IList<string> Scripts => HtmlPage.Window.Scripts;

    FrameworkElement Root => (FrameworkElement)app.RootVisual;

    public void Press(double x, double y) => Gesture("down", x, y);

    public void Move(double x, double y) => Gesture("move", x, y);

    public void Release(double x, double y) => Gesture("up", x, y);

    public void Exit() => app.RaiseExit();

    // Each line is "X,Y Text" for a TextBlock, "X,Y ----" for a Rectangle: the tree in order, then open popups.
    public IList<string> Render()
    {
        Layout();
        var lines = new List<string>();
        void Draw(FrameworkElement e, double dx, double dy, bool selected)
        {
            if (e == null || e.Visibility == Visibility.Collapsed) return;
            if (e.RenderTransform is TranslateTransform t)
            {
                dx += t.X;
                dy += t.Y;
            }
            selected |= e is ListBoxItem { IsSelected: true };
            var at = $"{e.X + dx:0},{e.Y + dy:0} ";
            if (e is TextBlock { Text.Length: > 0 } text) lines.Add(at + text.Text + (selected ? " (selected)" : ""));
            if (e is Rectangle) lines.Add(at + "----");
            foreach (var child in e.VisualChildren) Draw(child, dx, dy, selected);
        }
        Draw(Root, 0, 0, false);
        Popup.Open.ForEach(p => Draw(p.VisualChild, 0, 0, false));
        return lines;
    }

    void Layout()
    {
        Root?.Arrange(0, 0, 640, 480);
        foreach (var popup in Popup.Open)
        {
            popup.VisualChild?.Arrange(popup.HorizontalOffset, popup.VerticalOffset, 640, popup.VisualChild.Measure());
        }
    }

    // The event goes to the element under the pointer, then to each visual parent until one handles it.
    void Gesture(string gesture, double x, double y)
    {
        Layout();
        var target = Root?.HitTest(new Point(x, y));
        var args = new MouseButtonEventArgs { OriginalSource = target, Position = new Point(x, y) };
        Guard(() =>
        {
            for (var e = target; e != null && !args.Handled; e = (FrameworkElement)e.Parent) e.RaiseMouse(gesture, args);
        });
        RunDispatcher();
    }

    void RunDispatcher()
    {
        var queue = Deployment.Current.Dispatcher.Queue;
        while (queue.Count > 0) Guard(queue.Dequeue());
    }

    // An exception goes to Application.UnhandledException; unless a handler sets Handled, the host stops with it.
    void Guard(Action action)
    {
        try
        {
            action();
        }
        catch (Exception ex)
        {
            var e = new ApplicationUnhandledExceptionEventArgs(ex, false);
            app.RaiseUnhandledException(e);
            if (!e.Handled) throw;
        }
    }
}
