/*
 * Loads a set of skin images once from the uiskin folder and draws textured panels with them.
 * Frames are built from separate corner, edge and fill images, while tabs, buttons, cards, rows
 * and slots are nine-slice stretches of a single image. Load installs Hook as the graphics fill
 * hook, so while Painting is true, flat fills of certain colours and sizes are replaced by skin
 * images. Every draw method returns false when it could not draw, so the caller can fall back to
 * its own drawing. OpenOffset separately works out slide and fade values for a panel opening
 * animation.
 */
using System;
using OPS.Obfuscator.Attribute;
using UnityEngine;

[NotObfuscatedCause("Class: Because of some type skipping settings.")]
[NotObfuscatedCause("Namespace: Because of some type skipping settings.")]
[NotObfuscatedCause("Namespace: Obfuscator Free is used.")]
public static class PanelSkin
{
	/// <summary>
	/// Set at the start of Load, so its body runs at most once, even though some images may come
	/// back null.
	/// </summary>
	[NotObfuscatedCause("Because of some type skipping settings.")]
	private static bool loaded;

	[NotObfuscatedCause("Because of some type skipping settings.")]
	public static Image FrameCorner;

	[NotObfuscatedCause("Because of some type skipping settings.")]
	public static Image FrameEdgeH;

	[NotObfuscatedCause("Because of some type skipping settings.")]
	public static Image FrameEdgeV;

	[NotObfuscatedCause("Because of some type skipping settings.")]
	public static Image FrameFill;

	[NotObfuscatedCause("Because of some type skipping settings.")]
	public static Image TabOn;

	[NotObfuscatedCause("Because of some type skipping settings.")]
	public static Image TabOff;

	[NotObfuscatedCause("Because of some type skipping settings.")]
	public static Image BtnOn;

	[NotObfuscatedCause("Because of some type skipping settings.")]
	public static Image BtnOff;

	[NotObfuscatedCause("Because of some type skipping settings.")]
	public static Image Close;

	[NotObfuscatedCause("Because of some type skipping settings.")]
	public static Image Slot;

	[NotObfuscatedCause("Because of some type skipping settings.")]
	public static Image SlotSel;

	[NotObfuscatedCause("Because of some type skipping settings.")]
	public static Image Row;

	[NotObfuscatedCause("Because of some type skipping settings.")]
	public static Image RowSel;

	[NotObfuscatedCause("Because of some type skipping settings.")]
	public static Image Card;

	[NotObfuscatedCause("Because of some type skipping settings.")]
	public static Image Pedestal;

	[NotObfuscatedCause("Because of some type skipping settings.")]
	public static Image Emblem;

	[NotObfuscatedCause("Because of some type skipping settings.")]
	public static Image ScrollThumb;

	/// <summary>
	/// Gates Hook: while false, every fill passes through unchanged. Nothing in this class sets it.
	/// </summary>
	[NotObfuscatedCause("Because of some type skipping settings.")]
	public static bool Painting;

	/// <summary>
	/// One backdrop that Hero returns for every kind, filled by LoadHeroBg during Load.
	/// </summary>
	[NotObfuscatedCause("Because of some type skipping settings.")]
	private static Image heroBg;

	[NotObfuscatedCause("Because of some type skipping settings.")]
	public static bool Ready
	{
		[NotObfuscatedCause("Because of some type skipping settings.")]
		get
		{
			// Reading Ready triggers the one-time Load, and the skin only counts as present when
			// the fill image loaded, because Frame cannot draw without it.
			return Load() && FrameFill != null;
		}
	}

	[NotObfuscatedCause("Because of some type skipping settings.")]
	private static Image Img(string name)
	{
		// A missing or unreadable file gives null rather than an exception, so every skin image is
		// optional and users must null-check it.
		try
		{
			return GameCanvas.loadImage("/mainImage/uiskin/" + name + ".png");
		}
		catch (Exception)
		{
			return null;
		}
	}

