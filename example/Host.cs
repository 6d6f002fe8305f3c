// The host: it does the engine's part for the game, on the engine stand-in in stubs/Godot. It adds
// the autoload Global, changes to the main scene, says what the scene files would hold (only the
// nodes the scripts look up; the stand-in makes the rest blank), runs the frames at 60 a second of
// game time, and hands the scripts input and collisions.
using System;
using System.Collections.Generic;
using System.Linq;
using Godot;

public class Host
{
    public const string MainScene = "res://scenes/Main/Main.tscn";
    public const string PlayerScene = "res://scenes/Player/player.tscn";
    public const float Delta = 1f / 60;
    public readonly SceneTree Tree = new SceneTree();
    public bool Closed { get; private set; }
    public Node Scene => Tree.CurrentScene;

    /// <summary>Starts the game; with adMob the AdMob plugin is there, as in the game's Android build.</summary>
    public static Host Start(bool adMob = true)
    {
        var host = new Host();
        PackedScene.Register(MainScene, BuildMain);
        PackedScene.Register(PlayerScene, BuildPlayer);
        for (int i = 1; i <= 3; i++)
        {
            int coins = 4 * i;
            PackedScene.Register($"res://scenes/Drops/Coin/CoinBatch/CoinBatch{i}.tscn", () => BuildCoinBatch(coins));
        }
        if (adMob) Engine.RegisterSingleton("GodotAdMob", new GodotAdMob());
        host.Tree.Root.AddChild(new Global { Name = "Global" });
        host.Tree.ChangeScene(MainScene);
        host.Frame(); // Godot has the main scene before its first frame: this frame only loads it
        host.Frame();
        return host;
    }

    static Node BuildMain()
    {
        var game = new Game { Name = "Main" };
        var holder = game.GetNode<Spatial>("PlayerHolder");
        holder.GetNode<playerUI>("UI").GetNode<TextureButton>("PauseButton").ToggleMode = true;
        holder.GetNode<Label>("UI/Count/CoinCount").Text = "0";
        holder.GetNode<Label>("UI/Count/MeterCount").Text = "0m";
        AddSettings(holder.GetNode<Control>("UI/PauseMenu")).GetNode<Button>("ExitToMenu");
        holder.AddChild(ResourceLoader.Load<PackedScene>(PlayerScene).Instance());

        var start = game.GetNode<StartingUI>("StartingUI");
        var pressAnywhere = start.GetNode<Button>("UI/Title/PressAnywhere");

        var menu = game.GetNode<Menu>("Menu");
        foreach (var name in new[] { "JetpackShop", "CostumeShop", "Settings" }) menu.GetNode<Button>("Buttons/" + name);
        AddShop(menu.GetNode<JetpackShop>("Windows/JetpackShop"));
        AddShop(menu.GetNode<CostumeShop>("Windows/CostumeShop"));
        AddSettings(menu.GetNode<Control>("Windows"));
        foreach (Control window in menu.GetNode("Windows").GetChildren()) window.Visible = false;
        foreach (var name in new[] { "Links/ItchIO", "Links/Twitter", "Exit" }) menu.GetNode<Button>(name);
        menu.GetNode<ZenvibexLink>("Panel/ZenvibexLink");

        game.GetNode<SoundMaster>("SoundMaster");
        game.GetNode<CamView>("CamView");
        game.GetNode<Loader>("Loader");

        // What the start screen's animations would call.
        game.Connect("ready", start, "Init");
        pressAnywhere.Connect("pressed", start, "deInit");
        pressAnywhere.Connect("pressed", game, "setPause");
        return game;
    }

    /// <summary>The player scene holds its shield hidden until a crate gives it.</summary>
    static Node BuildPlayer()
    {
        var player = new Player { Name = "Player" };
        player.GetNode<Spatial>("Shield").Visible = false;
        return player;
    }

    static void AddShop(Shop shop) => shop.GetNode<ScrollTouch>("ScrollContainer").GetNode<VBoxContainer>("ItemList");

    static Settings AddSettings(Node parent)
    {
        var settings = parent.GetNode<Settings>("Settings");
        foreach (var toggle in new[] { "Graphics/Vsync/toggle", "Graphics/FXAA/toggle", "Sound/SFX/Toggle", "Sound/BGM/Toggle" })
            settings.GetNode<Button>("Content/" + toggle).ToggleMode = true;
        return settings;
    }

