/*
 * Supplies small client helpers: a fixed table from Unity key codes to the game's integer key
 * codes, a thin random-number wrapper, resource loading rooted at Main.res, a class data record,
 * and a login watchdog. LoginAttemptStatus holds the counters for one attempt.
 * NativeLoginDiagnostics owns the single shared instance plus a failure string, and drives it
 * through four calls: Begin when an attempt starts, Observe for each received command, Failed for
 * exceptions and Update for periodic checks. Update ends the attempt quietly on success or when
 * nothing is pending. On a stall it closes both sessions, writes a report file and shows a dialog
 * with a short code.
 */
using System;
using System.Runtime.CompilerServices;
using UnityEngine;
using UnityEngine.Video;
using System.Collections;
using Assets.src.g;

/// <summary>
/// Fixed lookup from Unity KeyCode to the game's integer key codes, filled once by the static
/// constructor and only read afterwards.
/// </summary>
[OPS.Obfuscator.Attribute.NotObfuscatedCauseAttribute("Class: Because of some type skipping settings.")]
[OPS.Obfuscator.Attribute.NotObfuscatedCauseAttribute("Namespace: Because of some type skipping settings.")]
[OPS.Obfuscator.Attribute.NotObfuscatedCauseAttribute("Namespace: Obfuscator Free is used.")]
public class MyKeyMap
{
	[OPS.Obfuscator.Attribute.NotObfuscatedCauseAttribute("Because of some type skipping settings.")]
	private static Hashtable h;

	static MyKeyMap()
	{
		h = new Hashtable();
		// Letters A to Z map to 97 to 122 in order, and top-row digits 0 to 9 map to 48 to 57.
		// Hashtable.Add throws on a repeated key, so each KeyCode may appear only once here.
		h.Add(KeyCode.A, 97);
		h.Add(KeyCode.B, 98);
		h.Add(KeyCode.C, 99);
		h.Add(KeyCode.D, 100);
		h.Add(KeyCode.E, 101);
		h.Add(KeyCode.F, 102);
		h.Add(KeyCode.G, 103);
		h.Add(KeyCode.H, 104);
		h.Add(KeyCode.I, 105);
		h.Add(KeyCode.J, 106);
		h.Add(KeyCode.K, 107);
		h.Add(KeyCode.L, 108);
		h.Add(KeyCode.M, 109);
		h.Add(KeyCode.N, 110);
		h.Add(KeyCode.O, 111);
		h.Add(KeyCode.P, 112);
		h.Add(KeyCode.Q, 113);
		h.Add(KeyCode.R, 114);
		h.Add(KeyCode.S, 115);
		h.Add(KeyCode.T, 116);
		h.Add(KeyCode.U, 117);
		h.Add(KeyCode.V, 118);
		h.Add(KeyCode.W, 119);
		h.Add(KeyCode.X, 120);
		h.Add(KeyCode.Y, 121);
		h.Add(KeyCode.Z, 122);
		h.Add(KeyCode.Alpha0, 48);
		h.Add(KeyCode.Alpha1, 49);
		h.Add(KeyCode.Alpha2, 50);
		h.Add(KeyCode.Alpha3, 51);
		h.Add(KeyCode.Alpha4, 52);
		h.Add(KeyCode.Alpha5, 53);
		h.Add(KeyCode.Alpha6, 54);
		h.Add(KeyCode.Alpha7, 55);
		h.Add(KeyCode.Alpha8, 56);
		h.Add(KeyCode.Alpha9, 57);
		h.Add(KeyCode.Space, 32);
		h.Add(KeyCode.F1, -21);
		h.Add(KeyCode.F2, -22);
		h.Add(KeyCode.Equals, -25);
		h.Add(KeyCode.Minus, 45);
		h.Add(KeyCode.F3, -23);
		h.Add(KeyCode.UpArrow, -1);
		h.Add(KeyCode.DownArrow, -2);
		h.Add(KeyCode.LeftArrow, -3);
		h.Add(KeyCode.RightArrow, -4);
		h.Add(KeyCode.Backspace, -8);
		h.Add(KeyCode.Return, -5);
		h.Add(KeyCode.Period, 46);
		h.Add(KeyCode.At, 64);
		h.Add(KeyCode.Tab, -26);
		// KeypadEnter shares -5 with Return, so code reading these values cannot tell the two
		// Enter keys apart.
		h.Add(KeyCode.KeypadEnter, -5);
		h.Add(KeyCode.Comma, 44);
	}

