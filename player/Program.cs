// The start: plays Unity's part (boot scene, scene builder, frames, taps) and the native app's part (its
// commands to "SceneManager", its answers to AndroidJavaClass calls). shared/DESIGN.md, "The start".
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using UnityEngine;

public static class Program
{
	// Each scene's roots: a name starts a root, the types after it are the scripts it carries.
	static readonly Dictionary<string, object[]> Scenes = new Dictionary<string, object[]>
	{
		{ "Blank", new object[] { "BlankManager", typeof(BlankManager) } },
		{ "Quest", new object[] { "QuestController", typeof(QuestMain), "SystemCommon", typeof(SystemCommon), "AppCommon", typeof(AppCommon),
			"DeckManager", typeof(DeckManager), "FieldManager", typeof(FieldManager), "ProgressManager", typeof(ProgressManager),
			"UserStatusManager", typeof(UserStatusManager), "MessagePopupManager", typeof(MessagePopupManager), "Shutter", typeof(Shutter),
			"WindowFilter", typeof(WindowFilter), "MainLayer", "Cameras", "CharaFrame1", "CharaFrame2", "CharaFrame3", "CharaFrame4", "CharaFrame5", "CharaFrame6", "OrbInfo", "PauseLayer", "Popup", "Title", "BattleEffect", "UICamera" } },
		{ "ShadowhazeBattle", new object[] { "SystemCommon", typeof(SystemCommon), "AppCommon", typeof(AppCommon),
			"MessagePopupManager", typeof(MessagePopupManager), "Background", "BackgroundLayer", "BattleFinishLayer", "BattleInfoLayer", "BattleTitleLayer",
			"BattleWindow", "CharaStatusBoard", "FilterLayer", "Grid", "Name", "NameEnemy", "NameEnemyShadow", "NameShadow", "CameraManager",
			"Fade", typeof(Filter), "FilterLayer/Filter", typeof(Filter), "BattleFinishLayer/WinEffect", typeof(WinEffect), "SystemMain", typeof(SystemMain) }.Concat(Enumerable.Range(0, 30).Select(i => (object)("square" + i / 10 + i % 10))).ToArray() },
		{ "MiniGame1", new object[] { "GameController", typeof(MiniGame1Main), (Action<GameObject>)FairyPrefabs, "SystemCommon", typeof(SystemCommon), "GameLayer", (Action<GameObject>)ShutterController, "TutorialImg", "GameCamera" } },
		{ "MiniGame2", new object[] { "GameController", typeof(MiniGame2Main), (Action<GameObject>)GuillotineBlades, "SystemCommon", typeof(SystemCommon), "GameLayer", (Action<GameObject>)ShutterController, "TutorialImg", "GameCamera" } },
		{ "MiniGame3", new object[] { "GameController", typeof(MiniGame3Main), "SystemCommon", typeof(SystemCommon), "GameLayer", (Action<GameObject>)ShutterController, "TutorialImg", "GameCamera" } },
		{ "Result", new object[] { "Result", typeof(ResultController), (Action<GameObject>)ResultLayouts, "ResultCommon", typeof(ResultCommon) } },
	};

	static string Setting(string name, string fallback) { return Environment.GetEnvironmentVariable(name) ?? fallback; }

	static void BuildScene(string scene)
	{
		GameObject root = null;
		object[] table;
		if (!Scenes.TryGetValue(scene, out table)) { UnityEngine.Debug.LogError("no scene " + scene); return; }
		foreach (var item in table)
		{
			if (item is string name) root = name.Contains("/") ? GameObject.Find(name) : Engine.Blank(name);
			else if (item is Action<GameObject> setUp) setUp(root);
			else root.AddComponent((Type)item);
		}
	}

	// The fairy and skull prefabs: assets carrying Fairy and Skull, which MiniGame1_Active asks for as FairyBase.
	static void FairyPrefabs(GameObject root)
	{
		var main = root.GetComponent<MiniGame1Main>();
		(main.m_Fairy_Prefab = Resources.Load<GameObject>("Fairy")).AddComponent<Fairy>();
		(main.m_Skall_Prefab = Resources.Load<GameObject>("Skull")).AddComponent<Skull>();
	}

	// Each guillotine's "Pos", whose x the bar follows, hangs below the blade's pivot, so the swing moves the bar.
	static void GuillotineBlades(GameObject root)
	{
		var main = root.GetComponent<MiniGame2Main>();
		foreach (var blade in new[] { main.guillotine1, main.guillotine2, main.guillotine3 }) blade.transform.Find("Pos").localPosition = new Vector3(0f, -300f, 0f);
	}

	// The shutter sends ChangeState to the minigame's controller.
	static void ShutterController(GameObject layer)
	{
		layer.transform.Find("ShakeLayer/Shutter").gameObject.AddComponent<MiniGameShutter>().m_Controller = GameObject.Find("GameController");
	}

	// The result layers: each layout (animElements, skipElements) lies in its wrapper, the skip one starts hidden,
	// and its OK button is the "ResultYesBtn" collider that ResultController answers.
	static void ResultLayouts(GameObject root)
	{
		var result = root.GetComponent<ResultController>();
		foreach (var layer in new Component[] { result.QuestResultLayer.GetComponent<QuestResult>(), result.BattleResultLayer.GetComponent<BattleResult>() })
			foreach (var group in new[] { "animElements", "skipElements" })
			{
				dynamic elements = layer.GetType().GetField(group).GetValue(layer);
				elements.wrapper = layer.transform.Find(group).gameObject;
				elements.wrapper.SetActive(group == "animElements");
				elements.okBtnObject.name = "ResultYesBtn";
			}
	}

