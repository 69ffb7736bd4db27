// Tests of the start: Main run frame by frame as the engine would, local storage (Rms),
// the Android account tabs' data path and activity calls, and the session's worker threads while the tabs are off.
using System;
using System.IO;
using System.Reflection;
using System.Runtime.ExceptionServices;
using System.Threading;
using Assets.src.g;
using UnityEngine;
using Xunit;

public class StartTests
{
	/// <summary>
	/// xUnit builds a new instance for each test, so every test starts with the main-thread name
	/// "Main", status 0 and no slot.
	/// </summary>
	public StartTests()
	{
		Main.mainThreadName = "Main";
		Rms.status = 0;
		Rms.DataSlot = "";
	}

	/// <summary>Runs work on a thread of its own, the engine's main thread when named Main.mainThreadName.</summary>
	static void OnThread(string name, Action work)
	{
		// An exception on the thread is kept and rethrown on the test thread with its original
		// stack trace, so assertions inside work fail the test.
		Exception error = null;
		Thread thread = new Thread(() =>
		{
			try { work(); }
			catch (Exception e) { error = e; }
		});
		// A null name leaves the thread unnamed, for when Main's Awake names it.
		if (name != null)
			thread.Name = name;
		thread.Start();
		thread.Join();
		if (error != null)
			ExceptionDispatchInfo.Capture(error).Throw();
	}

	static void OnMain(Action work)
	{
		OnThread(Main.mainThreadName, work);
	}

	static string Stored(string name)
	{
		return Path.Combine(TestKit.DataFolder, name);
	}

	static string CaptureOut(Action work)
	{
		// Console.Out is restored in finally, even when work throws.
		TextWriter console = Console.Out;
		StringWriter log = new StringWriter();
		Console.SetOut(log);
		try { work(); }
		finally { Console.SetOut(console); }
		return log.ToString();
	}

	[Fact]
	public void Start_AWorkerSaveLandsOnDiskUnderTheServerSlotThroughMainFrames()
	{
		// The text is unique for each run, so a matching load cannot come from a leftover file.
		string text = "Bản đồ " + Guid.NewGuid().ToString("N"), loaded = null, slot = null;
		// Awake names the thread it runs on, so Main runs on a thread of its own that plays the engine.
		OnThread(null, () =>
		{
			Main main = TestKit.StartMain();
			try
			{
				Assert.Equal(Main.mainThreadName, Thread.CurrentThread.Name);
				slot = Rms.DataSlot;
				Assert.Equal(Rms.SlotForCurrentServer(), slot);
				// Both the slotted file and the unslotted file are deleted, so the final file
				// checks prove where this save went.
				File.Delete(Stored("NRmap" + slot));
				File.Delete(Stored("NRmap"));
				Thread worker = AccountWorkerContext.Create(() =>
				{
					Rms.saveRMSString("NRmap", text);
					loaded = Rms.loadRMSString("NRmap");
				});
				worker.Start();
				// Main's frames run until the worker ends; the worker's save and load are served
				// during those frames.
				Assert.True(TestKit.RunUntil(main, () => !worker.IsAlive));
			}
			finally
			{
				// The session is closed and Main destroyed even when an assertion fails.
				Session_ME.gI().close();
				UnityEngine.Object.Destroy(main.gameObject);
			}
		});
		Assert.Matches("^_s[0-9a-f]{8}$", slot);
		Assert.Equal(text, loaded);
		// The file is read back with myReader.readUTF after converting its bytes to sbyte.
		Assert.Equal(text, new myReader(ArrayCast.cast(File.ReadAllBytes(Stored("NRmap" + slot)))).readUTF());
		Assert.False(File.Exists(Stored("NRmap")));
	}

	/// <summary>Plays the engine's main thread for the workers: Rms.update each millisecond until they end; the number of updates that threw.</summary>
	static int PumpStorage(params Thread[] workers)
	{
		// Starts all workers and then calls Rms.update every millisecond while any worker is
		// alive, counting the calls that throw.
		int failures = 0;
		foreach (Thread worker in workers)
			worker.Start();
		while (Array.Exists(workers, worker => worker.IsAlive))
		{
			try { Rms.update(); }
			catch (Exception) { failures++; }
			Thread.Sleep(1);
		}
		return failures;
	}

