/*
 * The map the player is on: map and zone ids, background types and the items lying on it.
 */
public class TileMap
{
	public static int mapID;

	public static int zoneID;

	public static int bgType;

	public static int lastType;

	public static MyVector vCurrItem = new MyVector();
}
