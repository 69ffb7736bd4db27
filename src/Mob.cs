/*
 * A monster on the map: its foot position and height.
 */
public class Mob
{
	public int x;

	public int y;

	public int h;
}
