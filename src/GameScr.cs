/*
 * The game screen: the characters on the map, the info lines, the camera and the lists the map
 * and the social panels fill. findCharInMap searches the player's own character and the map's.
 */
public class GameScr : mScreen
{
	private static GameScr instance;

	public static InfoLine info1 = new InfoLine();

	public static InfoLine info2 = new InfoLine();

	public static MyVector vCharInMap = new MyVector();

	public static MyVector textTime = new MyVector();

	public static MyVector vClan = new MyVector();

	public static MyVector vFriend = new MyVector();

	public static MyVector vEnemies = new MyVector();

	public static int vcData;

	public static int vsData;

	public static int vcItem;

	public static int vsItem;

	public static int cmx;

	public static int cmy;

	public static int shock_scr;

	public static bool isPaint = true;

	public static GameScr gI()
	{
		return instance ?? (instance = new GameScr());
	}

	/// <summary>
	/// The player's own character is checked first, then vCharInMap is scanned in order. The first
	/// id match is returned, and null if there is none.
	/// </summary>
	public static Char findCharInMap(int charId)
	{
		Char me = Char.myCharz();
		if (me.charID == charId)
		{
			return me;
		}
		for (int i = 0; i < vCharInMap.size(); i++)
		{
			Char c = (Char)vCharInMap.elementAt(i);
			if (c.charID == charId)
			{
				return c;
			}
		}
		return null;
	}

	/// <summary>
	/// Unlike resetAllvector, this also stops any screen shake and leaves textTime as it is.
	/// </summary>
	public static void clearGameScr()
	{
		vCharInMap.removeAllElements();
		shock_scr = 0;
	}

	public static void resetAllvector()
	{
		vCharInMap.removeAllElements();
		textTime.removeAllElements();
	}

	public static void loadCamera(bool fullScreen, int cx, int cy)
	{
		Char me = Char.myCharz();
		// A negative cx or cy means the camera centres on the player's own character. The camera's
		// top-left is that centre minus half the screen. For example, me.cx 400 on an 800-wide
		// screen gives cmx 0.
		cmx = (cx < 0 ? me.cx : cx) - GameCanvas.w / 2;
		cmy = (cy < 0 ? me.cy : cy) - GameCanvas.h / 2;
	}

	public override void update()
	{
		// shock_scr counts down by one each update and stops at zero.
		if (shock_scr > 0)
		{
			shock_scr--;
		}
	}

	public override void paint(mGraphics g)
	{
		if (!isPaint)
		{
			return;
		}
		g.setColor(0x2E5A1C);
		g.fillRect(0, 0, GameCanvas.w, GameCanvas.h);
		Char me = Char.myCharz();
		// The name is drawn at the character's world position minus the camera offset, in screen
		// coordinates.
		mFont.tahoma_7b_white.drawString(g, me.cName, me.cx - cmx, me.cy - cmy, mFont.CENTER);
		info1.paint(g, GameCanvas.w / 2, 8);
	}
}
