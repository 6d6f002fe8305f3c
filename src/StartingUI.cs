/*
 * Drives the start screen. _Ready wires the press-anywhere button to play the Play animation and
 * sizes the title and UI to the viewport. Init hides the player's jetpack and game UI and pauses
 * the game, but only once. deInit shows them again and calls StickApparel and PresentationalLayer
 * so the jetpack is posed right away. While unpaused, the smoke and vent drift left with the
 * backdrop velocity.
 */
using Godot;
using System;

public class StartingUI : Control
{
    private Spatial smokeFX;
    private Spatial vent;

	// Called when the node enters the scene tree for the first time.
	public override void _Ready()
	{
        smokeFX = GetNode<Spatial>("smokefx");
        vent = GetNode<Spatial>("Vent");

		base._Ready();
		// The bound arguments make the press call play("Play", 0), with no blend time.
		GetNode<BaseButton>("UI/Title/PressAnywhere").Connect("pressed",GetNode<AnimationPlayer>("AnimationPlayer"),"play",new Godot.Collections.Array() {"Play", 0f} );

		GetNode<Control>("UI").RectSize = GetViewport().Size;

		var title = GetNode<Control>("UI/Title/Title");
		// Divides out the current scale, stretches by the viewport-to-size ratio, and keeps 70% of
		// the height.
		title.RectSize = title.RectSize / title.RectScale * (GetViewport().Size / title.RectSize) * new Vector2(1,0.7f);

		GetNode<Control>("UI/Title/PressAnywhere/Text").RectSize = GetViewport().Size * new Vector2(1,0.98f);
	}

    bool inited = false;

    public void Init () {
        // Repeated calls do nothing, and deInit does not reset the flag, so Init takes effect only
        // once.
        if ( inited ) return;
        inited = true;
        
        Game.player.GetNode<Spatial> ("Jetpack").Visible = false;
        Game.player.GetParent().GetNode<Control>("UI").Visible = false;
        Game.setPause(true);
    }

    public void deInit () {
        Jetpack jpack = Game.player.GetNode<Jetpack> ("Jetpack");
        jpack.Visible = true;
        jpack.StickApparel();
        jpack.PresentationalLayer();

        Game.player.GetParent().GetNode<Control>("UI").Visible = true;
    }
   
	public override void _PhysicsProcess(float delta)
	{
        if( Game.PAUSED) return;
        Vector3 move = Vector3.Left * BackdropSpawner.Velocity;
        smokeFX.Translation += move;
        // The vent moves slightly faster than the smoke, by a factor of 1 + delta.
        vent.Translation+= move*(1+delta);
	}

    public override void _ExitTree()
    {
        base._ExitTree();
    }
}
