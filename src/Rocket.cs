/*
 * Homing rocket that keeps x at 0 and eases its height toward the player's VPOS, clamped to 2 to
 * 15, at followSpeed units per second.
 */
using Godot;

public class Rocket : Spawnee
{


	private AnimationPlayer animationPlayer;
	private Spatial fins, rocket;
	private AudioStreamPlayer rocketSFX;

	private float followSpeed = 1;

	public override void _Ready() {
		hitbox = GetNode<Area>("RocketMesh/hitbox");
		
		Ready();
		
		fins = GetNode<Spatial>("RocketMesh/rocket/fins");
		rocket = GetNode<Spatial>("RocketMesh/rocket");
		
		animationPlayer = GetNode<AnimationPlayer>("AnimationPlayer");

		//position
		Translation = new Vector3(0, Mathf.Clamp((float)Global.TrueRand(2, 15), 2, 15), 0);
		// followSpeed lands between 0.8 and 1.3; onLaunch doubles it when the rocket spawner
		// reports fewer than one spawn.
		followSpeed = 0.8f + GD.Randf()*0.5f;
	}

	public override void PresentationalLayer(float delta) { 
		animationPlayer.Advance(delta);

		if(Game.player == null) return;

		//spin
		fins.RotationDegrees += Vector3.Back*15;
		// The tilt is a fixed one degree, its sign set by whether the rocket is above the player.
		rocket.RotationDegrees = new Vector3(Translation.y > Game.player.VPOS? 1 : -1, 0, 0);
	}

	public override void LogicLayer(float delta) {
		if(Game.player == null) return;

		//position
		Translation = new Vector3(0, Mathf.MoveToward(Translation.y, Mathf.Clamp(Game.player.VPOS, 2, 15), delta*followSpeed), 0);
	}

	protected override void onPlayerHit() {
		Game.player.die(this);
		QueueFree();
	}

	private void onLaunch() {
		animationPlayer.PlaybackSpeed = Game.getGameSpeed();

		if(Game.rocketSpawner.SpawnCount < 1) followSpeed*=2;
	}
}
