/*
 * Plays minigames 1 to 3 from a quest's minigame events through Harness, with timed taps, and
 * checks the single result the quest sends. Won expects one chest item and one more orb. Lost
 * expects equal HP for all three characters, no treasure and one orb fewer. Quest builds the
 * events and sets the user's orbs for the game's id, and PickChest waits, taps a chest and waits
 * again. Other tests reach the running game's objects, its private fields or its UniqueRandom type
 * directly.
 */
using System;
using System.Linq;
using System.Reflection;
using System.Collections.Generic;
using System.Text.Json.Nodes;
using UnityEngine;
using Xunit;

/// <summary>Minigames 1-3 from a quest's "mg" event: won by taps or lost, the chest, the orbs and HP, back to the quest.</summary>
public class MiniGameTests : IDisposable
{
	readonly Harness game = new Harness();
	public void Dispose() { game.Dispose(); }

	// A quest of minigame events of this game (its orb type the same), with this many orbs of it and these changes; the chests hold items 61-63.
	static string Quest(int id, int orbs, int events = 1, Action<JsonObject> change = null)
	{
		var mg = "{\"et\":\"mg\",\"id\":" + id + ",\"p\":" + id + ",\"treasures\":[" + string.Join(",", new[] { 61, 62, 63 }.Select(i => "{\"type\":\"i\",\"id\":" + i + ",\"num\":1,\"name\":\"Item" + i + "\"}")) + "]}";
		return Commands.Open("Quest", Commands.Quest("[" + string.Join(",", Enumerable.Repeat(mg, events)) + "]", q => { q["userData"]["orbData"][id.ToString()] = orbs; change?.Invoke(q); }));
	}
	static string[] Repeat(int n, params string[] commands) { return Enumerable.Repeat(commands, n).SelectMany(c => c).ToArray(); }
	static readonly string[] PickChest = { "wait 5", "tap Box2", "wait 25" };

	// The quest's result as sent when the walk goes on to the clear after the minigame.
	static string Result(string output) { return output.Split('\n').Single(l => l.StartsWith("host: AppHelper.sendJsonDataToServer(")); }
	static void Won(string output, int id)
	{
		Assert.Contains("host: AppHelper.miniGameFinished(True)", output);
		// Result needs exactly one sendJsonDataToServer line; the item must be one of 61 to 63,
		// and the game's orb count goes up by one.
		Assert.Matches("\"treasures\":\\[\\{\"type\":\"i\",\"id\":6[123],\"num\":1\\}\\],.*\"orbNum\":\\{\"" + id + "\":1\\}", Result(output));
	}
	static void Lost(string output, int id, int hp)
	{
		Assert.Contains("host: AppHelper.miniGameFinished(False)", output);
		// Result needs exactly one sendJsonDataToServer line; the three HP values must all equal
		// hp.
		Assert.Matches("\"hp\":\\{\"1\":" + hp + ",\"2\":" + hp + ",\"3\":" + hp + "\\},.*\"treasures\":\\[\\],.*\"orbNum\":\\{\"" + id + "\":-1\\}", Result(output));
	}

	[Fact]
	public void FairiesCaughtWinAChestAndAnOrb()
	{
		// After 22.5 seconds the game is running; five fairies are then tapped 1.7333 seconds
		// apart.
		Won(game.Launch(new[] { Quest(1, 0), "wait 22.5" }.Concat(Repeat(5, "tap Fairy(Clone)/Glass", "wait 1.7333")).Concat(PickChest).ToArray()), 1);
	}

	[Fact]
	public void AFairyThatGetsAwayLosesAnOrbAndHp()
	{
		// With no taps, the game is lost and each character ends at 900 HP.
		Lost(game.Launch(Quest(1, 10), "wait 60"), 1, 900);
	}

	[Fact]
	public void TapsWhileTheBladesAreClearWin()
	{
		Won(game.Launch(new[] { Quest(2, 0), "wait 23.5" }.Concat(Repeat(3, "tap GameLayer/TapButton", "wait 0.9")).Concat(PickChest).ToArray()), 2);
	}

	[Fact]
	public void ATapUnderABladeLoses()
	{
		// A tap at 23.1 seconds falls under a blade, and each character ends at 950 HP.
		Lost(game.Launch(Quest(2, 3), "wait 23.1", "tap GameLayer/TapButton", "wait 40"), 2, 950);
	}

	[Fact]
	public void FlashTapsDefeatTheMonsterAndThePlayTimeIsOnTheGamesClock()
	{
		var output = game.Launch(new[] { Quest(3, 17), "wait 22.5" }.Concat(Repeat(110, "tap Bg/Flash")).Concat(new[] { "wait 5", "screen", "tap Box2", "wait 25" }).ToArray());
		Won(output, 3);
		// The play time is shown and sent as 7 seconds with two decimals.
		Assert.Matches(@"PlayTime: <i>7\.\d\d</i>", output);
		Assert.Matches("\"minigameData\":\\{\"3\":\\[\"7\\.\\d\\d\"\\]\\}", Result(output));
	}

