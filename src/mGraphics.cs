/*
 * The client's drawing surface over the engine's GUI. Coordinates are game pixels shifted by the
 * current translation; anchors and region transforms follow J2ME (anchors HCENTER 1, VCENTER 2,
 * LEFT 4, RIGHT 8, TOP 16, BOTTOM 32; transforms 0 none, 1 vertical flip, 2 mirror, 3 both).
 * drawScale scales images drawn by region, and fillRect lets FillHook replace a flat fill first.
 */
using System;
using UnityEngine;

/// <summary>
/// drawScale and FillHook are static, so they affect every mGraphics instance; translateX,
/// translateY and the colour belong to each instance.
/// </summary>
public class mGraphics
{
	public const int HCENTER = 1;

	public const int VCENTER = 2;

	public const int LEFT = 4;

	public const int RIGHT = 8;

	public const int TOP = 16;

	public const int BOTTOM = 32;

	public static int zoomLevel = 1;

	/// <summary>
	/// Only drawRegion uses this; it scales the destination size and leaves the source region
	/// alone. For example, with a value of 2 a 16×16 region is drawn 32×32.
	/// </summary>
	public static float drawScale = 1f;

	/// <summary>
	/// The hook receives the graphics, the current 24-bit colour and the untranslated rectangle.
	/// Returning true skips the normal fill; returning false, or leaving the hook null, draws the
	/// flat rectangle.
	/// </summary>
	public static Func<mGraphics, int, int, int, int, int, bool> FillHook;

	public int translateX;

	public int translateY;

	private int rgb;

	private Color color = Color.white;

	/// <summary>
	/// This struct records both per-instance state and the static GUI.matrix and drawScale.
	/// RestoreState writes them all back, which undoes any rotation, scaling or translation made
	/// after SaveState.
	/// </summary>
	public struct SavedState
	{
		public int translateX;

		public int translateY;

		public int rgb;

		public Color color;

		public Matrix4x4 matrix;

		public float drawScale;
	}

	public SavedState SaveState()
	{
		return new SavedState { translateX = translateX, translateY = translateY, rgb = rgb, color = color, matrix = GUI.matrix, drawScale = drawScale };
	}

	public void RestoreState(SavedState state)
	{
		translateX = state.translateX;
		translateY = state.translateY;
		rgb = state.rgb;
		color = state.color;
		GUI.matrix = state.matrix;
		drawScale = state.drawScale;
	}

	public void translate(int x, int y)
	{
		translateX += x;
		translateY += y;
	}

	public void setColor(int rgb)
	{
		setColor(rgb, 1f);
	}

	/// <summary>
	/// Masking to 24 bits drops any high byte, and the alpha comes only from the argument. For
	/// example, 0xFF8000 becomes (1, 0.502, 0, alpha). The masked value is kept for FillHook.
	/// </summary>
	public void setColor(int rgb, float alpha)
	{
		this.rgb = rgb & 0xFFFFFF;
		color = new Color((this.rgb >> 16) / 255f, ((this.rgb >> 8) & 0xFF) / 255f, (this.rgb & 0xFF) / 255f, alpha);
	}

	/// <summary>
	/// The translation is applied only here. Every draw method passes its rectangle through this
	/// step once, after anchoring.
	/// </summary>
	private Rect Screen(float x, float y, float w, float h)
	{
		return new Rect(x + translateX, y + translateY, w, h);
	}

	public void fillRect(int x, int y, int w, int h)
	{
		if (FillHook != null && FillHook(this, rgb, x, y, w, h))
		{
			return;
		}
		GUI.DrawTexture(Screen(x, y, w, h), Texture2D.whiteTexture, ScaleMode.StretchToFill, true, 0f, color, 0f, 0f);
	}

	public void drawLine(int x1, int y1, int x2, int y2)
	{
		// The line is drawn as a strip one pixel high and as long as the segment, rotated about
		// its start. For example, (0,0)→(3,4) gives a length of 5 at atan2(4,3) ≈ 53.13°,
		// converted to degrees by 180/π. The length is at least 1, so a zero-length line still
		// draws a 1×1 dot.
		float length = Mathf.Max(1f, Mathf.Sqrt((x2 - x1) * (x2 - x1) + (y2 - y1) * (y2 - y1)));
		Rect line = Screen(x1, y1, length, 1f);
		Matrix4x4 old = GUI.matrix;
		GUIUtility.RotateAroundPivot(Mathf.Atan2(y2 - y1, x2 - x1) * 57.29578f, new Vector2(line.x, line.y));
		GUI.DrawTexture(line, Texture2D.whiteTexture, ScaleMode.StretchToFill, true, 0f, color, 0f, 0f);
		// Restoring the matrix keeps the rotation from reaching later draws.
		GUI.matrix = old;
	}

