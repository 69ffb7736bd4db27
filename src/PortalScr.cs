/*
 * The screen shown under the portal overlay while the client moves between servers.
 */
public class PortalScr : mScreen
{
	private static PortalScr instance;

	public static PortalScr gI()
	{
		return instance ?? (instance = new PortalScr());
	}
}
