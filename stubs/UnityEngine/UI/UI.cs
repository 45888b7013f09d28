// Stand-in for Unity's UI (UnityEngine.UI): graphics that hold their colour, text, sprite or texture, and a plain
// text layout that counts how many characters fit a box from the font size.
using System;

namespace UnityEngine.UI
{
	[RequireComponent(typeof(RectTransform), typeof(CanvasRenderer))]
	public class Graphic : MonoBehaviour
	{
		public Color color = Color.white;
		public RectTransform rectTransform { get { return (RectTransform)transform; } }
	}

	public class Image : Graphic { public Sprite sprite; }

	public class RawImage : Graphic { public Texture texture; }

	public class Text : Graphic
	{
		public string text = string.Empty;
		public int fontSize = 14;

		public float preferredWidth { get { return (text ?? string.Empty).Length * TextGenerator.CharWidth(fontSize); } }
		public float preferredHeight { get { return TextGenerator.LineHeight(fontSize); } }

		public TextGenerationSettings GetGenerationSettings(Vector2 extents)
		{
			return new TextGenerationSettings { generationExtents = extents, fontSize = fontSize };
		}
	}
}

namespace UnityEngine
{
	public struct TextGenerationSettings
	{
		public Vector2 generationExtents;
		public int fontSize;
	}

	/// <summary>Plain layout: every character takes half the font size in width, a line 1.2 times the font size.</summary>
	public class TextGenerator
	{
		public int characterCountVisible { get; private set; }

		internal static float CharWidth(int fontSize) { return fontSize * 0.5f; }
		internal static float LineHeight(int fontSize) { return fontSize * 1.2f; }

		public bool Populate(string str, TextGenerationSettings settings)
		{
			int perLine = (int)(settings.generationExtents.x / CharWidth(settings.fontSize));
			int lines = (int)(settings.generationExtents.y / LineHeight(settings.fontSize));
			characterCountVisible = Math.Min(str.Length, Math.Max(1, perLine * lines));
			return true;
		}
	}
}
