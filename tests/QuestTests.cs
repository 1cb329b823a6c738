/*
 * Scripted quest sessions are run through the harness and checked against the text it returns:
 * host messages, screen dumps, logs and the values it has saved. Each test builds the quest to
 * open with Commands.Quest, optionally editing the quest JSON through a callback, then feeds
 * Launch a script of waits, taps and scene messages. Tests that launch twice on one harness count
 * on the game state left by the first launch, so the second script resumes or replaces that quest.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Xunit;

public class QuestTests : IDisposable
{
	readonly Harness game = new Harness();
	public void Dispose() { game.Dispose(); }

	const string Rewards = "[{\"et\":\"m\",\"num\":100},{\"et\":\"i\",\"id\":60,\"num\":1},{\"et\":\"c\",\"id\":1000001,\"ev\":1,\"num\":1}]";
	static readonly string Open = Commands.Open("Quest", Commands.Quest(Rewards));
	const string Sent = "host: AppHelper.sendJsonDataToServer({\"result\":";

	[Fact]
	public void RewardQuestWalksToItsClearAndSendsTheResult()
	{
		// The "playBGM" assertion below checks that no background music call appears anywhere in
		// this run.
		var output = game.Launch(Open, "wait 40");
		Assert.DoesNotContain("playBGM", output);
		// If nothing was sent, IndexOf returns -1, Substring throws and the test fails.
		var result = output.Substring(output.IndexOf(Sent));
		Assert.Contains("\"money\":100,", result);
		// The money event becomes the top-level "money" field and is left out of the treasures,
		// and each treasure's "et" key is sent as "type".
		Assert.Contains("\"treasures\":[{\"type\":\"i\",\"id\":60,\"num\":1},{\"type\":\"c\",\"id\":1000001,\"ev\":1,\"num\":1}]", result);
		Assert.Contains("\"ret\":1},\"url\":\"/ajax/quest/put\"})", result);
	}

	// Item 55 ×4 and money 130, then a battle (against a weak side): the battle is the save point.
	static readonly string Saving = Commands.Open("Quest", Commands.Quest("[{\"et\":\"i\",\"id\":55,\"num\":4},{\"et\":\"m\",\"num\":130},{\"et\":\"b\",\"id\":101001,\"bt\":11}]",
		q => { foreach (var c in q["enemyData"]["101001"]["deckData"].AsArray()) { c["a"] = 10; c["h"] = 100; } }));
	/// <summary>
	/// Keeps only the UserStatusManager lines of the screen dumps, so two runs can be compared on
	/// their counters alone.
	/// </summary>
	static string Counters(string output) { return string.Join("\n", output.Split('\n').Where(l => l.StartsWith("screen: UserStatusManager/"))); }

	[Fact]
	public void QuestResumedAtItsBattleShowsTheWalksCountersAndGoesOnFromItsMoney()
	{
		// After 26 waits the walk has reached the battle, so the screen dump shows the counters at
		// the save point.
		var walk = game.Launch(Saving, "wait 26", "screen", "wait 6");
		var resumed = game.Launch("SceneManager ResumeUnityView", "wait 2", "screen", "tap ResumePopup/Resume_btnOkBtn", "wait 40");
		Assert.Contains("itemText: 4", Counters(walk));
		// The resumed run must show the same counters as the original walk at the save point.
		Assert.Equal(Counters(walk), Counters(resumed));
		Assert.Contains("Add Money : current = 130, add = 100", resumed);
		// The logged 130 already held plus 100 added gives the 230 that is sent.
		Assert.Contains("\"money\":230,", resumed.Substring(resumed.IndexOf(Sent)));
	}

	[Fact]
	public void OpeningTheSavedQuestResumesItAndAnotherQuestStartsAfresh()
	{
		game.Launch(Saving, "wait 32");
		// The second launch of the same quest must restore the save, which holds the 130 money
		// collected before the battle.
		Assert.Contains("Save Data Restore : {\"type\":1,\"k\":\"QUEST_KEY_1\",\"gold\":0,\"money\":130,", game.Launch(Saving));
		// Changing qId makes this a different quest, so it must not restore and it overwrites
		// playData with money 0.
		var other = game.Launch(Commands.Open("Quest", Commands.Quest(Rewards, q => q["questData"]["qId"] = 2)));
		Assert.DoesNotContain("Save Data Restore", other);
		Assert.Contains("\"money\":0,", game.Saved("QuestData:playData"));
	}

	[Fact]
	public void PauseReturnAndRetireSendRet2AndTheReplyClosesTheView()
	{
		var output = game.Launch(Open, "wait 4", "tap MainLayer/PauseBtn", "screen", "tap PauseLayer/ReturnBtn", "wait 6", "SceneManager PushedBackButton",
			"tap PauseLayer/RetireBtn", "tap PauseLayer/Confirm/RetireYesBtn", "wait 1", "SceneManager ReceiveJsonDataFromServer {\"returnCode\":\"RETIRE\",\"result\":{\"ret\":2}}", "wait 1");
		Assert.Contains("screen: PauseLayer/QuestTitle: はじまりの森", output);
		Assert.Contains("Add Money : current = 0, add = 100", output);
		Assert.Contains("\"ret\":2},\"url\":\"/ajax/quest/put\"})", output);
		Assert.Contains("host: AppHelper.closeUnityViewComplete(\"Quest\", 0)", output);
		// After retiring, firstData must be left empty.
		Assert.True(string.IsNullOrEmpty(game.Saved("QuestData:firstData")));
	}

	[Fact]
	public void NoReplyOpensTheTimeoutPopupWhoseRetrySendsAgain()
	{
		var output = game.Launch(Open, "wait 4", "tap MainLayer/PauseBtn", "tap PauseLayer/RetireBtn", "tap PauseLayer/Confirm/RetireYesBtn", "wait 9", "screen", "wait 2", "screen", "tap TimeOutErrorPopup/TimeOutError_Retry1Btn");
		// Splitting at the treasureText line of each dump: the text before the first dump must not
		// show the popup, the text between the first and second must.
		var screens = output.Split("screen: UserStatusManager/treasureText");
		Assert.DoesNotContain("TimeOutErrorPopup", screens[0]);
		Assert.Contains("TimeOutErrorPopup/Bg/Message", screens[1]);
		// Counting pieces minus one gives the number of sends: the first send and the retry.
		Assert.Equal(2, output.Split(Sent).Length - 1);
	}

	[Fact]
	public void ServerErrorPopupReturnsHome()
	{
		var output = game.Launch(Open, "wait 4", "tap MainLayer/PauseBtn", "tap PauseLayer/RetireBtn", "tap PauseLayer/Confirm/RetireYesBtn", "wait 1",
			"SceneManager ReceiveJsonDataFromServer {\"returnCode\":\"NG\"}", "wait 1", "tap ResultServerErrorPopup/ResultServerError_home1Btn", "wait 1",
			"SceneManager ReceiveJsonDataFromServer {\"returnCode\":\"OK\",\"home\":{}}", "wait 1");
		Assert.Contains("host: AppHelper.sendJsonDataToServer({\"home\":{\"k\":\"QUEST_KEY_1\"},\"url\":\"/ajax/quest/home\"})", output);
		Assert.Contains("host: AppHelper.closeUnityViewComplete(\"Home\", 0)", output);
	}

	[Fact]
	public void AQuestOpenedAfterASingleBattleIsSavedAsItself()
	{
		// A battle opened with type 2 runs first; the quest opened next must save type 1 under its
		// own key.
		game.Launch(Commands.Open("ShadowhazeBattle", Commands.Quest("[{\"et\":\"b\",\"id\":101001,\"bt\":11}]", q => q["type"] = 2)), "wait 2",
			Commands.Open("Quest", Commands.Quest(Rewards, q => q["k"] = "QUEST_KEY_2")), "wait 2");
		Assert.Contains("{\"type\":1,\"k\":\"QUEST_KEY_2\",", game.Saved("QuestData:playData"));
	}

	[Fact]
	public void PauseOpenedTwiceShowsEachDropOnce()
	{
		game.Launch(Open, "wait 25", "tap MainLayer/PauseBtn", "tap PauseLayer/ReturnBtn", "tap MainLayer/PauseBtn");
		// Reads the live scene directly, so it needs the PauseLayer object left by the run above.
		var items = UnityEngine.GameObject.Find("PauseLayer").GetComponent<PauseLayer>().itemObjects.transform;
		// Exactly one Item(Clone) child may exist after the second open, so a second pause must
		// not add the drop again.
		Assert.Single(items.Cast<UnityEngine.Transform>(), t => t.name == "Item(Clone)");
	}

	// The mastery list: battles, minigames and the last event step evenly to 100, other events sit halfway to the next step.
	[Theory]
	[InlineData("b,b,b", "34,68,100")]
	[InlineData("b,m,mg", "50,75,100")]
	[InlineData("b,mg,m,i,c", "34,68,84,92,100")]
	public void MasteryList(string kinds, string masteries)
	{
		// Builds bare events of the given kinds, e.g. "b,m" gives [{"et":"b"},{"et":"m"}].
		var events = "[" + string.Join(",", kinds.Split(',').Select(k => "{\"et\":\"" + k + "\"}")) + "]";
		var data = new UnityEngine.GameObject("q").AddComponent<QuestData>();
		data.jsonElement = new JSONElement();
		// The QuestData is filled directly from JSON, with no harness run.
		data.jsonElement.setJson(MiniJSON.Json.Deserialize(Commands.Quest(events)));
		Dictionary<int, double> list = data.GetMasteryList();
		// For "b,mg,m,i,c": b and mg take 34 and 68, m sits halfway to 100 at 84, i halfway from
		// 84 at 92, and c as the last event reaches 100.
		Assert.Equal(masteries, string.Join(",", list.OrderBy(p => p.Key).Select(p => p.Value)));
	}
}
