/*
 * A fired minigun round. On entering the tree it goes top-level and takes a random tilt, mesh
 * offset and shot pitch. tick then moves it along its negative local Y at 80–120 units per second
 * until it drops below y = -1. After that it is pinned at y 0, handed to Droppable's tick and
 * freed by a 0.1 s timer.
 */
using Godot;

public class MinigunBullet : Droppable
{

	MeshInstance mesh;
	bool isDead = false;
 
	// Called when the node enters the scene tree for the first time.
	public override void _Ready()
	{
		base._Ready();
        SetAsToplevel (true);
		RotationDegrees = new Vector3(0,0,-5+GD.Randf()*-15);
		mesh = GetNode<MeshInstance>("MeshInstance");
		mesh.Translation = new Vector3(0,0,8f*GD.Randf());
		var shotSFX = GetNode<AudioStreamPlayer>("shotsfx");
		shotSFX.PitchScale = 1.3f+GD.Randf()*0.2f;
		shotSFX.Play();
	}

	public void queuefree () {
		QueueFree();
	}

	public override void _PhysicsProcess(float delta)
	{
		tick(delta);
	}

	public override void tick(float delta)
	{
		if (!isDead) {
			Translation-=base.GlobalTransform.basis.y *(80+GD.Randf()*40)*delta;
			mesh.Scale = new Vector3(
				mesh.Scale.x,
				mesh.Scale.y,
				Mathf.Lerp(mesh.Scale.z, 1.25f,0.25f)
			);

			if (Translation.y < -1) {
				isDead = true;
				// isDead makes this branch run once, so only one timer is created. queuefree is
				// public so the timer signal can call it by name.
				GetTree().CreateTimer (0.1f).Connect("timeout",this,"queuefree");
				Translation = new Vector3(Translation.x, -0f, Translation.z);
			}
		} else {
			base.tick(delta);
			mesh.Scale = new Vector3(1, 0.1f, 0.1f);
		}
		
	}
}
