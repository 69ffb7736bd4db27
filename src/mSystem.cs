/*
 * System helpers: wall-clock milliseconds, and frame strips loaded by name from the effect folder
 * and kept once loaded.
 */
using System;
using System.Collections.Generic;

public class mSystem
{
	private static readonly Dictionary<string, FrameImage> frames = new Dictionary<string, FrameImage>();

	public static long currentTimeMillis()
	{
		return DateTimeOffset.UtcNow.ToUnixTimeMilliseconds();
	}

	public static FrameImage getFraImage(string name)
	{
		FrameImage frame;
		if (frames.TryGetValue(name, out frame) && frame.imgFrame.texture != null)
		{
			return frame;
		}
		Image img = GameCanvas.loadImage("/effect/" + name + ".png");
		if (img == null)
		{
			return null;
		}
		frame = new FrameImage(img, img.getWidth(), img.getWidth());
		frames[name] = frame;
		return frame;
	}
}
