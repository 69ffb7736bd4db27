/*
 * Base of the client's screens: the current screen is updated and painted each frame.
 */
public class mScreen
{
	public virtual void switchToMe()
	{
		GameCanvas.currentScreen = this;
	}

	public virtual void update()
	{
	}

	public virtual void paint(mGraphics g)
	{
		GameCanvas.instance.paintChangeMap(g);
	}
}
