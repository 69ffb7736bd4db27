/*
 * Builds the messages the client sends and queues them on the session.
 */
public class Service
{
	public const sbyte LOGIN = -101;

	public const sbyte PORTAL_TICKET = 22;

	public const sbyte FINISH_UPDATE = -38;

	public const sbyte ITEM_MOVE = -40;

	private static Service instance;

	public static Service gI()
	{
		return instance ?? (instance = new Service());
	}

	public void login(string account, string password)
	{
		// Account then password, each as a length-prefixed UTF string. The message is only queued
		// here; the session's sender thread writes it.
		Message m = new Message(LOGIN);
		m.writer().writeUTF(account);
		m.writer().writeUTF(password);
		Session_ME.gI().sendMessage(m);
	}

	public void sendPortalTicket(string ticket)
	{
		Message m = new Message(PORTAL_TICKET);
		m.writer().writeUTF(ticket);
		Session_ME.gI().sendMessage(m);
	}

	public void finishUpdate()
	{
		// An empty payload, so the framed message is just the 5-byte header.
		Session_ME.gI().sendMessage(new Message(FINISH_UPDATE));
	}

	public void getItem(sbyte type, sbyte id)
	{
		// Each value is written as a single byte.
		Message m = new Message(ITEM_MOVE);
		m.writer().writeByte(type);
		m.writer().writeByte(id);
		Session_ME.gI().sendMessage(m);
	}
}
