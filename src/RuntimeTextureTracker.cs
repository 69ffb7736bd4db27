/*
 * Keeps a list of textures, each paired with a weak reference to the image it was given to. A
 * texture is destroyed once that image has been collected or has switched to another texture.
 * Track adds pairs under a lock on the list. CollectUnused examines a bounded number of entries
 * per call and resumes at a shared cursor, so repeated calls sweep the whole list in turn.
 */
using OPS.Obfuscator.Attribute;
using System;
using System.Collections.Generic;
using UnityEngine;

/// <summary>Don RAM an toan: chi xoa Texture2D khong con ai tham chung (theo Image.texture).</summary>
[NotObfuscatedCauseAttribute("Because of some type skipping settings.")]
public static class RuntimeTextureTracker {

	/// <summary>
	/// Owner is weak, so tracking never keeps an Image alive. Texture is held strongly until it is
	/// destroyed.
	/// </summary>
	[NotObfuscatedCauseAttribute("Because of some type skipping settings.")]
	private sealed class Entry {
		[NotObfuscatedCauseAttribute("Because of some type skipping settings.")]
		public WeakReference Owner;
		[NotObfuscatedCauseAttribute("Because of some type skipping settings.")]
		public Texture2D Texture;
	}

	[NotObfuscatedCauseAttribute("Because of some type skipping settings.")]
	private static readonly List<Entry> entries = new List<Entry>();

	[NotObfuscatedCauseAttribute("Because of some type skipping settings.")]
	private static int cursor;

	[NotObfuscatedCauseAttribute("Because of some type skipping settings.")]
	public static void Track(Image owner, Texture2D texture) {
		// ReferenceEquals skips only a true null, so a texture Unity has already destroyed is
		// still tracked.
		if (ReferenceEquals(texture, null)) {
			return;
		}
		lock (entries) {
			entries.Add(new Entry {
				Owner = new WeakReference(owner),
				Texture = texture
			});
		}
	}

	[NotObfuscatedCauseAttribute("Because of some type skipping settings.")]
	public static void CollectUnused(int budget = 64) {
		lock (entries) {
			// The budget caps the work done per call. A budget of zero or less does nothing.
			var limit = Math.Min(budget, entries.Count);
			for (var i = 0; i < limit && entries.Count > 0; ++i) {
				// Wrapping here lets the next call resume at the list's start after reaching the
				// end.
				if (cursor >= entries.Count) {
					cursor = 0;
				}
				var entry = entries[cursor];
				var owner = entry.Owner.Target as Image;
				if (owner == null || !ReferenceEquals(owner.texture, entry.Texture)) {
					if (entry.Texture != null) {
						UnityEngine.Object.Destroy(entry.Texture);
					}
					// Removal is a constant-time swap: the last entry fills this slot and the
					// cursor stays put, so the moved entry is checked next. For example, [A,B,C]
					// with A dead becomes [C,B].
					var last = entries.Count - 1;
					entries[cursor] = entries[last];
					entries.RemoveAt(last);
				} else {
					++cursor;
				}
			}
		}
	}
}