	/// <summary>
	/// RIGHT takes precedence over HCENTER, and BOTTOM over VCENTER. For example, a 20×10 box at
	/// (100,50) with HCENTER|VCENTER (3) starts at (90,45).
	/// </summary>
	private static Rect Anchored(float x, float y, float w, float h, int anchor)
	{
		if ((anchor & RIGHT) != 0) x -= w; else if ((anchor & HCENTER) != 0) x -= w / 2f;
		if ((anchor & BOTTOM) != 0) y -= h; else if ((anchor & VCENTER) != 0) y -= h / 2f;
		return new Rect(x, y, w, h);
	}

	public void drawRegion(Image img, int x0, int y0, int w, int h, int transform, int x, int y, int anchor)
	{
		if (img == null || img.texture == null)
		{
			return;
		}
		float tw = img.texture.width, th = img.texture.height;
		// Texture v runs upward, so image rows y0 to y0+h are mirrored. For example, in a 64-high
		// texture, y0 = 16 and h = 16 give v = 0.5 with a height of 0.25.
		Rect uv = new Rect(x0 / tw, 1f - (y0 + h) / th, w / tw, h / th);
		// A flip moves the origin to the opposite edge and negates the extent.
		if ((transform & 1) != 0) { uv.y += uv.height; uv.height = -uv.height; }
		if ((transform & 2) != 0) { uv.x += uv.width; uv.width = -uv.width; }
		Rect dest = Anchored(x, y, w * drawScale, h * drawScale, anchor);
		// GUI.color is set to white so a tint from earlier draws does not reach this image. It is
		// not restored afterwards.
		GUI.color = Color.white;
		GUI.DrawTextureWithTexCoords(Screen(dest.x, dest.y, dest.width, dest.height), img.texture, uv);
	}

	public void drawImageAlpha(Image img, Rect dest, Rect uv, float alpha)
	{
		drawImageAlphaRotated(img, dest, uv, alpha, 0f);
	}

	public void drawImageAlphaRotated(Image img, Rect dest, Rect uv, float alpha, float angle)
	{
		if (img == null || img.texture == null || alpha <= 0f)
		{
			return;
		}
		Rect target = Screen(dest.x, dest.y, dest.width, dest.height);
		Matrix4x4 old = GUI.matrix;
		Color oldColor = GUI.color;
		// The pivot is the translated centre, so the image rotates in place.
		if (angle != 0f)
		{
			GUIUtility.RotateAroundPivot(angle, target.center);
		}
		GUI.color = new Color(1f, 1f, 1f, alpha);
		GUI.DrawTextureWithTexCoords(target, img.texture, uv);
		GUI.color = oldColor;
		GUI.matrix = old;
	}

	public void drawImageBlendRotated(Image img, Rect dest, Rect uvA, Rect uvB, float blend, float alpha, float degrees)
	{
		// The two regions are cross-faded. For example, with blend 0.25 and alpha 1, uvA is drawn
		// at 0.75 and uvB at 0.25.
		blend = Mathf.Clamp01(blend);
		drawImageAlphaRotated(img, dest, uvA, alpha * (1f - blend), degrees);
		drawImageAlphaRotated(img, dest, uvB, alpha * blend, degrees);
	}

	public void drawImageCover(Image img, int x, int y, int w, int h)
	{
		// The image is drawn fully opaque, using the uv region that CoverUV returns for the image
		// size and the box size.
		drawImageAlpha(img, new Rect(x, y, w, h), GameBranding.CoverUV(img.w, img.h, w, h), 1f);
	}

	public void drawTextBox(string text, Rect box, GUIStyle style)
	{
		GUI.Label(Screen(box.x, box.y, box.width, box.height), text, style);
	}

	public static int getImageWidth(Image img)
	{
		return img.getWidth();
	}

	public static int getImageHeight(Image img)
	{
		return img.getHeight();
	}
}
