// Server transfer (ServerPortal) end to end: Main run frame by frame against game server stand-ins that each test starts on loopback.
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using UnityEngine;
using Xunit;

public sealed class PortalTests : IDisposable
{
	private readonly List<StandIn> servers = new List<StandIn>();

	/// <summary>
	/// Captured when the test object is built, before the test body changes them, and restored in
	/// Dispose.
	/// </summary>
	private readonly string savedLink = ServerListScreen.linkDefault;

	private readonly string savedIp = GameMidlet.IP;

	private readonly int savedPort = GameMidlet.PORT;

	private readonly string savedAcc = GameCanvas.acc, savedPass = GameCanvas.pass;

	/// <summary>
	/// Set by StartOn; Deliver and the test bodies run frames on it.
	/// </summary>
	private Main main;

	public PortalTests()
	{
		// Reset runs first, so an open session, queued messages, a portal left mid-transfer or
		// saved server lists from an earlier test cannot carry into this one.
		Reset();
		GameCanvas.acc = "a";
		GameCanvas.pass = "p";
		GameScr.info1.hide();
	}

	public void Dispose()
	{
		Reset();
		foreach (StandIn server in servers)
		{
			server.Dispose();
		}
		ServerListScreen.linkDefault = savedLink;
		GameMidlet.IP = savedIp;
		GameMidlet.PORT = savedPort;
		GameCanvas.acc = savedAcc;
		GameCanvas.pass = savedPass;
	}

	private static void Reset()
	{
		Session_ME.gI().close();
		Session_ME.gI().clearSendingMessage();
		// The receive queue is emptied while holding a lock on the queue itself, so nothing else
		// holding that lock uses it during the removal.
		lock (Session_ME.recieveMsg)
		{
			Session_ME.recieveMsg.removeAllElements();
		}
		// Tests wait on phase values 2 to 5, so each test must start from inactive and phase 0.
		ServerPortal.active = false;
		ServerPortal.phase = 0;
		Char.isLockKey = false;
		Controller.isConnectOK = Controller.isConnectionFail = Controller.isDisconnected = false;
		Controller.isStopReadMessage = false;
		GameCanvas.endDlg();
		// Deleting the saved list and selection lets each test assert exactly what a transfer
		// stored under these names.
		Rms.DeleteStorage("serverlist");
		Rms.DeleteStorage("svselect");
		ServerListScreen.ipSelect = 0;
		// RedirectWhileConnectingGoesToTheNewTargetWithoutTicket waits for testConnect to reach 2,
		// so it must start from -1.
		ServerListScreen.testConnect = -1;
	}

	private StandIn Server()
	{
		StandIn server = new StandIn();
		servers.Add(server);
		return server;
	}

	/// <summary>Starts the client on A, as listed by default, and runs it until A has let it in.</summary>
	private void StartOn(StandIn a)
	{
		// A one-entry list for A. After a transfer to B, the first test expects B's entry to be
		// appended and the final field to change from 0 to 1.
		ServerListScreen.linkDefault = "Realm-A:127.0.0.1:" + a.Port + ":0,0,0";
		main = TestKit.StartMain();
		// The client runs until the game screen shows, and then A must print the login, so every
		// test begins logged in on A.
		Assert.True(TestKit.RunUntil(main, () => GameCanvas.currentScreen is GameScr));
		a.WaitFor("login account=a password=p");
	}

	private static string Portal(string name, int port, StandIn ret, string ticket)
	{
		return "portal 1 " + name + " 127.0.0.1 " + port + " 0 1 Realm-A 127.0.0.1 " + ret.Port + " 0 " + ticket + " 0";
	}

	/// <summary>Holds the frames until the session has queued what a server sent, then runs one.</summary>
	private void Deliver()
	{
		Assert.True(SpinWait.SpinUntil(() => Session_ME.recieveMsg.size() > 0, 5000));
		TestKit.Frame(main);
	}

	private static string LastInfo()
	{
		// The newest entry in info1's message list.
		return (string)GameScr.info1.info.elementAt(GameScr.info1.info.size() - 1);
	}

