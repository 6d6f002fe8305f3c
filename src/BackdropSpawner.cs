using Godot;

/// <summary>
/// Scrolls the room backdrop through three meshes and tracks the speed and the distance travelled,
/// which are exposed statically for other scripts.
/// </summary>
public class BackdropSpawner : Node
{
	/*stores 3 meshes, 3rd one is the one behind the screen, animation swaps accordingly */

	private MeshInstance[] meshI;
	private AnimationPlayer animationPlayer;
	private MeshInstance earthMesh;

	private bool addedEndScreen = false;

	/// <summary>
	/// Static so other scripts can read them, which is why _Ready resets both for each new run.
	/// </summary>
	private static float backdropvel = 0;
	private static float totalDistanceCovered = 0;
	public static float Velocity => backdropvel;
	public static float Meters  => totalDistanceCovered;
	private static BackdropSpawner self;

	public override void _Ready()
	{
		self = this;
		animationPlayer = GetNode<AnimationPlayer>("holder/AnimationPlayer");
		meshI = new MeshInstance[]{
			GetNode<MeshInstance>("holder/mesh1"),
			GetNode<MeshInstance>("holder/mesh2"),
			GetNode<MeshInstance>("holder/mesh3"),
		};
		earthMesh = GetNode<MeshInstance>("Earth/Earth");
		earthMesh.RotationDegrees = Vector3.Up*GD.Randf()*360;

		for(byte i=0; i<meshI.Length; i++){
			meshI[i].Mesh = PRELOADS.MESH[1];//first steel room
			meshI[i].SetSurfaceMaterial(0,PRELOADS.MATERIAL[0]);
		}
		// The first slot shows the start room and the other two are filled with the first steel
		// room.
		meshI[0].Mesh = PRELOADS.MESH[0]; //firstmesh

		backdropvel = 0;     //reset vel
		totalDistanceCovered = 0;//reset totalDistanceCovered
	}

	/// <summary>
	/// Each time the scroll animation loops, the rooms shift down one slot and a random room fills
	/// the last one.
	/// </summary>
	public void _on_AnimationPlayer_animation_finished(){

		//set mesh2 to mesh1, mesh3 to mesh2
		for(byte i=0; i<2; i++){
			meshI[i].Mesh = meshI[i + 1].Mesh;
			meshI[i].SetSurfaceMaterial(0, meshI[i+1].GetSurfaceMaterial(0));
		}

		//all the rooms available
		var randomRoom = Global.TrueRand(1, PRELOADS.MESH.Length);
		meshI[2].Mesh = PRELOADS.MESH[randomRoom]; //set .Mesh
		meshI[2].SetSurfaceMaterial(0, PRELOADS.MATERIAL[randomRoom]);
	}


    public void tick(float delta){

		if(Game.PAUSED || (Game.player_carcass != null && Game.player_carcass.Sleeping == true)){//if pause
			backdropvel = 0;
		}

    float threshold = 10f;
    if(Game.player_carcass != null){ //if world stopped
      // Once the carcass exists, the scroll slows in proportion to its distance past -10 on x; for
      // example at x = -7 the target speed is 3, and it is 0 once the carcass reaches -10.
      float backdrop_speed = Game.player_carcass.Translation.x > -threshold? 1 : 0;
      if(Game.player_carcass.Translation.x > -threshold){
        backdrop_speed = Mathf.Abs(-threshold - Game.player_carcass.Translation.x);
      }
      animationPlayer.PlaybackSpeed = Mathf.Lerp(animationPlayer.PlaybackSpeed,backdrop_speed,0.1f);
			// 9 scales playback speed into distance units, so at speed 1 a 1/60 s tick adds 0.15
			// m.
			backdropvel = delta*animationPlayer.PlaybackSpeed*9;
		}else if(Game.player != null){ //if world ip
			animationPlayer.PlaybackSpeed = Game.getGameSpeed();
			backdropvel = delta*animationPlayer.PlaybackSpeed*9;//just 9 because the anim var
		}
		animationPlayer.Advance(delta);
		totalDistanceCovered += backdropvel;

		//earth rotate
		earthMesh.RotationDegrees += Vector3.Up*delta;

		// The end screen is added once, when the scroll has nearly stopped; addedEndScreen keeps
		// it from being added again on later ticks.
		if(animationPlayer.PlaybackSpeed < 0.01f && addedEndScreen==false){
			animationPlayer.PlaybackSpeed = 0; //a bug where playback speed can be negative
			addedEndScreen = true;
			//Add end menu
			var end_scene = ResourceLoader.Load<PackedScene>("res://scenes/Main/EndScreen/EndScreen.tscn").Instance<EndScreen>();
			// This dereferences player_carcass, so the speed can only fall this low after the
			// carcass branch has run.
			Game.player_carcass.GetParent().AddChild(end_scene);
		}

    }

	//EndScreen calls this function when it is removed
	public static void onRevive(EndScreen es){
		if(es == null){//ignore
			return;
		}
		//allow animationplayer to continue
		self.animationPlayer.PlaybackSpeed = 1;
		self.addedEndScreen = false;

		Game.setPause(false);
	}

	//used  as namespace
	private static class PRELOADS{
		/// <summary>
		/// Both arrays are indexed by the same room number, so they must stay the same length and
		/// in the same order.
		/// </summary>
		public static Mesh[] MESH = {
			GD.Load<Mesh>("res://Backdrops/steelrooms/startroom.obj"),//default beginning room

			GD.Load<Mesh>("res://Backdrops/steelrooms/steel1_body.obj"),
			GD.Load<Mesh>("res://Backdrops/steelrooms/steel1_body2.obj"),
			GD.Load<Mesh>("res://Backdrops/steelrooms/steel2_body.obj"),
		};
		public static Material[] MATERIAL = {
			GD.Load<Material>("res://Backdrops/steelrooms/SteelRoom.tres"),//default beginning room

			GD.Load<Material>("res://Backdrops/steelrooms/SteelRoom.tres"),
			GD.Load<Material>("res://Backdrops/steelrooms/SteelRoom.tres"),
			GD.Load<Material>("res://Backdrops/steelrooms/TubeSteel.tres"),
		};
	}// class PRELOADS
}
