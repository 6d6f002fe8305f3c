/*
 * Holds the run's shared state in statics (pause flags, game speed, time and references to the
 * player, carcass, spawners and drops), which other scripts reach through Game. _Ready resets
 * per-run state, creates the three hazard spawners under world/Generator and looks up the player;
 * each physics frame, unless paused, _PhysicsProcess then ticks the player, backdrop, spawners and
 * drops. The spawner accessors rely on the array order electro, drone, rocket.
 */
using Godot;

public class Game : Godot.Node{

    static Game self;

    /// <summary>
    /// Starts true, so nothing ticks until some caller runs setPause(false).
    /// </summary>
    private static bool PAUSE = true;
    public static bool PAUSED{get{ return PAUSE;}}

    public static void setPause(bool p = false){
        PAUSE = p;

        // The spawners' SpawnTimer nodes run on their own, so they are paused alongside the flag.
        foreach(var s in spawners){
            if(s == null){ continue; }
            var e = s.GetNode<Godot.Timer>("SpawnTimer");
            if(e == null){ continue; }
            e.Paused = p;
        }
        Drops.setPause(p);
    }
    
    /// <summary>
    /// Counted in seconds, because _PhysicsProcess subtracts delta from it.
    /// </summary>
    private static float pauseSeconds = 0;
    /// <summary>
    /// Replaces rather than adds: pauseFor(0.5) during a 2 s pause shortens it to 0.5 s.
    /// </summary>
    public static void pauseFor(float seconds){ pauseSeconds = seconds; }


    public static Game SELF{ get{return self;} }
    public static Player player;
    public static DeadBody player_carcass;
    public static BackdropSpawner backdropSpawner;
    public static Spawner[] spawners;
    public static Drops drops;

    public static ElectroSpawner electroSpawner{ get{ return spawners[0] as ElectroSpawner; } }
    public static DroneSpawner droneSpawner{ get{ return spawners[1] as DroneSpawner; } }
    public static RocketSpawner rocketSpawner{ get{ return spawners[2] as RocketSpawner; } }



    private static float gameSpeed = 0; private static float _extra_gameSpeed = 0;
    /// <summary>
    /// Unless raw, the extra speed is added: base 1.2 plus extra 0.5 returns 1.7.
    /// </summary>
    public static float getGameSpeed(bool raw = false){ return gameSpeed + ( raw ? 0 : _extra_gameSpeed ); }
    /// <summary>
    /// The setter clamps to 0..2, so assigning 3 stores 2.
    /// </summary>
    public static float ExtraGameSpeed{ get{ return _extra_gameSpeed; } set{ _extra_gameSpeed = Godot.Mathf.Clamp(value, 0, 2); } } 
    public static float MAX_GAMESPEED = 3;

    private static float _time = 0;
    public static float TIME{ get{ return _time; } }

    private static int frame = 0;
    public static int getFrame(){return frame;}

    public override void _Ready()
	{
        Coin.resetCoins();
        EndScreen.reset();
        
        gameSpeed = 1.2f;
        _extra_gameSpeed = 0f; 

        // SELF, exitToMenu and quitGame read self, so they need this _Ready to have run.
        self = this;

        // Index order is fixed: the typed accessors read slots 0, 1 and 2.
        spawners = new Spawner[]{
            new ElectroSpawner(),
            new DroneSpawner(),
            new RocketSpawner(),
        };

        var gen = GetNode("world/Generator");
        electroSpawner.Name = "ElectroSpawner";
        droneSpawner.Name = "DroneSpawner";
        rocketSpawner.Name = "RocketSpawner";

        drops = GetNode<Drops>("world/Drops");

        //Game spawner classes init
        for(int i = 0; i < spawners.Length; i++){
            gen.AddChild(spawners[i]);
        }
        backdropSpawner = GetNode<BackdropSpawner>("world/BackdropSpawner");

        player = GetNode<Player>("PlayerHolder/Player");
        player_carcass = null;
        
	}

    public override void _PhysicsProcess(float delta)
    {
        //Pause
        pauseSeconds = Mathf.Max(pauseSeconds-delta,0);
        if(pauseSeconds > 0){ return; }
        if(PAUSE){ return; }

        //Time and stuff
        frame = (frame + 1) % 58;
        _time += delta; 

        if(frame % 58 == 0){
            gameSpeed = Mathf.Min( gameSpeed + 0.008f, MAX_GAMESPEED );
        }

        //Tick game world entities
        if(player != null){
            player.tick(delta);
        }

        backdropSpawner.tick(delta);
        droneSpawner.tick(delta);
        electroSpawner.tick(delta);
        rocketSpawner.tick(delta); 
        
        //Drops
        drops.tick(delta);
    }


    public static void killAll(bool coins = false, bool crates = false, bool npcs = false, bool electro = false, bool drone = false, bool rocket = false)
    {
        // Drops.killAll takes npcs, coins, crates, an order unlike this method's parameters.
        Drops.killAll(npcs, coins, crates);

        if (electro)
        {
            electroSpawner.clearChildren();
        }
        
        if (drone)
        {
            droneSpawner.clearChildren();
        }

        if (rocket)
        {
            rocketSpawner.clearChildren();
        }
    }

    public static void exitToMenu()
    {
        // Reloading reruns _Ready, which resets the per-run statics.
        self.GetTree().ReloadCurrentScene();
    }

    public static void quitGame(){
        self.GetTree().Quit();
    }
}
