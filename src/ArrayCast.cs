/// <summary>
/// Copies byte and sbyte arrays into new arrays element by element, reinterpreting the bits, so 200
/// becomes -56 and back.
/// </summary>
public class ArrayCast
{
	public static sbyte[] cast(byte[] data)
	{
		sbyte[] array = new sbyte[data.Length];
		for (int i = 0; i < array.Length; i++)
		{
			array[i] = (sbyte)data[i];
		}
		return array;
	}

	public static byte[] cast(sbyte[] data)
	{
		byte[] array = new byte[data.Length];
		for (int i = 0; i < array.Length; i++)
		{
			array[i] = (byte)data[i];
		}
		return array;
	}
}
