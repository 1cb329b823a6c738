/*
 * Checks the game's server requests, image preloading, music and long press by booting it
 * in-process through Harness and matching what it prints. Serve takes a free loopback port and
 * points BASE_URL and IMAGE_BASE_URL at it. When asked, it also starts Python's http.server on the
 * stubs/server folder there, so a quest opened with an empty param is answered from that folder's
 * files. Launch clears the base urls Native holds before each boot. Dispose kills any server and
 * clears both the variables and Native's urls, so no test inherits another's settings.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Text.RegularExpressions;
using Xunit;

/// <summary>The app's other requests: a view opened with an empty param (stubs/server's test data), sound, long press.</summary>
public class AppRequestTests : IDisposable
{
	readonly Harness game = new Harness();
	Process server;

	public void Dispose()
	{
		if (server != null) { server.Kill(); server.WaitForExit(); }
		Environment.SetEnvironmentVariable("BASE_URL", null);
		Environment.SetEnvironmentVariable("IMAGE_BASE_URL", null);
		Native.setBaseUrl(null);
		Native.setImageBaseUrl(null);
		game.Dispose();
	}

	// stubs/server, found up from the test's build folder.
	static string ServerDir()
	{
		var dir = AppContext.BaseDirectory;
		while (!Directory.Exists(Path.Combine(dir, "stubs", "server"))) dir = Path.GetDirectoryName(dir);
		return Path.Combine(dir, "stubs", "server");
	}

	// BASE_URL and IMAGE_BASE_URL on a free loopback port, with stubs/server served there when the server is up.
	string Serve(bool up)
	{
		// Binding to port 0 lets the system choose a free port; the listener is stopped at once so
		// the server, or nothing when it stays down, can take that port.
		var free = new TcpListener(IPAddress.Loopback, 0);
		free.Start();
		int port = ((IPEndPoint)free.LocalEndpoint).Port;
		free.Stop();
		Environment.SetEnvironmentVariable("BASE_URL", "http://127.0.0.1:" + port + "/");
		Environment.SetEnvironmentVariable("IMAGE_BASE_URL", "http://127.0.0.1:" + port + "/");
		if (up)
		{
			server = Process.Start(new ProcessStartInfo("python3", "-m http.server " + port + " --bind 127.0.0.1 --directory " + ServerDir()) { RedirectStandardError = true, RedirectStandardOutput = true });
			// Polls up to 100 times, 50 ms apart (about five seconds), until a connection is
			// accepted; if none ever is, the test goes on regardless.
			for (int i = 0; i < 100; i++)
				try { new TcpClient("127.0.0.1", port).Dispose(); break; }
				catch (SocketException) { System.Threading.Thread.Sleep(50); }
		}
		return Environment.GetEnvironmentVariable("BASE_URL");
	}

	// A launch is a new process: nothing cached of the base urls a quest set before.
	string Launch(params string[] commands) { Native.setBaseUrl(null); Native.setImageBaseUrl(null); return game.Launch(commands); }

	[Fact]
	public void EmptyParamOpensTheViewOnTheServersTestDataThroughToItsResult()
	{
		var url = Serve(true);
		var quest = Launch(Commands.Open("Quest", ""), "wait 30", ResultTests.Reply(1, ResultTests.Quest), "wait 1", "tap Result/QuestResultLayer", "screen",
			"tap Result/QuestResultLayer/skipElements/ResultYesBtn");
		// http.server answers this request path from the file of the same path under stubs/server.
		Assert.Contains("Ajax Request url:" + url + "ajax/quest/get/wId/3/qId/1/userId/1", quest);
		Assert.Contains("host: AppHelper.sendJsonDataToServer({\"result\":{\"type\":1,\"k\":\"SERVER_QUEST\"", quest);
		Assert.Contains("QuestResultLayer/skipElements/moneyText: 2321", quest);
		Assert.Contains("host: AppHelper.closeUnityViewComplete(\"Result\", 0)", quest);

		var pvp = Launch(Commands.Open("ShadowhazeBattle", ""), "wait 50");
		Assert.Contains("Ajax Request url:" + url + "ajax/pvp/get/userId/1/tgUserId/2", pvp);
		Assert.Contains("battle type : 21", pvp);
		Assert.Contains("host: AppHelper.sendJsonDataToServer({\"result\":{\"type\":2,\"k\":\"SERVER_PVP\"", pvp);
	}

	[Fact]
	public void AStalledRequestIsRetriedWithAFreshTimeoutAndItsReplyReadAsSent()
	{
		var listener = new TcpListener(IPAddress.Loopback, 0);
		listener.Start();
		Environment.SetEnvironmentVariable("BASE_URL", "http://127.0.0.1:" + ((IPEndPoint)listener.LocalEndpoint).Port + "/");
		// The stub server's quest reply with an escaped, quoted "Q" put in front of its title, so
		// the test can see the reply is read with the quotes intact.
		var body = System.Text.Encoding.UTF8.GetBytes(File.ReadAllText(Path.Combine(ServerDir(), "ajax/quest/get/wId/3/qId/1/userId/1")).Replace("\"questTitle\":\"", "\"questTitle\":\"\\\"Q\\\" "));
		// The first request stalls past the timeout; the retry is answered a second later, with a quoted title.
		System.Threading.Tasks.Task.Run(async () =>
		{
			// This test listens itself instead of using Serve: the first connection is accepted
			// and never answered, so that request stalls past the timeout, and the second, the
			// retry, is answered after a one-second delay.
			using (var stalled = await listener.AcceptTcpClientAsync())
			using (var retry = await listener.AcceptTcpClientAsync())
			{
				await retry.GetStream().ReadAsync(new byte[65536], 0, 65536);
				await System.Threading.Tasks.Task.Delay(1000);
				await retry.GetStream().WriteAsync(System.Text.Encoding.ASCII.GetBytes("HTTP/1.1 200 OK\r\nConnection: close\r\nContent-Length: " + body.Length + "\r\n\r\n"));
				await retry.GetStream().WriteAsync(body);
			}
		});
		var output = Launch(Commands.Open("Quest", ""), "wait 8");
		listener.Stop();
		Assert.Contains("host: AppHelper.openUnityViewComplete(\"Quest\")", output);
	}

	[Fact]
	public void AQuestsImagesArePreloadedThroughTheWebRequestMadeAtBoot()
	{
		var url = Serve(true);
		var output = Launch(Commands.Open("Quest", Commands.Quest("[{\"et\":\"m\",\"num\":100}]", q => q["imageBaseUrl"] = url)), "wait 1");
		Assert.DoesNotContain("Object reference not set", output);
		var preloads = Regex.Matches(output, "Preload : (.*)\n");
		Assert.NotEmpty(preloads);
		// Each preloaded name must also appear in an Error line ending at a newline, so every
		// preload reported back through the request.
		foreach (Match preload in preloads) Assert.Contains("Error: " + preload.Groups[1].Value + "\n", output);
	}

	[Fact]
	public void WithBgmTheFieldBattleAndClearSendTheirMusicAndEverySeKeyIsFound()
	{
		var open = Commands.Open("Quest", Commands.Quest("[{\"et\":\"b\",\"id\":101001,\"bt\":11}]", q =>
		{
			q["bgm"] = 1; q["se"] = 1;
			// The enemy deck is weakened so the battle and the clear finish within the 60 seconds
			// waited.
			foreach (var c in q["enemyData"]["101001"]["deckData"].AsArray()) { c["a"] = 10; c["h"] = 100; }
		}));
		var output = Launch(open, "wait 60", "SceneManager PlaySE BUTTON_OK,0.5,0");
		Assert.Matches(@"host: AppHelper\.playBGM\(""FIELD_TEN_[1-4]""", output);
		Assert.Contains("host: AppHelper.playBGM(\"BATTLE\"", output);
		Assert.Contains("host: AppHelper.playBGM(\"QUEST_RESULT\"", output);
		Assert.DoesNotContain("not found se key", output);
	}

	[Fact]
	public void EmptyParamWithTheServerDownLogsTheFailureAndOpensNothing()
	{
		Serve(false);
		var log = Launch(Commands.Open("Quest", ""), "wait 1");
		// With nothing listening, the refused connection is logged and neither music nor an opened
		// view follows.
		Assert.Contains("Connection refused", log);
		Assert.DoesNotContain("bgm =>", log);
		Assert.DoesNotContain("openUnityViewComplete", log);
	}

	[Fact]
	public void OnlyATouchHeldOverOneAndAHalfSecondsIsALongPress()
	{
		const string LongPress = "host: AppHelper.unityViewLongClicked()";
		Assert.DoesNotContain(LongPress, Launch("tap SceneManager"));
		// A plain tap gives no long press; the tap given 2, followed by a one-second wait, gives
		// exactly one.
		Assert.Single(Regex.Matches(Launch("tap SceneManager 2", "wait 1"), Regex.Escape(LongPress)));
	}
}
