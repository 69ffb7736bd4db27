/*
 * A growable list with the element calls of a Java Vector.
 */
using System.Collections.Generic;

public class MyVector
{
	private readonly List<object> items = new List<object>();

	public void addElement(object o)
	{
		items.Add(o);
	}

	public int size()
	{
		return items.Count;
	}

	public object elementAt(int index)
	{
		return items[index];
	}

	public void removeElementAt(int index)
	{
		items.RemoveAt(index);
	}

	public void removeAllElements()
	{
		items.Clear();
	}
}
