/*
 * Icons by id. imgNew holds the icons loaded so far, each under its id; EnsureImage loads an icon
 * from the small-icon folder, ReceiveImage stores one handed in, and clearHastable starts a new
 * table. drawSmallImage lets the Lôi Long skill icons draw their own ids first.
 */
public class SmallImage
{
	public static SmallImage[] imgNew = new SmallImage[65536];

	public Image img;

	public static bool IsImageReady(int id)
	{
		return id >= 0 && id < imgNew.Length && imgNew[id] != null && imgNew[id].img != null && imgNew[id].img.texture != null;
	}

	public static void EnsureImage(int id)
	{
		if (id < 0 || id >= imgNew.Length || IsImageReady(id))
		{
			return;
		}
		Image img = GameCanvas.loadImage("/small/Small" + id + ".png");
		if (img != null)
		{
			ReceiveImage(id, img);
		}
	}

	public static void ReceiveImage(int id, Image img)
	{
		imgNew[id] = new SmallImage { img = img };
	}

	public static void clearHastable()
	{
		imgNew = new SmallImage[imgNew.Length];
	}

	public static void drawSmallImage(mGraphics g, int id, int x, int y, int transform, int anchor)
	{
		if (LoiLongSkills.DrawIcon(g, id, x, y, transform, anchor))
		{
			return;
		}
		EnsureImage(id);
		if (IsImageReady(id))
		{
			Image img = imgNew[id].img;
			g.drawRegion(img, 0, 0, img.getWidth(), img.getHeight(), transform, x, y, anchor);
		}
	}
}