	[NotObfuscatedCause("Because of some type skipping settings.")]
	public static bool Load()
	{
		if (loaded)
		{
			return true;
		}
		loaded = true;
		FrameCorner = Img("frame_corner");
		FrameEdgeH = Img("frame_edge_h");
		FrameEdgeV = Img("frame_edge_v");
		FrameFill = Img("frame_fill");
		TabOn = Img("tab_on");
		TabOff = Img("tab_off");
		BtnOn = Img("btn_on");
		BtnOff = Img("btn_off");
		Close = Img("close");
		Slot = Img("slot");
		SlotSel = Img("slot_sel");
		Row = Img("row");
		RowSel = Img("row_sel");
		Card = Img("card");
		Pedestal = Img("pedestal");
		Emblem = Img("emblem");
		ScrollThumb = Img("scroll_thumb");
		heroBg = LoadHeroBg();
		// From here on, graphics fills are routed through Hook.
		mGraphics.FillHook = Hook;
		return true;
	}

	[NotObfuscatedCause("Because of some type skipping settings.")]
	private static Image LoadHeroBg()
	{
		try
		{
			// Tries the x4 resource copy first. A null result or any exception falls back to the
			// plain path through Img.
			Texture2D texture = Resources.Load<Texture2D>(GameCanvas.cutPng(Main.res + "/x4/mainImage/uiskin/hero_generic.png"));
			if (texture == null)
			{
				return Img("hero_generic");
			}
			// Bilinear filtering and clamping keep a stretched backdrop smooth with no wrapped
			// pixels at its borders, and the hide flag keeps Unity from unloading the texture as
			// unused.
			texture.filterMode = FilterMode.Bilinear;
			texture.wrapMode = TextureWrapMode.Clamp;
			texture.hideFlags |= HideFlags.DontUnloadUnusedAsset;
			return Image.FromResource(texture);
		}
		catch (Exception)
		{
			return Img("hero_generic");
		}
	}

	[NotObfuscatedCause("Because of some type skipping settings.")]
	public static Image Hero(int kind)
	{
		// kind is not used, so every kind gets the same backdrop.
		Load();
		return heroBg;
	}

	[NotObfuscatedCause("Because the method might be a method called through reflection.")]
	[NotObfuscatedCause("Because of some type skipping settings.")]
	private static int W(Image i)
	{
		return mGraphics.getImageWidth(i);
	}

	[NotObfuscatedCause("Because of some type skipping settings.")]
	private static int H(Image i)
	{
		return mGraphics.getImageHeight(i);
	}

	/// <summary>
	/// Repeats the source rectangle across the target, row by row, and draws a smaller region for
	/// the last row and column. Example: sw 10 and w 25 draw widths 10, 10 and 5. A null image or
	/// any non-positive size draws nothing, which also keeps the loops from stepping by zero.
	/// </summary>
	[NotObfuscatedCause("Because of some type skipping settings.")]
	private static void Tile(mGraphics g, Image img, int sx, int sy, int sw, int sh, int x, int y, int w, int h, int trans = 0)
	{
		if (img == null || sw <= 0 || sh <= 0 || w <= 0 || h <= 0)
		{
			return;
		}
		for (int i = 0; i < h; i += sh)
		{
			int height = Math.Min(sh, h - i);
			for (int j = 0; j < w; j += sw)
			{
				int width = Math.Min(sw, w - j);
				g.drawRegion(img, sx, sy, width, height, trans, x + j, y + i, 0);
			}
		}
	}

	/// <summary>
	/// Draws img as nine pieces: four corners copied at their own size, then edges and centre tiled
	/// (not scaled) from the image's middle strips.
	/// </summary>
	[NotObfuscatedCause("Because of some type skipping settings.")]
	public static void Nine(mGraphics g, Image img, int x, int y, int w, int h, int cap)
	{
		if (img == null)
		{
			return;
		}
		int imgW = W(img);
		int imgH = H(img);
		// Corner size is cap, limited to just under half the image and to half the target so
		// opposite corners never overlap. Example: a 30x30 image with cap 10 into a 100x16 box
		// gives corners 10 wide and 8 high.
		int capW = Math.Min(cap, Math.Min(imgW / 2 - 1, w / 2));
		int capH = Math.Min(cap, Math.Min(imgH / 2 - 1, h / 2));
		// Images under 4 pixels on a side, or targets under 2, are simply tiled whole.
		if (capW < 1 || capH < 1)
		{
			Tile(g, img, 0, 0, imgW, imgH, x, y, w, h);
			return;
		}
		int midW = imgW - capW * 2;
		int midH = imgH - capH * 2;
		int innerW = w - capW * 2;
		int innerH = h - capH * 2;
		g.drawRegion(img, 0, 0, capW, capH, 0, x, y, 0);
		g.drawRegion(img, imgW - capW, 0, capW, capH, 0, x + w - capW, y, 0);
		g.drawRegion(img, 0, imgH - capH, capW, capH, 0, x, y + h - capH, 0);
		g.drawRegion(img, imgW - capW, imgH - capH, capW, capH, 0, x + w - capW, y + h - capH, 0);
		Tile(g, img, capW, 0, midW, capH, x + capW, y, innerW, capH);
		Tile(g, img, capW, imgH - capH, midW, capH, x + capW, y + h - capH, innerW, capH);
		Tile(g, img, 0, capH, capW, midH, x, y + capH, capW, innerH);
		Tile(g, img, imgW - capW, capH, capW, midH, x + w - capW, y + capH, capW, innerH);
		Tile(g, img, capW, capH, midW, midH, x + capW, y + capH, innerW, innerH);
	}

