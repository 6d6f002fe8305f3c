using Godot;

/// <summary>
/// Hides this node once time drops below zero, after 31 physics frames from 30.
/// </summary>
public class Loader : Spatial
{
    public int time = 30;

    public override void _PhysicsProcess(float delta)
    {
        time--;
        if(time < 0){
            Visible = false;
        }
    }
}
