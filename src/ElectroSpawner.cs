using Godot;

public class ElectroSpawner : Spawner
{

    public override void _Ready(){
        Init(4);
        spawnee = GD.Load<PackedScene>("res://scenes/Enemy/Electrorb/ElectroOrb.tscn");
    }



    public override void _on_Timer_timeout(){
        //spawn a new electro orb
        var newOrb = spawnee.Instance<ElectroOrb>();
        spawnHolder.AddChild(newOrb);
        // The wait shrinks from 4 s toward 1 s as the game reaches MAX_GAMESPEED, and one in five
        // spawns cuts it to a quarter.
        timer.WaitTime = 4 -3*(Game.getGameSpeed()/Game.MAX_GAMESPEED);//decrease wait time based on game speed
        if(GD.Randf() < 0.2f){
            timer.WaitTime *= 0.25f;
        }
    }

		public override void clearChildren(){
			timer.WaitTime = 5.0f; //wait 5 seconds after
			base.clearChildren();
		}

}
