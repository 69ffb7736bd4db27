/*
 * The chat bubble shown over the game.
 */
public class ChatPopup
{
	public static ChatPopup currChatPopup;
}
