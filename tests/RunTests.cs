/*
 * Plays runs and checks the world, the player and the hazards. Tests start a run with Play, act
 * through the host by holding, releasing, touching or pressing keys, and advance game time with
 * Wait, Frame or WaitFor, which polls a condition frame by frame. Some hazards are spawned at once
 * by calling a spawner's timer handler, and Game.killAll clears them. Progress is read from static
 * game state, such as BackdropSpawner.Meters and Game.player, and from labels on the UI and end
 * screen.
 */
using System;
using System.Linq;
using Godot;
using Xunit;

public class RunTests : GameTest
{
    const string PauseButton = "PlayerHolder/UI/PauseButton";

    /// <summary>
    /// First node of type T in the scene, or null when there is none.
    /// </summary>
    T First<T>() where T : class => Host.Nodes(host.Scene).OfType<T>().FirstOrDefault();

    /// <summary>Runs frames until the condition holds, for at most the given seconds of game time.</summary>
    void WaitFor(Func<bool> condition, float seconds)
    {
        // Counts 60 frames per second of game time, so 4.5 seconds allows 270 frames. The
        // condition is checked once more after the loop, so a timeout fails the test.
        for (int i = 0; i < seconds * 60 && !condition(); i++) host.Frame();
        Assert.True(condition(), "timed out");
    }

    string Jetpack => Game.player.GetNode("Jetpack").GetType().Name;

    [Fact]
    public void TheTitleScreenHoldsTheWorldUntilTapped()
    {
        Start();
        // Five seconds on the title screen move nothing: no meters, drops or spawned hazards. The
        // jetpack, the run UI and the loader stay hidden.
        host.Wait(5);
        Assert.Equal(0, BackdropSpawner.Meters);
        Assert.Null(First<Droppable>());
        Assert.Null(First<Spawnee>());
        Assert.False(Node<Spatial>("PlayerHolder/Player/Jetpack").Visible);
        Assert.False(Node<Control>("PlayerHolder/UI").Visible);
        Assert.False(Node<Loader>("Loader").Visible);

        Play();
        host.Wait(1);
        Assert.True(Node<Spatial>("PlayerHolder/Player/Jetpack").Visible);
        Assert.True(Node<Control>("PlayerHolder/UI").Visible);
        Assert.True(BackdropSpawner.Meters > 0);
    }

    [Fact]
    public void HoldingFliesToTheCeilingAndReleasingFallsToTheFloor()
    {
        Start();
        Play();
        var animation = Game.player.GetNode<PlayerAnimationPlayer>("Player_Rig/AnimationPlayer");
        host.Hold();
        host.Wait(3);
        Assert.True(Game.player.IS_ON_CIELING);
        Assert.Equal("Rising", animation.CurrentAnimation);
        // The camera tilts 0.2 degrees one way at the ceiling and the other way at the floor,
        // checked to 2 decimals.
        Assert.Equal(0.2f, Node<CamView>("CamView").RotationDegrees.x, 2);

        host.Release();
        host.Wait(0.2f);
        Assert.Equal("Falling", animation.CurrentAnimation);
        host.Wait(3);
        Assert.True(Game.player.IS_ON_FLOOR);
        Assert.Equal("RunLoop", animation.CurrentAnimation);
        Assert.Equal(-0.2f, Node<CamView>("CamView").RotationDegrees.x, 2);
    }

    [Fact]
    public void TheRoomsScrollFasterOverTimeAndTheMetersCountUp()
    {
        Start();
        Play();
        host.Wait(1);
        // The meter label reads like 120m, so the m is trimmed before parsing. After 5 more
        // seconds, the run has gained at least 50 meters and sped up, and the room animation plays
        // at the game speed.
        float speed = Game.getGameSpeed(), meters = int.Parse(Text("PlayerHolder/UI/Count/MeterCount").TrimEnd('m'));
        host.Wait(5);
        Assert.True(Game.getGameSpeed() > speed);
        Assert.True(int.Parse(Text("PlayerHolder/UI/Count/MeterCount").TrimEnd('m')) >= meters + 50);
        Assert.Equal(Game.getGameSpeed(), Node<AnimationPlayer>("world/BackdropSpawner/holder/AnimationPlayer").PlaybackSpeed);
    }

