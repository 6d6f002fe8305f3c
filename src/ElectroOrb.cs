/*
 * Hazard of two end nodes joined by an electric plane: _Ready picks a random tilt, length and
 * height, then clampPosition shifts the whole orb so both ends stay within y 2 to 9; it scrolls
 * left and frees once the far end passes x -35.
 */
using Godot;

public class ElectroOrb : Spawnee
{

	private Spatial node1, node2, plane; //node1 and node2 make up the two nodes of the orbiting electricity nodes
	private AnimationPlayer AP;

	/// <summary>
	/// Ends are checked in world space and only the first matching correction per bound applies,
	/// e.g. node2 at y 1.5 raises the orb by 0.5.
	/// </summary>
	public void clampPosition() {
		if(node2.GlobalTransform.origin.y < 2) Translation += Vector3.Up*(2-node2.GlobalTransform.origin.y);
		else if(node1.GlobalTransform.origin.y < 2) Translation += Vector3.Up*(2-node1.GlobalTransform.origin.y);

		if(node1.GlobalTransform.origin.y > 9) Translation -= Vector3.Up*(node1.GlobalTransform.origin.y-9);
		else if(node2.GlobalTransform.origin.y > 9) Translation -= Vector3.Up*(node2.GlobalTransform.origin.y-9);
	}

	//super fancy randomized position & angle
	public override void _Ready() {
		float angle = -Global.TrueRand(0, 3)*45;

		float length = 3 + GD.Randf()*4;

		float yPos = GD.Randf()*16;

		hitbox = GetNode<Area>("Node1/Efx/hitbox");

		Ready();

		node1 = GetNode<Spatial>("Node1");
		node2 = GetNode<Spatial>("Node1/Node2");
		plane = GetNode<Spatial>("Node1/Efx");

		AP = GetNode<AnimationPlayer>("AnimationPlayer");

		node1.RotationDegrees = new Vector3(angle, 90, 0);
		node2.Translation = new Vector3(0, 0, length);
		
		// The plane sits halfway between the ends, and its z scale equals that half-length.
		plane.Translation = new Vector3(0, 0, node2.Translation.z*0.5f);
		plane.Scale = new Vector3(1, 0.7f, plane.Translation.z);

		Translation = new Vector3(35, yPos, 2);

		clampPosition();
	}

	public override void LogicLayer(float delta) {
		Translation = new Vector3(Translation.x - BackdropSpawner.Velocity, Translation.y, Translation.z);

		if(node2.GlobalTransform.origin.x < -35) QueueFree();
	}

	public override void PresentationalLayer(float delta) {
		AP.Advance(delta);
	}

	protected override void onPlayerHit() {
		Game.player.die(this);
	}

}
