// Tests of the jobs that need only the build, run through the client's own code as the program
// joins it, then the rules and error paths those jobs rest on.
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using System.Runtime.CompilerServices;
using Assets.src.g;
using UnityEngine;
using Xunit;

/// <summary>
/// Reads the catalog's private static fields entries and extraOffensive by reflection so that each
/// test can undo Receive. xUnit builds one instance per test and disposes it afterwards, so the
/// snapshot in the constructor and the restore in Dispose bracket every test.
/// </summary>
public class BuildJobTests : IDisposable
{
	const BindingFlags Hidden = BindingFlags.NonPublic | BindingFlags.Static;
	static readonly FieldInfo catalogEntries = typeof(AnimeCostumeCatalog).GetField("entries", Hidden);
	static readonly FieldInfo catalogExtra = typeof(AnimeCostumeCatalog).GetField("extraOffensive", Hidden);
	/// <summary>
	/// Keeps the entry objects in their original order, so that Dispose can rebuild the list with
	/// the same objects at the same model indices.
	/// </summary>
	readonly List<(AnimeCostumeCatalog.Entry entry, string attack2, int ticks)> catalog = new();
	/// <summary>
	/// The object held in extraOffensive before the test; Dispose sets the field back to this
	/// reference.
	/// </summary>
	readonly object extra = catalogExtra.GetValue(null);

	// Receive changes the catalog for good (entries are replaced, attack2 and auraTicks set in place):
	// each test puts it back as it found it.
	public BuildJobTests()
	{
		foreach (AnimeCostumeCatalog.Entry e in (List<AnimeCostumeCatalog.Entry>)catalogEntries.GetValue(null))
			catalog.Add((e, e.attack2, e.auraTicks));
	}

	public void Dispose()
	{
		List<AnimeCostumeCatalog.Entry> list = (List<AnimeCostumeCatalog.Entry>)catalogEntries.GetValue(null);
		// Clearing and refilling the same list object keeps any other reference to it valid.
		// Entries the test appended are dropped, and entries it replaced come back.
		list.Clear();
		foreach (var (entry, attack2, ticks) in catalog)
		{
			entry.attack2 = attack2;
			entry.auraTicks = ticks;
			list.Add(entry);
		}
		catalogExtra.SetValue(null, extra);
	}

	/// <summary>
	/// Records each perform as "idAction:p", so a null argument shows as "3005:" and one string
	/// shows both the action and its argument.
	/// </summary>
	sealed class Listener : IActionListener
	{
		public readonly List<string> calls = new();
		public void perform(int idAction, object p) { calls.Add(idAction + ":" + p); }
	}

	/// <summary>One entry as the server writes it: looks, icons and auras follow from the head.</summary>
	static void WriteEntry(DataOutputStream d, int head, int flags = 0, int foot = 0, string suffix = "")
	{
		// Seven shorts taken from the head: for head 3000 they are 3000, 3009, 13000, 14000, 1000,
		// 1001 and 1002. The lookups in the catalog test use 3009, 14000, 1001 and 1002 from this
		// list.
		foreach (int v in new[] { head, head + 9, head + 10000, head + 11000, head - 2000, head - 1999, head - 1998 })
			d.writeShort(v);
		d.writeUTF("res:Anime3Attack/natsu");
		// The catalog test writes flags 3 here and then expects both ground and combatPose set on
		// the entry.
		d.writeByte(flags);
		// A foot of -5 goes out as one byte and comes back as footOffset -5, so the byte is read
		// as signed.
		d.writeByte(foot);
		d.writeUTF(suffix);
		foreach (int v in new[] { 70, 80, 74, 68, 52, 33, 35 })
			d.writeShort(v);
	}

	/// <summary>A catalog update: the two header bytes, then the body, optionally cut to its first bytes.</summary>
	static Message Update(Action<DataOutputStream> body, int first = 167, int second = 1, int cut = -1)
	{
		DataOutputStream d = new DataOutputStream();
		d.writeByte(first);
		d.writeByte(second);
		body(d);
		// With cut 20, the slice keeps the two header bytes, the entry count and 17 bytes of the
		// first entry. That stops inside the entry's string, which follows 14 bytes of shorts. A
		// cut of -1 keeps the whole payload.
		sbyte[] bytes = d.toByteArray();
		return new Message(Controller.EXTENSION, cut < 0 ? bytes : bytes[..cut]);
	}

