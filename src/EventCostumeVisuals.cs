/*
 * Icons of event costumes that the client keeps as private portraits: the portrait of head 2053.
 */
public static class EventCostumeVisuals
{
	public static bool IsIcon(int id)
	{
		return id == 22021;
	}
}
