/*
 * Fills the costume shop with its items and the prices returned by getPrice, applies a chosen
 * costume to the player and records its name under equipped_costume in the save data. On ready it
 * reselects the saved costume, or "Default" when the saved entry doesn't pass the check.
 */
using Godot;
using System;

public class CostumeShop : Shop
{
	protected override void loadItems()
	{
		addItem("Default",0,"res://scenes/Main/StartScreen/Shop/CostumeIcons/default.png");
		addItem("Doge",getPrice("Doge",3500),"res://scenes/Main/StartScreen/Shop/CostumeIcons/doge.png");
		addItem("Fungus",getPrice("Fungus",3800),"res://scenes/Main/StartScreen/Shop/CostumeIcons/fungus.png");
		addItem("Cactus",getPrice("Cactus",3950),"res://scenes/Main/StartScreen/Shop/CostumeIcons/cactus.png");
		addItem("BigChungus",getPrice("BigChungus",4269),"res://scenes/Main/StartScreen/Shop/CostumeIcons/bigchungus.png");
	}

	protected override void equip(String name)
	{
		GD.Print(name);
		Game.player.setCharacterSkin(name);
		// Updates the key if present and adds it otherwise, so the save data keeps one entry per
		// key.
		if (Global.SaveFile.DATA.Contains(Global.SaveFile.DefaultKeys.equippedCostume))
		{
			Global.SaveFile.DATA[Global.SaveFile.DefaultKeys.equippedCostume] = name;
		}
		else
		{
			Global.SaveFile.DATA.Add(Global.SaveFile.DefaultKeys.equippedCostume, name);
		}
	}

	protected override void _afterReady()
	{
		// The second test requires the saved costume's name to exist as a key in the save data
		// itself; if it doesn't, "Default" is selected.
		if (Global.SaveFile.DATA.Contains(Global.SaveFile.DefaultKeys.equippedCostume) && 
		    Global.SaveFile.DATA.Contains(Global.SaveFile.DATA[Global.SaveFile.DefaultKeys.equippedCostume]))
		{
			on_itemPressed(Convert.ToString(Global.SaveFile.DATA[Global.SaveFile.DefaultKeys.equippedCostume]));
		}
		else
		{
			this.on_itemPressed("Default");
		}
	}
}
