/*
 * Minigun variant of GenericJetpack with InitSFX emptied, so no loop sound is fetched. While the
 * button is held, PresentationalLayer spins the barrel bones. On even frames it also spawns a
 * MinigunBullet under BoneAtch with a randomized muzzle flash and pack kick.
 */
using Godot;

public class Minigun : GenericJetpack {

    /// <summary>
    /// Loaded once for the class, when the type initializes.
    /// </summary>
    static PackedScene bullet = GD.Load<PackedScene>("res://scenes/Player/Jetpack/MinigunJetpack/Bullet/MinigunBullet.tscn");

    float spinSpeed = 0;

	BoneAttachment boneAtch;
	Spatial flash;

    public override void _Ready () {
		boneAtch = GetNode<BoneAttachment>("Skeleton/BoneAtch");
		flash = GetNode<Spatial>("Skeleton/BoneAtch/Flash");
    }

    public override void InitSFX () {
    }
    public override void PresentationalLayer()
    {
        playerRigAnimationPlayer.setCurrentTrack( (playerParent.VPOS > 0 ) ? ((MOUSE_PRESSED) ? PlayerAnimationPlayer.Track.Rising : PlayerAnimationPlayer.Track.Falling) : PlayerAnimationPlayer.Track.RunLoop );
        playerRigAnimationPlayer.PlaybackDefaultBlendTime = 0.25f;

        // spinSpeed eases toward 0.3 rad per call at 10%, so the barrels wind up and coast down.
        // Bones 2 and 4 accumulate rotation in opposite directions.
        spinSpeed = Mathf.Lerp(spinSpeed, (MOUSE_PRESSED)?0.3f:0f, 0.1f);
        skel.SetBoneCustomPose (2, skel.GetBoneCustomPose (2).Rotated(Vector3.Up, -spinSpeed));
        skel.SetBoneCustomPose (4, skel.GetBoneCustomPose (4).Rotated(Vector3.Up, spinSpeed));

        // Firing on every second frame gives one bullet per two frames. The bullet makes itself
        // top-level in its _Ready, so it does not move with the pack.
        if (MOUSE_PRESSED && Game.getFrame()%2==0) {
            MinigunBullet b = bullet.Instance<MinigunBullet>();
            boneAtch.AddChild (b);
            
            flash.Visible = true;
            flash.Scale = new Vector3(0.5f,0.5f,0.7f) * (GD.Randf()+1)*0.65f;
            flash.RotationDegrees = new Vector3(-85,90,-180+GD.Randf()*-15);
            // A random Z kick of 0 to -25 degrees, re-rolled per shot.
            RotationDegrees = new Vector3(0,0,GD.Randf()*-25);
        } else {
            flash.Visible = false;
        }
    }

    public override void StickApparel () {
        GlobalTransform = rootBoneAtch.GlobalTransform;
        Translation += Vector3.Up*0.5f;
        Scale *= 1.25f;
    }

}
