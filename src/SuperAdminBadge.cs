/*
 * Marks the server owner's character, whose badge is drawn above the head.
 */
public static class SuperAdminBadge
{
	public static int OwnerId = -1;

	public static bool IsPlayerOwner(Char c)
	{
		return c != null && OwnerId >= 0 && c.charID == OwnerId;
	}
}
