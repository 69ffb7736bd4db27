/*
 * Draws client-side effects for one hero from short server messages. Receive checks each 16-byte
 * message and writes timers, positions and an effect kind into the owner's loiLongVisuals
 * instance. The paint calls read that state each frame: Paint and PaintReady draw attack sprites
 * from a 4x4 atlas, BodyPose and PaintBody swap and crossfade body poses, and PaintDragon animates
 * a dragon from an 8x4 atlas. NotifyNativeStrike lets the game's own strike events extend and pace
 * the effect. Both atlases load asynchronously from Resources into shared static fields, and each
 * load waits 5000 ms before retrying after a failure.
 */
using System;
using UnityEngine;
using OPS.Obfuscator.Attribute;

[NotObfuscatedCause("Class: Because of some type skipping settings.")]
[NotObfuscatedCause("Namespace: Because of some type skipping settings.")]
[NotObfuscatedCause("Namespace: Obfuscator Free is used.")]
public sealed class LoiLongVisuals {
    [NotObfuscatedCause("Because of some type skipping settings.")]
    public const int Head = 2050;
    [NotObfuscatedCause("Because of some type skipping settings.")]
    public const int DragonOn = 5;
    [NotObfuscatedCause("Because of some type skipping settings.")]
    public const int GiangThe = 6;
    [NotObfuscatedCause("Because of some type skipping settings.")]
    public const int DragonOff = 7;
    /// <summary>
    /// Hit timing for GiangThe: the first hit lands 250 ms after the start, and each later hit
    /// follows 220 ms after the one before, so the fifth and final hit lands at 250 + 220 * 4 =
    /// 1130 ms.
    /// </summary>
    [NotObfuscatedCause("Because of some type skipping settings.")]
    public const long GiangTheFirst = 250;
    [NotObfuscatedCause("Because of some type skipping settings.")]
    public const long GiangTheStep = 220;
    [NotObfuscatedCause("Because of some type skipping settings.")]
    public const int GiangTheHits = 5;
    [NotObfuscatedCause("Because of some type skipping settings.")]
    private static readonly int[] nativeBodyPose = BuildPoseLookup();
    [NotObfuscatedCause("Because of some type skipping settings.")]
    private static int[] BuildPoseLookup() {
        int[] poses = new int[17];
        for (int pose = 0; pose < poses.Length; pose++)
            for (int avatar = 0; avatar < Char.CharInfo.Length; avatar++)
                if (Char.CharInfo[avatar][2][0] == pose) { poses[pose] = avatar; break; }
        return poses;
    }
    [NotObfuscatedCause("Because of some type skipping settings.")]
    private static Image atlas;
    [NotObfuscatedCause("Because of some type skipping settings.")]
    private static ResourceRequest pending;
    [NotObfuscatedCause("Because of some type skipping settings.")]
    private static long retry;
    [NotObfuscatedCause("Because of some type skipping settings.")]
    public static bool IsOwner(Char c) {
        return c != null && c.head == Head && c.body == 2051 && c.leg == 2052;
    }
    [NotObfuscatedCause("Because of some type skipping settings.")]
    public static string SkillName(Char c, int slot, string fallback) {
        return LoiLongSkills.Name(c, slot, fallback);
    }

    [NotObfuscatedCause("Because of some type skipping settings.")]
    public static int SkillIcon(Char c, int slot, int fallback) {
        return LoiLongSkills.Icon(c, slot, fallback);
    }

    [NotObfuscatedCause("Because of some type skipping settings.")]
    public static string SkillSummary(Char c, int slot, string fallback) {
        return LoiLongSkills.Summary(c, slot, fallback);
    }
    [NotObfuscatedCause("Because of some type skipping settings.")]
    private static bool Ready() {
        if (mSystem.currentTimeMillis() < retry) return false;
        try {
            return LoadReady();
        } catch (Exception) {
            pending = null;
            retry = mSystem.currentTimeMillis() + 5000;
            return false;
        }
    }

