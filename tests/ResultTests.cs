/*
 * Result screens are checked by opening a money-only quest, sending a scripted server reply and
 * reading the screen dumps and host calls that follow. Reply builds that reply with a result type
 * and an extra sendResult fragment: type 1 gives the quest result layer, type 2 the battle result
 * layer. The tests check the shown numbers, the OK button's timing and the close call.
 */
using System;
using System.Text.RegularExpressions;
using Xunit;

public class ResultTests : IDisposable
{
	readonly Harness game = new Harness();
	public void Dispose() { game.Dispose(); }

	static readonly string Open = Commands.Open("Quest", Commands.Quest("[{\"et\":\"m\",\"num\":100}]"));
	const string Exp = "\"beforeExp\":{\"lv\":5,\"exp\":14,\"upExp\":38,\"ap\":1,\"bp\":2},\"afterExp\":{\"lv\":7,\"exp\":20,\"upExp\":48,\"ap\":2,\"bp\":5},\"clearIncentives\":[]";
	/// <summary>
	/// sendResult must begin with a comma, since it is appended after the fixed experience fields.
	/// </summary>
	internal static string Reply(int type, string sendResult)
	{
		return "SceneManager ReceiveJsonDataFromServer {\"returnCode\":\"OK\",\"result\":{\"type\":" + type + ",\"ret\":1,\"money\":2321,\"treasures\":[{\"type\":\"i\",\"id\":60,\"num\":2}],"
			+ "\"replayData\":{\"winnerSide\":0},\"sendResult\":{\"exp\":100," + Exp + sendResult + "}}}";
	}
	/// <summary>
	/// The leading comma lets this fragment be passed straight to Reply.
	/// </summary>
	internal const string Quest = ",\"questData\":{\"stageTitle\":\"S\",\"questTitle\":\"Q\",\"wId\":2}";

	[Fact]
	public void QuestResultShowsTheReplyAndOkClosesTheViewWithTheSaveCleared()
	{
		var output = game.Launch(Open, "wait 1", Reply(1, Quest), "wait 1", "tap QuestResultLayer", "screen", "tap ResultYesBtn");
		Assert.Contains("QuestResultLayer/skipElements/moneyText: 2321", output);
		Assert.Contains("QuestResultLayer/skipElements/expText: 100", output);
		Assert.Contains("QuestResultLayer/skipElements/newLvText: Lv.7", output);
		// Shown rest experience is upExp minus exp after the level-up: 48 - 20 = 28.
		Assert.Contains("QuestResultLayer/skipElements/restExpText: 28", output);
		Assert.Contains("host: AppHelper.closeUnityViewComplete(\"Result\", 0)", output);
		Assert.True(string.IsNullOrEmpty(game.Saved("QuestData:firstData")));
	}

	[Fact]
	public void BattleResultShowsEachCharactersExp()
	{
		var charas = ",\"charas\":[{\"id\":1000001,\"ev\":1,\"beforeLv\":4,\"afterLv\":4,\"beforeExp\":20,\"afterExp\":55},{\"id\":1000002,\"ev\":1,\"beforeLv\":8,\"afterLv\":9,\"beforeExp\":90,\"afterExp\":15}]";
		var output = game.Launch(Open, "wait 1", Reply(2, charas), "wait 1", "tap BattleResultLayer", "screen");
		Assert.Contains("BattleResultLayer/skipElements/moneyText: 2321", output);
		// A character that stayed at its level shows its new exp and the gain, 55 - 20 = 35.
		Assert.Contains("Chara(Clone)/CharaExp: 55%<color='#0099FF'>+(35 %)</color>", output);
		// After a level-up only the new exp is shown, with no gain, and the level reads 9(+1).
		Assert.Contains("Chara(Clone)/CharaExp: 15%\n", output);
		Assert.Contains("Chara(Clone)/CharaLv: <color='yellow'>9(+1)</color>", output);
	}

	[Fact]
	public void OkShowsAtTheEndOfTheAnimation()
	{
		var played = game.Launch(Open, "wait 1", Reply(1, Quest), "wait 1", "tap ResultYesBtn", "wait 15", "screen", "tap ResultYesBtn");
		// The first tap finds no button, because OK only exists once the animation has ended.
		Assert.Contains("tap: no object ResultYesBtn", played);
		Assert.Contains("animElements/moneyText: 2321", played);
		Assert.Contains("animElements/newLvText: Lv.7", played);
		Assert.Contains("closeUnityViewComplete(\"Result\", 0)", played);
	}

	[Theory]
	[InlineData(2, "BattleResultLayer")]
	[InlineData(1, "QuestResultLayer")]
	public void TappingTheLevelUpPopupTwiceShowsTheTreasuresOnce(int type, string layer)
	{
		// Swaps the item treasure for a "t" treasure, so the treasure list on the level-up popup
		// has something to show.
		var reply = Reply(type, Quest + ",\"charas\":[]").Replace("\"type\":\"i\",\"id\":60", "\"type\":\"t\",\"aId\":1,\"no\":1");
		var popup = "tap Result/" + layer + "/animElements/levelUpPopupObject/levelUpPopup";
		var output = game.Launch(Open, "wait 1", reply, "wait 8", popup, "wait 0.2", popup, "wait 3", "screen");
		// Two taps on the popup must still produce exactly one treasure entry.
		Assert.Single(Regex.Matches(output, "animElements/treasureObjects/Treasure\\(Clone\\)/Num: x2"));
	}
}
