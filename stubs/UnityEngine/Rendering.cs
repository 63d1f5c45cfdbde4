// Stand-in for part of Unity's rendering, which is not rebuilt: cameras, lights, materials, renderers and
// textures hold their values; Mesh holds its data for real and Texture2D encodes a real PNG.
using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;

namespace UnityEngine
{
	public class Camera : Behaviour
	{
		public Color backgroundColor;
		public float nearClipPlane = 0.3f;
		public float farClipPlane = 1000f;
	}

	public enum LightType
	{
		Spot,
		Directional,
		Point,
		Area
	}

	public enum LightShadows
	{
		None,
		Hard,
		Soft
	}

	public class Light : Behaviour
	{
		public LightType type = LightType.Point;
		public Color color = Color.white;
		public float intensity = 1f;
		public float range = 10f;
		public LightShadows shadows;
		public float shadowStrength = 1f;
	}

	public class Shader : Object
	{
		internal string[] propertyNames;

		public Shader(string name, params string[] propertyNames)
		{
			this.name = name;
			this.propertyNames = propertyNames;
		}
	}

	public class Material : Object
	{
		private Dictionary<string, object> properties = new Dictionary<string, object>();
		public Shader shader;

		public Material(Shader shader)
		{
			this.shader = shader;
			name = ReferenceEquals(shader, null) ? string.Empty : shader.name;
		}

		public Material(Material source)
		{
			shader = source.shader;
			name = source.name;
			properties = new Dictionary<string, object>(source.properties);
		}

		public Color color
		{
			get { return GetColor("_Color"); }
			set { SetColor("_Color", value); }
		}

		public Texture mainTexture
		{
			get { return GetTexture("_MainTex"); }
			set { SetTexture("_MainTex", value); }
		}

		/// <summary>
		/// A name set through any setter counts here even if the shader lacks it. Unity's
		/// HasProperty looks at the shader alone.
		/// </summary>
		public bool HasProperty(string propertyName)
		{
			return properties.ContainsKey(propertyName) || (!ReferenceEquals(shader, null) && Array.IndexOf(shader.propertyNames, propertyName) >= 0);
		}

		/// <summary>
		/// A property never set gives default(T), so a new material's color is (0,0,0,0). Unity
		/// gives the default that the shader declares.
		/// </summary>
		private T Get<T>(string propertyName)
		{
			object value;
			return properties.TryGetValue(propertyName, out value) && value is T ? (T)value : default(T);
		}

		public void SetFloat(string propertyName, float value) { properties[propertyName] = value; }
		public float GetFloat(string propertyName) { return Get<float>(propertyName); }
		public void SetColor(string propertyName, Color value) { properties[propertyName] = value; }
		public Color GetColor(string propertyName) { return Get<Color>(propertyName); }
		public void SetTexture(string propertyName, Texture value) { properties[propertyName] = value; }
		public Texture GetTexture(string propertyName) { return Get<Texture>(propertyName); }
	}

	public class Renderer : Component
	{
		private Material[] materials = new Material[0];
		private bool materialIsInstance;

		public bool enabled { get; set; } = true;
		public bool castShadows = true;
		public bool receiveShadows = true;

		public Material sharedMaterial
		{
			get { return materials.Length > 0 ? materials[0] : null; }
			set
			{
				materials = new Material[] { value };
				materialIsInstance = false;
			}
		}

		public Material[] sharedMaterials
		{
			get { return (Material[])materials.Clone(); }
			set
			{
				materials = (Material[])value.Clone();
				materialIsInstance = false;
			}
		}

		// The first use makes a copy of the shared material for this renderer alone.
		public Material material
		{
			get
			{
				if (sharedMaterial == null)
				{
					return null;
				}
				if (!materialIsInstance)
				{
					Material instance = new Material(sharedMaterial);
					instance.name = sharedMaterial.name + " (Instance)";
					materials[0] = instance;
					materialIsInstance = true;
				}
				return materials[0];
			}
			set
			{
				sharedMaterial = value;
				materialIsInstance = true;
			}
		}
	}

	public class MeshRenderer : Renderer
	{
	}

	public class MeshFilter : Component
	{
		public Mesh sharedMesh;
	}

	public class Mesh : Object
	{
		private Vector3[] vertexData = new Vector3[0];
		private int[] triangleData = new int[0];
		private Vector2[] uvData = new Vector2[0];
		private Vector3[] normalData = new Vector3[0];
		private Vector4[] tangentData = new Vector4[0];
		private Color32[] colorData = new Color32[0];