	[OPS.Obfuscator.Attribute.NotObfuscatedCauseAttribute("Because of some type skipping settings.")]
	public static int map(KeyCode k)
	{
		// A Hashtable indexer returns null for a missing key instead of throwing, so any unlisted
		// key, such as F4, maps to 0. The cast unboxes the stored int.
		object obj = h[k];
		return obj == null ? 0 : (int)obj;
	}
}

/// <summary>
/// Wraps one System.Random created with the runtime's default seed; the public field exposes the
/// full Random API.
/// </summary>
[OPS.Obfuscator.Attribute.NotObfuscatedCauseAttribute("Class: Because of some type skipping settings.")]
[OPS.Obfuscator.Attribute.NotObfuscatedCauseAttribute("Namespace: Because of some type skipping settings.")]
[OPS.Obfuscator.Attribute.NotObfuscatedCauseAttribute("Namespace: Obfuscator Free is used.")]
public class MyRandom
{
	[OPS.Obfuscator.Attribute.NotObfuscatedCauseAttribute("Because of some type skipping settings.")]
	public System.Random r;

	public MyRandom()
	{
		this.r = new System.Random();
	}

	[OPS.Obfuscator.Attribute.NotObfuscatedCauseAttribute("Because of some type skipping settings.")]
	public int nextInt()
	{
		// Returns a value from 0 up to, but not including, int.MaxValue.
		return this.r.Next();
	}

	[OPS.Obfuscator.Attribute.NotObfuscatedCauseAttribute("Because of some type skipping settings.")]
	public int nextInt(int a)
	{
		// Result lies in 0 to a-1, so a = 6 gives 0 to 5; a = 0 returns 0, and a negative a makes
		// Random throw ArgumentOutOfRangeException.
		return this.r.Next(a);
	}
}

[OPS.Obfuscator.Attribute.NotObfuscatedCauseAttribute("Class: Because of some type skipping settings.")]
[OPS.Obfuscator.Attribute.NotObfuscatedCauseAttribute("Namespace: Because of some type skipping settings.")]
[OPS.Obfuscator.Attribute.NotObfuscatedCauseAttribute("Namespace: Obfuscator Free is used.")]
public class MyStream
{
	[OPS.Obfuscator.Attribute.NotObfuscatedCauseAttribute("Because of some type skipping settings.")]
	public static DataInputStream readFile(string path)
	{
		// Callers pass a path relative to Main.res.
		path = Main.res + path;
		try
		{
			return DataInputStream.getResourceAsStream(path);
		}
		catch (Exception)
		{
			// Any load error becomes null, so every caller must check the result before reading
			// from it.
			return null;
		}
	}
}

/// <summary>
/// Plain data record for one class: its id, its name and its skill templates.
/// </summary>
[OPS.Obfuscator.Attribute.NotObfuscatedCauseAttribute("Class: Because of some type skipping settings.")]
[OPS.Obfuscator.Attribute.NotObfuscatedCauseAttribute("Namespace: Because of some type skipping settings.")]
[OPS.Obfuscator.Attribute.NotObfuscatedCauseAttribute("Namespace: Obfuscator Free is used.")]
public class NClass
{
	[OPS.Obfuscator.Attribute.NotObfuscatedCauseAttribute("Because of some type skipping settings.")]
	public int classId;

	[OPS.Obfuscator.Attribute.NotObfuscatedCauseAttribute("Because of some type skipping settings.")]
	public string name;

	[OPS.Obfuscator.Attribute.NotObfuscatedCauseAttribute("Because of some type skipping settings.")]
	public SkillTemplate[] skillTemplates;
}

/// <summary>
/// State of one login attempt: millisecond timestamps, the last command number, packet and byte
/// counters, and two milestone flags that Code turns into a stage code.
/// </summary>
[OPS.Obfuscator.Attribute.NotObfuscatedCauseAttribute("Class: Because of some type skipping settings.")]
[OPS.Obfuscator.Attribute.NotObfuscatedCauseAttribute("Namespace: Because of some type skipping settings.")]
[OPS.Obfuscator.Attribute.NotObfuscatedCauseAttribute("Namespace: Obfuscator Free is used.")]
public sealed class LoginAttemptStatus
{
	[OPS.Obfuscator.Attribute.NotObfuscatedCauseAttribute("Because of some type skipping settings.")]
	public volatile bool Active;

