/*
 * Grappling-hook movement for the player. LogicLayer turns the mouse state into vertical velocity
 * and keeps a right triangle describing the hook line. PresentationalLayer reads that triangle to
 * spin the rig and to aim and stretch the hook meshes, and StickApparel pins the top-level gear to
 * bone attachments. The triangle, the cooldown and MOUSE_PRESSED are shared between these methods,
 * so LogicLayer has to run first in each tick. A fast rise while hooked raises
 * Game.ExtraGameSpeed, and leaving the tree resets it to zero.
 */
using Godot;
using static Godot.Mathf;

public class ODMG : Jetpack
{
    Spatial hooks, hookr, hookl, omdg, omdg_sideL, omdg_sideR, omdg_handleL, omdg_handleR;
    AudioStreamPlayer sfx_hookshot;
    Spatial rootBoneAtch, hookBone,armRBoneAtch,armLBoneAtch;
    /// <summary>
    /// Tracks the hook line. Opposite is the height below the anchor and adjacent is a horizontal
    /// distance that shrinks while the hook is held. Theta and hypotenuse change only when
    /// updateThetaAndHypotenuse is called.
    /// </summary>
    class Triangle
    {
        float opposite = 0,
        adjacent = 0,
        hypotenuse = 0,
        theta = 0;
        public void setOpposite(float value)
        {
            this.opposite = value;
        }
        public float getOpposite()
        {
            return this.opposite;
        }
        public void setAdjacent(float value)
        {
            this.adjacent = value;
        }
        public float getAdjacent()
        {
            return this.adjacent;
        }
        public float getTheta()
        {
            return this.theta;
        }
        public float getHypotenuse()
        {
            return this.hypotenuse;
        }

        public void updateThetaAndHypotenuse()
        {
            this.theta = Atan(this.opposite/this.adjacent);        
            // The length is multiplied by 11 and then used directly as the hook meshes' x scale.
            this.hypotenuse = Sqrt(this.opposite*this.opposite + this.adjacent*this.adjacent)*11;   
        }
        /// <summary>
        /// Starts a fresh grip with the anchor 12 ahead; theta keeps its last value.
        /// </summary>
        public void reset(){
            this.opposite = 0;
            this.adjacent = 12;
            this.hypotenuse = 0;
        }
    }

    Triangle tri = new Triangle();
    float MAX_cooldown = 0.1f, cooldown=0, rot_vel=0, click_vel=0;
    bool increaseSpeed = false;

