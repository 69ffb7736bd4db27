/*
 * Reads a payload in Java DataInput order: big-endian numbers and UTF strings prefixed by a 2-byte
 * length. Reading past the end throws, which optional trailing fields rely on. mark and reset
 * rewind to a saved position.
 */
using System;
using System.IO;
using System.Text;

public class myReader
{
	public sbyte[] buffer;

	private int posRead;

	private int posMark;

	public myReader(sbyte[] data)
	{
		buffer = data ?? new sbyte[0];
	}

	private int next()
	{
		if (posRead >= buffer.Length)
		{
			throw new EndOfStreamException();
		}
		return (byte)buffer[posRead++];
	}

	public sbyte readByte()
	{
		return (sbyte)next();
	}

	public byte readUnsignedByte()
	{
		return (byte)next();
	}

	public bool readBoolean()
	{
		return next() != 0;
	}

	public short readShort()
	{
		return (short)readUnsignedShort();
	}

	public int readUnsignedShort()
	{
		int high = next();
		return (high << 8) | next();
	}

	public int readInt()
	{
		return (readUnsignedShort() << 16) | readUnsignedShort();
	}

	public string readUTF()
	{
		int length = readUnsignedShort();
		if (available() < length)
		{
			throw new EndOfStreamException();
		}
		string text = Encoding.UTF8.GetString((byte[])(Array)buffer, posRead, length);
		posRead += length;
		return text;
	}

	public int available()
	{
		return buffer.Length - posRead;
	}

	public void mark(int readLimit)
	{
		posMark = posRead;
	}

	public void reset()
	{
		posRead = posMark;
	}
}
