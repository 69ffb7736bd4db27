/*
 * A line of game information shown on the game screen; the newest message is painted.
 */
public class InfoLine
{
	public MyVector info = new MyVector();

	public Command cmdChat;

	public void addInfo(string s, int type)
	{
		info.addElement(s);
		Res.outz("[INFO] " + s);
	}

	public void hide()
	{
		info.removeAllElements();
	}

	public void paint(mGraphics g, int x, int y)
	{
		if (info.size() > 0)
		{
			mFont.tahoma_7b_yellow.drawString(g, (string)info.elementAt(info.size() - 1), x, y, mFont.CENTER);
		}
	}
}