	[Fact]
	public void Rms_AWorkerSaveThatFailsStillLetsTheNextRequestThrough()
	{
		// A folder where the file should be makes the save throw, as a locked file or a full disk does.
		Directory.CreateDirectory(Stored("locked"));
		File.WriteAllBytes(Stored("kept"), [7]);
		sbyte[] loaded = null;
		// Exactly one update throws, for the save into a folder path, and the load that follows
		// still returns 7.
		Assert.Equal(1, PumpStorage(AccountWorkerContext.Create(() =>
		{
			Rms.saveRMS("locked", [1]);
			loaded = Rms.loadRMS("kept");
		})));
		Assert.Equal(new sbyte[] { 7 }, loaded);
	}

	[Fact]
	public void Rms_RequestsOfTwoWorkersAtOnceAreEachServed()
	{
		string[] loaded = { "", "" };
		Thread[] workers = new Thread[2];
		for (int w = 0; w < 2; w++)
		{
			int i = w;
			workers[i] = AccountWorkerContext.Create(() =>
			{
				// Each worker saves and reloads its own key five times. The expected strings show
				// that every load returned the value just saved, in order, with no failed update.
				for (int n = 0; n < 5; n++)
				{
					Rms.saveRMSString("worker" + i, i + ":" + n);
					loaded[i] += Rms.loadRMSString("worker" + i) + ";";
				}
			});
		}
		Assert.Equal(0, PumpStorage(workers));
		Assert.Equal("0:0;0:1;0:2;0:3;0:4;", loaded[0]);
		Assert.Equal("1:0;1:1;1:2;1:3;1:4;", loaded[1]);
	}

	[Theory]
	[InlineData("", "NRmap", "NRmap")]
	[InlineData("_s0000abcd", "NRmap", "NRmap_s0000abcd")]
	[InlineData("_s0000abcd", "serverlist", "serverlist")]
	[InlineData("_s0000abcd", "nrmap", "nrmap")]
	public void Rms_SlotKeySuffixesOnlySlottedNames(string slot, string name, string key)
	{
		// Rows: an empty slot leaves the name unchanged; NRmap gets the slot appended; serverlist
		// and lowercase nrmap stay as they are.
		Rms.DataSlot = slot;
		Assert.Equal(key, Rms.SlotKey(name));
	}

	[Fact]
	public void Rms_SlotForCurrentServerHashesTheEndpointIntoAFixedFormat()
	{
		try
		{
			GameMidlet.IP = "127.0.0.1";
			GameMidlet.PORT = 14445;
			Assert.Equal("_sf7cffa14", Rms.SlotForCurrentServer());
			// " Host " and "host" give the same slot, port 81 gives a different one, and null and
			// "" match each other.
			GameMidlet.IP = " Host ";
			GameMidlet.PORT = 80;
			string host = Rms.SlotForCurrentServer();
			Assert.Matches("^_s[0-9a-f]{8}$", host);
			GameMidlet.IP = "host";
			Assert.Equal(host, Rms.SlotForCurrentServer());
			GameMidlet.PORT = 81;
			Assert.NotEqual(host, Rms.SlotForCurrentServer());
			GameMidlet.IP = null;
			string none = Rms.SlotForCurrentServer();
			GameMidlet.IP = "";
			Assert.Equal(none, Rms.SlotForCurrentServer());
		}
		finally
		{
			GameMidlet.IP = "127.0.0.1";
			GameMidlet.PORT = 14445;
		}
	}

	[Fact]
	public void Rms_StringsAreSavedAtOnceOnTheMainThreadInJavaUtfUnderTheSlot()
	{
		OnMain(() =>
		{
			// The beef file is deleted so that the null load below cannot come from an earlier
			// run.
			File.Delete(Stored("NRmap_s0000beef"));
			Rms.DataSlot = "_s0000abcd";
			Rms.saveRMSString("NRmap", "Xin chào");
			byte[] utf = System.Text.Encoding.UTF8.GetBytes("Xin chào");
			// Layout: a two-byte big-endian length, then the UTF-8 bytes. "Xin chào" is 9 bytes,
			// because "à" takes two, so the file starts 0, 9.
			Assert.Equal([0, (byte)utf.Length, .. utf], File.ReadAllBytes(Stored("NRmap_s0000abcd")));
			Assert.Equal("Xin chào", Rms.loadRMSString("NRmap"));
			Rms.DataSlot = "_s0000beef";
			Assert.Null(Rms.loadRMSString("NRmap"));
			Assert.Null(Rms.loadRMSString("missing" + Guid.NewGuid().ToString("N")));
		});
	}