    [Fact]
    public void WhenTheScrollAnimationLoopsTheRoomsShiftDownASlot()
    {
        Start();
        var meshes = new[] { 1, 2, 3 }.Select(i => Node<MeshInstance>("world/BackdropSpawner/holder/mesh" + i)).ToArray();
        Assert.EndsWith("startroom.obj", meshes[0].Mesh.ResourcePath);
        var (second, third) = (meshes[1].Mesh, meshes[2].Mesh);

        // Calls the loop handler directly. Each slot takes the next slot's mesh, and the last slot
        // gets a new room other than the start room.
        Node<BackdropSpawner>("world/BackdropSpawner")._on_AnimationPlayer_animation_finished();

        Assert.Same(second, meshes[0].Mesh);
        Assert.Same(third, meshes[1].Mesh);
        Assert.DoesNotContain("startroom", meshes[2].Mesh.ResourcePath);
    }

    [Fact]
    public void TouchedCoinsCountWithARisingPitch()
    {
        Start();
        Play();
        // Waits up to 3 seconds for a coin. Two pickups count 2, and the pickup sound's pitch then
        // reads 1.012 to 3 decimals.
        WaitFor(() => First<Coin>() != null, 3);
        host.Touch("Coin");
        host.Touch("Coin");
        host.Wait(0.1f);
        Assert.Equal("2", Text("PlayerHolder/UI/Count/CoinCount"));
        Assert.Equal(1.012f, First<Coin>().GetNode<AudioStreamPlayer>("sfxPickup").PitchScale, 3);
    }

    [Fact]
    public void CrewmatesWalkAndPanicWhileRocketsAreAbout()
    {
        Start();
        Play();
        WaitFor(() => First<Crewmate>() != null, 5);
        var crewmate = First<Crewmate>();
        var animation = crewmate.GetNode<AnimationPlayer>("AnimationPlayer");
        float x = crewmate.Translation.x;
        // Waits until the crewmate has walked below x 19, so its movement is seen.
        WaitFor(() => crewmate.Translation.x < 19, 4);
        Assert.True(crewmate.Translation.x < x);

        // The crewmate has no animation until a rocket appears. It panics while one is out and
        // walks once rockets are killed.
        Assert.Equal("", animation.CurrentAnimation);

        Game.rocketSpawner._on_Timer_timeout();
        host.Frame();
        Assert.Equal("PanicRun", animation.CurrentAnimation);

        Game.killAll(rocket: true);
        host.Wait(0.1f);
        Assert.Equal("Walking", animation.CurrentAnimation);
    }

    [Fact]
    public void HazardsSpawnOnTheirTimersMoveAndLeaveTheScreen()
    {
        Start();
        Play();
        WaitFor(() => Game.electroSpawner.SpawnCount > 0, 4.5f);
        var orb = First<ElectroOrb>();
        // The orb moves left each frame and is freed once it leaves the screen.
        float x = orb.Translation.x;
        host.Frame();
        Assert.True(orb.Translation.x < x);
        WaitFor(() => !Godot.Object.IsInstanceValid(orb), 8);

        host.Hold();
        WaitFor(() => Game.rocketSpawner.SpawnCount > 0, 6);
        var rocket = First<Rocket>();
        float y = rocket.Translation.y;
        bool up = y < 8; // the player is at the ceiling: the rocket follows it there, or down to the floor
        if (!up) host.Release();
        host.Wait(2);
        Assert.True(up ? rocket.Translation.y > y : rocket.Translation.y < y);

        // Drones also spawn within 6 more seconds.
        WaitFor(() => Game.droneSpawner.SpawnCount > 0, 6);
    }

    [Fact]
    public void AThirdDroneFliesInALaneOfItsOwn()
    {
        Start();
        Play();
        // Kills drones and spawns again until EnemyDrone.YPOS holds three lanes, for at most 200
        // tries, and i == 0 forces one pass. Afterwards three drones are out, each in a lane
        // between 2 and 16.
        for (int i = 0; i < 200 && (i == 0 || EnemyDrone.YPOS.Length < 3); i++)
        {
            Game.killAll(drone: true);
            host.Frame();
            Game.droneSpawner._on_Timer_timeout();
        }
        host.Frame();
        Assert.Equal(3, Game.droneSpawner.SpawnCount);
        Assert.All(EnemyDrone.YPOS, y => Assert.InRange(y, 2f, 16f));
    }

