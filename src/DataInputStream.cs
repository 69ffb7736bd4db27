/*
 * A myReader over a byte array that can also be opened on a TextAsset in Resources.
 */
using UnityEngine;

public class DataInputStream : myReader
{
	public DataInputStream(sbyte[] data) : base(data)
	{
	}

	public static DataInputStream getResourceAsStream(string path)
	{
		TextAsset asset = Resources.Load<TextAsset>(path);
		return asset == null ? null : new DataInputStream(ArrayCast.cast(asset.bytes));
	}

	public void close()
	{
		buffer = new sbyte[0];
	}
}
