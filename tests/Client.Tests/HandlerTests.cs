// Kim Thần, costume, Lôi Long and ring storage messages handed to Controller as the session hands them; the deposit check and request.
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Reflection;
using Xunit;

/// <summary>
/// xUnit makes a new instance for each test, so the constructor and Dispose run around every test.
/// Each test passes a hand-built payload to Controller.gI().onMessage. The global game state those
/// messages change is reset before each test and put back after it.
/// </summary>
public sealed class HandlerTests : IDisposable
{
	/// <summary>
	/// This is read before the constructor replaces GameCanvas.panel, so Dispose can restore the
	/// panel that other tests see.
	/// </summary>
	private readonly Panel savedPanel = GameCanvas.panel;

	public HandlerTests()
	{
		// The map characters, your own character and queued outgoing messages are cleared, and the
		// test is pinned to map 5, zone 1. Each test then starts the same way whatever order the
		// tests run in.
		ServerPortal.active = false;
		GameCanvas.panel = new Panel();
		GameScr.vCharInMap.removeAllElements();
		Char.clearMyChar();
		TileMap.mapID = 5;
		TileMap.zoneID = 1;
		Session_ME.gI().clearSendingMessage();
	}

	public void Dispose()
	{
		GameCanvas.panel = savedPanel;
		GameScr.vCharInMap.removeAllElements();
		Char.clearMyChar();
		GameCanvas.isLoading = Controller.isLoadingData = false;
		// The deposit test leaves a live session open. Here it is closed, its queue is emptied and
		// the connection flags are cleared.
		Session_ME.gI().close();
		Session_ME.gI().clearSendingMessage();
		Controller.isConnectOK = false;
		ServerListScreen.testConnect = -1;
	}

	/// <summary>
	/// A non-negative cut keeps only the first cut bytes, so a handler can be given a truncated
	/// message. For example, cut 1 keeps just the leading byte. The cut must not exceed the payload
	/// length, or the range throws.
	/// </summary>
	private static void Receive(sbyte command, Action<DataOutputStream> write, int cut = -1)
	{
		DataOutputStream d = new DataOutputStream();
		write(d);
		sbyte[] bytes = d.toByteArray();
		Controller.gI().onMessage(new Message(command, cut < 0 ? bytes : bytes[..cut]));
	}

	/// <summary>
	/// The arguments are flat (id, level) pairs. Tiers(7001, 2, 7002, 9) writes a count of 2, then
	/// 7001/2 and 7002/9. An odd number of arguments would read past the end at idLevel[i + 1].
	/// </summary>
	private static void Tiers(params int[] idLevel)
	{
		Receive(Controller.EXTENSION, d =>
		{
			d.writeByte(183);
			d.writeByte(0);
			d.writeShort(idLevel.Length / 2);
			for (int i = 0; i < idLevel.Length; i += 2)
			{
				d.writeInt(idLevel[i]);
				d.writeByte(idLevel[i + 1]);
			}
		});
	}

	/// <summary>
	/// The payload is 1 + 4 + 1 + 8 + 2 = 16 bytes. A cut of 15 keeps everything except the last
	/// byte of the duration.
	/// </summary>
	private static void LoiLong(int first, int charId, int kind, int duration, int cut = -1)
	{
		Receive(Controller.LOI_LONG, d =>
		{
			d.writeByte(first);
			d.writeInt(charId);
			d.writeByte(kind);
			foreach (int v in new[] { 100, 200, 160, 200 })
			{
				d.writeShort(v);
			}
			d.writeShort(duration);
		}, cut);
	}

	[Fact]
	public void KimThanTiersAndCostumeUpdateShareTheirCommand()
	{
		Char one = new Char { charID = 7001 }, two = new Char { charID = 7002 };
		int models = AnimeCostumeCatalog.Count;
		Tiers(7001, 2, 7002, 9);
		Assert.Equal(2, KimThanPhapTuong.BacCua(one));
		// A level of 9 is stored, but BacCua reads it back as 4.
		Assert.Equal(4, KimThanPhapTuong.BacCua(two));
		Receive(Controller.EXTENSION, d => d.writeByte(183), 1);
		// Both level 0 and level -1 leave BacCua at 0 afterwards.
		Tiers(7001, 0, 7002, -1);
		Assert.Equal(0, KimThanPhapTuong.BacCua(one));
		Assert.Equal(0, KimThanPhapTuong.BacCua(two));
		Assert.Equal(models, AnimeCostumeCatalog.Count);

		// The costume update goes through the same EXTENSION command as the tier lists; only the
		// leading byte differs.
		Receive(Controller.EXTENSION, d =>
		{
			d.writeByte(167);
			d.writeByte(1);
			d.writeByte(1);
			foreach (int v in new[] { 3900, 3909, 13900, 14900, 1900, 1901, 1902 })
			{
				d.writeShort(v);
			}
			d.writeUTF("res:Anime3Attack/natsu");
			d.writeByte(0);
			d.writeByte(0);
			d.writeUTF("");
			foreach (int v in new[] { 70, 80, 74, 68, 52, 33, 35 })
			{
				d.writeShort(v);
			}
		});
		try
		{
			// The triple (3900, 3901, 3902) must resolve to the catalog count taken before the
			// update. Tier 0 must also survive the costume message.
			Assert.Equal(models, AnimeCostumeCatalog.Model(3900, 3901, 3902));
			Assert.Equal(0, KimThanPhapTuong.BacCua(one));
		}
		finally
		{
			// The catalog keeps its entries in a private static list. The head-3900 entry is
			// removed with reflection so later tests that read AnimeCostumeCatalog.Count see the
			// original size.
			FieldInfo entries = typeof(AnimeCostumeCatalog).GetField("entries", BindingFlags.NonPublic | BindingFlags.Static);
			((List<AnimeCostumeCatalog.Entry>)entries.GetValue(null)).RemoveAll(e => e.head == 3900);
		}
	}

