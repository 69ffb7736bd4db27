/*
 * The client's bitmap-font styles drawn as engine labels: plain or bold Tahoma in a colour, the
 * type number picking the style. Text is placed by its left edge, right edge or centre (align 0, 1
 * or 2) and measured by the engine's label style.
 */
using UnityEngine;

public class mFont
{
	public const int LEFT = 0;

	public const int RIGHT = 1;

	public const int CENTER = 2;

	private static readonly Color[] colors = { Color.white, Color.white, new Color(1f, 0.9f, 0.2f), new Color(0.4f, 0.7f, 1f), new Color(0.6f, 0.6f, 0.6f) };

	public static mFont tahoma_7_white = new mFont(0);

	public static mFont tahoma_7b_white = new mFont(1);

	public static mFont tahoma_7b_yellow = new mFont(2);

	public static mFont tahoma_7b_blue = new mFont(3);

	public static mFont tahoma_7_greySmall = new mFont(4);

	public Color color1;

	public Color color2;

	private readonly GUIStyle style;

	public mFont(sbyte type)
	{
		color1 = color2 = colors[type];
		style = new GUIStyle { fontSize = type == 4 ? 10 : 12, fontStyle = type == 0 || type == 4 ? FontStyle.Normal : FontStyle.Bold };
	}

	public int getWidth(string text)
	{
		return (int)style.CalcSize(new GUIContent(text)).x;
	}

	public int getHeight()
	{
		return (int)style.CalcSize(new GUIContent("A")).y;
	}

	public void drawString(mGraphics g, string text, int x, int y, int align)
	{
		_drawString(g, text, x, y, align);
	}

	public void drawStringBorder(mGraphics g, string text, int x, int y, int align, mFont border)
	{
		// The outline is this text moved one pixel each way; the border font gives only its colour.
		_drawString(g, text, x - 1, y, align, border.color1);
		_drawString(g, text, x + 1, y, align, border.color1);
		_drawString(g, text, x, y - 1, align, border.color1);
		_drawString(g, text, x, y + 1, align, border.color1);
		_drawString(g, text, x, y, align);
	}

	public void _drawString(mGraphics g, string text, int x, int y, int align)
	{
		_drawString(g, text, x, y, align, color1);
	}

	private void _drawString(mGraphics g, string text, int x, int y, int align, Color color)
	{
		int w = getWidth(text);
		if (align == RIGHT) x -= w; else if (align == CENTER) x -= w / 2;
		style.normal.textColor = color;
		g.drawTextBox(text, new Rect(x, y, w, getHeight()), style);
	}
}
