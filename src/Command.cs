/*
 * A menu or button command: a caption or an image at x, y, and the action it hands to its listener
 * when performed.
 */
public class Command
{
	public string caption;

	public IActionListener actionListener;

	public int idAction;

	public object p;

	public int x;

	public int y;

	public Image img;

	public bool cmdClosePanel;

	public Command(string caption, IActionListener actionListener, int action, object p)
	{
		this.caption = caption;
		this.actionListener = actionListener;
		idAction = action;
		this.p = p;
	}

	public void perform(object p)
	{
		if (actionListener != null)
		{
			actionListener.perform(idAction, p);
		}
	}

	public void paint(mGraphics g)
	{
		if (img != null)
		{
			g.drawRegion(img, 0, 0, img.getWidth(), img.getHeight(), 0, x, y, cmdClosePanel ? mGraphics.HCENTER | mGraphics.VCENTER : 0);
			return;
		}
		mFont.tahoma_7b_white.drawString(g, caption, x, y, mFont.LEFT);
	}
}
