/*
 * Decides once per frame whether pointer input over the account tabs should be swallowed. A press
 * or hold inside starts a capture that lasts until release, and repeat calls in the same frame
 * reuse the first answer.
 */
namespace Assets.src.g;

public sealed class AccountTabInputCapture
{
	private int frame = -1;
	private bool captured;
	private bool blocked;

	public bool Step(int currentFrame, bool inside, bool down, bool held, bool up)
	{
		if (frame == currentFrame)
		{
			return blocked;
		}
		frame = currentFrame;
		if (inside && (down || held))
		{
			captured = true;
		}
		blocked = captured || (inside && (down || held || up));
		if (up || (!held && !down))
		{
			captured = false;
		}
		return blocked;
	}

	/// <summary>
	/// Resetting frame lets the very next Step run, and that Step blocks.
	/// </summary>
	public void BlockUntilRelease()
	{
		captured = true;
		frame = -1;
	}

	public void Reset()
	{
		captured = blocked = false;
		frame = -1;
	}
}
