/*
 * The effects playing on the map.
 */
public class EffecMn
{
	public static MyVector vEff = new MyVector();
}
