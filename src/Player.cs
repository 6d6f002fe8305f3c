/*
 * Drives the player character. Each tick, LogicLayer lets the equipped jetpack change vertical
 * velocity and position and then integrates them. PresentationalLayer then places the shield,
 * jetpack gear, rig animation and shadow. Jetpacks and character skins are swapped at runtime by
 * replacing child nodes, and the nested preloadRigs holds the skin scenes, materials and corpse
 * meshes under one shared index. In die, a shield or a non-default jetpack absorbs a hit by
 * clearing enemies with a shockwave; otherwise a DeadBody is spawned with the cause of death and
 * the player is freed.
 */
using System;
using Godot;
using static Godot.Mathf;


public class Player : Spatial
{
    [Export]
    string EXPORT_player_skin = "Default";

    [Export]
    string EXPORT_choice_jetpack = "Default";

    public Area HITBOX{get => hitbox;}
    public bool ShieldIsActive{get => shield.Visible;}
    float vertical_position = -1f;
    public float VPOS{get => vertical_position;}
    float vertical_velocity;

    public float VVEL{get => vertical_velocity;}

    /// <summary>
    /// Both bounds match the clamp in LogicLayer, so the player is on the ceiling at 14 and on the
    /// floor at -1.
    /// </summary>
    public bool IS_ON_CIELING{get => playerRig.Translation.y >= 14;}
    public bool IS_ON_FLOOR{get => playerRig.Translation.y <= -1;}
    Area hitbox;
    Spatial shadow;

    Spatial shield;
    Spatial playerRig;

    string gameSessionDefaultJetpack = "";
    /// <summary>
    /// Any equipped jetpack other than the recorded session default counts as an extra life in die.
    /// </summary>
    public bool JetpackIsDefault{get => gameSessionDefaultJetpack.Equals(currentlyEquippedJetpack);}
    
    public void setJetpack(string choice, bool setDefault = false){
        Node j;
        switch(choice){

            case "Default":
                j = GD.Load<PackedScene>("res://scenes/Player/Jetpack/GenericJetpack/GenericJetpack.tscn").Instance();
            break;
            case "Rocket":
                j = GD.Load<PackedScene>("res://scenes/Player/Jetpack/RocketJetpack/RocketJetpack.tscn").Instance();
            break;
            case "Laser":
                j = GD.Load<PackedScene>("res://scenes/Player/Jetpack/LaserJetpack/LaserJetpack.tscn").Instance();
            break;
            case "Minigun":
                j = GD.Load<PackedScene>("res://scenes/Player/Jetpack/MinigunJetpack/Minigun.tscn").Instance();
            break;
            case "ODMG":
                j = GD.Load<PackedScene>("res://scenes/Player/Jetpack/ODMG/ODMG.tscn").Instance();
            break;
            case "RocketJumper":
                j = GD.Load<PackedScene>("res://scenes/Player/Jetpack/Soldier/SoldierKit.tscn").Instance();
            break;
            case "Hoverer":
                j = GD.Load<PackedScene>("res://scenes/Player/Jetpack/HoverVehicle/HoverVehicle.tscn").Instance();
            break;
            // An unknown choice reports a fatal error and returns before anything is changed.
            default:
                GD.Print("Error:"+EXPORT_choice_jetpack);
                Global.FatalError("Player.cs > _Ready()\nJetpack" + EXPORT_choice_jetpack + " does not have existing assets");
            return;

        }
        // The default is recorded while BackdropSpawner.Meters is below 1, or when setDefault is
        // passed. The non-short-circuit | on bools still works as a logical or.
        if(BackdropSpawner.Meters < 1 | setDefault){
            gameSessionDefaultJetpack = choice;
        }
        currentlyEquippedJetpack = choice;
        bool swappingFromHover = false;

        // Old jetpacks are renamed before their deferred free so the new child can take the name
        // Jetpack. The last one found decides the new jetpack's visibility.
        foreach(var x in GetChildren()){
            if( x is Jetpack ){
                ((Node)x).Name = "DeleteThisShit";
                ((Node)x).QueueFree();
                swappingFromHover = ((Spatial)x).Visible;
            }
        }

        j.Name = "Jetpack";
        AddChild(j);
        jetpack = (Jetpack)j;
        jetpack.Init(GetNode<Spatial>("Player_Rig"));
        // Calling _ExitTree directly runs the new jetpack's exit code; in ODMG and SoldierKit that
        // resets Game.ExtraGameSpeed to 0.
        jetpack._ExitTree();
        jetpack.StickApparel();

        // On the first call from _Ready there is no old jetpack, so the new one starts hidden.
        jetpack.Visible = swappingFromHover;
    }
    Jetpack jetpack;
    public string JETPACK{get => EXPORT_choice_jetpack;}
    string currentlyEquippedJetpack;


