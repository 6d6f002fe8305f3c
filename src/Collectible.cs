/*
 * Base for pickups that call onPlayerHit when the player's hitbox area enters the node's "hitbox"
 * child; subclasses decide the reward.
 */
using System;
using Godot;

public abstract class Collectible : Droppable
{

	private Area hitbox;

	public override void _Ready() {
		base._Ready();
		
		hitbox = GetNode<Area>("hitbox");
		
		hitbox.Connect("area_entered", this, nameof(hitbox_AreaEntered));
	}



	private void hitbox_AreaEntered(Area area) { 
		if (Game.player != null && area.Equals(Game.player.HITBOX)) onPlayerHit();
	}

	protected abstract void onPlayerHit();
}
