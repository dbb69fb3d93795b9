// Stand-in for the Unity engine (UnityEngine): cameras (real projection math) and renderers, materials, textures, meshes, particles as plain state (nothing is drawn).
using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;

namespace UnityEngine
{
	public class Camera : Behaviour
	{
		[SerializeField] internal bool m_orthographic;
		[SerializeField] internal float m_orthographicSize = 5f, m_fieldOfView = 60f, m_nearClipPlane = 0.3f, m_farClipPlane = 1000f, m_depth;
		[SerializeField] internal int m_cullingMask = -1;
		[SerializeField] internal Color m_backgroundColor = new Color(0.19f, 0.3f, 0.47f, 0f);
		[SerializeField] internal Rect m_rect = new Rect(0, 0, 1, 1);
		[SerializeField] internal RenderTexture m_targetTexture;

		// The first enabled camera on an active object tagged "MainCamera".
		public static Camera main
		{
			get { foreach (Camera c in EngineHost.s_cameras) if (c.IsLive && c.m_gameObject.tag == "MainCamera") return c; return null; }
		}
		bool IsLive => !m_destroyed && m_Enabled && m_gameObject.activeInHierarchy;

		public bool orthographic { get { return m_orthographic; } set { m_orthographic = value; } }
		public float orthographicSize { get { return m_orthographicSize; } set { m_orthographicSize = value; } }
		public float nearClipPlane { get { return m_nearClipPlane; } set { m_nearClipPlane = value; } }
		public float farClipPlane { get { return m_farClipPlane; } set { m_farClipPlane = value; } }
		public float depth { get { return m_depth; } set { m_depth = value; } }
		public int cullingMask { get { return m_cullingMask; } set { m_cullingMask = value; } }
		public Color backgroundColor { get { return m_backgroundColor; } set { m_backgroundColor = value; } }
		public RenderTexture targetTexture { get { return m_targetTexture; } set { m_targetTexture = value; } }
		// The viewport rect in pixels of the target texture or the screen.
		Rect pixelRect
		{
			get
			{
				float w = m_targetTexture != null ? m_targetTexture.width : Screen.width, h = m_targetTexture != null ? m_targetTexture.height : Screen.height;
				return new Rect(m_rect.x * w, m_rect.y * h, m_rect.width * w, m_rect.height * h);
			}
		}
		public float aspect { get { Rect r = pixelRect; return r.height > 0f ? r.width / r.height : 1f; } }
		/// <summary>
		/// This draws nothing and leaves targetTexture untouched, whereas Unity renders the
		/// camera's view into its target.
		/// </summary>
		public void Render() { }

		// Half the view's height at distance z in front of the camera.
		float HalfHeight(float z) => m_orthographic ? m_orthographicSize : z * Mathf.Tan(m_fieldOfView * 0.5f * Mathf.Deg2Rad);
		public Vector3 ViewportToWorldPoint(Vector3 v)
		{
			float h = HalfHeight(v.z);
			Vector3 local = new Vector3((v.x * 2f - 1f) * h * aspect, (v.y * 2f - 1f) * h, v.z);
			return transform.position + transform.rotation * local;
		}
		Vector3 WorldToViewportPoint(Vector3 p)
		{
			Vector3 local = Quaternion.Inverse(transform.rotation) * (p - transform.position);
			float h = HalfHeight(local.z);
			if (h == 0f) return new Vector3(0.5f, 0.5f, local.z);
			return new Vector3((local.x / (h * aspect) + 1f) * 0.5f, (local.y / h + 1f) * 0.5f, local.z);
		}
		Vector3 ScreenToViewportPoint(Vector3 s) { Rect r = pixelRect; return new Vector3((s.x - r.x) / r.width, (s.y - r.y) / r.height, s.z); }
		Vector3 ViewportToScreenPoint(Vector3 v) { Rect r = pixelRect; return new Vector3(r.x + v.x * r.width, r.y + v.y * r.height, v.z); }
		public Vector3 ScreenToWorldPoint(Vector3 s) => ViewportToWorldPoint(ScreenToViewportPoint(s));
		public Vector3 WorldToScreenPoint(Vector3 p) => ViewportToScreenPoint(WorldToViewportPoint(p));
		public Ray ScreenPointToRay(Vector3 s)
		{
			Vector3 near = ScreenToWorldPoint(new Vector3(s.x, s.y, m_nearClipPlane));
			Vector3 dir = m_orthographic ? transform.forward : near - transform.position;
			return new Ray(near, dir);
		}
	}

