using Godot;
using System;

//a modified version of the parent Composite Drops, that spawns coins as one batch
public class BatchDrop : Droppable
{
	/// <summary>
	/// Range 0..12 keeps the spawn Y at 1+Randf()*(15.5-height) at or above 1; height 12 gives Y
	/// between 1 and 4.5.
	/// </summary>
	[Export(PropertyHint.Range, "0,12")]
	private float height; //randomizes vertical position randomized where hint is the highest Y position for the lowest coins
	[Export(PropertyHint.Range, "0,40")]
	private float extraLength; //extra added to the -40 linear deleting distance at local position [-35, 0, 0]. This prevents weird popping of coins in connected batches


	public override void _Ready() {
		Translation = new Vector3(35, 1+GD.Randf()*(15.5f-height), 0);
	}

	public override void tick(float delta) {
		Translation = new Vector3(Translation.x-BackdropSpawner.Velocity, Translation.y, Translation.z);
		// extraLength pushes the despawn point further left than -35, so the trailing part of a
		// long batch has left the screen before the whole batch is freed.
		if(Translation.x+extraLength < -35) QueueFree();
	}
}