	[Fact]
	public void Job4_CatalogLooksUpAndTakesServerUpdateWithTrailingSections()
	{
		Assert.Equal(0, AnimeCostumeCatalog.Model(2029, 2030, 2031));
		Assert.Equal(20002, AnimeCostumeCatalog.FirstBodyIcon(2029, 0));
		Assert.Equal(3, AnimeCostumeCatalog.AuraTier(0, 106));
		Assert.Equal("aura_114_0_ground_v1", AnimeCostumeCatalog.AuraResourceName(114, 0));
		// The count before the update, which becomes the model index of the one entry appended
		// below.
		int model = AnimeCostumeCatalog.Count;
		Assert.True(AnimeCostumeCatalog.Receive(Update(d =>
		{
			// One entry whose head, 3000, is not in the built-in catalog, so it is appended rather
			// than replacing an entry.
			d.writeByte(1);
			WriteEntry(d, 3000, flags: 3, foot: -5, suffix: "_s");
			d.writeByte(2); // extra offensive ranges
			// Two inclusive ranges, 500 to 510 and 600 to 600; 505 and 600 fall inside them and
			// 511 does not.
			d.writeShort(500); d.writeShort(510); d.writeShort(600); d.writeShort(600);
			d.writeByte(2); // attack2 by head; a head without an entry is skipped
			d.writeShort(4444); d.writeUTF("res:none");
			d.writeShort(3000); d.writeUTF("res:second");
			d.writeByte(2); // aura ticks by head; 0 becomes 1
			// The tick of 0 for head 3000 is read back as 1 through AuraTicks(1000), and 1000 is
			// the fifth value WriteEntry writes for that head.
			d.writeShort(3000); d.writeByte(0);
			d.writeShort(2020); d.writeByte(7);
		})));
		Assert.Equal(model + 1, AnimeCostumeCatalog.Count);
		Assert.Equal(model, AnimeCostumeCatalog.Model(3000, 3001, 3002));
		AnimeCostumeCatalog.Entry entry = AnimeCostumeCatalog.Get(model);
		Assert.True(entry.ground && entry.combatPose);
		Assert.Equal(-5, entry.footOffset);
		// 14000 is the fourth value WriteEntry wrote for head 3000, and 3009 is its second.
		Assert.Equal(14000, AnimeCostumeCatalog.FirstBodyIcon(3009, model));
		Assert.Equal(2, AnimeCostumeCatalog.AuraTier(model, 1001));
		// The "_s" suffix written with the entry ends the resource name, after the aura id and the
		// second argument.
		Assert.Equal("aura_1002_1_s", AnimeCostumeCatalog.AuraResourceName(1002, 1));
		Assert.True(AnimeCostumeCatalog.IsExtraOffensive(505) && AnimeCostumeCatalog.IsExtraOffensive(600));
		Assert.False(AnimeCostumeCatalog.IsExtraOffensive(511));
		Assert.Equal("res:second", entry.attack2);
		Assert.Equal(1, AnimeCostumeCatalog.AuraTicks(1000));
		Assert.Equal(7, AnimeCostumeCatalog.AuraTicks(103));
	}

	[Theory]
	[InlineData(2020, 2021, 2022, 0)]
	[InlineData(2029, 2030, 2031, 0)]
	[InlineData(2020, 2022, 2022, -1)]
	[InlineData(2020, 2021, 2021, -1)]
	[InlineData(3999, 4000, 4001, -1)]
	public void Catalog_ModelNeedsAKnownHeadWithConsecutiveBodyAndLeg(int head, int body, int leg, int model)
	{
		Assert.Equal(model, AnimeCostumeCatalog.Model(head, body, leg));
	}

	[Theory]
	[InlineData(2020, 0, 32020, 32019)]
	[InlineData(2029, 0, 20002, 20001)]
	[InlineData(2050, -1, -1, 22001)]
	[InlineData(3999, 64, -1, -1)]
	public void Catalog_FirstBodyAndPortraitIconsFollowTheForm(int head, int model, int firstBody, int portrait)
	{
		Assert.Equal(firstBody, AnimeCostumeCatalog.FirstBodyIcon(head, model));
		Assert.Equal(portrait, AnimeCostumeCatalog.PortraitIcon(head));
	}

	[Theory]
	[InlineData(32017, false, false)]
	[InlineData(32018, true, false)]
	[InlineData(32020, true, true)]
	[InlineData(32074, true, true)]
	[InlineData(32075, false, false)]
	[InlineData(20200, true, false)]
	[InlineData(20238, false, false)]
	[InlineData(22001, true, false)]
	[InlineData(22002, true, true)]
	[InlineData(20237, true, true)]
	public void Catalog_IconRangesOfPortraitsAndBodies(int icon, bool anime, bool body)
	{
		Assert.Equal(anime, AnimeCostumeCatalog.IsAnimeIcon(icon));
		Assert.Equal(body, AnimeCostumeCatalog.IsBodyIcon(icon));
	}

