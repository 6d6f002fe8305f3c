/*
 * Runs the death screen: it shows the run's coins and distance, offers ad-rewarded revive and
 * double-coin buttons, and after a short delay plays its drop animation and pauses the game. The
 * static pressedAdButton, cleared by reset from Game._Ready, allows one ad per run, so once either
 * button is pressed, later instances start with both buttons disabled. Pressing a button connects
 * the admob node's signals to the reward handlers. A revive reward frees the carcass, and when it
 * leaves the tree revivePlayer spawns a fresh player and undoes the death state.
 */
using System;
using Godot;

public class EndScreen : Control
{
    /// <summary>
    /// Static, so it is shared by every EndScreen instance until reset clears it.
    /// </summary>
    static bool pressedAdButton =false;
    admob Admob_rewardAd;
    /// <summary>
    /// Guards playDropAnim so the animation and pause happen once per instance.
    /// </summary>
    bool played = false;
    public static void reset(){
        pressedAdButton = false;
    }

    public override void _Ready(){
        Admob_rewardAd = GetNode<admob>("admob");
        
        // Buttons start enabled only when no ad was pressed this run and the GodotAdMob singleton
        // exists; a later load failure disables them through failedToLoadAd.
        if(!pressedAdButton && Engine.HasSingleton("GodotAdMob")){
            Admob_rewardAd.load_rewarded_video();
            enableButtons();
            Admob_rewardAd.Connect("rewarded_video_failed_to_load",this,"failedToLoadAd");
        }else{
            disableButtons();
            // Here the error code 0 only feeds the log line.
            failedToLoadAd(0);
        }

        playerRespawnAct();
        
        // Stops the game UI's physics processing while this screen is up; revivePlayer turns it
        // back on.
        Game.player_carcass.GetParent().GetNode("UI").SetPhysicsProcess(false);
        // Centres the panel: a 1280x720 viewport and a 400x300 rect at scale 1 give (440,210).
        RectPosition = (GetViewport().Size*0.5f) - RectSize*RectScale*0.5f;
        GetNode<Godot.Label>("Panel/Metrics/Coins").Text = Convert.ToString(Coin.AccumulatedCoins);
        GetNode<Godot.Label>("Panel/Metrics/Meters").Text = Convert.ToString( (int)BackdropSpawner.Meters )+"m";

        GetNode<Godot.Button>("Panel/Buttons/Exit").Connect("pressed",this,"exitPressed");
        x2Button.Connect("pressed",this,"x2coins_Pressed");
        reviveButton.Connect("pressed",this,"revive_Pressed");
        // -100 dB effectively silences bus 1; exitPressed and adreward_revive restore it to 0 dB.
        AudioServer.SetBusVolumeDb(1,-100);
    }
    
    
    //Load Ad Callbacks

    private void failedToLoadAd(int errorcode){
        GD.Print("ERROR: admob failed to load ad. Error Code ",errorcode);
        disableButtons();
    }

    private async void playerRespawnAct(){
        await ToSignal(GetTree().CreateTimer(1.25f),"timeout");
        playDropAnim();
    }

    private void playDropAnim(){
        if (played){
            return;
        }

        played = true;
        GetNode<Godot.AnimationPlayer>("AnimationPlayer").Play("Default");
        // Game.setPause stops Game's tick and the spawner timers, not the scene tree, so this
        // animation still plays.
        Game.setPause(true);
    }



    //Buttons

    private void enableButtons(){
        x2Button.Disabled = false;
        reviveButton.Disabled = false;
        x2Button.GetNode<Godot.Label>("Label").Text = "(watch ad)";
        reviveButton.GetNode<Godot.Label>("Label").Text = "(watch ad)";
    }

    private void disableButtons(){
        x2Button.Disabled = true;
        reviveButton.Disabled = true;
        x2Button.GetNode<Godot.Label>("Label").Text = "(not available)";
        reviveButton.GetNode<Godot.Label>("Label").Text = "(not available)";
    }

    private void exitPressed(){
        AudioServer.SetBusVolumeDb(1,0);
        Game.exitToMenu();
    }

