/*
 * Checks boot through Harness. The init report's second argument is 1 only when a quest is saved
 * under the same VERSION_CODE, and a raised version clears the saved quest and stores the new
 * version. Tap commands that name no object print "no object" and create nothing.
 */
using System;
using Xunit;

public class LaunchTests : IDisposable
{
	readonly Harness game = new Harness();
	public void Dispose() { game.Dispose(); }

	const string Reward = "[{\"et\":\"m\",\"num\":100}]";

	[Fact]
	public void LaunchReportsResumeOnlyForASavedQuestOfTheSameVersion()
	{
		var first = game.Launch(Commands.Open("Quest", Commands.Quest(Reward)));
		Assert.Matches(@"host: AppHelper\.onUnityInitComplete\("".*"", 0\)", first);
		UnityEngine.PlayerPrefs.Reload();
		Assert.Equal(1, UnityEngine.PlayerPrefs.GetInt("VERSION_KEY"));
		Assert.False(string.IsNullOrEmpty(game.Saved("QuestData:firstData")));

		var again = game.Launch();
		Assert.Matches(@"host: AppHelper\.onUnityInitComplete\("".*"", 1\)", again);

		// A VERSION_CODE of 2 acts as a newer app; Harness's constructor clears it again for the
		// next test.
		Environment.SetEnvironmentVariable("VERSION_CODE", "2");
		var raised = game.Launch();
		Assert.Matches(@"host: AppHelper\.onUnityInitComplete\("".*"", 0\)", raised);
		Assert.True(string.IsNullOrEmpty(game.Saved("QuestData:firstData")));
		Assert.Equal(2, UnityEngine.PlayerPrefs.GetInt("VERSION_KEY"));
	}

	[Fact]
	public void ABareNameThatNothingHoldsTapsNothingAndMakesNoBlank()
	{
		var output = game.Launch(Commands.Open("Quest", Commands.Quest(Reward)), "tap ContinueYesBtn", "tap Nowhere/ContinueYesBtn");
		Assert.Contains("tap: no object ContinueYesBtn\n", output);
		Assert.Contains("tap: no object Nowhere/ContinueYesBtn\n", output);
		Assert.Null(UnityEngine.GameObject.Find("ContinueYesBtn"));
	}
}
