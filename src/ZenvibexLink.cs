/*
 * Opens an external channel page when pressed, places its parent panel near the bottom-right
 * corner, and fades the panel out while bus 2 (music) is muted.
 */
using Godot;

public class ZenvibexLink : TextureButton
{
    Panel container;
    public override void _Ready()
    {
        Connect("pressed",this,"openLink");
        container = GetParent<Panel>();
        // A 1280x720 viewport and a 200x100 panel give (1080,570).
        container.RectPosition = GetViewport().Size - container.RectSize * new Vector2(1,1.5f);
    }

    public void openLink(){
        OS.ShellOpen("https://www.youtube.com/channel/EXAMPLE_CHANNEL_ID");
    }

     public override void _PhysicsProcess(float delta)
     {
         // Moves 20% of the way to the target alpha each frame.
         container.Modulate = new Color(1,1,1,
            Mathf.Lerp(container.Modulate.a, AudioServer.IsBusMute(2) ?  0 : 1, .2f));
     }

}