    public override void Init(Spatial playerRig)
    {
        base.Init(playerRig);
        attachBone(playerRig, ref hookBone, "Root", Vector3.Zero, Vector3.One);
        attachBone(playerRig, ref rootBoneAtch, "Root", new Vector3(-1.25f, 2.5f, 0), Vector3.One * 1.5f);
        attachBone(playerRig, ref armRBoneAtch, "ArmL", Vector3.Up * 2, new Vector3(2f,-2,2));
        attachBone(playerRig, ref armLBoneAtch, "ArmR", Vector3.Up * 2, new Vector3(2f,-2,-2));
        hooks = GetNode<Spatial>("hooks");
        hooks.SetAsToplevel(true);
        hookr = GetNode<Spatial>("hooks/R");
        hookl = GetNode<Spatial>("hooks/L");
        omdg = GetNode<Spatial>("omdg");
        omdg.SetAsToplevel(true);
        omdg_sideL = GetNode <Spatial>("omdg/sideL");
        omdg_sideL.SetAsToplevel(true);
        omdg_sideR = GetNode <Spatial>("omdg/sideR");
        omdg_sideR.SetAsToplevel(true);
        omdg_handleR = GetNode <Spatial>("omdg/handleR");
        omdg_handleR.SetAsToplevel(true);
        omdg_handleL = GetNode <Spatial>("omdg/handleL");
        omdg_handleL.SetAsToplevel(true);
        sfx_hookshot = GetNode <AudioStreamPlayer>("sfx/hookshot");
        this.playerRig = playerRig;
    }
    public override void LogicLayer(float delta, ref float v_vel, ref float v_pos)
    {
        // Because && binds before ||, the grip is dropped when a press arrives while the cooldown
        // is still decaying, once the player has swung 10 past the anchor, or above height 13.2.
        if (MOUSE_PRESSED
        && cooldown != 0 && cooldown != MAX_cooldown
            || tri.getAdjacent() < -10
            || v_pos > 13.2f)
        {
            MOUSE_PRESSED = false;
        }

        // Holding keeps cooldown at 0.1. Releasing lets it decay to 0, so a new press within about
        // 0.1 s is cancelled by the check above.
        cooldown = MOUSE_PRESSED ? MAX_cooldown : Godot.Mathf.Max(cooldown - delta, 0);
        // The pull applies only once adjacent is below 11. With a dash loss of 1, adjacent goes
        // 12, 11, 10, so gravity of -2·delta still acts on the first two held ticks. The exact -1
        // and 14 tests work because Player clamps the position to exactly those values.
        v_vel = Godot.Mathf.Clamp(
            v_vel
            +
            (
                MOUSE_PRESSED && tri.getAdjacent() < 11
                ? tri.getOpposite() * delta * 2.667f * Game.getGameSpeed()
                : -2)
            * delta
        , v_pos == -1 ? 0 : -0.8f
        , v_pos == 14 ? 0 : 0.6f);

        if(MOUSE_PRESSED){
            // The anchor sits at height 16, so at v_pos 4 the opposite side is 12.
            tri.setOpposite(16 - v_pos);
            // Faster scrolling pulls the anchor closer each tick, by at most 1.
            float dashLoss = Godot.Mathf.Clamp(BackdropSpawner.Velocity,0,1);
            tri.setAdjacent(tri.getAdjacent()-dashLoss);
            tri.updateThetaAndHypotenuse();
        }else{
            tri.reset();
        }
        if( MOUSE_PRESSED && v_vel > 0.3f){
            increaseSpeed = true;
        }else if ( playerParent.IS_ON_FLOOR){
            increaseSpeed = false;
        }
        Godot.GD.Print("omdg speed:", increaseSpeed);
        // Extra speed is gained quickly (weight 0.2) toward 0.7 and lost slowly (weight 0.05). The
        // loss starts only after landing, because increaseSpeed is cleared only on the floor.
        Game.ExtraGameSpeed = Lerp(Game.ExtraGameSpeed, increaseSpeed ? 0.7f : 0 ,  increaseSpeed ? 0.2f : 0.05f);
    }
    public override void PresentationalLayer()
    {
        float minAbs(float a, float b){
            return Abs(a) < Abs(b) ? a : b;
        }
        
        playerRigAnimationPlayer.setCurrentTrack(playerParent.VPOS > 0 ?  ( MOUSE_PRESSED ? PlayerAnimationPlayer.Track.Rising : PlayerAnimationPlayer.Track.Falling ) : PlayerAnimationPlayer.Track.RunLoop );
        playerRigAnimationPlayer.PlaybackDefaultBlendTime = (playerParent.VPOS > 1) ? 0.3f : 0.1f;

        // Captures the vertical velocity at the start of a grip, scaled by Global.randRatio, keeps
        // it for the whole hold, and zeroes it on release.
        click_vel = (MOUSE_PRESSED)? click_vel == 0? playerParent.VVEL * Global.randRatio(0.3f) : click_vel : 0;
        // While held, the spin grows with 12 - adjacent and is four times faster after a grip made
        // while falling faster than -0.75. When released, minAbs picks the smaller of turning back
        // to 0 or on to 6.3: at z 5.5 it picks 0.8 over -11 and turns 0.08 per frame.
        rot_vel = (MOUSE_PRESSED) ? (12 - tri.getAdjacent())*(click_vel < -0.75f? 0.012f : 0.003f) : minAbs(-playerRig.Rotation.z*2.5f*0.8f,6.3f - playerRig.Rotation.z)*0.1f;
        
        // Subtracts a full turn so z stays near 0 to 6.28 and the released correction stays small.
        if(playerRig.Rotation.z > 6.28f){
            playerRig.Rotation -= Vector3.Back * 6.28f;
        }
        playerRig.Rotation += Vector3.Back * rot_vel;

        hooks.Rotation = new Vector3(0,0,tri.getTheta());
        // A negative angle means adjacent has gone below 0, so the anchor is now behind the
        // player. Adding 180 flips the hooks into the upper-left quadrant so they still point up
        // at it.
        if(hooks.RotationDegrees.z < 0){
            hooks.RotationDegrees += new Vector3(0,0,180);
        }
        // The hook length eases toward the hypotenuse by at most 80 per frame, and the offset
        // below grows with the length.
        hookr.Scale = new Vector3(Godot.Mathf.MoveToward(hookr.Scale.x, tri.getHypotenuse(), 80), 1,1);
        hookr.Translation = new Vector3( hookr.Scale.x * 0.05f,0,0.8f);
        hookl.Scale = hookr.Scale;
        hookl.Translation = new Vector3(hookr.Translation.x, 0.25f, -0.8f);
        
        // MOUSE_PRESSED is checked too, because LogicLayer may already have cancelled this press.
        if (MOUSE_JUST_PRESSED  && MOUSE_PRESSED)
        {
            sfx_hookshot.Play(0);
        }
        
    }
    public override void StickApparel()
    {
        // Each GlobalTransform assignment replaces the whole transform, so the rotation and 1.1
        // scale tweaks that follow don't build up across frames.
        omdg.GlobalTransform = (rootBoneAtch.GlobalTransform).Translated(Vector3.Down);
        hooks.Translation = hookBone.GlobalTransform.origin;
        omdg_sideL.GlobalTransform = (rootBoneAtch.GlobalTransform).Translated(new Vector3(0.8f,-1.25f,0.55f));
        omdg_sideL.Rotation += Vector3.Back * 0.45f;
        omdg_sideL.Scale *= 1.1f;
        omdg_sideR.GlobalTransform = (rootBoneAtch.GlobalTransform).Translated(new Vector3(0.8f,-1.25f,-0.55f));
        omdg_sideR.Rotation += Vector3.Back * 0.30f;
        omdg_sideR.Scale *= 1.1f;

        omdg_handleR.GlobalTransform = armRBoneAtch.GlobalTransform;
        omdg_handleL.GlobalTransform = armLBoneAtch.GlobalTransform;


    }

    public override void _ExitTree()
    {
        base._ExitTree();
        Game.ExtraGameSpeed = 0;
    }
}