	/// <summary>
	/// Draws fill, then edges, then corners, so the corners land on top.
	/// </summary>
	[NotObfuscatedCause("Because of some type skipping settings.")]
	public static bool Frame(mGraphics g, int x, int y, int w, int h)
	{
		if (!Ready)
		{
			return false;
		}
		// Corner size comes from the corner image's width, and the fill is inset by a third of it.
		// Example: a 24-pixel corner gives an inset of 8.
		int corner = ((FrameCorner != null) ? W(FrameCorner) : 0);
		int inset = ((corner > 0) ? (corner / 3) : 0);
		Tile(g, FrameFill, 0, 0, W(FrameFill), H(FrameFill), x + inset, y + inset, w - inset * 2, h - inset * 2);
		if (FrameEdgeH != null)
		{
			int edgeH = H(FrameEdgeH);
			Tile(g, FrameEdgeH, 0, 0, W(FrameEdgeH), edgeH, x + corner, y, w - corner * 2, edgeH);
			// The bottom edge reuses the top image with transform 1 and the right edge uses
			// transform 2. The corners use transforms 0 to 3, so one corner image serves all four.
			Tile(g, FrameEdgeH, 0, 0, W(FrameEdgeH), edgeH, x + corner, y + h - edgeH, w - corner * 2, edgeH, 1);
		}
		if (FrameEdgeV != null)
		{
			int edgeW = W(FrameEdgeV);
			Tile(g, FrameEdgeV, 0, 0, edgeW, H(FrameEdgeV), x, y + corner, edgeW, h - corner * 2);
			Tile(g, FrameEdgeV, 0, 0, edgeW, H(FrameEdgeV), x + w - edgeW, y + corner, edgeW, h - corner * 2, 2);
		}
		if (FrameCorner != null)
		{
			g.drawRegion(FrameCorner, 0, 0, corner, corner, 0, x, y, 0);
			g.drawRegion(FrameCorner, 0, 0, corner, corner, 2, x + w - corner, y, 0);
			g.drawRegion(FrameCorner, 0, 0, corner, corner, 1, x, y + h - corner, 0);
			g.drawRegion(FrameCorner, 0, 0, corner, corner, 3, x + w - corner, y + h - corner, 0);
		}
		return true;
	}

	[NotObfuscatedCause("Because of some type skipping settings.")]
	public static bool Tab(mGraphics g, int x, int y, int w, int h, bool on)
	{
		// Picks the image by state. A missing image returns false so the caller draws its own tab.
		Image img = ((!on) ? TabOff : TabOn);
		if (!Ready || img == null)
		{
			return false;
		}
		Nine(g, img, x, y, w, h, 10);
		return true;
	}

	[NotObfuscatedCause("Because of some type skipping settings.")]
	public static bool Button(mGraphics g, int x, int y, int w, int h, bool on)
	{
		Image img = ((!on) ? BtnOff : BtnOn);
		if (!Ready || img == null)
		{
			return false;
		}
		Nine(g, img, x, y, w, h, 10);
		return true;
	}

	[NotObfuscatedCause("Because of some type skipping settings.")]
	public static bool CardBox(mGraphics g, int x, int y, int w, int h)
	{
		if (!Ready || Card == null)
		{
			return false;
		}
		Nine(g, Card, x, y, w, h, 10);
		return true;
	}

