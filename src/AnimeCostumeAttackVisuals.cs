/*
 * Draws custom attack effects for costumed characters from sprite atlases laid out as 4x4 grids,
 * with row 0 for strikes, row 1 for projectiles, row 2 for hit sparks and row 3 for charge-up.
 * Static arrays cache up to two atlases per costume index; Prepare fills them either at once
 * through ImgByName or through an asynchronous Resources load that it polls. Each instance follows
 * one character's current attack. Begin must run first: it records the costume model, tier, scale,
 * atlas variant and whether the attack is ranged. PaintStrike, PaintProjectile, NotifyImpact and
 * PaintImpacts then draw frames while the attack stays active. Every draw sets the shared static
 * drawVariant just before it calls Atlas.
 */
using System;
using UnityEngine;
using Assets.src.g;

public sealed class AnimeCostumeAttackVisuals
{
	/// <summary>
	/// Call this repeatedly until the atlas exists. Paths without "res:" resolve in a single call.
	/// "res:" paths start a Resources.LoadAsync that later calls poll. A failed load blocks new
	/// requests for 5000 ms. An index outside the catalog or the 64-slot arrays returns without
	/// doing anything.
	/// </summary>
	public static void Prepare(int index)
	{
		if (index < 0 || index >= AnimeCostumeCatalog.Count || index >= AnimeCostumeAttackVisuals.atlases.Length)
		{
			return;
		}
		// A cached texture leaves only the alternate atlas's cheap retry, which matters because
		// CanReplaceNative calls it on every paint until the atlas is ready.
		if (AnimeCostumeAttackVisuals.atlases[index] != null && AnimeCostumeAttackVisuals.atlases[index].texture != null)
		{
			AnimeCostumeAttackVisuals.PrepareAlt(index, AnimeCostumeCatalog.Get(index));
			return;
		}
		AnimeCostumeCatalog.Entry entry = AnimeCostumeCatalog.Get(index);
		if (entry == null || string.IsNullOrEmpty(entry.attack))
		{
			return;
		}
		// The alternate atlas is tried before the main path, so it can load even while the main
		// texture is still pending.
		AnimeCostumeAttackVisuals.PrepareAlt(index, entry);
		if (!entry.attack.StartsWith("res:"))
		{
			MainImage mainImage = ImgByName.getImagePath(entry.attack, ImgByName.hashImagePath);
			if (mainImage != null && mainImage.img != null && mainImage.img.texture != null)
			{
				mainImage.img.texture.filterMode = FilterMode.Bilinear;
				mainImage.img.texture.wrapMode = TextureWrapMode.Clamp;
				AnimeCostumeAttackVisuals.atlases[index] = mainImage.img;
			}
			return;
		}
		// A request already in flight is polled instead of being restarted.
		if (AnimeCostumeAttackVisuals.pending[index] != null)
		{
			if (!AnimeCostumeAttackVisuals.pending[index].isDone)
			{
				return;
			}
			Texture2D texture = AnimeCostumeAttackVisuals.pending[index].asset as Texture2D;
			AnimeCostumeAttackVisuals.pending[index] = null;
			if (texture == null)
			{
				AnimeCostumeAttackVisuals.retryAt[index] = mSystem.currentTimeMillis() + 5000L;
				return;
			}
			texture.filterMode = FilterMode.Bilinear;
			texture.wrapMode = TextureWrapMode.Clamp;
			// Marks the texture so Unity's unused-asset unloading keeps it in memory while it is
			// cached here.
			texture.hideFlags |= HideFlags.DontUnloadUnusedAsset;
			AnimeCostumeAttackVisuals.atlases[index] = Image.FromResource(texture);
			return;
		}
		else if (mSystem.currentTimeMillis() >= AnimeCostumeAttackVisuals.retryAt[index])
		{
			// Substring(4) strips the "res:" prefix. retryAt starts at 0, so the first request
			// goes out immediately.
			AnimeCostumeAttackVisuals.pending[index] = Resources.LoadAsync<Texture2D>(entry.attack.Substring(4));
		}
	}