    [NotObfuscatedCause("Because of some type skipping settings.")]
    public static void Prepare() {
        if (!GameCanvas.lowGraphic && !ModFunc.GiamDungLuong) Ready();
    }
    [NotObfuscatedCause("Because of some type skipping settings.")]
    private static bool LoadReady() {
        if (atlas != null && atlas.texture != null) return true;
        if (pending != null) {
            if (!pending.isDone) return false;
            Texture2D loaded = pending.asset as Texture2D; pending = null;
            if (loaded != null) {
                loaded.filterMode = FilterMode.Bilinear;
                loaded.wrapMode = TextureWrapMode.Clamp;
                // Keeps Resources.UnloadUnusedAssets from freeing a texture that only this static
                // field refers to.
                loaded.hideFlags |= HideFlags.DontUnloadUnusedAsset;
                atlas = Image.FromResource(loaded);
                return true;
            }
            retry = mSystem.currentTimeMillis() + 5000;
        }
        // After a failure the retry time has just been pushed forward, so no new request starts in
        // the same call.
        if (mSystem.currentTimeMillis() >= retry) pending = Resources.LoadAsync<Texture2D>("LoiLong/attacks");
        return false;
    }
    [NotObfuscatedCause("Because of some type skipping settings.")]
    private int kind = -1, bodyIcon = -1, previousBodyIcon = -1;
    [NotObfuscatedCause("Because of some type skipping settings.")]
    private long began, ends, awake, awakeBegan, bodyChanged, lastStrike;
    [NotObfuscatedCause("Because of some type skipping settings.")]
    private int map, zone, x, y, tx, ty, dir, strikeCount;
    [NotObfuscatedCause("Because of some type skipping settings.")]
    public static void Receive(Message msg) {
        if (msg.reader().available() != 16) return;
        byte lang = msg.reader().readUnsignedByte();
        int charId = msg.reader().readInt(), kind = msg.reader().readUnsignedByte();
        int x = msg.reader().readShort(), y = msg.reader().readShort();
        int tx = msg.reader().readShort(), ty = msg.reader().readShort();
        int duration = msg.reader().readUnsignedShort();
        // The first byte must be 1 and kind must be 0..7. Kinds 4 and 7 need a duration of 0, kind
        // 5 needs at least 1, and every other kind needs 1..8000 ms.
        if (lang != 1 || kind > 7 || ((kind == 4 || kind == DragonOff) ? duration != 0 : kind == DragonOn ? duration < 1 : duration < 1 || duration > 8000))
            return;
        Char owner = GameScr.findCharInMap(charId);
        if (!IsOwner(owner)) return;
        var d = owner.loiLongVisuals; long now = mSystem.currentTimeMillis();
        // Clears the attack, the awake window and the crossfade history, and leaves the dragon as
        // it is.
        if (kind == 4) {
            d.kind = -1; d.awake = 0; d.ends = 0;
            d.bodyIcon = d.previousBodyIcon = -1;
            return;
        }
        if (kind == DragonOff) { d.EndDragon(now); return; }
        // Duration counts in 100 ms units here, so 30 gives 3000 ms. A message that arrives while
        // the dragon is live on the same map and zone only extends it and does not replay the
        // roar.
        if (kind == DragonOn) {
            bool new_roar = d.map != TileMap.mapID || d.zone != TileMap.zoneID || now >= d.dragonUntil;
            d.map = TileMap.mapID; d.zone = TileMap.zoneID;
            if (new_roar) {
                d.dragonBegan = now; d.dragonX = owner.cx; d.dragonY = owner.cy;
                d.dragonFace = owner.cdir == 1 ? 1 : -1; d.dragonTilt = 0;
                d.dragonLastPaint = now; d.dragonFadeUntil = 0;
            }
            d.dragonUntil = now + duration * 100L;
            PrepareDragon(); return;
        }
        d.map = TileMap.mapID; d.zone = TileMap.zoneID;
        // Any attack message while the dragon is live restarts the dragon's attack frames.
        if (d.IsDragonAt(now)) d.dragonAttackAt = now;
        // Kind 3 only opens the awake window and leaves any running attack untouched.
        if (kind == 3) { d.awake = now + duration; d.awakeBegan = now; return; }
        d.kind = kind; d.began = now; d.ends = now + duration;
        d.x = x; d.y = y; d.tx = tx; d.ty = ty;
        // A target directly above or below the start (tx equal to x) faces right.
        d.dir = tx >= x ? 1 : -1;
        // Resetting these lets NotifyNativeStrike count strikes from zero for the new attack, and
        // lets PaintGiangThe shake the screen again for each hit.
        d.strikeCount = 0; d.lastStrike = 0; d.shakenHits = 0;
    }
    [NotObfuscatedCause("Because of some type skipping settings.")]
    public void NotifyNativeStrike(Char c, long now) {
        if (!IsOwner(c) || map != TileMap.mapID || zone != TileMap.zoneID || kind < 0 ||
            now < began || now - began > 1800 || (lastStrike > 0 && now - lastStrike < 100) ||
            strikeCount >= (kind == 1 ? 1 : kind == GiangThe ? GiangTheHits : 3)) return;
        lastStrike = now; strikeCount++;
        ends = Math.Max(ends, now + 350);
        if (IsDragonAt(now) && now - dragonAttackAt > 373) dragonAttackAt = now;
    }
    [NotObfuscatedCause("Because of some type skipping settings.")]
    private bool ActorVisible(Char c, bool allowMenu = false) {
        if (!IsOwner(c) || map != TileMap.mapID || zone != TileMap.zoneID) {
            kind = -1; awake = 0; bodyIcon = previousBodyIcon = -1;
            dragonUntil = 0; dragonFadeUntil = 0;
            return false;
        }
        return !c.isDie && c.statusMe != 14 && (allowMenu || GameCanvas.panel == null || !GameCanvas.panel.isShow)
            && c.CanPaintCharacterDecoration();
    }
    [NotObfuscatedCause("Because of some type skipping settings.")]
    private bool Visible(Char c) {
        return !GameCanvas.lowGraphic && !ModFunc.GiamDungLuong && ActorVisible(c);
    }
    [NotObfuscatedCause("Because of some type skipping settings.")]
    public static int BodySlot(int skill, long age) {
        if (age < 0) return -1;
        // Skill 0 repeats the GiangTheStep cycle for 660 ms, which is three cycles.
        if (skill == 0) { if (age >= 660) return -1; long p = age % GiangTheStep; return p < 80 ? 11 : p < 140 ? 14 : 10; }
        if (skill == 1) return age < 120 ? 13 : age < 450 ? 12 : age < 650 ? 14 : -1;
        if (skill == 2) return age < 500 ? 13 : age < 800 ? 14 : age < 1100 ? 0 : -1;
        if (skill == 3) return age < 350 ? 13 : -1;
        if (skill == GiangThe) {
            if (age < GiangTheFirst) return 13;
            if (age < GiangTheFirst + GiangTheStep * (GiangTheHits - 1)) return (age - GiangTheFirst) % GiangTheStep < 90 ? 11 : 14;
            // After the final hit at 1130 ms, pose 14 is held until 1500 ms.
            return age < GiangTheFirst + GiangTheStep * (GiangTheHits - 1) + 370 ? 14 : -1;
        }
        return -1;
    }
    [NotObfuscatedCause("Because of some type skipping settings.")]
    private int MotionSlot(Char c, long now) {
        if (!ActorVisible(c, true)) return -1;
        int awake_slot = now < awake ? BodySlot(3, now - awakeBegan) : -1;
        if (awake_slot >= 0) return awake_slot;
        if (now < ends && lastStrike > 0) {
            long elapsed = now - lastStrike;
            if (kind == 0) return elapsed < 80 ? 11 : elapsed >= 140 && strikeCount < 3 ? 10 : 14;
            if (kind == 1) return elapsed < 180 ? 14 : -1;
            // Kind 2 holds slot 13 until 80 ms after the third strike.
            if (kind == 2) return strikeCount >= 3 && elapsed >= 80 ? 14 : 13;
            if (kind == GiangThe) return BodySlot(kind, now - began);
        }
        return now < ends ? BodySlot(kind, now - began) : -1;
    }
    [NotObfuscatedCause("Because of some type skipping settings.")]
    public int BodyPose(Char c, int fallback) {
        int slot = MotionSlot(c, mSystem.currentTimeMillis());
        return slot < 0 ? fallback : nativeBodyPose[slot];
    }
    [NotObfuscatedCause("Because of some type skipping settings.")]
    public bool PaintBody(mGraphics g, Char c, int icon, int x, int y, int transform, int anchor) {
        if (MotionSlot(c, mSystem.currentTimeMillis()) < 0 || icon < 22002 || icon > 22018 || !SmallImage.IsImageReady(icon)) return false;
        long now = mSystem.currentTimeMillis();
        if (bodyIcon != icon) { previousBodyIcon = bodyIcon; bodyIcon = icon; bodyChanged = now; }
        Image img = SmallImage.imgNew[icon].img; int w = img.getWidth(), h = img.getHeight();
        if ((anchor & mGraphics.RIGHT) != 0) x -= w; else if ((anchor & mGraphics.HCENTER) != 0) x -= w / 2;
        if ((anchor & mGraphics.BOTTOM) != 0) y -= h; else if ((anchor & mGraphics.VCENTER) != 0) y -= h / 2;
        Rect dest = new Rect(x, y, w, h), uv = transform == 2 ? new Rect(1, 0, -1, 1) : new Rect(0, 0, 1, 1);
        // Crossfades from the previous icon over 45 ms. Example: 20 ms after a change, alpha is
        // 0.44 and the old icon is drawn at 0.56.
        float alpha = Mathf.Clamp01((now - bodyChanged) / 45f);
        if (GameCanvas.lowGraphic || ModFunc.GiamDungLuong) alpha = 1;
        if (alpha < 1 && previousBodyIcon >= 0 && SmallImage.IsImageReady(previousBodyIcon)) {
            g.drawImageAlpha(SmallImage.imgNew[previousBodyIcon].img, dest, uv, 1 - alpha);
            g.drawImageAlpha(img, dest, uv, alpha);
        } else g.drawImageAlpha(img, dest, uv, 1f);
        return true;
    }
    [NotObfuscatedCause("Because of some type skipping settings.")]
    public bool ReplacesNative(Char c) { return Visible(c) && kind >= 0 && Ready(); }
    [NotObfuscatedCause("Because of some type skipping settings.")]
    private static Rect UV(int group, int frame, int dir) {
        return dir > 0 ? new Rect(frame * .25f, (3 - group) * .25f, .25f, .25f)
            : new Rect((frame + 1) * .25f, (3 - group) * .25f, -.25f, .25f);
    }

