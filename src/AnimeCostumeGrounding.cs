/*
 * Computes a vertical correction for three specific costumes in pose 0 or 1, returning 0 for every
 * other combination.
 */
using UnityEngine;

public static class AnimeCostumeGrounding
{
	public static int StandingOffset(int head, int body, int leg, int pose, int icon, int partDy)
	{
		int offset = head - 2020;
		// Only heads 2020, 2023 and 2026 pass, with body and leg following consecutively.
		if (offset < 0 || offset > 6 || offset % 3 != 0 || body != head + 1 || leg != head + 2 || (pose != 0 && pose != 1))
		{
			return 0;
		}
		int set = offset / 3;
		// The required icons are 32021, 32040 and 32059 for the three heads.
		if (icon != 32021 + 19 * set)
		{
			return 0;
		}
		float baseline = ((set == 0) ? 103.75f : 103.25f);
		return Mathf.RoundToInt(2f + Char.CharInfo[pose][2][2] - partDy - baseline);
	}
}
