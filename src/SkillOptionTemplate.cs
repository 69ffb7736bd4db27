/*
 * Shared definition of a skill option that pairs an id with a name. Each SkillOption points to one
 * of these through its optionTemplate field.
 */
using OPS.Obfuscator.Attribute;

[NotObfuscatedCause("Class: Because of some type skipping settings.")]
[NotObfuscatedCause("Namespace: Obfuscator Free is used.")]
[NotObfuscatedCause("Namespace: Because of some type skipping settings.")]
public class SkillOptionTemplate
{
	[NotObfuscatedCause("Because of some type skipping settings.")]
	public int id;

	[NotObfuscatedCause("Because of some type skipping settings.")]
	public string name;
}