	[OPS.Obfuscator.Attribute.NotObfuscatedCauseAttribute("Because of some type skipping settings.")]
	public long Started;

	[OPS.Obfuscator.Attribute.NotObfuscatedCauseAttribute("Because of some type skipping settings.")]
	public long LastPacket;

	[OPS.Obfuscator.Attribute.NotObfuscatedCauseAttribute("Because of some type skipping settings.")]
	public int LastCommand;

	[OPS.Obfuscator.Attribute.NotObfuscatedCauseAttribute("Because of some type skipping settings.")]
	public int Packets;

	[OPS.Obfuscator.Attribute.NotObfuscatedCauseAttribute("Because of some type skipping settings.")]
	public int LastBytes;

	[OPS.Obfuscator.Attribute.NotObfuscatedCauseAttribute("Because of some type skipping settings.")]
	public bool DataSeen;

	[OPS.Obfuscator.Attribute.NotObfuscatedCauseAttribute("Because of some type skipping settings.")]
	public bool MapSeen;

	[OPS.Obfuscator.Attribute.NotObfuscatedCauseAttribute("Because of some type skipping settings.")]
	public void Begin(long now)
	{
		Started = LastPacket = now;
		LastCommand = 0;
		Packets = 0;
		// Snapshot of the received-byte counter; Progress compares against it to detect new
		// incoming data.
		LastBytes = Session_ME.recvByteCount;
		DataSeen = MapSeen = false;
		// Set last, after every other field is reset, so a reader that sees true through the
		// volatile field also sees the fresh values.
		Active = true;
	}

	[OPS.Obfuscator.Attribute.NotObfuscatedCauseAttribute("Because of some type skipping settings.")]
	public void Observe(int command, long now)
	{
		// Commands arriving before Begin or after the attempt ends are ignored, which leaves the
		// finished attempt's counters intact for the report.
		if (!Active) return;
		LastPacket = now;
		LastCommand = command;
		++Packets;
		// Commands -87, -28 and -30 set DataSeen, and -24 sets MapSeen. Neither flag is cleared
		// until the next Begin, and together they choose between L3, L4 and L5 in Code.
		if (command == -87 || command == -28 || command == -30) DataSeen = true;
		if (command == -24) MapSeen = true;
	}

	[OPS.Obfuscator.Attribute.NotObfuscatedCauseAttribute("Because of some type skipping settings.")]
	public void Progress(long now)
	{
		int current = Session_ME.recvByteCount;
		// Any growth in received bytes counts as activity and restarts the 30 s silence timer,
		// even before a whole command has been observed.
		if (current == LastBytes) return;
		LastBytes = current;
		LastPacket = now;
	}

	[OPS.Obfuscator.Attribute.NotObfuscatedCauseAttribute("Because of some type skipping settings.")]
	public bool Expired(long now)
	{
		// Example: with a start at 0, last activity at 5000 and now at 35000, there are 30000 ms
		// of silence, so this returns true although the 35000 ms total is far below 600000.
		return Active && (now - LastPacket >= 30000L || now - Started >= 600000L);
	}

	[OPS.Obfuscator.Attribute.NotObfuscatedCauseAttribute("Because of some type skipping settings.")]
	public string Code(bool connected, bool keyReady)
	{
		// Checks run in stage order and the first failing one wins: L1 when not connected, L2 when
		// the key is not ready, L3 when neither milestone arrived, L4 for data without a map, and
		// L5 once the map arrived.
		if (!connected) return "L1";
		if (!keyReady) return "L2";
		if (!MapSeen) return DataSeen ? "L4" : "L3";
		return "L5";
	}
}

/// <summary>
/// Static front end around the single shared LoginAttemptStatus. As written, Enabled returns false,
/// so only the log line in Failed has any effect.
/// </summary>
[OPS.Obfuscator.Attribute.NotObfuscatedCauseAttribute("Class: Because of some type skipping settings.")]
[OPS.Obfuscator.Attribute.NotObfuscatedCauseAttribute("Namespace: Because of some type skipping settings.")]
[OPS.Obfuscator.Attribute.NotObfuscatedCauseAttribute("Namespace: Obfuscator Free is used.")]
public static class NativeLoginDiagnostics
{
	[OPS.Obfuscator.Attribute.NotObfuscatedCauseAttribute("Because of some type skipping settings.")]
	static readonly LoginAttemptStatus attempt = new LoginAttemptStatus();
	[OPS.Obfuscator.Attribute.NotObfuscatedCauseAttribute("Because of some type skipping settings.")]
	static volatile string failure;

