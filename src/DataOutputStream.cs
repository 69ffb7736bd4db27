/*
 * Writes a payload in Java DataOutput order, the mirror of myReader.
 */
using System.IO;
using System.Text;

public class DataOutputStream
{
	private MemoryStream stream = new MemoryStream();

	public void writeByte(int value)
	{
		// The cast keeps only the low 8 bits, so the callers below can pass shifted ints unmasked.
		stream.WriteByte((byte)value);
	}

	/// <summary>
	/// Big-endian order, high byte first. For example, 0x1234 writes 0x12 then 0x34.
	/// </summary>
	public void writeShort(int value)
	{
		writeByte(value >> 8);
		writeByte(value);
	}

	public void writeInt(int value)
	{
		writeShort(value >> 16);
		writeShort(value);
	}

	/// <summary>
	/// The 2-byte prefix counts UTF-8 bytes, not characters. A null string is written as an empty
	/// one, with length 0.
	/// </summary>
	public void writeUTF(string value)
	{
		byte[] bytes = Encoding.UTF8.GetBytes(value ?? string.Empty);
		writeShort(bytes.Length);
		stream.Write(bytes, 0, bytes.Length);
	}

	public sbyte[] toByteArray()
	{
		return ArrayCast.cast(stream.ToArray());
	}

	public void close()
	{
		stream.Dispose();
	}
}
