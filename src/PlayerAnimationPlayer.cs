/*
 * Animation player on the player rig that maps Track values to named animations and plays footstep
 * sounds. Jetpack presentation code calls setCurrentTrack every frame. It retunes playback speed
 * every fourth frame and switches animation only when the requested track differs from the last
 * one. playStep plays one of four footstep sounds unless the player is in the air.
 */
using System;
using Godot;
using static Godot.Mathf;
public class PlayerAnimationPlayer : AnimationPlayer
{
    Track currentTrack;
    public enum Track { Default, Falling, Rising, RunLoop,OMDGRising, SoldierFalling, SoldierRising, SoldierRunLoop }
    AudioStreamPlayer[] stepSFX;
    public void setCurrentTrack(Track t)
    {
        // Playback speed follows game speed within 1.3 to 1.8 and drops by a quarter when
        // sprinting or airborne. At game speed 2 it is 1.8 × 0.75 = 1.35.
        if (Game.getFrame() % 4 == 0)
        {
            PlaybackSpeed = Clamp(Game.getGameSpeed(),1.3f,1.8f);
            if (Game.getGameSpeed() > 1.75f ||  !Game.player.IS_ON_FLOOR)
            {
                PlaybackSpeed *= 0.75f;
            }
            
        }

        // Because of this early return, the sprint or run variant is chosen only when the track
        // changes, not when game speed later crosses 1.75.
        if (currentTrack.Equals(t))
        {
            return; // we're already in that track
        }
        currentTrack = t;
        switch (currentTrack)
        {
            case Track.Falling:
                CurrentAnimation = "Falling";
                break;
            case Track.Rising:
                CurrentAnimation = "Rising";
                break;
            case Track.RunLoop:
                if (Game.getGameSpeed() > 1.75f)
                {
                    CurrentAnimation = "SprintLoop";
                }
                else
                {
                    CurrentAnimation = "RunLoop";

                }
            break;
            case Track.OMDGRising:
                CurrentAnimation = "OMDGRising";
            break;
            case Track.SoldierFalling:
                CurrentAnimation = "SoldierFalling";
            break;
            case Track.SoldierRising:
                CurrentAnimation = "SoldierRising";
            break;
            case Track.SoldierRunLoop:
                if (Game.getGameSpeed() > 1.75f)
                {
                    CurrentAnimation = "SoldierSprintLoop";
                }
                else
                {
                    CurrentAnimation = "SoldierRunLoop";

                }
            break;
            default:
                CurrentAnimation = "Default";
                break;
        }
    }
    
    public override void _Ready()
    {
        stepSFX = new AudioStreamPlayer[]{
            GetNode<AudioStreamPlayer>("FootSteps/step1"),
            GetNode<AudioStreamPlayer>("FootSteps/step2"),
            GetNode<AudioStreamPlayer>("FootSteps/step3"),
            GetNode<AudioStreamPlayer>("FootSteps/step4")
        };
        // Each step stream is cast to Ogg Vorbis, and turning off its loop makes each step play
        // once.
        for (byte ctr = 0; ctr < stepSFX.Length; ctr++)
        {
            ((AudioStreamOGGVorbis)stepSFX[ctr].Stream).Loop = false;
        }
    }

    public void playStep(){
        // With no player present, the step still plays.
        if ( Game.player != null && !Game.player.IS_ON_FLOOR){
            return;
        }
        // Picks one of the steps. This assumes TrueRand's upper bound is exclusive.
        int choice = Global.TrueRand(0, stepSFX.Length);
        stepSFX[choice].Playing = true;
    }
}
