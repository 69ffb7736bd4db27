/*
 * Picks attack body poses, detects combo skills and draws auras for characters in a combat-pose
 * costume. BodyPose works out the attack phase from the current skill paint frames, turns it into
 * a body slot, and returns the first CharInfo entry with that slot. Any unmet condition gives back
 * the caller's fallback.
 */
using UnityEngine;

namespace Assets.src.g;

public static class AkazaCombatVisuals
{
	public static bool IsOwner(Char c)
	{
		return c != null && AnimeCostumeCatalog.CombatPose(AnimeCostumeAttackVisuals.CostumeModel(c));
	}

	public static int BodySlot(bool ranged, float phase)
	{
		phase = Mathf.Clamp01(phase);
		// Ranged uses 12, then 13 from 0.3, then 14 from 0.78. Melee uses 14, then 10 from 0.2, 11
		// from 0.52, and 14 again from 0.8.
		return ranged
			? phase < 0.3f ? 12 : phase < 0.78f ? 13 : 14
			: phase < 0.2f ? 14 : phase < 0.52f ? 10 : phase < 0.8f ? 11 : 14;
	}

	public static int BodyPose(Char c, int fallback)
	{
		if (!IsOwner(c) || c.isDie || c.statusMe == 14 || c.isPaintNewSkill || !AnimeCostumeAttackVisuals.IsOffensive(c))
		{
			return fallback;
		}
		SkillInfoPaint[] skillPaint = c.skillInfoPaint();
		if (skillPaint == null || skillPaint.Length == 0 || c.indexSkill >= skillPaint.Length) return fallback;
		bool ranged = false;
		// One frame with an arrow marks the whole skill as ranged.
		for (int i = 0; i < skillPaint.Length; i++)
			if (skillPaint[i] != null && skillPaint[i].arrowId > 0) { ranged = true; break; }
		int phases = 1, current = 0;
		// Each status change between neighbouring frames starts a phase. For example, statuses
		// A,A,B,C with indexSkill 2 give phases 3 and current 1.
		for (int i = 1; i < skillPaint.Length; i++) if (skillPaint[i] != null && skillPaint[i - 1] != null && skillPaint[i].status != skillPaint[i - 1].status) { phases++; if (i <= c.indexSkill) current++; }
		// Below three phases, the frame's time share is used instead: frame 1 of 4 gives 0.375.
		int slot = phases < 3
			? BodySlot(ranged, (c.indexSkill + 0.5f) / skillPaint.Length)
			: ranged ? current == 0 ? 12 : current == phases - 1 ? 14 : 13 : current == 0 ? 14 : current == phases - 1 && phases >= 4 ? 14 : current % 2 == 1 ? 10 : 11;
		for (int i = 0; i < Char.CharInfo.Length; i++)
			if (Char.CharInfo[i][2][0] == slot) return i;
		return fallback;
	}

	public static bool IsCombo(Char c)
	{
		SkillPaint p = c == null ? null : c.skillPaintRandomPaint;
		return p != null && ((p.id >= 63 && p.id <= 69) || (p.id >= 107 && p.id <= 113) || (p.id >= 215 && p.id <= 221));
	}

	public static void PaintAura(mGraphics g, FrameImage strip, Char c, int layer)
	{
		if (strip == null || strip.nFrame < 1 || strip.imgFrame == null) return;
		int frame = (GameCanvas.gameTick / 4) % strip.nFrame;
		int y = c.cy + AnimeCostumeCatalog.AuraFootOffset(c.idAuraEff) + (layer == 1 ? 2 : 0);
		strip.drawFrame(frame, c.cx, y, c.cdir == 1 ? 0 : 2, mGraphics.BOTTOM | mGraphics.HCENTER, g);
		// The translucent ghost copy runs three frames ahead and wraps around the strip.
		int ghost = (frame + 3) % strip.nFrame;
		float fw = strip.frameWidth, fh = strip.frameHeight;
		// Picks one frame in normalised coordinates counted from the bottom; a negative width
		// mirrors it when the character faces left.
		Rect src = new Rect(c.cdir == 1 ? 0f : 1f, 1f - (ghost + 1f) / strip.nFrame, c.cdir == 1 ? 1f : -1f, 1f / strip.nFrame);
		g.drawImageAlpha(strip.imgFrame, new Rect(c.cx - fw / 2f, y - fh, fw, fh), src, layer == 0 ? 0.48f : 0.32f);
	}
}