	[NotObfuscatedCause("Because of some type skipping settings.")]
	public static bool HeroBox(mGraphics g, int kind, int x, int y, int w, int h)
	{
		Image img = Hero(kind);
		if (img == null)
		{
			return false;
		}
		// Graphics state is restored in finally, so whatever drawImageCover changes does not carry
		// into later drawing, even if it throws.
		mGraphics.SavedState state = g.SaveState();
		try
		{
			g.drawImageCover(img, x, y, w, h);
		}
		finally
		{
			g.RestoreState(state);
		}
		return true;
	}

	/// <summary>
	/// Returning false lets the original flat fill draw, and true means the fill is already
	/// handled. Fills under 6 pixels on a side are never replaced.
	/// </summary>
	[NotObfuscatedCause("Because of some type skipping settings.")]
	private static bool Hook(mGraphics g, int rgb, int x, int y, int w, int h)
	{
		if (!Painting || w < 6 || h < 6)
		{
			return false;
		}
		// Boxes up to 44 pixels whose sides differ by at most 12 count as slots, and everything
		// else as rows. Example: 40x30 is a slot, 60x30 a row.
		bool slotSized = w <= 44 && h <= 44 && Math.Abs(w - h) <= 12;
		switch (rgb)
		{
		case 15196114:
		case 15723751:
		case 16765060:
			if (!slotSized)
			{
				return Draw(g, Row, x, y, w, h, 10);
			}
			return Draw(g, Slot, x, y, w, h, 8);
		case 16383818:
		case 16776068:
			if (!slotSized)
			{
				return Draw(g, RowSel, x, y, w, h, 10);
			}
			return Draw(g, SlotSel, x, y, w, h, 8);
		case 11837316:
			// Small boxes of this colour are swallowed without drawing when the slot image exists,
			// and larger ones become cards.
			if (w <= 60 && h <= 44)
			{
				return Slot != null;
			}
			return Draw(g, Card, x, y, w, h, 10);
		case 9993045:
		case 11771523:
			if (w <= 60 && h <= 44)
			{
				return Draw(g, Slot, x, y, w, h, 8);
			}
			return Draw(g, Card, x, y, w, h, 10);
		case 9541120:
			if (w <= 60 && h <= 44)
			{
				return Draw(g, SlotSel, x, y, w, h, 8);
			}
			return Draw(g, Card, x, y, w, h, 10);
		case 10587766:
			// This colour is always swallowed without drawing once the slot image has loaded.
			return Slot != null;
		default:
			return false;
		}
	}

	/// <summary>
	/// A null image returns false, so Hook leaves the fill alone.
	/// </summary>
	[NotObfuscatedCause("Because of some type skipping settings.")]
	private static bool Draw(mGraphics g, Image img, int x, int y, int w, int h, int cap)
	{
		if (img == null)
		{
			return false;
		}
		Nine(g, img, x, y, w, h, cap);
		return true;
	}

	[NotObfuscatedCause("Because of some type skipping settings.")]
	public static void OpenOffset(int kind, int t, int pw, int ph, out int dx, out int dy, out int veil)
	{
		// All outputs start at zero, and from frame 9 on the panel is at rest.
		dx = (dy = (veil = 0));
		if (t >= 9)
		{
			return;
		}
		int remaining = 9 - t;
		// Squared remaining time as a percentage of 81, so movement eases out: t 0 gives 100, t 6
		// gives 11, t 8 gives 1.
		int ease = remaining * remaining * 100 / 81;
		switch (kind)
		{
		case 0:
		{
			int drop = -(ph / 2) * ease / 100;
			// Kind 0 drops in from half the height above, with 4 and 2 pixels added at frames 7
			// and 8. Example: ph 200 gives dy 0 at t 7 and 1 at t 8.
			dy = drop + ((t != 7) ? ((t == 8) ? 2 : 0) : 4);
			break;
		}
		case 1:
			dx = pw / 2 * ease / 100;
			break;
		case 2:
			dy = ph / 3 * ease / 100;
			// Kind 2 rises from a third of the height below, with a veil fading from 200. Unknown
			// kinds do not move and only fade a veil from 255.
			veil = 200 * remaining / 9;
			break;
		case 3:
			dx = -(pw / 2) * ease / 100;
			break;
		default:
			veil = 255 * remaining / 9;
			break;
		}
	}
}
