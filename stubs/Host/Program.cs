// The start: plays the browser page that hosts the plug-in. Prints the screen, then after each gesture read
// from standard input ("down X Y", "move X Y", "up X Y") the screen and any new script.
using System;
using System.Linq;
using Silverlight;

var host = new PluginHost(new SilverlightApplication18.App());
var scriptsShown = 0;
Show();
string line;
while ((line = Console.ReadLine()) != null)
{
    var words = line.Split(' ', StringSplitOptions.RemoveEmptyEntries);
    double x = 0, y = 0;
    Action<double, double> gesture = words.Length == 3 && double.TryParse(words[1], out x) && double.TryParse(words[2], out y)
        ? words[0] switch { "down" => host.Press, "move" => host.Move, "up" => host.Release, _ => null } : null;
    if (gesture == null)
    {
        Console.WriteLine("down X Y | move X Y | up X Y");
        continue;
    }
    gesture(x, y);
    Console.WriteLine();
    Show();
}
host.Exit();

void Show()
{
    Console.WriteLine(string.Join(Environment.NewLine, host.Render().Concat(host.Scripts.Skip(scriptsShown).Select(s => "script: " + s))));
    scriptsShown = host.Scripts.Count;
}
