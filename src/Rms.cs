/*
 * Saves and loads byte arrays as files in the data directory. Names of cached game data get a
 * per-server suffix, so each server keeps its own copy. A call on the thread named
 * Main.mainThreadName does the file I/O directly. Other threads post a request through the shared
 * status, filename and data fields, then poll until update performs it and sets status back to 0.
 * The string and int helpers wrap these byte calls.
 */
using OPS.Obfuscator.Attribute;
using System;
using System.Collections.Generic;
using System.IO;
using System.Threading;
using UnityEngine;
using Assets.src.g;

[NotObfuscatedCauseAttribute("Because of some type skipping settings.")]
public class Rms {
	
	/// <summary>
	/// The value is 0 when idle, 2 when a save is pending, 3 when a load is pending, and 1 while
	/// update does the file work.
	/// </summary>
	[NotObfuscatedCauseAttribute("Because of some type skipping settings.")]
	public static int status = 0;
	
	[NotObfuscatedCauseAttribute("Because of some type skipping settings.")]
	public static sbyte[] data = null;
	
	[NotObfuscatedCauseAttribute("Because of some type skipping settings.")]
	public static string filename;

	/// <summary>
	/// Held by a worker's request from its idle check until its result is read, so requests of
	/// several workers run one after another instead of overwriting the shared fields.
	/// </summary>
	private static readonly object requestLock = new object();

	/// <summary>
	/// Suffix added to slotted names. While it is empty, every name is used unchanged.
	/// </summary>
	[NotObfuscatedCauseAttribute("Because of some type skipping settings.")]
	public static string DataSlot = "";

	[NotObfuscatedCauseAttribute("Because of some type skipping settings.")]
	private static readonly HashSet<string> slotted = new HashSet<string> {
		"NR_arrow", "NR_dart", "NR_effect", "NR_image", "NR_part", "NR_skill", "NRmap", "NRskill",
		"NRitem0", "NRitem1", "NRitem2", "NRitem100", "NRitem101",
		"NRdataVersion", "NRmapVersion", "NRskillVersion", "NRitemVersion"
	};

	[NotObfuscatedCauseAttribute("Because of some type skipping settings.")]
	public static string SlotKey(string filename) {
		// With DataSlot "_s0000abcd", "NRmap" becomes "NRmap_s0000abcd". A name outside the set,
		// or any name while DataSlot is empty, is returned as is.
		return DataSlot.Length != 0 && slotted.Contains(filename) ? filename + DataSlot : filename;
	}

	[NotObfuscatedCauseAttribute("Because of some type skipping settings.")]
	public static string SlotForCurrentServer() {
		// A null IP counts as empty, and case and surrounding spaces are ignored. For example, "
		// Host " with port 80 gives the key "host:80".
		string key = (GameMidlet.IP ?? string.Empty).Trim().ToLowerInvariant() + ":" + GameMidlet.PORT.ToString();
		// This is a 32-bit xor-then-multiply hash over the key's characters, wrapping on overflow.
		// The x8 format pads to eight hex digits, so the slot is always "_s" plus 8 characters.
		uint h = 2166136261u;
		for (int i = 0; i < key.Length; i++) {
			h = (h ^ key[i]) * 16777619u;
		}
		return "_s" + h.ToString("x8");
	}
	
	[NotObfuscatedCauseAttribute("Because of some type skipping settings.")]
	public static void saveRMS(string filename, sbyte[] data) {
		// The name is slotted here, so the private helpers receive the final name and must not
		// slot it again.
		filename = SlotKey(filename);
		if (!AccountWorkerContext.MaySend) {
			return;
		}
		if (Thread.CurrentThread.Name == Main.mainThreadName) {
			__saveRMS(filename, data);
		} else {
			_saveRMS(filename, data);
		}
	}
	
	[NotObfuscatedCauseAttribute("Because of some type skipping settings.")]
	public static sbyte[] loadRMS(string filename) {
		filename = SlotKey(filename);
		if (Thread.CurrentThread.Name == Main.mainThreadName) {
			return __loadRMS(filename);
		} else {
			return _loadRMS(filename);
		}
	}
	
	[NotObfuscatedCauseAttribute("Because of some type skipping settings.")]
	public static string loadRMSString(string fileName) {
		sbyte[] array = Rms.loadRMS(fileName);
		if (array != null) {
			DataInputStream dataInputStream = new DataInputStream(array);
			try {
				string result = dataInputStream.readUTF();
				dataInputStream.close();
				return result;
			} catch (Exception e) {
				Cout.println(e.StackTrace);
			}
		}
		return null;
	}
	
	[NotObfuscatedCauseAttribute("Because of some type skipping settings.")]
	public static void saveRMSString(string filename, string data) {
		DataOutputStream dataOutputStream = new DataOutputStream();
		try {
			dataOutputStream.writeUTF(data);
			Rms.saveRMS(filename, dataOutputStream.toByteArray());
			dataOutputStream.close();
		} catch (Exception e) {
			Cout.println(e.StackTrace);
		}
	}
	