    [NotObfuscatedCause("Because of some type skipping settings.")]
    private static void Draw(mGraphics g, int group, float phase, float cx, float cy, float size, int direction, float alpha) {
        phase = Mathf.Repeat(phase, 4);
        int a = (int)phase;
        g.drawImageBlendRotated(atlas,
            new Rect(cx - size / 2, cy - size / 2, size, size), UV(group, a, direction),
            UV(group, (a + 1) % 4, direction), phase - a, alpha, 0);
    }
    [NotObfuscatedCause("Because of some type skipping settings.")]
    private static void DrawR(mGraphics g, int group, float phase, float cx, float cy, float size, int direction, float alpha, float degrees) {
        phase = Mathf.Repeat(phase, 4); int a = (int)phase;
        g.drawImageBlendRotated(atlas,
            new Rect(cx - size / 2, cy - size / 2, size, size), UV(group, a, direction),
            UV(group, (a + 1) % 4, direction), phase - a, alpha, degrees);
    }

    [NotObfuscatedCause("Because of some type skipping settings.")]
    private static void Shake(Char c, int power) {
        if (c != null && c == Char.myPetz() && GameScr.shock_scr < power) GameScr.shock_scr = power;
    }
    [NotObfuscatedCause("Because of some type skipping settings.")]
    private int shakenHits;
    [NotObfuscatedCause("Because of some type skipping settings.")]
    private void PaintGiangThe(mGraphics g, Char c, bool behind, long age, float alpha) {
        const int finalHit = GiangTheHits - 1; long finalAt = GiangTheFirst + GiangTheStep * finalHit;
        if (behind) {
            float grow = age < GiangTheFirst ? age / (float)GiangTheFirst : age >= finalAt ? 1 : .6f;
            Draw(g, 3, age / 80f, c.cx, c.cy - 32, 96 + 50 * grow, dir, (.55f + .4f * grow) * alpha);
            if (age >= finalAt) {
                long e = age - finalAt;
                Draw(g, 2, Mathf.Min(3, e / 100f), tx, ty - 28, 200 * Mathf.Clamp01(.5f + e / 200f), 1, alpha);
            }
            return;
        }
        for (int hit = 0; hit < GiangTheHits; hit++) {
            long at = GiangTheFirst + GiangTheStep * hit, t = age - at + 120;
            if (t < 0 || t > 380) continue;
            bool final = hit == finalHit; float side = hit % 2 == 0 ? -46 : 10;
            float p = Mathf.SmoothStep(0, 1, Mathf.Clamp01(t / 120f));
            // During its first 120 ms, each hit flies from the owner to the target along a
            // smoothstep path. Hits alternate a -46/10 vertical offset and a tilt.
            if (t < 120)
                DrawR(g, 1, t / 60f, Mathf.Lerp(c.cx, tx, p), Mathf.Lerp(c.cy + side, ty - 22, p),
                    final ? 140 : 84, dir, 1, (hit % 2 == 0 ? 12 : -10) * dir);
            else {
                long e = t - 120; float hold = final ? 260 : 180;
                // The impact fades over 180 ms, or 260 ms for the final hit.
                if (e < hold) {
                    Draw(g, 0, 3, tx, ty - 24, final ? 180 : 82, hit % 2 == 0 ? dir : -dir, 1 - e / hold);
                    if (final && e < 200) Draw(g, 0, 2, tx, ty - 30, 130, -dir, .8f * (1 - e / 200f));
                }
                // Paint runs every frame, so this check lets each hit shake only once: 16 for the
                // final hit, 4 for the others.
                if (shakenHits <= hit) {
                    shakenHits = hit + 1;
                    Shake(c, final ? 16 : 4);
                }
            }
        }
    }

