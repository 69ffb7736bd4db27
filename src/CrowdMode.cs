/*
 * The crowded-map option: while it is on, other players' auras are hidden.
 */
public static class CrowdMode
{
	public static bool Enabled;

	public static bool HideAura(Char c)
	{
		return Enabled && c != null && !c.me;
	}
}
