/*
 * Checks the main menu: both shops, the settings panel, window switching, outside links, exit, the
 * background music and list scrolling. Tests tap nodes by path through the host, confirm or cancel
 * dialogs, and read labels, the equipped player nodes and engine state. Global.SaveFile.DATA holds
 * values in memory, while Saved reads the file on disk, which these tests read after the host
 * closes or the game quits. Applied, Shown and Stored turn settings into six-field strings in one
 * order, so the strings can be compared directly.
 */
using System;
using System.IO;
using System.Linq;
using Godot;
using Xunit;

public class MenuTests : GameTest
{
    const string Jetpacks = "Menu/Windows/JetpackShop/", Costumes = "Menu/Windows/CostumeShop/", MenuSettings = "Menu/Windows/Settings/";
    /// <summary>
    /// The three music tracks in playing order. The first file name has no number suffix, and the
    /// others end in 3 and 4.
    /// </summary>
    static readonly string[] Tracks = new[] { "", "3", "4" }.Select(n => $"res://Sound/ost/Bratador-AmogusDrip{n}.mp3").ToArray();

    /// <summary>
    /// The first row is named ShopItem and later rows add their number: row 1 is ShopItem, row 3 is
    /// ShopItem3.
    /// </summary>
    static string Row(string shop, int i) => shop + "ScrollContainer/ItemList/ShopItem" + (i > 1 ? i.ToString() : "");
    static string BuyPath(string shop, int i) => Row(shop, i) + "/Button";
    Button Buy(string shop, int i) => Node<Button>(BuyPath(shop, i));
    /// <summary>
    /// Texts of n consecutive rows, starting at row from, each read from the child at the given
    /// label path.
    /// </summary>
    string[] Column(string shop, string label, int from, int n) => Enumerable.Range(from, n).Select(i => Text(Row(shop, i) + label)).ToArray();
    static Jetpack EquippedJetpack => Game.player.GetNode<Jetpack>("Jetpack");
    static Spatial Rig => Game.player.GetNode<Spatial>("Player_Rig");
    /// <summary>
    /// True when any confirmation dialog anywhere in the tree is visible.
    /// </summary>
    bool DialogOpen => Host.Nodes(host.Tree.Root).OfType<ConfirmationDialog>().Any(d => d.Visible);
    AudioStreamPlayer Bgm => Node<AudioStreamPlayer>("SoundMaster/bgm");

    /// <summary>
    /// Engine state in a fixed order: target FPS, vsync, MSAA, FXAA, then whether audio buses 1 and
    /// 2 are unmuted. The last two line up with the SFX and music fields of Shown and Stored.
    /// </summary>
    string Applied() => string.Join(" ", Engine.TargetFps, OS.VsyncEnabled, host.Scene.GetViewport().Msaa,
        host.Scene.GetViewport().Fxaa, !AudioServer.IsBusMute(1), !AudioServer.IsBusMute(2));

    /// <summary>
    /// Paths are relative to the Graphics box, so the sound toggles are reached through its parent.
    /// Option buttons give their selected index and toggles give their pressed state.
    /// </summary>
    string Shown(string c) => string.Join(" ", new[] { "FPS/options", "Vsync/toggle", "MSAA/options", "FXAA/toggle", "../Sound/SFX/Toggle", "../Sound/BGM/Toggle" }
        .Select(p => Node<Button>(c + p) is OptionButton o ? o.Selected : (object)Node<Button>(c + p).Pressed));

    /// <summary>
    /// Reads the six Settings_ keys from the saved file, in the same order as Applied and Shown.
    /// </summary>
    string Stored() => string.Join(" ", new[] { "FPS", "VSYNC", "MSAA", "FXAA", "SFX", "Music" }.Select(k => Saved()["Settings_" + k]));