	/// <summary>
	/// The alternate atlas has only the synchronous name lookup. A miss leaves the slot null, and
	/// the next Prepare call tries again.
	/// </summary>
	private static void PrepareAlt(int index, AnimeCostumeCatalog.Entry entry)
	{
		if (string.IsNullOrEmpty(entry.attack2) || (AnimeCostumeAttackVisuals.atlases2[index] != null && AnimeCostumeAttackVisuals.atlases2[index].texture != null))
		{
			return;
		}
		MainImage mainImage = ImgByName.getImagePath(entry.attack2, ImgByName.hashImagePath);
		if (mainImage != null && mainImage.img != null && mainImage.img.texture != null)
		{
			mainImage.img.texture.filterMode = FilterMode.Bilinear;
			mainImage.img.texture.wrapMode = TextureWrapMode.Clamp;
			AnimeCostumeAttackVisuals.atlases2[index] = mainImage.img;
		}
	}

	/// <summary>
	/// Exponential approach with a 12 ms time constant. Elapsed time is clamped to 0..100 so a long
	/// stall or a clock step back cannot overshoot or reverse. Example: from 0 toward 3 with
	/// elapsed 12 gives t = 1 - e^-1 ≈ 0.632 and a phase of ≈ 1.90.
	/// </summary>
	public static float SmoothPhase(float current, float target, long elapsed)
	{
		float t = 1f - Mathf.Exp(-Mathf.Clamp(elapsed, 0f, 100f) / 12f);
		return Mathf.Lerp(current, target, t);
	}

	/// <summary>
	/// Smoothstep fade from 1 to 0 across the 280 ms spark life. Age 140 gives 0.5, and any age
	/// outside the window gives 0.
	/// </summary>
	public static float ImpactAlpha(long age)
	{
		if (age >= 0L && age < 280L)
		{
			return 1f - Mathf.SmoothStep(0f, 1f, age / 280f);
		}
		return 0f;
	}

	/// <summary>
	/// Only tier 3 and above get the single ghost trail frame.
	/// </summary>
	public static int MotionTrailCount(int value)
	{
		return (value < 3) ? 0 : 1;
	}

	/// <summary>
	/// The position passed in moves in steps. This keeps the last two distinct samples and
	/// extrapolates forward by the last step, scaled by the time since the newest sample over the
	/// time between samples and capped at one step. Example: prior (100,50) at t=0, sample (110,50)
	/// at t=40, now 60 gives progress 0.5 and (115,50).
	/// </summary>
	public Vector2 ProjectilePosition(int x, int y, int tx, int ty, long now)
	{
		// Resets on the first call, when the clock has gone backwards, or after 120 ms without a
		// sample, and then returns the raw point.
		if (!this.projectileSample || now < this.sampleAt || now - this.sampleAt > 120L)
		{
			this.sampleX = (this.priorX = x);
			this.sampleY = (this.priorY = y);
			this.sampleAt = (this.priorAt = now);
			this.projectileSample = true;
			return new Vector2(x, y);
		}
		if (x != this.sampleX || y != this.sampleY)
		{
			this.priorX = this.sampleX;
			this.priorY = this.sampleY;
			this.priorAt = this.sampleAt;
			this.sampleX = x;
			this.sampleY = y;
			this.sampleAt = now;
			// A step longer than 96 pixels (9216 = 96²) collapses the prior sample onto the new
			// one, so the extrapolation becomes zero instead of continuing the jump.
			if ((x - this.priorX) * (x - this.priorX) + (y - this.priorY) * (y - this.priorY) > 9216)
			{
				this.priorX = x;
				this.priorY = y;
				this.priorAt = now;
			}
		}
		// The floor of 1 ms prevents a division by zero when two samples share the same
		// millisecond.
		float span = Mathf.Max(1f, this.sampleAt - this.priorAt);
		float progress = Mathf.Clamp01((now - this.sampleAt) / span);
		Vector2 extrapolated = new Vector2(x + (x - this.priorX) * progress, y + (y - this.priorY) * progress);
		Vector2 target = new Vector2(tx, ty);
		Vector2 current = new Vector2(x, y);
		// A negative dot product means the extrapolated point has passed the target, so the target
		// itself is returned.
		return (Vector2.Dot(target - current, target - extrapolated) < 0f) ? target : extrapolated;
	}