	[Fact]
	public void PortalLineMovesTheClientToTheTargetAndRemembersIt()
	{
		StandIn a = Server(), b = Server();
		StartOn(a);
		GameObject music = new GameObject("music");
		AudioSource playing = music.AddComponent<AudioSource>();
		// A playing source is set up so the test can check afterwards that the transfer stopped
		// it.
		playing.isPlaying = true;
		a.Broadcast(Portal("Realm-B", b.Port, a, "TK-42"));
		Assert.True(TestKit.RunUntil(main, () => ServerPortal.phase == 5));
		bool faded = false;
		Assert.True(TestKit.RunUntil(main, () =>
		{
			// Records whether any frame during the transfer drew "white" with alpha strictly
			// between 0 and 1, meaning a partial fade.
			faded |= DrawLog.Draws.Any(d => d.What == "white" && d.Color.a > 0f && d.Color.a < 1f);
			return !ServerPortal.active;
		}));
		// Frame clears DrawLog first, so one more frame leaves only what was drawn after the
		// portal ended; the DrawLog assertions below check that frame.
		TestKit.Frame(main);

		int ticket = b.IndexOf("recv cmd=22 len=7 ticket=TK-42");
		// B must receive the ticket before the login; on failure, B's whole output is shown.
		Assert.True(ticket >= 0 && ticket < b.IndexOf("login account=a password=p"), b.ToString());
		Assert.Equal("Đã thăng thiên đến Realm-B.", LastInfo());
		Assert.Equal(1, Rms.loadRMSInt("svselect"));
		Assert.Equal("Realm-A:127.0.0.1:" + a.Port + ":0,Realm-B:127.0.0.1:" + b.Port + ":0,0,1", Rms.loadRMSString("serverlist"));
		Assert.Equal(b.Port, GameMidlet.PORT);
		Assert.False(Char.isLockKey);
		Assert.True(faded);
		// In the last frame, neither the title nor any translucent draw remains, while the arrival
		// message is drawn.
		Assert.DoesNotContain(DrawLog.Draws, d => d.What == "THĂNG THIÊN" || d.Color.a < 1f);
		Assert.Contains(DrawLog.Draws, d => d.What == "Đã thăng thiên đến Realm-B.");
		// The transfer stopped the sound that was playing and left the source unmuted.
		Assert.False(playing.isPlaying);
		Assert.False(playing.mute);
		UnityEngine.Object.Destroy(music);
	}

	[Fact]
	public void TargetDelaysTheLoginAndADialogWhileLoadingWaitsForArrival()
	{
		StandIn a = Server(), b = Server();
		StartOn(a);
		a.Broadcast(Portal("Realm-B", b.Port, a, "TK-7"));
		Assert.True(TestKit.RunUntil(main, () => ServerPortal.phase == 3));
		// Once the portal reaches phase 3, the test waits until B has printed the ticket before
		// sending B's replies.
		b.WaitFor("ticket=TK-7");
		// Login reply (id 9, "a", looks 1 2 3), then a dialog: the client is loading, so the dialog waits.
		b.Broadcast("send -30 00000009000161000100020003");
		Deliver();
		Assert.Equal(4, ServerPortal.phase);
		b.Broadcast("send -26 000442E1BAA3");
		Deliver();
		// The dialog is held back while the client is still loading.
		Assert.Null(GameCanvas.dialogText);
		// Wait-login of 1 s: the login goes 1.5 s later, and the stand-in's answer brings the arrival.
		b.Broadcast("send 122 01");
		Deliver();
		Stopwatch waited = Stopwatch.StartNew();
		Assert.True(TestKit.RunUntil(main, () => b.IndexOf("login account=a password=p") >= 0));
		// 1200 ms sits below the 1.5 s delay, which leaves room for timing jitter.
		Assert.True(waited.ElapsedMilliseconds >= 1200);
		Assert.True(TestKit.RunUntil(main, () => ServerPortal.phase == 5));
		// The dialog held during loading shows after the arrival.
		Assert.Equal("Bả", GameCanvas.dialogText);
		Assert.Equal("Đã thăng thiên đến Realm-B.", LastInfo());
	}

	[Fact]
	public void FailedTargetReturnsOnceThenFallsBackToTheServerList()
	{
		StandIn a = Server();
		// A port a probe listener has just released, with nothing listening on it, so connecting
		// to the target fails.
		int dead = StandIn.FreePort();
		StartOn(a);
		a.Broadcast(Portal("Realm-B", dead, a, "TK-1"));
		Assert.True(TestKit.RunUntil(main, () => ServerPortal.phase == 5));
		// A sees two logins, the first one and the return. A never receives a ticket line.
		a.WaitFor("login account=a password=p", 2);
		Assert.Equal(-1, a.IndexOf("ticket="));
		Assert.Equal("Cổng thăng thiên bất ổn, đã quay về Realm-A.", LastInfo());
		Assert.True(TestKit.RunUntil(main, () => !ServerPortal.active));

		// Again, and this time the return server refuses with a dialog: no second return.
		a.Broadcast(Portal("Realm-B", dead, a, "TK-2"));
		// The test waits until the second attempt has returned to A and reached phase 3 there.
		Assert.True(TestKit.RunUntil(main, () => ServerPortal.phase == 3 && GameMidlet.PORT == a.Port));
		a.Broadcast("send -26 000446756C6C");
		Deliver();
		// After the refusal, the portal ends on the server list with A's dialog, and no second
		// return is made.
		Assert.False(ServerPortal.active);
		Assert.Same(GameCanvas.serverScreen, GameCanvas.currentScreen);
		Assert.Equal("Full", GameCanvas.dialogText);
		Assert.Equal(a.Port, GameMidlet.PORT);
		Assert.False(Char.isLockKey);
	}

