/*
 * Plain summary of a player: id, name, head, body and leg values and a 64-bit powpoint. The
 * constructor sets them all, and they stay public for direct reading or change.
 */
using OPS.Obfuscator.Attribute;

[NotObfuscatedCause("Class: Because of some type skipping settings.")]
[NotObfuscatedCause("Namespace: Because of some type skipping settings.")]
[NotObfuscatedCause("Namespace: Obfuscator Free is used.")]
public class PlayerData
{
	[NotObfuscatedCause("Because of some type skipping settings.")]
	public int playerID;

	[NotObfuscatedCause("Because of some type skipping settings.")]
	public string name;

	[NotObfuscatedCause("Because of some type skipping settings.")]
	public short head;

	[NotObfuscatedCause("Because of some type skipping settings.")]
	public short body;

	[NotObfuscatedCause("Because of some type skipping settings.")]
	public short leg;

	[NotObfuscatedCause("Because of some type skipping settings.")]
	public long powpoint;

	public PlayerData(int playerID, string name, short head, short body, short leg, long ppoint)
	{
		this.playerID = playerID;
		this.name = name;
		this.head = head;
		this.body = body;
		this.leg = leg;
		// The constructor parameter ppoint fills the powpoint field.
		powpoint = ppoint;
	}
}