	public abstract class Renderer : Component
	{
		[SerializeField] internal bool m_Enabled = true;
		[SerializeField] internal Material m_sharedMaterial;
		[SerializeField] internal string m_sortingLayerName = "Default";
		[SerializeField] internal int m_sortingOrder;
		bool m_ownMaterial;
		public bool enabled { get { return m_Enabled; } set { m_Enabled = value; } }
		public Material sharedMaterial { get { return m_sharedMaterial; } set { m_sharedMaterial = value; m_ownMaterial = false; } }
		// As in Unity, reading material gives this renderer its own copy of the shared material.
		public Material material
		{
			get
			{
				// The copy keeps the shared material's name, whereas Unity appends " (Instance)"
				// to the name of a renderer's own material.
				if (!m_ownMaterial && m_sharedMaterial != null) { m_sharedMaterial = new Material(m_sharedMaterial); m_ownMaterial = true; }
				return m_sharedMaterial;
			}
			set { m_sharedMaterial = value; m_ownMaterial = true; }
		}
		public string sortingLayerName { get { return m_sortingLayerName; } set { m_sortingLayerName = value; } }
		public int sortingOrder { get { return m_sortingOrder; } set { m_sortingOrder = value; } }
		/// <summary>
		/// This is a zero-size box at the object's position, while Unity's Renderer.bounds encloses
		/// what the renderer draws.
		/// </summary>
		public Bounds bounds => new Bounds(transform.position, Vector3.zero);
	}

	public class MeshRenderer : Renderer { }
	public class SpriteRenderer : Renderer { }
	public class TrailRenderer : Renderer
	{
		[SerializeField] internal float m_time = 5f, m_startWidth = 1f, m_endWidth = 1f;
		public float time { get { return m_time; } set { m_time = value; } }
		public float startWidth { get { return m_startWidth; } set { m_startWidth = value; } }
		public float endWidth { get { return m_endWidth; } set { m_endWidth = value; } }
	}
	public class LineRenderer : Renderer
	{
		[SerializeField] internal bool m_useWorldSpace = true;
		[SerializeField] internal Vector3[] m_positions = new Vector3[0];
		[SerializeField] internal float m_startWidth = 1f, m_endWidth = 1f;
		public bool useWorldSpace { get { return m_useWorldSpace; } set { m_useWorldSpace = value; } }
		public void SetVertexCount(int count) => Array.Resize(ref m_positions, count);
		public void SetPosition(int index, Vector3 position) => m_positions[index] = position;
		public void SetWidth(float start, float end) { m_startWidth = start; m_endWidth = end; }
	}

	public class MeshFilter : Component
	{
		[SerializeField] internal Mesh m_mesh;
		/// <summary>
		/// The assigned mesh itself is returned, and only a missing mesh is replaced, by an empty
		/// one. Unity's MeshFilter.mesh first replaces a shared mesh with a copy owned by this
		/// filter.
		/// </summary>
		public Mesh mesh { get { return m_mesh ?? (m_mesh = new Mesh()); } set { m_mesh = value; } }
	}

	public sealed class Mesh : Object
	{
		// No geometry is loaded here, so a mesh has no vertices.
		Color32[] m_colors = new Color32[0];
		public int vertexCount => 0;
		public Color32[] colors32 { get { return (Color32[])m_colors.Clone(); } set { m_colors = (Color32[])value.Clone(); } }
	}

	public class Shader : Object
	{
		/// <summary>
		/// A new shader is made for any name and null is never returned, whereas Unity returns null
		/// for a shader it cannot find.
		/// </summary>
		public static Shader Find(string name) => new Shader { name = name };
	}