	[Theory]
	[InlineData(200, -56)]
	[InlineData(256, 0)]
	public void Rms_IntsKeepTheLowEightBitsSigned(int saved, int loaded)
	{
		OnMain(() =>
		{
			// One byte is kept: 200 is stored as 0xC8 and read back signed as -56, and 256 keeps
			// only its low byte, 0. A missing name loads as -1.
			Rms.saveRMSInt("int", saved);
			Assert.Equal(1, new FileInfo(Stored("int")).Length);
			Assert.Equal(loaded, Rms.loadRMSInt("int"));
			Assert.Equal(-1, Rms.loadRMSInt("missing" + Guid.NewGuid().ToString("N")));
		});
	}

	[Fact]
	public void Rms_ClearAllDeletesEveryFileOfEverySlotButNotFolders()
	{
		OnMain(() =>
		{
			// acc is saved without a slot and NRmap under a slot. clearAll removes both files but
			// leaves the file in the subfolder.
			Rms.saveRMSString("acc", "demo");
			Rms.DataSlot = "_s0000abcd";
			Rms.saveRMSInt("NRmap", 1);
			string kept = Path.Combine(Stored("sub"), "kept");
			Directory.CreateDirectory(Stored("sub"));
			File.WriteAllText(kept, "x");
			Rms.clearAll();
			Assert.Empty(Directory.GetFiles(TestKit.DataFolder));
			Assert.True(File.Exists(kept));
			Assert.Null(Rms.loadRMSString("acc"));
		});
	}

	[Fact]
	public void Rms_DeleteStorageRemovesOnlyTheCurrentSlotsCopy()
	{
		OnMain(() =>
		{
			// The same name is saved in two slots. DeleteStorage removes only the current slot's
			// file, a missing name does not throw, and the unslotted copy still loads 1.
			Rms.saveRMSInt("NRmap", 1);
			Rms.DataSlot = "_s0000abcd";
			Rms.saveRMSInt("NRmap", 2);
			Rms.DeleteStorage("NRmap");
			Rms.DeleteStorage("missing" + Guid.NewGuid().ToString("N"));
			Assert.False(File.Exists(Stored("NRmap_s0000abcd")));
			Rms.DataSlot = "";
			Assert.Equal(1, Rms.loadRMSInt("NRmap"));
		});
	}

	[Fact]
	public void AndroidTabs_DataPathIsTheDataFolderCreatedOnFirstUse()
	{
		// Drop the cached path and the folder, as at a first start.
		typeof(AndroidAccountTabs).GetField("dataPath", BindingFlags.NonPublic | BindingFlags.Static).SetValue(null, null);
		if (Directory.Exists(TestKit.DataFolder))
			Directory.Delete(TestKit.DataFolder, true);
		Assert.Equal(TestKit.DataFolder, Rms.GetiPhoneDocumentsPath());
		Assert.True(Directory.Exists(TestKit.DataFolder));
		Assert.Equal(0, AndroidAccountTabs.Slot);
	}

	[Fact]
	public void AndroidTabs_OpenAndCloseCallTheActivity()
	{
		// Calls are printed with an "[ANDROID] activity." prefix; ReserveLeft(40) prints no
		// setReservedLeft call.
		string log = CaptureOut(() =>
		{
			AndroidAccountTabs.OpenTab(2);
			AndroidAccountTabs.CloseTab();
			AndroidAccountTabs.ReserveLeft(40);
		});
		Assert.Contains("[ANDROID] activity.openTab(2)", log);
		Assert.Contains("[ANDROID] activity.closeTab()", log);
		Assert.DoesNotContain("setReservedLeft", log);
	}

	[Fact]
	public void Worker_IsAPlainThreadThatRunsTheWorkAndMaySendWhileTabsAreOff()
	{
		Thread ran = null;
		bool maySend = false;
		Thread worker = AccountWorkerContext.Create(() =>
		{
			ran = Thread.CurrentThread;
			maySend = AccountWorkerContext.MaySend;
		});
		// Create returns an unstarted thread. The work then runs on that same thread and sees
		// MaySend as true.
		Assert.Equal(ThreadState.Unstarted, worker.ThreadState);
		worker.Start();
		Assert.True(worker.Join(5000));
		Assert.Same(worker, ran);
		Assert.True(maySend);
	}
}
