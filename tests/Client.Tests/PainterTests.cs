// The painter jobs, each run with the client's own Char and an mGraphics and judged by the draws the engine stand-in records.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Reflection;
using System.Runtime.CompilerServices;
using System.Threading;
using Assets.src.g;
using UnityEngine;
using Xunit;

/// <summary>
/// Each test paints through mGraphics and checks the DrawLog entries recorded by the engine layer:
/// kind, name, destination rect, UV rect, colour and rotation. Begin resets the global state these
/// draws depend on.
/// </summary>
public class PainterTests
{
	/// <summary>
	/// Texture names in DrawLog are these prefixes followed by an icon id or a skin part name.
	/// </summary>
	const string Small = "res/x1/small/Small";

	const string Skin = "res/x1/mainImage/uiskin/";

	/// <summary>
	/// A zoom of 1, a scale of 1 and an 800 × 480 screen keep the pixel rects in the assertions
	/// exact. Crowd mode, low graphics, GiamDungLuong and skinned panel fills are switched off so
	/// each painter takes its plain path. The log is cleared so each test sees only its own draws.
	/// </summary>
	static mGraphics Begin()
	{
		mGraphics.zoomLevel = 1;
		mGraphics.drawScale = 1f;
		Screen.width = 800;
		Screen.height = 480;
		new GameCanvas();
		ModFunc.GiamDungLuong = false;
		GameCanvas.lowGraphic = false;
		CrowdMode.Enabled = false;
		PanelSkin.Painting = false;
		TileMap.mapID = 5;
		TileMap.zoneID = 1;
		DrawLog.Clear();
		return new mGraphics();
	}

	/// <summary>
	/// This builds a Message without sending it through Controller, so a receiver such as
	/// KimThanPhapTuong.TryReceive can be called directly.
	/// </summary>
	static Message Payload(sbyte command, Action<DataOutputStream> write)
	{
		DataOutputStream w = new DataOutputStream();
		write(w);
		return new Message(command, w.toByteArray());
	}

	/// <summary>
	/// The field is found among non-public static and instance members; pass null as the target for
	/// statics. If the name does not exist, GetField returns null and SetValue throws.
	/// </summary>
	static void SetField(Type type, object target, string name, object value)
	{
		type.GetField(name, BindingFlags.Static | BindingFlags.Instance | BindingFlags.NonPublic).SetValue(target, value);
	}

	static List<DrawRecord> Textures(string what)
	{
		return DrawLog.Draws.Where(d => d.Kind == "texture" && d.What == what).ToList();
	}

	/// <summary>
	/// Each of x, y, width and height must be within the tolerance. The failure message prints both
	/// rects.
	/// </summary>
	static void Near(Rect expected, Rect actual, float tolerance = 0.01f)
	{
		Assert.True(Mathf.Abs(expected.x - actual.x) <= tolerance && Mathf.Abs(expected.y - actual.y) <= tolerance
			&& Mathf.Abs(expected.width - actual.width) <= tolerance && Mathf.Abs(expected.height - actual.height) <= tolerance,
			"expected " + expected + " got " + actual);
	}

	static void Near(float expected, float actual, float tolerance = 0.01f)
	{
		Assert.InRange(actual, expected - tolerance, expected + tolerance);
	}

	[Fact]
	public void KimThanAuraIsDrawnBehindATierTwoCharacter()
	{
		mGraphics g = Begin();
		KimThanPhapTuong.TryReceive(Payload(0, w => { w.writeByte(183); w.writeByte(0); w.writeShort(1); w.writeInt(901); w.writeByte(2); }));
		try
		{
			Char c = new Char { charID = 901, cx = 100, cy = 200, cdir = 1 };
			GameCanvas.gameTick = 3;
			KimThanPhapTuong.PaintBehind(g, c);
			DrawRecord d = Assert.Single(DrawLog.Draws);
			Assert.Equal("res/x1/effect/kimthan_2", d.What);
			// Bottom-centred 2 px below cy; tick 3 shows frame 1 of the 8 x 32 strip, frame 0 on top.
			Near(new Rect(96, 194, 8, 8), d.Dest);
			// Each frame is 0.25 of the height in UV terms, so frame 0 sits at y 0.75 and frame 1
			// at y 0.5.
			Near(new Rect(0, 0.5f, 1, 0.25f), d.Uv);
			DrawLog.Clear();
			c.cdir = -1;
			KimThanPhapTuong.PaintBehind(g, c);
			// Facing left mirrors the UV horizontally (x 1, width -1) while the destination stays
			// the same.
			Near(new Rect(1, 0.5f, -1, 0.25f), Assert.Single(DrawLog.Draws).Uv);
		}
		finally
		{
			// Tiers are global, so character 901 is set back to level 0 even if an assertion
			// fails.
			KimThanPhapTuong.TryReceive(Payload(0, w => { w.writeByte(183); w.writeByte(0); w.writeShort(1); w.writeInt(901); w.writeByte(0); }));
		}
	}

	static Message LoiLong(int charId, int kind, int duration)
	{
		// The payload layout is: leading byte 1, character id, kind, four fixed shorts, then the
		// duration.
		return Payload(0, w => { w.writeByte(1); w.writeInt(charId); w.writeByte(kind); w.writeShort(300); w.writeShort(200); w.writeShort(360); w.writeShort(200); w.writeShort(duration); });
	}

