using Godot;
using System;

/// <summary>
/// Plays a looping background playlist whose track and position carry over when the scene reloads.
/// </summary>
public class SoundMaster : Node
{
	private static AudioStreamMP3[] tracks = {
		ResourceLoader.Load<AudioStreamMP3>("res://Sound/ost/Bratador-AmogusDrip.mp3"),
		ResourceLoader.Load<AudioStreamMP3>("res://Sound/ost/Bratador-AmogusDrip3.mp3"),
		ResourceLoader.Load<AudioStreamMP3>("res://Sound/ost/Bratador-AmogusDrip4.mp3"),
	};
	private static AudioStreamMP3 currentTrack = tracks[0];
	private static int trackidx = 0;
	private static float trackPosition = 0; //Set if scene is refreshed

	private static SoundMaster self;
	private AudioStreamPlayer bgm;

	public override void _Ready(){
		// Only one instance may exist at a time; _ExitTree clears self so a reloaded scene can
		// register again.
		if(self != null){ //should only be one instance in game
			throw new Exception("SoundMaster should be a single instance only");
		}
		self = this;

		bgm = GetNode<AudioStreamPlayer>("bgm");
		bgm.Connect("finished",this,"nextMusic");

    bgm.Stream = currentTrack;
    // Resumes from the position saved in _ExitTree so a scene reload does not restart the track.
    bgm.Play(trackPosition); //In case trackPosition is uses
	}

	public void nextMusic(){
    GD.Print("loading next music");
		trackidx = (trackidx + 1) % tracks.Length;
		currentTrack = tracks[trackidx];
		bgm.Stream = currentTrack;
		bgm.Playing = true;
	}

	public override void _ExitTree(){ //save trackPosition
		self = null;
		trackPosition = bgm.GetPlaybackPosition();
	}

  public override void _PhysicsProcess(float delta){
    // Pauses the music while bus 2 is muted.
    bgm.StreamPaused = AudioServer.IsBusMute(2); //if music bus is mute, set music to pause
  }
}
