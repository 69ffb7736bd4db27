/*
 * Receives the action of a command.
 */
public interface IActionListener
{
	void perform(int idAction, object p);
}