    [NotObfuscatedCause("Because of some type skipping settings.")]
    public void Paint(mGraphics g, Char c, bool behind) {
        if (!Visible(c)) return;
        long now = mSystem.currentTimeMillis();
        // The roar covers the first 640 ms of the dragon, or any fade still in progress.
        bool roar = now < dragonUntil && now - dragonBegan < DragonRoarMs || now < dragonFadeUntil;
        if ((kind < 0 || now >= ends) && now >= awake && !roar) return;
        if (!Ready()) return;
        try {
            PaintReady(g, c, behind, now);
        } catch (Exception) { retry = now + 5000; }
    }
    [NotObfuscatedCause("Because of some type skipping settings.")]
    private void PaintReady(mGraphics g, Char c, bool behind, long now) {
        // The awake aura fades out over its last 400 ms, starting from 0.75.
        if (behind && now < awake)
            Draw(g, 3, now % 800 / 200f, c.cx, c.cy - 30, 88, c.cdir == 1 ? 1 : -1,
                Mathf.Min(1, (awake - now) / 400f) * .75f);
        if (behind && now < dragonUntil && now - dragonBegan < DragonRoarMs) {
            // p runs from 0 to 1 across the 640 ms roar. The aura grows while its opacity falls as
            // 1 - p*p.
            float p = (now - dragonBegan) / (float)DragonRoarMs;
            Draw(g, 3, (now - dragonBegan) / 80f, c.cx, c.cy - 40, 90 + 120 * p, c.cdir == 1 ? 1 : -1, 1 - p * p);
            Draw(g, 2, Mathf.Min(3, (now - dragonBegan) / 120f), c.cx, c.cy - 26, 140 + 60 * p, 1, (1 - p) * .9f);
        }
        if (behind && now < dragonFadeUntil) {
            // The fade aura shrinks from DragonSize as p goes from 0 to 1 over 380 ms.
            float p = 1 - (dragonFadeUntil - now) / (float)DragonFadeMs;
            Draw(g, 3, p * 4, c.cx, c.cy - 34, DragonSize - 60 * p, c.cdir == 1 ? 1 : -1, (1 - p) * .8f);
        }
        if (kind < 0 || now < began || now >= ends) return;
        // Fades out over the last 130 ms. Example: with 65 ms left, alpha is 0.5.
        long age = now - began; float alpha = Mathf.Min(1, (ends - now) / 130f);
        if (kind == GiangThe) { PaintGiangThe(g, c, behind, age, alpha); return; }
        if (kind == 2 && behind) {
            // The shock frame moves forward with each confirmed strike. Example: 110 ms after the
            // second strike, it is 1 + 0.5 = 1.5.
            float shock = lastStrike > 0 ? strikeCount - 1 + (now - lastStrike) / 220f : age / 220f;
            Draw(g, 2, Mathf.Min(3, shock), tx, ty - 20, 115, 1, alpha); return;
        }
        if (behind) return;
        if (kind == 0) {
            // With no confirmed strikes, punches cycle every 220 ms. The first two punches show
            // frames up to 1.5, and the third plays frames 2 to 3.
            long punch_age = lastStrike > 0 ? now - lastStrike : age % GiangTheStep;
            int phase = lastStrike > 0 ? strikeCount - 1 : (int)(age / GiangTheStep);
            float visible = phase < 2 ? Mathf.Min(1.5f, punch_age / 100f) : 2 + Mathf.Min(1, punch_age / 120f);
            Draw(g, 0, visible, c.cx + dir * 25, c.cy - 27, 68, dir, alpha);
        }
        // After 120 ms a projectile flies from x,y to tx,ty over 330 ms. Once a strike is
        // confirmed, only a 180 ms impact at the target is drawn, and after that nothing.
        if (kind == 1 && age >= 120) {
            if (lastStrike > 0) { long hit = now - lastStrike; if (hit < 180) Draw(g, 0, 3, tx, ty - 20, 68, dir, 1 - hit / 180f); return; }
            float p = Mathf.SmoothStep(0, 1, Mathf.Clamp01((age - 120) / 330f));
            Draw(g, 1, age / 110f, Mathf.Lerp(x, tx, p), Mathf.Lerp(y - 28, ty - 20, p), 90, dir, alpha);
        }
    }