	[Theory]
	[InlineData(0, 103, 1, "aura_103_0")]
	[InlineData(0, 100, 2, "aura_100_0")]
	[InlineData(0, 106, 3, "aura_106_0")]
	[InlineData(0, 114, 0, "aura_114_0_ground_v1")]
	[InlineData(-1, 103, 0, "aura_103_0")]
	[InlineData(64, -1, 0, "aura_-1_0")]
	public void Catalog_AuraTierAndResourceName(int model, int aura, int tier, string resource)
	{
		Assert.Equal(tier, AnimeCostumeCatalog.AuraTier(model, aura));
		Assert.Equal(resource, AnimeCostumeCatalog.AuraResourceName(aura, 0));
	}

	[Theory]
	[InlineData(167, 1, 2)]
	[InlineData(168, 1, -1)]
	[InlineData(167, 2, -1)]
	[InlineData(167, 1, 20)]
	public void Catalog_ReceiveRejectsWrongHeaderOrShortPayloadWithoutChange(int first, int second, int cut)
	{
		int count = AnimeCostumeCatalog.Count;
		AnimeCostumeCatalog.Entry model0 = AnimeCostumeCatalog.Get(0);
		Assert.False(AnimeCostumeCatalog.Receive(Update(d => { d.writeByte(2); WriteEntry(d, 2020); WriteEntry(d, 3000); }, first, second, cut)));
		Assert.Equal(count, AnimeCostumeCatalog.Count);
		Assert.Same(model0, AnimeCostumeCatalog.Get(0));
		Assert.Equal(-1, AnimeCostumeCatalog.Model(3000, 3001, 3002));
	}

	[Fact]
	public void Catalog_TrailingSectionsAreOptionalAndReplaceWhenPresent()
	{
		// No entries, then one range from 500 to 510.
		Assert.True(AnimeCostumeCatalog.Receive(Update(d => { d.writeByte(0); d.writeByte(1); d.writeShort(500); d.writeShort(510); })));
		// A payload that ends after the entry count has no trailing section, and the earlier
		// ranges stay, so 510 still counts.
		Assert.True(AnimeCostumeCatalog.Receive(Update(d => d.writeByte(0))));
		Assert.True(AnimeCostumeCatalog.IsExtraOffensive(510));
		// A count larger than the pairs present takes the pairs there are.
		Assert.True(AnimeCostumeCatalog.Receive(Update(d => { d.writeByte(0); d.writeByte(3); d.writeShort(700); d.writeShort(700); })));
		Assert.True(AnimeCostumeCatalog.IsExtraOffensive(700));
		// A section that is present replaces the ranges, so 510 is gone.
		Assert.False(AnimeCostumeCatalog.IsExtraOffensive(510));
		// A count of 0 clears every range.
		Assert.True(AnimeCostumeCatalog.Receive(Update(d => { d.writeByte(0); d.writeByte(0); })));
		Assert.False(AnimeCostumeCatalog.IsExtraOffensive(700));
	}

	[Fact]
	public void Catalog_ReceiveAppendsUpTo64EntriesAndReplacesBySameHeadInPlace()
	{
		// The room left under the 64-entry cap; two more entries than fit are sent.
		int free = 64 - AnimeCostumeCatalog.Count;
		Assert.True(AnimeCostumeCatalog.Receive(Update(d => { d.writeByte(free + 2); for (int i = 0; i < free + 2; i++) WriteEntry(d, 3000 + 10 * i); })));
		Assert.Equal(64, AnimeCostumeCatalog.Count);
		// The last entry that fits is index 63, with head 3000 + 10 * (free - 1) = 2990 + 10 *
		// free. For example, with 2 entries built in, free is 62 and index 63 gets head 3610. The
		// next head is dropped.
		Assert.Equal(63, AnimeCostumeCatalog.Model(2990 + 10 * free, 2991 + 10 * free, 2992 + 10 * free));
		Assert.Equal(-1, AnimeCostumeCatalog.Model(3000 + 10 * free, 3001 + 10 * free, 3002 + 10 * free));
		// The count stays at 64 and head 2023 sits at model 1. At the cap, an entry for a head
		// already present replaces that slot instead of being dropped.
		Assert.True(AnimeCostumeCatalog.Receive(Update(d => { d.writeByte(1); WriteEntry(d, 2023); })));
		Assert.Equal(64, AnimeCostumeCatalog.Count);
		Assert.Equal(1, AnimeCostumeCatalog.Model(2023, 2024, 2025));
		Assert.Equal(12023, AnimeCostumeCatalog.FirstBodyIcon(2023, 1));
	}