    [Fact]
    public void ADeathStopsTheWorldAndShowsTheEndScreen()
    {
        Start();
        Play();
        WaitFor(() => First<ElectroOrb>() != null, 4.5f);
        // The coin touched first makes the end screen count 1. The player is gone at once, and the
        // carcass plays Electrocute.
        host.Touch("Coin");
        host.Touch("ElectroOrb");
        Assert.Null(Game.player);
        Assert.Equal("Electrocute", Game.player_carcass.animPlayer.CurrentAnimation);

        WaitFor(() => First<EndScreen>() != null, 8);
        // When the end screen shows, the world has almost stopped. 1.3 seconds later the game is
        // paused and the velocity is exactly 0. The meters label is the truncated count plus m.
        Assert.True(BackdropSpawner.Velocity < 0.01f);
        Assert.Equal("1", Text("PlayerHolder/EndScreen/Panel/Metrics/Coins"));
        Assert.Equal((int)BackdropSpawner.Meters + "m", Text("PlayerHolder/EndScreen/Panel/Metrics/Meters"));
        host.Wait(1.3f);
        Assert.True(Game.PAUSED);
        Assert.Equal(0, BackdropSpawner.Velocity);

        // Once dead, the pause button does nothing.
        host.Tap(PauseButton);
        Assert.False(Node<BaseButton>(PauseButton).Pressed);
    }

    [Theory]
    [InlineData("Rocket", "Rocket")]
    [InlineData("EnemyDrone", "Laser")]
    public void EachHazardKillsWithItsOwnCause(string hazard, string cause)
    {
        Start();
        Play();
        // The timer handler spawns the hazard at once, and a frame places it before the touch.
        if (hazard == "Rocket") Game.rocketSpawner._on_Timer_timeout();
        else Game.droneSpawner._on_Timer_timeout();
        host.Frame();

        host.Touch(hazard);
        Assert.Equal(cause, Game.player_carcass.animPlayer.CurrentAnimation);
    }

    /// <summary>
    /// Crate loot in turn: each crate gives the entry after the previous one, wrapping after
    /// Shield.
    /// </summary>
    static readonly string[] LootInTurn = { "SoldierKit", "HoverVehicle", "ODMG", "Shield" };

    /// <summary>
    /// An active shield counts as the loot; otherwise the loot is the jetpack's type name.
    /// </summary>
    string Loot() => Game.player.ShieldIsActive ? "Shield" : Jetpack;

    [Fact]
    public void CratesGiveTheirLootInTurnAndAHitTakesItAwayInsteadOfKilling()
    {
        Start();
        Play();
        WaitFor(() => First<Lootbox>() != null && First<ElectroOrb>() != null, 11);
        host.Touch("Lootbox");
        var first = Array.IndexOf(LootInTurn, Loot());
        Assert.True(first >= 0);
        // Opening a crate holds the world, so the meters stay put over 0.1 s, and the crate and
        // any batch of drops are gone.
        float meters = BackdropSpawner.Meters;
        host.Wait(0.1f);
        Assert.Equal(meters, BackdropSpawner.Meters);
        Assert.Null(First<BatchDrop>());
        Assert.Null(First<Lootbox>());

        // The orb hit takes the loot back to GenericJetpack instead of killing, and it clears the
        // orbs.
        host.Touch("ElectroOrb");
        host.Frame();
        Assert.NotNull(Game.player);
        Assert.Equal("GenericJetpack", Loot());
        Assert.Equal(0, Game.electroSpawner.SpawnCount);

        // A crate is placed by hand under Dropper3. Worked: if the first loot was Shield at index
        // 3, the next is SoldierKit, since (3 + 1) % 4 = 0.
        Node<Node>("world/Drops/Dropper3").AddChild(ResourceLoader.Load<PackedScene>("res://scenes/Drops/Lootbox/Lootbox.tscn").Instance());
        host.Touch("Lootbox");
        Assert.Equal(LootInTurn[(first + 1) % 4], Loot());
    }

    [Fact]
    public void TheRocketJumperKicksTheRiderUpOnAClick()
    {
        Start();
        Play();
        Game.player.setJetpack("RocketJumper");
        // A click is a one-frame hold and release. 0.3 s later the rider is above 2 and the run
        // has extra speed.
        host.Hold();
        host.Frame();
        host.Release();
        host.Wait(0.3f);
        Assert.True(Game.player.VPOS > 2);
        Assert.True(Game.ExtraGameSpeed > 0);
    }

