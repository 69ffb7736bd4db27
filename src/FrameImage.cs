/*
 * A vertical strip of equal frames, frame 0 on top.
 */
public class FrameImage
{
	public Image imgFrame;

	public int frameWidth;

	public int frameHeight;

	public int nFrame;

	public FrameImage(Image img, int width, int height)
	{
		imgFrame = img;
		frameWidth = width;
		frameHeight = height;
		// Integer division: a strip 96 pixels tall with 32-pixel frames gives 3 frames. A height
		// of zero or less gives no frames.
		nFrame = height > 0 ? img.getHeight() / height : 0;
	}

	public void drawFrame(int idx, int x, int y, int trans, int anchor, mGraphics g)
	{
		// An index outside 0 to nFrame-1 draws nothing.
		if (idx >= 0 && idx < nFrame)
		{
			g.drawRegion(imgFrame, 0, idx * frameHeight, frameWidth, frameHeight, trans, x, y, anchor);
		}
	}
}