	static Item ShopItem(int id, int type, int buySpec)
	{
		return new Item { template = new ItemTemplate { id = (short)id, type = type }, buySpec = buySpec };
	}

	[Fact]
	public void Job16_ShopBuildsBuyCommandsAndPacesABatch()
	{
		mResources.loadLanguague(0);
		Item item = ShopItem(100, 0, 1500);
		Listener listener = new Listener();
		MyVector menu = new MyVector();
		ShopPurchaseMenu.AddSpecialCommands(menu, item, listener);
		// A plain item with a price gets two commands, with actions 3005 and 3006.
		Assert.Equal(2, menu.size());
		((Command)menu.elementAt(0)).perform(null);
		((Command)menu.elementAt(1)).perform(null);
		Assert.Equal(new[] { "3005:", "3006:" }, listener.calls);
		// Only the second command carries the item as its argument; the first has null, which the
		// Listener records as "3005:".
		Assert.Same(item, ((Command)menu.elementAt(1)).p);
		List<Item> sent = new List<Item>();
		int done = 0;
		// RunBatch is a coroutine. Each MoveNext sends one item and, while more remain, yields a
		// 0.2-second real-time wait, so 3 items take three MoveNext calls and two waits. The last
		// callback receives the number sent.
		IEnumerator run = ShopPurchaseMenu.RunBatch(item, 3, sent.Add, n => done = n);
		Assert.True(run.MoveNext());
		Assert.Single(sent);
		Assert.Equal(0.2f, Assert.IsType<WaitForSecondsRealtime>(run.Current).waitTime);
		Assert.True(run.MoveNext());
		Assert.Equal(2, sent.Count);
		Assert.False(run.MoveNext());
		Assert.Equal(3, sent.Count);
		Assert.Same(item, sent[2]);
		Assert.Equal(3, done);
	}

	[Theory]
	[InlineData(100, 0, 1500, "Mua với giá\n1.500@3005|Tự động mua@3006")]
	[InlineData(2096, 0, 1500, "Mua x1\n1.500@3005")]
	[InlineData(100, 36, 20, "Mua x1\n20@3005")]
	[InlineData(100, 36, 0, "Bật / Tắt@3005")]
	[InlineData(100, 0, 0, "")]
	public void Shop_CommandCaptionsAndActions(int id, int type, int buySpec, string expected)
	{
		mResources.loadLanguague(0);
		ModFunc.strAutoBuy = "Tự động mua";
		MyVector menu = new MyVector();
		ShopPurchaseMenu.AddSpecialCommands(menu, ShopItem(id, type, buySpec), null);
		ShopPurchaseMenu.AddSpecialCommands(menu, new Item { buySpec = 10 }, null);
		List<string> got = new List<string>();
		for (int i = 0; i < menu.size(); i++)
			got.Add(((Command)menu.elementAt(i)).caption + "@" + ((Command)menu.elementAt(i)).idAction);
		Assert.Equal(expected, string.Join("|", got));
	}

	[Theory]
	[InlineData(100, 50, 20)]
	[InlineData(100, 7, 7)]
	[InlineData(2101, 5, 1)]
	[InlineData(100, 0, 0)]
	public void Shop_BatchCountCapsAndTheBatchWaitsOnlyBetweenSends(int id, int requested, int count)
	{
		Item item = ShopItem(id, 0, 10);
		Assert.Equal(count, ShopPurchaseMenu.BatchCount(item, requested));
		int sent = 0, waits = 0, done = -1;
		IEnumerator run = ShopPurchaseMenu.RunBatch(item, requested, _ => sent++, n => done = n);
		while (run.MoveNext())
			waits++;
		Assert.Equal(count, sent);
		Assert.Equal(Math.Max(0, count - 1), waits);
		Assert.Equal(count > 0 ? count : -1, done);
		// An item without a template allows no batch at all.
		Assert.Equal(0, ShopPurchaseMenu.BatchCount(new Item(), requested));
	}

