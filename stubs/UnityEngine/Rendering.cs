// Stand-in for the Unity engine's rendering and physics components. Nothing is drawn: they hold the state
// the scripts set (textures, colours, meshes, collider switches). Texture2D decodes PNG/JPEG with StbImageSharp.
using System;
using System.Collections.Generic;
using System.Linq;
using StbImageSharp;

namespace UnityEngine
{
	public enum TextureFormat { ARGB32 }

	public class Texture : Object
	{
		public virtual int width { get; set; }
		public virtual int height { get; set; }
	}

	public class Texture2D : Texture
	{
		Color[] pixels;

		public Texture2D(int width, int height) { Resize(width, height); }
		/// <summary>
		/// The format and mip chain arguments are ignored in this stub; Unity uses them to choose
		/// how the texture is stored.
		/// </summary>
		public Texture2D(int width, int height, TextureFormat format, bool mipChain) : this(width, height) { }

		/// <summary>Decodes PNG or JPEG data into the texture; false when the data is no image.</summary>
		public bool LoadImage(byte[] data)
		{
			ImageResult img;
			try { img = ImageResult.FromMemory(data, ColorComponents.RedGreenBlueAlpha); }
			catch (Exception) { return false; }
			Resize(img.Width, img.Height);
			for (int i = 0; i < pixels.Length; i++)
				pixels[i] = new Color(img.Data[i * 4] / 255f, img.Data[i * 4 + 1] / 255f, img.Data[i * 4 + 2] / 255f, img.Data[i * 4 + 3] / 255f);
			return true;
		}

		public bool Resize(int width, int height)
		{
			this.width = width;
			this.height = height;
			pixels = new Color[width * height];
			return true;
		}

		public Color[] GetPixels() { return (Color[])pixels.Clone(); }
		public void SetPixels(Color[] colors) { pixels = (Color[])colors.Clone(); }
		/// <summary>
		/// An empty body in this stub, whereas Unity uploads the changed pixels to the GPU here.
		/// </summary>
		public void Apply() { }
	}

	public class Sprite : Object { }

	public class Material : Object
	{
		readonly Dictionary<string, Color> colors = new Dictionary<string, Color>();
		public Texture mainTexture;

		public Material() { }
		public Material(Material source)
		{
			name = source.name;
			mainTexture = source.mainTexture;
			foreach (var kv in source.colors) colors[kv.Key] = kv.Value;
		}

		public Color color { get { return GetColor("_Color"); } set { SetColor("_Color", value); } }
		public Color GetColor(string property) { return colors.TryGetValue(property, out Color c) ? c : Color.white; }
		public void SetColor(string property, Color value) { colors[property] = value; }
	}

	public class Renderer : Component
	{
		Material _material;
		bool _instanced;
		public bool enabled = true;
		public Material sharedMaterial { get { return _material; } set { _material = value; _instanced = false; } }

		/// <summary>This renderer's own copy of its material, made on first use, as Unity does.</summary>
		public Material material
		{
			get
			{
				if (!_instanced) { _material = _material == null ? new Material() : new Material(_material); _instanced = true; }
				return _material;
			}
			set { _material = value; _instanced = true; }
		}
	}

	public class MeshRenderer : Renderer { }

	public class SpriteRenderer : Renderer
	{
		public Color color = Color.white;
		public Sprite sprite;
		public bool flipX;
	}

	public class Mesh : Object
	{
		public Vector3[] vertices = new Vector3[0];
		public Vector3[] normals = new Vector3[0];
		public Vector2[] uv = new Vector2[0];
		public int[] triangles = new int[0];

		public void RecalculateNormals()
		{
			var sums = new Vector3[vertices.Length];
			for (int i = 0; i + 2 < triangles.Length; i += 3)
			{
				Vector3 a = vertices[triangles[i]], b = vertices[triangles[i + 1]], c = vertices[triangles[i + 2]];
				Vector3 n = Vector3.Cross(b - a, c - a);
				for (int k = 0; k < 3; k++) sums[triangles[i + k]] += n;
			}
			normals = sums.Select(n => n.normalized).ToArray();
		}
	}

	public class MeshFilter : Component { public Mesh mesh; }

	public class Collider : Component { public bool enabled = true; }

	public class BoxCollider : Collider
	{
		public Vector3 center;
		public Vector3 size = Vector3.one;
	}

	public class Camera : Behaviour
	{
		/// <summary>
		/// Returns the first enabled camera on an active object, with no tag check, unlike Unity,
		/// which returns the first enabled camera tagged MainCamera.
		/// </summary>
		public static Camera main { get { return Engine.Objects.Where(o => o.activeInHierarchy).Select(o => o.GetComponent<Camera>()).FirstOrDefault(c => c != null && c.enabled); } }
	}

	public class CanvasRenderer : Component { }
}
