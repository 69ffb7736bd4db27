// Stand-in for the Unity engine API: immediate-mode GUI that records each draw in DrawLog instead of rendering.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
	public sealed class GUIContent
	{
		public string text { get; set; }
		public GUIContent(string text) { this.text = text; }
	}

	public sealed class GUIStyleState
	{
		public Color textColor { get; set; } = Color.black;
	}

	public sealed class GUIStyle
	{
		public Font font { get; set; }
		public int fontSize { get; set; }
		public FontStyle fontStyle { get; set; }
		public TextAnchor alignment { get; set; }
		public GUIStyleState normal { get; set; } = new GUIStyleState();
		public bool richText { get; set; }
		public bool wordWrap { get; set; }
		public GUIStyle() { }
		public GUIStyle(GUIStyle other)
		{
			font = other.font; fontSize = other.fontSize; fontStyle = other.fontStyle; alignment = other.alignment;
			normal = new GUIStyleState { textColor = other.normal.textColor };
			richText = other.richText; wordWrap = other.wordWrap;
		}
		internal int size => fontSize > 0 ? fontSize : 12;
		/// <summary>
		/// In this stub the width is estimated as character count × size × 0.6 and the height as
		/// size × 1.2, with size 12 when fontSize is 0. Unity measures the real glyphs of the font.
		/// </summary>
		public Vector2 CalcSize(GUIContent content) { return new Vector2((content.text ?? "").Length * size * 0.6f, size * 1.2f); }
	}

	public sealed class GUISkin
	{
		public GUIStyle label { get; set; } = White(TextAnchor.UpperLeft);
		public GUIStyle button { get; set; } = White(TextAnchor.MiddleCenter);
		public GUIStyle box { get; set; } = White(TextAnchor.UpperCenter);
		static GUIStyle White(TextAnchor a) { GUIStyle s = new GUIStyle { alignment = a }; s.normal.textColor = Color.white; return s; }
	}

	public static class GUI
	{
		static GUISkin skinValue;
		static readonly Stack<Rect> clips = new Stack<Rect>();
		static readonly Rect fullUv = new Rect(0f, 0f, 1f, 1f);
		public static Color color { get; set; } = Color.white;
		public static Color backgroundColor { get; set; } = Color.white;
		public static int depth { get; set; }
		public static Matrix4x4 matrix { get; set; } = Matrix4x4.identity;
		public static GUISkin skin { get { return skinValue ??= new GUISkin(); } set { skinValue = value; } }

		internal static Vector2 ClipOffset => clips.Count > 0 ? new Vector2(clips.Peek().x, clips.Peek().y) : Vector2.zero;
		/// <summary>
		/// In this stub a clip only offsets later draws and does not cut them off at its edges,
		/// unlike Unity.
		/// </summary>
		public static void BeginClip(Rect position) { Vector2 o = ClipOffset; clips.Push(new Rect(o.x + position.x, o.y + position.y, position.width, position.height)); }
		public static void EndClip() { if (clips.Count > 0) clips.Pop(); }

		public static void DrawTexture(Rect position, Texture image) { Record("texture", image?.name, position, fullUv, color, 0); }
		/// <summary>
		/// This stub ignores scaleMode, imageAspect, alphaBlend, borderWidth and borderRadius and
		/// records the position unchanged. Unity fits the image according to scaleMode.
		/// </summary>
		public static void DrawTexture(Rect position, Texture image, ScaleMode scaleMode, bool alphaBlend, float imageAspect, Color color, float borderWidth, float borderRadius)
		{
			Record("texture", image?.name, position, fullUv, GUI.color * color, 0);
		}
		public static void DrawTextureWithTexCoords(Rect position, Texture image, Rect texCoords) { Record("texture", image?.name, position, texCoords, color, 0); }
		public static void DrawTextureWithTexCoords(Rect position, Texture image, Rect texCoords, bool alphaBlend) { Record("texture", image?.name, position, texCoords, color, 0); }
		public static void Label(Rect position, string text) { Label(position, text, skin.label); }
		/// <summary>
		/// This stub ignores alignment, wordWrap and richText. Unity places the text inside the
		/// rectangle according to the style.
		/// </summary>
		public static void Label(Rect position, string text, GUIStyle style) { Record("label", text, position, fullUv, color * style.normal.textColor, style.size); }
		public static bool Button(Rect position, string text) { return Button(position, text, skin.button); }
		public static bool Button(Rect position, string text, GUIStyle style)
		{
			Record("button", text, position, fullUv, color * style.normal.textColor, style.size);
			Vector2 o = ClipOffset;
			Vector2 mouse = new Vector2(Input.mousePosition.x, Screen.height - Input.mousePosition.y);
			// This stub reports a click whenever the left button is released inside the rectangle,
			// without checking where the press began, and its hit test ignores GUI.matrix. Unity's
			// GUI.Button does check both.
			return Input.GetMouseButtonUp(0) && new Rect(position.x + o.x, position.y + o.y, position.width, position.height).Contains(mouse);
		}

		static void Record(string kind, string what, Rect r, Rect uv, Color c, int fontSize)
		{
			Vector2 o = ClipOffset;
			Matrix4x4 m = matrix;
			float sx = Mathf.Sqrt(m.m00 * m.m00 + m.m10 * m.m10), sy = Mathf.Sqrt(m.m01 * m.m01 + m.m11 * m.m11);
			Vector3 centre = m.MultiplyPoint3x4(new Vector3(r.x + o.x + r.width / 2f, r.y + o.y + r.height / 2f, 0f));
			float w = r.width * sx, h = r.height * sy;
			DrawLog.Draws.Add(new DrawRecord
			{
				Kind = kind, What = what, Dest = new Rect(centre.x - w / 2f, centre.y - h / 2f, w, h), Uv = uv, Color = c,
				Rotation = Mathf.Atan2(m.m10, m.m00) * 180f / Mathf.PI, FontSize = fontSize
			});
		}
	}

	public static class GUIUtility
	{
		public static void RotateAroundPivot(float angle, Vector2 pivotPoint)
		{
			float r = angle * Mathf.PI / 180f;
			Matrix4x4 rot = Matrix4x4.identity;
			rot.m00 = Mathf.Cos(r); rot.m01 = -Mathf.Sin(r); rot.m10 = Mathf.Sin(r); rot.m11 = Mathf.Cos(r);
			AroundPivot(rot, pivotPoint);
		}
		public static void ScaleAroundPivot(Vector2 scale, Vector2 pivotPoint) { AroundPivot(Matrix4x4.Scale(new Vector3(scale.x, scale.y, 1f)), pivotPoint); }
		static void AroundPivot(Matrix4x4 m, Vector2 pivot)
		{
			Vector2 p = pivot + GUI.ClipOffset;
			GUI.matrix = Matrix4x4.Translate(new Vector3(p.x, p.y, 0f)) * m * Matrix4x4.Translate(new Vector3(-p.x, -p.y, 0f)) * GUI.matrix;
		}
	}
}
