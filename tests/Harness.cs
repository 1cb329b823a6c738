using System;
using System.Collections.Generic;
using System.IO;
using UnityEngine;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

/// <summary>Drives the start in-process: each Launch is a new launch of the app on the same saved prefs.</summary>
public class Harness : IDisposable
{
	public readonly string Dir = Path.Combine(Path.GetTempPath(), "player-test-" + Guid.NewGuid().ToString("N"));

	public Harness()
	{
		Directory.CreateDirectory(Dir);
		PlayerPrefs.File = Path.Combine(Dir, "prefs.json");
		Environment.SetEnvironmentVariable("VERSION_CODE", null);
	}

	/// <summary>Runs the commands after a fresh boot and gives what the program printed.</summary>
	public string Launch(params string[] commands)
	{
		var output = new StringWriter();
		var console = Console.Out;
		Console.SetOut(output);
		try { Program.Run(commands); }
		finally { Console.SetOut(console); }
		return output.ToString();
	}

	/// <summary>The saved PlayerPrefs as the game wrote them.</summary>
	public string Saved(string key) { PlayerPrefs.Reload(); return PlayerPrefs.GetString(key, null); }

	public void Dispose() { Directory.Delete(Dir, true); }
}

/// <summary>The app's commands, made from tests/data/quest.json.</summary>
public static class Commands
{
	static string Data(string name) { return File.ReadAllText(Path.Combine(AppContext.BaseDirectory, "data", name)); }

	/// <summary>The quest of tests/data/quest.json with these events (a JSON array) and these changes to its root.</summary>
	public static string Quest(string events, Action<System.Text.Json.Nodes.JsonObject> change = null)
	{
		var root = System.Text.Json.Nodes.JsonNode.Parse(Data("quest.json"));
		var quest = root["quest"].AsObject();
		quest["questData"]["events"] = System.Text.Json.Nodes.JsonNode.Parse(events);
		quest["questData"]["eventNum"] = quest["questData"]["events"].AsArray().Count;
		change?.Invoke(quest);
		return root.ToJsonString();
	}

	public static string Open(string scene, string param)
	{
		return "SceneManager OpenUnityView " + new System.Text.Json.Nodes.JsonObject { ["scene"] = scene, ["param"] = param }.ToJsonString();
	}
}
