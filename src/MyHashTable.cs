/*
 * A key to value table with the calls of a Java Hashtable; get answers null for a missing key.
 */
using System.Collections.Generic;

public class MyHashTable
{
	private readonly Dictionary<object, object> table = new Dictionary<object, object>();

	public void put(object key, object value)
	{
		table[key] = value;
	}

	public object get(object key)
	{
		object value;
		return table.TryGetValue(key, out value) ? value : null;
	}
}