	[Fact]
	public void LoiLongAttackAwakeAuraAndDragonFollowTheServerMessages()
	{
		mGraphics g = Begin();
		Char.clearMyChar();
		Char me = Char.myCharz();
		me.charID = 902;
		me.head = 2050;
		me.body = 2051;
		me.leg = 2052;
		me.cx = 300;
		me.cy = 200;
		LoiLongVisuals v = me.loiLongVisuals;
		try
		{
			LoiLongVisuals.Receive(LoiLong(902, 0, 4000));
			// The claw combo poses the body (slots 10, 11, 14) and swaps in the Lôi Long body icon.
			Assert.Contains(v.BodyPose(me, -1), new[] { 10, 11, 14 });
			SmallImage.EnsureImage(22013);
			// A 24 × 32 icon anchored bottom-centre at (300, 200) lands at 300 − 12 = 288 and 200
			// − 32 = 168.
			Assert.True(v.PaintBody(g, me, 22013, 300, 200, 0, mGraphics.BOTTOM | mGraphics.HCENTER));
			Near(new Rect(288, 168, 24, 32), Assert.Single(Textures(Small + "22013")).Dest);
			DrawLog.Clear();
			// Up to three frames are painted, advancing Time.frameCount each time, until the first
			// claw draw shows up.
			for (int i = 0; i < 3 && DrawLog.Draws.Count == 0; i++)
			{
				v.Paint(g, me, false);
				Time.frameCount++;
			}
			DrawRecord claw = DrawLog.Draws[0];
			Assert.Equal("LoiLong/attacks", claw.What);
			Near(new Rect(291, 139, 68, 68), claw.Dest);
			Near(0.75f, claw.Uv.y);
			Near(0.25f, claw.Uv.width);

			// After kind 3, painting with true draws only at one 88 × 88 rect from UV row 0. The
			// alpha values of those draws add up to 0.75.
			LoiLongVisuals.Receive(LoiLong(902, 3, 2000));
			DrawLog.Clear();
			v.Paint(g, me, true);
			Assert.All(DrawLog.Draws, d => Near(new Rect(256, 126, 88, 88), d.Dest));
			Assert.All(DrawLog.Draws, d => Assert.Equal(0f, d.Uv.y));
			Near(0.75f, DrawLog.Draws.Sum(d => d.Color.a));

			// The sleep uses up part of the 30 ms duration before the dragon is painted.
			LoiLongVisuals.Receive(LoiLong(902, 5, 30));
			Thread.Sleep(20);
			DrawLog.Clear();
			bool active = false;
			for (int i = 0; i < 3 && DrawLog.Draws.Count == 0; i++)
			{
				Time.frameCount++;
				active = v.PaintDragon(g, me, me.cx, me.cy, me.cdir);
			}
			Assert.True(active);
			DrawRecord dragon = DrawLog.Draws[0];
			Assert.Equal("LoiLong/dragon", dragon.What);
			Near(294f, dragon.Dest.center.x, 0.5f);
			Near(158f, dragon.Dest.center.y, 4f);
			Assert.InRange(dragon.Dest.width, 52f, 150f);

			// After kind 7, PaintDragon returns false but still issues dragon texture draws.
			LoiLongVisuals.Receive(LoiLong(902, 7, 0));
			DrawLog.Clear();
			Assert.False(v.PaintDragon(g, me, me.cx, me.cy, me.cdir));
			Assert.NotEmpty(Textures("LoiLong/dragon"));
		}
		finally
		{
			// Kind 4 with duration 0 ends the effects started above, and the global own character
			// is cleared.
			LoiLongVisuals.Receive(LoiLong(902, 4, 0));
			Char.clearMyChar();
		}
	}

	[Fact]
	public void LoiLongPetSkillsAreBuiltAndTheirIconsDrawOnceTheSheetsLoad()
	{
		mGraphics g = Begin();
		// Clearing these private static caches and the retry state makes the icon sheets load from
		// nothing. The placeholder and the later frames then behave the same every time the test
		// runs.
		foreach (string field in new[] { "icons", "pending", "extraIcons", "extraPending" })
		{
			SetField(typeof(LoiLongSkills), null, field, null);
		}
		SetField(typeof(LoiLongSkills), null, "retry", 0L);
		SetField(typeof(LoiLongSkills), null, "extraMissing", false);
		Char pet = new Char { head = 2050, arrPetSkill = new Skill[] { new Skill { skillId = 7, point = 3 }, new Skill { skillId = -1 }, null, null, new Skill { skillId = 9, point = 1 }, null } };
		// Head 2050 sets body 2051 and leg 2052, and fills in damage and cooldown for each skill
		// with an id. The slot with id -1 keeps -1.
		LoiLongSkills.ApplyPetInfo(pet);
		Assert.Equal(2051, pet.body);
		Assert.Equal(2052, pet.leg);
		Assert.Equal(192, pet.arrPetSkill[0].damage);
		Assert.Equal(-1, pet.arrPetSkill[1].skillId);
		Assert.Equal(90000, pet.arrPetSkill[4].coolDown);
		Assert.Equal("Cấp 3/7 · 3 nhịp · Hồi 2s · 1% KI", LoiLongSkills.Summary(pet, 0, "x"));
		Assert.Equal("Chưa mở · Cần 150 triệu SM", LoiLongSkills.Summary(pet, 1, "x"));
		// A character without head 2050 gets the fallback text unchanged.
		Assert.Equal("x", LoiLongSkills.Summary(new Char { head = 1 }, 0, "x"));

		// Through SmallImage: a boxed placeholder until the sheet's load finishes.
		SmallImage.drawSmallImage(g, 40000, 50, 60, 0, 0);
		Assert.Equal(new[] { "white", "LT" }, DrawLog.Draws.Select(d => d.What));
		Near(new Rect(50, 60, 24, 24), DrawLog.Draws[0].Dest);
		Time.frameCount++;
		DrawLog.Clear();
		// A frame later the sheet is ready. Transform 2 mirrors the top-left quarter horizontally:
		// UV x 0.5, width -0.5.
		SmallImage.drawSmallImage(g, 40000, 50, 60, 2, 0);
		DrawRecord icon = Assert.Single(DrawLog.Draws);
		Assert.Equal("LoiLong/skills", icon.What);
		Near(new Rect(0.5f, 0.5f, -0.5f, 0.5f), icon.Uv);
		// Slot 5 borrows cell 1 of the main sheet until its own sheet is ready, then takes its right half.
		DrawLog.Clear();
		SmallImage.drawSmallImage(g, 40005, 62, 72, 0, mGraphics.HCENTER | mGraphics.VCENTER);
		Assert.Equal("LoiLong/skills", Assert.Single(DrawLog.Draws).What);
		Near(new Rect(0.5f, 0.5f, 0.5f, 0.5f), DrawLog.Draws[0].Uv);
		Time.frameCount++;
		DrawLog.Clear();
		SmallImage.drawSmallImage(g, 40005, 62, 72, 0, mGraphics.HCENTER | mGraphics.VCENTER);
		icon = Assert.Single(DrawLog.Draws);
		Assert.Equal("LoiLong/skills2", icon.What);
		// A 24 px icon centred on (62, 72) starts at 62 − 12 = 50 and 72 − 12 = 60.
		Near(new Rect(50, 60, 24, 24), icon.Dest);
		Near(new Rect(0.5f, 0, 0.5f, 1), icon.Uv);
	}

