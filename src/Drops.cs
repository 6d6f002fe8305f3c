/*
 * Owns three Dropper children that spawn NPC, coin-batch and lootbox scenes on timers and pass
 * each game tick on to the Droppables they spawned; static handles let killAll and setPause reach
 * them without a reference.
 */
using Godot;

public class Drops : Node
{
	private static Drops self;

	/// <summary>
	/// Spawned scenes become children of the Dropper next to its DropTimer, so the child count
	/// checked against instanceLimit includes the timer.
	/// </summary>
	private class Dropper : Node { //dropper class for Droppable spawning
		private PackedScene[] scene;
		private float[] intervals;

		private Timer timer;

		private float minimum_interval;
		private float interval_margin;

		private int instanceLimit;

		private void construct(string[] scenePath, float[] interval, float minInterval, int instanceLimit, float interval_margin) {
			this.instanceLimit = instanceLimit;
			this.interval_margin = interval_margin;
			// The interval floor is at least 0.2 seconds whatever the caller passes.
			minimum_interval = Mathf.Max(minInterval, 0.2f);
			intervals = interval;

			scene = new PackedScene[scenePath.Length];
			for(int i = 0; i < scenePath.Length; i++) scene[i] = GD.Load<PackedScene>(scenePath[i]);

			timer = new Timer();
			timer.Name = "DropTimer";
			timer.Autostart = true;
			
			// The first wait uses the first scene's interval unscaled; later waits come from the
			// interval of the scene just spawned.
			timer.WaitTime = intervals[0];
			
			AddChild(timer);
			timer.Connect("timeout", this, nameof(timerTimedOut));
		}

		public Dropper (string[] scenePath, float[] interval, float minInterval = 0, int instanceLimit = 100, float interval_margin = 0) {
			construct(scenePath, interval, minInterval, instanceLimit, interval_margin);
		}
		public Dropper (string scenePath, float interval, float minInterval = 0, int instanceLimit = 100, float interval_margin = 0) {
			construct(new string[]{scenePath}, new float[]{interval}, minInterval, instanceLimit, interval_margin);
		}

		public void timerTimedOut() {
			if(Game.player == null) return;
			// Example: the lootbox Dropper has limit 1, so with its timer and one box as children
			// (count 2) it skips; with only the timer (count 1) it spawns.
			if(GetChildCount() > instanceLimit) return;
			int index = Global.TrueRand(0, scene.Length);
			AddChild(scene[index].Instance<Droppable>());
			
			// Example for NPCs at game speed 2: 4 / 2 = 2, plus up to 50 random seconds, floored
			// at 3.
			timer.WaitTime = Mathf.Max(intervals[index]/Game.getGameSpeed() + GD.Randf()*interval_margin, minimum_interval);
		}

		public void tick(float delta) {
			foreach(Node child in GetChildren()) { if(child is Droppable) (child as Droppable).tick(delta); } 
		}

		public void clearChildren() {
			foreach(Node child in GetChildren())
				if(child is Droppable) child.QueueFree();
			// Restarting the timer after clearing delays the next spawn by a full WaitTime.
			timer.Start();
		}
	}

	private static Dropper NPCs;
	private static Dropper COINs;
	private static Dropper CRATEs;

	public static void killAll(bool npcs = false, bool coins = false, bool crates = false) {
		if(npcs) NPCs.clearChildren();
		if(coins) COINs.clearChildren();
		if(crates) CRATEs.clearChildren();
	}

	public override void _Ready() {
		self = this;
		//the NPCs
		NPCs = new Dropper("res://scenes/Drops/NPC/Crewmate.tscn", 4, 3, 100, 50);
		AddChild(NPCs);

		//the coins
		COINs = new Dropper(new string[] { "res://scenes/Drops/Coin/CoinBatch/CoinBatch1.tscn",
										  "res://scenes/Drops/Coin/CoinBatch/CoinBatch2.tscn",
										  "res://scenes/Drops/Coin/CoinBatch/CoinBatch3.tscn" },
							new float[] { 1.5f, 1.5f, 6 }, 0, 100, 6);
		AddChild(COINs);

		//the Lootbox
		CRATEs = new Dropper("res://scenes/Drops/Lootbox/Lootbox.tscn", 10, 0, 1, 15);
		AddChild(CRATEs);
	}

	public void tick(float delta) {
		foreach(Node g in GetChildren()) {
			((Dropper)g).tick(delta);
		}
	}

	public static void setPause(bool p) {
		// Every child of Drops is cast to Dropper here, so only Droppers may be added under it.
		foreach(Dropper g in self.GetChildren()) {
			g.GetNode<Timer>("DropTimer").Paused = p;
		}
	}
}
