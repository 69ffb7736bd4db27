/*
 * Tracks an account tab menu that eases open or shut over 0.16 seconds and closes itself after
 * three idle seconds. Every method takes the current time, and the idle collapse happens only when
 * Tick or Toggle runs.
 */
using System;

namespace Assets.src.g;

public sealed class AccountTabMenuState
{
	public const float IdleSeconds = 3f;
	public const float AnimationSeconds = 0.16f;

	private bool isExpanded;
	private float changedAt;
	private float from;
	private float deadline;

	public bool Expanded
	{
		get
		{
			return isExpanded;
		}
		private set
		{
			isExpanded = value;
		}
	}

	public float Progress(float now)
	{
		float t = Math.Clamp((now - changedAt) / AnimationSeconds, 0f, 1f);
		// Cubic ease-out: halfway through, 0.5 becomes 1 - 0.125 = 0.875.
		t = 1f - (1f - t) * (1f - t) * (1f - t);
		return from + ((Expanded ? 1 : 0) - from) * t;
	}

	private void Set(bool expanded, float now)
	{
		// Restarting from the on-screen progress keeps a reversal in mid-animation from jumping.
		from = Progress(now);
		changedAt = now;
		Expanded = expanded;
		if (expanded)
		{
			deadline = now + IdleSeconds;
		}
	}

	public void Toggle(float now)
	{
		Tick(now);
		Set(!Expanded, now);
	}

	public void Touch(float now)
	{
		if (Expanded)
		{
			deadline = now + IdleSeconds;
		}
	}

	public void Tick(float now)
	{
		if (Expanded && now >= deadline)
		{
			Set(expanded: false, now);
		}
	}

	public void Collapse(float now)
	{
		if (Expanded)
		{
			Set(expanded: false, now);
		}
	}

	public void Reset()
	{
		Expanded = false;
		from = changedAt = deadline = 0f;
	}
}
