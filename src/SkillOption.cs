/*
 * Plain data for one option on a skill: a numeric param, the template it is an instance of, and a
 * display string. Nothing here fills these fields in or keeps them consistent.
 */
using OPS.Obfuscator.Attribute;

[NotObfuscatedCause("Class: Because of some type skipping settings.")]
[NotObfuscatedCause("Namespace: Obfuscator Free is used.")]
[NotObfuscatedCause("Namespace: Because of some type skipping settings.")]
public class SkillOption
{
	[NotObfuscatedCause("Because of some type skipping settings.")]
	public int param;

	[NotObfuscatedCause("Because of some type skipping settings.")]
	public SkillOptionTemplate optionTemplate;

	[NotObfuscatedCause("Because of some type skipping settings.")]
	public string optionString;
}
