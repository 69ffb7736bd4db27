/*
 * The tutorial hint.
 */
public class Hint
{
	public static bool isShow;
}