    [NotObfuscatedCause("Because of some type skipping settings.")]
    public const float DragonSize = 150;
    [NotObfuscatedCause("Because of some type skipping settings.")]
    public const int DragonCols = 8, DragonRows = 4;
    [NotObfuscatedCause("Because of some type skipping settings.")]
    public const long DragonRoarMs = 640, DragonFadeMs = 380, DragonAttackMs = 560;

    [NotObfuscatedCause("Because of some type skipping settings.")]
    private long dragonUntil, dragonBegan, dragonFadeUntil, dragonAttackAt, dragonLastPaint;
[NotObfuscatedCause("Because of some type skipping settings.")]
    private float dragonFace = 1, dragonX, dragonY, dragonTilt;
    [NotObfuscatedCause("Because of some type skipping settings.")]
    private static Image dragonAtlas;
    [NotObfuscatedCause("Because of some type skipping settings.")]
    private static ResourceRequest dragonPending;
    [NotObfuscatedCause("Because of some type skipping settings.")]
    private static long dragonRetry;
    [NotObfuscatedCause("Because of some type skipping settings.")]
    public static void PrepareDragon() {
        if (mSystem.currentTimeMillis() < dragonRetry) return;
        try {
            if (dragonAtlas != null && dragonAtlas.texture != null) return;
            if (dragonPending != null) {
                if (!dragonPending.isDone) return;
                Texture2D loaded = dragonPending.asset as Texture2D; dragonPending = null;
                if (loaded == null) { dragonRetry = mSystem.currentTimeMillis() + 5000; return; }
                loaded.filterMode = FilterMode.Bilinear; loaded.wrapMode = TextureWrapMode.Clamp;
                loaded.hideFlags |= HideFlags.DontUnloadUnusedAsset;
                dragonAtlas = Image.FromResource(loaded); return;
            }
            dragonPending = Resources.LoadAsync<Texture2D>("LoiLong/dragon");
        } catch (Exception) { dragonPending = null; dragonRetry = mSystem.currentTimeMillis() + 5000; }
    }
    [NotObfuscatedCause("Because of some type skipping settings.")]
    private static Rect DragonUV(int cell, bool flip) {
        int col = cell % DragonCols, row = cell / DragonCols; float w = 1f / DragonCols, h = 1f / DragonRows;
        float x = col * w, y = (DragonRows - 1 - row) * h;
        return flip ? new Rect(x + w, y, -w, h) : new Rect(x, y, w, h);
    }

