/*
 * The endpoint and language of the server the client dials; the server list and the portal set
 * them.
 */
public class GameMidlet
{
	public static string IP = "127.0.0.1";

	public static int PORT = 14445;

	public static int LANGUAGE;
}
