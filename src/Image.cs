/*
 * A drawable texture with its pixel size. Images made from a texture at run time are handed to
 * RuntimeTextureTracker, which frees the texture once no image holds it; images loaded by path
 * share the Resources copy of their texture, so they are left to Resources.
 */
using UnityEngine;

public class Image
{
	public Texture2D texture;

	public int w;

	public int h;

	private Image(Texture2D texture)
	{
		this.texture = texture;
		w = texture.width;
		h = texture.height;
	}

	public static Image FromResource(Texture2D texture)
	{
		Image image = new Image(texture);
		RuntimeTextureTracker.Track(image, texture);
		return image;
	}

	public static Image createImage(string path)
	{
		Texture2D texture = Resources.Load<Texture2D>(path);
		return texture == null ? null : new Image(texture);
	}

	public int getWidth()
	{
		return w;
	}

	public int getHeight()
	{
		return h;
	}
}
