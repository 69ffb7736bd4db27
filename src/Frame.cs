/*
 * Holds one sprite frame: an id plus arrays of image ids and their x and y offsets, all public for
 * direct reading.
 */
using OPS.Obfuscator.Attribute;
[NotObfuscated]
public class Frame
{
	[NotObfuscatedCause("Because of some type skipping settings.")]
	public int id;

	[NotObfuscatedCause("Because of some type skipping settings.")]
	public short[] dx;

	[NotObfuscatedCause("Because of some type skipping settings.")]
	public short[] dy;

	[NotObfuscatedCause("Because of some type skipping settings.")]
	public sbyte[] idImg;
}