	/// <summary>
	/// Returns -1, meaning no custom effects, for null, pets, mini pets, Npc instances and names
	/// starting with "$" or "#". Otherwise the catalog resolves the model from head, body and leg.
	/// </summary>
	public static int CostumeModel(Char c)
	{
		return (c == null || c.isPet || c.isMiniPet || c is Npc || (!string.IsNullOrEmpty(c.cName) && (c.cName.StartsWith("$") || c.cName.StartsWith("#")))) ? -1 : AnimeCostumeCatalog.Model(c.head, c.body, c.leg);
	}

	/// <summary>
	/// Skill ids 186-206 always count as offensive. The own character's buff or solo skills are
	/// excluded unless the catalog's CombatPose holds for its costume. The listed id ranges return
	/// true, and every other id is left to IsExtraOffensive.
	/// </summary>
	public static bool IsOffensive(Char c)
	{
		if (c == null || c.skillPaint == null)
		{
			return false;
		}
		int id = c.skillPaint.id;
		if (id >= 186 && id <= 206)
		{
			return true;
		}
		if (!AnimeCostumeCatalog.CombatPose(AnimeCostumeAttackVisuals.CostumeModel(c)) && c.me && c.myskill != null && c.myskill.template != null && (c.myskill.template.isBuffToPlayer() || c.myskill.template.isUseAlone()))
		{
			return false;
		}
		if ((id < 0 || id > 41) && (id < 63 || id > 83) && (id < 105 || id > 113) && id != 164 && id != 165)
		{
			return AnimeCostumeCatalog.IsExtraOffensive(id);
		}
		return true;
	}

	public static int AttackTier(Char c)
	{
		int costume = AnimeCostumeAttackVisuals.CostumeModel(c);
		if (costume < 0)
		{
			return 0;
		}
		return AnimeCostumeCatalog.AuraTier(costume, c.idAuraEff);
	}

	/// <summary>
	/// Tier 0 or negative gives 0.6, 1 gives 0.8, 2 gives 1 and 3 or more gives 1.15. TierAlpha
	/// below follows the same tier steps.
	/// </summary>
	public static float TierScale(int value)
	{
		if (value < 3)
		{
			if (value == 2)
			{
				return 1f;
			}
			return (value != 1) ? 0.6f : 0.8f;
		}
		return 1.15f;
	}

	public static float TierAlpha(int value)
	{
		if (value < 3)
		{
			if (value == 2)
			{
				return 0.9f;
			}
			return (value != 1) ? 0.6f : 0.75f;
		}
		return 1f;
	}

	private static AnimeCostumeCatalog.Entry E(int costume)
	{
		return AnimeCostumeCatalog.Get(costume);
	}

	/// <summary>
	/// This and the size and reach getters below return the catalog field, or a fixed fallback when
	/// Get finds no entry.
	/// </summary>
	public static int ProjectileFrameMs(int costume)
	{
		AnimeCostumeCatalog.Entry entry = AnimeCostumeAttackVisuals.E(costume);
		if (entry != null)
		{
			return entry.projectileMs;
		}
		return 55;
	}

	public static float ProjectileSize(int costume)
	{
		AnimeCostumeCatalog.Entry entry = AnimeCostumeAttackVisuals.E(costume);
		if (entry != null)
		{
			return entry.projectileSize;
		}
		return 72f;
	}

	public static float MeleeSize(int costume)
	{
		AnimeCostumeCatalog.Entry entry = AnimeCostumeAttackVisuals.E(costume);
		if (entry != null)
		{
			return entry.meleeSize;
		}
		return 66f;
	}

	public static float ContactSize(int costume)
	{
		AnimeCostumeCatalog.Entry entry = AnimeCostumeAttackVisuals.E(costume);
		if (entry != null)
		{
			return entry.contactSize;
		}
		return 62f;
	}

