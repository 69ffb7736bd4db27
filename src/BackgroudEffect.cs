/*
 * The map's background effects.
 */
public class BackgroudEffect
{
	public static MyVector vBgEffect = new MyVector();
}
