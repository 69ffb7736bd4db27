/*
 * Handles the server's messages on the main thread, in the order Main drains them, and the lost
 * or failed connection. Each command goes to the part of the client that owns it; the command
 * numbers are listed in the README.
 */
public class Controller
{
	/// <summary>
	/// Login success: the payload is the character's id (int), name (UTF) and head, body and leg
	/// (shorts), read in that order. The loading flags it sets stay on until GAME_READY clears
	/// them.
	/// </summary>
	public const sbyte LOGIN_OK = -30;

	public const sbyte GAME_READY = -24;

	public const sbyte WAIT_LOGIN = 122;

	public const sbyte SERVER_DIALOG = -26;

	public const sbyte CREATE_CHAR = 2;

	public const sbyte PORTAL = 21;

	public const sbyte EXTENSION = 120;

	public const sbyte LOI_LONG = 121;

	public const sbyte BOX_OPEN = 123;

	private static Controller instance;

	public static volatile bool isConnectOK;

	public static volatile bool isConnectionFail;

	public static volatile bool isDisconnected;

	public static bool isLoadingData;

	public static bool isStopReadMessage;

	public static Controller gI()
	{
		return instance ?? (instance = new Controller());
	}

	/// <summary>
	/// Each msg.reader() call returns the same reader, so the reads in each case consume the
	/// payload in sequence. Reordering a read shifts every later field. Commands that match no case
	/// are only observed and otherwise ignored.
	/// </summary>
	public void onMessage(Message msg)
	{
		NativeLoginDiagnostics.Observe(msg.command);
		switch (msg.command)
		{
		case LOGIN_OK:
		{
			Char me = Char.myCharz();
			me.charID = msg.reader().readInt();
			me.cName = msg.reader().readUTF();
			me.head = msg.reader().readShort();
			me.body = msg.reader().readShort();
			me.leg = msg.reader().readShort();
			GameCanvas.isLoading = true;
			isLoadingData = true;
			ServerPortal.onLoginOk();
			break;
		}
		case GAME_READY:
			// The map id (short), zone (byte) and position (two shorts) are read before
			// loadCamera, which centres on the character's cx and cy and so needs them set first.
			TileMap.mapID = msg.reader().readShort();
			TileMap.zoneID = msg.reader().readByte();
			Char.myCharz().cx = msg.reader().readShort();
			Char.myCharz().cy = msg.reader().readShort();
			GameCanvas.isLoading = false;
			isLoadingData = false;
			Char.isLoadingMap = false;
			LoginScr.timeLogin = 0;
			GameScr.loadCamera(true, -1, -1);
			GameScr.gI().switchToMe();
			Res.outz("[GAME] " + Char.myCharz().cName + " is on map " + TileMap.mapID + " of " + GameMidlet.IP + ":" + GameMidlet.PORT);
			ServerPortal.onGameScrReady();
			break;
		case WAIT_LOGIN:
		{
			int seconds = msg.reader().readByte();
			// When the portal does not take the wait, the login retry is scheduled at least one
			// second ahead. For example, 0 seconds becomes 1 × 1000 ms from now.
			if (!ServerPortal.onWaitLogin(seconds))
			{
				ServerListScreen.waitToLogin = true;
				ServerListScreen.tWaitToLogin = mSystem.currentTimeMillis() + System.Math.Max(1, seconds) * 1000L;
			}
			break;
		}
		case SERVER_DIALOG:
		{
			string text = msg.reader().readUTF();
			// The ServerPortal hooks return true when they have handled the message. Only when a
			// hook returns false does the client's own default (a dialog or a log line) run.
			if (!ServerPortal.onServerDialog(text))
			{
				GameCanvas.startOKDlg(text);
			}
			break;
		}
		case CREATE_CHAR:
			if (!ServerPortal.onCreateChar())
			{
				Res.outz("[LOGIN] the server asks to create a character");
			}
			break;
		case PORTAL:
			ServerPortal.begin(msg);
			break;
		case EXTENSION:
			// The costume catalog receives an extension message only if KimThanPhapTuong did not
			// claim it.
			if (!KimThanPhapTuong.TryReceive(msg))
			{
				AnimeCostumeCatalog.Receive(msg);
			}
			break;
		case LOI_LONG:
			LoiLongVisuals.Receive(msg);
			break;
		case BOX_OPEN:
			if (!RingStorageClient.ReadBoxOpen(msg, GameCanvas.panel))
			{
				GameCanvas.panel.show();
			}
			break;
		}
	}

	public void onConnectionLost(string reason)
	{
		// Unless the portal claims the failure, the client returns to the server screen and shows
		// the lost-server dialog.
		if (!ServerPortal.onFail(reason))
		{
			GameCanvas.instance.doResetToLoginScr(GameCanvas.serverScreen);
			GameCanvas.startOKDlg(mResources.maychutathoacmatsong);
		}
	}
}