	public static float MuzzleSize(int costume)
	{
		AnimeCostumeCatalog.Entry entry = AnimeCostumeAttackVisuals.E(costume);
		if (entry != null)
		{
			return entry.muzzleSize;
		}
		return 42f;
	}

	public static int StrikeReach(int costume)
	{
		AnimeCostumeCatalog.Entry entry = AnimeCostumeAttackVisuals.E(costume);
		if (entry != null)
		{
			return entry.reach;
		}
		return 24;
	}

	public static int StrikeHeight(int costume)
	{
		AnimeCostumeCatalog.Entry entry = AnimeCostumeAttackVisuals.E(costume);
		if (entry != null)
		{
			return entry.height;
		}
		return 30;
	}

	/// <summary>
	/// At 70 ms per frame the 280 ms window covers frames 0..3. -1 afterwards tells PaintImpacts to
	/// retire the spark.
	/// </summary>
	public static int ImpactFrame(long age)
	{
		if (age >= 0L && age < 280L)
		{
			return (int)(age / 70L);
		}
		return -1;
	}

	public static float ProjectileAngle(int dx, int dy)
	{
		// Atan2 gives radians, and 57.29578 converts them to degrees. PaintProjectile converts
		// back with 0.017453292 for its cos/sin offsets.
		return Mathf.Atan2(dy, dx) * 57.29578f;
	}

	/// <summary>
	/// A new serial makes contactSerial stale, so this attack can record its own impact. A teleport
	/// or a non-offensive skill sets model to -1, and that disables every paint method. The
	/// projectile flags are cleared so the next projectile decides again between custom and native.
	/// </summary>
	public void Begin(Char c, long now, bool isTeleport = false)
	{
		this.serial++;
		this.contactSerial = -1;
		this.model = ((!isTeleport && AnimeCostumeAttackVisuals.IsOffensive(c)) ? AnimeCostumeAttackVisuals.CostumeModel(c) : -1);
		this.began = now;
		this.map = TileMap.mapID;
		this.ranged = false;
		this.projectileSample = false;
		this.strikeGroup = -1;
		this.strikePaintFrame = -1;
		this.customReady = false;
		this.projectileVisualChosen = false;
		this.projectileUsesCustom = false;
		if (this.model < 0)
		{
			return;
		}
		// Loading is attempted only while effects may show. Otherwise customReady stays false, and
		// CanReplaceNative retries later.
		if (AnimeCostumeAttackVisuals.CanShow(c))
		{
			AnimeCostumeAttackVisuals.Prepare(this.model);
			this.customReady = (AnimeCostumeAttackVisuals.atlases[this.model] != null && AnimeCostumeAttackVisuals.atlases[this.model].texture != null);
		}
		// The alternate atlas is used when it is loaded and Res.random(0, 2) returns 1.
		this.variant = ((AnimeCostumeAttackVisuals.atlases2[this.model] != null && AnimeCostumeAttackVisuals.atlases2[this.model].texture != null && Res.random(0, 2) == 1) ? 1 : 0);
		this.direction = ((c.cdir == 1) ? 1 : -1);
		this.tier = AnimeCostumeAttackVisuals.AttackTier(c);
		this.scale = AnimeCostumeAttackVisuals.TierScale(this.tier);
		// Any skill paint with a positive arrowId marks the attack as ranged, which switches the
		// strike size from melee to muzzle.
		SkillInfoPaint[] paints = c.skillInfoPaint();
		if (paints != null)
		{
			for (int i = 0; i < paints.Length; i++)
			{
				if (paints[i] != null && paints[i].arrowId > 0)
				{
					this.ranged = true;
					break;
				}
			}
		}
	}

	/// <summary>
	/// An attack stays live for 4000 ms from Begin, and only while the map and the character's
	/// costume model are unchanged.
	/// </summary>
	public bool IsActiveFor(Char c, long now)
	{
		return this.model >= 0 && AnimeCostumeAttackVisuals.CostumeModel(c) == this.model && this.map == TileMap.mapID && now >= this.began && now - this.began < 4000L;
	}

