// Stand-in for the Unity engine's iOS device API: the backup flag is written to the log.
namespace UnityEngine.iOS
{
	public static class Device
	{
		public static void SetNoBackupFlag(string path)
		{
			Debug.Log("[IOS] no-backup " + path);
		}
	}
}
