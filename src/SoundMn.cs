/*
 * The client's sound: stopAll stops every audio source that is playing.
 */
using UnityEngine;

public class SoundMn
{
	private static SoundMn instance;

	public static SoundMn gI()
	{
		return instance ?? (instance = new SoundMn());
	}

	public void stopAll()
	{
		foreach (AudioSource source in Object.FindObjectsByType<AudioSource>(FindObjectsSortMode.None))
		{
			source.Stop();
		}
	}
}
