/*
 * The TCP session to the game server. connect dials on a worker thread made by
 * AccountWorkerContext; once connected, that thread reads each framed message (command byte,
 * 4-byte big-endian length, payload) onto the receive queue that Main drains, and a second worker
 * writes the queued outgoing messages. The byte counters count every framed byte. A close made by
 * the client itself is not reported as a lost connection.
 */
using System;
using System.IO;
using System.Net.Sockets;
using System.Threading;
using Assets.src.g;

public class Session_ME
{
	private static Session_ME instance;

	public static int recvByteCount;

	public static int sendByteCount;

	/// <summary>
	/// These are volatile because the worker threads set them and the main thread reads them.
	/// </summary>
	public static volatile bool KeyReady;

	/// <summary>
	/// The reader thread fills this queue through NetworkMessagePump, and Main.Update drains it.
	/// </summary>
	public static MyVector recieveMsg = new MyVector();

	private readonly MyVector sendingMessage = new MyVector();

	private TcpClient client;

	private volatile bool connected;

	public static Session_ME gI()
	{
		return instance ?? (instance = new Session_ME());
	}

	public bool isConnected()
	{
		return connected;
	}

	public void connect(string host, int port)
	{
		// Closing first clears client, so any earlier workers see they are no longer current and
		// stop touching shared state. Each worker keeps its own socket through the lambda.
		close();
		TcpClient socket = new TcpClient();
		client = socket;
		startWorker(() => run(socket, host, port));
	}

	private static void startWorker(ThreadStart work)
	{
		Thread worker = AccountWorkerContext.Create(work);
		worker.IsBackground = true;
		worker.Start();
	}

	private void run(TcpClient socket, string host, int port)
	{
		try
		{
			// A connect that takes more than 10 seconds throws into the catch below. Since
			// connected is still false there, it is reported as a connection failure.
			if (!socket.ConnectAsync(host, port).Wait(10000))
			{
				throw new IOException("connect timed out");
			}
			Stream stream = socket.GetStream();
			connected = true;
			KeyReady = true;
			// The sender starts only once the stream exists.
			startWorker(() => send(socket, stream));
			Controller.isConnectOK = true;
			ServerListScreen.testConnect = 2;
			BinaryReader reader = new BinaryReader(stream);
			while (true)
			{
				sbyte command = reader.ReadSByte();
				byte[] length = reader.ReadBytes(4);
				if (length.Length < 4)
				{
					throw new EndOfStreamException();
				}
				// Big-endian length. For example, bytes 00 00 01 02 give 258. A short read of the
				// header or the payload means the stream ended, and it is raised as
				// EndOfStreamException.
				int size = (length[0] << 24) | (length[1] << 16) | (length[2] << 8) | length[3];
				byte[] payload = reader.ReadBytes(size);
				if (payload.Length < size)
				{
					throw new EndOfStreamException();
				}
				// The count includes the 5 header bytes as well as the payload.
				Interlocked.Add(ref recvByteCount, 5 + payload.Length);
				NetworkMessagePump.Enqueue(recieveMsg, new Message(command, ArrayCast.cast(payload)));
			}
		}
		catch (Exception)
		{
			// Only the current socket updates the flags. A socket already replaced by close or
			// connect is closed without reporting anything.
			if (client == socket)
			{
				bool wasConnected = connected;
				connected = false;
				KeyReady = false;
				// A drop after a successful connect counts as a disconnect, while failing to
				// connect counts as a connection failure.
				if (wasConnected) Controller.isDisconnected = true; else Controller.isConnectionFail = true;
			}
			socket.Close();
		}
	}

	private void send(TcpClient socket, Stream stream)
	{
		try
		{
			// The loop ends once client no longer refers to this socket. It polls the queue every
			// 5 ms, dequeuing under the same lock that sendMessage uses.
			while (client == socket)
			{
				Message msg = null;
				lock (sendingMessage)
				{
					if (sendingMessage.size() > 0)
					{
						msg = (Message)sendingMessage.elementAt(0);
						sendingMessage.removeElementAt(0);
					}
				}
				if (msg == null)
				{
					Thread.Sleep(5);
					continue;
				}
				byte[] data = ArrayCast.cast(msg.getData());
				byte[] frame = new byte[5 + data.Length];
				frame[0] = (byte)msg.command;
				frame[1] = (byte)(data.Length >> 24);
				frame[2] = (byte)(data.Length >> 16);
				frame[3] = (byte)(data.Length >> 8);
				frame[4] = (byte)data.Length;
				data.CopyTo(frame, 5);
				// When MaySend is false, the frame has already been taken off the queue and is not
				// written.
				if (AccountWorkerContext.MaySend)
				{
					stream.Write(frame, 0, frame.Length);
					Interlocked.Add(ref sendByteCount, frame.Length);
				}
			}
		}
		catch (Exception)
		{
		}
	}

	public void sendMessage(Message msg)
	{
		// The lock guards against the sender thread dequeuing at the same time. Messages queued
		// while no sender runs stay queued until one starts or clearSendingMessage empties the
		// queue.
		lock (sendingMessage)
		{
			sendingMessage.addElement(msg);
		}
	}

	public void clearSendingMessage()
	{
		lock (sendingMessage)
		{
			sendingMessage.removeAllElements();
		}
	}

	public void close()
	{
		TcpClient socket = client;
		// client is cleared before the socket is closed. The reader's blocked read then throws
		// into its catch, sees it is no longer current and skips reporting a lost connection.
		client = null;
		connected = false;
		KeyReady = false;
		if (socket != null)
		{
			socket.Close();
		}
	}
}
