/*
 * Fills the jetpack shop with its items and the prices returned by getPrice, applies a chosen
 * jetpack to the player and stores its name under equipped_jetpack in the save data. On ready it
 * reselects the saved jetpack, or "Default" when the check fails.
 */
using Godot;
using System;

public class JetpackShop : Shop
{
	protected override void loadItems()
	{
		addItem("Default",0,"res://scenes/Main/StartScreen/Shop/JetpackIcons/defaultjetpack_icon.png");
		addItem("Rocket",getPrice("Rocket",4000),"res://scenes/Main/StartScreen/Shop/JetpackIcons/rocketjetpack_icon.png");
		addItem("Laser",getPrice("Laser",4500),"res://scenes/Main/StartScreen/Shop/JetpackIcons/laserjetpack_icon.png");
		addItem("Minigun",getPrice("Minigun",5000),"res://scenes/Main/StartScreen/Shop/JetpackIcons/minigunjetpack_icon.png");
	}

	protected override void equip(String name)
	{
		Game.player.setJetpack(name, false);
		// Updates the key if present and adds it otherwise.
		if (Global.SaveFile.DATA.Contains(Global.SaveFile.DefaultKeys.equippedJetpack))
		{
			Global.SaveFile.DATA[Global.SaveFile.DefaultKeys.equippedJetpack] = name;
		}
		else
		{
			Global.SaveFile.DATA.Add(Global.SaveFile.DefaultKeys.equippedJetpack, name);
		}
	}

	protected override void _afterReady()
	{
		// The second test requires the saved jetpack's name to exist as a key in the save data; if
		// it doesn't, "Default" is chosen.
		if (Global.SaveFile.DATA.Contains(Global.SaveFile.DefaultKeys.equippedJetpack) && 
		    Global.SaveFile.DATA.Contains(Global.SaveFile.DATA[Global.SaveFile.DefaultKeys.equippedJetpack]))
		{
			on_itemPressed(Convert.ToString(Global.SaveFile.DATA[Global.SaveFile.DefaultKeys.equippedJetpack]));
		}
		else
		{
			this.on_itemPressed("Default");
		}
	}
}
