/*
 * Abstract base for every jetpack node. It tracks the mouse button from unhandled input and offers
 * a hook on release. It also splits per-frame work into LogicLayer (which may change vertical
 * velocity and position by ref), PresentationalLayer and StickApparel. Init must be called with
 * the player rig before those run, since it resolves the animation player, the Player parent and
 * the Game above it. _ExitTree zeroes the rig's rotation.
 */
using Godot;

public abstract class Jetpack : Spatial {

    protected PlayerAnimationPlayer playerRigAnimationPlayer;
    protected Player playerParent;
    protected Game game;
    protected Spatial playerRig;

    protected bool MOUSE_PRESSED = false;
    /// <summary>
    /// True only while _mouseJustPressed is positive; the setter clears the counter whatever value
    /// is assigned.
    /// </summary>
    protected bool MOUSE_JUST_PRESSED {
        get {return _mouseJustPressed > 0;}
        set {_mouseJustPressed = 0;}
    }

    private int _mouseJustPressed = 0;

    public override void _UnhandledInput(InputEvent @event)
	{
        if ( @event is InputEventMouseButton ) {
            // Any mouse button counts, and the pressed state follows the latest button event.
            MOUSE_PRESSED = @event.IsPressed();

            if (@event.IsPressed()) {
                // Set to 1 so the next _PhysicsProcess brings it back to 0; the flag stays up only
                // until that tick.
                _mouseJustPressed = 1;
            } else {
                mouseReleased();
            }
        }
	}

    public override void _PhysicsProcess(float delta) {
        _mouseJustPressed = Mathf.Max(0, _mouseJustPressed-1);
    }
    
    protected virtual void mouseReleased () {}

    public abstract void LogicLayer (float delta, ref float v_vel, ref float v_pos);
    public abstract void PresentationalLayer ();

    /// <summary>
    /// Creates a BoneAttachment for boneName under the rig's Armature/Skeleton, gives it a child
    /// Spatial with the offset and scale, and returns that child through ref.
    /// </summary>
    protected void attachBone (Node playerRig, ref Spatial bone, string boneName, Vector3 offset, Vector3 scale) {
        BoneAttachment boneAtch = new BoneAttachment ();
        
        boneAtch.BoneName = boneName;
        playerRig.GetNode ("Armature/Skeleton").AddChild(boneAtch);
        boneAtch.AddChild (new Spatial());
        boneAtch.GetChild <Spatial> (0).Translation = offset;
        boneAtch.GetChild <Spatial> (0).Scale = scale;

        bone = boneAtch.GetChild <Spatial> (0);
    }

    public virtual void Init (Spatial playerRig) {
        this.playerRig = playerRig;
        this.playerRigAnimationPlayer = playerRig.GetNode <PlayerAnimationPlayer> ("AnimationPlayer");
        this.playerParent = playerRig.GetParent <Player > ();
        // The Game is looked up as the Player's grandparent.
        this.game = playerParent.GetParent().GetParent <Game> ();
    }

    public virtual void InitSFX () {
        
    }

    public abstract void StickApparel ();

    public override void _ExitTree () {
        if ( playerRig != null) playerRig.RotationDegrees = Vector3.Zero;
        base._ExitTree();
    }
}