    static Node BuildCoinBatch(int count)
    {
        var batch = new BatchDrop();
        for (int i = 0; i < count; i++) batch.AddChild(new Coin { Translation = new Vector3(i * 1.5f, 0, 0) });
        return batch;
    }

    public void Frame()
    {
        if (!Closed && Tree.Iteration(Delta)) Closed = true;
    }

    public void Wait(float seconds)
    {
        for (int i = 0; i < (int)Math.Round(seconds / Delta) && !Closed; i++) Frame();
    }

    public void Hold() => Input.ParseInputEvent(new InputEventMouseButton { Pressed = true });
    public void Release() => Input.ParseInputEvent(new InputEventMouseButton { Pressed = false });
    public void Drag(float dy) => Input.ParseInputEvent(new InputEventMouseMotion { Relative = new Vector2(0, dy) });
    public void Key(string action) => Input.ActionPress(action);

    /// <summary>A click on a button: nothing when it is disabled; a toggle button flips first.</summary>
    public void Tap(string path)
    {
        var button = Find<BaseButton>(path);
        if (button.Disabled) return;
        if (button.ToggleMode) button.Pressed = !button.Pressed;
        button.EmitSignal("pressed");
    }

    public void Pick(string path, int item)
    {
        var options = Find<OptionButton>(path);
        options.Select(item);
        options.EmitSignal("item_selected", item);
    }

    public void Confirm()
    {
        var dialog = OpenDialog();
        dialog.EmitSignal("confirmed");
        dialog.Hide();
    }

    public void Cancel() => OpenDialog().Hide();

    ConfirmationDialog OpenDialog() =>
        Nodes(Tree.Root).OfType<ConfirmationDialog>().LastOrDefault(d => d.Visible)
        ?? throw new ArgumentException("no confirmation dialog is open");

    /// <summary>The physics engine's part: the player runs into the first node of that class.</summary>
    public void Touch(string className)
    {
        if (Game.player == null) throw new ArgumentException("there is no player");
        var node = Nodes(Scene).FirstOrDefault(n => n.GetType().Name == className)
            ?? throw new ArgumentException("no " + className + " in the tree");
        var hitbox = Nodes(node).OfType<Area>().FirstOrDefault(a => a.Name == "hitbox")
            ?? throw new ArgumentException(className + " has no hitbox");
        hitbox.EmitSignal("area_entered", Game.player.HITBOX);
    }

    public string Show(string path)
    {
        var node = Find<Node>(path);
        var parts = new List<string> { node.GetType().Name };
        if (node is CanvasItem c) parts.Add((c.Visible ? "visible" : "hidden") + (c.Modulate.a < 1 ? " alpha " + GD.Str(Math.Round(c.Modulate.a, 2)) : ""));
        if (node is Spatial s) parts.Add((s.Visible ? "visible" : "hidden") + ", translation " + GD.Str(s.Translation));
        if (node is Label l) parts.Add($"text \"{l.Text}\"");
        if (node is Button b) parts.Add($"text \"{b.Text}\"");
        if (node is BaseButton bb) parts.AddRange(new[] { bb.Pressed ? "pressed" : null, bb.Disabled ? "disabled" : null }.Where(x => x != null));
        if (node is ScrollContainer sc) parts.Add("scrolled " + sc.ScrollVertical);
        if (node is AnimationPlayer a) parts.Add($"animation \"{a.CurrentAnimation}\"");
        if (node is AudioStreamPlayer p)
            parts.Add($"{(!p.Playing ? "stopped" : p.StreamPaused ? "paused" : "playing")} {p.Stream?.ResourcePath} at {GD.Str(Math.Round(p.GetPlaybackPosition(), 2))}s");
        var children = node.GetChildren().Cast<Node>().Select(n => n.Name);
        return $"{path}: {string.Join(", ", parts)}; children: [{string.Join(", ", children)}]";
    }

    /// <summary>Closing the window: the game quits and the whole tree leaves it.</summary>
    public void Close()
    {
        Tree.Quit();
        Frame();
    }

    public T Find<T>(string path) where T : class =>
        Scene?.GetNodeOrNull(path) as T ?? throw new ArgumentException($"no {typeof(T).Name} at {path}");

    public static IEnumerable<Node> Nodes(Node root) =>
        new[] { root }.Concat(root.GetChildren().Cast<Node>().SelectMany(Nodes));
}