		// As in Unity 4, whose meshes have 16-bit indices, more than 65000 vertices are refused with an error
		// and the mesh keeps its old ones.
		public Vector3[] vertices
		{
			get { return (Vector3[])vertexData.Clone(); }
			set
			{
				if (value.Length > 65000)
				{
					Debug.LogError("Mesh.vertices: " + value.Length + " vertices are more than a mesh may have (65000)");
					return;
				}
				vertexData = (Vector3[])value.Clone();
			}
		}
		/// <summary>
		/// Indices are not checked against the vertex count. Unity refuses out-of-range indices
		/// with an error, and assigning triangles there also recalculates bounds, which here only
		/// RecalculateBounds does.
		/// </summary>
		public int[] triangles { get { return (int[])triangleData.Clone(); } set { triangleData = (int[])value.Clone(); } }
		/// <summary>
		/// Arrays of any length are kept. Unity refuses uv, normals, tangents or colors whose
		/// length differs from the vertex count.
		/// </summary>
		public Vector2[] uv { get { return (Vector2[])uvData.Clone(); } set { uvData = (Vector2[])value.Clone(); } }
		public Vector3[] normals { get { return (Vector3[])normalData.Clone(); } set { normalData = (Vector3[])value.Clone(); } }
		public Vector4[] tangents { get { return (Vector4[])tangentData.Clone(); } set { tangentData = (Vector4[])value.Clone(); } }
		public Color32[] colors32 { get { return (Color32[])colorData.Clone(); } set { colorData = (Color32[])value.Clone(); } }
		public int vertexCount { get { return vertexData.Length; } }
		/// <summary>
		/// There is always one submesh, and GetTriangles ignores its argument.
		/// </summary>
		public int subMeshCount { get { return 1; } }
		public Bounds bounds { get; private set; }

		public int[] GetTriangles(int submesh)
		{
			return triangles;
		}

		public void RecalculateBounds()
		{
			if (vertexData.Length == 0)
			{
				bounds = new Bounds(Vector3.zero, Vector3.zero);
				return;
			}
			Vector3 min = vertexData[0], max = vertexData[0];
			foreach (Vector3 v in vertexData)
			{
				min = new Vector3(Mathf.Min(min.x, v.x), Mathf.Min(min.y, v.y), Mathf.Min(min.z, v.z));
				max = new Vector3(Mathf.Max(max.x, v.x), Mathf.Max(max.y, v.y), Mathf.Max(max.z, v.z));
			}
			bounds = new Bounds((min + max) * 0.5f, max - min);
		}

		/// <summary>
		/// Does nothing. Unity reorders the mesh data for faster drawing.
		/// </summary>
		public void Optimize()
		{
		}
	}

	public class Texture : Object
	{
	}

	public class Texture2D : Texture
	{
		private int width;
		private int height;
		private Color32[] pixels;

		public Texture2D(int width, int height)
		{
			this.width = width;
			this.height = height;
			pixels = new Color32[width * height];
			for (int i = 0; i < pixels.Length; i++)
			{
				pixels[i] = new Color32(0, 0, 0, 255);
			}
		}

		public void SetPixel(int x, int y, Color color)
		{
			pixels[y * width + x] = new Color32(ToByte(color.r), ToByte(color.g), ToByte(color.b), ToByte(color.a));
		}

		private static byte ToByte(float value)
		{
			return (byte)Math.Round(Mathf.Clamp01(value) * 255f);
		}

		// An RGBA PNG of the pixels, the bottom row last as Unity stores the first row at the bottom.
		public byte[] EncodeToPNG()
		{
			byte[] raw = new byte[height * (width * 4 + 1)];
			int index = 0;
			for (int y = height - 1; y >= 0; y--)
			{
				raw[index++] = 0;
				for (int x = 0; x < width; x++)
				{
					Color32 c = pixels[y * width + x];
					raw[index++] = c.r;
					raw[index++] = c.g;
					raw[index++] = c.b;
					raw[index++] = c.a;
				}
			}
			MemoryStream compressed = new MemoryStream();
			using (ZLibStream zlib = new ZLibStream(compressed, CompressionLevel.Fastest, true))
			{
				zlib.Write(raw, 0, raw.Length);
			}
			MemoryStream png = new MemoryStream();
			png.Write(new byte[] { 137, 80, 78, 71, 13, 10, 26, 10 }, 0, 8);
			byte[] header = new byte[13];
			WriteBigEndian(header, 0, (uint)width);
			WriteBigEndian(header, 4, (uint)height);
			header[8] = 8;
			header[9] = 6;
			WriteChunk(png, "IHDR", header);
			WriteChunk(png, "IDAT", compressed.ToArray());
			WriteChunk(png, "IEND", new byte[0]);
			return png.ToArray();
		}

		private static void WriteBigEndian(byte[] buffer, int offset, uint value)
		{
			buffer[offset] = (byte)(value >> 24);
			buffer[offset + 1] = (byte)(value >> 16);
			buffer[offset + 2] = (byte)(value >> 8);
			buffer[offset + 3] = (byte)value;
		}

		private static void WriteChunk(Stream stream, string type, byte[] data)
		{
			byte[] chunk = new byte[data.Length + 12];
			WriteBigEndian(chunk, 0, (uint)data.Length);
			for (int i = 0; i < 4; i++)
			{
				chunk[4 + i] = (byte)type[i];
			}
			Array.Copy(data, 0, chunk, 8, data.Length);
			uint crc = 0xFFFFFFFF;
			for (int i = 4; i < data.Length + 8; i++)
			{
				crc ^= chunk[i];
				for (int bit = 0; bit < 8; bit++)
				{
					crc = (crc & 1) != 0 ? (crc >> 1) ^ 0xEDB88320 : crc >> 1;
				}
			}
			WriteBigEndian(chunk, data.Length + 8, ~crc);
			stream.Write(chunk, 0, chunk.Length);
		}
	}

	public static class Gizmos
	{
		public static Color color { get; set; }

		/// <summary>
		/// Draws nothing, where Unity draws in the Scene view.
		/// </summary>
		public static void DrawWireSphere(Vector3 center, float radius)
		{
		}
	}
}