	[Fact]
	public void CostumeAttackDrawsStrikeProjectileImpactAndTheAkazaPoseAndAura()
	{
		mGraphics g = Begin();
		// Statuses 1, 1, 2, 3 form the skill's frames. The later pose checks depend on this
		// sequence and on indexSkill 2.
		SkillInfoPaint[] frames = { new SkillInfoPaint { status = 1 }, new SkillInfoPaint { status = 1 }, new SkillInfoPaint { status = 2 }, new SkillInfoPaint { status = 3 } };
		Char c = new Char { head = 2041, body = 2042, leg = 2043, cx = 200, cy = 300, idAuraEff = 114, indexSkill = 2,
			skillPaint = new SkillPaint { id = 10, skillStand = frames }, attMobs = new[] { new Mob { x = 320, y = 300, h = 40 } } };
		AnimeCostumeAttackVisuals v = new AnimeCostumeAttackVisuals();
		v.Begin(c, mSystem.currentTimeMillis());
		Time.frameCount++;
		v.PaintStrike(g, c, 2, 3);
		// Akaza's atlas, melee 66 px scaled 1.15 for the maximum aura, 24 px ahead and 30 px up.
		DrawRecord strike = Assert.Single(DrawLog.Draws);
		Assert.Equal("Anime3Attack/akaza", strike.What);
		// Half of the 75.9 px size is 37.95, and that half-size is taken from the point (224,
		// 270).
		Near(new Rect(224 - 37.95f, 270 - 37.95f, 75.9f, 75.9f), strike.Dest);
		Near(new Rect(0, 0.75f, 0.25f, 0.25f), strike.Uv);

		DrawLog.Clear();
		// The path from (200, 270) to (200, 370) points straight down, so every draw is rotated
		// 90°. The faint first draw has alpha 0.14. The next draw is 72 px scaled by 1.15, which
		// is 82.8.
		Assert.True(v.PaintProjectile(g, c, 200, 270, 200, 370));
		Assert.InRange(DrawLog.Draws.Count, 2, 3);
		Assert.All(DrawLog.Draws, d => Near(90f, d.Rotation));
		Near(0.14f, DrawLog.Draws[0].Color.a);
		Near(new Rect(200 - 41.4f, 258.5f - 41.4f, 82.8f, 82.8f), DrawLog.Draws[1].Dest);
		Near(0.5f, DrawLog.Draws[1].Uv.y);

		Assert.True(v.NotifyImpact(c, mSystem.currentTimeMillis()));
		// A second impact notice for the same attack returns false.
		Assert.False(v.NotifyImpact(c, mSystem.currentTimeMillis()));
		Time.frameCount++;
		DrawLog.Clear();
		v.PaintImpacts(g, c);
		DrawRecord spark = DrawLog.Draws[0];
		// The spark is centred on the mob's x and half its 40 px height above its y: 300 − 20 =
		// 280.
		Near(320f, spark.Dest.center.x);
		Near(280f, spark.Dest.center.y);
		Near(62 * 1.15f, spark.Dest.width);
		Near(0.25f, spark.Uv.y);

		// Statuses 1,1,2,3 at frame 2 are the middle of three phases: melee slot 10, ranged 13.
		Assert.Equal(10, AkazaCombatVisuals.BodyPose(c, -1));
		frames[3].arrowId = 5;
		// Giving the last frame an arrow switches the middle phase from the melee pose to the
		// ranged pose.
		Assert.Equal(13, AkazaCombatVisuals.BodyPose(c, -1));
		// Parts outside the Akaza set return the passed -1 even with the same skill frames.
		Assert.Equal(-1, AkazaCombatVisuals.BodyPose(new Char { head = 2020, body = 2021, leg = 2022, skillPaint = c.skillPaint }, -1));

		FrameImage aura = mSystem.getFraImage(AnimeCostumeCatalog.AuraResourceName(114, 0));
		GameCanvas.gameTick = 4;
		DrawLog.Clear();
		AkazaCombatVisuals.PaintAura(g, aura, c, 0);
		Assert.Equal(2, Textures("res/x1/effect/aura_114_0_ground_v1").Count);
		// The aura stands 8 px below the feet (the ground offset), frame 1, and a ghost three frames ahead.
		Near(new Rect(196, 300, 8, 8), DrawLog.Draws[0].Dest);
		Near(0.5f, DrawLog.Draws[0].Uv.y);
		Near(new Rect(0, 0.75f, 1, 0.25f), DrawLog.Draws[1].Uv);
		// The second draw is the ghost frame at UV y 0.75, at alpha 0.48.
		Near(0.48f, DrawLog.Draws[1].Color.a);

		// After Begin is called with true, PaintStrike draws nothing for this attack.
		v.Begin(c, mSystem.currentTimeMillis(), true);
		DrawLog.Clear();
		v.PaintStrike(g, c, 2, 3);
		Assert.Empty(DrawLog.Draws);
	}