	private static bool CanShow(Char c)
	{
		return c != null && !ModFunc.GiamDungLuong && !GameCanvas.lowGraphic && !c.isDie && !c.isPaintNewSkill && c.statusMe != 14 && c.CanPaintCharacterDecoration();
	}

	/// <summary>
	/// Returns true only once the atlas is loaded. Retrying Prepare here lets an async load that
	/// finishes mid-attack switch the effects on.
	/// </summary>
	public bool CanReplaceNative(Char c, long now)
	{
		if (!this.IsActiveFor(c, now) || !AnimeCostumeAttackVisuals.CanShow(c))
		{
			return false;
		}
		if (!this.customReady)
		{
			AnimeCostumeAttackVisuals.Prepare(this.model);
			this.customReady = (AnimeCostumeAttackVisuals.atlases[this.model] != null && AnimeCostumeAttackVisuals.atlases[this.model].texture != null);
		}
		return this.customReady;
	}

	/// <summary>
	/// Variant 1 falls back to the main atlas when the alternate is missing.
	/// </summary>
	private static Image Atlas(int index)
	{
		if (AnimeCostumeAttackVisuals.drawVariant == 1 && AnimeCostumeAttackVisuals.atlases2[index] != null && AnimeCostumeAttackVisuals.atlases2[index].texture != null)
		{
			return AnimeCostumeAttackVisuals.atlases2[index];
		}
		return AnimeCostumeAttackVisuals.atlases[index];
	}

	/// <summary>
	/// Each cell spans 0.25 of the texture. Rows are counted from the bottom (3 - group), so group
	/// 0 is the top row. Any dir other than 1 mirrors the cell by starting at its right edge with a
	/// negative width. Example: group 2, frame 1, dir -1 gives Rect(0.5, 0.25, -0.25, 0.25).
	/// </summary>
	private static Rect UV(int group, int frame, int dir)
	{
		if (dir != 1)
		{
			return new Rect((frame + 1f) * 0.25f, (3 - group) * 0.25f, -0.25f, 0.25f);
		}
		return new Rect(frame * 0.25f, (3 - group) * 0.25f, 0.25f, 0.25f);
	}

	/// <summary>
	/// Blends a frame into the next one by the fractional phase, so phase 1.4 draws frame 1 blended
	/// 0.4 toward frame 2. When looping, the phase wraps in 0..4 and frame 3 blends into frame 0.
	/// Otherwise the phase clamps at 3, where the next frame equals the frame and the blend is 0.
	/// </summary>
	private static void DrawSmooth(mGraphics g, int model, int group, float phase, float x, float y, float size, int dir, float alpha, bool loop = false, float angle = 0f)
	{
		phase = (loop ? Mathf.Repeat(phase, 4f) : Mathf.Clamp(phase, 0f, 3f));
		int frame = (int)phase;
		int nextFrame = loop ? ((frame + 1) % 4) : Mathf.Min(3, frame + 1);
		g.drawImageBlendRotated(AnimeCostumeAttackVisuals.Atlas(model), new Rect(x - size / 2f, y - size / 2f, size, size), AnimeCostumeAttackVisuals.UV(group, frame, dir), AnimeCostumeAttackVisuals.UV(group, nextFrame, dir), (nextFrame == frame) ? 0f : (phase - frame), alpha, angle);
	}

	/// <summary>
	/// Draws a single frame without blending, using the same mirrored-UV rule as UV.
	/// </summary>
	private static void Draw(mGraphics g, int model, int group, int frame, float x, float y, float size, int dir, float alpha, float angle = 0f)
	{
		Rect uv = (dir == 1) ? new Rect(frame * 0.25f, (3 - group) * 0.25f, 0.25f, 0.25f) : new Rect((frame + 1f) * 0.25f, (3 - group) * 0.25f, -0.25f, 0.25f);
		g.drawImageAlphaRotated(AnimeCostumeAttackVisuals.Atlas(model), new Rect(x - size / 2f, y - size / 2f, size, size), uv, alpha, angle);
	}

