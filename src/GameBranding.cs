/*
 * Loads the logo and background once into static fields, which every painter fills by calling
 * Prepare first. PaintBackground draws a solid fill and then, when allowed, covers the screen with
 * the background cropped by CoverUV. PaintLogo sizes the logo from the canvas, places it through
 * LogoRect, and falls back to text. ServerLabel swaps older server names for the product name.
 */
using System;
using OPS.Obfuscator.Attribute;
using UnityEngine;

[NotObfuscated]
public static class GameBranding
{
	[NotObfuscatedCause("Because of some type skipping settings.")]
	private static Image logo;

	[NotObfuscatedCause("Because of some type skipping settings.")]
	private static Image background;

	[NotObfuscatedCause("Because of some type skipping settings.")]
	private static bool prepared;

	[NotObfuscatedCause("Because of some type skipping settings.")]
	public static Image Logo
	{
		[NotObfuscatedCause("Because of some type skipping settings.")]
		get
		{
			Prepare();
			return logo;
		}
	}

	[NotObfuscatedCause("Because of some type skipping settings.")]
	public static void Prepare()
	{
		if (prepared)
		{
			return;
		}
		// The flag is set before loading, so a failed load is never retried and a missing asset
		// stays null.
		prepared = true;
		logo = Load("Branding/saiyan-origin-logo");
		background = Load("Branding/saiyan-origin-background");
	}

	[NotObfuscatedCause("Because of some type skipping settings.")]
	private static Image Load(string key)
	{
		Texture2D resource = Resources.Load<Texture2D>(key);
		if (resource == null)
		{
			return null;
		}
		// The texture is kept through unused-asset unloads, and clamping stops edge sampling from
		// wrapping around.
		resource.hideFlags |= HideFlags.DontUnloadUnusedAsset;
		resource.wrapMode = TextureWrapMode.Clamp;
		return Image.FromResource(resource);
	}

	[NotObfuscatedCause("Because of some type skipping settings.")]
	public static Rect CoverUV(float imageWidth, float imageHeight, float width, float height)
	{
		if (imageWidth <= 0f || imageHeight <= 0f || width <= 0f || height <= 0f)
		{
			return new Rect(0f, 0f, 1f, 1f);
		}
		float imageAspect = imageWidth / imageHeight;
		float screenAspect = width / height;
		// The wider dimension is cropped: a 2:1 image on a 4:3 screen shows 0.667 of the width,
		// so U runs from 0.167 to 0.833.
		if (imageAspect > screenAspect)
		{
			float visibleWidth = screenAspect / imageAspect;
			return new Rect((1f - visibleWidth) / 2f, 0f, visibleWidth, 1f);
		}
		float visibleHeight = imageAspect / screenAspect;
		return new Rect(0f, (1f - visibleHeight) / 2f, 1f, visibleHeight);
	}

	[NotObfuscatedCause("Because of some type skipping settings.")]
	public static void PaintBackground(mGraphics g)
	{
		Prepare();
		g.setColor(529963);
		g.fillRect(0, 0, GameCanvas.w, GameCanvas.h);
		// The solid fill is the only backdrop when the image is missing or either flag is set.
		if (background == null || ModFunc.GiamDungLuong || GameCanvas.lowGraphic)
		{
			return;
		}
		g.drawImageAlpha(background, new Rect(0f, 0f, GameCanvas.w, GameCanvas.h), CoverUV(background.w, background.h, GameCanvas.w, GameCanvas.h), 1f);
	}

	[NotObfuscatedCause("Because of some type skipping settings.")]
	public static Rect LogoRect(int x, int y, int anchor, float width, float aspect)
	{
		// Height comes from width and the aspect. RIGHT wins over HCENTER and BOTTOM over VCENTER;
		// otherwise x and y are the left and top edges.
		float height = width / aspect;
		float left = ((anchor & mGraphics.RIGHT) != 0) ? (x - width) : (((anchor & mGraphics.HCENTER) != 0) ? (x - width / 2f) : (x));
		float top = ((anchor & mGraphics.BOTTOM) != 0) ? (y - height) : (((anchor & mGraphics.VCENTER) != 0) ? (y - height / 2f) : (y));
		return new Rect(left, top, width, height);
	}

	[NotObfuscatedCause("Because of some type skipping settings.")]
	public static void PaintLogo(mGraphics g, int x, int y, int anchor, float maxWidth = 190f)
	{
		Prepare();
		// Example: a 320x240 canvas with the default gives min(190, 176, 204) = 176.
		float width = Mathf.Min(maxWidth, GameCanvas.w * 0.55f, GameCanvas.h * 0.85f);
		if (logo != null && logo.texture != null)
		{
			g.drawImageAlpha(logo, LogoRect(x, y, anchor, width, (float)logo.w / logo.h), new Rect(0f, 0f, 1f, 1f), 1f);
		}
		else if (mFont.tahoma_7b_white != null)
		{
			mFont.tahoma_7b_white.drawString(g, "Saiyan Origin", x, y, mFont.CENTER);
		}
	}

	[NotObfuscatedCause("Because of some type skipping settings.")]
	public static string ServerLabel(string value)
	{
		if (string.IsNullOrEmpty(value))
		{
			return "Saiyan Origin";
		}
		// Empty input and these names all show the product name; any other value is returned
		// unchanged.
		if (value == "NRO" || value.Contains("Thời Đại Ngọc Rồng") || value == "valvabex")
		{
			return "Saiyan Origin";
		}
		return value;
	}
}