	[Fact]
	public void CostumeMorphFlashesTheMaximumAuraWhenTheHeadSwitchesForm()
	{
		mGraphics g = Begin();
		Char c = new Char { head = 2020, body = 2021, leg = 2022, cx = 100, cy = 200 };
		// The first call records form 2020. Switching to the 2029 parts on the next call starts
		// the flash.
		AnimeCostumeCatalog.PaintMorph(g, c);
		c.head = 2029;
		c.body = 2030;
		c.leg = 2031;
		AnimeCostumeCatalog.PaintMorph(g, c);
		// The sleep lets the flash fade part of the way, so its alpha falls strictly between 0.01
		// and 0.9.
		Thread.Sleep(60);
		DrawLog.Clear();
		AnimeCostumeCatalog.PaintMorph(g, c);
		DrawRecord flash = Assert.Single(DrawLog.Draws);
		Assert.Equal("res/x1/effect/aura_106_0", flash.What);
		Near(100f, flash.Dest.center.x);
		// The flash is centred on cx, and its bottom sits 2 px below cy (202). Its UV height of
		// 0.25 is one frame of four.
		Near(202f, flash.Dest.yMax);
		Assert.InRange(flash.Color.a, 0.01f, 0.9f);
		Near(0.25f, flash.Uv.height);
	}

	[Fact]
	public void AvatarPortraitsDrawCustomHeadsTheFaceCutAndKeepIconsPerServer()
	{
		mGraphics g = Begin();
		SmallImage.clearHastable();
		Assert.True(AvatarPortrait.TryPaintHeadId(g, 2053, 10, 20, 0, 0));
		// The 48 px icon of head 2053 is scaled down to 24 px, and the scale is restored after.
		Near(new Rect(10, 20, 24, 24), Assert.Single(Textures(Small + "22021")).Dest);
		Assert.Equal(1f, mGraphics.drawScale);
		// Every built-in costume head and the Lôi Long pet's head draw their portrait icon.
		foreach (int head in new[] { 2020, 2029, 2023, 2032, 2026, 2035, 2038, 2044, 2041, 2047, 2050 })
		{
			DrawLog.Clear();
			Assert.True(AvatarPortrait.TryPaintHeadId(g, head, 10, 20, 0, 0));
			Near(new Rect(10, 20, 24, 24), Assert.Single(Textures(Small + AvatarPortrait.KnownIcon(head))).Dest);
		}
		// Once drawn (a frame later) the icon is kept per server and handed back after the table is cleared.
		AvatarPortrait.TryPaintHeadId(g, 2053, 10, 20, 0, 0);
		Image kept = SmallImage.imgNew[22021].img;
		SmallImage.clearHastable();
		AvatarPortrait.TryPaintHeadId(g, 2053, 10, 20, 0, 0);
		Assert.Same(kept, SmallImage.imgNew[22021].img);
		int port = GameMidlet.PORT;
		try
		{
			// A different PORT makes a new image for the same id instead of reusing the kept one.
			GameMidlet.PORT = port + 1;
			SmallImage.clearHastable();
			AvatarPortrait.TryPaintHeadId(g, 2053, 10, 20, 0, 0);
			Assert.NotSame(kept, SmallImage.imgNew[22021].img);
		}
		finally
		{
			GameMidlet.PORT = port;
		}

		DrawLog.Clear();
		AvatarPortrait.Paint(g, new Char { head = 2017 }, 100, 100, 0, mGraphics.HCENTER | mGraphics.BOTTOM);
		DrawRecord face = Assert.Single(DrawLog.Draws);
		Assert.Equal(Small + "32101", face.What);
		// A 42 px face anchored bottom-centre at (100, 100) starts at 100 − 21 = 79 and 100 − 42 =
		// 58. The UV picks a 40 px square at x 28 of a 68 × 57 image, starting at UV row 0.
		Near(new Rect(79, 58, 42, 42), face.Dest);
		Near(new Rect(28 / 68f, 0, 40 / 68f, 40 / 57f), face.Uv);
		DrawLog.Clear();
		AvatarPortrait.Paint(g, new Char { head = 2017 }, 100, 100, 0, 0);
		// With anchor 0, the plain 24 px icon 32117 is drawn at the point instead of the face cut.
		Near(new Rect(100, 100, 24, 24), Assert.Single(Textures(Small + "32117")).Dest);
	}

