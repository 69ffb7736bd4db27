/*
 * An item in a bag or a shop: its template and its special buy price.
 */
public class Item
{
	public ItemTemplate template;

	public int buySpec;
}
