// Shared test setup: tests run one at a time (the client is static), in one data folder made for
// this run, and TestKit plays the engine for tests that run Main's frames.
using System;
using System.IO;
using System.Reflection;
using System.Runtime.CompilerServices;
using System.Threading;
using UnityEngine;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

public static class TestKit
{
	public static readonly string DataFolder = Path.Combine(Path.GetTempPath(), "client-tests-" + Guid.NewGuid().ToString("N"));

	[ModuleInitializer]
	internal static void Init()
	{
		Application.persistentDataPath = DataFolder;
	}

	/// <summary>Creates Main on a GameObject as the engine does; its Awake starts the client.</summary>
	public static Main StartMain()
	{
		return new GameObject("Main").AddComponent<Main>();
	}

	/// <summary>One engine frame: Time advances, then Main's Update and OnGUI run.</summary>
	public static void Frame(Main main)
	{
		Time.frameCount++;
		DrawLog.Clear();
		typeof(Main).GetMethod("Update", BindingFlags.Instance | BindingFlags.NonPublic).Invoke(main, null);
		typeof(Main).GetMethod("OnGUI", BindingFlags.Instance | BindingFlags.NonPublic).Invoke(main, null);
	}

	/// <summary>Runs frames until the condition holds; false when the time runs out first.</summary>
	public static bool RunUntil(Main main, Func<bool> condition, int timeoutMs = 5000)
	{
		DateTime end = DateTime.UtcNow.AddMilliseconds(timeoutMs);
		while (!condition())
		{
			if (DateTime.UtcNow > end)
			{
				return false;
			}
			Frame(main);
			Thread.Sleep(5);
		}
		return true;
	}
}
