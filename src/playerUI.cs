using Godot;
using System;

/// <summary>
/// Overlay for the running game: refreshes distance and coins, toggles pause, and writes coins and
/// best distance to the save file when it leaves the tree.
/// </summary>
public class playerUI : Control
{
	BaseButton PauseBtn => GetNode<BaseButton>("PauseButton");
	Control PauseMenu   => GetNode<Control>("PauseMenu");
	Button ExitToMenuBtn  => GetNode<Button>("PauseMenu/Settings/ExitToMenu");

	private Label coinsLabel;
	private Label meterLabel;

	public override void _Ready()
	{
		coinsLabel = GetNode<Label>("Count/CoinCount");
		meterLabel = GetNode<Label>("Count/MeterCount");

		PauseBtn.Connect("toggled", this, "onPausePressed");

		// The pause menu reuses a settings panel; its back button is hidden because the pause
		// toggle is the way out.
		PauseMenu.GetChild(0).GetNode<Control>("BackBtn").Visible = false;
		PauseMenu.Visible = false;

		// Pins the pause button 150 pixels in from the right edge, so an 800 wide viewport puts it
		// at x 650.
		PauseBtn.RectPosition = new Vector2(GetViewport().Size.x - 150, 10);
		ExitToMenuBtn.Connect("pressed", this, "onExitToMenuPressed");
	}
	private void reloadGame(){
    // Restores bus 1 first, since exiting from the pause menu would otherwise leave it at -100 dB.
    AudioServer.SetBusVolumeDb(1, 0);//audio bus id 1
		Game.exitToMenu();
	}

	private void onExitToMenuPressed(){
		Global.confirmPopup("Are you sure you want to exit game?",GetViewport().Size * 0.4f,this,"reloadGame");
	}

	private void onPausePressed(bool press){
		// With no player there is nothing to pause, so the toggle is pushed back up and ignored.
		if(Game.player == null){
			PauseBtn.Pressed = false;
			return;
		}
		PauseMenu.Visible = press;
		Game.setPause(press);//for game
		// Bus 1 drops to -100 dB while paused, which mutes it in practice, and returns to 0 dB on
		// resume.
		AudioServer.SetBusVolumeDb(1, press? -100 : 0);//audio bus id 1
	}

	public override void _PhysicsProcess(float delta)
	{
		// Labels refresh every fourth physics frame only.
		if(Game.getFrame()%4==0){
			meterLabel.Text = Convert.ToString((int)BackdropSpawner.Meters) + "m";
			coinsLabel.Text = Convert.ToString(Coin.AccumulatedCoins);
			PauseBtn.Visible = Game.player != null;
		}
	}

	/// <summary>
	/// Saved values are parsed back out of the label text, so the labels must keep their current
	/// format: a bare integer for coins and a number followed by "m" for distance.
	/// </summary>
	public override void _ExitTree()
	{

		// The labels may be up to three frames old, so they are brought up to date first; while the
		// end screen has stopped this overlay, they hold its doubled coins and are kept.
		if(IsPhysicsProcessing()){
			meterLabel.Text = Convert.ToString((int)BackdropSpawner.Meters) + "m";
			coinsLabel.Text = Convert.ToString(Coin.AccumulatedCoins);
		}
		//save coins to save file
		if(Global.SaveFile.DATA.Contains(Global.SaveFile.DefaultKeys.coins)){
			// Coins add to the stored total, while distance below keeps only the larger of stored
			// and new.
			Global.SaveFile.DATA[Global.SaveFile.DefaultKeys.coins] = Convert.ToString(Convert.ToInt32(Global.SaveFile.DATA[Global.SaveFile.DefaultKeys.coins]) + Convert.ToInt32(coinsLabel.Text));
		}else {
			Global.SaveFile.DATA.Add(Global.SaveFile.DefaultKeys.coins,coinsLabel.Text);
		}
		//save meters to save file
		if(!Global.SaveFile.DATA.Contains(Global.SaveFile.DefaultKeys.max_meters_travelled)){
			Global.SaveFile.DATA.Add(Global.SaveFile.DefaultKeys.max_meters_travelled,meterLabel.Text.Replace("m",""));
		}else { //if Contains meter already
			var meter_data = Convert.ToInt32(Global.SaveFile.DATA[Global.SaveFile.DefaultKeys.max_meters_travelled]);
			var meter_new = Convert.ToInt32(meterLabel.Text.Replace("m",""));
			Global.SaveFile.DATA[Global.SaveFile.DefaultKeys.max_meters_travelled] = Convert.ToString(Math.Max(meter_data,meter_new));
		}
		Global.SaveFile.Save();
	}
}
