/*
 * The pop-up command menu of the canvas.
 */
public class Menu
{
	public bool showMenu;
}
