// Stand-in for UnityEngine's services: Time, Application (scene loads), PlayerPrefs kept in a file, Input and
// Physics for the start's taps, Debug on standard output, Screen, Resources (blank assets), AndroidJavaClass.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace UnityEngine
{
	public static class Time
	{
		public static float time, deltaTime, realtimeSinceStartup, unscaledDeltaTime, timeScale = 1f;
		public static int frameCount;
		internal static void Advance(float dt)
		{
			frameCount++;
			unscaledDeltaTime = dt;
			realtimeSinceStartup += dt;
			deltaTime = dt * timeScale;
			time += deltaTime;
		}
	}

	public enum SystemLanguage { Japanese, English, Unknown }

	public class AsyncOperation : YieldInstruction
	{
		public bool allowSceneActivation = true, isDone;
		public float progress;
		internal string scene;
	}

	public static class Application
	{
		public static string loadedLevelName = "";
		public static int targetFrameRate;
		/// <summary>
		/// Fixed at Japanese unless code sets it, where Unity reports the language of the device.
		/// </summary>
		public static SystemLanguage systemLanguage = SystemLanguage.Japanese;
		static readonly string folder = Environment.GetEnvironmentVariable("UNITY_DATA_DIR") ?? Path.Combine(Path.GetTempPath(), "unity-player");
		public static string dataPath { get { return Dir("data"); } }
		public static string temporaryCachePath { get { return Dir("cache"); } }
		static string Dir(string name) { var d = Path.Combine(folder, name); Directory.CreateDirectory(d); return d; }

		static List<AsyncOperation> loads = new List<AsyncOperation>();
		public static void LoadLevel(string name) { loads.Add(new AsyncOperation { scene = name }); }
		public static AsyncOperation LoadLevelAsync(string name)
		{
			var op = new AsyncOperation { scene = name, progress = 0.9f };
			loads.Add(op);
			return op;
		}
		internal static void EndOfFrame()
		{
			var op = loads.FirstOrDefault(o => o.allowSceneActivation);
			if (op == null) return;
			loads.Remove(op);
			loadedLevelName = op.scene;
			Engine.LoadScene(op.scene);
			op.progress = 1f; op.isDone = true;
		}
		internal static void Reset() { loads.Clear(); loadedLevelName = ""; }
	}

	public static class PlayerPrefs
	{
		/// <summary>The file that keeps the prefs: setting PLAYER_PREFS (default: a file under the system temp folder).</summary>
		public static string File = Environment.GetEnvironmentVariable("PLAYER_PREFS") ?? Path.Combine(Path.GetTempPath(), "unity-player", "playerprefs.json");
		static Dictionary<string, object> prefs;
		static Dictionary<string, object> Prefs
		{
			get
			{
				if (prefs == null)
				{
					prefs = new Dictionary<string, object>();
					if (System.IO.File.Exists(File))
						foreach (var kv in (Dictionary<string, object>)MiniJSON.Json.Deserialize(System.IO.File.ReadAllText(File))) prefs[kv.Key] = kv.Value;
				}
				return prefs;
			}
		}
		/// <summary>Drops what was read, so the next use reads the file again (a new launch).</summary>
		public static void Reload() { prefs = null; }
		/// <summary>
		/// Each set writes the whole file at once, where Unity keeps changes in memory until Save
		/// or quit.
		/// </summary>
		static void Set(string key, object v) { Prefs[key] = v; Save(); }
		public static void SetString(string key, string v) { Set(key, v); }
		public static void SetInt(string key, int v) { Set(key, (long)v); }
		public static string GetString(string key) { return GetString(key, ""); }
		public static string GetString(string key, string d) { return Prefs.TryGetValue(key, out var v) && v is string s ? s : d; }
		public static int GetInt(string key) { return GetInt(key, 0); }
		public static int GetInt(string key, int d) { return Prefs.TryGetValue(key, out var v) && v is long l ? (int)l : d; }
		public static bool HasKey(string key) { return Prefs.ContainsKey(key); }
		public static void DeleteKey(string key) { Prefs.Remove(key); Save(); }
		public static void DeleteAll() { Prefs.Clear(); Save(); }
		public static void Save()
		{
			Directory.CreateDirectory(Path.GetDirectoryName(Path.GetFullPath(File)));
			System.IO.File.WriteAllText(File, MiniJSON.Json.Serialize(Prefs));
		}
	}

	public enum TouchPhase { Began, Moved, Stationary, Ended, Canceled }
	public struct Touch
	{
		public Vector2 position;
		public TouchPhase phase;
	}

	public static class Input
	{
		static GameObject target;
		static int downFrame = -1, upFrame = -1;
		static float holdUntil;
		public static Vector3 mousePosition = new Vector3(Screen.width / 2, Screen.height / 2, 0);
		/// <summary>
		/// No touch is ever simulated: the count is always 0, while Unity counts the fingers on the
		/// screen.
		/// </summary>
		public static int touchCount { get { return 0; } }
		public static Touch GetTouch(int i) { throw new ArgumentException("Index out of bounds."); }
		public static bool GetMouseButtonDown(int button) { return button == 0 && Time.frameCount == downFrame; }
		public static bool GetMouseButtonUp(int button) { return button == 0 && Time.frameCount == upFrame; }
		/// <summary>Presses on the object in the next frame and releases it after the seconds held (next frame at least).</summary>
		public static void Tap(GameObject o, float seconds)
		{
			target = o;
			downFrame = Time.frameCount + 1;
			holdUntil = Time.realtimeSinceStartup + Engine.FrameTime + seconds;
			upFrame = int.MaxValue;
		}
		internal static void Release() { downFrame = upFrame = -1; }
		internal static void BeginFrame()
		{
			if (upFrame == int.MaxValue && Time.frameCount > downFrame && Time.realtimeSinceStartup >= holdUntil) upFrame = Time.frameCount;
		}
		/// <summary>True while a tap is pressed or not yet released.</summary>
		public static bool Busy { get { return upFrame == int.MaxValue || Time.frameCount < upFrame; } }
		internal static GameObject Target { get { return target != null && target.activeInHierarchy ? target : null; } }
	}

	public struct Ray
	{
		public Vector3 origin, direction;
		public Ray(Vector3 origin, Vector3 direction) { this.origin = origin; this.direction = direction; }
	}
	public struct RaycastHit
	{
		public Collider collider;
		public Transform transform { get { return collider == null ? null : collider.transform; } }
	}

	public static class Physics
	{
		public static bool Raycast(Ray ray, out RaycastHit hit, float distance, int mask)
		{
			var t = Input.Target;
			hit = new RaycastHit { collider = t == null ? null : t.GetComponent<Collider>() ?? t.AddComponent<BoxCollider>() };
			return t != null;
		}
	}

	public static class Debug
	{
		/// <summary>
		/// Always true here, whereas Unity gives false in a release build.
		/// </summary>
		public static bool isDebugBuild { get { return true; } }
		public static void Log(object message) { Console.WriteLine(message); }
		public static void Log(object message, Object context) { Log(message); }
		public static void LogWarning(object message) { Console.WriteLine("Warning: " + message); }
		public static void LogError(object message) { Console.WriteLine("Error: " + message); }
		public static void Break() { }
	}

	public static class Screen
	{
		public static int width = 640, height = 960;
	}

	public static class Resources
	{
		internal static Dictionary<string, Object> assets = new Dictionary<string, Object>();
		public static Object Load(string path) { return Load(path, typeof(GameObject)); }
		public static Object Load(string path, Type type)
		{
			// Unity returns null for a path with no asset; this stub makes a blank asset of the
			// requested type and caches it by type and path.
			if (!assets.TryGetValue(type + ":" + path, out var o))
			{
				var name = path.Split('/').Last();
				o = type == typeof(GameObject) ? Engine.BlankAsset(name) : (Object)Activator.CreateInstance(type);
				o.name = name;
				assets[type + ":" + path] = o;
			}
			return o;
		}
		public static T Load<T>(string path) where T : Object { return (T)Load(path, typeof(T)); }
	}

	public class AndroidJavaClass : IDisposable
	{
		/// <summary>Answers every call: (class name, method, arguments) -> result; set by the start.</summary>
		public static Func<string, string, object[], object> Handler = (c, m, a) => null;
		readonly string className;
		public AndroidJavaClass(string className) { this.className = className; }
		public void CallStatic(string method, params object[] args) { Handler(className, method, args); }
		public T CallStatic<T>(string method, params object[] args)
		{
			var r = Handler(className, method, args);
			return r == null ? default(T) : (T)Convert.ChangeType(r, typeof(T));
		}
		public void Dispose() { }
	}
}
