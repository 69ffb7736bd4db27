/*
 * Global registry of Skill objects, kept in one static table that every caller shares. add stores
 * a skill under its skillId, and get looks one up by id and casts it back.
 */
using OPS.Obfuscator.Attribute;

[NotObfuscatedCause("Class: Because of some type skipping settings.")]
[NotObfuscatedCause("Namespace: Because of some type skipping settings.")]
[NotObfuscatedCause("Namespace: Obfuscator Free is used.")]
public class Skills
{
	[NotObfuscatedCause("Because of some type skipping settings.")]
	public static MyHashTable skills = new MyHashTable();

	[NotObfuscatedCause("Because of some type skipping settings.")]
	public static void add(Skill skill)
	{
		skills.put(skill.skillId, skill);
	}

	[NotObfuscatedCause("Because of some type skipping settings.")]
	public static Skill get(short skillId)
	{
		// The cast assumes only Skill objects were stored. add only ever stores Skill objects, but
		// the table is public and can be written to directly.
		return (Skill)skills.get(skillId);
	}
}
