/*
 * Effects created this frame.
 */
public class Effect
{
	public static MyVector newEff = new MyVector();
}