	[Fact]
	public void RedirectWhileConnectingGoesToTheNewTargetWithoutTicket()
	{
		StandIn a = Server(), b = Server(), c = Server();
		StartOn(a);
		a.Broadcast(Portal("Realm-B", b.Port, a, "TK-3"));
		Assert.True(TestKit.RunUntil(main, () => ServerPortal.phase == 2));
		// Waiting for testConnect to reach 2 makes B's redirect arrive while the client is still
		// in the connecting phase.
		Assert.True(SpinWait.SpinUntil(() => ServerListScreen.testConnect == 2, 5000));
		// B itself sends a portal line that points to C.
		b.Broadcast(Portal("Realm-C", c.Port, a, "TK-4"));
		Deliver();
		Assert.True(TestKit.RunUntil(main, () => ServerPortal.phase == 5));
		c.WaitFor("login account=a password=p");
		// C gets a login without a ticket, and B gets neither a ticket nor a login.
		Assert.Equal(-1, c.IndexOf("ticket="));
		Assert.Equal(-1, b.IndexOf("ticket="));
		Assert.Equal(-1, b.IndexOf("login"));
		Assert.Equal(c.Port, GameMidlet.PORT);
		Assert.Equal("Cổng thăng thiên bất ổn, đã quay về Realm-C.", LastInfo());
	}
}

/// <summary>The game server stand-in (stubs/GameServer) as a child process on a free loopback port.</summary>
internal sealed class StandIn : IDisposable
{
	public readonly int Port = FreePort();

	private readonly Process process;

	private readonly List<string> lines = new List<string>();

	public StandIn()
	{
		DirectoryInfo bin = new DirectoryInfo(AppContext.BaseDirectory);
		DirectoryInfo root = bin;
		// The loop walks up from the test output folder to the folder that holds Client.sln.
		while (!File.Exists(Path.Combine(root.FullName, "Client.sln")))
		{
			root = root.Parent;
		}
		// The stub is looked for under the same last two folder names that the test output uses.
		string dll = Path.Combine(root.FullName, "stubs", "GameServer", "bin", bin.Parent.Name, bin.Name, "GameServer.dll");
		// DOTNET_HOST_PATH is used when it is set, and otherwise dotnet from PATH. The dll path is
		// quoted so spaces survive.
		ProcessStartInfo start = new ProcessStartInfo(Environment.GetEnvironmentVariable("DOTNET_HOST_PATH") ?? "dotnet", "\"" + dll + "\" --port " + Port)
		{
			RedirectStandardInput = true,
			RedirectStandardOutput = true,
			UseShellExecute = false
		};
		process = Process.Start(start);
		// Output lines arrive on a callback thread, so every reader of lines takes the same lock.
		process.OutputDataReceived += (sender, e) =>
		{
			// A null Data marks the end of the output stream.
			if (e.Data != null)
			{
				lock (lines)
				{
					lines.Add(e.Data);
				}
			}
		};
		process.BeginOutputReadLine();
		process.StandardInput.AutoFlush = true;
		WaitFor("listening on");
	}

	public static int FreePort()
	{
		// Port 0 lets the OS choose a free port; stopping the listener releases it for the caller.
		TcpListener probe = new TcpListener(IPAddress.Loopback, 0);
		probe.Start();
		int port = ((IPEndPoint)probe.LocalEndpoint).Port;
		probe.Stop();
		return port;
	}

	public int IndexOf(string part)
	{
		lock (lines)
		{
			// Returns the index of the first matching line, or -1 if none matches. Tests compare
			// these indexes to check order.
			return lines.FindIndex(l => l.Contains(part));
		}
	}

	public void WaitFor(string part, int times = 1)
	{
		Assert.True(SpinWait.SpinUntil(() =>
		{
			lock (lines)
			{
				// times counts the matching lines; for example, 2 requires a second login after
				// the first.
				return lines.Count(l => l.Contains(part)) >= times;
			}
		}, 5000), "the stand-in did not print " + part + ":\n" + this);
	}

	public override string ToString()
	{
		lock (lines)
		{
			return string.Join("\n", lines);
		}
	}

	/// <summary>Types a send or portal line, again until the stand-in has a client to give it to.</summary>
	public void Broadcast(string line)
	{
		Stopwatch clock = Stopwatch.StartNew();
		while (true)
		{
			int before;
			lock (lines)
			{
				before = lines.Count;
			}
			process.StandardInput.WriteLine(line);
			string answer = null;
			Assert.True(SpinWait.SpinUntil(() =>
			{
				lock (lines)
				{
					// Only lines printed after this write count, and the first one that reports
					// clients or an error is taken.
					answer = lines.Skip(before).FirstOrDefault(l => l.Contains(" client(s)") || l.Contains("error"));
				}
				return answer != null;
			}, 5000));
			Assert.DoesNotContain("error", answer);
			// "to 0 client(s)" means no client was connected yet, so the line is written again
			// after 20 ms. After 5 s the method returns anyway.
			if (!answer.Contains(" to 0 client(s)") || clock.ElapsedMilliseconds > 5000)
			{
				return;
			}
			Thread.Sleep(20);
		}
	}

	public void Dispose()
	{
		try
		{
			// Kill throws InvalidOperationException when the process has already exited; that
			// exception is caught so Dispose still releases the process object.
			process.Kill();
			process.WaitForExit(2000);
		}
		catch (InvalidOperationException)
		{
		}
		process.Dispose();
	}
}
