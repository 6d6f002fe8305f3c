/*
 * Corpse left behind when the player dies. Play picks a launch force from the cause of death and
 * the body's height, then starts the matching animation. applyForces pushes the body with that
 * force and a random torque, and each physics step scrolls the body with the backdrop.
 */
using Godot;
using static Godot.Mathf;
public class DeadBody : RigidBody
{
    
    public Spatial electrocute;
    public AnimationPlayer animPlayer;
    public Vector3 force;
    public Vector3 torque = Vector3.Zero;

    public override void _Ready()
    {
        electrocute = GetNode<Spatial>("ColShape/Corpse/ElectrocuteEfx");
        // Made top-level so the effect no longer follows the body's transform; _PhysicsProcess
        // copies the body's Translation into it instead.
        electrocute.SetAsToplevel(true);
        animPlayer = GetNode <AnimationPlayer>("AnimationPlayer");
        SetAsToplevel(true);
    }
    public void applyForces()
    {
        RotationDegrees = new Vector3(90,20,0);
        AddCentralForce(force);
        AddTorque(RotationDegrees * (1 + (GD.Randf()*2)));
        GD.Print(force);
    }


    public void Play(string cause){
        // Height and game speed scale the launch, with a floor of 0.2: at y 7 and game speed 2 the
        // ratio is 1, and at y 0 it is 0.2.
        float horzForceRatio = Max((Translation.y/7) * (Game.getGameSpeed()*0.5f),0.2f);

        switch (cause)
        {
            case "Rocket":
            if(Translation.y < 2){
                Translation = Translation + Vector3.Up*2;
                force = new Vector3(2200f,3000f,0) * horzForceRatio;
            }else{
                force = new Vector3(2200f,-1000f,0) * horzForceRatio;
            }
            break;
            case "Electrocute":
            case "Laser":
                // The force computed here is only applied when applyForces runs.
                force = new Vector3(400f,-360f,0) * Game.getGameSpeed();
            break;
        }
        
        torque = Rotation;
        

        animPlayer.Play(cause, -1, 1, false);
    }

    public override void _PhysicsProcess(float delta)
    {
        electrocute.Translation = Translation;
        // Moves left by the backdrop's scroll each physics step, keeps y between 0 and 20, and
        // pins z to 3.
        Translation = new Vector3(Translation.x - BackdropSpawner.Velocity, Clamp(Translation.y,0,20), 3);

    }
}