	/// <summary>
	/// Fills a queue through Enqueue with messages whose commands are 0 to count - 1, so handling
	/// order can be checked by command.
	/// </summary>
	static MyVector Queue(int count)
	{
		MyVector queue = new MyVector();
		for (int i = 0; i < count; i++)
			NetworkMessagePump.Enqueue(queue, new Message((sbyte)i));
		return queue;
	}

	[Fact]
	public void Job17_PumpDrainsInOrderReportsAHandlerErrorAndKeepsGoing()
	{
		MyVector queue = Queue(5);
		List<int> seen = new List<int>();
		List<Exception> errors = new List<Exception>();
		// Drain takes a handler, a pause check, an error sink, a message cap (4 here) and a time
		// budget. The exception at command 1 goes to errors, and draining goes on to 2 and 3.
		int drained = NetworkMessagePump.Drain(queue, m =>
		{
			seen.Add(m.command);
			if (m.command == 1) throw new InvalidOperationException("bad message");
		}, () => false, errors.Add, 4, 10000);
		Assert.Equal(4, drained);
		Assert.Equal(new[] { 0, 1, 2, 3 }, seen);
		Assert.Equal("bad message", Assert.Single(errors).Message);
		// The cap of 4 leaves the fifth message queued.
		Assert.Equal(1, queue.size());
		// A pause check that is already true stops Drain before it takes any message, so the pause
		// is checked before each message.
		Assert.Equal(0, NetworkMessagePump.Drain(queue, m => seen.Add(m.command), () => true, errors.Add));
		Assert.Equal(1, queue.size());
	}

	[Theory]
	[InlineData(3, 10000, 99, 3)]
	[InlineData(0, 10000, 99, 0)]
	[InlineData(10, 10000, 99, 5)]
	[InlineData(10, 0, 99, 1)]
	[InlineData(10, 10000, 2, 2)]
	public void Pump_CapsByCountTimeAndPause(int maxMessages, int maxMs, int pauseAfter, int expected)
	{
		MyVector queue = Queue(5);
		int handled = 0;
		// The error sink rethrows, so any handler failure fails the test.
		int drained = NetworkMessagePump.Drain(queue, m => handled++, () => handled >= pauseAfter, e => throw e, maxMessages, maxMs);
		Assert.Equal(expected, drained);
		Assert.Equal(expected, handled);
		Assert.Equal(5 - expected, queue.size());
	}

	/// <summary>
	/// Kept out of line so that the Image created inside is unreachable once this returns. The
	/// collections in the test can then finalize it while the test still holds the texture.
	/// </summary>
	[MethodImpl(MethodImplOptions.NoInlining)]
	static Texture2D TextureOfADroppedImage()
	{
		Texture2D texture = new Texture2D(4, 4);
		Image.FromResource(texture);
		return texture;
	}

	/// <summary>
	/// Searches the tracker's private static entries list by reflection and compares each entry's
	/// Texture field by reference.
	/// </summary>
	static bool Tracked(Texture2D texture)
	{
		IList entries = (IList)typeof(RuntimeTextureTracker).GetField("entries", Hidden).GetValue(null);
		foreach (object e in entries)
			if (ReferenceEquals(e.GetType().GetField("Texture").GetValue(e), texture)) return true;
		return false;
	}

	[Fact]
	public void Job18_TrackerDestroysAndDropsTexturesNoImageHolds()
	{
		Texture2D orphan = TextureOfADroppedImage();
		Image live = Image.FromResource(new Texture2D(4, 4)), switched = Image.FromResource(new Texture2D(4, 4));
		Texture2D kept = live.texture, replaced = switched.texture;
		// After this, no image holds the first texture of switched.
		switched.texture = new Texture2D(8, 8);
		// Collect, wait for finalizers, then collect again, so that the dropped Image is finalized
		// and reclaimed before the tracker runs.
		GC.Collect();
		GC.WaitForPendingFinalizers();
		GC.Collect();
		// With 0, CollectUnused leaves both unheld textures alive; the int.MaxValue passes below
		// destroy them.
		RuntimeTextureTracker.CollectUnused(0);
		Assert.True(orphan && replaced);
		// After these passes, both unheld textures are destroyed and untracked, while kept, still
		// used by live, stays.
		for (int i = 0; i < 3; i++)
			RuntimeTextureTracker.CollectUnused(int.MaxValue);
		Assert.False(orphan);
		Assert.False(replaced);
		Assert.True(kept);
		Assert.False(Tracked(orphan) || Tracked(replaced));
		Assert.True(Tracked(kept));
		// Keeps live and switched reachable until here, so their current textures count as held
		// during every pass.
		GC.KeepAlive(live);
		GC.KeepAlive(switched);
	}

