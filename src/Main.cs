/*
 * The client's start, the component the engine creates and calls each frame. Awake names the main
 * thread, sets up the data folder and the canvas, reads the server list and connects to the
 * selected server to log in. Update runs storage requests, the received messages, the portal, the
 * login watchdog, the canvas and the texture sweep; OnGUI paints the canvas. It is also the
 * account-tab client of its slot.
 */
using System.Threading;
using Assets.src.g;
using UnityEngine;

public class Main : MonoBehaviour, IAccountTabClient
{
	public static string mainThreadName = "Main";

	public static string res = "res";

	private readonly mGraphics g = new mGraphics();

	public static int AccountEpoch
	{
		get { return IOSAccountTabs.Epoch(IOSAccountTabs.ActiveSlot); }
	}

	public static bool IsAccountEpochActive(int epoch)
	{
		return epoch == AccountEpoch;
	}

	public static void setBackupIcloud(string path)
	{
		if (Application.platform == RuntimePlatform.IPhonePlayer)
		{
			UnityEngine.iOS.Device.SetNoBackupFlag(path);
		}
	}

	public int AccountSlot
	{
		get { return Mathf.Max(1, AndroidAccountTabs.Slot); }
	}

	public MonoBehaviour AccountBehaviour
	{
		get { return this; }
	}

	public void SetAccountFocus(bool focused)
	{
		if (!focused)
		{
			SoundMn.gI().stopAll();
		}
	}

	public void CloseAccountSession()
	{
		Session_ME.gI().close();
		Session_ME2.gI().close();
	}

	private void Awake()
	{
		Thread.CurrentThread.Name = mainThreadName;
		AndroidAccountTabs.Initialize();
		IOSAccountTabs.Register(this);
		new GameCanvas();
		ServerListScreen.loadServerList();
		GameCanvas.loginScr.switchToMe();
		ServerListScreen.waitToLogin = true;
		ServerListScreen.tWaitToLogin = 0;
		GameCanvas.connect();
	}

	private void Update()
	{
		Rms.update();
		NetworkMessagePump.Drain(Session_ME.recieveMsg, Controller.gI().onMessage, () => Controller.isStopReadMessage, error => NativeLoginDiagnostics.Failed("L8", error));
		ServerPortal.update();
		NativeLoginDiagnostics.Update();
		GameCanvas.instance.update();
		RuntimeTextureTracker.CollectUnused();
	}

	private void OnGUI()
	{
		if (IOSAccountTabs.ShouldRender(AccountSlot))
		{
			GameCanvas.instance.paint(g);
		}
	}

	private void OnApplicationFocus(bool focus)
	{
		IOSAccountTabs.SetApplicationFocus(focus);
	}

	private void OnApplicationPause(bool paused)
	{
		IOSAccountTabs.SetApplicationPause(paused);
	}
}