    [NotObfuscatedCause("Because of some type skipping settings.")]
    public bool IsDragonAt(long now) { return now < dragonUntil; }
    [NotObfuscatedCause("Because of some type skipping settings.")]
    public void EndDragon(long now) {
        if (now < dragonUntil) dragonFadeUntil = now + DragonFadeMs;
        dragonUntil = 0;
    }
    [NotObfuscatedCause("Because of some type skipping settings.")]
    public bool PaintDragon(mGraphics g, Char c, int cx, int cy, int cdir) {
        long now = mSystem.currentTimeMillis();
        bool active = now < dragonUntil, fading = !active && now < dragonFadeUntil;
        if (!active && !fading) return false;
        if (!IsOwner(c) || map != TileMap.mapID || zone != TileMap.zoneID || c.isDie || c.statusMe == 14) {
            dragonUntil = dragonFadeUntil = 0; return false;
        }
        PrepareDragon();
        if (dragonAtlas == null || dragonAtlas.texture == null) return false;
        try {
            // dt is capped at 0.1 s so a long gap does not make the dragon jump. follow is 1 -
            // e^(-9dt), which is about 0.13 at 16 ms.
            float dt = Mathf.Clamp((now - dragonLastPaint) / 1000f, 0, .1f);
            dragonLastPaint = now; float follow = 1 - Mathf.Exp(-dt * 9);
            float oldX = dragonX, oldY = dragonY;
            // Beyond 260 px the dragon snaps to the owner instead of trailing.
            if (Mathf.Abs(cx - dragonX) > 260 || Mathf.Abs(cy - dragonY) > 260) { dragonX = cx; dragonY = cy; }
            else { dragonX += (cx - dragonX) * follow; dragonY += (cy - dragonY) * follow; }
            float motionX = dt > 0 ? (dragonX - oldX) / dt : 0, motionY = dt > 0 ? (dragonY - oldY) / dt : 0;
            float face = cdir == 1 ? 1 : -1;
            // Turns at 7 units per second, so a full turn from 1 to -1 takes about 0.29 s. The
            // width narrows to no less than 0.12 mid-turn, and the sprite flips when the value
            // crosses 0.
            dragonFace = Mathf.MoveTowards(dragonFace, face, dt * 7);
            // The tilt follows vertical speed: 100 px/s gives 6 degrees, capped at ±14.
            float baseTilt = Mathf.Clamp(motionY * .06f, -14, 14);
            dragonTilt = Mathf.Lerp(dragonTilt, baseTilt, 1 - Mathf.Exp(-dt * 6));
            float horizontal = Mathf.Max(.12f, Mathf.Abs(dragonFace)); bool flip = dragonFace < 0;
            long age = now - dragonBegan; float hover = Mathf.Sin(now / 320f) * 3.5f + (Mathf.Abs(motionX) > 30 ? Mathf.Sin(now / 140f) * 1.5f : 0);
            float alpha = 1, fade = 1, blend = 0; int current; int next;
            if (fading) {
                // While fading, the dragon grows to 1.25 times its size as its opacity falls to 0,
                // and it loops the idle frames with no blend.
                float done = 1 - (dragonFadeUntil - now) / (float)DragonFadeMs; fade = 1 - done; alpha = 1 + .25f * done;
                current = (int)(now / 75 % 16); next = (current + 1) % 16;
            } else if (age < DragonRoarMs) {
                // Size rises from 0.35 to full by p = 0.625 (400 ms). Opacity is full by p = 1/3
                // (about 213 ms). Roar frames 24..31 step every 80 ms.
                float p = age / (float)DragonRoarMs;
                alpha = .35f + .65f * Mathf.SmoothStep(0, 1, Mathf.Min(1, p * 1.6f)); fade = Mathf.Min(1, p * 3);
                int frame = (int)(age / 80) % 8; current = 24 + frame; next = 24 + (frame + 1) % 8;
            } else if (now - dragonAttackAt < DragonAttackMs) {
                // Example: attackAge 300 gives seg = 2400/560 = 4, which shows cell 20, with local
                // 0.29, so blend is 0. Each frame blends only in the last 35% of its segment, and
                // the final frame 23 is held.
                long attackAge = now - dragonAttackAt; int seg = (int)(attackAge * 8 / DragonAttackMs);
                current = 16 + Mathf.Min(7, seg); next = 16 + Mathf.Min(7, seg + 1);
                float local = attackAge * 8f / DragonAttackMs - seg;
                blend = Mathf.SmoothStep(0, 1, Mathf.Clamp01((local - .65f) / .35f));
            } else {
                // The idle loop runs cells 0..15 at 75 ms each and blends in the last 35% of each
                // frame.
                float idle = now / 75f; int whole = (int)idle;
                current = whole % 16; next = (whole + 1) % 16;
                blend = Mathf.SmoothStep(0, 1, Mathf.Clamp01((idle - whole - .65f) / .35f));
            }
            float drawSize = DragonSize * alpha, width = drawSize * horizontal, height = drawSize;
            // Sits 6 px behind the facing direction, scaled by the width factor, and 42 px up,
            // plus the hover bob.
            float drawX = dragonX - (flip ? -1 : 1) * 6 * horizontal, drawY = dragonY - 42 + hover;
            Rect target = new Rect(drawX - width / 2, drawY - height / 2, width, height);
            float rotation = (flip ? -1 : 1) * dragonTilt;
            g.drawImageBlendRotated(dragonAtlas, target, DragonUV(current, flip), DragonUV(next, flip),
                blend, fade, rotation);
        } catch (Exception) {
            // Dropping the atlas makes PrepareDragon load it again once the 5000 ms back-off
            // passes.
            dragonRetry = now + 5000; dragonAtlas = null;
            return false;
        }
        return active;
    }
}