	[OPS.Obfuscator.Attribute.NotObfuscatedCauseAttribute("Because of some type skipping settings.")]
	static bool Enabled { [OPS.Obfuscator.Attribute.NotObfuscatedCauseAttribute("Because of some type skipping settings.")]get { return false; } }
	[OPS.Obfuscator.Attribute.NotObfuscatedCauseAttribute("Because of some type skipping settings.")]
	public static string VersionSuffix { [OPS.Obfuscator.Attribute.NotObfuscatedCauseAttribute("Because of some type skipping settings.")] get { return ""; } }

	[OPS.Obfuscator.Attribute.NotObfuscatedCauseAttribute("Because of some type skipping settings.")]
	public static void Begin()
	{
		if (!Enabled) return;
		// Clears the previous attempt's failure so that it cannot end the new attempt at once.
		failure = null;
		attempt.Begin(mSystem.currentTimeMillis());
	}

	[OPS.Obfuscator.Attribute.NotObfuscatedCauseAttribute("Because of some type skipping settings.")]
	public static void Observe(int command)
	{
		if (Enabled) attempt.Observe(command, mSystem.currentTimeMillis());
	}

	[OPS.Obfuscator.Attribute.NotObfuscatedCauseAttribute("Because of some type skipping settings.")]
	public static void Failed(string stage, Exception error)
	{
		if (Enabled && attempt.Active)
			failure = stage + "/" + error.GetType().Name + "/cmd" + attempt.LastCommand;
		try
		{
			// Logs even when Enabled is false; the empty catch stops a logging error from
			// replacing the original one.
			Debug.Log("[LOGIN] " + stage + " cmd=" + attempt.LastCommand + " packets=" + attempt.Packets + " " + error);
		}
		catch (Exception)
		{
		}
	}

	[OPS.Obfuscator.Attribute.NotObfuscatedCauseAttribute("Because of some type skipping settings.")]
	public static void Update()
	{
		if (!Enabled || !attempt.Active) return;
		// Reaching the game screen with no loading in progress means the login finished, so the
		// attempt ends without a report.
		if (GameCanvas.currentScreen is GameScr && !GameCanvas.isLoading && !Char.isLoadingMap)
		{
			attempt.Active = false;
			return;
		}
		long now = mSystem.currentTimeMillis();
		attempt.Progress(now);
		// An L8 failure counts as soft: it does not force a report and only appears if the attempt
		// also expires.
		bool hardFailure = failure != null && !failure.StartsWith("L8/");
		// Once more than 2 s have passed with nothing waiting or loading and no hard failure, the
		// login counts as settled and the watchdog stops quietly.
		if (!hardFailure && !GameCanvas.isWaiting() && !GameCanvas.isLoading && now - attempt.Started > 2000L)
		{
			attempt.Active = false;
			return;
		}
		if (!hardFailure && !attempt.Expired(now)) return;
		// A recorded failure supplies its own code, which is the text before the first slash;
		// otherwise Code derives one from the connection state and the milestone flags.
		string code = failure != null ? failure.Split('/')[0] : attempt.Code(Session_ME.gI().isConnected(), Session_ME.KeyReady);
		// Cleared before reporting, so later calls return at the top and the report and dialog
		// happen only once.
		attempt.Active = false;
		try
		{
			string report = "build=1206.1.0 code=" + code +
				" error=" + failure +
				" cmd=" + attempt.LastCommand +
				" packets=" + attempt.Packets +
				" received=" + Session_ME.recvByteCount +
				" sent=" + Session_ME.sendByteCount +
				" data=" + GameScr.vcData + "/" + GameScr.vsData +
				" item=" + GameScr.vcItem + "/" + GameScr.vsItem;
			// Each report overwrites the same file. Write errors are ignored so that the cleanup
			// below still runs.
			System.IO.File.WriteAllText(System.IO.Path.Combine(Rms.GetiPhoneDocumentsPath(), "login-diagnostic.txt"), report);
		}
		catch (Exception)
		{
		}
		// Both sessions are closed and the loading flags reset so that the client is not left half
		// logged in behind the dialog.
		Session_ME.gI().close();
		Session_ME2.gI().close();
		GameCanvas.isLoading = false;
		Char.isLoadingMap = false;
		GameCanvas.endDlg();
		if (GameCanvas.currentScreen is GameScr && GameCanvas.loginScr != null)
			GameCanvas.loginScr.switchToMe();
		// For "L3/NullReferenceException/cmd-28", the detail is " cmd-28". Without a recorded
		// failure, no detail is added.
		string detail = failure != null && failure.Contains("/cmd") ? " " + failure.Substring(failure.IndexOf("/cmd") + 1) : "";
		GameCanvas.startOKDlg("Chưa hoàn tất đăng nhập. Mã " + code + detail + " (iOS 1206.1.0). Vui lòng thử lại và gửi mã này cho quản trị viên nếu vẫn bị.");
	}
}

