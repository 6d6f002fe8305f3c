/*
 * Scrolls a node left by the backdrop velocity each tick and frees it once x drops below -40.
 */
using Godot;

public abstract class Droppable : Spatial
{

	public virtual void tick(float delta) {
		Translation = new Vector3(Translation.x-BackdropSpawner.Velocity, Translation.y, Translation.z);
		if(Translation.x < -40) QueueFree();
	}
}
