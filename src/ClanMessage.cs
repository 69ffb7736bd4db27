/*
 * The clan's messages.
 */
public class ClanMessage
{
	public static MyVector vMessage = new MyVector();
}
