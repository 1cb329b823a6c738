/*
 * Routes requests from the native host into Unity scenes. Public methods receive JSON strings,
 * deserialize them with MiniJSON, restore the time scale, stop sounds and load a scene. Quest
 * state lives in a QuestData component cached in m_questData, which Start, OpenUnityView and
 * ResumeUnityView fetch again. Result, continue and home requests are serialized and handed to
 * Native.sendJsonDataToServer, which starts a 10-second real-time timeout.
 * ReceiveJsonDataFromServer clears that timeout and acts on whichever key the reply holds.
 * LoadScene must be followed by Switch before the loaded scene activates.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public class SceneManager : MonoBehaviour {
	/// <summary>
	/// PlayerPrefs key that holds the native version code recorded the last time Start reset the
	/// quest data.
	/// </summary>
	private const string VERSION_KEY = "VERSION_KEY";

	// シーン遷移用
	private AsyncOperation ao;
	/// <summary>
	/// Set true by CheckServerRequest and cleared by ReceiveJsonDataFromServer; the timeout popup
	/// shows only while it is still true.
	/// </summary>
	private bool isServerRequest;

	/// <summary>
	/// Read by PushedBackButton; OpenUnityView sets CONTINUE for ShadowhazeBattle, and every other
	/// path sets PAUSE.
	/// </summary>
	private BackActionStatus backAction;
	/// <summary>
	/// The QuestData on this object, or, after the debug path in OpenUnityView, the instance handed
	/// to the CreateData callback.
	/// </summary>
	private QuestData		 m_questData;
	/// <summary>
	/// Raw "param" string from the last OpenUnityView, LoadScene or ChangeScene call, exposed
	/// through Param.
	/// </summary>
	private string			 m_Param;
	/// <summary>
	/// Records which request is in flight, so the timeout popup is told which one did not get a
	/// reply.
	/// </summary>
	private ServerRequestStatus serverRequestStatus;

	// Use this for initialization
	void Awake () 
	{
		Application.targetFrameRate = 30;

		// ネイティブ側へのbaseURL問い合わせ(Android)
		Native.getBaseUrl();
		// Return values are discarded here; URL_BASE and OnGUI call getBaseUrl again whenever they
		// need it.
		Native.getImageBaseUrl();

		// Keeps this object and its cached state alive across every Application.LoadLevel call
		// made below.
		DontDestroyOnLoad(gameObject);

		// 画面起動前に処理を止める・表示側からの指示で再開する
		Time.timeScale = 0f;
	}

	// Unity初期処理完了通知
	void Start()
	{
		// GetInt returns 0 when the key is missing, so a first launch counts as older than any
		// positive version code (saved 0, current 5 takes the reset branch).
		int saveVersion = PlayerPrefs.GetInt (VERSION_KEY);
		int nowVersion = Native.getVersionCode ();

		Debug.Log ("SaveVersion : " + saveVersion + ", CurrentVersion : " + nowVersion);

		m_questData = gameObject.GetComponent<QuestData>();

		// On a newer app version, saved quest data is discarded, DEFAULT is always reported, and
		// the new version is stored and flushed with Save.
		if (saveVersion < nowVersion) {
			m_questData.Reset();
			Native.initComplete (Native.LaunchMode.DEFAULT);
			PlayerPrefs.SetInt (VERSION_KEY, nowVersion);
			PlayerPrefs.Save ();
		} else {
			Native.LaunchMode launchMode;
			// RESUME is reported only when saved quest data exists.
			launchMode = m_questData.ExistsQuestData () ? Native.LaunchMode.RESUME : Native.LaunchMode.DEFAULT;
			Native.initComplete (launchMode);
		}
	}

	// 画面復帰 : ネイティブ -> システム
	public void ResumeUnityView(string jsonStr)
	{
		// Undoes the zero time scale set in Awake before the Quest scene runs.
		Time.timeScale = SystemSetting.TimeScale;

		backAction = BackActionStatus.PAUSE;

		// ゲーム再開
		m_questData = gameObject.GetComponent<QuestData>();
		// QuestData is fetched again first, so Resume runs on this object's component even if
		// m_questData was replaced on the debug path.
		m_questData.Resume();

		// 画面停止時に鳴っていたサウンドを停止(必要に応じて再開させる)
		SystemCommon.Sound.StopAll();

		// 冒険画面へ遷移
		Application.LoadLevel("Quest");
	}

	// 画面表示
	public void OpenUnityView(string jsonStr)
	{
		Debug.Log("SceneManager.OpenUnityView()");
		Debug.Log("jsonStr = " + jsonStr);

		// JSON形式のデータをデシリアライズ
		Dictionary<string, object> dic = MiniJSON.Json.Deserialize(jsonStr) as Dictionary<string, object>;

		// 表示するシーン名とパラメータを取得
		string scene = (string)dic["scene"];
		// Cast straight from the JSON value, so a non-string param throws here; the later ToString
		// calls do not change it.
		m_Param = (string)dic["param"];

		// ATTENTION 端末の戻るボタンの挙動は指定できます
		backAction = scene == "ShadowhazeBattle" ? BackActionStatus.CONTINUE : BackActionStatus.PAUSE;

		// Set before the switch, so scene names with no case still leave backAction and the time
		// scale changed.
		Time.timeScale = SystemSetting.TimeScale;

		switch (scene) {
		case "Quest":
		case "ShadowhazeBattle":

			m_questData = gameObject.GetComponent<QuestData>();

			// A non-empty param builds the quest from the native data; a null or empty param takes
			// the debug path, which builds it through DebugController.
			if(m_Param != null && m_Param.ToString().Length > 0){

				m_questData.Init(m_Param.ToString());

				// 画面起動時に鳴っているサウンドを停止(ただし特別に鳴らしている場合を除く)
				SystemCommon.Sound.StopAll();

				Application.LoadLevel(scene);
			}else{

				// Reuses a DebugController found by name, or loads the prefab and renames it so
				// later Find calls match without Unity's "(Clone)" suffix.
				GameObject controller = GameObject.Find("DebugController");
				if (controller == null) {
					controller = Instantiate (Resources.Load ("Controller/DebugController")) as GameObject;
					controller.name = "DebugController";
				}
				DebugController debugController = controller.GetComponent<DebugController>();
				debugController.isAccessServer = true;
				// ShadowhazeBattle maps to SINGLE_BATTLE; Quest keeps QuestType.Quest.
				QuestType type = QuestType.Quest;
				if(scene == "ShadowhazeBattle"){
					type = QuestType.SINGLE_BATTLE;
				}
				// The scene loads only once the callback delivers data; the new QuestData replaces
				// m_questData and is kept across the load by DontDestroyOnLoad.
				debugController.CreateData(type,(QuestData _questData)=>
				{

					m_questData = _questData;

					DontDestroyOnLoad(m_questData);

					// 画面起動時に鳴っているサウンドを停止(ただし特別に鳴らしている場合を除く)
					SystemCommon.Sound.StopAll();
					
					Application.LoadLevel(scene);

				});
			}


			break;
			
		case "Continue":

			// Gold defaults to 0 when param is empty; a param of {"gold":3} gives Continue(3), and
			// a non-integer value makes int.Parse throw.
			int gold = 0;
			if( m_Param != null && m_Param.Length > 0 )
			{
				Dictionary<string, object> dictionary = MiniJSON.Json.Deserialize(m_Param.ToString()) as Dictionary<string, object>;
				gold = int.Parse(dictionary["gold"].ToString());
			}

			// Needs a SystemMain object in the currently loaded scene.
			GameObject.Find("SystemMain").GetComponent<SystemMain>().Continue(gold);
			
			break;
		}
	}

	// 指定した画面を表示
	public void LoadScene(string jsonStr)
	{
		// JSON形式のデータをデシリアライズ
		Dictionary<string, object> dic = MiniJSON.Json.Deserialize(jsonStr) as Dictionary<string, object>;

		// 表示するシーン名とパラメータを取得
		string scene = (string)dic["scene"];
		// Only the listed scenes are handled; any other name returns before time scale, sound or
		// m_Param change.
		switch (scene) {
			// --- シーン定義 ---
			case "ShadowhazeBattle":
			case "MiniGame1":
			case "MiniGame2":
			case "MiniGame3":
			case "Quest":
			case "Result":
				m_Param = (string)dic ["param"];
				break;
			default:
				return;
		}
		
		Time.timeScale = SystemSetting.TimeScale;

		// 画面起動時に鳴っているサウンドを停止(ただし特別に鳴らしている場合を除く)
		SystemCommon.Sound.StopAll();

		ao = Application.LoadLevelAsync(scene);
		// Activation is held back, so the new scene stays hidden until Switch sets
		// allowSceneActivation; ao keeps the pending operation for that call.
		ao.allowSceneActivation = false;
	}

	/// <summary>
	/// Depends on an earlier LoadScene call, because ao stays null until then.
	/// </summary>
	public void Switch() {
		// テキストを削除
		UnityEngine.Object[] objs = FindObjectsOfType(typeof(TextMesh));
		foreach (TextMesh o in objs)
		{
			// Every TextMesh found in the current scene gets fontSize 0 before the pending scene
			// is allowed to activate.
			o.fontSize = 0;
		}
		ao.allowSceneActivation = true;
	}

	// 指定した画面を表示
	public void ChangeScene(string jsonStr)
	{
		Debug.Log("SceneManager.ChangeScene()");
		Debug.Log("jsonStr = " + jsonStr);

		// JSON形式のデータをデシリアライズ
		Dictionary<string, object> dic = MiniJSON.Json.Deserialize(jsonStr) as Dictionary<string, object>;

		// 表示するシーン名とパラメータを取得
		string scene = (string)dic["scene"];
		// Same whitelist as LoadScene, but loads at once with LoadLevel instead of waiting for
		// Switch.
		switch (scene) {
			// --- シーン定義 ---
			case "ShadowhazeBattle":
			case "MiniGame1":
			case "MiniGame2":
			case "MiniGame3":
			case "Quest":
			case "Result":
				m_Param = (string)dic ["param"];
				break;
			default:
				return;
		}
		
		Time.timeScale = SystemSetting.TimeScale;

		// 画面起動時に鳴っているサウンドを停止(ただし特別に鳴らしている場合を除く)
		SystemCommon.Sound.StopAll();

		Application.LoadLevel(scene);
	}

	// バトル終了
	public void OnBattleFinish(string jsonStr)
	{
		string _param = string.Empty;
		string wrapParam = string.Empty;

		// PvP sends a CLEAR result and waits for the server; replay and opening battles close the
		// Unity view directly; any other battle returns to Quest.
		if( m_questData.IsPlayPvp() )
		{
			serverRequestStatus = ServerRequestStatus.QUEST_FINISH;
			this.QuestData.playData["ret"] = (int)resultType.CLEAR;
			SendResultData();
		}
		else if( m_questData.IsPlayReplay() )
		{
			GameFinish("Replay");
		}
		else if( m_questData.IsPlayOpeningBattle() )
		{
			GameFinish("Opening");
		}
		else
		{
            // Produces {"scene": "Quest", "param":""}, so ChangeScene reads an empty string param.
            _param = "\"\"";
			wrapParam = "{\"scene\": \"Quest\", \"param\":" + _param + "}";
			ChangeScene(wrapParam);
		}
	}

	// バトル復活ボタン
	public void OnContinue(string jsonStr)
	{
		// The status is set before sending, so a timeout popup reports the continue request.
		serverRequestStatus = ServerRequestStatus.CONTINUE;

		SystemCommon.Sound.PlaySE("BUTTON_OK", -1.0f, 0f, false);

		SendGoldData(string.Empty);
	}
	
	// ホームへ戻るボタン
	public void OnReturnHome()
	{
		serverRequestStatus = ServerRequestStatus.RETUREN_HOME;

		SendResetData(string.Empty);
	}

	// ミニゲーム結果通知
	public void OnMinigameFinish(bool result)
	{
		// Reacts only while a MiniGame scene is loaded and sends Quest the string "true" or
		// "false" as its param.
		switch (Application.loadedLevelName)
		{
		case "MiniGame1":
		case "MiniGame2":
		case "MiniGame3":
			string _param = result ? "\"true\"" : "\"false\"";
			string wrapParam = "{\"scene\": \"Quest\", \"param\":" + _param + "}";
			ChangeScene(wrapParam);
			break;
		}
	}

	// リタイア
	public void OnRetire(string jsonStr)
	{
		serverRequestStatus = ServerRequestStatus.RETIRE;
		// The enum value (RETIRE = 2) is written into playData before SendResultData serializes
		// it.
		this.QuestData.playData["ret"] = (int)resultType.RETIRE;
		SendResultData();
	}

	// クエスト終了
	public void OnQuestFinish(string jsonStr)
	{
		serverRequestStatus = ServerRequestStatus.QUEST_FINISH;
		// CLEAR = 1 is stored in playData for the server to read.
		this.QuestData.playData["ret"] = (int)resultType.CLEAR;
		SendResultData();
	}

	// リザルト画面閉じる
	public void OnResultFinish(string jsonStr)
	{
		// The close reason passed to native is "PvP" for PvP play and an empty string otherwise.
		if( this.QuestData.IsPlayPvp() )
		{
			GameFinish("PvP");
		}
		else
		{
			GameFinish(string.Empty);
		}
	}

	// 戻るボタン押下
	public void PushedBackButton(string str)
	{
		switch (backAction)
		{
			case BackActionStatus.CONTINUE:
				// 特になにもしない
				break;
			case BackActionStatus.PAUSE:
			
			// PAUSE opens the pause menu only in ShadowhazeBattle or Quest; in other scenes the
			// back button does nothing.
			if( "ShadowhazeBattle" == Application.loadedLevelName){
				
				GameObject.Find("SystemMain").GetComponent<SystemMain>().OpenPause();
				
			}else if( "Quest" == Application.loadedLevelName){
				
				GameObject.Find("QuestController").GetComponent<QuestMain>().OpenPause();
				
			}
			
			break;
			
			default:
				// 特になにもしない
				break;
		}
	}

	// SEを流す
	public void PlaySE(string str)
	{
		// ,区切りで分割
		string[] spl = str.Split(',');

		// The expected format is "name,volume,loop", so "BUTTON_OK,0.5,1" plays at 0.5 with
		// looping on. Fewer than three fields throws, and loop is true only for 1.
		string name = spl[0];
		float volume = float.Parse(spl[1]);
		bool loop = int.Parse(spl[2]) == 1 ? true : false;

		Debug.Log("SceneManager::PlaySE => " + name + "," + volume + "," + loop);

		// SEを再生
		SystemCommon.Sound.PlaySE(name, volume, 0, loop);
	}


	//======================================
	//
	// server
	//
	//======================================
	public static string URL_BASE {
		get {
			// Fetched from native on each read, not cached.
			return Native.getBaseUrl();
		}
	}
	

	//======================================
	// プレイヤー結果送信
	//======================================
	private void SendResultData()
	{
		// Builds {"result": playData, "replay"?: ..., "url": ...}; the reply comes back through
		// ReceiveJsonDataFromServer.
		Dictionary<string, object> map = new Dictionary<string, object> ();

		map ["result"] = this.QuestData.playData;

		if( m_questData.IsPlayPvp() )
		{
			// Only PvP results carry the replay data, copied from playData["replayData"].
			map ["replay"] = this.QuestData.playData["replayData"];
		}

		//送信
		map ["url"] = this.QuestData.GetRoot().hasKey("resultUrl") ? this.QuestData.GetRoot().getValueString("resultUrl") : "/ajax/quest/put";
		string jsonStr = MiniJSON.Json.Serialize (map);
		Native.sendJsonDataToServer(jsonStr);
		
		//チェック
		CheckServerRequest(); 
	}

	private void CheckServerRequest()	{
		isServerRequest = true;

		// Tweens 0 to 1 over 10 seconds while ignoring timeScale, so the timer runs even at time
		// scale 0; only the completion callback does any work.
		iTween.ValueTo (gameObject, iTween.Hash ("from", 0f, "to", 1f, "time", 10f,
		                                         "ignoretimescale", true,
		                                         "easetype", iTween.EaseType.linear,
		                                         "onupdate", (Action<float>) ((float nowValue) => {
		}), "oncomplete", (Action) (() => {
			// Quest clears the flag before its popup; ShadowhazeBattle shows its popup and leaves
			// the flag set; other scenes do nothing.
			if (isServerRequest) {
				switch (Application.loadedLevelName) {
				case "Quest":
					isServerRequest = false;
					GameObject.Find("QuestController").GetComponent<QuestMain> ().OpenTimeoutPopup(serverRequestStatus);
					break;
				case "ShadowhazeBattle":
					GameObject.Find("SystemMain").GetComponent<SystemMain> ().OpenTimeoutPopup(serverRequestStatus);
					break;
				}
			}
		})));
	}

	//======================================
	// プレイヤー結果送信
	//======================================
	private void SendGoldData(string jsonStr) {
		Dictionary<string, object> map = new Dictionary<string, object> ();
		// Sends {"continue": {"k": ..., "useGold": current count}, "url": ...}; the reply's
		// useGold is compared against this count.
		map ["continue"] = new Dictionary<string, object> ();
		
		map ["url"] = "/ajax/quest/continue";
		
		Dictionary<string, object> continueMap = map ["continue"] as Dictionary<string, object>;
		continueMap["k"] = (string)this.QuestData.playData["k"];
		continueMap ["useGold"] = Convert.ToInt32( this.QuestData.playData["useGold"] );
		
		string requestJson = MiniJSON.Json.Serialize (map);
		Native.sendJsonDataToServer(requestJson);
		
		CheckServerRequest ();
	}

	//======================================
	// プレイヤー結果送信
	//======================================
	private void SendResetData(string jsonStr) {
		Dictionary<string, object> map = new Dictionary<string, object> ();
		// Sends {"home": {"k": ...}, "url": "/ajax/quest/home"}; a reply containing "home" ends
		// with GameFinish("Home").
		map ["home"] = new Dictionary<string, object> ();
		map ["url"] = "/ajax/quest/home";
		
		Dictionary<string, object> _map = map ["home"] as Dictionary<string, object>;
		
		_map["k"] = (string)m_questData.playData["k"];
		
		string requestJson = MiniJSON.Json.Serialize (map);
		Native.sendJsonDataToServer(requestJson);
		
		CheckServerRequest ();
	}
	
	void GetTestJsonData(Action<string> callback)
	{
		// On success the raw response text is passed to callback; errors are only logged and
		// labelled.
		string URL = URL_BASE + "ajax/quest/get/wId/1/qId/1/userId/1";
		Debug.Log("Ajax Request url:" + URL);
		HTTP.RequestJson<WeatherResult> (URL, null,
		                                 (progress) => {
		},
		                                 (www, weatherResult) => {
			callback(www.text);
		}, (ErrorMessage) => {
			Debug.Log(ErrorMessage);
			GUI.Label(new Rect(300,200,100,80),"Error:" + ErrorMessage);
		});
		
	}
	
	//サーバーからの受信
	void ReceiveJsonDataFromServer(string jsonStr)
	{
		
		// Cleared first, so a pending timeout shows no popup even when the reply is an error.
		isServerRequest = false;
		
		Debug.Log ("SceneManager.ReceiveJsonDataFromServer()");
		Debug.Log ("jsonStr = " + jsonStr);
		
		// JSON形式のデータをデシリアライズ
		Dictionary<string, object> dic = MiniJSON.Json.Deserialize (jsonStr) as Dictionary<string, object>;
		
		//エラーチェック
		if (Convert.ToString (dic ["returnCode"]) != "OK" && Convert.ToString (dic ["returnCode"]) != "RETIRE") {
				// Any returnCode other than OK or RETIRE shows the scene's server-error popup and
				// skips all reply handling.
				isServerRequest = false;
				switch (Application.loadedLevelName) {
				case "Quest":
					GameObject.Find ("QuestController").GetComponent<QuestMain> ().OpenServerErrorPopup ();
					break;
				case "ShadowhazeBattle":
					GameObject.Find ("SystemMain").GetComponent<SystemMain> ().OpenServerErrorPopup ();
					break;
				}
			return;
		}
		
		//QuestDataにJSONDataを保存
		this.QuestData.ResultData = dic;
		
		// Keys are checked in order: result, continue, opening, home; a reply with none of them is
		// only stored in ResultData.
		if (dic.ContainsKey ("result")) {
			Dictionary<string, object> _result = dic ["result"] as Dictionary<string, object>;
			int retFlg = Convert.ToInt32 (_result ["ret"]);
			
			Debug.Log ("retFlg = " + retFlg);
			
			// A RETIRE (2) result closes the view; any other value opens Result with the whole
			// reply JSON as param.
			if (retFlg == (int)resultType.RETIRE){
				GameFinish (string.Empty);
			} else {
				Dictionary<string, object> _map = new Dictionary<string, object> ();
				
				_map ["scene"] = "Result";
				_map ["param"] = jsonStr;
				
				string _jsonStr_wrap = MiniJSON.Json.Serialize (_map);
				Debug.Log ("str = " + _jsonStr_wrap);
				
				ChangeScene (_jsonStr_wrap);
			}
		} else if (dic.ContainsKey("continue")) {
			Dictionary<string, object> _continue = dic["continue"] as Dictionary<string, object>;
			
			// 使用ゴールド
			int useGold = Convert.ToInt32(_continue["useGold"]);

			// 使用ゴールドが増えていない場合は何もしない
			int currentUseGold = Convert.ToInt32(this.QuestData.playData["useGold"]);
			// Ignores replies that do not raise useGold. With a current count of 2, a reply of 2
			// does nothing; a reply of 3 stores 3, lowers ownGold by 1, sets continueFlg, restarts
			// the battle and saves.
			if (useGold <= currentUseGold) {
				return;
			}
			
			this.QuestData.playData["useGold"] = useGold;
			this.QuestData.playData["ownGold"] = Convert.ToInt32(this.QuestData.playData["ownGold"]) - 1;
			
			this.QuestData.playData["continueFlg"] = true;
			
			GameObject.Find("SystemMain").GetComponent<SystemMain>().StartBattle(string.Empty);
			
			this.QuestData.SavePlayData();

		} else if( dic.ContainsKey ("opening") ) {
			GameFinish("Opening");
		} else if( dic.ContainsKey ("home") ) {
			GameFinish("Home");
		}
	}

	//======================================
	//
	//	GameFinish
	//
	//======================================
	void GameFinish(string str)
	{
		Debug.Log ("game finish");

		// クエストデータを削除
		m_questData.Reset();
		// Quest data is reset and the Blank scene loaded before native is told the view closed,
		// with str as the reason.
		Application.LoadLevel( "Blank" );

		// 呼び出し元に通知
		backAction = BackActionStatus.PAUSE;
		Native.closeUnityViewComplete(str, Native.BackButtonActionType.DEFAULT);
	}
	
	void OnGUI()
	{
		// The debug buttons show only in non-release builds or the web player, and call the same
		// entry points native uses.
		if(!Property.release || Property.isWebPlayer)
		{
			// ベースサーバのデバッグ用
			Rect baseUrlLabelRect = new Rect( 0, Screen.height - 20, 200, 20 );
			GUI.Button( baseUrlLabelRect, Native.getBaseUrl() );
			
			// 画像ベースサーバのデバッグ用
			Rect imageBaseUrlLabelRect = new Rect( 210, Screen.height - 20, 200, 20 );
			GUI.Button( imageBaseUrlLabelRect, Native.getImageBaseUrl() );
			
			Rect btRect = new Rect( 10, 40, 200, 20 );
			bool btHit = GUI.Button( btRect, "Battle" );
			if( btHit ) {
				string _jsonStr_wrap = "{\"scene\": \"ShadowhazeBattle\", \"param\":\"\"}";
				// An empty param works here because ChangeScene ignores param for loading.
				ChangeScene( _jsonStr_wrap );
			}
#region mini
			Rect m1Rect = new Rect( 210, 40, 200, 20 );
			bool m1Hit = GUI.Button( m1Rect, "MiniGame1" );
			if( m1Hit ) {
				string _jsonStr_wrap = "{\"scene\": \"MiniGame1\", \"param\":\"1\"}";
				ChangeScene( _jsonStr_wrap );
			}
			Rect m2Rect = new Rect( 10, 60, 200, 20 );
			bool m2Hit = GUI.Button( m2Rect, "MiniGame2" );
			if( m2Hit ) {
				string _jsonStr_wrap = "{\"scene\": \"MiniGame2\", \"param\":\"2\"}";
				ChangeScene( _jsonStr_wrap );
			}
			Rect m3Rect = new Rect( 210, 60, 200, 20 );
			bool m3Hit = GUI.Button( m3Rect, "MiniGame3" );
			if( m3Hit ) {
				string _jsonStr_wrap = "{\"scene\": \"MiniGame3\", \"param\":\"3\"}";
				ChangeScene( _jsonStr_wrap );
			}
#endregion
			Rect qtRect = new Rect( 10, 80, 200, 20 );
			bool qtHit = GUI.Button( qtRect, "Quest" );
			if( qtHit ) {
				string _param = "\"\"";
				string wrapParam = "{\"scene\": \"Quest\", \"param\":" + _param + "}";
				// The empty param sends OpenUnityView down the DebugController path.
				OpenUnityView(wrapParam);
			}
			Rect reQtRect = new Rect( 210, 80, 200, 20 );
			bool reQtHit = GUI.Button( reQtRect, "Quest Resume" );
			if( reQtHit ) {
				ResumeUnityView(string.Empty);
			}

			Rect dRect = new Rect( 10, 100, 200, 20 );
			bool dHit = GUI.Button( dRect, "Data Clear" );
			if( dHit ) {
				// Also deletes VERSION_KEY, so the next Start resets quest data whenever the
				// version code is above 0.
				PlayerPrefs.DeleteAll();
			}
			
			Rect pRect = new Rect( 210, 100, 200, 20 );
			bool pvpbtHit = GUI.Button( pRect, "PVP" );
			if( pvpbtHit ) {
				string _param = "\"\"";
				string wrapParam = "{\"scene\": \"ShadowhazeBattle\", \"param\":" + _param + "}";
				OpenUnityView(wrapParam);
			}
		}
	}


	//
	// プロパティ
	//
	public BackActionStatus BackAction { set { backAction = value; } }
	/// <summary>
	/// Returns the cached m_questData; the code uses this and the field interchangeably.
	/// </summary>
	public QuestData QuestData { get { return m_questData; } }
	public string Param { get { return m_Param; } }

	//======================================
	// 結果判定
	//======================================
	private enum resultType {
		/// <summary>
		/// These values are written to playData["ret"] and compared against the server's
		/// result.ret.
		/// </summary>
		CLEAR = 1,
		RETIRE = 2
	}
}