	/// <summary>
	/// index and count are the native animation's current step and its total. Combo attacks wrap
	/// into cycles of 6, and strikeGroup resets at each cycle start so the phase restarts at 0.
	/// </summary>
	public void PaintStrike(mGraphics g, Char c, int index, int count)
	{
		long now = mSystem.currentTimeMillis();
		if (!this.CanReplaceNative(c, now))
		{
			return;
		}
		if (AkazaCombatVisuals.IsCombo(c))
		{
			if (index % 6 == 0)
			{
				this.strikeGroup = -1;
			}
			index %= 6;
			count = 6;
		}
		AnimeCostumeAttackVisuals.drawVariant = this.variant;
		// The first third of a non-combo animation longer than 3 steps draws the charge row. Tier
		// 0 draws nothing during that part.
		bool charging = !AkazaCombatVisuals.IsCombo(c) && count > 3 && index < count / 3;
		if (charging && this.tier == 0)
		{
			return;
		}
		int group = charging ? 3 : 0;
		// Maps the step linearly onto phases 0..3. For example, count 7 and index 3 give 3·3/6 =
		// 1.5, and count ≤ 1 gives 2.
		float targetPhase = (count <= 1) ? 2 : Mathf.Clamp(index * 3f / Mathf.Max(1, count - 1), 0f, 3f);
		// Changing group restarts the phase at 0. Staying in the same group eases the phase toward
		// the target by the ms since the last paint.
		this.strikePhase = ((this.strikeGroup != group) ? 0f : AnimeCostumeAttackVisuals.SmoothPhase(this.strikePhase, targetPhase, now - this.strikeAt));
		this.strikeGroup = group;
		this.strikeAt = now;
		// PaintImpacts compares against this value so it never draws the strike fade-out in the
		// same frame as the strike.
		this.strikePaintFrame = Time.frameCount;
		int facing = (c.cdir == 1) ? 1 : -1;
		float size = (charging ? 26 : (this.ranged ? AnimeCostumeAttackVisuals.MuzzleSize(this.model) : AnimeCostumeAttackVisuals.MeleeSize(this.model))) * this.scale;
		float drawX = c.cx + facing * (charging ? 15 : AnimeCostumeAttackVisuals.StrikeReach(this.model));
		float drawY = c.cy - AnimeCostumeAttackVisuals.StrikeHeight(this.model);
		// Stored so PaintImpacts can fade the strike out where it was last drawn.
		this.strikeX = drawX;
		this.strikeY = drawY;
		this.strikeSize = size;
		this.strikeFacing = facing;
		AnimeCostumeAttackVisuals.DrawSmooth(g, this.model, group, this.strikePhase, drawX, drawY, size, facing, AnimeCostumeAttackVisuals.TierAlpha(this.tier), false, 0f);
	}

	/// <summary>
	/// Returns false whenever nothing was drawn. The custom-or-native choice is fixed on the first
	/// call of each attack, so a load that finishes mid-flight does not switch styles. Expiry is
	/// still checked on every call.
	/// </summary>
	public bool PaintProjectile(mGraphics g, Char c, int x, int y, int targetX, int targetY)
	{
		long now = mSystem.currentTimeMillis();
		if (!this.projectileVisualChosen)
		{
			this.projectileUsesCustom = this.CanReplaceNative(c, now);
			this.projectileVisualChosen = true;
		}
		if (!this.projectileUsesCustom)
		{
			return false;
		}
		if (!this.CanReplaceNative(c, now))
		{
			return false;
		}
		AnimeCostumeAttackVisuals.drawVariant = this.variant;
		Vector2 position = this.ProjectilePosition(x, y, targetX, targetY, now);
		float angle = AnimeCostumeAttackVisuals.ProjectileAngle(targetX - x, targetY - y);
		float radians = angle * 0.017453292f;
		// Advances one frame every ProjectileFrameMs since Begin, wrapped by the looping
		// DrawSmooth.
		float phase = (float)(now - this.began) / AnimeCostumeAttackVisuals.ProjectileFrameMs(this.model);
		// Pulls the sprite back 10 scaled pixels along the direction of travel.
		float drawX = position.x - Mathf.Cos(radians) * 10f * this.scale;
		float drawY = position.y - Mathf.Sin(radians) * 10f * this.scale;
		if (AnimeCostumeAttackVisuals.MotionTrailCount(this.tier) > 0)
		{
			// The trail uses the previous frame ((phase + 3) mod 4), sits 13 pixels further back
			// at 88% size and 0.14 alpha, and is always drawn with dir 1 because rotation already
			// orients it.
			AnimeCostumeAttackVisuals.Draw(g, this.model, 1, (int)Mathf.Repeat(phase + 3f, 4f), drawX - Mathf.Cos(radians) * 13f * this.scale, drawY - Mathf.Sin(radians) * 13f * this.scale, AnimeCostumeAttackVisuals.ProjectileSize(this.model) * this.scale * 0.88f, 1, 0.14f, angle);
		}
		AnimeCostumeAttackVisuals.DrawSmooth(g, this.model, 1, phase, drawX, drawY, AnimeCostumeAttackVisuals.ProjectileSize(this.model) * this.scale, 1, AnimeCostumeAttackVisuals.TierAlpha(this.tier), true, angle);
		return true;
	}

