// Stand-in for the game server: speaks the client's framing on 127.0.0.1, prints what it receives, answers a login, and sends what is typed on standard input.
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;

namespace GameServer
{
	// Frame: sbyte command, int32 BE payload length, payload. Strings: uint16 BE length + UTF-8 bytes.
	static class Program
	{
		static int port = 14445, lastId;
		static int[] look = { 0, 0, 0 };
		static readonly List<Stream> clients = new List<Stream>();

		static void Log(string s) => Console.WriteLine("[server " + port + "] " + s);

		static byte[] Take(Stream s, int n) { var b = new byte[n]; s.ReadExactly(b); return b; }
		static int Get(Stream s, int n) { int v = 0; foreach (var b in Take(s, n)) v = v << 8 | b; return n == 1 ? (sbyte)v : n == 2 ? (short)v : v; }
		static string GetUtf(Stream s) => Encoding.UTF8.GetString(Take(s, (ushort)Get(s, 2)));
		static void Put(Stream m, int v, int n) { for (int i = n - 1; i >= 0; i--) m.WriteByte((byte)(v >> 8 * i)); }
		static void PutUtf(Stream m, string t) { var b = Encoding.UTF8.GetBytes(t); Put(m, b.Length, 2); m.Write(b); }

		// Parses a decimal that must fit in n bytes (signed or unsigned).
		static int Num(string s, int n)
		{
			long v = long.Parse(s), lim = 1L << 8 * n;
			if (v < -lim / 2 || v >= lim) throw new FormatException("out of range: " + s);
			return (int)v;
		}

		static byte[] Frame(int cmd, byte[] p) { var m = new MemoryStream(); Put(m, cmd, 1); Put(m, p.Length, 4); m.Write(p); return m.ToArray(); }

		static void Send(Stream s, int cmd, byte[] p) { var f = Frame(cmd, p); lock (s) s.Write(f); }

		static int Broadcast(int cmd, byte[] p)
		{
			int k = 0;
			lock (clients)
				foreach (var s in clients)
					try { Send(s, cmd, p); k++; } catch (Exception) { }
			return k;
		}

		static string Describe(int cmd, byte[] p)
		{
			var m = new MemoryStream(p);
			try
			{
				switch (cmd)
				{
					case -101: return " login account=" + GetUtf(m) + " password=" + GetUtf(m);
					case 22: return " ticket=" + GetUtf(m);
					case -38: return " finish-update";
					case -40: return " item-move type=" + Get(m, 1) + " index=" + Get(m, 1);
				}
			}
			catch (EndOfStreamException) { return " truncated hex=" + Convert.ToHexString(p); }
			return " hex=" + Convert.ToHexString(p);
		}

		static void Serve(TcpClient c)
		{
			var s = c.GetStream();
			lock (clients) clients.Add(s);
			try
			{
				while (true)
				{
					int cmd = Get(s, 1), len = Get(s, 4);
					var p = Take(s, len);
					Log("recv cmd=" + cmd + " len=" + len + Describe(cmd, p));
					if (cmd != -101) continue;
					string name;
					try { name = GetUtf(new MemoryStream(p)); } catch (EndOfStreamException) { continue; }
					int id = Interlocked.Increment(ref lastId);
					var m = new MemoryStream();
					Put(m, id, 4); PutUtf(m, name); foreach (var v in look) Put(m, v, 2);
					Send(s, -30, m.ToArray());
					m = new MemoryStream();
					Put(m, 1, 2); Put(m, 0, 1); Put(m, 100, 2); Put(m, 100, 2);
					Send(s, -24, m.ToArray());
					Log("sent login reply charId=" + id + " and game ready");
				}
			}
			catch (Exception) { }
			lock (clients) clients.Remove(s);
			c.Close();
			Log("client closed");
		}

		static int Main(string[] args)
		{
			for (int i = 0; i < args.Length; i++)
				if (args[i] == "--port" && i + 1 < args.Length) port = ushort.Parse(args[++i]);
				else if (args[i] == "--look" && i + 1 < args.Length && args[i + 1].Split(':').Length == 3) look = Array.ConvertAll(args[++i].Split(':'), t => Num(t, 2));
				else { Console.Error.WriteLine("usage: GameServer [--port N] [--look HEAD:BODY:LEG]"); return 2; }
			var listener = new TcpListener(IPAddress.Loopback, port);
			try { listener.Start(); }
			catch (SocketException e) { Log("cannot listen: " + e.Message); return 1; }
			Log("listening on 127.0.0.1:" + port);
			new Thread(() =>
			{
				while (true)
				{
					var c = listener.AcceptTcpClient();
					new Thread(() => Serve(c)) { IsBackground = true }.Start();
				}
			}) { IsBackground = true }.Start();

			const string portalKinds = "bssibbssibshb"; // b=byte, s=UTF, i=int, h=short; last byte (route) optional
			string line;
			while ((line = Console.ReadLine()) != null)
			{
				var t = line.Split(' ', StringSplitOptions.RemoveEmptyEntries);
				if (t.Length == 0) continue;
				try
				{
					if (t[0] == "quit" && t.Length == 1) { listener.Stop(); return 0; }
					if (t[0] == "send" && (t.Length == 2 || t.Length == 3))
					{
						int cmd = sbyte.Parse(t[1]);
						var p = Convert.FromHexString(t.Length == 3 ? t[2] : "");
						Log("sent cmd=" + cmd + " len=" + p.Length + " to " + Broadcast(cmd, p) + " client(s)");
					}
					else if (t[0] == "portal" && (t.Length == 13 || t.Length == 14))
					{
						var m = new MemoryStream();
						for (int i = 1; i < t.Length; i++)
						{
							char k = portalKinds[i - 1];
							if (k == 's') PutUtf(m, t[i] == "-" ? "" : t[i]);
							else { int n = k == 'b' ? 1 : k == 'h' ? 2 : 4; Put(m, Num(t[i], n), n); }
						}
						var p = m.ToArray();
						Log("sent portal cmd=21 len=" + p.Length + " to " + Broadcast(21, p) + " client(s): " + string.Join(' ', t, 1, t.Length - 1) + " hex=" + Convert.ToHexString(p));
					}
					else throw new FormatException("expected: send CMD [HEX] | portal DIR NAME HOST PORT LANG IDX RETNAME RETHOST RETPORT RETIDX TICKET CASTMS [ROUTE] | quit");
				}
				catch (Exception e) { Log("error: " + e.Message + " (line: " + line + ")"); }
			}
			Thread.Sleep(Timeout.Infinite);
			return 0;
		}
	}
}