	[Fact]
	public void Job19_AccountTabsMenuCaptureAndLayoutWhileOff()
	{
		AccountTabMenuState menu = new AccountTabMenuState();
		menu.Toggle(10f);
		Assert.True(menu.Expanded);
		// 0.08 s after opening, progress reads 0.875; closing runs from 1 to 0 within 0.16 s, as
		// the checks at 15 and 15.16 show.
		Assert.Equal(0.875f, menu.Progress(10.08f), 3);
		// The touch at 12 restarts the idle time. Tick at 14.9 keeps the menu open and Tick at 15
		// closes it, so the idle limit is 3 s from the last touch.
		menu.Touch(12f);
		menu.Tick(14.9f);
		Assert.True(menu.Expanded);
		menu.Tick(15f);
		Assert.False(menu.Expanded);
		Assert.Equal(1f, menu.Progress(15f), 3);
		Assert.Equal(0f, menu.Progress(15.16f), 3);
		AccountTabInputCapture capture = new AccountTabInputCapture();
		// A press inside in frame 1 starts the block. A second step in the same frame stays
		// blocked with nothing pressed, the block lasts while the button is held in frame 2 and
		// released in frame 3, and frame 4 is free.
		Assert.True(capture.Step(1, inside: true, down: true, held: true, up: false));
		Assert.True(capture.Step(1, false, false, false, false));
		Assert.True(capture.Step(2, false, false, true, false));
		Assert.True(capture.Step(3, false, false, false, true));
		Assert.False(capture.Step(4, false, false, false, false));
		// Slot 2 gets its own folder under accounts, while slot 1 uses the root itself, as the
		// throw test shows.
		Assert.Equal(Path.Combine("root", "accounts", "tab2"), IOSAccountTabs.DataPathFor("root", 2));
		// At 800 wide, tabs after the first are 75 wide with a 7.5 gap: index 1 sits at 324.75,
		// and index 2 at 324.75 + 75 + 7.5 = 407.25.
		Rect tab = IOSAccountTabs.TabRect(2, new Vector2(800, 1000), new Rect(0, 0, 800, 1000));
		Assert.Equal(407.25f, tab.x, 2);
		Assert.Equal(75f, tab.width, 2);
		try
		{
			// While paused, a tab still renders and the chrome height is 0. The finally block
			// unpauses so the static pause state does not reach other tests.
			IOSAccountTabs.SetApplicationPause(true);
			Assert.True(IOSAccountTabs.ShouldRender(2));
			Assert.Equal(0f, IOSAccountTabs.ChromeHeight);
		}
		finally { IOSAccountTabs.SetApplicationPause(false); }
	}

	[Fact]
	public void Tabs_MenuReversesFromWhereItIsAndReopensAfterIdleCollapse()
	{
		AccountTabMenuState menu = new AccountTabMenuState();
		menu.Toggle(0f);
		// The second toggle reverses from 0.875, the point already reached, rather than jumping,
		// and the menu reaches 0 by 0.24.
		menu.Toggle(0.08f);
		Assert.False(menu.Expanded);
		Assert.Equal(0.875f, menu.Progress(0.08f), 3);
		Assert.Equal(0f, menu.Progress(0.24f), 3);
		menu.Toggle(1f);
		menu.Toggle(4f); // the idle time passed: Tick closes it first, so the tap opens it again
		Assert.True(menu.Expanded);
	}

	[Theory]
	[InlineData(true, true, false, false, true)]
	[InlineData(true, false, true, false, true)]
	[InlineData(true, false, false, true, true)]
	[InlineData(true, false, false, false, false)]
	[InlineData(false, true, true, false, false)]
	public void Tabs_CaptureStartsOnlyWithAPressInside(bool inside, bool down, bool held, bool up, bool blocked)
	{
		AccountTabInputCapture capture = new AccountTabInputCapture();
		Assert.Equal(blocked, capture.Step(1, inside, down, held, up));
		Assert.Equal(blocked && (down || held), capture.Step(2, false, false, true, false));
		capture.BlockUntilRelease();
		Assert.True(capture.Step(2, false, false, true, false));
	}

