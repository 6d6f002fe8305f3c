/*
 * Scrolls by vertical mouse motion while a button is held, so drags scroll the content; the static
 * fields are shared by every instance.
 */
using Godot;

public class ScrollTouch : ScrollContainer
{
	private static bool MOUSE_PRESS;
	private static int MOUSE_Y_MOTION;
	public override void _Ready()
	{
	}

	public override void _Input(InputEvent ev)
	{
		if (ev is InputEventMouseButton)
		{
			MOUSE_PRESS = (ev as InputEventMouseButton).Pressed;
		}
		else
		{
			if (ev is InputEventMouseMotion && MOUSE_PRESS)
			{
				MOUSE_Y_MOTION = (int)(ev as InputEventMouseMotion).Relative.y;
				// Dragging up 10 px gives Relative.y -10 and raises ScrollVertical by 10.
				ScrollVertical -= MOUSE_Y_MOTION;
			}
			else
			{
				MOUSE_Y_MOTION = 0;
			}
		}

	}
}
