/*
 * Stores the given command in the shared field h, then runs it with the link when a link is given;
 * with a null link the command is only stored.
 */
using System;
using Unity;

[OPS.Obfuscator.Attribute.NotObfuscatedCauseAttribute("Class: Because of some type skipping settings.")]
[OPS.Obfuscator.Attribute.NotObfuscatedCauseAttribute("Namespace: Because of some type skipping settings.")]
[OPS.Obfuscator.Attribute.NotObfuscatedCauseAttribute("Namespace: Obfuscator Free is used.")]
internal class Net
{
	[OPS.Obfuscator.Attribute.NotObfuscatedCauseAttribute("Because of some type skipping settings.")]
	public static Command h;

	[OPS.Obfuscator.Attribute.NotObfuscatedCauseAttribute("Because of some type skipping settings.")]
	public static void connectHTTP2(string link, Command h)
	{
		Net.h = h;
		if (link != null)
		{
			h.perform(link);
		}
	}
}
