// Stand-in for the OPS obfuscator's attributes: markers that do nothing at run time.
using System;

namespace OPS.Obfuscator.Attribute
{
	[AttributeUsage(AttributeTargets.All, AllowMultiple = true)]
	public sealed class NotObfuscatedAttribute : System.Attribute { }

	[AttributeUsage(AttributeTargets.All, AllowMultiple = true)]
	public sealed class NotObfuscatedCauseAttribute : System.Attribute
	{
		public string reason;
		public NotObfuscatedCauseAttribute() { }
		public NotObfuscatedCauseAttribute(string reason) { this.reason = reason; }
	}
}
