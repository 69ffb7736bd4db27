/*
 * Paints popup boxes: the panel skin's frame when it can draw one, else a flat box with a border.
 */
public class PopUp
{
	public static void paintPopUp(mGraphics g, int x, int y, int w, int h, int color, bool isButton)
	{
		if (PanelSkin.Frame(g, x, y, w, h))
		{
			return;
		}
		g.setColor(isButton ? 0x1B3A4B : 0x000000);
		g.fillRect(x - 1, y - 1, w + 2, h + 2);
		g.setColor(color);
		g.fillRect(x, y, w, h);
	}
}
