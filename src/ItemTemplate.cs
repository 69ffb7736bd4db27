/*
 * The shared definition of an item: id and type.
 */
public class ItemTemplate
{
	public short id;

	public int type;
}
