/*
 * Base for enemies: subclasses assign hitbox before calling Ready, which connects it and joins the
 * "Enemy" group; tick runs the presentation layer before the logic layer.
 */
using Godot;
using System;

public abstract class Spawnee : Spatial
{
	protected Area hitbox;

	public abstract void PresentationalLayer(float delta);
	public abstract void LogicLayer(float delta);

	public void Ready() {
		//normal signals and setup
		hitbox.Connect("area_entered", this, nameof(hitbox_AreaEntered));
		AddToGroup("Enemy");
	}

	public void tick(float delta) {
		PresentationalLayer(delta);
		LogicLayer(delta);
	}

	private void hitbox_AreaEntered(Area area) { if (Game.player != null) if(area.Equals(Game.player.HITBOX)) onPlayerHit(); }

	protected abstract void onPlayerHit();
}
