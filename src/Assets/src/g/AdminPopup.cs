/*
 * Shared popup centred on the canvas that, while shown, draws size copies of one icon down a
 * scrollable column, 20 pixels apart; it performs no actions.
 */
namespace Assets.src.g;

public class AdminPopup : IActionListener
{
	private Scroll scr = new();
	private static AdminPopup instance;
	private int size;
	private int iconID;
	private bool isShow;
	private int x, y, w, h;

	public static AdminPopup gI()
	{
		if (instance == null)
		{
			instance = new();
		}
		return instance;
	}

	public AdminPopup()
	{
		w = 320;
		h = GameCanvas.h / 2;
		// On a 1280-wide canvas, x = 640 - 160 = 480.
		x = (GameCanvas.w / 2) - w / 2;
		y = (GameCanvas.h / 2) - h / 2 - 20;
	}

	public void paint(mGraphics g)
	{
		if (!isShow) return;
		try
		{
			PopUp.paintPopUp(g, x, y, w, h, 16777215, false);
			// Shifts drawing by the scroll offset; the matching translate after the loop restores
			// it for later painting.
			g.translate(0, -scr.cmy);
			for (int i = 0; i < size; i++)
			{
				SmallImage.drawSmallImage(g, iconID, x + 5, y + (20 * i), 0, 0);
			}
			g.translate(0, scr.cmy);
		}
		catch (System.Exception ex)
		{
			UnityEngine.Debug.LogException(ex);
		}
	}

	public void perform(int idAction, object p)
	{
	}
}