	public class Material : Object
	{
		public Material(Shader shader) { this.shader = shader; name = shader?.name ?? ""; }
		public Material(Material source) { shader = source.shader; mainTexture = source.mainTexture; renderQueue = source.renderQueue; name = source.name; }
		internal Shader shader;
		public Texture mainTexture { get; set; }
		public int renderQueue { get; set; } = -1;
	}

	public enum TextureFormat { ARGB32 = 5, RGB24 = 3 }
	public enum TextureWrapMode { Repeat, Clamp }

	public class Texture : Object
	{
		public virtual int width { get; set; }
		public virtual int height { get; set; }
		public TextureWrapMode wrapMode { get; set; }
	}

	public class Texture2D : Texture
	{
		/// <summary>
		/// format and mipmap are ignored and no pixels are stored; only the size is kept.
		/// </summary>
		public Texture2D(int width, int height, TextureFormat format, bool mipmap) { this.width = width; this.height = height; }
		public void Apply() { }
		public bool Resize(int width, int height) { this.width = width; this.height = height; return true; }
		/// <summary>
		/// This copies nothing, whereas Unity reads these pixels from the active render target into
		/// the texture.
		/// </summary>
		public void ReadPixels(Rect source, int destX, int destY) { }
		// No pixels are kept here: the image is a blank (transparent) PNG of the texture's size.
		public byte[] EncodeToPNG()
		{
			int w = Math.Max(1, width), h = Math.Max(1, height);
			MemoryStream raw = new MemoryStream();
			using (ZLibStream z = new ZLibStream(raw, CompressionLevel.Optimal, true))
				for (int y = 0; y < h; y++) z.Write(new byte[1 + w * 4], 0, 1 + w * 4);
			MemoryStream png = new MemoryStream();
			png.Write(new byte[] { 0x89, 0x50, 0x4E, 0x47, 0x0D, 0x0A, 0x1A, 0x0A }, 0, 8);
			Chunk(png, "IHDR", new byte[] { (byte)(w >> 24), (byte)(w >> 16), (byte)(w >> 8), (byte)w, (byte)(h >> 24), (byte)(h >> 16), (byte)(h >> 8), (byte)h, 8, 6, 0, 0, 0 });
			Chunk(png, "IDAT", raw.ToArray());
			Chunk(png, "IEND", new byte[0]);
			return png.ToArray();
		}
		static void Chunk(Stream s, string type, byte[] data)
		{
			byte[] body = new byte[4 + data.Length];
			System.Text.Encoding.ASCII.GetBytes(type, 0, 4, body, 0);
			data.CopyTo(body, 4);
			uint crc = 0xFFFFFFFF;
			foreach (byte b in body) { crc ^= b; for (int k = 0; k < 8; k++) crc = (crc & 1) != 0 ? 0xEDB88320 ^ (crc >> 1) : crc >> 1; }
			crc = ~crc;
			int n = data.Length;
			s.Write(new[] { (byte)(n >> 24), (byte)(n >> 16), (byte)(n >> 8), (byte)n }, 0, 4);
			s.Write(body, 0, body.Length);
			s.Write(new[] { (byte)(crc >> 24), (byte)(crc >> 16), (byte)(crc >> 8), (byte)crc }, 0, 4);
		}
		// Reads the size of a PNG or JPEG image; false (and an 8x8 texture, as Unity gives) when the data is no image.
		public bool LoadImage(byte[] data)
		{
			if (ImageSize(data, out int w, out int h)) { width = w; height = h; return true; }
			width = height = 8;
			return false;
		}
		internal static bool ImageSize(byte[] d, out int w, out int h)
		{
			w = h = 0;
			if (d == null) return false;
			if (d.Length >= 24 && d[0] == 0x89 && d[1] == 'P' && d[2] == 'N' && d[3] == 'G')
			{
				w = d[16] << 24 | d[17] << 16 | d[18] << 8 | d[19]; h = d[20] << 24 | d[21] << 16 | d[22] << 8 | d[23];
				return true;
			}
			for (int i = 2; d.Length > 3 && d[0] == 0xFF && d[1] == 0xD8 && i + 9 < d.Length;)
			{
				if (d[i] != 0xFF) return false;
				int marker = d[i + 1], len = d[i + 2] << 8 | d[i + 3];
				if (marker >= 0xC0 && marker <= 0xC3) { h = d[i + 5] << 8 | d[i + 6]; w = d[i + 7] << 8 | d[i + 8]; return true; }
				i += 2 + len;
			}
			return false;
		}
		// Packs the textures in rows into this texture (at most maxSize square) and returns each one's UV rect.
		public Rect[] PackTextures(Texture2D[] textures, int padding, int maxSize)
		{
			int x = 0, y = 0, row = 0, w = 0;
			List<RectInt> places = new List<RectInt>();
			foreach (Texture2D t in textures)
			{
				if (x > 0 && x + t.width > maxSize) { x = 0; y += row + padding; row = 0; }
				places.Add(new RectInt(x, y, t.width, t.height));
				x += t.width + padding; row = Math.Max(row, t.height); w = Math.Max(w, x - padding);
			}
			// The size is capped at maxSize but the textures are not scaled down, so UV rects can
			// reach past 1 when the rows overflow; Unity shrinks the textures to fit instead.
			width = Math.Max(1, Mathf.NextPowerOfTwo(Math.Min(w, maxSize)));
			height = Math.Max(1, Mathf.NextPowerOfTwo(Math.Min(y + row, maxSize)));
			Rect[] uvs = new Rect[textures.Length];
			for (int i = 0; i < uvs.Length; i++)
				uvs[i] = new Rect(places[i].x / (float)width, places[i].y / (float)height, places[i].w / (float)width, places[i].h / (float)height);
			return uvs;
		}
		struct RectInt { public int x, y, w, h; public RectInt(int x, int y, int w, int h) { this.x = x; this.y = y; this.w = w; this.h = h; } }
	}

