// Stand-in for the Godot 3 engine's C# API (no engine here): 2D controls, the animation player and
// the audio player. Nothing is drawn or heard; each keeps the state that scripts set and read.
namespace Godot
{
    public class CanvasItem : Node
    {
        bool visible = true;
        public Color Modulate { get; set; } = new Color(1, 1, 1, 1);
        public bool ShowBehindParent { get; set; }

        /// <summary>Hiding emits "hide".</summary>
        public bool Visible
        {
            get => visible;
            set
            {
                if (visible == value) return;
                visible = value;
                EmitSignal("visibility_changed");
                if (!value) EmitSignal("hide");
            }
        }

        public void Hide() => Visible = false;
        public void Show() => Visible = true;
        public bool IsVisibleInTree() => Visible && (GetParent() as CanvasItem)?.IsVisibleInTree() != false;
    }

    public class Control : CanvasItem
    {
        public Vector2 RectPosition { get; set; }
        public Vector2 RectSize { get; set; }
        public Vector2 RectScale { get; set; } = Vector2.One;
        public Theme Theme { get; set; }

        public Vector2 RectGlobalPosition
        {
            // Adds up only the RectPosition of each Control parent. Godot works the global
            // position out from the whole canvas transform, so there a parent's RectScale, and the
            // offset of any parent that is not a Control, count as well.
            get => GetParent() is Control c ? c.RectGlobalPosition + RectPosition : RectPosition;
            set => RectPosition = GetParent() is Control c ? value - c.RectGlobalPosition : value;
        }

        public void SetPosition(Vector2 position, bool keepMargins = false) => RectPosition = position;
    }

    public class Label : Control
    {
        public enum AlignEnum { Left, Center, Right, Fill }
        public enum VAlign { Top, Center, Bottom, Fill }
        public string Text { get; set; } = "";
        public AlignEnum Align { get; set; }
        public VAlign Valign { get; set; }
    }

    public abstract class BaseButton : Control
    {
        bool pressed;
        public bool Disabled { get; set; }
        public bool ToggleMode { get; set; }

        /// <summary>As in Godot 3, a toggle button that changes state emits "toggled".</summary>
        public bool Pressed
        {
            get => pressed;
            set
            {
                if (pressed == value) return;
                pressed = value;
                if (ToggleMode) EmitSignal("toggled", value);
            }
        }
    }

    public class Button : BaseButton
    {
        public string Text { get; set; } = "";
    }

    public class TextureButton : BaseButton { }

    public class OptionButton : Button
    {
        public int Selected { get; set; } = -1;
        /// <summary>
        /// Only the index is kept; this stub has no items. In Godot, select also sets the button's
        /// text and icon to those of the item.
        /// </summary>
        public void Select(int idx) => Selected = idx;
    }

    public class ColorRect : Control
    {
        public Color Color { get; set; } = new Color(1, 1, 1, 1);
    }

    public class Panel : Control { }
    public class VBoxContainer : Control { }

    public class TextureRect : Control
    {
        public Texture Texture { get; set; }
    }

    public class ScrollContainer : Control
    {
        public int ScrollVertical { get; set; }
    }

    /// <summary>Hidden until PopupCentered shows it; the host's confirm and cancel close it ("hide").</summary>
    public class ConfirmationDialog : Control
    {
        public string WindowTitle { get; set; } = "";
        public string DialogText { get; set; } = "";
        public bool PopupExclusive { get; set; }
        public bool Resizable { get; set; }
        public ConfirmationDialog() { Visible = false; }

        public void PopupCentered(Vector2 size = default)
        {
            if (size != Vector2.Zero) RectSize = size;
            if (GetViewport() != null) RectPosition = (GetViewport().Size - RectSize) * 0.5f;
            Visible = true;
        }
    }

    /// <summary>Keeps the animation that plays and its position; no tracks are applied.</summary>
    public class AnimationPlayer : Node
    {
        public string CurrentAnimation
        {
            get => currentAnimation;
            set { currentAnimation = value; CurrentAnimationPosition = 0; playing = value != ""; }
        }
        string currentAnimation = "";
        bool playing;
        public float CurrentAnimationPosition { get; private set; }
        public float PlaybackSpeed { get; set; } = 1;
        public float PlaybackDefaultBlendTime { get; set; }

        /// <summary>
        /// customBlend, customSpeed and fromEnd are ignored. In Godot, customSpeed scales the
        /// playback and fromEnd starts at the end.
        /// </summary>
        public void Play(string name = "", float customBlend = -1, float customSpeed = 1, bool fromEnd = false)
        {
            if (name != "" && name != currentAnimation) CurrentAnimation = name;
            playing = currentAnimation != "";
        }

        /// <summary>
        /// There is no animation length here, so the position keeps growing while playing: it never
        /// loops or stops and never emits animation_finished, which Godot emits at the end of a
        /// non-looping animation.
        /// </summary>
        public void Advance(float delta) { if (playing) CurrentAnimationPosition += delta * PlaybackSpeed; }
        public void Seek(float seconds, bool update = false) => CurrentAnimationPosition = seconds;
    }

    /// <summary>Plays no sound: the playback position runs with the frames. Blank streams have no length, so none finishes.</summary>
    public class AudioStreamPlayer : Node
    {
        float position;
        public AudioStream Stream { get; set; }
        public float VolumeDb { get; set; }
        public float PitchScale { get; set; } = 1;
        public bool StreamPaused { get; set; }

        bool playing;
        public bool Playing
        {
            get => playing;
            set { if (value) Play(); else Stop(); }
        }

        public void Play(float fromPosition = 0) { playing = true; position = fromPosition; }
        public void Stop() { playing = false; position = 0; }
        public float GetPlaybackPosition() => position;

        internal void Advance(float delta)
        {
            if (!playing || StreamPaused) return;
            position += delta * PitchScale;
        }

        internal override void _StubBlank() => Stream = new AudioStreamOGGVorbis();
    }
}