    [Fact]
    public void TheJetpackShopSellsAJetpackOnConfirmAndEquipsItAtOnce()
    {
        Start("{\"coins\":\"4500\"}");
        host.Tap("Menu/Buttons/JetpackShop");
        // With 4500 coins, both the 4000 Rocket and the 4500 Laser are affordable, so a price
        // equal to the coins still enables Buy.
        Assert.Equal("4500", Text(Jetpacks + "Details/Coins/Label"));
        Assert.Equal(new[] { "Default", "Rocket", "Laser", "Minigun" }, Column(Jetpacks, "/Name", 1, 4));
        Assert.Equal(new[] { "$ 4000", "$ 4500", "$ 5000" }, Column(Jetpacks, "/Button/Price", 2, 3));
        Assert.False(Buy(Jetpacks, 3).Disabled);

        host.Tap(BuyPath(Jetpacks, 2));
        host.Confirm();

        // 4500 - 4000 leaves 500, below Laser's 4500, so Laser's button turns disabled. The bought
        // jetpack is equipped without a second tap, and Default now shows EQUIP.
        Assert.Equal("500", Text(Jetpacks + "Details/Coins/Label"));
        Assert.True(Global.SaveFile.DATA.Contains("Rocket"));
        Assert.IsType<RocketJetpack>(EquippedJetpack);
        Assert.Equal(new[] { "EQUIP", "EQUIPPED", "BUY", "BUY" }, Enumerable.Range(1, 4).Select(i => Buy(Jetpacks, i).Text));
        Assert.True(Buy(Jetpacks, 3).Disabled);
        // The saved file is read after close, when the equipped choice has been written.
        host.Close();
        Assert.Equal("Rocket", Saved()["equipped_jetpack"]);
    }

    [Fact]
    public void TheCostumeShopSellsACostumeAndSwapsThePlayersRig()
    {
        Start("{\"coins\":\"4000\"}");
        host.Tap("Menu/Buttons/CostumeShop");
        Assert.Equal(new[] { "Default", "Doge", "Fungus", "Cactus", "BigChungus" }, Column(Costumes, "/Name", 1, 5));
        Assert.Equal(new[] { "$ 3500", "$ 3800", "$ 3950", "$ 4269" }, Column(Costumes, "/Button/Price", 2, 4));
        // Kept to check that the rig swap moves this same hitbox under the new rig and leaves one
        // bone attachment in its skeleton.
        var hitbox = Game.player.HITBOX;

        host.Tap(BuyPath(Costumes, 2));
        host.Confirm();

        // 4000 - 3500 leaves 500.
        Assert.Equal("500", Text(Costumes + "Details/Coins/Label"));
        Assert.EndsWith("/Doge/ShibaInu.tscn", Rig.Filename);
        Assert.Same(hitbox, Game.player.HITBOX);
        Assert.Same(Rig, hitbox.GetParent());
        Assert.Single(Rig.GetNode("Armature/Skeleton").GetChildren().OfType<BoneAttachment>());
        host.Close();
        Assert.Equal("Doge", Saved()["equipped_costume"]);
    }

    [Fact]
    public void ACancelledPurchaseBuysNothing()
    {
        Start("{\"coins\":\"5000\"}");
        // Minigun, in row 4, costs exactly the 5000 held. Cancelling the dialog keeps the coins,
        // the ownership and the default jetpack unchanged.
        host.Tap(BuyPath(Jetpacks, 4));
        host.Cancel();

        Assert.Equal("5000", Global.SaveFile.DATA["coins"]);
        Assert.False(Global.SaveFile.DATA.Contains("Minigun"));
        Assert.IsType<GenericJetpack>(EquippedJetpack);
    }

    [Theory]
    [InlineData("{}")]
    [InlineData("{\"coins\":\"3999\"}")]
    public void WithTooFewCoinsBuyIsDisabledAndATapDoesNothing(string saveFile)
    {
        Start(saveFile);
        Assert.Equal("BUY", Buy(Jetpacks, 2).Text);
        Assert.True(Buy(Jetpacks, 2).Disabled);

        host.Tap(BuyPath(Jetpacks, 2));
        Assert.False(DialogOpen);
    }

    [Fact]
    public void AnOwnedItemShowsEquipAndEquipsWithoutAPrice()
    {
        // Having the Laser key makes the item owned whatever its value. An owned row shows EQUIP
        // with its price hidden, and a tap equips it with no dialog and no charge.
        Start("{\"coins\":\"10\",\"Laser\":\"0\"}");
        Assert.Equal("EQUIP", Buy(Jetpacks, 3).Text);
        Assert.False(Buy(Jetpacks, 3).Disabled);
        Assert.False(Node<Label>(BuyPath(Jetpacks, 3) + "/Price").Visible);

        host.Tap(BuyPath(Jetpacks, 3));

        Assert.False(DialogOpen);
        Assert.IsType<LaserJetpack>(EquippedJetpack);
        Assert.Equal("EQUIPPED", Buy(Jetpacks, 3).Text);
        Assert.Equal("10", Global.SaveFile.DATA["coins"]);
        Assert.Equal("Laser", Global.SaveFile.DATA["equipped_jetpack"]);
    }

