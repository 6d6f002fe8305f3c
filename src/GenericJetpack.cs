/*
 * Gives a jetpack a shared vertical-thrust rule and a mouse-driven flame and sound animation. Init
 * caches the Skeleton, hangs an offset Spatial off the rig's Root bone and starts a looping sound
 * at near silence. Each frame, LogicLayer adjusts the vertical velocity passed by ref.
 * PresentationalLayer picks the rig animation and calls ExtraAnim to spin bones, size the flame
 * bone and fade the loop. StickApparel copies the attachment's global transform onto this node.
 * Subclasses reuse skel, rootBoneAtch and SFX_jetpackloop, so Init must run before the per-frame
 * layers.
 */
using Godot;

public class GenericJetpack : Jetpack {
    protected Skeleton skel;
    protected Spatial rootBoneAtch;

    public override void Init(Spatial playerRig)
    {
        base.Init(playerRig);
        skel = GetNode<Skeleton>("Skeleton");
        // The attachment sits 1.7 units along -X from the Root bone at 1.5 scale, and StickApparel
        // follows it instead of this node being parented to the skeleton.
        attachBone(playerRig, ref rootBoneAtch, "Root",  new Vector3(-1.7f,0,0), Vector3.One*1.5f);
        InitSFX();
    }

    protected AudioStreamPlayer SFX_jetpackloop;
    public override void InitSFX () {
        SFX_jetpackloop = GetNode<AudioStreamPlayer>("jetpackSFX");
        // The loop keeps playing at -100 dB so ExtraAnim can fade it in and out by lerping
        // VolumeDb instead of starting and stopping playback.
        SFX_jetpackloop.Play();
        SFX_jetpackloop.VolumeDb = -100f;
        SFX_jetpackloop.PitchScale = 0.8f;
    }

    public override void LogicLayer(float delta, ref float v_vel, ref float v_pos)
    {
        // A held button adds 1.5 per second and a released one subtracts 2. The result is clamped
        // to [-0.8, 0.6], with the floor raising the lower bound to 0 and the ceiling lowering the
        // upper bound to 0. Example: v_vel 0.59, held, delta 0.016 gives 0.614, which is clamped
        // to 0.6.
        v_vel = Mathf.Clamp(
            v_vel + ((MOUSE_PRESSED)?1.5f:-2f)*delta,
            (playerParent.IS_ON_FLOOR)?0:-0.8f,
            (playerParent.IS_ON_CIELING)?0:0.6f
        );
    }

    public override void PresentationalLayer()
    {
        // Rising or Falling plays only while VPOS is above 0; at or below 0 the run loop plays.
        playerRigAnimationPlayer.setCurrentTrack( (playerParent.VPOS > 0 ) ? ((MOUSE_PRESSED) ? PlayerAnimationPlayer.Track.Rising : PlayerAnimationPlayer.Track.Falling) : PlayerAnimationPlayer.Track.RunLoop );
        playerRigAnimationPlayer.PlaybackDefaultBlendTime = 0.25f;

        ExtraAnim();
    }
    float fire_strength = 0;

    void ExtraAnim () {
        float rand = GD.Randf();
        // Bones 2 and 3 turn 0.3 rad per call in opposite directions about Up, adding to their
        // current custom pose, so the spin rate follows the call rate.
        skel.SetBoneCustomPose (2, skel.GetBoneCustomPose (2).Rotated(Vector3.Up, -0.3f));
        skel.SetBoneCustomPose (3, skel.GetBoneCustomPose (3).Rotated(Vector3.Up, 0.3f));
        // -> fire
        fire_strength = Mathf.Lerp(fire_strength,(MOUSE_PRESSED)?2.9f:0f, 0.3f) * (0.75f + 0.25f*rand);
        // fire_strength moves 30% toward 2.9 while held (toward 0 otherwise) and is scaled by a
        // random 0.75–1.0 flicker, so from 0 it reaches 0.87 times the flicker. Bone 1's basis
        // axes are replaced outright: X and Z width equal fire_strength, and Y length adds any
        // negative VVEL, so the flame shortens while falling.
        Transform t = skel.GetBoneCustomPose (1);
        t.basis[0] = Vector3.Right * (fire_strength);
        t.basis[1] = new Vector3(fire_strength * -0.1f * rand, 1f, 0) * (fire_strength + Mathf.Min(0,playerParent.VVEL));
        t.basis[2] = Vector3.Back * (fire_strength);
        skel.SetBoneCustomPose (1, t);
        // Volume moves toward -15 dB at 0.3 per call while held but only 0.01 per call after
        // release, so the sound tails off slowly.
        SFX_jetpackloop.VolumeDb = Mathf.Lerp(SFX_jetpackloop.VolumeDb, (MOUSE_PRESSED) ? -15f : -100f, (MOUSE_PRESSED)?0.3f:0.01f);
    }

    public override void StickApparel()
    {
        GlobalTransform = rootBoneAtch.GlobalTransform;
    }

}
