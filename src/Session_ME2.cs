/*
 * The client's second session, a Session_ME of its own.
 */
public class Session_ME2 : Session_ME
{
	private static Session_ME2 instance;

	public static new Session_ME2 gI()
	{
		return instance ?? (instance = new Session_ME2());
	}
}
