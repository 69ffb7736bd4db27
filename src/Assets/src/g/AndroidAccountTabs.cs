/*
 * Sends account tab actions to the iOS tabs when they are enabled and otherwise to the Android
 * activity. It also resolves one data directory, once. In the code shown, only Initialize sets
 * Slot, to 1, and only under iOS tabs.
 */
using System;
using System.IO;
using UnityEngine;

namespace Assets.src.g;

public static class AndroidAccountTabs
{
	private static string dataPath;
	public static int Slot { get; private set; }
	public static bool Enabled
	{
		get
		{
			return Slot > 0;
		}
	}

	public static void OpenTab(int slot)
	{
		if (IOSAccountTabs.Enabled)
		{
			IOSAccountTabs.OpenTab(slot);
			return;
		}
		CallActivity("openTab", slot);
	}

	public static void ReserveLeft(int px)
	{
		if (Enabled && !IOSAccountTabs.Enabled)
		{
			try
			{
				CallActivity("setReservedLeft", px);
			}
			catch (Exception ex)
			{
				Debug.LogWarning("setReservedLeft: " + ex.Message);
			}
		}
	}

	public static void CloseTab()
	{
		if (IOSAccountTabs.Enabled)
		{
			IOSAccountTabs.CloseTab(Slot);
		}
		else
		{
			CallActivity("closeTab");
		}
	}

	private static void CallActivity(string method, params object[] args)
	{
		using (AndroidJavaClass player = new AndroidJavaClass("com.unity3d.player.UnityPlayer"))
		using (AndroidJavaObject activity = player.GetStatic<AndroidJavaObject>("currentActivity"))
			activity.Call(method, args);
	}

	public static void Initialize()
	{
		// A non-null dataPath means initialisation has already finished, so repeat calls do
		// nothing.
		if (dataPath != null) return;
		string path = Application.persistentDataPath;
		if (IOSAccountTabs.Enabled)
		{
			Slot = 1;
			path = IOSAccountTabs.DataPathFor(IOSAccountTabs.StorageRoot, Slot);
		}
		// The directory exists before any caller reads or writes under the returned path.
		Directory.CreateDirectory(path);
		dataPath = path;
	}

	public static string GetDataPath()
	{
		// Initialises lazily, so callers need not call Initialize first.
		if (dataPath == null) Initialize();
		return dataPath;
	}
}
