/*
 * Runs the page on a PluginHost and checks it through the rendered screen, whose lines are "x,y
 * text" strings, by pressing, moving and releasing the pointer. Column and Status read that
 * screen: birds sit at x 9, dinosaurs at x 329, and the status text is the line at 5,5. Drag
 * presses in the bird column at x 100, so every drag starts on a bird.
 */
using System;
using System.Linq;
using System.Windows;
using Silverlight;
using Xunit;

// The stand-in runtime holds static state (Application.Current, the dispatcher).
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace SilverlightApplication18.Tests;

// Each test starts the page as stubs/Host does. Bird i spans y = 31 + 20 i to 51 + 20 i; dinosaurs are at x 400.
public class MainPageTests
{
    /// <summary>
    /// xUnit builds a new instance for each test, so each test gets a fresh host with unchanged
    /// lists.
    /// </summary>
    PluginHost host = new PluginHost(new App());

    string[] Screen => host.Render().ToArray();

    // The texts of a column, top to bottom: birds at 9, dinosaurs at 329.
    string[] Column(int x) => Screen.Where(l => l.StartsWith(x + ",")).Select(l => l.Substring(l.IndexOf(' ') + 1)).ToArray();

    /// <summary>
    /// Substring(4) strips the "5,5 " prefix; null means no status line is drawn.
    /// </summary>
    string Status => Screen.FirstOrDefault(l => l.StartsWith("5,5 "))?.Substring(4);

    /// <summary>
    /// With release false, the drag stays open after one move, so a test can read the status while
    /// hovering.
    /// </summary>
    void Drag(double fromY, double toX, double toY, bool release = true)
    {
        host.Press(100, fromY);
        host.Move(toX, toY);
        if (release) host.Release(toX, toY);
    }

    void AssertNothingMoved()
    {
        Assert.Equal(MainPage.GetBirds().Select(b => b.Name), Column(9));
        Assert.Equal(MainPage.GetDinos().Select(d => d.Name), Column(329));
    }

    [Fact]
    public void StartShowsBothLists()
    {
        // Each name is drawn 2 px below its bird's top, so bird 0, spanning 31 to 51, gives
        // "9,33".
        Assert.Equal(MainPage.GetBirds().Select((b, i) => $"9,{33 + 20 * i} {b.Name}"), Screen.Where(l => l.StartsWith("9,")));
        Assert.Equal(MainPage.GetDinos().Select((d, i) => $"329,{33 + 20 * i} {d.Name}"), Screen.Where(l => l.StartsWith("329,")));
        Assert.Null(Status);
    }

    [Fact]
    public void DropOnAnItemReordersTheList()
    {
        // y 261 is bird 11 (251 to 271), Raven; y 55 is 4 px into bird 1, so Raven lands before it
        // at index 1.
        Drag(261, 100, 55);
        Assert.Equal(new[] { "Meadow Lark", "Raven (selected)", "Crow", "Sparrow" }, Column(9).Take(4));
        Assert.Equal("DragComplete", Status);
        Assert.DoesNotContain(Screen, l => l.EndsWith("----"));

        host = new PluginHost(new App());
        // Crow (bird 1) dropped at y 121, 10 px into bird 4 (Robin), lands after Robin; the count
        // stays 18.
        Drag(61, 100, 121);
        Assert.Equal(new[] { "Meadow Lark", "Sparrow", "Canary", "Robin", "Crow (selected)", "Oriole" }, Column(9).Take(6));
        Assert.Equal(18, Column(9).Length);
    }

    [Fact]
    public void DropBelowTheItemsMovesToTheEndUnlessAlreadyLast()
    {
        // The 18 birds end at y 391, so y 420 is below them all.
        Drag(61, 100, 420);
        Assert.Equal("Crow (selected)", Column(9).Last());
        Assert.Equal(18, Column(9).Length);

        host = new PluginHost(new App());
        // y 381 is bird 17, the last one, so moving it to the end is refused.
        Drag(381, 100, 420, release: false);
        Assert.Equal("DropImpossible", Status);
        host.Release(100, 420);
        Assert.Equal("DragCancel", Status);
        AssertNothingMoved();
    }

    [Fact]
    public void DropIsRefusedOnTheOtherKindAndOnItself()
    {
        // The first two points are over the dinosaur column; (100, 66) is Crow's own row, 15 px
        // into it.
        foreach (var (x, y) in new[] { (400, 61), (400, 300), (100, 66) })
        {
            host = new PluginHost(new App());
            Drag(61, x, y, release: false);
            Assert.Equal("DropImpossible", Status);
            host.Release(x, y);
            Assert.Equal("DragCancel", Status);
            AssertNothingMoved();
        }
    }

    // 9 px below an item's top drops before it, 10 px after it.
    [Fact]
    public void CueLineShowsWhereTheDropLandsWhileItIsPossible()
    {
        Drag(61, 100, 120, release: false);
        Assert.Contains("5,111 ----", Screen);
        Assert.Contains("104,122 Crow", Screen);
        host.Move(100, 121);
        // One more pixel, 10 px into bird 4, moves the line to that bird's bottom at 131.
        Assert.Contains("5,131 ----", Screen);
        host.Move(100, 420);
        // Below the items the line sits at 391, the bottom of the last bird.
        Assert.Contains("5,391 ----", Screen);
        host.Move(100, 478);
        Assert.Equal("DragInProgress", Status);
        Assert.DoesNotContain(Screen, l => l.EndsWith("----"));
        host.Release(100, 478);
        Assert.DoesNotContain(Screen, l => l.StartsWith("104,"));
    }

    [Fact]
    public void UnhandledErrorIsReportedToThePageWhichGoesOn()
    {
        Deployment.Current.Dispatcher.BeginInvoke(() => throw new InvalidOperationException("bad \"Crow\""));
        host.Move(0, 0);
        // The message's double quotes appear as single quotes inside the reported script.
        Assert.StartsWith("throw new Error(\"Unhandled Error in Silverlight Application bad 'Crow'", Assert.Single(host.Scripts));
        // The page still reorders after the error, as in DropOnAnItemReordersTheList.
        Drag(261, 100, 55);
        Assert.Equal("Raven (selected)", Column(9)[1]);
    }
}
