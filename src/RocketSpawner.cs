using Godot;

public class RocketSpawner : Spawner
{

	private int queuedRockets = 0;
	private int rocketInstances; //the total rockets incoming
  public override void _Ready(){
    Init(15f);
    spawnee = GD.Load<PackedScene>("res://scenes/Enemy/Rocket/Rocket.tscn");
  }

	private void spawn(){
		var new_rocket = spawnee.Instance<Rocket>();
		spawnHolder.AddChild(new_rocket);
	}

  public override void _on_Timer_timeout(){
    // A new burst of at least 3 rockets is rolled only after the previous burst has emptied.
    if(queuedRockets<=0){//no rocket queued, get a new queue
			rocketInstances  = Mathf.Max(Spawner.RAND(7,100,Game.getGameSpeed()/Game.MAX_GAMESPEED),3);
			queuedRockets = rocketInstances;
    }
    spawn();
    queuedRockets--;
		if(queuedRockets > 0){//spawn all queued quickly
			timer.WaitTime = 0.5f;
		}else { //reset wait time
			// Longer bursts earn a longer pause afterward, since the lower bound is 8 plus the
			// burst size.
			timer.WaitTime = Global.TrueRand(8 + rocketInstances, 22);
		}
  }

	public override void clearChildren(){ //when player dies
		queuedRockets = 0; //prevents endless spawning of rockets to the sky
		rocketInstances = 0;
		// Doubles the pending wait, then keeps it between 6 and 10 seconds.
		timer.WaitTime = Mathf.Clamp(timer.WaitTime*2, 6   , 10);
		base.clearChildren();
	}



}