	[NotObfuscatedCauseAttribute("Because of some type skipping settings.")]
	private static void _saveRMS(string filename, sbyte[] data) {
		lock (Rms.requestLock) {
			if (Rms.status != 0) {
				return;
			}
			Rms.filename = filename;
			Rms.data = data;
			Rms.status = 2;
			int num = 0;
			// Polls every 5 ms for at most 500 tries, about 2.5 seconds. On timeout it only logs and
			// returns.
			while (num < 500) {
				Thread.Sleep(5);
				if (Rms.status == 0) {
					break;
				}
				num++;
			}
			if (num == 500) {
				Debug.LogError("TOO LONG TO SAVE RMS " + filename);
			}
		}
	}
	
	[NotObfuscatedCauseAttribute("Because of some type skipping settings.")]
	private static sbyte[] _loadRMS(string filename) {
		lock (Rms.requestLock) {
			if (Rms.status != 0) {
				Debug.LogError("Cannot load RMS " + filename + " because current is loading " + Rms.filename);
				return null;
			}
			Rms.filename = filename;
			// Clearing data first means a load that times out returns null rather than the bytes of a
			// previous request.
			Rms.data = null;
			Rms.status = 3;
			int num = 0;
			while (num < 500) {
				Thread.Sleep(5);
				if (Rms.status == 0) {
					break;
				}
				num++;
			}
			if (num == 500) {
				Debug.LogError("TOO LONG TO LOAD RMS " + filename);
			}
			return Rms.data;
		}
	}
	
	[NotObfuscatedCauseAttribute("Because of some type skipping settings.")]
	public static void update() {
		if (status == 2) {
			// Status 1 marks work in progress, so a worker that calls meanwhile sees a non-zero
			// status and backs off.
			status = 1;
			try {
				__saveRMS(filename, data);
			} finally {
				// A save that throws still frees the request, so later requests are served.
				status = 0;
			}
		} else if (status == 3) {
			status = 1;
			data = __loadRMS(filename);
			status = 0;
		}
	}
	
	[NotObfuscatedCauseAttribute("Because of some type skipping settings.")]
	public static int loadRMSInt(string @file) {
		sbyte[] array = Rms.loadRMS(@file);
		if (array == null) {
			// Returns -1 when the file is missing or unreadable.
			return -1;
		}
		// Returns the stored byte sign-extended. Because saveRMSInt keeps only the low 8 bits, 200
		// is saved as -56 and read back as -56.
		return array[0];
	}
	
	[NotObfuscatedCauseAttribute("Because of some type skipping settings.")]
	public static void saveRMSInt(string @file, int x) {
		try {
			Rms.saveRMS(@file, new sbyte[] {
				(sbyte)x
			});
		} catch (Exception) {
		}
	}

	[NotObfuscatedCauseAttribute("Because of some type skipping settings.")]
	public static string GetiPhoneDocumentsPath() {
		return AndroidAccountTabs.GetDataPath();
	}
	
	[NotObfuscatedCauseAttribute("Because of some type skipping settings.")]
	private static void __saveRMS(string filename, sbyte[] data) {
		string path = Rms.GetiPhoneDocumentsPath() + "/" + filename;
		// FileMode.Create truncates any existing file, so the new bytes replace it entirely.
		// The using declaration closes the file also when the write throws, as on a full disk.
		using FileStream fileStream = new FileStream(path, FileMode.Create);
		fileStream.Write(ArrayCast.cast(data), 0, data.Length);
		fileStream.Flush();
		fileStream.Close();
		// Runs after Close, so the file is complete on disk when its path is passed on.
		Main.setBackupIcloud(path);
		NroWebPlatform.SaveFiles();
	}

	[NotObfuscatedCauseAttribute("Because of some type skipping settings.")]
	private static sbyte[] __loadRMS(string filename)
	{

		try
		{
			// A missing file or any read error is swallowed and yields null, which the string and
			// int loaders treat as absent.
			FileStream fs = new FileStream(Rms.GetiPhoneDocumentsPath() + "/" + filename, FileMode.Open);
			byte[] array = new byte[fs.Length];
			fs.Read(array, 0, array.Length);
			fs.Close();
			return ArrayCast.cast(array);
		}
		catch (Exception)
		{
		}
		return null;
	}
	
	[NotObfuscatedCauseAttribute("Because of some type skipping settings.")]
	public static void clearAll() {
		Cout.LogError3("clean rms");
		// Deletes every file directly in the directory, whatever its slot. Subdirectories are left
		// untouched.
		DirectoryInfo directoryInfo = new DirectoryInfo(Rms.GetiPhoneDocumentsPath() + "/");
		foreach (FileInfo fileInfo in directoryInfo.GetFiles()) {
			fileInfo.Delete();
		}
	}

	[NotObfuscatedCauseAttribute("Because of some type skipping settings.")]
	public static void DeleteStorage(string path) {
		try {
			// Slots the name the same way saveRMS does, so it removes the current server's copy.
			// Any error is ignored.
			File.Delete(Rms.GetiPhoneDocumentsPath() + "/" + Rms.SlotKey(path));
		} catch (Exception) {
		}
	}
}