    [Fact]
    public void TheEnterKeyGivesTheHovererWhichWavesWiderWhileHeld()
    {
        Start();
        Play();
        host.Key("enter");
        host.Wait(2);
        Assert.Equal("HoverVehicle", Jetpack);
        // Range of the player's height over 180 frames, which is 3 seconds: under 1.1 when
        // untouched, over 5 while held.
        float Swing()
        {
            float low = 99, high = -99;
            for (int i = 0; i < 180; i++) { host.Frame(); low = Math.Min(low, Game.player.VPOS); high = Math.Max(high, Game.player.VPOS); }
            return high - low;
        }
        Assert.True(Swing() < 1.1f);
        host.Hold();
        Assert.True(Swing() > 5);
        Assert.True(Game.ExtraGameSpeed > 0.4f);
    }

    [Fact]
    public void TheGrappleGearPullsTheRiderUp()
    {
        Start();
        Play();
        // The grapple lifts the rider above 5 within a second, with extra speed, and the rider
        // drops to the floor after release.
        Game.player.setJetpack("ODMG");
        host.Hold();
        host.Wait(1);
        Assert.True(Game.player.VPOS > 5);
        Assert.True(Game.ExtraGameSpeed > 0.3f);
        host.Release();
        host.Wait(3);
        Assert.True(Game.player.IS_ON_FLOOR);
    }

    [Theory]
    [InlineData("Rocket", "RocketJetpack")]
    [InlineData("Laser", "LaserJetpack")]
    [InlineData("Minigun", "Minigun")]
    public void AnOwnedJetpackIsWornAndFlies(string item, string jetpack)
    {
        // The owned item is equipped from the save. Its node type name differs from the item name
        // for Rocket and Laser.
        Start($"{{\"{item}\":\"0\",\"equipped_jetpack\":\"{item}\"}}");
        Play();
        Assert.Equal(jetpack, Jetpack);
        host.Hold();
        host.Wait(3);
        Assert.True(Game.player.IS_ON_CIELING);
    }

    [Fact]
    public void MinigunBulletsFallAndFreeThemselves()
    {
        Start("{\"Minigun\":\"0\",\"equipped_jetpack\":\"Minigun\"}");
        Play();
        host.Hold();
        // About three frames of fire. Each bullet falls and frees itself within half a second.
        host.Wait(0.05f);
        host.Release();
        var bullets = Host.Nodes(host.Scene).OfType<MinigunBullet>().ToList();
        Assert.NotEmpty(bullets);
        host.Wait(0.5f);
        Assert.All(bullets, b => Assert.False(Godot.Object.IsInstanceValid(b)));
    }

    [Fact]
    public void PauseStopsTheWorldAndExitToMenuSavesTheRun()
    {
        // Worked: 5 saved coins plus 2 picked up saves 7, and the run's meters replace the saved
        // best of 3.
        Start("{\"coins\":\"5\",\"max_meters_travelled\":\"3\"}");
        Play();
        WaitFor(() => First<Coin>() != null, 3);
        host.Touch("Coin");
        host.Touch("Coin");
        host.Tap(PauseButton);
        // While paused, the meters stay put for a second, and a second tap resumes the run.
        float meters = BackdropSpawner.Meters;
        host.Wait(1);
        Assert.Equal(meters, BackdropSpawner.Meters);
        Assert.True(Node<Control>("PlayerHolder/UI/PauseMenu").Visible);

        host.Tap(PauseButton);
        host.Wait(1);
        Assert.True(BackdropSpawner.Meters > meters);

        host.Tap("PlayerHolder/UI/PauseMenu/Settings/ExitToMenu");
        host.Confirm();
        // Read before the reload frame, which resets the meters to 0 and returns to the paused
        // title state.
        meters = BackdropSpawner.Meters;
        host.Frame();
        Assert.Equal(0, BackdropSpawner.Meters);
        Assert.True(Game.PAUSED);
        Assert.False(Node<Control>("PlayerHolder/UI").Visible);
        Assert.Equal("7", Global.SaveFile.DATA["coins"]);
        Assert.Equal(((int)meters).ToString(), Saved()["max_meters_travelled"]);
    }
}
