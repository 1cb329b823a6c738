// Stand-in for UnityEngine's rendering, audio and font components and WWW: the components keep what is set
// on them and draw or play nothing; WWW makes a real HTTP request in the background.
using System;
using System.Collections.Generic;
using System.Net.Http;
using System.Threading.Tasks;

namespace UnityEngine
{
	public class Renderer : Component
	{
		public bool enabled = true;
		Material[] mats;
		public Material material { get { return materials[0]; } set { materials = new[] { value }; } }
		public Material[] materials { get { return mats ?? (mats = new[] { new Material() }); } set { mats = value; } }
		/// <summary>
		/// Unity gives the world-space box around the rendered mesh; this stub centres a box the
		/// size of the lossy scale on the object's position, whatever mesh it has.
		/// </summary>
		public Bounds bounds { get { return new Bounds(transform.position, transform.lossyScale); } }
	}
	public class MeshRenderer : Renderer { }

	public class Mesh : Object
	{
		public Vector3[] vertices, normals;
		public int[] triangles;
		public Vector2[] uv;
		public void Clear() { vertices = normals = null; triangles = null; uv = null; }
	}
	public class MeshFilter : Component
	{
		public Mesh mesh;
	}

	public class Shader : Object
	{
		/// <summary>
		/// Unity returns null for a shader name it cannot find; this stub returns a new shader for
		/// any name.
		/// </summary>
		public static Shader Find(string name) { return new Shader { name = name }; }
	}

	public class Material : Object
	{
		public Color color = Color.white;
		public Shader shader;
		Dictionary<string, Texture> textures = new Dictionary<string, Texture>();
		Dictionary<string, Vector2> scales = new Dictionary<string, Vector2>(), offsets = new Dictionary<string, Vector2>();
		public Material() { }
		public Material(Shader shader) { this.shader = shader; }
		public Material(Material source) { color = source.color; shader = source.shader; textures = new Dictionary<string, Texture>(source.textures); }
		public void SetTexture(string name, Texture t) { textures[name] = t; }
		public Texture GetTexture(string name) { return textures.TryGetValue(name, out var t) ? t : null; }
		public void SetTextureScale(string name, Vector2 v) { scales[name] = v; }
		public void SetTextureOffset(string name, Vector2 v) { offsets[name] = v; }
	}

	public class Texture : Object
	{
		public int width, height;
	}
	public enum TextureFormat { ARGB32, RGBA32, RGB24 }
	public class Texture2D : Texture
	{
		public Texture2D(int width, int height) { this.width = width; this.height = height; }
		public Texture2D(int width, int height, TextureFormat format, bool mipmap) : this(width, height) { }
		/// <summary>Reads the size from a PNG header; false for other data.</summary>
		public bool LoadImage(byte[] data)
		{
			if (data == null || data.Length < 24 || data[1] != 'P' || data[2] != 'N' || data[3] != 'G') return false;
			width = (data[16] << 24) | (data[17] << 16) | (data[18] << 8) | data[19];
			height = (data[20] << 24) | (data[21] << 16) | (data[22] << 8) | data[23];
			return true;
		}
	}

	public enum FontStyle { Normal, Bold, Italic, BoldAndItalic }
	public class Font : Object
	{
		public delegate void FontTextureRebuildCallback();
		public FontTextureRebuildCallback textureRebuildCallback;
		public Material material = new Material();
		public void RequestCharactersInTexture(string characters, int size) { }
		public void RequestCharactersInTexture(string characters, int size, FontStyle style) { }
	}
	public class TextMesh : Component
	{
		public string text = "";
		public int fontSize;
		public Font font;
		public FontStyle fontStyle;
		public Color color = Color.white;
		public float characterSize = 1f;
	}

	public class Camera : Behaviour
	{
		public float orthographicSize = 5f, depth;
		public int pixelWidth { get { return Screen.width; } }
		public int pixelHeight { get { return Screen.height; } }
		public static Camera main
		{
			get
			{
				var go = GameObject.FindWithTag("MainCamera");
				// Where no object is tagged MainCamera, Unity's Camera.main is null; this stub
				// makes an object named Main Camera and tags it instead.
				if (go == null) { go = Engine.Blank("Main Camera"); go.tag = "MainCamera"; }
				return go.GetComponent<Camera>();
			}
		}
		public Ray ScreenPointToRay(Vector3 p) { return new Ray(p, Vector3.forward); }
		public Vector3 ScreenToWorldPoint(Vector3 p) { return p; }
	}

	public class Light : Behaviour
	{
		public Color color = Color.white;
	}
	public class Collider : Component
	{
		public bool enabled = true;
	}
	public class BoxCollider : Collider { }

	public class AudioClip : Object
	{
		public float length;
	}
	public class AudioListener : Behaviour
	{
		public static float volume = 1f;
		public static bool pause;
	}
	public class AudioSource : Behaviour
	{
		public AudioClip clip;
		public float volume = 1f, pitch = 1f;
		public bool loop, mute;
		public bool isPlaying { get; private set; }
		/// <summary>
		/// Nothing is heard: Play only marks the source as playing when it has a clip, and it stays
		/// so until Stop or Pause, whereas Unity clears isPlaying when a non-looping clip ends.
		/// </summary>
		public void Play() { isPlaying = clip != null; }
		public void Stop() { isPlaying = false; }
		public void Pause() { isPlaying = false; }
		public void PlayOneShot(AudioClip clip) { }
		public void PlayOneShot(AudioClip clip, float volume) { }
	}
	public class ParticleEmitter : Component { }

	public static class GUI
	{
		public static void Label(Rect r, string text) { }
		public static bool Button(Rect r, string text) { return false; }
	}

	public class WWWForm
	{
		internal Dictionary<string, string> fields = new Dictionary<string, string>();
		public void AddField(string name, string value) { fields[name] = value; }
		public void AddField(string name, int value) { fields[name] = value.ToString(); }
	}

	public class WWW : IDisposable
	{
		static readonly HttpClient client = new HttpClient();
		readonly Task task;
		public string error { get; private set; }
		public byte[] bytes { get; private set; }
		public string url { get; private set; }
		// A frame lasts FrameTime of real time, as in Unity: a poll waits that long for the reply, so the simulated
		// frames do not outrun a real request (and its timeout).
		public bool isDone { get { return task.Wait(TimeSpan.FromSeconds(Engine.FrameTime)); } }
		public float progress { get { return isDone ? 1f : 0f; } }
		public string text { get { return bytes == null ? "" : System.Text.Encoding.UTF8.GetString(bytes); } }
		public Texture2D texture { get { var t = new Texture2D(8, 8); t.LoadImage(bytes); return t; } }
		public WWW(string url) : this(url, (WWWForm)null) { }
		public WWW(string url, WWWForm form)
		{
			this.url = url;
			task = Task.Run(async () =>
			{
				try
				{
					var r = form == null ? await client.GetAsync(url) : await client.PostAsync(url, new FormUrlEncodedContent(form.fields));
					if (!r.IsSuccessStatusCode) error = (int)r.StatusCode + " " + r.ReasonPhrase;
					else bytes = await r.Content.ReadAsByteArrayAsync();
				}
				catch (Exception ex) { error = ex.InnerException?.Message ?? ex.Message; }
			});
		}
		public void Dispose() { }
	}
}
