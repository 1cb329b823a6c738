/*
 * Tests the battle in two ways. Whole launches through Harness play a quest's battle event or a
 * battle the app opens, then check the printed output and saved prefs. Direct calls, some by
 * reflection into private members, reach SystemMain, Chara, CharaSkill, Square,
 * CharaEffectController and BattleLog. Quest and Battle build the launch input and weaken one
 * side's deck so the fight ends in the seconds waited. The direct tests start from Engine.Reset,
 * and Seeded also adds an AppCommon whose randomSeed is 1.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Text.Json.Nodes;
using System.Text.RegularExpressions;
using UnityEngine;
using Xunit;

/// <summary>The battle (issue 5): from a quest's battle event or opened by the app, skills, continue, retire, PvP and replay.</summary>
public class BattleTests : IDisposable
{
	readonly Harness game = new Harness();
	public void Dispose() { game.Dispose(); }

	const string Fight = "[{\"et\":\"b\",\"id\":101001,\"bt\":11}]";

	// A quest of one battle event in which one side is weak (a 10, h 100), or a battle the app opens (type 2, battle type bt).
	static string Quest(string weak, Action<JsonObject> change = null)
	{
		return Commands.Open("Quest", Commands.Quest(Fight, q => { Weaken(q, weak); change?.Invoke(q); }));
	}
	static string Battle(int bt, Action<JsonObject> change = null, string weak = null)
	{
		return Commands.Open("ShadowhazeBattle", Commands.Quest("[{\"et\":\"b\",\"id\":101001,\"bt\":" + bt + "}]", q => { q["type"] = 2; Weaken(q, weak); change?.Invoke(q); }));
	}
	static void Weaken(JsonObject q, string side)
	{
		// Any side other than "user" or "enemy", null included, gives no deck and so changes
		// nothing.
		var deck = side == "user" ? q["userData"]["deckData"] : side == "enemy" ? q["enemyData"]["101001"]["deckData"] : null;
		foreach (var c in deck?.AsArray() ?? new JsonArray()) { c["a"] = 10; c["h"] = 100; }
	}
	// The user's side hits for little (a 100); its first character also has a cheap third skill that hits every enemy for 5000.
	static void Skilled(JsonObject q)
	{
		foreach (var c in q["userData"]["deckData"].AsArray()) c["a"] = 100;
		var first = q["userData"]["deckData"][0];
		// The second skill becomes a copy of the first, id and details, and the third becomes
		// skill 1001 with the details below.
		first["sk2"] = first["sk1"].GetValue<int>();
		first["sk2d"] = first["sk1d"].DeepClone();
		first["sk3"] = 1001;
		first["sk3d"] = JsonNode.Parse("{\"n\":\"X 雷撃 Lv.1\",\"ty\":1,\"t1\":2,\"t2\":3,\"t3\":2,\"ef\":5000,\"tr\":0,\"rt\":0,\"sp\":10}");
	}
	/// <summary>
	/// Takes the argument of the first sendJsonDataToServer line; the greedy match runs to the last
	/// ')' before that line's newline.
	/// </summary>
	static string Sent(string output) { return Regex.Match(output, @"host: AppHelper\.sendJsonDataToServer\((.*)\)\n").Groups[1].Value; }

	[Fact]
	public void QuestBattleWonReturnsToTheQuestWithItsReward()
	{
		var output = game.Launch(Quest("enemy"), "wait 60", "screen");
		Assert.Contains("You Win", output);
		Assert.Contains("SceneManager.ChangeScene()", output.Substring(output.IndexOf("You Win")));
		Assert.Contains("Add Money : current = 0, add = 100, result = 100", output);
		Assert.Contains("UserStatusManager/cardText: 1", output);
	}

	[Fact]
	public void LostBattleOpensTheContinuePopupAndTheReplyRestartsItWithOneGoldLess()
	{
		var broke = game.Launch(Battle(11, q => q["userData"]["user"]["gold"] = 0, "user"), "wait 40", "tap BattleFinishLayer/DefetedPopup/ContinuePopup/ContinueYesBtn", "tap BattleFinishLayer/DefetedPopup/MedallionPopup/MedallionYesBtn",
			Commands.Open("Continue", "{\"gold\":5}"), "screen");
		// With 0 gold, the app opens the Continue view with 5 gold; it must close with 1, and the
		// popup must show 5 medals.
		Assert.Contains("host: AppHelper.closeUnityViewComplete(\"Continue\", 1)", broke);
		Assert.Contains("DefetedPopup/ContinueText: 所持レギオンメダル：5枚", broke);

		var lost = game.Launch(Quest(null, q => { foreach (var c in q["userData"]["deckData"].AsArray()) c["h"] = 100; }), "wait 60", "screen", "tap BattleFinishLayer/DefetedPopup/ContinuePopup/ContinueYesBtn",
			"SceneManager ReceiveJsonDataFromServer {\"returnCode\":\"OK\",\"continue\":{\"useGold\":1}}", "wait 1", "screen");
		var popup = lost.Substring(lost.IndexOf("You Lose"));
		Assert.Contains("DefetedPopup/ContinueText: 所持レギオンメダル：99枚", popup);
		Assert.Single(Regex.Matches(popup.Substring(0, popup.IndexOf("ContinueYesBtn")), "stopBGM"));
		Assert.Contains("sendJsonDataToServer({\"continue\":{\"k\":\"QUEST_KEY_1\",\"useGold\":0},\"url\":\"/ajax/quest/continue\"})", lost);
		// The restarted battle is the part after the last BattleFinishLayer screen dump, where
		// three fighters show 100 of 1000 HP.
		var restarted = lost.Substring(lost.LastIndexOf("screen: BattleFinishLayer"));
		Assert.Equal(3, Regex.Matches(restarted, @"hpText: 100/1000").Count);
		var saved = JsonNode.Parse(game.Saved("QuestData:playData"));
		// The popup showed 99 medals, and the saved play data keeps 98, one less.
		Assert.Equal(98, (int)saved["ownGold"]);
		// Each surviving enemy gets back half of what it had lost: a saved 400 HP shows as (1000 +
		// 400) / 2 = 700/1000.
		foreach (var e in new[] { "e1", "e2", "e3" }.Where(e => (int)saved["hp"][e] > 0))
			Assert.Contains("hpText: " + (1000 + (int)saved["hp"][e]) / 2 + "/1000", restarted);
	}

	[Fact]
	public void FrontsAnEvenNumberOfColumnsApartStillMeetAndFight()
	{
		// fn counts up from 4 through the user's deck.
		var output = game.Launch(Quest("enemy", q => { int fn = 4; foreach (var c in q["userData"]["deckData"].AsArray()) c["fn"] = fn++; }), "wait 60");
		Assert.Contains("You Win", output);
	}

	const string Retire = @"host: AppHelper\.sendJsonDataToServer\(.*""ret"":2";

	[Fact]
	public void PauseAndTheRetireConfirmationsSendTheRetireOnce()
	{
		var lost = game.Launch(Battle(11, null, "user"), "wait 40", "tap BattleFinishLayer/DefetedPopup/ContinuePopup/ContinueNoBtn", "tap BattleFinishLayer/DefetedPopup/RetirePopup/RetireYesBtn2", "wait 3");
		Assert.Single(Regex.Matches(lost, Retire));

		var paused = game.Launch(Quest(null), "wait 25", "SceneManager PushedBackButton", "screen", "tap SystemMain/Pause/RetireBtn", "tap SystemMain/Pause/Confirm/RetireYesBtn", "wait 5");
		Assert.Contains("Pause/QuestTitle: はじまりの森", paused);
		Assert.Single(Regex.Matches(paused, Retire));
	}

	[Fact]
	public void TappedSkillTakesEffectAndThePvpResultsReplayEndsWithTheSameWinner()
	{
		// The label check shows that SkillBtn2 carries the third skill; the result sent must be a
		// win that leaves all three enemies at 0 HP.
		var pvp = game.Launch(Battle(21, Skilled), "wait 5", "tap CharaStatus", "wait 1", "screen", "tap SkillBtn2", "wait 40");
		Assert.Contains("SkillBtn2/Label: X 雷撃 Lv.1", pvp);
		var sent = JsonNode.Parse(Sent(pvp));
		Assert.Equal(1, (int)sent["result"]["ret"]);
		Assert.Equal(0, (int)sent["result"]["hp"]["e1"] + (int)sent["result"]["hp"]["e2"] + (int)sent["result"]["hp"]["e3"]);
		var replay = sent["replay"];
		Assert.Equal(0, (int)replay["winnerSide"]);
		// The replay holds exactly one user action, whose value is the skill id 1001.
		Assert.Equal("1001", (string)replay["userAction"].AsObject().Single().Value["actionValue"]);

		// Battle type 121 replays the saved replay, which must end with side 0 winning and send no
		// result; type 51 must close as the Opening view.
		var again = game.Launch(Battle(121, q => { Skilled(q); q["replayData"] = replay.DeepClone(); }), "wait 40");
		Assert.Contains("{\"winnerSide\":\"0\"", again);
		Assert.Contains("host: AppHelper.closeUnityViewComplete(\"Replay\", 0)", again);
		Assert.DoesNotContain("sendJsonDataToServer", again);

		Assert.Contains("host: AppHelper.closeUnityViewComplete(\"Opening\", 0)", game.Launch(Battle(51, null, "user"), "wait 40"));
	}

	// The rules the fight rests on, called on the game's own classes.
	static readonly BindingFlags Private = BindingFlags.Instance | BindingFlags.NonPublic;
	static AppCommon Seeded()
	{
		Engine.Reset();
		var app = Engine.Blank("AppCommon").AddComponent<AppCommon>();
		app.randomSeed = 1;
		return app;
	}
	static Chara Fighter(string id, int side, int posX, int h = 1000, int pr = 1)
	{
		return new Chara { id = id, side = side, posX = posX, h = h, hm = 1000, a = 1000, s = 3, pr = pr };
	}

	[Fact]
	public void DamageIsARollOfTheAttackRaisedOrLoweredByAFifthByTheElementCycleAndByHalfOnACritical()
	{
		var app = Seeded();
		var calc = typeof(SystemMain).GetMethod("calcDamage", Private);
		// randomValue is reset to 0 before each call, so every damage uses the same roll as the
		// one drawn below.
		Func<int, int, bool, int> damage = (from, to, critical) =>
		{
			app.randomValue = 0;
			return (int)calc.Invoke(new SystemMain(), new object[] { Fighter("a", 0, 2, pr: from), Fighter("b", 1, 3, pr: to), critical });
		};
		app.randomValue = 0;
		// plain uses integer math: a roll of 30 gives 1000 * 30 / 100 = 300.
		int roll = app.getRandomNumber(25, 41), plain = 1000 * roll / 100;
		Assert.Equal(plain, damage(1, 1, false));
		foreach (var pair in new[] { (1, 2), (2, 3), (3, 1) })
		{
			// In the cycle 1→2→3→1, the element ahead of its target deals plain × 1.2 and the
			// reverse deals plain × 0.8; with plain 300, that is 360 and 240.
			Assert.Equal((int)(plain * 1.2f), damage(pair.Item1, pair.Item2, false));
			Assert.Equal((int)(plain * 0.8f), damage(pair.Item2, pair.Item1, false));
		}
		// A critical between equal elements deals plain × 1.5, so 450 when plain is 300.
		Assert.Equal((int)(plain * 1.5f), damage(2, 2, true));
	}

	[Fact]
	public void BuffsRunOutAfterTheirTurnsButTheOrbBonusStays()
	{
		Engine.Reset();
		var chara = Engine.Blank("Chara").AddComponent<Chara>();
		Engine.Step();
		chara.a = 1000;
		Chara.UpdateBufByOrbBonus(chara.aBuf, 4);
		Chara.UpdateBufByActiveSkill(chara.aBuf, 30, 2);
		Chara.UpdateBufByActiveSkill(chara.dBuf, 20, 1);
		// An attack of 1000 with the 30 skill buff and the orb bonus of 4 gives 1340, so both act
		// as percentages of 1000.
		Assert.Equal(1340, chara.calcCurrentAttack());
		Assert.Equal(20, chara.calcCurrentDamageCorrection());
		chara.decrementEffectTurn();
		// After one turn the two-turn attack buff stays, while the one-turn correction of 20 is
		// gone.
		Assert.Equal(1340, chara.calcCurrentAttack());
		Assert.Equal(0, chara.calcCurrentDamageCorrection());
		chara.decrementEffectTurn();
		// After the second turn only the orb bonus is left: 1000 + 4 % = 1040.
		Assert.Equal(1040, chara.calcCurrentAttack());
	}

	[Fact]
	public void SkillsTargetTheEnemySidePreferringTheDamagedAndHealTheMostHurtAlly()
	{
		Seeded();
		var user = Fighter("u", 0, 2);
		// Side 0 holds the user and two hurt allies (400 and 700 of 1000 HP); side 1 holds two
		// full enemies and one at 0 HP.
		var all = new List<Chara> { user, Fighter("hurt", 0, 1, 400), Fighter("low", 0, 2, 700), Fighter("e1", 1, 7), Fighter("e2", 1, 7), Fighter("dead", 1, 8, 0) };
		Func<int, int, int, int, string[]> targets = (id, t1, t2, t3) => CharaSkill.GetSkillEffect(all, user,
			new Chara.SkillDetail(id, new Dictionary<string, object> { { "n", "X Y Lv.1" }, { "ty", 1 }, { "t1", t1 }, { "t2", t2 }, { "t3", t3 }, { "ef", 10 }, { "tr", 2 }, { "rt", 0 }, { "sp", 10 } }))
			.Select(e => e.ucId).ToArray();
		// Skill 601 reaches both living enemies and leaves out the one at 0 HP; with t3 at 1 it
		// reaches none.
		Assert.Equal(new[] { "e1", "e2" }, targets(601, 2, 1, 2));
		Assert.Empty(targets(601, 2, 1, 1));
		all[4].h = 900;
		// Once e2 is down to 900 HP, a t2 of 3 picks it alone.
		Assert.Equal(new[] { "e2" }, targets(601, 2, 3, 1));
		// Skill 101 picks the ally with the least HP, and skill 301 with a t3 of 3 picks the user.
		Assert.Equal(new[] { "hurt" }, targets(101, 1, 3, 1));
		Assert.Equal(new[] { "u" }, targets(301, 1, 1, 3));
	}

	[Fact]
	public void ASkillHitReleasesTheStepOnceItsLastDamageLandedAndFlarePlaysOnePillarAtATime()
	{
		Seeded();
		var square = Engine.Blank("square00").AddComponent<Square>();
		var from = Engine.Blank("From").AddComponent<Chara>();
		var to = Engine.Blank("To").AddComponent<Chara>();
		Engine.Step();
		foreach (var skill in new[] { (1101, "fireDamage"), (1201, "beamDamage"), (1401, "singleAttack1") })
		{
			to.h = to.hm = 1000;
			int seen = 0;
			// The callback records the target's HP when it runs; 600 after 400 damage on 1000
			// shows it ran only once the damage had landed.
			square.ReceiveSkill(skill.Item1, skill.Item2, 400, "400", 0, from, to, () => seen = to.h);
			Engine.Step();
			Assert.True(Engine.AllObjects().Count(g => g.name.StartsWith("SkillPillarOfFire")) < 2);
			for (int i = 0; i < 90; i++) Engine.Step();
			Assert.Equal(600, seen);
		}
	}

	[Fact]
	public void StrikesScatterTheirOwnCopyAndLeaveThePrefabsLayout()
	{
		Seeded();
		Engine.Blank("CameraManager").AddComponent<CameraManager>();
		var effects = Engine.Blank("CharaEffects").AddComponent<CharaEffectController>();
		Func<string, Transform> part = name => ((GameObject)Resources.Load("Prefabs/Skill/" + name)).transform.Find("Part");
		// Both prefabs' Part children get the same position; after the strikes play, the prefabs
		// must still hold it.
		part("SkillAttack1").localPosition = part("SkillAttack3").localPosition = new Vector3(1, 2, 3);
		effects.PlayAnimation("SkillSingleAttack1", 0, false);
		effects.PlayAnimation("SkillSingleAttack3", 0, false);
		for (int i = 0; i < 45; i++) Engine.Step();
		Assert.Equal(new Vector3(1, 2, 3), part("SkillAttack1").localPosition);
		Assert.Equal(new Vector3(1, 2, 3), part("SkillAttack3").localPosition);
	}

	[Fact]
	public void TheBattleLogKeepsThePlayersHitPoints()
	{
		var log = new BattleLog();
		log.SetUserHp("1", 300);
		Assert.Contains("\"userHp\":{\"1\":300}", log.GetBattleLogJson());
	}

	[Fact]
	public void EachRoundAFighterActsItsSpeedLessTwoTimesAndSpeedTwoEveryOtherRound()
	{
		Seeded();
		var main = new SystemMain();
		var charas = (List<Chara>)typeof(SystemMain).GetField("charaList", Private).GetValue(main);
		charas.AddRange(new[] { 4, 3, 2 }.Select((s, i) => { var c = Fighter("s" + s, 0, i); c.s = s; return c; }));
		var order = (List<Chara>)typeof(SystemMain).GetField("charaTurnOrderList", Private).GetValue(main);
		var counts = new List<string>();
		for (int round = 0; round < 3; round++)
		{
			typeof(SystemMain).GetMethod("determineTurnOrder", Private).Invoke(main, null);
			counts.Add(string.Join(",", charas.Select(c => order.Count(o => o == c))));
		}
		// Per round, speed 4 acts twice and speed 3 once, while speed 2 acts only in the second of
		// the three rounds.
		Assert.Equal(new[] { "2,1,0", "2,1,1", "2,1,0" }, counts);
	}
}
