/*
 * Laser variant that reuses GenericJetpack's Init, thrust and sound loop but replaces the
 * presentation. A held button eases the fins open, tilts the pack and grows a beam. StickApparel
 * re-places the pack and the beam each call. The beam is top-level, so its translation is computed
 * in world terms from the BoneAtch node.
 */
using Godot;

public class LaserJetpack : GenericJetpack {

    float finRot = 0;
    float power = 0;
    Spatial laserMesh;
    Spatial laserMesh_W;
    Spatial boneAtch;

    public override void _Ready () {
        laserMesh = GetNode<Spatial>("Skeleton/BoneAtch/LaserR");
        laserMesh_W = laserMesh.GetNode<Spatial>("LaserW");
        boneAtch = GetNode<Spatial>("Skeleton/BoneAtch");

        laserMesh.SetAsToplevel (true);
    }

    public override void PresentationalLayer()
    {
        playerRigAnimationPlayer.setCurrentTrack( (playerParent.VPOS > 0 ) ? ((MOUSE_PRESSED) ? PlayerAnimationPlayer.Track.Rising : PlayerAnimationPlayer.Track.Falling) : PlayerAnimationPlayer.Track.RunLoop );
        playerRigAnimationPlayer.PlaybackDefaultBlendTime = 0.25f;

        // finRot eases toward 0.75 rad at 35% per call. Each fin rotates from identity about its
        // own axis, so the pose is absolute rather than accumulated. The pack tilts finRot*30
        // degrees about Z, up to 22.5.
        finRot = Mathf.Lerp (finRot, (MOUSE_PRESSED)?0.75f:0f, 0.35f);
        skel.SetBoneCustomPose (2, Transform.Identity.Rotated (Vector3.Back,  finRot) );
        skel.SetBoneCustomPose (3, Transform.Identity.Rotated (Vector3.Forward,  finRot) );
        skel.SetBoneCustomPose (4, Transform.Identity.Rotated (Vector3.Left,  finRot) );
        skel.SetBoneCustomPose (5, Transform.Identity.Rotated (Vector3.Right,  finRot) );
        RotationDegrees = Vector3.Forward * finRot * 30;

        power = Mathf.Lerp(power, (MOUSE_PRESSED)?1f:0f, 0.45f);
        // While held, the beam's Z scale grows with power and Y stays 0.4. After release, Y
        // shrinks with power and Z stays 0.4, so the beam thins out instead of retracting. It
        // hides once Y is 0.05 or less, which happens only after release.
        laserMesh.Scale = (MOUSE_PRESSED) ? new Vector3(1,0.4f,power*0.4f) : new Vector3(1,power*0.4f,0.4f);
        laserMesh.Visible = laserMesh.Scale.y > 0.05f;
        // X rotation eases 10% per call toward 90 plus 0.65 of the pack's Z tilt.
        laserMesh.RotationDegrees = new Vector3(
            Mathf.Lerp(laserMesh.RotationDegrees.x, 90+RotationDegrees.z*0.65f,0.1f),
            -90,
            0
        );

        // The frame counter mod 3 gives an inner-beam height flicker of 0.9, 1.0, 1.1.
        laserMesh_W.Scale = new Vector3(1,0.9f+(Game.getFrame()%3)*0.1f,1);

        // When released, volume drops 2 dB per call down to -500. When held, it is re-rolled each
        // call between -10 and 0 dB.
        SFX_jetpackloop.VolumeDb = !MOUSE_PRESSED ? Mathf.Max(SFX_jetpackloop.VolumeDb - 2, -500f) : GD.Randf()*-10f;
        SFX_jetpackloop.PitchScale = Mathf.Lerp(SFX_jetpackloop.PitchScale,(MOUSE_PRESSED)?2f:0f,(MOUSE_PRESSED)?0.2f:0.01f);
    }

    public override void StickApparel () {
        GlobalTransform = rootBoneAtch.GlobalTransform;
        Translation += new Vector3(-0.2f,0.75f,0);
        Scale *= 1.25f;
        // The beam is placed 0.75 along BoneAtch's negative local Y and 1.75 toward world -Z from
        // its origin.
        laserMesh.Translation = boneAtch.GlobalTransform.origin - (boneAtch.GlobalTransform.basis.y*0.75f + Vector3.Back*1.75f);
    }
}