	[Theory]
	[InlineData(800, 0, 800, 1000, 0, 216f, 4f, 101.25f)]
	[InlineData(800, 0, 800, 1000, 3, 489.75f, 4f, 75f)]
	[InlineData(800, 0, 800, 940, 1, 324.75f, 64f, 75f)]
	[InlineData(400, 20, 360, 1000, 0, 28f, 4f, 69.313f)]
	public void Tabs_TabRectFitsTheSafeArea(int screenW, int safeX, int safeW, int safeH, int index, float x, float y, float width)
	{
		Rect rect = IOSAccountTabs.TabRect(index, new Vector2(screenW, 1000), new Rect(safeX, 0, safeW, safeH));
		Assert.Equal(x, rect.x, 2);
		Assert.Equal(y, rect.y, 2);
		Assert.Equal(width, rect.width, 2);
	}

	[Theory]
	[InlineData(0, -1)]
	[InlineData(4, 4)]
	public void Tabs_SlotsAndIndicesOutsideTheStripThrow(int slot, int index)
	{
		Assert.Equal("root", IOSAccountTabs.DataPathFor("root", 1));
		Assert.Throws<ArgumentOutOfRangeException>(() => IOSAccountTabs.DataPathFor("root", slot));
		Assert.Throws<ArgumentOutOfRangeException>(() => IOSAccountTabs.TabRect(index, new Vector2(800, 1000), new Rect(0, 0, 800, 1000)));
	}

	[Fact]
	public void Job20_LoginStagesExpiryAndDiagnosticsThatOnlyLog()
	{
		// recvByteCount is static; resetting it gives the progress checks below a known starting
		// count.
		Session_ME.recvByteCount = 0;
		LoginAttemptStatus attempt = new LoginAttemptStatus();
		// Observe before Begin is ignored: no packet is counted and the attempt does not expire.
		attempt.Observe(-24, 1);
		Assert.Equal(0, attempt.Packets);
		Assert.False(attempt.Expired(10000000));
		attempt.Begin(0);
		Assert.Equal("L3", attempt.Code(true, true));
		attempt.Observe(-28, 1000);
		Assert.Equal("L4", attempt.Code(true, true));
		attempt.Observe(-24, 2000);
		Assert.Equal("L5", attempt.Code(true, true));
		Assert.Equal(2, attempt.Packets);
		// The limit is 30000 ms of silence after the last packet. The last packet came at 2000, so
		// expiry is at 32000, and Progress at 20000 with no new bytes does not move it.
		attempt.Progress(20000);
		Assert.False(attempt.Expired(31999));
		Assert.True(attempt.Expired(32000));
		// With new received bytes, Progress at 31000 counts as activity, so 32000 is no longer
		// expired.
		Session_ME.recvByteCount = 10;
		attempt.Progress(31000);
		Assert.False(attempt.Expired(32000));
		// The diagnostics only log to Console.Out, so output is swapped for a StringWriter and
		// restored in finally.
		TextWriter console = Console.Out;
		StringWriter log = new StringWriter();
		Console.SetOut(log);
		try
		{
			NativeLoginDiagnostics.Begin();
			NativeLoginDiagnostics.Observe(-28);
			NativeLoginDiagnostics.Failed("L8", new InvalidOperationException("boom"));
		}
		finally { Console.SetOut(console); }
		Assert.Contains("[LOGIN] L8 cmd=0 packets=0 System.InvalidOperationException: boom", log.ToString());
	}

	[Theory]
	[InlineData(false, false, "-24", "L1")]
	[InlineData(true, false, "-24", "L2")]
	[InlineData(true, true, "5,-101", "L3")]
	[InlineData(true, true, "-30", "L4")]
	[InlineData(true, true, "-24", "L5")]
	public void Login_CodeNamesTheFirstStageNotReached(bool connected, bool keyReady, string commands, string code)
	{
		LoginAttemptStatus attempt = new LoginAttemptStatus();
		attempt.Begin(0);
		foreach (string c in commands.Split(','))
			attempt.Observe(int.Parse(c), 100);
		Assert.Equal(code, attempt.Code(connected, keyReady));
	}

	[Theory]
	[InlineData(5000, 34999, false)]
	[InlineData(5000, 35000, true)]
	[InlineData(590000, 599999, false)]
	[InlineData(590000, 600000, true)]
	public void Login_ExpiresBySilenceOrTotalTime(long lastPacket, long now, bool expired)
	{
		LoginAttemptStatus attempt = new LoginAttemptStatus();
		attempt.Begin(0);
		attempt.Observe(1, lastPacket);
		Assert.Equal(expired, attempt.Expired(now));
	}

	[Theory]
	[InlineData(KeyCode.A, 97)]
	[InlineData(KeyCode.Alpha0, 48)]
	[InlineData(KeyCode.Return, -5)]
	[InlineData(KeyCode.KeypadEnter, -5)]
	[InlineData(KeyCode.F4, 0)]
	public void Job21_KeyMapGivesGameCodesAndZeroForUnlistedKeys(KeyCode key, int code)
	{
		Assert.Equal(code, MyKeyMap.map(key));
	}

