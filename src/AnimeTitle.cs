/*
 * Splits a title line out of a player's display name and paints it either as plain bordered text
 * or, at higher zoom, as outlined letters whose colours shift along the string over time. The
 * palette is picked by the first key phrase found in the title, and the first palette is the
 * fallback. A font is created lazily on first coloured paint and reused, with colour1 changed per
 * letter.
 */
using System;
using UnityEngine;

public static class AnimeTitle
{
	private static readonly string[] Keys = new string[5] { "Dragon Slayer", "Bán Yêu", "Shinigami", "Viêm Trụ", "Thập Nhị Quỷ Nguyệt" };

	private static readonly Color32[][] Palettes = new Color32[5][]
	{
		new Color32[3]
		{
			new Color32(byte.MaxValue, 70, 20, byte.MaxValue),
			new Color32(byte.MaxValue, 160, 30, byte.MaxValue),
			new Color32(byte.MaxValue, 235, 90, byte.MaxValue)
		},
		new Color32[3]
		{
			new Color32(230, 30, 50, byte.MaxValue),
			new Color32(byte.MaxValue, byte.MaxValue, byte.MaxValue, byte.MaxValue),
			new Color32(byte.MaxValue, 200, 80, byte.MaxValue)
		},
		new Color32[3]
		{
			new Color32(byte.MaxValue, 60, 60, byte.MaxValue),
			new Color32(170, 120, byte.MaxValue, byte.MaxValue),
			new Color32(90, 220, byte.MaxValue, byte.MaxValue)
		},
		new Color32[3]
		{
			new Color32(byte.MaxValue, 120, 0, byte.MaxValue),
			new Color32(byte.MaxValue, 220, 40, byte.MaxValue),
			new Color32(byte.MaxValue, 50, 30, byte.MaxValue)
		},
		new Color32[3]
		{
			new Color32(byte.MaxValue, 90, 200, byte.MaxValue),
			new Color32(80, 220, byte.MaxValue, byte.MaxValue),
			new Color32(byte.MaxValue, byte.MaxValue, byte.MaxValue, byte.MaxValue)
		}
	};

	private static readonly Color32 Outline = new Color32(20, 10, 30, byte.MaxValue);

	private static mFont font;

	/// <summary>
	/// The title starts at the marker and runs to the next newline or the end, and it keeps the
	/// marker text; the marker and that newline are cut from the name, then trailing newlines and
	/// '|' are trimmed.
	/// </summary>
	public static string Split(string name, out string title)
	{
		title = null;
		if (string.IsNullOrEmpty(name))
		{
			return name;
		}
		int start = name.IndexOf("Danh Hiệu : ", StringComparison.Ordinal);
		if (start < 0)
		{
			return name;
		}
		int lineEnd = name.IndexOf('\n', start);
		title = ((lineEnd < 0) ? name.Substring(start) : name.Substring(start, lineEnd - start)).Trim();
		int cutEnd = ((lineEnd < 0) ? name.Length : (lineEnd + 1));
		return name.Remove(start, cutEnd - start).TrimEnd('\n', '|');
	}

	private static Color32[] PaletteOf(string title)
	{
		for (int i = 0; i < Keys.Length; i++)
		{
			// Ordinal substring match in key order, so an earlier key wins when a title contains
			// several.
			if (title.IndexOf(Keys[i], StringComparison.Ordinal) >= 0)
			{
				return Palettes[i];
			}
		}
		return Palettes[0];
	}

	public static int Height()
	{
		return mFont.tahoma_7b_white.getHeight();
	}

	public static void Paint(mGraphics g, string title, int cx, int y)
	{
		if (string.IsNullOrEmpty(title))
		{
			return;
		}
		Color32[] palette = PaletteOf(title);
		if (mGraphics.zoomLevel == 1)
		{
			mFont.tahoma_7b_yellow.drawStringBorder(g, title, cx, y, mFont.CENTER, mFont.tahoma_7_greySmall);
			return;
		}
		if (font == null)
		{
			font = new mFont(3);
		}
		// Letters are laid out left to right from a start that centres the whole title's width on
		// cx.
		int x = cx - mFont.tahoma_7b_white.getWidth(title) / 2;
		float shift = GameCanvas.gameTick * 0.08f;
		for (int i = 0; i < title.Length; i++)
		{
			string letter = title[i].ToString();
			int width = mFont.tahoma_7b_white.getWidth(letter);
			if (letter != " ")
			{
				// Four one-pixel offset copies in the outline colour form a border before the
				// coloured letter is drawn on top.
				font.color1 = Outline;
				font._drawString(g, letter, x - 1, y, mFont.LEFT);
				font._drawString(g, letter, x + 1, y, mFont.LEFT);
				font._drawString(g, letter, x, y - 1, mFont.LEFT);
				font._drawString(g, letter, x, y + 1, mFont.LEFT);
				// With three colours and tick 0, letter 2 gives 1.08, blending colour 1 into
				// colour 2 by 0.08; rising ticks shift the pattern along the title.
				float position = Mathf.Repeat(i * 0.18f - shift, 1f) * palette.Length;
				int from = (int)position % palette.Length;
				int to = (from + 1) % palette.Length;
				font.color1 = Color32.Lerp(palette[from], palette[to], position - (int)position);
				font._drawString(g, letter, x, y, mFont.LEFT);
			}
			// Spaces are not drawn but still advance by their measured width.
			x += width;
		}
	}
}
