/*
 * One image reference within a part: a short id with signed byte offsets dx and dy, each from -128
 * to 127.
 */
using OPS.Obfuscator.Attribute;

[NotObfuscatedCause("Class: Because of some type skipping settings.")]
[NotObfuscatedCause("Namespace: Because of some type skipping settings.")]
[NotObfuscatedCause("Namespace: Obfuscator Free is used.")]
public class PartImage
{
	[NotObfuscatedCause("Because of some type skipping settings.")]
	public short id;

	[NotObfuscatedCause("Because of some type skipping settings.")]
	public sbyte dx;

	[NotObfuscatedCause("Because of some type skipping settings.")]
	public sbyte dy;
}