	[Fact]
	public void Job21_SkillsRegistryFindsSkillsById()
	{
		// Skills.skills is static, so a fresh table keeps skills from earlier tests out.
		Skills.skills = new MyHashTable();
		Skill skill = new Skill { skillId = 7 };
		Skills.add(skill);
		Assert.Same(skill, Skills.get(7));
		Assert.Null(Skills.get(8));
	}

	[Theory]
	[InlineData(300.0, 500.0, 1, 10, 250.0)]
	[InlineData(300.0, 500.0, 0, 10, 290.0)]
	[InlineData(5.0, 500.0, 0, 10, 0.0)]
	[InlineData(300.0, 500.0, 2, 10, 1.0)]
	public void Job21_ManaAfterASkill(double current, double maximum, int type, int cost, double left)
	{
		Assert.Equal(left, SkillManaPolicy.AfterAnimation(current, maximum, type, cost));
	}

	[Fact]
	public void Job21_ArrayCastLineAndNetHandOn()
	{
		// Each byte is reinterpreted as two's complement: 128 becomes -128 and 200 becomes -56,
		// and back again.
		Assert.Equal(new sbyte[] { 0, 127, -128, -56, -1 }, ArrayCast.cast(new byte[] { 0, 127, 128, 200, 255 }));
		Assert.Equal(new byte[] { 0, 200, 255 }, ArrayCast.cast(new sbyte[] { 0, -56, -1 }));
		Line line = new Line();
		line.setLine(0, 0, 10, 5, 2, -1, true);
		// Each update shifts both ends by (2, -1), so two updates move (0,0)-(10,5) to
		// (4,-2)-(14,3).
		line.update();
		line.update();
		Assert.Equal((4, -2, 14, 3, 2), (line.x0, line.y0, line.x1, line.y1, line.f));
		Listener listener = new Listener();
		// Net is found by name in the client assembly and connectHTTP2 is called by reflection. A
		// null URL performs nothing, and a URL makes the command perform with that URL as its
		// argument.
		MethodInfo connect = typeof(Main).Assembly.GetType("Net").GetMethod("connectHTTP2");
		connect.Invoke(null, new object[] { null, new Command("open", listener, 88, null) });
		connect.Invoke(null, new object[] { "http://127.0.0.1/pay", new Command("open", listener, 88, null) });
		Assert.Equal(new[] { "88:http://127.0.0.1/pay" }, listener.calls);
	}

	[Theory]
	[InlineData(0, 3)]
	[InlineData(1, 17)]
	[InlineData(2, 14)]
	[InlineData(3, 2)]
	[InlineData(4, -1)]
	public void Job21_PartHasImageSlotsByType(int type, int slots)
	{
		// Types 0 to 3 get 3, 17, 14 and 2 image slots; type 4 leaves pi null, shown here as -1.
		Assert.Equal(slots, new Part(type).pi?.Length ?? -1);
	}

	[Fact]
	public void Job21_MyStreamReadsBytesUnderResAndNullWhenMissing()
	{
		Main.res = "res";
		// Random names keep runs apart and stop the Resources cache, keyed by type and path, from
		// returning a file from an earlier run.
		string root = Path.Combine(Path.GetTempPath(), "client-res-" + Guid.NewGuid().ToString("N")), name = "data" + Guid.NewGuid().ToString("N");
		Directory.CreateDirectory(Path.Combine(root, "res", "x1"));
		DataOutputStream d = new DataOutputStream();
		d.writeUTF("bản đồ");
		d.writeShort(-2);
		// The file is root/res/x1/<name>.bytes, where the Resources stub finds a TextAsset once
		// Root is root; toByteArray gives sbytes, which cast turns into bytes for the file.
		File.WriteAllBytes(Path.Combine(root, "res", "x1", name + ".bytes"), ArrayCast.cast(d.toByteArray()));
		try
		{
			Resources.Root = root;
			DataInputStream stream = MyStream.readFile("/x1/" + name);
			Assert.Equal("bản đồ", stream.readUTF());
			Assert.Equal(-2, stream.readShort());
			Assert.Null(MyStream.readFile("/x1/missing" + name));
		}
		finally
		{
			// Setting Root back to null makes later lookups use the default folder again.
			Resources.Root = null;
			Directory.Delete(root, true);
		}
	}
}