	// The sound list is data, not art: a line of type, key, asset path and volume for each sound src/ plays.
	static void LoadSoundList()
	{
		const System.Reflection.BindingFlags Private = System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.NonPublic;
		var list = new SoundList();
		typeof(SoundList).GetField("m_Param", Private).SetValue(list, File.ReadLines(System.IO.Path.Combine(AppContext.BaseDirectory, "SoundList.tsv"))
			.Select(line => line.Split('\t')).Select(p => new SoundList.InnerClass { SoundType = (SoundList.SOUND_TYPE)Enum.Parse(typeof(SoundList.SOUND_TYPE), p[0]),
				SoundKey = p[1], AssetPath = p[2], Volume = float.Parse(p[3], System.Globalization.CultureInfo.InvariantCulture) }).ToArray());
		typeof(SoundManager).GetField("m_SoundList", Private).SetValue(Resources.Load<GameObject>("Prefabs/SoundManager").AddComponent<SoundManager>(), list);
	}

	// The native app: prints each call and answers the getters from settings.
	static object Host(string className, string method, object[] args)
	{
		Console.WriteLine("host: " + className.Split('.').Last() + "." + method + "(" + string.Join(", ", args.Select(Show)) + ")");
		switch (method)
		{
			case "getBaseUrl": return Setting("BASE_URL", "http://127.0.0.1:8000/");
			case "getImageBaseUrl": return Setting("IMAGE_BASE_URL", "http://127.0.0.1:8000/");
			case "getVersionCode": return int.Parse(Setting("VERSION_CODE", "1"));
		}
		return null;
	}
	static string Show(object a)
	{
		var s = a as string;
		return s == null ? Convert.ToString(a, System.Globalization.CultureInfo.InvariantCulture) : s.StartsWith("{") || s.StartsWith("[") ? s : "\"" + s + "\"";
	}

	/// <summary>Boots the game as the app's first scene holds it and runs the commands.</summary>
	public static void Run(IEnumerable<string> commands)
	{
		Engine.Reset();
		PlayerPrefs.Reload();
		Engine.SceneBuilder = BuildScene;
		AndroidJavaClass.Handler = Host;
		Resources.Load<GameObject>("Controller/WebRequest").AddComponent<HTTP>();
		LoadSoundList();
		var boot = Engine.Blank("SceneManager");
		boot.AddComponent<SceneManager>();
		boot.AddComponent<QuestData>();
		boot.AddComponent<BkBtnController>();
		var web = Engine.Blank("WebRequest");
		web.AddComponent<HTTP>();
		UnityEngine.Object.DontDestroyOnLoad(web);
		Engine.Step();
		foreach (var line in commands)
		{
			var words = line.Trim().Split(new[] { ' ' }, 3);
			if (words[0] == "" || words[0].StartsWith("#")) continue;
			try { Do(words); }
			catch (Exception ex) { Console.WriteLine("command failed: " + line + ": " + ex.Message); }
		}
	}

	static void Do(string[] words)
	{
		switch (words[0])
		{
			case "SceneManager":
				GameObject.Find("SceneManager").SendMessage(words[1], words.Length > 2 ? words[2] : "");
				Engine.Step();
				break;
			case "tap":
				var target = Find(words[1]);
				if (target == null) { Console.WriteLine("tap: no object " + words[1]); return; }
				Input.Tap(target, words.Length > 2 ? float.Parse(words[2], System.Globalization.CultureInfo.InvariantCulture) : 0f);
				do Engine.Step(); while (Input.Busy);
				Engine.Step();
				break;
			case "wait":
				var frames = (int)Math.Round(float.Parse(words[1], System.Globalization.CultureInfo.InvariantCulture) / Engine.FrameTime);
				for (int i = 0; i < frames; i++) Engine.Step();
				break;
			case "screen":
				foreach (var t in UnityEngine.Object.FindObjectsOfType(typeof(TextMesh)).Cast<TextMesh>()) Console.WriteLine("screen: " + Path(t.transform) + ": " + t.text);
				foreach (var t in UnityEngine.Object.FindObjectsOfType(typeof(exSpriteFont)).Cast<exSpriteFont>()) Console.WriteLine("screen: " + Path(t.transform) + ": " + t.text);
				break;
			default:
				Console.WriteLine("unknown command: " + words[0]);
				break;
		}
	}

	static string Path(Transform t) { return t.parent == null ? t.name : Path(t.parent) + "/" + t.name; }

	// The object at that path (or ending in it), if active; else, below a root that exists, the blank one the scene would hold there.
	static GameObject Find(string path)
	{
		var held = Engine.AllObjects().Where(g => ("/" + Path(g.transform)).EndsWith("/" + path)).ToList();
		if (held.Count > 0) return held.FirstOrDefault(g => g.activeInHierarchy);
		var root = path.Contains("/") ? GameObject.Find(path.Split('/')[0]) : null;
		return root == null ? null : root.transform.Find(path.Substring(path.IndexOf('/') + 1))?.gameObject;
	}

	static void Main(string[] args)
	{
		Run(args.Length > 0 ? File.ReadLines(args[0]) : ReadStdin());
	}
	static IEnumerable<string> ReadStdin()
	{
		string line;
		while ((line = Console.ReadLine()) != null) yield return line;
	}
}