	/// <summary>
	/// Records sparks at most once per attack, since contactSerial equals serial after the first
	/// success. Other characters use attMobs or else attChars, up to three targets. The own
	/// character, or the fallback, uses a single mobFocus or charFocus. Sparks sit at each target's
	/// vertical middle. With no target the method returns false, leaving the guard unset so a later
	/// call can try again.
	/// </summary>
	public bool NotifyImpact(Char c, long now)
	{
		if (!this.CanReplaceNative(c, now) || this.contactSerial == this.serial)
		{
			return false;
		}
		int count = 0;
		if (!c.me && c.attMobs != null)
		{
			for (int i = 0; i < c.attMobs.Length; i++)
			{
				if (c.attMobs[i] != null && count < this.impacts.Length)
				{
					this.AddImpact(count++, c.attMobs[i].x, c.attMobs[i].y - c.attMobs[i].h / 2, now);
				}
			}
		}
		else if (!c.me && c.attChars != null)
		{
			for (int j = 0; j < c.attChars.Length; j++)
			{
				if (c.attChars[j] != null && count < this.impacts.Length)
				{
					this.AddImpact(count++, c.attChars[j].cx, c.attChars[j].cy - c.attChars[j].ch / 2, now);
				}
			}
		}
		else if (c.mobFocus != null)
		{
			this.AddImpact(count++, c.mobFocus.x, c.mobFocus.y - c.mobFocus.h / 2, now);
		}
		else if (c.charFocus != null)
		{
			this.AddImpact(count++, c.charFocus.cx, c.charFocus.cy - c.charFocus.ch / 2, now);
		}
		if (count == 0)
		{
			return false;
		}
		this.contactSerial = this.serial;
		return true;
	}

	/// <summary>
	/// Copies the attack's look and map into the slot, so the spark keeps them after a new Begin.
	/// Slots not overwritten keep any older sparks until they expire.
	/// </summary>
	private void AddImpact(int slot, int x, int y, long now)
	{
		this.impacts[slot] = new AnimeCostumeAttackVisuals.Impact
		{
			x = x,
			y = y,
			at = now,
			model = this.model,
			dir = this.direction,
			scale = this.scale,
			tier = this.tier,
			map = this.map,
			variant = this.variant,
			active = true
		};
	}

