/*
 * Wires the main menu: each child of Buttons shows the Windows child with the same name, two link
 * buttons open external pages, and Exit asks for confirmation before calling Game.quitGame.
 */
using System;
using Godot;

public class Menu : Control
{
    public override void _Ready()
    {
        foreach(Button b in GetNode("Buttons").GetChildren()){
            // Binding the button's name lets one handler serve every button.
            b.Connect("pressed",this,"pressed",new Godot.Collections.Array{b.Name});
        }

        //Links
        GetNode<Button>("Links/ItchIO").Connect("pressed", this, "openLink", new Godot.Collections.Array {"https://example-studio.itch.io/"});
        GetNode<Button>("Links/Twitter").Connect("pressed", this, "openLink", new Godot.Collections.Array {"https://twitter.com/example_dev"});
        GetNode<Button>("Exit").Connect("pressed",this,"exitPressed");
    }

    public void exitPressed(){ Global.confirmPopup("Are you sure you want to quit game?",GetViewport().Size * 0.35f,Game.SELF,"quitGame"); }

    public void openLink(String link){ OS.ShellOpen(link); }
    
    public void pressed(String btnName){
        foreach (Godot.Control c in GetNode("Windows").GetChildren()){
            // Shows only the matching window; if none matches, all are hidden.
            c.Visible = c.Name.Equals(btnName);
        }
    }
}
