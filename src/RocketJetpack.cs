/*
 * Rocket jetpack visuals layered on GenericJetpack. Each frame it picks the rising, falling or
 * running animation from height and mouse state. The flame size and loop sound ease toward
 * flickering values while held and fade after release.
 */
using Godot;

public class RocketJetpack : GenericJetpack
{
	Spatial fireMesh;
	float fire_strength;
	public override void _Ready()
	{
		fireMesh = GetNode<Spatial>("Fire");
	}
	public override void PresentationalLayer()
	{
		playerRigAnimationPlayer.setCurrentTrack(
            playerParent.VPOS > 0 
            ? ( MOUSE_PRESSED ? PlayerAnimationPlayer.Track.Rising : PlayerAnimationPlayer.Track.Falling  ) 
            : PlayerAnimationPlayer.Track.RunLoop
            );
        playerRigAnimationPlayer.PlaybackDefaultBlendTime = 0.25f;

		// The flame grows quickly (weight 0.2) toward a random 0.75 to 1.5 while held and fades
		// slowly (weight 0.075) to 0 afterwards.
		fire_strength = Mathf.Lerp(fire_strength,
        MOUSE_PRESSED
        ? 0.75f + 0.75f*GD.Randf()
        : 0
        , MOUSE_PRESSED
        ? 0.2f
        : 0.075f);
        
		fireMesh.Scale = Vector3.One * fire_strength;

        // The loop sound jumps toward -15 dB when held and trails off toward -100 dB with the slow
        // 0.005 weight.
        SFX_jetpackloop.VolumeDb = Mathf.Lerp(SFX_jetpackloop.VolumeDb,
            MOUSE_PRESSED
            ? -15
            : -100, 
            MOUSE_PRESSED
            ? 0.3f
            : 0.005f
        );
        if(MOUSE_PRESSED){
            SFX_jetpackloop.PitchScale = 2 + GD.Randf() * 2;
        }


	}

	public override void StickApparel()
	{
		// Sits on the root bone attachment, raised by 0.25.
		GlobalTransform = rootBoneAtch.GlobalTransform;
        Translation += Vector3.Up * 0.25f;
	}

}