    /// <summary>
    /// The jetpack must already exist, because the new rig is handed to jetpack.Init at the end.
    /// </summary>
    public void setCharacterSkin(string choice){
        EXPORT_player_skin = choice;
        var r = preloadRigs.getCharSkin(EXPORT_player_skin);
        // The existing hitbox node is moved onto the new rig, so HITBOX keeps pointing at the same
        // Area.
        playerRig.RemoveChild(hitbox);
        r.AddChild(hitbox);
		// QueueFree is deferred, so the old rig is renamed to let the new rig take the name
		// Player_Rig without a clash.
		playerRig.QueueFree();
		playerRig.Name = "deleteThisShit";
        playerRig = r;
        r.Name = "Player_Rig";
		AddChild(playerRig);
        // A y of -1 matches the starting vertical_position, which is the floor.
        playerRig.Translation = Vector3.Down;
        playerRig.Scale = Vector3.One * 0.55f;
		hitbox = playerRig.GetNode<Area>("hitbox");
		jetpack.Init(playerRig);
    }

    public override void _Ready()
    {
        // The jetpack is set before setCharacterSkin, which re-inits it on the replacement rig.
        setJetpack(EXPORT_choice_jetpack);

        shield = GetNode<Spatial>("Shield");
        shield.SetAsToplevel(true);
        shadow = GetNode<Spatial>("shadow");
        playerRig = GetNode<Spatial>("Player_Rig");
        hitbox = GetNode<Area>("Player_Rig/hitbox");

        setCharacterSkin(EXPORT_player_skin);


    }
    public void tick(float delta)
    {
        LogicLayer(delta);
        PresentationalLayer(delta);


    }
    private void LogicLayer(float delta)
    {

        jetpack.LogicLayer(delta, ref vertical_velocity , ref vertical_position);

        // Velocity is added once per tick, not scaled by delta: 13.5 plus 0.6 gives 14.1, which
        // clamps to 14.
        vertical_position = Clamp(vertical_position + vertical_velocity, -1, 14);

        playerRig.Translation = new Vector3(0, vertical_position, 0);
        if (Input.IsActionJustPressed("enter"))
        {
            setJetpack("Hoverer");
        }

    }



    /// <summary>
    /// Holds parallel arrays indexed by choiceIdx. The mapping in setIndex must match the array
    /// order, with Default at index 0, and unknown names throw. The arrays load when the class is
    /// first used.
    /// </summary>
    static class preloadRigs
    {
        public static int IDX{get=>choiceIdx;}
        static int choiceIdx = 0;

        static void setIndex(string choice){
            switch(choice){
                case "Default":
                choiceIdx = 0;
                break;
                case "Doge":
                choiceIdx = 1;
                break;
                case "Cactus":
                choiceIdx = 2;
                break;
                case "Fungus":
                choiceIdx = 3;
                break;
                case "BigChungus":
                choiceIdx = 4;
                break;
                default:
                throw new Exception(choice + " does not exist");
            }
        }

