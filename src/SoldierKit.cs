/*
 * Rocket-jump kit. A click starts a short countdown, and when it reaches zero the player is
 * launched upward and the muzzle effect fires, with a 0.3 s cooldown between clicks. LogicLayer
 * also raises Game.ExtraGameSpeed toward 0.5 and applies gravity. PresentationalLayer picks
 * soldier animations and tilts the rig in the air, and StickApparel pins the helmet and launcher
 * to bone attachments. Leaving the tree resets the extra speed.
 */
using Godot;
using static Godot.Mathf;

public class SoldierKit : Jetpack
{
	Spatial helmet,rocketLauncher,boomMesh, muzzle;
	Spatial headBoneAtch,ArmRBoneAtch;
    AudioStreamPlayer sfx_boom;
	float cooldown = 0;
    bool is_running = false;
    int rockettimer = -1;

	public override void Init(Spatial playerRig)
	{
		base.Init(playerRig);
		helmet = GetNode<Spatial>("M1_Helm");
		helmet.SetAsToplevel(true);
		rocketLauncher = GetNode<Spatial>("RocketJumper");
		rocketLauncher.SetAsToplevel(true);
		muzzle = GetNode<Spatial>("RocketJumper/muzzle");
		boomMesh = GetNode < Spatial>("RocketJumper/muzzle/mesh");
		boomMesh.SetAsToplevel(true);
        sfx_boom = GetNode<AudioStreamPlayer>("sfx/boom");

        attachBone(playerRig, ref headBoneAtch, "Head", Vector3.Up * 0.8f, Vector3.One * 1.5f);
		attachBone(playerRig, ref ArmRBoneAtch, "ArmL", new Vector3(-1.5f,1,0), new Vector3(1.5f,-2,2));

	}
	public override void LogicLayer(float delta, ref float v_vel, ref float v_pos){

        // Extra speed grows by 0.005 per tick up to 0.5.
        Game.ExtraGameSpeed = Min(Game.ExtraGameSpeed+0.005f,0.5f);
		
		// Clicks made during the cooldown are ignored.
		if(cooldown > 0){ 
			MOUSE_PRESSED = false;
		}
		if(MOUSE_PRESSED){
			cooldown = 0.3f;
			rockettimer = 3;
		}
		cooldown = Max(cooldown - delta,0);
		// On the click tick the timer goes from 3 to 2, then to 1 and 0, so the launch comes two
		// ticks after the click; -1 means idle.
		rockettimer = Max(-1,rockettimer - 1);

		if(!MOUSE_PRESSED && rockettimer==0){
			// The launch is stronger lower down. At delta 1/60 and v_pos 10 it is 0.833 × 5/9 ≈
			// 0.46; at v_pos -1 it is 1.48, which is capped to 0.9.
			v_vel = (50 * delta) * ((15 - v_pos)/9);
			v_vel = Min(v_vel, 0.9f);
			shootFX();
		}
		// Applies gravity of 2 per second. Velocity can't go below 0 on the floor or above -0.1 at
		// the ceiling.
		v_vel = Clamp(v_vel - (2 * delta) ,
			playerParent.IS_ON_FLOOR ? 0 : -1 ,
			playerParent.IS_ON_CIELING ? -0.1f : 1);
	}
    void shootFX(){
        sfx_boom.Play(0);
        boomMesh.Scale = new Vector3(1.8f,1.8f,1.2f);
        playerRigAnimationPlayer.Seek(0,false);
    }
	public override void PresentationalLayer()
	{
        is_running = playerParent.IS_ON_FLOOR;
		playerRigAnimationPlayer.setCurrentTrack(
            is_running ? PlayerAnimationPlayer.Track.SoldierRunLoop 
            : playerParent.VVEL > 0.95f
            ? PlayerAnimationPlayer.Track.SoldierRising
            : PlayerAnimationPlayer.Track.SoldierRunLoop // there isnt enough time to play falling
            );
        // Blending is near-instant while a shot is pending, so the restart from shootFX shows at
        // once.
        playerRigAnimationPlayer.PlaybackDefaultBlendTime = rockettimer > 0 ? 0.01f : 0.2f;
        if(!is_running){
            playerRigAnimationPlayer.PlaybackSpeed *= 0.6f;
        }

        playerRig.RotationDegrees = new Vector3(0,0,
            Lerp(playerRig.RotationDegrees.z, is_running? 0f : 15,0.4f)
            );


        boomMesh.Translation = muzzle.GlobalTransform.origin;
        // Shrinking by 0.6 each frame fades the flash: 1.8, 1.08, 0.65.
        boomMesh.Scale *= 0.6f;

    }
    public override void StickApparel()
    {
		rocketLauncher.GlobalTransform = ArmRBoneAtch.GlobalTransform;
		// The arm snaps to 160 while more than 0.1 of the cooldown remains, about the first 0.2 s
		// after a click, and then eases back to 65.
		ArmRBoneAtch.RotationDegrees = new Vector3(
            15,
            0,
            Lerp(ArmRBoneAtch.RotationDegrees.z,cooldown > 0.1f ? 160 : 65 , cooldown > 0.1f ? 1 : 0.2f)
            );
		helmet.GlobalTransform = headBoneAtch.GlobalTransform;
		// The bob repeats every 0.435 s of animation and is larger in the air. The helmet
		// transform is reset just above, so the bob doesn't accumulate.
		float bobFactor = (Abs(Sin(playerRigAnimationPlayer.CurrentAnimationPosition / 0.435f * Pi))*Game.getGameSpeed()) * (Game.player.IS_ON_FLOOR? 0.12f : 0.35f);
		helmet.Translation = new Vector3(
			helmet.Translation.x, 
			Min(helmet.Translation.y + bobFactor,16.25f),
			helmet.Translation.z);
    }
    public override void _ExitTree()
    {
        base._ExitTree();
        Game.ExtraGameSpeed = 0;
    }
}
