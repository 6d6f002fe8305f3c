/*
 * Replaces jetpack physics with a sine-wave hover. LogicLayer never touches velocity; it writes
 * the vertical position as center plus a sine of the accumulated scroll distance X. Holding the
 * button widens the wave and raises Game.ExtraGameSpeed. Releasing captures the current height,
 * clamped, as the new center, so the wave resumes around it. PresentationalLayer feeds X,
 * amplitude and freq to the trail shader and arm rotation so they follow the same phase. _ExitTree
 * resets the extra speed.
 */
using Godot;

public class HoverVehicle : Jetpack
{

    Spatial Arm;
    MeshInstance Trail;
    ShaderMaterial emitterSM;
    AudioStreamPlayer sfx_oscillate;

    /// <summary>
    /// X accumulates the negative of BackdropSpawner.Velocity each logic step, and center eases
    /// toward new_center.
    /// </summary>
    float
        amplitude = 0.5f,
        X = 0,
        center;

    const float freq = 0.25f;

    float new_center = 7f;

    float PresentationalVariable_emitPower = 10f;

    public override void Init(Spatial playerRig)
    {
        base.Init(playerRig);
        Trail = GetNode<MeshInstance>("Trail");
        // Top-level, so the trail keeps the world position set in LogicLayer instead of following
        // this node.
        Trail.SetAsToplevel (true);
        Arm = GetNode<Spatial>("Mesh/Arm");
        Scale *= 0.7f;
        emitterSM = GetNode<MeshInstance>("Mesh/Arm/Mesh/exhaust").GetSurfaceMaterial(0) as ShaderMaterial; 
        sfx_oscillate = GetNode<AudioStreamPlayer>("sfx/oscillator");
        playerRigAnimationPlayer.setCurrentTrack(PlayerAnimationPlayer.Track.Default);
   
        // Starting center at the current VPOS makes the first frames ease from the player's height
        // toward new_center (7).
        center = playerParent.VPOS;
    }

    public override void LogicLayer(float delta, ref float v_vel, ref float v_pos)
    {
        center = Mathf.Lerp(center, new_center, 0.15f);
        // Amplitude eases to 4.5 at 15% per step while held, and back to 0.5 at freq (25%) per
        // step once released.
        amplitude = Mathf.Lerp(amplitude, (MOUSE_PRESSED)?4.5f:0.5f, (MOUSE_PRESSED)?0.15f:freq);
        X -= BackdropSpawner.Velocity;

        Game.ExtraGameSpeed = Mathf.Lerp(Game.ExtraGameSpeed, (MOUSE_PRESSED)?0.5f:0f, 0.1f);
        
        Trail.Translation = new Vector3(10,center+1.75f,-3);
        // Example: center 7, amplitude 0.5 and a sine of 1 give 7.5. The result is clamped to
        // [-0.5, 13].
        v_pos = Mathf.Clamp(center + Mathf.Sin(-X*freq)*amplitude, -0.5f, 13f);
    }

    protected override void mouseReleased()
    {
        // Uses the same formula as LogicLayer but clamps to [2, 11], so the wave recenters near
        // where the button was released.
        new_center = Mathf.Clamp(center + Mathf.Sin(-X*freq)*amplitude, 2, 11f);
    }

    public override void PresentationalLayer()
    {
        PresentationalVariable_emitPower = Mathf.Lerp(
            PresentationalVariable_emitPower,
            (MOUSE_PRESSED)?30f:10f,
            (MOUSE_PRESSED)?0.15f:freq
        );

        ShaderMaterial trail = Trail.GetSurfaceMaterial (0) as ShaderMaterial; 

        trail.SetShaderParam ("X",(X+2));
        trail.SetShaderParam ("amp",(amplitude));
        trail.SetShaderParam ("freq",(freq));
        emitterSM.SetShaderParam("power", (PresentationalVariable_emitPower));
        // The arm angle tracks the same phase X*freq, offset by -0.1 rad.
        Arm.Rotation = new Vector3(0,0,X*freq-0.1f);
        sfx_oscillate.PitchScale = Mathf.Lerp(sfx_oscillate.PitchScale, (MOUSE_PRESSED)?1.5f:1f, 0.2f);
    }

    public override void StickApparel()
    {
        // Only translation is copied, so the vehicle keeps its own rotation and the 0.7 scale set
        // in Init.
        Translation = playerRig.Translation;
    }

    public override void _ExitTree () {
        base._ExitTree();
        Game.ExtraGameSpeed = 0;
    }
}