	[Fact]
	public void Jan24thSplitsTheOrbitTitlesTheWearerAndSwaysTheIdleBody()
	{
		mGraphics g = Begin();
		Char c = new Char { head = 2017, body = 2018, leg = 2019, cx = 200, cy = 200 };
		List<DrawRecord> behind, front;
		long at;
		int tries = 0;
		// The two paints are repeated, up to 20 times, until both happen within the same
		// millisecond. The orbit positions split between behind and front then come from one
		// moment.
		do
		{
			at = mSystem.currentTimeMillis();
			DrawLog.Clear();
			Jan24thAdornment.PaintBehind(g, c);
			behind = DrawLog.Draws.Where(d => d.What.StartsWith("UI/Jan24th")).ToList();
			DrawLog.Clear();
			Jan24thAdornment.Paint(g, c, 150);
			front = DrawLog.Draws.Where(d => d.What.StartsWith("UI/Jan24th")).ToList();
		}
		while (mSystem.currentTimeMillis() != at && ++tries < 20);
		// The dragon and seven balls are each drawn once, the far half (dimmer) behind the character.
		Assert.Equal(8, behind.Count + front.Count);
		Assert.Single(behind.Concat(front), d => d.What == "UI/Jan24thAzureDragon");
		// An alpha of 0.57 is the dividing line between the dimmer far half and the near half.
		Assert.All(behind, d => Assert.True(d.Color.a <= 0.5701f));
		Assert.All(front, d => Assert.True(d.Color.a >= 0.5699f));
		Assert.True(behind.Count >= 3 && front.Count >= 3);
		List<DrawRecord> title = DrawLog.Draws.Where(d => d.Kind == "label" && d.What == "Jan24Th").ToList();
		Assert.Equal(2, title.Count);
		// The first title copy is one pixel right of and below the second.
		Near(new Rect(145, 91, 112, 38), title[0].Dest);
		Near(new Rect(144, 90, 112, 38), title[1].Dest);

		DrawLog.Clear();
		Assert.True(Jan24thAdornment.PaintIdleBody(g, c, 200, 300, 1, 0));
		List<DrawRecord> strips = Textures(Small + "32101");
		Assert.Equal(16, strips.Count);
		for (int i = 0; i < 16; i++)
		{
			// The body is split into 16 horizontal strips drawn from the top down. Strip i covers
			// UV y 1 − (i + 1)/16, so strip 0 starts at 0.9375. Every strip stays within 0.5 px of
			// x 166.
			Near(new Rect(0, 1 - (i + 1) / 16f, 1, 1 / 16f), strips[i].Uv);
			Near(166f, strips[i].Dest.x, 0.5f);
		}
		Assert.Equal(64, c.ch);
		DrawLog.Clear();
		// A last argument of 1 returns false and draws nothing.
		Assert.False(Jan24thAdornment.PaintIdleBody(g, c, 200, 300, 1, 1));
		Assert.Empty(DrawLog.Draws);
	}

	[Fact]
	public void PorataPaintsBodyAndHeadForItsSetOnly()
	{
		mGraphics g = Begin();
		Char c = new Char { head = 1990, body = 1991, leg = 1992 };
		Assert.True(PorataSixPaths.PaintBody(g, c, 100, 200, 1, 0));
		DrawRecord body = Assert.Single(DrawLog.Draws);
		Assert.Equal(Small + "32494", body.What);
		// An 80 × 84 body anchored at (100, 200) starts at 100 − 40 = 60 and 200 − 84 = 116.
		// Painting also sets ch to 59 and cH_new to 141.
		Near(new Rect(60, 116, 80, 84), body.Dest);
		Assert.Equal(59, c.ch);
		Assert.Equal(141, c.cH_new);
		DrawLog.Clear();
		Assert.True(PorataSixPaths.PaintBody(g, c, 100, 200, -1, 5));
		body = Assert.Single(DrawLog.Draws);
		Near(new Rect(60, 116, 80, 84), body.Dest);
		// Direction -1 mirrors only the UV; the destination is unchanged.
		Near(new Rect(1, 0, -1, 1), body.Uv);
		DrawLog.Clear();
		Assert.True(PorataSixPaths.PaintHead(g, c, 100, 120, 0, mGraphics.HCENTER | mGraphics.BOTTOM));
		// The head is anchored bottom-centre at (100, 120): 100 − 12 = 88 and 120 − 24 = 96.
		Near(new Rect(88, 96, 24, 24), Assert.Single(Textures(Small + "32561")).Dest);

		DrawLog.Clear();
		Char other = new Char { head = 1991, body = 1992, leg = 1993 };
		// Parts shifted by one from the set make both calls return false without drawing.
		Assert.False(PorataSixPaths.PaintBody(g, other, 100, 200, 1, 0));
		Assert.False(PorataSixPaths.PaintHead(g, other, 100, 120, 0, 0));
		Assert.Empty(DrawLog.Draws);
	}

	[Fact]
	public void AnimeTitleIsPlainAtZoomOneAndOutlinedLettersAbove()
	{
		mGraphics g = Begin();
		try
		{
			AnimeTitle.Paint(g, "Viêm Trụ", 200, 50);
			// At zoom 1 the whole title is one label, drawn as four grey copies and then the text
			// itself.
			Assert.Equal(5, DrawLog.Draws.Count(d => d.Kind == "label" && d.What == "Viêm Trụ"));
			Near(200f, DrawLog.Draws[4].Dest.center.x, 1f);
			Near(0.9f, DrawLog.Draws[4].Color.g);
			// The four grey copies are the title's own box moved one pixel left, right, up and down.
			Rect text = DrawLog.Draws[4].Dest;
			Rect[] outline = { new Rect(text.x - 1, text.y, text.width, text.height), new Rect(text.x + 1, text.y, text.width, text.height),
				new Rect(text.x, text.y - 1, text.width, text.height), new Rect(text.x, text.y + 1, text.width, text.height) };
			for (int i = 0; i < 4; i++)
			{
				Near(outline[i], DrawLog.Draws[i].Dest);
				Near(0.6f, DrawLog.Draws[i].Color.g);
			}
			mGraphics.zoomLevel = 2;
			GameCanvas.gameTick = 0;
			DrawLog.Clear();
			AnimeTitle.Paint(g, "Viêm Trụ", 200, 50);
			// Seven letters, each four outline copies and the letter in the "Viêm Trụ" palette.
			Assert.Equal(35, DrawLog.Draws.Count);
			Assert.Equal("V", DrawLog.Draws[0].What);
			for (int i = 0; i < 4; i++)
			{
				Near(20 / 255f, DrawLog.Draws[i].Color.r);
				Near(30 / 255f, DrawLog.Draws[i].Color.b);
			}
			Near(1f, DrawLog.Draws[4].Color.r);
			Near(120 / 255f, DrawLog.Draws[4].Color.g);
			Near(0f, DrawLog.Draws[4].Color.b);
		}
		finally
		{
			mGraphics.zoomLevel = 1;
		}
	}

