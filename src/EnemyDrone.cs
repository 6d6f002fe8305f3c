/*
 * Laser drone whose height comes from the shared static YPOS array by its index among siblings;
 * the logic layer is empty and all work runs in a presentation helper that advances the animation,
 * poses skeleton bones and resizes the laser.
 */
using Godot;

public class EnemyDrone : Spawnee
{
	//the position of the drones is determined by the first spawned one
	//which sets this array and modifies it, every Droneless second
	public static float[] YPOS;

	private class DronePresentationLayer {
		private Skeleton skel;
		private MeshInstance laserW;
		private AnimationPlayer animationPlayer;

		private EnemyDrone parent;

		float pauseAPseconds;

		Vector3 v101 = Vector3.Right + Vector3.Back;

		//sets up the specifics for the presentational layer
		public DronePresentationLayer(Skeleton s, MeshInstance lw, AnimationPlayer ap, EnemyDrone p) {
			skel = s;
			laserW = lw;
			animationPlayer = ap;
			parent = p;

			animationPlayer.Play("Main");
		}

		//ticks the presentational aspects, using the provided additional droneRotation
		public void Process(float delta, Vector2 droneRotation) {
			// While pauseAPseconds is positive the animation stays frozen; the counter never drops
			// below 0.
			pauseAPseconds = Mathf.Max(pauseAPseconds-delta, 0);
			if(pauseAPseconds <= 0) animationPlayer.Advance(delta);

			// Bones 2 to 5 get the same angle about four different axes, while bone 1 adds
			// droneRotation.y onto its current pose each frame.
			skel.SetBoneCustomPose(2, Transform.Identity.Rotated(Vector3.Back, droneRotation.x));
			skel.SetBoneCustomPose(3, Transform.Identity.Rotated(Vector3.Forward, droneRotation.x));
			skel.SetBoneCustomPose(4, Transform.Identity.Rotated(Vector3.Left, droneRotation.x));
			skel.SetBoneCustomPose(5, Transform.Identity.Rotated(Vector3.Right, droneRotation.x));
			skel.SetBoneCustomPose(1, skel.GetBoneCustomPose(1).Rotated(Vector3.Down, droneRotation.y));

			// Past 2 seconds the laser is active: between 2 and 3 its height flickers through 1,
			// 1.1 and 1.2 by frame number, and after 3 its y scale shrinks by 0.7 each frame.
			if(animationPlayer.CurrentAnimationPosition > 2) {
				bool shootingPhase = animationPlayer.CurrentAnimationPosition < 3; 

				laserW.Scale = shootingPhase? (v101 + Vector3.Up*(1+Game.getFrame()%3*0.1f)) : laserW.Scale*(v101 + Vector3.Up*0.7f);
			}
		}

		public void pauseAPfor(float delay) { pauseAPseconds = delay; }
	}

	private Vector2 DroneRotation = new Vector2(0, 0);

	private float buildup_delay, shooting_delay;

	private DronePresentationLayer pL;


	public override void _Ready() {
		hitbox = GetNode<Area>("Armature/hitbox");

		Ready();

		pL = new DronePresentationLayer(GetNode<Skeleton>("Armature/Skeleton"), GetNode<MeshInstance>("Laser/LaserW"), 
		GetNode<AnimationPlayer>("AnimationPlayer"), this);

		buildup_delay = GD.Randf();
		shooting_delay = GD.Randf()*2;

		// GetIndex is the drone's position among its parent's children, so YPOS needs an entry for
		// each index; a height below 0.5 frees the drone at once.
		Translation = new Vector3(-22, YPOS[GetIndex()], 0);


		if(Translation.y < 0.5f) QueueFree();
	}

	public void buildUpDelay() { pL.pauseAPfor(buildup_delay); }
	public void shootingProlong() { pL.pauseAPfor(shooting_delay); }

	public override void LogicLayer(float delta) { 
		//done in presentational layer, for now
	}

	public override void PresentationalLayer(float delta) { 
		pL.Process(delta, DroneRotation);
	}

	protected override void onPlayerHit() {
		Game.player.die(this);
	}
}
