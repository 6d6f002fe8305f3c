using Godot;

public class DroneSpawner : Spawner
{

  public override void _Ready(){
    Init(20f);
    spawnee = GD.Load<PackedScene>("res://scenes/Enemy/Drone/EnemyDrone.tscn");
  }

  /// <summary>
  /// Waits until every drone is gone before spawning a new group, and otherwise checks again in 5
  /// seconds.
  /// </summary>
  public override void _on_Timer_timeout(){

    if(spawnHolder.GetChildCount() < 1){ //no drones yet
      //spawn two drone with random y coord and connecting x coord
      int spawnThisManyDrones = Mathf.Min(Spawner.RAND(4,100,0.1f),2); //limit to 2 drones per spawn interval
			//down side, life becomes harder for player
			if(GD.Randf() < 0.2f){
				spawnThisManyDrones+=1;
			}

			void spawnDrones(int times){//spawns *times drones
				EnemyDrone.YPOS = new float[times];
				EnemyDrone.YPOS[0] = RandY();
				// Every later drone draws its own height, kept 2.5 from the first and the one before it.
				for(int d=1; d<times; d++){
					// After 20 tries the last draw is kept even if it is closer than 2.5.
					for(int i=0; i<20; i++){ //limit to twenty attempts
						EnemyDrone.YPOS[d] = RandY();
						if(Mathf.Abs(EnemyDrone.YPOS[d] - EnemyDrone.YPOS[0]) >= 2.5f && Mathf.Abs(EnemyDrone.YPOS[d] - EnemyDrone.YPOS[d-1]) >= 2.5f){
							break;
						}
					}
				}
				for(int i=0; i<times; i++){
					var drone = spawnee.Instance<EnemyDrone>();
					spawnHolder.AddChild(drone);
				}
			}

			spawnDrones(spawnThisManyDrones);

      timer.WaitTime = 7.0f + GD.Randf()*7.0f;
    }else {
      timer.WaitTime = 5.0f;
    }

  }
	float RandY(){
		// The height is drawn from 2 up to 16.
		return GD.Randf()*14.0f + 2.0f;
	}
	public override void clearChildren(){
		timer.WaitTime = 5 + GD.Randf()*5f; //wait 5-10 seconds after drone exit before spawning
		base.clearChildren();
	}

}