    private void revive_Pressed(){
        // Connecting rewarded_video_loaded back to this method calls it again when an ad finishes
        // loading; the IsConnected checks stop repeated presses from connecting twice, which Godot
        // reports as an error.
        if(!Admob_rewardAd.IsConnected("rewarded_video_loaded",this,"revive_Pressed"))
            Admob_rewardAd.Connect("rewarded_video_loaded",this,"revive_Pressed");
        if(!Admob_rewardAd.IsConnected("rewarded",this,"adreward_revive"))
            Admob_rewardAd.Connect("rewarded",this,"adreward_revive");
        Admob_rewardAd.show_rewarded_video();
        // Set before any reward arrives, so every later EndScreen in this run starts with ad
        // buttons off.
        pressedAdButton = true;
        disableButtons();
        reviveButton.GetNode<Godot.Label>("Label").Text = "Loading...";
    }

    private void x2coins_Pressed(){
        if(!Admob_rewardAd.IsConnected("rewarded_video_loaded",this,"x2coins_Pressed"))
            Admob_rewardAd.Connect("rewarded_video_loaded",this,"x2coins_Pressed");
        if(!Admob_rewardAd.IsConnected("rewarded",this,"adreward_x2coins"))
            Admob_rewardAd.Connect("rewarded",this,"adreward_x2coins");
        Admob_rewardAd.show_rewarded_video();
        pressedAdButton = true;
        disableButtons();
        x2Button.GetNode<Godot.Label>("Label").Text = "Loading...";
    }

    /// <summary>
    /// Looked up on every access rather than cached.
    /// </summary>
    private Godot.Button x2Button { get{ return GetNode<Godot.Button>("Panel/Buttons/x2coins"); } }

    public void adreward_x2coins(String currency,int ammount) {
        disableButtons();

        Godot.Label visualCoinCountLabel  = Game.player_carcass.GetParent().GetNode<Godot.Label>("UI/Count/CoinCount");
        // Doubles the number shown in the game UI's coin label, e.g. "37" becomes "74", and copies
        // it to this panel; this handler changes only label text.
        visualCoinCountLabel.Text = Convert.ToString( Convert.ToInt32(visualCoinCountLabel.Text)*2 );      
        GetNode<Godot.Label>("Panel/Metrics/Coins").Text = visualCoinCountLabel.Text ;
    }

    Godot.Button reviveButton { get{ return GetNode<Godot.Button>("Panel/Buttons/revive"); } }
    private void adreward_revive(String currency,int ammount){
        disableButtons();
        AudioServer.SetBusVolumeDb(1,0);
        // The carcass is freed after 0.5 s; its tree_exiting signal then runs revivePlayer while
        // its parent is still reachable.
        GetTree().CreateTimer(0.5f).Connect("timeout", Game.player_carcass, "queue_free");
        Game.player_carcass.Connect("tree_exiting",this ,"revivePlayer");
    }
    
    private void revivePlayer(){
        Player newPlayer = GD.Load<PackedScene>("res://scenes/Player/player.tscn").Instance<Player>();
        Game.player_carcass.GetParent().AddChild(newPlayer);

        // From here on other scripts see the new player through Game.player.
        Game.player_carcass = null;
        Game.player = newPlayer;
        Game.player.Translation = new Vector3(-10,1,-1);

        //I guess it needed this...
        Game.player.setJetpack(Convert.ToString(Global.SaveFile.DATA[Global.SaveFile.DefaultKeys.equippedJetpack]), true);
        Game.player.setCharacterSkin(Convert.ToString(Global.SaveFile.DATA[Global.SaveFile.DefaultKeys.equippedCostume]));

        // Inits
        Jetpack newJetpack = newPlayer.GetNode<Jetpack>("Jetpack");
        newJetpack.Visible = true;
        newJetpack.StickApparel();
        newJetpack.PresentationalLayer();

        //Revealing the game back up
        Game.player.GetParent().GetNode<Godot.Control>("UI").Visible = true;
        Game.player.Visible = true;
        Game.player.GetNode<Godot.Spatial>("Player_Rig").Visible = true;
        Game.player.addShockwave();
        // Holds Game's tick for half a second before play resumes.
        Game.pauseFor(0.5f);
        // By killAll's parameter order this clears electro, drone and rocket hazards and keeps
        // coins, crates and npcs.
        Game.killAll(false,false,false,true,true,true);
        Game.player.GetParent().GetNode("UI").SetPhysicsProcess(true);
        Game.player.GetParent().GetNode<Godot.TextureButton>("UI/PauseButton").Visible = true;
        BackdropSpawner.onRevive(this);       

        // Plays "Reverse" to take this screen back off.
        GetNode<Godot.AnimationPlayer>("AnimationPlayer").Play("Reverse");
    }

}
