/*
 * Keeps an indexed list of costume entries and answers lookups on it by model index, head id, aura
 * id or icon id. The list starts with five built-in entries and can be updated from a server
 * message. An entry's model index is its position in the list, found by Model from a matching
 * head, body and leg triple. Receive replaces entries that have the same head or appends new ones,
 * then applies optional trailing sections. TrackMorph and PaintMorph share per-character fields to
 * spot a switch between an entry's two heads and draw a short fading flash from its strongest
 * aura.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public static class AnimeCostumeCatalog
{
	public sealed class Entry
	{
		public int head;

		public int transformed;

		public int icon;

		public int transformIcon;

		public int small;

		public int medium;

		public int maximum;

		public string attack = "";

		public string attack2 = "";

		public bool ground;

		public bool combatPose;

		/// <summary>
		/// Matches the value AuraTicks returns for an unknown aura; Receive can override it but
		/// never below 1.
		/// </summary>
		public int auraTicks = 4;

		/// <summary>
		/// Added to the character's cy when PaintMorph anchors the bottom of the flash.
		/// </summary>
		public int footOffset;

		public string auraSuffix = "";

		public int projectileMs = 55;

		public int projectileSize = 72;

		public int meleeSize = 66;

		public int contactSize = 62;

		public int muzzleSize = 42;

		public int reach = 24;

		public int height = 30;

		/// <summary>
		/// An entry whose transformed head equals its head has no second form, so FirstBodyIcon and
		/// TrackMorph treat it as untransformable.
		/// </summary>
		public bool HasTransform => transformed != head;
	}

	/// <summary>
	/// The position in this list is the model number passed to Get; Receive appends only while it
	/// holds fewer than 64 entries.
	/// </summary>
	private static readonly List<Entry> entries = new List<Entry>();

	/// <summary>
	/// Flat pairs of inclusive lower and upper bounds, replaced wholesale whenever Receive finds
	/// that section.
	/// </summary>
	private static int[] extraOffensive = new int[0];

	public static int Count => entries.Count;

	/// <summary>
	/// Arguments after combatPose run footOffset, auraSuffix, projectile time, projectile, melee,
	/// contact and muzzle sizes, then reach and height; attack2 and auraTicks keep their defaults
	/// here.
	/// </summary>
	static AnimeCostumeCatalog()
	{
		Add(2020, 2029, 32020, 20002, 103, 100, 106, "res:Anime3Attack/natsu", ground: false, combatPose: false, 0, "", 55, 72, 56, 60, 40, 22, 30);
		Add(2023, 2032, 32039, 20021, 104, 101, 107, "res:Anime3Attack/inuyasha", ground: false, combatPose: false, 0, "", 70, 80, 74, 68, 52, 33, 35);
		Add(2026, 2035, 32058, 20040, 105, 102, 108, "res:Anime3Attack/ichigo", ground: false, combatPose: false, 0, "", 80, 74, 68, 58, 48, 30, 34);
		Add(2038, 2044, 20164, 20202, 109, 111, 113, "res:Anime3Attack/rengoku", ground: false, combatPose: false, 0, "", 65, 80, 76, 66, 52, 33, 35);
		Add(2041, 2047, 20183, 20221, 110, 112, 114, "res:Anime3Attack/akaza", ground: true, combatPose: true, 8, "_ground_v1", 55, 72, 66, 62, 42, 24, 30);
	}

	private static void Add(int head, int transformed, int icon, int transformIcon, int small, int medium, int maximum, string attack, bool ground = false, bool combatPose = false, int footOffset = 0, string auraSuffix = "", int pMs = 55, int pSize = 72, int mSize = 66, int cSize = 62, int muzzle = 42, int reach = 24, int height = 30)
	{
		entries.Add(new Entry
		{
			head = head,
			transformed = transformed,
			icon = icon,
			transformIcon = transformIcon,
			small = small,
			medium = medium,
			maximum = maximum,
			attack = attack,
			ground = ground,
			combatPose = combatPose,
			footOffset = footOffset,
			auraSuffix = auraSuffix,
			projectileMs = pMs,
			projectileSize = pSize,
			meleeSize = mSize,
			contactSize = cSize,
			muzzleSize = muzzle,
			reach = reach,
			height = height
		});
	}

	/// <summary>
	/// Returns null for any index outside the list, so callers can pass -1 from Model directly.
	/// </summary>
	public static Entry Get(int model)
	{
		if (model < 0 || model >= entries.Count)
		{
			return null;
		}
		return entries[model];
	}

	/// <summary>
	/// Returns false without changing anything when fewer than 3 bytes remain or either fixed
	/// header byte does not match.
	/// </summary>
	public static bool Receive(Message msg)
	{
		try
		{
			myReader reader = msg.reader();
			if (reader.available() < 3)
			{
				return false;
			}
			if (reader.readUnsignedByte() != 167 || reader.readUnsignedByte() != 1)
			{
				return false;
			}
			// A count byte, so at most 255 entries per message.
			int count = reader.readUnsignedByte();
			for (int i = 0; i < count; i++)
			{
				Entry entry = new Entry();
				entry.head = reader.readShort();
				entry.transformed = reader.readShort();
				entry.icon = reader.readShort();
				entry.transformIcon = reader.readShort();
				entry.small = reader.readShort();
				entry.medium = reader.readShort();
				entry.maximum = reader.readShort();
				entry.attack = reader.readUTF();
				// Bit 0 sets ground and bit 1 sets combatPose; other bits are ignored.
				int flags = reader.readUnsignedByte();
				entry.ground = (flags & 1) != 0;
				entry.combatPose = (flags & 2) != 0;
				entry.footOffset = reader.readByte();
				entry.auraSuffix = reader.readUTF();
				entry.projectileMs = reader.readShort();
				entry.projectileSize = reader.readShort();
				entry.meleeSize = reader.readShort();
				entry.contactSize = reader.readShort();
				entry.muzzleSize = reader.readShort();
				entry.reach = reader.readShort();
				entry.height = reader.readShort();
				// An entry with an existing head replaces that slot, which keeps its model index;
				// one with a new head is appended, or dropped silently once 64 entries exist.
				int index = -1;
				for (int j = 0; j < entries.Count; j++)
				{
					if (entries[j].head == entry.head)
					{
						index = j;
						break;
					}
				}
				if (index >= 0)
				{
					entries[index] = entry;
				}
				else if (entries.Count < 64)
				{
					entries.Add(entry);
				}
			}
			// Each trailing section is optional and guarded by the remaining byte count; an absent
			// section leaves earlier values in place.
			if (reader.available() >= 1)
			{
				int rangeCount = reader.readUnsignedByte();
				List<int> list = new List<int>();
				for (int k = 0; k < rangeCount && reader.available() >= 4; k++)
				{
					list.Add(reader.readShort());
					list.Add(reader.readShort());
				}
				extraOffensive = list.ToArray();
			}
			// Applies to every entry with the given head; a head with no entry is read and
			// skipped.
			if (reader.available() >= 1)
			{
				int attackCount = reader.readUnsignedByte();
				for (int l = 0; l < attackCount && reader.available() >= 4; l++)
				{
					short head = reader.readShort();
					string attack2 = reader.readUTF();
					for (int m = 0; m < entries.Count; m++)
					{
						if (entries[m].head == head)
						{
							entries[m].attack2 = attack2;
						}
					}
				}
			}
			if (reader.available() >= 1)
			{
				int tickCount = reader.readUnsignedByte();
				for (int n = 0; n < tickCount && reader.available() >= 3; n++)
				{
					short head = reader.readShort();
					int ticks = reader.readUnsignedByte();
					for (int j = 0; j < entries.Count; j++)
					{
						if (entries[j].head == head)
						{
							// A sent value of 0 becomes 1.
							entries[j].auraTicks = Math.Max(1, ticks);
						}
					}
				}
			}
			return true;
		}
		catch (Exception ex)
		{
			Debug.LogWarning("AnimeCostumeCatalog.Receive: " + ex.Message);
			return false;
		}
	}

	/// <summary>
	/// With pairs [100,120], ids 100 through 120 return true; any odd trailing element is never
	/// checked.
	/// </summary>
	public static bool IsExtraOffensive(int id)
	{
		int[] ranges = extraOffensive;
		for (int i = 0; i + 1 < ranges.Length; i += 2)
		{
			if (id >= ranges[i] && id <= ranges[i + 1])
			{
				return true;
			}
		}
		return false;
	}

	/// <summary>
	/// Requires consecutive body and leg ids, so 2020, 2021, 2022 gives model 0, and so does 2029,
	/// 2030, 2031 through the transformed head.
	/// </summary>
	public static int Model(int head, int body, int leg)
	{
		if (body != head + 1 || leg != head + 2)
		{
			return -1;
		}
		for (int i = 0; i < entries.Count; i++)
		{
			if (head == entries[i].head || head == entries[i].transformed)
			{
				return i;
			}
		}
		return -1;
	}

	public static int FirstBodyIcon(int head, int model)
	{
		Entry entry = Get(model);
		if (entry == null)
		{
			return -1;
		}
		// Returns transformIcon only when the head is the second form of an entry that has one.
		if (head != entry.transformed || !entry.HasTransform)
		{
			return entry.icon;
		}
		return entry.transformIcon;
	}

	/// <summary>
	/// For the first built-in entry (small 103, medium 100, maximum 106), aura 100 gives tier 2 and
	/// 106 gives 3; anything else gives 0.
	/// </summary>
	public static int AuraTier(int model, int aura)
	{
		Entry entry = Get(model);
		if (entry == null)
		{
			return 0;
		}
		if (aura != entry.maximum)
		{
			if (aura != entry.medium)
			{
				if (aura != entry.small)
				{
					return 0;
				}
				return 1;
			}
			return 2;
		}
		return 3;
	}

	/// <summary>
	/// Returns the first entry that uses the aura at any tier; negative ids never match.
	/// </summary>
	private static Entry ByAura(int aura)
	{
		if (aura < 0)
		{
			return null;
		}
		for (int i = 0; i < entries.Count; i++)
		{
			Entry entry = entries[i];
			if (aura == entry.small || aura == entry.medium || aura == entry.maximum)
			{
				return entry;
			}
		}
		return null;
	}

	public static bool IsAnimeAura(int aura)
	{
		return ByAura(aura) != null;
	}

	public static int AuraTicks(int aura)
	{
		Entry entry = ByAura(aura);
		if (entry != null)
		{
			return entry.auraTicks;
		}
		return 4;
	}

	public static bool IsAkazaAura(int aura)
	{
		Entry entry = ByAura(aura);
		return entry != null && entry.ground;
	}

	public static int AuraFootOffset(int aura)
	{
		Entry entry = ByAura(aura);
		if (entry != null)
		{
			return entry.footOffset;
		}
		return 0;
	}

	/// <summary>
	/// For the built-in entry with maximum 114, layer 0 gives "aura_114_0_ground_v1"; an unknown
	/// aura gets no suffix.
	/// </summary>
	public static string AuraResourceName(int aura, int layer)
	{
		Entry entry = ByAura(aura);
		return "aura_" + aura + "_" + layer + ((entry != null) ? entry.auraSuffix : "");
	}

	public static bool CombatPose(int model)
	{
		Entry entry = Get(model);
		return entry != null && entry.combatPose;
	}

	public static int PortraitIcon(int head)
	{
		// This head returns a fixed icon from the 22000–22018 block that IsAnimeIcon accepts.
		if (head == 2050)
		{
			return 22001;
		}
		for (int i = 0; i < entries.Count; i++)
		{
			Entry entry = entries[i];
			if (head == entry.head)
			{
				// One below the first body icon, which IsAnimeIcon accepts but IsBodyIcon does
				// not.
				return entry.icon - 1;
			}
			if (head == entry.transformed)
			{
				return entry.transformIcon - 1;
			}
		}
		return -1;
	}

	public static bool IsAnimeIcon(int icon)
	{
		if (icon >= 22000 && icon <= 22018)
		{
			return true;
		}
		for (int i = 0; i < entries.Count; i++)
		{
			Entry entry = entries[i];
			// Accepts icon-2 through icon+16, so 32020 covers 32018–32036.
			if (icon >= entry.icon - 2 && icon < entry.icon + 17)
			{
				return true;
			}
			if (icon >= entry.transformIcon - 2 && icon < entry.transformIcon + 17)
			{
				return true;
			}
		}
		return false;
	}

	public static bool IsBodyIcon(int icon)
	{
		if (icon >= 22002 && icon <= 22018)
		{
			return true;
		}
		for (int i = 0; i < entries.Count; i++)
		{
			Entry entry = entries[i];
			// Starts at the icon itself, so the two icons below each block that IsAnimeIcon
			// accepts are excluded.
			if (icon >= entry.icon && icon < entry.icon + 17)
			{
				return true;
			}
			if (icon >= entry.transformIcon && icon < entry.transformIcon + 17)
			{
				return true;
			}
		}
		return false;
	}

	/// <summary>
	/// animeMorphHead holds the head seen on the previous call, with -1 meaning none; a flash
	/// starts only when the head moves from one of an entry's two heads to the other.
	/// </summary>
	public static void TrackMorph(Char c)
	{
		if (c == null)
		{
			return;
		}
		int model = AnimeCostumeAttackVisuals.CostumeModel(c);
		Entry entry = Get(model);
		if (entry == null || !entry.HasTransform)
		{
			c.animeMorphHead = -1;
			return;
		}
		if (c.animeMorphHead != -1 && c.animeMorphHead != c.head && (c.head == entry.head || c.head == entry.transformed) && (c.animeMorphHead == entry.head || c.animeMorphHead == entry.transformed))
		{
			c.animeMorphAt = mSystem.currentTimeMillis();
			c.animeMorphModel = model;
		}
		c.animeMorphHead = c.head;
	}

	public static void PaintMorph(mGraphics g, Char c)
	{
		// Called every frame, so head changes are detected here without a separate call.
		TrackMorph(c);
		if (c == null || c.animeMorphAt == 0 || ModFunc.GiamDungLuong || GameCanvas.lowGraphic)
		{
			return;
		}
		long elapsed = mSystem.currentTimeMillis() - c.animeMorphAt;
		// The flash lasts 450 ms; once it has passed, or the clock has gone backwards, the
		// timestamp is cleared and nothing more is drawn.
		if (elapsed < 0 || elapsed >= 450)
		{
			c.animeMorphAt = 0L;
			return;
		}
		Entry entry = Get(c.animeMorphModel);
		if (entry == null)
		{
			return;
		}
		// Uses layer 1 of the entry's maximum aura and falls back to layer 0 when that image is
		// missing or has no frames.
		FrameImage fraImage = mSystem.getFraImage(AuraResourceName(entry.maximum, 1));
		if (fraImage == null || fraImage.imgFrame == null || fraImage.nFrame < 1)
		{
			fraImage = mSystem.getFraImage(AuraResourceName(entry.maximum, 0));
		}
		if (fraImage == null || fraImage.imgFrame == null || fraImage.nFrame < 1)
		{
			return;
		}
		// At 225 ms progress is 0.5, scale is 1.1 and alpha is about 0.74 times 0.9; alpha rises
		// linearly over the first quarter, then eases out.
		float progress = elapsed / 450f;
		float scale = Mathf.Lerp(0.6f, 1.6f, Mathf.SmoothStep(0f, 1f, progress));
		float alpha = ((!(progress < 0.25f)) ? (1f - Mathf.SmoothStep(0f, 1f, (progress - 0.25f) / 0.75f)) : (progress / 0.25f));
		int frame = (int)(progress * fraImage.nFrame) % fraImage.nFrame;
		float width = fraImage.frameWidth * scale;
		float height = fraImage.frameHeight * scale;
		// Picks that frame from a vertical strip, counting down from the highest y, so frame 0 is
		// the top-y slice.
		Rect sourceRect = new Rect(0f, 1f - (float)(frame + 1) / fraImage.nFrame, 1f, 1f / fraImage.nFrame);
		// The flash's bottom edge sits at the character's cy plus 2 plus footOffset, centred on
		// cx.
		int bottom = c.cy + 2 + entry.footOffset;
		g.drawImageAlpha(fraImage.imgFrame, new Rect(c.cx - width / 2f, bottom - height, width, height), sourceRect, alpha * 0.9f);
	}
}