    /// <summary>
    /// Each owned prefix is completed into one JSON object. When Minigun and Doge are owned, they
    /// are equipped and marked in rows 4 and 2. When they are not, the saved choices are ignored,
    /// and the default jetpack and the Red rig in row 1 are used.
    /// </summary>
    [Theory]
    [InlineData("{\"Minigun\":\"0\",\"Doge\":\"0\",", typeof(Minigun), "/Doge/ShibaInu.tscn", 4, 2)]
    [InlineData("{", typeof(GenericJetpack), "/Red/Red.tscn", 1, 1)]
    public void TheSavedChoicesAreEquippedAtTheNextStartWhenOwned(string owned, Type jetpack, string rig, int jetpackRow, int costumeRow)
    {
        Start(owned + "\"equipped_jetpack\":\"Minigun\",\"equipped_costume\":\"Doge\"}");

        Assert.IsType(jetpack, EquippedJetpack);
        Assert.EndsWith(rig, Rig.Filename);
        Assert.Equal("EQUIPPED", Buy(Jetpacks, jetpackRow).Text);
        Assert.Equal("EQUIPPED", Buy(Costumes, costumeRow).Text);
    }

    /// <summary>
    /// Runs once from the main menu and once from the pause menu, which needs a run started first.
    /// </summary>
    [Theory]
    [InlineData("Menu/Buttons/Settings", MenuSettings)]
    [InlineData("PlayerHolder/UI/PauseButton", "PlayerHolder/UI/PauseMenu/Settings/")]
    public void ChosenSettingsTakeEffectAtOnceAndAreSaved(string open, string panel)
    {
        Start("{}");
        if (open.StartsWith("PlayerHolder")) Play();
        host.Tap(open);
        Assert.True(Node<Control>(panel).IsVisibleInTree());

        // Worked: FPS option 1 applies 60 and MSAA option 2 applies Msaa4x. The four taps flip
        // vsync and FXAA on and both sound toggles off, from their defaults.
        host.Pick(panel + "Content/Graphics/FPS/options", 1);
        host.Pick(panel + "Content/Graphics/MSAA/options", 2);
        foreach (var toggle in new[] { "Graphics/Vsync/toggle", "Graphics/FXAA/toggle", "Sound/SFX/Toggle", "Sound/BGM/Toggle" })
            host.Tap(panel + "Content/" + toggle);

        Assert.Equal("60 True Msaa4x True False False", Applied());
        host.Close();
        // The saved file keeps option indexes and booleans, not the applied values.
        Assert.Equal("1 True 2 True False False", Stored());
    }

    /// <summary>
    /// Missing keys take defaults: FPS index 0 for 30, vsync off, MSAA index 0 for Disabled, FXAA
    /// off, and sound and music on. Closing then writes all six keys, defaults included.
    /// </summary>
    [Theory]
    [InlineData("{\"Settings_FPS\":1,\"Settings_VSYNC\":true,\"Settings_MSAA\":3}", "60 True Msaa8x False True True", "1 True 3 False True True")]
    [InlineData("{\"Settings_FXAA\":true,\"Settings_SFX\":false,\"Settings_Music\":false}", "30 False Disabled True False False", "0 False 0 True False False")]
    public void SavedSettingsAreAppliedAtStartAndMissingOnesTakeTheirDefault(string saveFile, string applied, string stored)
    {
        Start(saveFile);
        Assert.Equal(applied, Applied());
        Assert.Equal(stored, Shown(MenuSettings + "Content/Graphics/"));
        host.Close();
        Assert.Equal(stored, Stored());
    }

    [Theory]
    [InlineData("JetpackShop")]
    [InlineData("CostumeShop")]
    [InlineData("Settings")]
    public void AMenuButtonShowsOnlyItsWindowAndBackHidesIt(string window)
    {
        Start();
        // All three windows are opened before the chosen one again, which shows that each tap
        // hides the others.
        foreach (var name in new[] { "JetpackShop", "CostumeShop", "Settings", window }) host.Tap("Menu/Buttons/" + name);
        Assert.Equal(new[] { window }, Node<Node>("Menu/Windows").GetChildren().Cast<Control>().Where(w => w.Visible).Select(w => w.Name));

        host.Tap($"Menu/Windows/{window}/BackBtn");
        Assert.False(Node<Control>("Menu/Windows/" + window).Visible);
    }