	public void PaintImpacts(mGraphics g, Char c)
	{
		if (!this.customReady || !AnimeCostumeAttackVisuals.CanShow(c))
		{
			return;
		}
		long now = mSystem.currentTimeMillis();
		long sinceStrike = now - this.strikeAt;
		AnimeCostumeAttackVisuals.drawVariant = this.variant;
		// Fades out a plain strike within 70 ms of its last paint, if no impact has been recorded
		// yet: the phase eases toward 3 and alpha smoothsteps to 0.
		if (this.strikeGroup == 0 && this.strikePaintFrame != Time.frameCount && sinceStrike >= 0L && sinceStrike < 70L && this.contactSerial != this.serial && this.IsActiveFor(c, now))
		{
			AnimeCostumeAttackVisuals.DrawSmooth(g, this.model, 0, AnimeCostumeAttackVisuals.SmoothPhase(this.strikePhase, 3f, sinceStrike), this.strikeX, this.strikeY, this.strikeSize, this.strikeFacing, AnimeCostumeAttackVisuals.TierAlpha(this.tier) * (1f - Mathf.SmoothStep(0f, 1f, sinceStrike / 70f)), false, 0f);
		}
		for (int i = 0; i < this.impacts.Length; i++)
		{
			AnimeCostumeAttackVisuals.Impact impact = this.impacts[i];
			if (impact.active)
			{
				// Retires a spark once it is older than 280 ms, the map has changed, or the
				// character's costume no longer matches.
				if (AnimeCostumeAttackVisuals.ImpactFrame(now - impact.at) < 0 || impact.map != TileMap.mapID || AnimeCostumeAttackVisuals.CostumeModel(c) != impact.model)
				{
					this.impacts[i].active = false;
				}
				else
				{
					float alpha = AnimeCostumeAttackVisuals.TierAlpha(impact.tier) * AnimeCostumeAttackVisuals.ImpactAlpha(now - impact.at);
					// Each spark restores its own variant, because it may come from an earlier
					// attack.
					AnimeCostumeAttackVisuals.drawVariant = impact.variant;
					// Phase is age / 70, so 140 ms draws frame 2.
					AnimeCostumeAttackVisuals.DrawSmooth(g, impact.model, 2, (now - impact.at) / 70f, impact.x, impact.y, AnimeCostumeAttackVisuals.ContactSize(impact.model) * impact.scale, impact.dir, alpha, false, 0f);
				}
			}
		}
	}

	/// <summary>
	/// One slot per costume index. Prepare ignores indexes of 64 or more.
	/// </summary>
	private static readonly Image[] atlases = new Image[64];

	private static readonly Image[] atlases2 = new Image[64];

	private static readonly ResourceRequest[] pending = new ResourceRequest[64];

	/// <summary>
	/// Millisecond times before which no new "res:" load may start. A value of 0 allows one at
	/// once.
	/// </summary>
	private static readonly long[] retryAt = new long[64];

	/// <summary>
	/// Shared by all instances and valid only for the draw that immediately follows its assignment.
	/// </summary>
	private static int drawVariant;

	/// <summary>
	/// Holds at most three simultaneous hit sparks, which also caps how many targets NotifyImpact
	/// records.
	/// </summary>
	private readonly AnimeCostumeAttackVisuals.Impact[] impacts = new AnimeCostumeAttackVisuals.Impact[3];

	/// <summary>
	/// -1 marks no active custom attack.
	/// </summary>
	private int model = -1;

	private int variant;

	/// <summary>
	/// Compared with contactSerial so each Begin allows exactly one NotifyImpact.
	/// </summary>
	private int serial;

	private int map;

	private int tier;

	private bool ranged;

	private float scale;

	private long began;

	private bool customReady;

	private int contactSerial = -1;

	private int direction = 1;

	/// <summary>
	/// False forces ProjectilePosition to reset its samples on its next call.
	/// </summary>
	private bool projectileSample;

	private bool projectileVisualChosen;

	private bool projectileUsesCustom;

	private int sampleX;

	private int sampleY;

	private int priorX;

	private int priorY;

	private int strikeGroup = -1;

	private int strikePaintFrame = -1;

	private int strikeFacing;

	private long sampleAt;

	private long priorAt;

	private long strikeAt;

	private float strikePhase;

	private float strikeX;

	private float strikeY;

	private float strikeSize;

	/// <summary>
	/// A snapshot of one spark, kept independent of later changes to the instance.
	/// </summary>
	private struct Impact
	{
		public int x;

		public int y;

		public int model;

		public int dir;

		public int map;

		public int tier;

		public int variant;

		public long at;

		public float scale;

		public bool active;
	}
}
