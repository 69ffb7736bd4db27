/*
 * The chat input line.
 */
public class ChatTextField
{
	private static ChatTextField instance;

	public bool isShow;

	public static ChatTextField gI()
	{
		return instance ?? (instance = new ChatTextField());
	}
}