/// <summary>
/// The client's canvas: screen size, the current screen and its dialog, the shared panels, the
/// account typed at login, and the per-frame update and paint that Main runs.
/// </summary>
public class GameCanvas
{
	public static GameCanvas instance;

	public static int w;

	public static int h;

	public static int gameTick;

	public static string acc;

	public static string pass;

	public static mScreen currentScreen;

	public static LoginScr loginScr;

	public static ServerListScreen serverScreen;

	public static Panel panel;

	public static Panel panel2;

	public static Menu menu = new Menu();

	public static bool isLoading;

	public static bool lowGraphic;

	public static bool isTouch = Application.platform == RuntimePlatform.Android || Application.platform == RuntimePlatform.IPhonePlayer;

	public static string dialogText;

	public static bool[] keyPressed = new bool[30];

	public static bool[] keyHold = new bool[30];

	public GameCanvas()
	{
		instance = this;
		w = Screen.width;
		h = Screen.height;
		loginScr = new LoginScr();
		serverScreen = new ServerListScreen();
		panel = new Panel();
	}

	public static Image loadImage(string path)
	{
		return Image.createImage(cutPng(Main.res + "/x" + mGraphics.zoomLevel + path));
	}

	public static string cutPng(string path)
	{
		return path.EndsWith(".png") ? path.Substring(0, path.Length - 4) : path;
	}

	public static void connect()
	{
		Rms.DataSlot = Rms.SlotForCurrentServer();
		Session_ME.gI().connect(GameMidlet.IP, GameMidlet.PORT);
	}

	public static bool isWaiting()
	{
		return LoginScr.timeLogin > 0;
	}

	public static void startOKDlg(string text)
	{
		dialogText = text;
		Res.outz("[DIALOG] " + text);
	}

	public static void endDlg()
	{
		dialogText = null;
	}

	public static void clearKeyPressed()
	{
		Array.Clear(keyPressed, 0, keyPressed.Length);
	}

	public static void clearKeyHold()
	{
		Array.Clear(keyHold, 0, keyHold.Length);
	}

	public static void resetTrans(mGraphics g)
	{
		g.translateX = g.translateY = 0;
	}

	public void doResetToLoginScr(mScreen screen)
	{
		Session_ME.gI().close();
		isLoading = false;
		Char.isLoadingMap = false;
		screen.switchToMe();
	}

	public void paintChangeMap(mGraphics g)
	{
		GameBranding.PaintBackground(g);
	}

	public void update()
	{
		gameTick++;
		if (Controller.isConnectionFail || Controller.isDisconnected)
		{
			string reason = Controller.isConnectionFail ? "connect-fail" : "disconnected";
			Controller.isConnectionFail = Controller.isDisconnected = false;
			Controller.gI().onConnectionLost(reason);
		}
		if (ServerListScreen.waitToLogin && Controller.isConnectOK && mSystem.currentTimeMillis() >= ServerListScreen.tWaitToLogin)
		{
			ServerListScreen.waitToLogin = false;
			loginScr.doLogin();
		}
		if (currentScreen != null)
		{
			currentScreen.update();
		}
	}

	public void paint(mGraphics g)
	{
		resetTrans(g);
		if (currentScreen != null)
		{
			currentScreen.paint(g);
		}
		NewBagUI.GI().Paint(g);
		AdminPopup.gI().paint(g);
		if (dialogText != null)
		{
			PopUp.paintPopUp(g, w / 2 - 120, h / 2 - 30, 240, 60, 0xFFFFFF, false);
			mFont.tahoma_7b_blue.drawString(g, dialogText, w / 2, h / 2 - 6, mFont.CENTER);
		}
		ServerPortal.paint(g);
	}
}