	public class RenderTexture : Texture
	{
		public RenderTexture(int width, int height, int depth) { this.width = width; this.height = height; }
		public static RenderTexture active { get; set; }
		public bool Create() => true;
		/// <summary>
		/// Each call makes a new texture and ReleaseTemporary does nothing, whereas Unity hands out
		/// textures from a pool and takes them back.
		/// </summary>
		public static RenderTexture GetTemporary(int width, int height) => new RenderTexture(width, height, 0);
		public static void ReleaseTemporary(RenderTexture temp) { }
	}

	public class Font : Object { }
	public class ScriptableObject : Object { }
	public class TextAsset : Object
	{
		internal byte[] m_bytes = new byte[0];
		public string text => System.Text.Encoding.UTF8.GetString(m_bytes).TrimStart('\uFEFF');
		public override string ToString() => text;
	}

	public class TextMesh : Component
	{
		[SerializeField] internal string m_text = "";
		public string text { get { return m_text; } set { m_text = value; } }
	}

	// No particle data exists here: a system plays once for m_duration seconds (or until stopped when m_loop),
	// both settable in a view.
	public class ParticleSystem : Component
	{
		[SerializeField] internal float m_duration = 1f;
		[SerializeField] internal bool m_loop, m_playOnAwake = true;
		float m_start = float.NaN;
		bool m_playing, m_started;
		bool Playing { get { if (!m_started) { m_started = true; m_playing = m_playOnAwake; m_start = Time.time; } return m_playing; } }
		/// <summary>
		/// This is private here, while Unity's ParticleSystem.isPlaying is public.
		/// </summary>
		bool isPlaying => Playing && (m_loop || Time.time - m_start < m_duration);
		public void Play() => Play(true);
		public void Play(bool withChildren) { m_started = true; m_playing = true; m_start = Time.time; }
		public void Stop() { m_started = true; m_playing = false; }
		public void Clear() { }
		public bool IsAlive() => isPlaying;
		public void Simulate(float t, bool withChildren, bool restart) { m_started = true; if (restart) { m_playing = true; m_start = Time.time; } m_start -= t; }
	}

	// No animation clips exist here: Play finds none to play.
	public class Animation : Behaviour
	{
		public bool isPlaying => false;
		public bool Play() => false;
		public void Rewind() { }
	}

	public static class Gizmos
	{
		public static Color color { get; set; }
		public static void DrawSphere(Vector3 center, float radius) { }
	}
}
