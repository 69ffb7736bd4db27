// Stand-in for the Unity engine API (no engine counterpart): the list of GUI draws, recorded instead of rendered, for tests and the host.
using System.Collections.Generic;
using System.Globalization;

namespace UnityEngine
{
	public sealed class DrawRecord
	{
		public string Kind;
		public string What;
		public Rect Dest;
		public Rect Uv;
		public Color Color;
		public float Rotation;
		public int FontSize;
		public override string ToString()
		{
			return string.Format(CultureInfo.InvariantCulture, "{0} \"{1}\" dest={2} uv={3} color={4} rot={5:F1} size={6}", Kind, What, Dest, Uv, Color, Rotation, FontSize);
		}
	}

	public static class DrawLog
	{
		public static readonly List<DrawRecord> Draws = new List<DrawRecord>();
		public static void Clear() { Draws.Clear(); }
	}
}
