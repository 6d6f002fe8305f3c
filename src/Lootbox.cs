using Godot;

public class Lootbox : Collectible
{
	private enum Loot { RocketJumper = 0, Hoverer = 1, ODMG = 2, Shield = 3, Boost = 4 }
	private int randRewardIdx;
	private static int prevReward = -1;
	
	private AnimationPlayer animPlayer;
	
	private ShaderMaterial boxSM, trailSM;

	private MeshInstance trail;

	private AudioStreamPlayer SFX;

	const float amp = 6.5f, freq = 0.1f, center = 8.5f;
	float X, x_offset = 9.9f; //get it? X, y offset? LMFAO
	public override void _Ready() {
		// No crate appears while a shield is active or a non-default jetpack is equipped; it frees
		// itself before any setup.
		if(Game.player.ShieldIsActive || !Game.player.JetpackIsDefault) { QueueFree(); return; }

		base._Ready();

		animPlayer = GetNode<AnimationPlayer>("AnimationPlayer");
		SFX = animPlayer.GetNode<AudioStreamPlayer>("sfx");
		boxSM = GetNode<MeshInstance>("meshes/box").GetSurfaceMaterial(0) as ShaderMaterial;
		trail = GetNode<MeshInstance>("meshes/trail");
		// The trail is made top-level so it is positioned in world space and does not follow the
		// box's sine bob.
		trail.SetAsToplevel(true);
		trailSM = trail.GetSurfaceMaterial(0) as ShaderMaterial;

		//random look setup
		Translation = new Vector3(40, 1+12*GD.Randf(), 0); //randomized y spawn position, but looking nice and shit
		// The first crate picks a random reward in 0..3; later crates cycle through them, so Boost
		// (4) is never chosen.
		if(prevReward == -1) prevReward = Global.TrueRand(0, 4);
		else prevReward = (prevReward + 1) % 4;
		randRewardIdx = prevReward;
	}

	protected override void onPlayerHit() { 
		switch((Loot)randRewardIdx) {
			case Loot.RocketJumper: //RocketJumper
				Game.player.setJetpack("RocketJumper", false);
			break;
			
			case Loot.ODMG: //ODMG
				Game.player.setJetpack("ODMG", false);
			break;

			case Loot.Hoverer: //Hoveracer
				Game.player.setJetpack("Hoverer", false);
			break;

			// The Shield case only makes the node visible; any shield effect comes from elsewhere.
			case Loot.Shield: //shield; doesn't matter what we do here
				Game.player.GetNode<Spatial>("Shield").Visible = true;
			break;
		}

		GD.Print((Loot)randRewardIdx);

		Game.pauseFor(0.15f);
		Game.player.addShockwave();
		// Collecting a crate clears the coins and crates on screen.
		Game.killAll(coins: true, crates: true);

		QueueFree();
	}

	public override void tick(float delta) { //update, unhandled because it overrides it
		animPlayer.Advance(delta);

		// Volume scales with distance from x = -10 over 80 units (15 dB there, falling toward
		// -80), capped at 5 dB on the next line.
		SFX.VolumeDb = Mathf.Lerp(15, -80, Mathf.Abs((Translation.x-(-10))/80.0f)); //fake dopplereffect
		SFX.VolumeDb = Mathf.Min(SFX.VolumeDb, 5);
		
		//do the X motion
		if(Game.player != null) X -= BackdropSpawner.Velocity;
		else X -= delta*9;
		//Y follows a sine wave along X
		Translation = new Vector3(Translation.x-BackdropSpawner.Velocity+delta*7*Game.getGameSpeed(), center+Mathf.Sin(-X*freq)*amp, 0);
		//the trail moves
		trail.Translation = new Vector3(Translation.x-10, 8.15f, -3);
		
		//and just set shader parameters to sync up
		boxSM.SetShaderParam("X", X+x_offset);

		trail.Visible = true;
		trailSM.SetShaderParam("X", X+x_offset);
		trailSM.SetShaderParam("amp", amp);
		trailSM.SetShaderParam("freq", freq);

		if(Translation.x < -40) QueueFree();
	}
}
