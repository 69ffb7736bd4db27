/*
 * The server list. GetServerList parses the list format ("label:host:port:lang" entries, then two
 * trailing fields, the last the selected index) into names, hosts and ports, selects that index
 * and saves the list. The default list is the linkDefault setting, which points at this machine.
 * testConnect is 2 once the session has connected; waitToLogin asks for a login once connected and
 * tWaitToLogin has passed.
 */
public class ServerListScreen : mScreen
{
	public static string linkDefault = "Local:127.0.0.1:14445:0,0,0";

	public static string[] nameServer;

	public static string[] address;

	public static int[] port;

	public static int ipSelect;

	public static int testConnect = -1;

	public static bool waitToLogin;

	public static long tWaitToLogin;

	public static bool isAutoConect;

	public static void GetServerList(string list)
	{
		string[] parts = Res.split(list.Trim(), ",", 0);
		int count = parts.Length - 2;
		System.Collections.Generic.List<string[]> entries = new System.Collections.Generic.List<string[]>();
		for (int i = 0; i < count; i++)
		{
			string[] endpoint = Res.split(parts[i].Trim(), ":", 0);
			if (endpoint.Length >= 3)
			{
				entries.Add(endpoint);
			}
		}
		nameServer = new string[entries.Count];
		address = new string[entries.Count];
		port = new int[entries.Count];
		for (int i = 0; i < entries.Count; i++)
		{
			nameServer[i] = entries[i][0].Trim();
			address[i] = entries[i][1].Trim();
			int.TryParse(entries[i][2].Trim(), out port[i]);
		}
		int selected;
		if (count >= 0 && int.TryParse(parts[parts.Length - 1].Trim(), out selected) && selected >= 0 && selected < entries.Count)
		{
			ipSelect = selected;
		}
		Rms.saveRMSString("serverlist", list);
	}

	/// <summary>
	/// Reads the saved list, or the default one, and the saved selection, and points GameMidlet at
	/// the selected server.
	/// </summary>
	public static void loadServerList()
	{
		string saved = Rms.loadRMSString("serverlist");
		if (!string.IsNullOrEmpty(saved))
		{
			linkDefault = saved;
		}
		GetServerList(linkDefault);
		int selected = Rms.loadRMSInt("svselect");
		if (selected >= 0 && selected < address.Length)
		{
			ipSelect = selected;
		}
		if (ipSelect < address.Length)
		{
			GameMidlet.IP = address[ipSelect];
			GameMidlet.PORT = port[ipSelect];
			LoginScr.serverName = nameServer[ipSelect];
		}
	}

	public override void paint(mGraphics g)
	{
		base.paint(g);
		for (int i = 0; nameServer != null && i < nameServer.Length; i++)
		{
			(i == ipSelect ? mFont.tahoma_7b_yellow : mFont.tahoma_7_white).drawString(g, nameServer[i], GameCanvas.w / 2, 40 + i * 16, mFont.CENTER);
		}
	}
}