        static PackedScene[] playerSkins = {
            GD.Load<PackedScene>("res://scenes/Player/PlayerRigs/Red/Red.tscn"),
            GD.Load<PackedScene>("res://scenes/Player/PlayerRigs/Doge/ShibaInu.tscn"),
            GD.Load<PackedScene>("res://scenes/Player/PlayerRigs/Cactus/Cactus.tscn"),
            GD.Load<PackedScene>("res://scenes/Player/PlayerRigs/Fungus/Fungus.tscn"),
            GD.Load<PackedScene>("res://scenes/Player/PlayerRigs/BigChungus/bigChungus.tscn"),
            
        };
        static SpatialMaterial[] Mat = {
            ResourceLoader.Load<SpatialMaterial>("res://scenes/Player/PlayerRigs/Red/Red.tres"),
            ResourceLoader.Load<SpatialMaterial>("res://scenes/Player/PlayerRigs/Doge/ShibaInu.tres"),
            ResourceLoader.Load<SpatialMaterial>("res://scenes/Player/PlayerRigs/Cactus/CactusMat.tres"),
            ResourceLoader.Load<SpatialMaterial>("res://scenes/Player/PlayerRigs/Fungus/fungusMat.tres"),
            ResourceLoader.Load<SpatialMaterial>("res://scenes/Player/PlayerRigs/BigChungus/bigChungusMat.tres"),
        };
        static Mesh[] deadMesh = {
            ResourceLoader.Load<Mesh>("res://scenes/Player/PlayerRigs/Red/deadRed.obj"),
            ResourceLoader.Load<Mesh>("res://scenes/Player/PlayerRigs/Doge/deadDoge.obj"),
            ResourceLoader.Load<Mesh>("res://scenes/Player/PlayerRigs/Cactus/deadCactus.obj"),
            ResourceLoader.Load<Mesh>("res://scenes/Player/PlayerRigs/Fungus/deadFungus.obj"),
            ResourceLoader.Load<Mesh>("res://scenes/Player/PlayerRigs/BigChungus/deadChungus.obj"),
        };

        static PackedScene deadBody = GD.Load<PackedScene>("res://scenes/Player/PlayerRigs/Carcass/DeadBody.tscn");

        public static Spatial getCharSkin (string choice){
            setIndex(choice);
            return playerSkins[choiceIdx].Instance<Spatial>();
        }
        /// <summary>
        /// With no choice, the index from the last getCharSkin call is reused, so the corpse
        /// matches the current skin.
        /// </summary>
        public static DeadBody getCarcass(string choice = ""){
            if(choice.Length > 0){
                setIndex(choice);
            }
            var db = deadBody.Instance<DeadBody>();
            db.GetNode<MeshInstance>("ColShape/Corpse").Mesh = deadMesh[choiceIdx];
            db.GetNode<MeshInstance>("ColShape/Corpse").SetSurfaceMaterial(0,Mat[choiceIdx]);
            return db;
        }

    }

    private void PresentationalLayer(float delta)
    {
        shield.Translation = playerRig.GlobalTransform.origin;
        shield.Rotation = playerRig.Rotation;

        jetpack.StickApparel();
        jetpack.PresentationalLayer();


        // The rig's animation is advanced manually by delta each tick.
        playerRig.GetNode<AnimationPlayer>("AnimationPlayer").Advance(delta);


        // The shadow shrinks with height: at -1 the scale is 1.0, and at 14 it is 0.3.
        shadow.Scale = Vector3.One * (0.3f + (0.7f - (0.7f * (((vertical_position + 1f)/15)))));
    }
    public void die(Spawnee killer)
    {   
        void shockwaveDestroy(){
            Game.killAll(true,true,true,true,true,true);
            addShockwave();
            Game.pauseFor(0.2f);
        }
        // The shield is checked first, then a non-default jetpack. Each absorbs the hit and clears
        // the screen, and only when neither applies does the player die.
        if (ShieldIsActive)
        {
            shield.Visible = false;
            shockwaveDestroy();
            return;
        }
        if(!JetpackIsDefault){
            setJetpack(gameSessionDefaultJetpack);
            shockwaveDestroy();
            return;
        }

        // A killer of any type other than these three leaves the cause empty.
        string cause = "";
        if (killer is Rocket){
            cause = "Rocket";
        }else if (killer is EnemyDrone){
            cause = "Laser";
        }else if (killer is ElectroOrb){
            cause = "Electrocute";
        }
        DeadBody deadCarcass = preloadRigs.getCarcass();
        Game.player_carcass = deadCarcass;
        
        // The corpse is placed at the rig's world position and added to the parent, since this
        // node is freed below.
        deadCarcass.Translation = playerRig.GlobalTransform.origin;

        GetParent().AddChild(deadCarcass);
        deadCarcass.Play(cause);

        // Game.player is null from here on, which playStep in PlayerAnimationPlayer checks for.
        Game.player = null;
        QueueFree();
    }
    
    public void addShockwave()
    {
        var s =  GetNode<Spatial>("ShockwaveEffect");
        // Made top-level so the effect stays at the world position where it was triggered.
        s.SetAsToplevel(true);
        s.Translation = playerRig.GlobalTransform.origin;
        s.GetNode<AnimationPlayer>("AnimationPlayer").Play("Default");

    }
}