	static void ReloadBranding()
	{
		foreach (string key in new[] { "Branding/saiyan-origin-logo", "Branding/saiyan-origin-background" })
		{
			Resources.UnloadAsset(Resources.Load<Texture2D>(key));
		}
		SetField(typeof(GameBranding), null, "prepared", false);
	}

	[Fact]
	public void BrandingPaintsBackgroundAndLogoAndFallsBackToText()
	{
		mGraphics g = Begin();
		GameBranding.PaintBackground(g);
		Assert.Equal(new[] { "white", "Branding/saiyan-origin-background" }, DrawLog.Draws.Select(d => d.What));
		Near(0x2B / 255f, DrawLog.Draws[0].Color.b);
		Near(new Rect(0, 0, 800, 480), DrawLog.Draws[1].Dest);
		// A 16:9 picture on a 5:3 screen loses 1/32 of its width on each side.
		Near(new Rect(0.03125f, 0, 0.9375f, 1), DrawLog.Draws[1].Uv);
		DrawLog.Clear();
		GameBranding.PaintLogo(g, 400, 100, mGraphics.HCENTER | mGraphics.TOP);
		// A 190 px logo centred on x 400 starts at 400 − 95 = 305.
		Near(new Rect(305, 100, 190, 95), Assert.Single(Textures("Branding/saiyan-origin-logo")).Dest);

		string empty = Directory.CreateTempSubdirectory().FullName;
		try
		{
			ReloadBranding();
			// An empty directory as the resource root makes both images missing. The background
			// then draws just its colour fill and the logo falls back to the text centred on x
			// 400.
			Resources.Root = empty;
			DrawLog.Clear();
			GameBranding.PaintBackground(g);
			GameBranding.PaintLogo(g, 400, 100, mGraphics.HCENTER | mGraphics.TOP);
			Assert.Equal(new[] { "white", "Saiyan Origin" }, DrawLog.Draws.Select(d => d.What));
			Near(400f, DrawLog.Draws[1].Dest.center.x, 1f);
		}
		finally
		{
			Resources.Root = null;
			ReloadBranding();
			Directory.Delete(empty);
		}
	}

	[Fact]
	public void PanelSkinDrawsFramesNineSlicesAndSwapsSlotFills()
	{
		mGraphics g = Begin();
		Assert.True(PanelSkin.Frame(g, 10, 20, 100, 60));
		Assert.Equal(Skin + "frame_fill", DrawLog.Draws[0].What);
		List<DrawRecord> fill = Textures(Skin + "frame_fill");
		// The fill is inset by a third of the 6 px corner; the corners come last, one image turned four ways.
		Assert.Equal(12f, fill.Min(d => d.Dest.x));
		Assert.Equal(108f, fill.Max(d => d.Dest.xMax));
		Assert.Equal(22f, fill.Min(d => d.Dest.y));
		Assert.Equal(78f, fill.Max(d => d.Dest.yMax));
		List<DrawRecord> corners = DrawLog.Draws.Skip(DrawLog.Draws.Count - 4).ToList();
		Assert.All(corners, d => Assert.Equal(Skin + "frame_corner", d.What));
		Near(new Rect(10, 20, 6, 6), corners[0].Dest);
		Near(new Rect(0, 0, 1, 1), corners[0].Uv);
		Near(new Rect(104, 20, 6, 6), corners[1].Dest);
		// Relative to the top-left corner, the top-right corner flips x, the bottom-left flips y
		// and the bottom-right flips both.
		Near(new Rect(1, 0, -1, 1), corners[1].Uv);
		Near(new Rect(10, 74, 6, 6), corners[2].Dest);
		Near(new Rect(0, 1, 1, -1), corners[2].Uv);
		Near(new Rect(1, 1, -1, -1), corners[3].Uv);

		DrawLog.Clear();
		PanelSkin.Nine(g, PanelSkin.Card, 0, 0, 40, 30, 10);
		// Corners just under half of the 12 px card, and the pieces cover the box exactly once.
		Near(new Rect(0, 0, 5, 5), DrawLog.Draws[0].Dest);
		Near(new Rect(0, 7 / 12f, 5 / 12f, 5 / 12f), DrawLog.Draws[0].Uv);
		Near(new Rect(35, 25, 5, 5), DrawLog.Draws[3].Dest);
		// The pieces add up to 40 × 30 = 1200, so nothing overlaps and nothing is left uncovered.
		Assert.Equal(1200f, DrawLog.Draws.Sum(d => d.Dest.width * d.Dest.height));

		try
		{
			// While skinned painting is on, the colour 15196114 becomes a "slot" texture in a 40
			// px box and a "row" texture in a 120 px one. Any other colour stays a plain fill, and
			// so does every colour once the flag is off.
			PanelSkin.Painting = true;
			DrawLog.Clear();
			g.setColor(15196114);
			g.fillRect(0, 0, 40, 30);
			Assert.NotEmpty(DrawLog.Draws);
			Assert.All(DrawLog.Draws, d => Assert.Equal(Skin + "slot", d.What));
			DrawLog.Clear();
			g.fillRect(0, 0, 120, 30);
			Assert.All(DrawLog.Draws, d => Assert.Equal(Skin + "row", d.What));
			DrawLog.Clear();
			g.setColor(0x123456);
			g.fillRect(0, 0, 40, 30);
			Assert.Equal("white", Assert.Single(DrawLog.Draws).What);
		}
		finally
		{
			PanelSkin.Painting = false;
		}
		DrawLog.Clear();
		g.setColor(15196114);
		g.fillRect(0, 0, 40, 30);
		Assert.Equal("white", Assert.Single(DrawLog.Draws).What);
	}

