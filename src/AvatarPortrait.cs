/*
 * Maps costume head ids to portrait icons, gets those icons loaded and draws them at a fixed size.
 * EnsurePrivate keeps its own copy of each loaded icon per server and hands it back to SmallImage
 * when SmallImage no longer has it ready. The paint methods call it before drawing, change the
 * shared mGraphics.drawScale and always restore it in a finally block. For head 2017, a 40 by 40
 * face region is cut from icon 32101 when that image is large enough.
 */
using System.Collections.Generic;
using OPS.Obfuscator.Attribute;
using UnityEngine;
using Assets.src.g;

[NotObfuscatedCause("Namespace: Because of some type skipping settings.")]
[NotObfuscatedCause("Class: Because of some type skipping settings.")]
[NotObfuscatedCause("Namespace: Obfuscator Free is used.")]
public static class AvatarPortrait {
	[NotObfuscatedCause("Because of some type skipping settings.")]
	private static readonly Dictionary<int, Image> readyPortraits = new Dictionary<int, Image>();
	[NotObfuscatedCause("Because of some type skipping settings.")]
	private static string host;
	[NotObfuscatedCause("Because of some type skipping settings.")]
	private static int port;

	[NotObfuscatedCause("Because of some type skipping settings.")]
	private static void EnsurePrivate(int icon) {
		// On the first call host is null, so the empty cache is cleared and the current server
		// recorded.
		if (host != GameMidlet.IP || port != GameMidlet.PORT) {
			readyPortraits.Clear();
			host = GameMidlet.IP;
			port = GameMidlet.PORT;
		}
		if (SmallImage.IsImageReady(icon)) {
			if (SmallImage.imgNew != null && icon < SmallImage.imgNew.Length && SmallImage.imgNew[icon] != null) {
				readyPortraits[icon] = SmallImage.imgNew[icon].img;
			}
			return;
		}
		// The cached image is handed back only if it still has a texture; otherwise a fresh load
		// is requested.
		if (readyPortraits.TryGetValue(icon, out Image img) && img != null && img.texture != null) {
			SmallImage.ReceiveImage(icon, img);
			return;
		}
		SmallImage.EnsureImage(icon);
	}

	[NotObfuscatedCause("Because of some type skipping settings.")]
	public static int KnownIcon(int head) {
		if (head == 2053) {
			return 22021;
		}
		if (head == 2017) {
			return 32117;
		}
		return AnimeCostumeCatalog.PortraitIcon(head);
	}

	[NotObfuscatedCause("Because of some type skipping settings.")]
	public static bool IsPrivateIcon(int icon) {
		return EventCostumeVisuals.IsIcon(icon) || AnimeCostumeCatalog.IsAnimeIcon(icon) || AnimeBackCatalog.IsIcon(icon)
			|| (icon >= 32100 && icon <= 32117);
	}

	[NotObfuscatedCause("Because of some type skipping settings.")]
	public static void Paint(mGraphics g, Char character, int x, int y, int transform, int anchor) {
		if (character == null) {
			return;
		}
		Warm(character);
		// The cut face is used only for a bottom-centre anchor; if icon 32101 is not ready the
		// normal avatar is drawn.
		if (anchor == (mGraphics.HCENTER | mGraphics.BOTTOM) && character.head == 2017
			&& TryPaintJanFace(g, x, y, transform, anchor, 42f)) {
			return;
		}
		SmallImage.drawSmallImage(g, character.avatarz(), x, y, transform, anchor);
	}

	[NotObfuscatedCause("Because of some type skipping settings.")]
	public static void Warm(Char character) {
		if (character == null) {
			return;
		}
		int icon = KnownIcon(character.head);
		if (icon >= 0) {
			EnsurePrivate(icon);
		}
		// The face for this head is cut from 32101, so that icon is loaded too.
		if (character.head == 2017) {
			EnsurePrivate(32101);
		}
	}

	[NotObfuscatedCause("Because of some type skipping settings.")]
	public static bool TryPaintHead(mGraphics g, Char character, int x, int y, int transform, int anchor) {
		return character != null && TryPaintHeadId(g, character.head, x, y, transform, anchor);
	}

	[NotObfuscatedCause("Because of some type skipping settings.")]
	public static bool TryPaintHeadId(mGraphics g, int head, int x, int y, int transform, int anchor) {
		return KnownIcon(head) >= 0 && TryPaintListPortrait(g, head, -1, x, y, transform, anchor);
	}

	[NotObfuscatedCause("Because of some type skipping settings.")]
	public static bool TryPaintListPortrait(mGraphics g, int head, int suppliedIcon, int x, int y, int transform, int anchor) {
		int customIcon = KnownIcon(head);
		// A custom icon always wins over the supplied one.
		int icon = customIcon >= 0 ? customIcon : suppliedIcon;
		if (icon < 0) {
			return false;
		}
		if (head == 2017 && TryPaintJanFace(g, x, y, transform, anchor, 24f)) {
			return true;
		}
		if (customIcon >= 0) {
			EnsurePrivate(icon);
		} else {
			SmallImage.EnsureImage(icon);
		}
		float oldScale = mGraphics.drawScale;
		try {
			if (customIcon >= 0 && SmallImage.IsImageReady(icon)) {
				Image img = SmallImage.imgNew[icon].img;
				// Scales the larger side to at most 24 pixels: a 48 by 32 image gives 24/48 = 0.5;
				// images already 24 or smaller keep scale 1.
				mGraphics.drawScale = oldScale * Mathf.Min(1f, 24f / Mathf.Max(img.getWidth(), img.getHeight()));
			}
			SmallImage.drawSmallImage(g, icon, x, y, transform, anchor);
		} finally {
			mGraphics.drawScale = oldScale;
		}
		return true;
	}

	[NotObfuscatedCause("Because of some type skipping settings.")]
	private static bool TryPaintJanFace(mGraphics g, int x, int y, int transform, int anchor, float size) {
		EnsurePrivate(32101);
		if (!SmallImage.IsImageReady(32101)) {
			return false;
		}
		Image img = SmallImage.imgNew[32101].img;
		// The region spans x 28 to 68 and y 17 to 57, so smaller images cannot hold it.
		if (img.getWidth() < 68 || img.getHeight() < 57) {
			return false;
		}
		float oldScale = mGraphics.drawScale;
		try {
			// With size 24 the scale becomes 0.6 of the old one, so the 40-pixel region is drawn
			// 24 pixels wide.
			mGraphics.drawScale = oldScale * size / 40f;
			g.drawRegion(img, 28, 17, 40, 40, transform, x, y, anchor);
		} finally {
			mGraphics.drawScale = oldScale;
		}
		return true;
	}
}
