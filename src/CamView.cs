/*
 * Each physics frame eases the camera's pitch toward a value from the player's VPOS and its yaw
 * toward one from Game.ExtraGameSpeed, keeping roll at zero.
 */
using Godot;

public class CamView : Camera
{
    public override void _PhysicsProcess(float delta)
    {
        base._PhysicsProcess(delta);
        Vector3 rot = Vector3.Zero;

        if(Game.player != null)
        {
             // With VPOS 14 pitch targets ((15/15)-0.5)*0.4 = 0.2 degrees; with ExtraGameSpeed
             // 0.75 yaw targets -4 degrees.
             rot = new Vector3((((Game.player.VPOS + 1) / 15) - 0.5f) * 0.4f, ((Game.ExtraGameSpeed / 0.75f)) * -4f, 0);
        }
        float spd = 0.3f;
        RotationDegrees = new Vector3(
            Mathf.Lerp(RotationDegrees.x, rot.x, spd),
            Mathf.Lerp(RotationDegrees.y, rot.y, spd),
            0
        );
    }
}
