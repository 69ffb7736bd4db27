/*
 * One message of the client's protocol: a command number and its payload. reader() hands out one
 * reader over the payload, so successive calls continue where the last read stopped; writer()
 * collects the payload of a message being built for sending.
 */
public class Message
{
	public sbyte command;

	private myReader dis;

	private DataOutputStream dos;

	public Message(sbyte command)
	{
		this.command = command;
		dos = new DataOutputStream();
	}

	public Message(sbyte command, sbyte[] data)
	{
		this.command = command;
		dis = new myReader(data);
	}

	public myReader reader()
	{
		return dis;
	}

	public DataOutputStream writer()
	{
		return dos;
	}

	public sbyte[] getData()
	{
		return dos.toByteArray();
	}
}
