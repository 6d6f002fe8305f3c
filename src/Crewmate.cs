/*
 * Crewmate that scrolls with the backdrop and walks, switching to a faster panic run with
 * direction set to true while rockets are spawned or a drone row sits below height 2, once it is
 * past x 19.
 */
using Godot;

public class Crewmate : Droppable
{
	private bool direction = true; //true is right

	private float speed = 0.150f;

	private enum State { NORMAL = 0, PANIC = 1 }
	private State currentState;

	private AnimationPlayer animationPlayer;

	private bool panic;


	public override void _Ready() {
		setDirection(Global.randRatio_bool(0.5f));

		base._Ready();

		Translation = new Vector3(30, 0, (GD.Randf()*3+2)*(Global.randRatio(0.5f)*2-1)+2); //mostly for collisions solving out-of-the-box, its mainly later used to make animations
		animationPlayer = GetNode<AnimationPlayer>("AnimationPlayer");
	}

	public void setDirection(bool right) {
		direction = right;
		RotationDegrees = new Vector3(0, direction? 180 : 0, 0);
		GetNode<Spatial>("shadow").Translation = new Vector3(0, 0, direction? 0.7f : -0.7f);
	}

	public override void tick(float delta) {
		animationPlayer.Advance(delta);


		panic = false;
		// Panic is recomputed from false every tick, so the panic state lasts only while a threat
		// persists; crewmates with x of 19 or more never check.
		if(Translation.x < 19) {
			if(Game.rocketSpawner.SpawnCount > 0) panic = true;
			else if(Game.droneSpawner.SpawnCount > 0) {
				for(byte i = 0; i < EnemyDrone.YPOS.Length; i++) {
					if(EnemyDrone.YPOS[i] < 2) {
						panic = true;
						break;
					}
				}
			}
		}

		// This runs before the state switch, so a state change this tick overrides it with the
		// fixed 1.5 or 1.
		animationPlayer.PlaybackSpeed = currentState == State.PANIC ? 1.5f : Game.getGameSpeed();

		base.tick(delta); //normal tick aka despawn check

		switch(currentState) {
			case State.NORMAL:
				speed = Game.getGameSpeed()*0.085f;

				if(panic) {
					setDirection(true);
					currentState = State.PANIC;
					animationPlayer.Play("PanicRun");
					animationPlayer.PlaybackSpeed = 1.5f;
				}
			break;

			case State.PANIC:
				speed = Game.getGameSpeed()*0.185f;

				if(!panic) {
					currentState = State.NORMAL;
					animationPlayer.Play("Walking");
					animationPlayer.PlaybackSpeed = 1;
				}
			break;
		}

		// With direction true the crewmate moves toward negative x by speed on top of the scroll,
		// otherwise toward positive x; at game speed 1 that is 0.085 walking and 0.185 panicking.
		Translation = new Vector3(Translation.x -(direction? speed : -speed), 0, Translation.z);
	}
}
