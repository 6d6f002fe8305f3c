/*
 * Checks the end-screen ad buttons and the admob wrapper against the plugin in stubs/GodotAdMob,
 * whose loads answer at once and whose rewarded video pays out a frame after it is shown. Each
 * test starts a run and dies on an electric orb through Die. It then taps revive, x2coins or Exit,
 * and checks the player, the hazards, the coin labels and the saved file. The last test records
 * the wrapper's signals with and without the plugin.
 */
using Godot;
using Xunit;

public class AdTests : GameTest
{
    /// <summary>
    /// Prefix of the first end screen's buttons. A second death in the same run shows EndScreen2
    /// instead, which the third test passes explicitly.
    /// </summary>
    const string Buttons = "PlayerHolder/EndScreen/Panel/Buttons/";

    /// <summary>Runs for a while, dies on an electric orb, and waits for the end screen.</summary>
    void Die(float run = 7)
    {
        host.Wait(run);
        host.Touch("ElectroOrb");
        host.Wait(5);
    }

    /// <summary>Both ad buttons are (dis)abled, and read the label unless it is null.</summary>
    void AssertAdButtons(string label, bool disabled, string buttons = Buttons)
    {
        foreach (var name in new[] { "revive", "x2coins" })
        {
            // A null label skips the text check. This suits a used ad, where only the disabled
            // state is asserted.
            if (label != null) Assert.Equal(label, Text(buttons + name + "/Label"));
            Assert.Equal(disabled, Node<Button>(buttons + name).Disabled);
        }
    }

    /// <summary>Electric orbs, drones and rockets on screen.</summary>
    static int[] Hazards() =>
        new[] { Game.electroSpawner.SpawnCount, Game.droneSpawner.SpawnCount, Game.rocketSpawner.SpawnCount };

    [Fact]
    public void ReviveBringsBackTheSavedPlayerInAClearedWorldThatScrollsAgain()
    {
        Start("{\"Laser\":\"1\",\"Doge\":\"1\",\"equipped_jetpack\":\"Laser\",\"equipped_costume\":\"Doge\"}");
        Play();
        Die(21); // by then the first rockets (15 s) and drones (20 s) are out, with the orbs
        AssertAdButtons("(watch ad)", false);
        var carcass = Game.player_carcass;
        var ui = Node<playerUI>("PlayerHolder/UI");
        Assert.False(ui.IsPhysicsProcessing());
        Assert.False(Node<TextureButton>("PlayerHolder/UI/PauseButton").Visible);
        Assert.DoesNotContain(0, Hazards());

        host.Tap(Buttons + "revive");
        host.Wait(1.5f);

        // The revive frees the carcass and clears its reference. Game.player is again the node at
        // the usual path, still wearing the saved Laser jetpack and Doge rig.
        Assert.False(Godot.Object.IsInstanceValid(carcass));
        Assert.Null(Game.player_carcass);
        Assert.Same(Game.player, Node<Player>("PlayerHolder/Player"));
        Assert.IsType<LaserJetpack>(Game.player.GetNode("Jetpack"));
        Assert.EndsWith("/ShibaInu.tscn", Game.player.GetNode("Player_Rig").Filename);
        Assert.Equal("Default", Game.player.GetNode<AnimationPlayer>("ShockwaveEffect/AnimationPlayer").CurrentAnimation);
        // Every orb, drone and rocket is cleared and the world scrolls again. Both ad buttons turn
        // disabled because the ad is used.
        Assert.Equal(new[] { 0, 0, 0 }, Hazards());
        Assert.True(ui.IsPhysicsProcessing());
        Assert.True(Node<TextureButton>("PlayerHolder/UI/PauseButton").Visible);
        Assert.True(BackdropSpawner.Velocity > 0);
        AssertAdButtons(null, true);
    }

    [Fact]
    public void DoubleCoinsDoublesTheRunsCoinsAndExitStoresTheDoubledCount()
    {
        Start("{\"coins\":\"100\"}");
        Play();
        host.Wait(2);
        // Worked numbers: three coins show 3 on the end screen, and the reward doubles them to 6.
        // Exit then adds 6 to the saved 100, giving 106.
        for (int i = 0; i < 3; i++) host.Touch("Coin");
        Die();
        Assert.Equal("3", Text("PlayerHolder/EndScreen/Panel/Metrics/Coins"));

        host.Tap(Buttons + "x2coins");
        // The plugin emits its reward from a zero-second timer, so one frame runs before the
        // counts are read.
        host.Frame();

        Assert.Equal("6", Text("PlayerHolder/UI/Count/CoinCount"));
        Assert.Equal("6", Text("PlayerHolder/EndScreen/Panel/Metrics/Coins"));
        AssertAdButtons(null, true);

        host.Tap(Buttons + "Exit");
        host.Frame();

        Assert.Equal("106", Saved()["coins"]);
    }

    [Fact]
    public void TheNextDeathInTheSameRunOffersNoAdButANewRunDoes()
    {
        Start();
        Play();
        Die();
        host.Tap(Buttons + "revive");
        Die();
        AssertAdButtons("(not available)", true, "PlayerHolder/EndScreen2/Panel/Buttons/");

        host.Tap("PlayerHolder/EndScreen2/Panel/Buttons/Exit");
        host.Frame();
        Play();
        Die();

        AssertAdButtons("(watch ad)", false);
    }

    [Fact]
    public void WithoutThePluginTheAdButtonsAreNotAvailable()
    {
        Start(adMob: false);
        Play();
        Die();

        AssertAdButtons("(not available)", true);
    }

    /// <summary>
    /// Connect binds each signal's name as Record's argument, so Got lists the names in arrival
    /// order, each followed by a space.
    /// </summary>
    class Recorder : Godot.Object
    {
        public string Got = "";
        void Record(string signal) => Got += signal + " ";
    }

    /// <summary>
    /// Without the plugin nothing is emitted, the banner measures zero and no interstitial loads.
    /// With the plugin, the stub's 320 by 50 banner is reported.
    /// </summary>
    [Theory]
    [InlineData(true, "banner_loaded interstitial_loaded interstitial_closed ")]
    [InlineData(false, "")]
    public void AdmobPassesBannerAndInterstitialCallsToThePluginAndItsSignalsBack(bool adMob, string signals)
    {
        Start(adMob: adMob);
        var ad = new admob();
        host.Scene.AddChild(ad);
        var recorder = new Recorder();
        foreach (var s in new[] { "banner_loaded", "interstitial_loaded", "interstitial_closed" })
            ad.Connect(s, recorder, "Record", new Godot.Collections.Array(s));

        ad.load_banner();
        ad.load_interstitial();
        bool loaded = ad.is_interstitial_loaded();
        ad.show_interstitial();

        Assert.Equal(signals, recorder.Got);
        Assert.Equal(adMob ? new Vector2(320, 50) : Vector2.Zero, ad.get_banner_dimension());
        Assert.Equal(adMob, loaded);
        // Showing consumes the interstitial, so it reads unloaded afterwards in both cases.
        Assert.False(ad.is_interstitial_loaded());
    }
}