	[Fact]
	public void TwoFairiesOnScreenEachTimeTheirOwnCatch()
	{
		game.Launch(Quest(1, 0), "wait 22.5");
		var main = GameObject.Find("GameController").GetComponent<MiniGame1Main>();
		var fairies = main.GameLayer.GetComponentsInChildren<FairyBase>(false).ToList();
		// A second fairy is made from the prefab and started next to the game's own fairy.
		var second = ((GameObject)UnityEngine.Object.Instantiate(main.m_Fairy_Prefab)).GetComponent<FairyBase>();
		second.Init();
		second.StartAnim(main.genParam());
		for (int i = 0; i < 10; i++) Engine.Step();
		Assert.Single(fairies).OnTouched();
		second.OnTouched();
		var times = (List<long>)typeof(MiniGame1Main).GetField("playTimes", BindingFlags.Instance | BindingFlags.NonPublic).GetValue(main);
		Assert.Equal(2, times.Count);
		// The game's own fairy, touched first, must record the larger time, and both times must be
		// above 300.
		Assert.True(times[0] > times[1] && times[1] > 300, string.Join(",", times));
	}

	[Fact]
	public void TheShakeLayerKeepsItsPlaceUnderAGameLayerOffTheOrigin()
	{
		game.Launch(Quest(3, 5), "wait 22.5");
		var layer = GameObject.Find("GameLayer/ShakeLayer").transform;
		// The parent moves off the origin; the shake layer's local y and z must stay 0 over the
		// next steps.
		layer.parent.position = new Vector3(0f, 100f, -50f);
		for (int i = 0; i < 4; i++) Engine.Step();
		Assert.Equal((0f, 0f), (layer.localPosition.y, layer.localPosition.z));
	}

	[Fact]
	public void TheMeterRunningOutLoses()
	{
		Lost(game.Launch(Quest(3, 5), "wait 60"), 3, 950);
	}

	[Fact]
	public void ABestTimeIsAddedToThoseOfAResumedQuest()
	{
		// The first launch plays the first of two minigames; the second launch resumes the saved
		// quest and plays the other, whose result must list both times.
		game.Launch(new[] { Quest(3, 17, 2), "wait 14.5" }.Concat(Repeat(85, "tap Bg/Flash")).Concat(new[] { "wait 5", "tap Box2", "wait 15" }).ToArray());
		var resumed = game.Launch(new[] { "SceneManager ResumeUnityView", "wait 2", "tap Resume_btnOkBtn", "wait 12.8667" }.Concat(Repeat(95, "tap Bg/Flash")).Concat(PickChest).ToArray());
		Assert.Matches("\"minigameData\":\\{\"3\":\\[\"[0-9.]+\",\"[0-9.]+\"\\]\\}", Result(resumed));
	}

	// The first game's chest heals 30 % (500 of 1000 HP become 800), then the second game is lost: its penalty cuts the healed HP.
	[Fact]
	public void AnHpChestHealsAndALostGameThenCutsTheHealedHp()
	{
		var quest = Quest(3, 17, 2, q =>
		{
			foreach (var t in q["questData"]["events"][0]["treasures"].AsArray()) { t["type"] = "hp"; t["rate"] = 30; }
			foreach (var c in q["userData"]["deckData"].AsArray()) c["h"] = 500;
		});
		var output = game.Launch(new[] { quest, "wait 14.5" }.Concat(Repeat(110, "tap Bg/Flash")).Concat(new[] { "wait 5", "tap Box2", "wait 75" }).ToArray());
		// After the heal each character has 800 HP; the lost second game leaves each at 600.
		Assert.Contains("\"hp\":{\"1\":600,\"2\":600,\"3\":600}", Result(output));
	}

	[Fact]
	public void UniqueRandomDrawsEachValueOnceAndAnyFirst()
	{
		var type = typeof(OrbManager).Assembly.GetType("UniqueRandom");
		var urand = type.GetMethod("Urand");
		var firsts = Enumerable.Range(0, 300).Select(_ =>
		{
			var rand = Activator.CreateInstance(type, 0, 2);
			var draws = Enumerable.Range(0, 4).Select(i => (int)urand.Invoke(rand, null)).ToArray();
			// The first three draws from the range 0 to 2 are 0, 1 and 2 in some order, and the
			// fourth draw is -1.
			Assert.Equal(new[] { 0, 1, 2, -1 }, draws.Take(3).OrderBy(d => d).Append(draws[3]));
			return draws[0];
		});
		// Over 300 fresh instances, each of 0, 1 and 2 must come first at least once.
		Assert.Equal(new[] { 0, 1, 2 }, firsts.Distinct().OrderBy(d => d));
	}
}
