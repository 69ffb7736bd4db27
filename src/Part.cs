/*
 * Holds one body part as a type plus an array of image slots whose length depends on the type: 3,
 * 17, 14 or 2 for types 0 to 3.
 */
using OPS.Obfuscator.Attribute;

[NotObfuscatedCause("Class: Because of some type skipping settings.")]
[NotObfuscatedCause("Namespace: Because of some type skipping settings.")]
[NotObfuscatedCause("Namespace: Obfuscator Free is used.")]
public class Part
{
	[NotObfuscatedCause("Because of some type skipping settings.")]
	public int type;

	[NotObfuscatedCause("Because of some type skipping settings.")]
	public PartImage[] pi;

	public Part(int type)
	{
		this.type = type;
		// Any other type leaves pi null.
		if (type == 0)
		{
			pi = new PartImage[3];
		}
		if (type == 1)
		{
			pi = new PartImage[17];
		}
		if (type == 2)
		{
			pi = new PartImage[14];
		}
		if (type == 3)
		{
			pi = new PartImage[2];
		}
	}
}
