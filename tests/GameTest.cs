using System;
using System.IO;
using Godot;
using Xunit;

// The game keeps static state, so the tests run one at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

/// <summary>
/// Each test starts the game in the host with its own user:// folder, and closes the tree at the end;
/// what the engine printed as an error fails the test.
/// </summary>
public abstract class GameTest : IDisposable
{
    protected const string PressAnywhere = "StartingUI/UI/Title/PressAnywhere";
    protected readonly string UserDir = Path.Combine(Path.GetTempPath(), "runner-tests", Guid.NewGuid().ToString("N"));
    protected Host host;
    readonly StringWriter errors = new StringWriter();
    readonly TextWriter stderr = Console.Error;

    protected GameTest()
    {
        System.Environment.SetEnvironmentVariable("GODOT_USER_DIR", UserDir);
        Console.SetError(errors);
    }

    protected string SavePath => Path.Combine(UserDir, "saveFile.json");

    protected Host Start(string saveFile = null, bool adMob = true)
    {
        if (saveFile != null)
        {
            Directory.CreateDirectory(UserDir);
            System.IO.File.WriteAllText(SavePath, saveFile);
        }
        host = Host.Start(adMob);
        Game.pauseFor(0); // a timed pause that an earlier test's run left in the game's static state
        return host;
    }

    /// <summary>Taps the title screen, and the run begins.</summary>
    protected void Play()
    {
        host.Tap(PressAnywhere);
        host.Frame();
    }

    protected Godot.Collections.Dictionary Saved() =>
        (Godot.Collections.Dictionary)JSON.Parse(System.IO.File.ReadAllText(SavePath)).Result;

    protected T Node<T>(string path) where T : class => host.Find<T>(path);

    protected string Text(string path) => Node<Label>(path).Text;

    public void Dispose()
    {
        if (host != null && !host.Closed) host.Close();
        Console.SetError(stderr);
        if (Directory.Exists(UserDir)) Directory.Delete(UserDir, true);
        Assert.Equal("", errors.ToString());
    }
}
