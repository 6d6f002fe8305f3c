// Starts the game in the host and reads typed commands from standard input, one a line; the end of
// input closes the game as closing its window would. With --no-admob the AdMob plugin is left out,
// as in a build without it.
using System;
using System.Globalization;
using Godot;

public static class Program
{
    public static int Main(string[] args)
    {
        var host = Host.Start(adMob: Array.IndexOf(args, "--no-admob") < 0);
        string line;
        while (!host.Closed && (line = Console.ReadLine()) != null)
        {
            line = line.Trim();
            if (line == "" || line.StartsWith("#")) continue;
            var words = line.Split(' ', 2, StringSplitOptions.RemoveEmptyEntries);
            var arg = words.Length > 1 ? words[1].Trim() : "";
            try
            {
                switch (words[0])
                {
                    case "wait": host.Wait(float.Parse(arg, CultureInfo.InvariantCulture)); break;
                    case "hold": host.Hold(); break;
                    case "release": host.Release(); break;
                    case "drag": host.Drag(float.Parse(arg, CultureInfo.InvariantCulture)); break;
                    case "key": host.Key(arg); break;
                    case "tap": host.Tap(arg); break;
                    case "pick":
                        var pick = arg.Split(' ');
                        host.Pick(pick[0], int.Parse(pick[1], CultureInfo.InvariantCulture));
                        break;
                    case "confirm": host.Confirm(); break;
                    case "cancel": host.Cancel(); break;
                    case "touch": host.Touch(arg); break;
                    case "show": Console.WriteLine(host.Show(arg)); break;
                    default: Console.Error.WriteLine("unknown command: " + line); break;
                }
            }
            catch (Exception e) when (e is ArgumentException || e is FormatException || e is IndexOutOfRangeException)
            {
                Console.Error.WriteLine(words[0] + ": " + e.Message);
            }
        }
        if (!host.Closed) host.Close();
        return 0;
    }
}
