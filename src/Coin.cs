/*
 * Counts collected coins in static state shared by every coin and raises the pickup pitch for
 * coins taken close together; resetCoins clears that state for a new run.
 */
using System;
using Godot;

public class Coin : Collectible
{
	private static int _AccumulatedCoins = 0;
	public static int AccumulatedCoins { get { return _AccumulatedCoins; } }
	private static float pitchScale = 1;
	private static float lastMeterCollected = 0;

	public static void resetCoins() {
		_AccumulatedCoins = 0;
		pitchScale = 1;
		lastMeterCollected = 0;
	}

	public override void _Ready() {
		base._Ready();

		GetNode<Area>("hitbox").Connect("body_entered", this, nameof(hitbox_BodyEntered));
	}

	private void hitbox_BodyEntered(Godot.Node body) {
		if(Game.player_carcass != null && body.Equals(Game.player_carcass)) onPlayerHit();
	}

	protected override void onPlayerHit() {
		
		_AccumulatedCoins ++;

		if(BackdropSpawner.Meters-lastMeterCollected > 10) pitchScale = 1;

		GetNode<AudioStreamPlayer>("sfxPickup").PitchScale = pitchScale;
		GetNode<AnimationPlayer>("AnimationPlayer").Play("default");

		lastMeterCollected = BackdropSpawner.Meters;
		// Pitch rises 0.012 per coin up to 1.6, so a chain hits the cap after 50 coins; a gap of
		// more than 10 meters sends it back to 1 on the next pickup.
		pitchScale = Mathf.Min(pitchScale+0.012f, 1.6f);
	}
}