	[Fact]
	public void NewBagUIClosesByItsButtonAndAdminPopupListsItsIcon()
	{
		mGraphics g = Begin();
		NewBagUI bag = NewBagUI.GI();
		bag.isShow = true;
		bag.Paint(g);
		Assert.Equal(4, Textures(Skin + "frame_corner").Count);
		// The frame corner sits at (40, 40) and the close cross is an 8 × 8 image at (36, 36).
		Near(new Rect(40, 40, 6, 6), Textures(Skin + "frame_corner")[0].Dest);
		Near(new Rect(36, 36, 8, 8), Assert.Single(Textures("res/x1/mainImage/imgX")).Dest);
		// The close command is a private field, so it is fetched with reflection and performed
		// directly.
		Command close = (Command)typeof(NewBagUI).GetField("cmdClose", BindingFlags.Instance | BindingFlags.NonPublic).GetValue(bag);
		close.perform(null);
		Assert.False(bag.isShow);
		DrawLog.Clear();
		bag.Paint(g);
		Assert.Empty(DrawLog.Draws);

		AdminPopup popup = new AdminPopup();
		popup.paint(g);
		Assert.Empty(DrawLog.Draws);
		SetField(typeof(AdminPopup), popup, "isShow", true);
		SetField(typeof(AdminPopup), popup, "size", 3);
		SetField(typeof(AdminPopup), popup, "iconID", 22021);
		SetField(typeof(AdminPopup), popup, "scr", new Scroll { cmy = 10 });
		popup.paint(g);
		// Centred 320 x 240 on 800 x 480 and 20 px up; the icons run down 20 px apart, scrolled by 10.
		Near(new Rect(240, 100, 6, 6), Textures(Skin + "frame_corner")[0].Dest);
		Assert.Equal(new[] { 90f, 110f, 130f }, Textures(Small + "22021").Select(d => d.Dest.y));
		Assert.All(Textures(Small + "22021"), d => Assert.Equal(245f, d.Dest.x));
		// The popup undoes its translation before returning.
		Assert.Equal(0, g.translateY);
	}

	static string Status(mGraphics g)
	{
		// The log is cleared so the returned label is the last status text from this one paint.
		DrawLog.Clear();
		ServerPortal.paint(g);
		Assert.Equal("Branding/saiyan-origin-background", DrawLog.Draws[1].What);
		return DrawLog.Draws.Last(d => d.Kind == "label").What;
	}

	[Fact]
	public void PortalOverlayShowsEachPhaseWithItsStatusText()
	{
		mGraphics g = Begin();
		// The listener takes a free port and is stopped at once, leaving a port that should refuse
		// the connection attempts.
		TcpListener probe = new TcpListener(IPAddress.Loopback, 0);
		probe.Start();
		int closed = ((IPEndPoint)probe.LocalEndpoint).Port;
		probe.Stop();
		string ip = GameMidlet.IP, slot = Rms.DataSlot;
		int port = GameMidlet.PORT;
		// The realm named first, Realm B, is where the portal heads. The status text after the
		// failure returns to Realm A.
		Message msg = Payload(21, w =>
		{
			w.writeByte(1); w.writeUTF("Realm B"); w.writeUTF("127.0.0.1"); w.writeInt(closed); w.writeByte(GameMidlet.LANGUAGE); w.writeByte(0);
			w.writeUTF("Realm A"); w.writeUTF("127.0.0.1"); w.writeInt(closed); w.writeByte(0); w.writeUTF(""); w.writeShort(0);
		});
		try
		{
			ServerPortal.begin(msg);
			Thread.Sleep(2);
			Assert.Equal("Trận pháp đang khởi động...", Status(g));
			Assert.Contains(DrawLog.Draws, d => d.What == "THĂNG THIÊN");
			ServerPortal.update();
			Assert.Equal(1, ServerPortal.phase);
			Assert.Equal("Đang mở thiên môn Realm B...", Status(g));
			ServerPortal.update();
			Assert.Equal(2, ServerPortal.phase);
			Assert.Equal("Đang mở thiên môn Realm B...", Status(g));
			ServerPortal.onConnected();
			Assert.Equal("Đang bước qua thiên môn...", Status(g));
			ServerPortal.onLoginOk();
			Assert.Equal("Đang hội tụ thiên địa...", Status(g));
			ServerPortal.onFail("test");
			Assert.Equal("Thiên môn bất ổn, đang quay về Realm A...", Status(g));
		}
		finally
		{
			// The test calls onFail and update up to ten times until the portal is inactive. It
			// then restores the session, connection flags, IP, PORT and data slot it changed.
			for (int i = 0; i < 10 && ServerPortal.active; i++)
			{
				ServerPortal.onFail("test-end");
				ServerPortal.update();
			}
			Session_ME.gI().close();
			Controller.isConnectionFail = Controller.isDisconnected = Controller.isConnectOK = false;
			GameMidlet.IP = ip;
			GameMidlet.PORT = port;
			Rms.DataSlot = slot;
			GameCanvas.endDlg();
		}
		Assert.False(ServerPortal.active);
	}

	/// <summary>
	/// The sheet is 40 × 20, so the region (10, 5, 20, 10) maps to UV x 10/40 = 0.25, width 0.5, y
	/// 1 − 15/20 = 0.25 and height 0.5.
	/// </summary>
	static readonly Image Sheet = Image.FromResource(new Texture2D(40, 20) { name = "sheet" });

