/*
 * Hooks of the web build. SaveFiles asks the browser page to flush the data folder to its storage;
 * on every other platform it does nothing.
 */
using System.Runtime.InteropServices;
using UnityEngine;

public static class NroWebPlatform
{
	[DllImport("__Internal")]
	private static extern void SyncFiles();

	public static void SaveFiles()
	{
		if (Application.platform == RuntimePlatform.WebGLPlayer)
		{
			SyncFiles();
		}
	}
}
