using Godot;

/// <summary>
/// Base for timed spawners; subclasses must call Init from _Ready before the timer or the holder is
/// used.
/// </summary>
public abstract class Spawner : Node
{

  protected PackedScene spawnee;

  protected Timer timer;
  protected Node spawnHolder;


  public int SpawnCount => this.spawnHolder.GetChildCount();

  public void Init(float interval){ //must call ready
    timer = new Timer();
    timer.Name = "SpawnTimer";
    timer.WaitTime = interval;
    timer.Autostart = true;
    this.AddChild(timer);
    // The timer calls the private timeout method, which skips spawning while there is no player.
    timer.Connect("timeout",this,"timeout");

		spawnHolder = new Node();
		this.AddChild(spawnHolder);

  }

  public virtual void clearChildren(){
    //remove childrens
    foreach(var child in spawnHolder.GetChildren()){
      ((Node)child).QueueFree();
    }
    timer.Stop();
    // Stopping and then starting again makes the wait the subclass just set count from zero.
    timer.Start(timer.WaitTime); //timer start from zero again
  }

  private void timeout(){
		if(Game.player==null){
			return;
		}
    this._on_Timer_timeout();
  }


  public abstract void _on_Timer_timeout();//MUST BE CHILD METHOD

  public void tick(float delta){
		foreach(Spawnee s in spawnHolder.GetChildren()){
			s.tick(delta);
		}
  }

	//random number generator with weighed on seed
	protected static int RAND(int limit = 4, int seed = 100, float difficulty = 0.1f){
		//seed is used to make a less random seeded random
		//will be used for weighing the randomisation
		var r = Global.TrueRand(1, seed + 1);
		var result = 1;
		for(int i=limit; i>2; i--){ //skip limit= 1
			if(r%i==0){ //the smaller the i*r, the less the chance
				result = i - 1;
				break;
			}
		}
		//probability that there is an extra rocket spawned
		if(GD.Randf()<difficulty){ result++;}
		return Mathf.Clamp(result,0,8);//limit to 8
	}
}