	[Theory]
	[InlineData(0, 0, 100, 50, 0.25f, 0.25f, 0.5f, 0.5f)]
	[InlineData(2, mGraphics.HCENTER | mGraphics.VCENTER, 90, 45, 0.75f, 0.25f, -0.5f, 0.5f)]
	[InlineData(1, mGraphics.RIGHT | mGraphics.BOTTOM, 80, 40, 0.25f, 0.75f, 0.5f, -0.5f)]
	[InlineData(3, mGraphics.RIGHT | mGraphics.TOP, 80, 50, 0.75f, 0.75f, -0.5f, -0.5f)]
	public void DrawRegionAnchorsAndTransforms(int transform, int anchor, float x, float y, float u, float v, float uw, float vh)
	{
		mGraphics g = Begin();
		g.drawRegion(Sheet, 10, 5, 20, 10, transform, 100, 50, anchor);
		DrawRecord d = Assert.Single(DrawLog.Draws);
		Near(new Rect(x, y, 20, 10), d.Dest);
		Near(new Rect(u, v, uw, vh), d.Uv);
	}

	[Theory]
	[InlineData(0.25f, 0.8f, 0.6f, 0.2f)]
	[InlineData(0f, 0.8f, 0.8f, 0f)]
	[InlineData(1.5f, 0.5f, 0f, 0.5f)]
	public void BlendRotatedSplitsItsAlphaBetweenTwoFrames(float blend, float alpha, float first, float second)
	{
		mGraphics g = Begin();
		Rect a = new Rect(0, 0.5f, 0.5f, 0.5f), b = new Rect(0.5f, 0.5f, 0.5f, 0.5f);
		g.drawImageBlendRotated(Sheet, new Rect(10, 10, 20, 20), a, b, blend, alpha, 30f);
		List<DrawRecord> drawn = DrawLog.Draws;
		Assert.Equal((first > 0 ? 1 : 0) + (second > 0 ? 1 : 0), drawn.Count);
		if (first > 0)
		{
			Near(first, drawn[0].Color.a);
			Assert.Equal(a, drawn[0].Uv);
		}
		if (second > 0)
		{
			Near(second, drawn[drawn.Count - 1].Color.a);
			Assert.Equal(b, drawn[drawn.Count - 1].Uv);
		}
		Assert.All(drawn, d => Near(30f, d.Rotation));
		Assert.All(drawn, d => Near(new Rect(10, 10, 20, 20), d.Dest));
	}

	[Fact]
	public void FillRectAsksTheHookFirstAndKeepsTheColourOtherwise()
	{
		mGraphics g = Begin();
		Func<mGraphics, int, int, int, int, int, bool> old = mGraphics.FillHook;
		List<int> asked = new List<int>();
		try
		{
			// The hook receives the colour before any draw. Returning true for 0x112233 suppresses
			// that fill; for other colours the normal fill runs.
			mGraphics.FillHook = (gr, rgb, x, y, w, h) => { asked.Add(rgb); return rgb == 0x112233; };
			g.translate(5, 6);
			g.setColor(0x112233);
			g.fillRect(1, 2, 30, 40);
			Assert.Empty(DrawLog.Draws);
			g.setColor(0xFF8000, 0.5f);
			g.fillRect(1, 2, 30, 40);
			Assert.Equal(new[] { 0x112233, 0xFF8000 }, asked);
			DrawRecord d = Assert.Single(DrawLog.Draws);
			// The translation (5, 6) moves the fill to (6, 8). The colour 0xFF8000 at 0.5 becomes
			// r 1, g 128/255, a 0.5.
			Near(new Rect(6, 8, 30, 40), d.Dest);
			Near(1f, d.Color.r);
			Near(128 / 255f, d.Color.g);
			Near(0.5f, d.Color.a);
		}
		finally
		{
			mGraphics.FillHook = old;
		}
	}

	/// <summary>
	/// Without inlining, the first image becomes unreachable once this method returns, so the GC
	/// passes can collect it while kept still refers to the same file.
	/// </summary>
	[MethodImpl(MethodImplOptions.NoInlining)]
	static void LoadAndDrop(string path)
	{
		Image.createImage(path);
	}

	[Fact]
	public void AnIconKeepsItsTextureWhenAnotherImageOfTheSameFileIsCollected()
	{
		LoadAndDrop("res/x1/small/Small32117");
		Image kept = Image.createImage("res/x1/small/Small32117");
		GC.Collect();
		GC.WaitForPendingFinalizers();
		GC.Collect();
		RuntimeTextureTracker.CollectUnused(int.MaxValue);
		Assert.True(kept.texture != null);
	}

	[Fact]
	public void SavedStateBringsBackTranslationColourAndScale()
	{
		mGraphics g = Begin();
		g.translate(10, 20);
		g.setColor(0x0000FF);
		// The saved state holds translation (10, 20) and blue. The draws that follow use
		// translation (17, 27) and a scale of 2, which gives 80 × 40.
		mGraphics.SavedState saved = g.SaveState();
		g.translate(7, 7);
		g.setColor(0xFF0000);
		mGraphics.drawScale = 2f;
		g.drawRegion(Sheet, 0, 0, 40, 20, 0, 0, 0, 0);
		Near(new Rect(17, 27, 80, 40), DrawLog.Draws[0].Dest);
		// Restoring brings back the translation and colour, and also sets the global drawScale
		// back to 1.
		g.RestoreState(saved);
		DrawLog.Clear();
		g.drawRegion(Sheet, 0, 0, 40, 20, 0, 0, 0, 0);
		g.fillRect(0, 0, 4, 4);
		Near(new Rect(10, 20, 40, 20), DrawLog.Draws[0].Dest);
		Near(1f, DrawLog.Draws[1].Color.b);
		Near(0f, DrawLog.Draws[1].Color.r);
		Assert.Equal(1f, mGraphics.drawScale);
	}
}