	[Fact]
	public void LoiLongMessageStartsTheAttackOfAnOwnerInTheMapOnly()
	{
		// The login reply makes the player's own character a Lôi Long owner (id 501).
		Receive(Controller.LOGIN_OK, d =>
		{
			d.writeInt(501);
			d.writeUTF("me");
			d.writeShort(2050);
			d.writeShort(2051);
			d.writeShort(2052);
		});
		Char me = Char.myCharz();
		Char owner = new Char { charID = 502, head = 2050, body = 2051, leg = 2052 };
		Char other = new Char { charID = 503, head = 2020, body = 2021, leg = 2022 };
		GameScr.vCharInMap.addElement(owner);
		GameScr.vCharInMap.addElement(other);

		// None of these four messages starts the attack: one is cut short, one has leading byte 2,
		// one has duration 9000, and one names character 503 while it still wears other parts.
		// Character 503 only takes the owner's parts after its message has been handled.
		LoiLong(1, 502, 1, 1000, 15);
		LoiLong(2, 502, 1, 1000);
		LoiLong(1, 502, 1, 9000);
		LoiLong(1, 503, 1, 1000);
		other.head = 2050;
		other.body = 2051;
		other.leg = 2052;
		Assert.Equal(-7, owner.loiLongVisuals.BodyPose(owner, -7));
		Assert.Equal(-7, other.loiLongVisuals.BodyPose(other, -7));

		LoiLong(1, 502, 1, 1000);
		LoiLong(1, 501, 0, 600);
		// Only now, after two complete messages, does BodyPose return a pose instead of the -7
		// passed in.
		Assert.NotEqual(-7, owner.loiLongVisuals.BodyPose(owner, -7));
		Assert.NotEqual(-7, me.loiLongVisuals.BodyPose(me, -7));
		// The message for character 503 was dropped earlier and is not replayed just because it
		// now matches.
		Assert.Equal(-7, other.loiLongVisuals.BodyPose(other, -7));
	}

	[Fact]
	public void StorageOpenReplyFillsThePanelOrEndsThere()
	{
		Panel panel = GameCanvas.panel;
		Action<DataOutputStream> ring = d =>
		{
			d.writeByte(2);
			d.writeShort(4321);
			d.writeUTF("Nhẫn");
		};
		Receive(Controller.BOX_OPEN, ring);
		Assert.True(panel.isRingStorage && panel.isShow);
		Assert.Equal(4321, panel.ringStorageIcon);
		Assert.Equal("Nhẫn", panel.ringStorageName);

		// The 5-byte cut keeps the mode byte and the icon but loses part of the name. That reply
		// clears the ring fields to -1 and null instead of leaving the earlier values.
		Receive(Controller.BOX_OPEN, ring, 5);
		Assert.False(panel.isRingStorage);
		Assert.Equal(-1, panel.ringStorageIcon);
		Assert.Null(panel.ringStorageName);

		panel.hide();
		// A reply made of the leading byte 1 alone does not reopen the hidden panel.
		Receive(Controller.BOX_OPEN, d => d.writeByte(1));
		Assert.False(panel.isShow);
	}

	[Fact]
	public void DepositIsCheckedAgainstTheBagAndSentAsItemMove()
	{
		Item kept = new Item(), ring = new Item(), outside = new Item();
		Char.myCharz().arrItemBag = new[] { kept, null, ring };
		Assert.True(RingStorageClient.CanDeposit(new Panel(), ring));
		// A panel of type 12 refuses the deposit even though the ring is in the bag.
		Assert.False(RingStorageClient.CanDeposit(new Panel { type = 12 }, ring));
		// An item that is not in arrItemBag cannot be deposited.
		Assert.False(RingStorageClient.CanDeposit(new Panel(), outside));

		// Port 0 lets the OS choose a free loopback port, and the client connects to whatever port
		// was chosen.
		TcpListener server = new TcpListener(IPAddress.Loopback, 0);
		server.Start();
		try
		{
			Session_ME.gI().connect("127.0.0.1", ((IPEndPoint)server.LocalEndpoint).Port);
			using (TcpClient client = server.AcceptTcpClient())
			{
				client.ReceiveTimeout = 5000;
				// Depositing outside writes nothing, so the first seven bytes read are the frame
				// for ring. The 5-second ReceiveTimeout makes a missing frame fail the test
				// instead of hanging it.
				RingStorageClient.Deposit(outside);
				RingStorageClient.Deposit(ring);
				byte[] frame = new BinaryReader(client.GetStream()).ReadBytes(7);
				Assert.Equal(new byte[] { 0xD8, 0, 0, 0, 2, 10, 2 }, frame);
			}
		}
		finally
		{
			server.Stop();
		}
	}
}