    [Theory]
    [InlineData("Menu/Links/ItchIO", "https://example-studio.itch.io/")]
    [InlineData("Menu/Links/Twitter", "https://twitter.com/example_dev")]
    [InlineData("Menu/Panel/ZenvibexLink", "https://www.youtube.com/channel/EXAMPLE_CHANNEL_ID")]
    public void ALinkOpensItsAddress(string link, string uri)
    {
        Start();
        // The host prints shell-open requests to standard output. Output is captured here and
        // restored in finally, even if the tap throws.
        var (stdout, output) = (Console.Out, new StringWriter());
        Console.SetOut(output);
        try { host.Tap(link); }
        finally { Console.SetOut(stdout); }
        Assert.Equal("OS.ShellOpen: " + uri, output.ToString().Trim());
    }

    [Fact]
    public void ExitAsksToConfirmThenQuitsAndWritesTheSaveFile()
    {
        Start();
        // The first tap only asks. The game quits after Confirm, and quitting writes the save
        // file.
        host.Tap("Menu/Exit");
        host.Frame();
        Assert.False(host.Closed);

        host.Confirm();
        host.Frame();
        Assert.True(host.Closed);
        Assert.Equal("Default", Saved()["equipped_jetpack"]);
    }

    [Fact]
    public void WhenATrackFinishesTheNextOnePlaysRoundTheThree()
    {
        Start();
        int first = Array.IndexOf(Tracks, Bgm.Stream.ResourcePath);
        Assert.True(first >= 0 && Bgm.Playing);
        // Stopping the player and emitting finished imitates a track ending. Worked: starting at
        // index 2, the tracks go 0, 1, then back to 2.
        for (int i = 1; i <= 3; i++)
        {
            Bgm.Stop();
            Bgm.EmitSignal("finished");
            Assert.Equal(Tracks[(first + i) % 3], Bgm.Stream.ResourcePath);
            Assert.True(Bgm.Playing);
        }
    }

    [Fact]
    public void TheTrackAndItsPositionCarryOverWhenTheSceneReloads()
    {
        Start();
        var bgm = Bgm;
        // Advances to another track first, so the carried track is one reached by cycling.
        bgm.Stop();
        bgm.EmitSignal("finished");
        Play();
        host.Wait(1);
        host.Tap("PlayerHolder/UI/PauseButton");
        host.Tap("PlayerHolder/UI/PauseMenu/Settings/ExitToMenu");
        host.Confirm();
        // Read before the reload frame. The new player resumes the same stream one frame,
        // Host.Delta, later, checked to 3 decimals.
        var (track, position) = (bgm.Stream, bgm.GetPlaybackPosition());
        host.Frame();

        Assert.NotSame(bgm, Bgm);
        Assert.Same(track, Bgm.Stream);
        Assert.Equal(position + Host.Delta, Bgm.GetPlaybackPosition(), 3);
    }

    [Fact]
    public void MutedMusicPausesAndTheLinkPanelFadesOut()
    {
        Start();
        var toggle = MenuSettings + "Content/Sound/BGM/Toggle";
        var panel = Node<Control>("Menu/Panel");
        host.Tap("Menu/Buttons/Settings");
        host.Tap(toggle);
        host.Wait(1);
        // A position unchanged over a frame shows the music is paused. After unmuting, playback
        // moves on past that point.
        var position = Bgm.GetPlaybackPosition();
        host.Frame();
        Assert.Equal(position, Bgm.GetPlaybackPosition());
        // The link panel fades out while the music is muted and fades back in when it plays.
        Assert.True(panel.Modulate.a < 0.01f);

        host.Tap(toggle);
        host.Wait(1);
        Assert.True(Bgm.GetPlaybackPosition() > position);
        Assert.True(panel.Modulate.a > 0.99f);
    }

    [Fact]
    public void DraggingAShopListScrollsItWithTheFinger()
    {
        Start();
        host.Tap("Menu/Buttons/JetpackShop");
        var list = Node<ScrollContainer>(Jetpacks + "ScrollContainer");
        // Dragging the finger up 100 scrolls the list to 100, and dragging back 40 leaves it at
        // 60. After release, a drag no longer scrolls.
        host.Hold();
        host.Drag(-100);
        host.Frame();
        Assert.Equal(100, list.ScrollVertical);
        host.Drag(40);
        host.Frame();
        Assert.Equal(60, list.ScrollVertical);

        host.Release();
        host.Drag(-30);
        host.Frame();
        Assert.Equal(60, list.ScrollVertical);
    }
}
