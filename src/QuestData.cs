/*
 * Parses a quest's JSON once when the quest starts, keeps it for reading, and keeps a separate
 * mutable playData dictionary; both are saved in PlayerPrefs under keys prefixed by the runtime
 * type name. Init parses the incoming JSON, and if a saved quest with the same wId and qId exists
 * it hands over to Resume, which restores both saved entries; otherwise Reset clears the cached
 * nodes and the saved entries before the new quest is stored and playData is built from the deck.
 * The Get* accessors cache child nodes of jsonElement on first use, so Reset must null them
 * whenever a different quest is loaded. The remaining methods preload image URLs, update the
 * playData entries for money, orbs, treasures and event status, and derive a per-event mastery
 * table.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using UnityEngine;
using MiniJSON;

/// <summary>
/// クエストパースデータクラス.
/// クエストスタート時に全て解析してデータを持つ.
/// </summary>
public class QuestData : MonoBehaviour
{
	/// <summary>
	/// セーブキー
	/// </summary>
	private const string KEY_PLAYDATA  = "playData";
	/// <summary>
	/// Each key suffix is joined with the runtime type name, for example "QuestData:firstData" for
	/// this class; the save, load and delete methods all build the key the same way.
	/// </summary>
	private const string KEY_FIRSTDATA = "firstData";
	
	/// <summary>
	/// プレイ時保存用データ
	/// </summary>
	public Dictionary<string, object> playData;
	
	/// <summary>
	/// コンストラクタ
	/// </summary>
	public QuestData()
	{
	}
	
	#region MonoBehaviour Events
	// Use this for initialization
	void Start ()
	{
	}
	
	// Update is called once per frame
	void Update ()
	{
	}
	#endregion
	
	#region Init / Resume
	/// <summary>
	/// Dataを初期化する.
	/// </summary>
	/// <param name='jsonStr'>
	/// Quest JSON.
	/// </param>
	public void Init(string jsonStr)
	{
		// The incoming quest is parsed into a local, so this.jsonElement is left untouched until
		// the saved-quest comparison has decided which data to keep.
		JSONElement jsonElement = new JSONElement();
		jsonElement.setJson(Json.Deserialize(jsonStr) as Dictionary<string, object>);
		
		// セーブデータが存在したらリジューム
		string saveQuestData = GetSaveQuestData();
		// A null or empty string both count as no saved quest.
		if (saveQuestData != null && saveQuestData.Length > 0) {
			JSONElement saveData = new JSONElement();
			saveData.setJson(Json.Deserialize(saveQuestData) as Dictionary<string, object>);
			
			// Only wId and qId decide the match. With a match, Resume reloads the saved JSON and
			// the parsed jsonStr is dropped.
			if (this.IsSameQuest(jsonElement, saveData)) {
				Resume();
				return;
			}
		}
		
		// A different quest, or none saved, clears both saved entries and every cached node
		// before the new quest is stored.
		Reset();
		
		// Assigned only after Reset, because Reset sets jsonElement back to null.
		this.jsonElement = jsonElement;

		// 基本情報をセット
		Native.setBaseUrl(GetRoot().getValueString("baseUrl"));
		Native.setImageBaseUrl(GetRoot().getValueString("imageBaseUrl"));
		// Only the exact value 1 turns sound on; 0, a missing key or any other number turns it
		// off.
		SystemSetting.PlayBGM = (GetRoot().getValueInt("bgm") == 1 ? true : false);
		SystemSetting.PlaySE  = (GetRoot().getValueInt("se") == 1 ? true : false);
		Debug.Log("bgm => " + SystemSetting.PlayBGM);
		Debug.Log("se  => " + SystemSetting.PlaySE);
		
		//
		// プレイ時保存用データの初期化
		//
		playData = new Dictionary<string, object>()
		{
			{"type", GetRoot().getValueInt("type")},
			{"k", GetRoot().getValueString("k")},
			{"gold", 0},
			{"money", 0},
			{"useGold", 0},
			{"ownGold", GetUser().getValueInt("gold")},
			{"hp", GetInitCharaHp()},
			{"hpm", GetInitMaxCharaHp()},
			{"sp", GetInitCharaSp()}
		};
	
		// The integer type is passed to EnumWrapper as its decimal string, for example 1 becomes
		// "1".
		questType = EnumWrapper<QuestType>.Parse(Convert.ToString(GetRoot().getValueInt("type")));
	
		this.resultData = new Dictionary<string, object>();

		// IsFirst is raised on each fresh start and on each resume so that one-time work can check
		// it and clear it.
		this.IsFirst = true;

		//
		// クエストタイプ別の初期化
		//
		switch (questType) {
			// Only a normal quest is written to PlayerPrefs here, so it is the only type a later
			// Init can resume. It preloads the small deck images and resets both named event
			// handlers.
			case QuestType.Quest:
				SaveQuestData();
				SavePlayData();
				LoadCharaSmallImg();
				EventHandlerManager.GetInstance().factory("startEventHandler").Reset();
				EventHandlerManager.GetInstance().factory("afterEventHandler").Reset();
				break;
	
			// Single battles and replays are not saved. They preload the battle images of the
			// deck, all enemy decks and the field, and start battleNum at 0. Any other type gets
			// no extra setup.
			case QuestType.SINGLE_BATTLE:
			case QuestType.REPLAY:
				LoadCharaBattleImg();
				LoadFieldBattleImg();
				playData["battleNum"] = 0;
				break;
		}
	}
	
	/// <summary>
	/// 保存データをからplaydDataを復元する.
	/// </summary>
	public void Resume()
	{
		// playDataの復元
		string saveQuestData = GetSaveQuestData();
		// Without a saved quest, Resume returns early and leaves every field as it was.
		if (saveQuestData == null || saveQuestData.Length == 0) {
			Debug.Log("Not Found Save Data!!");
			return;
		}
		
		// クエスト情報を復元
		this.jsonElement = new JSONElement();
		this.jsonElement.setJson(Json.Deserialize(saveQuestData) as Dictionary<string, object>);
		
		// 基本情報をセット
		Native.setBaseUrl(GetRoot().getValueString("baseUrl"));
		Native.setImageBaseUrl(GetRoot().getValueString("imageBaseUrl"));
		SystemSetting.PlayBGM = (GetRoot().getValueInt("bgm") == 1 ? true : false);
		SystemSetting.PlaySE  = (GetRoot().getValueInt("se") == 1 ? true : false);
		Debug.Log("bgm => " + SystemSetting.PlayBGM);
		Debug.Log("se  => " + SystemSetting.PlaySE);
		
		// プレイ情報を復元
		string savePlayData = GetSavePlayData();
		Debug.Log ("Save Data Restore : " + savePlayData);
		// playData comes from the second saved entry, so whatever was added to playData and saved
		// with SavePlayData comes back here.
		this.playData = Json.Deserialize(savePlayData) as Dictionary<string, object>;
		
		this.questType = EnumWrapper<QuestType>.Parse(Convert.ToString(GetRoot().getValueInt("type")));
		this.resultData = new Dictionary<string, object>();
		this.IsFirst = true;
		// IsResume is set only on this path; Reset clears it.
		this.IsResume = true;

		// Writes the just-loaded quest back under the same key; playData is not saved here.
		SaveQuestData();
		EventHandlerManager.GetInstance().factory("startEventHandler").Reset();
		EventHandlerManager.GetInstance().factory("afterEventHandler").Reset();
	}
	#endregion
	
	/// <summary>
	/// 初期データのクエストが保存されているものと同じかを確認
	/// </summary>
	/// <returns><c>true</c> if is same quest the specified jsonData saveData; otherwise, <c>false</c>.</returns>
	/// <param name="jsonData">Json data.</param>
	/// <param name="saveData">Save data.</param>
	private bool IsSameQuest(JSONElement jsonData, JSONElement saveData)
	{
		// Both documents must contain quest.questData. aId and sId are read only for the log
		// lines.
		JSONElement firstQuest = jsonData.get("quest").get("questData");
		int aIdF = firstQuest.getValueInt("aId");
		int wIdF = firstQuest.getValueInt("wId");
		int sIdF = firstQuest.getValueInt("sId");
		int qIdF = firstQuest.getValueInt("qId");
		Debug.Log(string.Format("First Data : aId = {0}, wId = {1}, sId = {2}, qId = {3}", aIdF, wIdF, sIdF, qIdF));
		
		JSONElement saveQuest = saveData.get("quest").get("questData");
		int aIdS = saveQuest.getValueInt("aId");
		int wIdS = saveQuest.getValueInt("wId");
		int sIdS = saveQuest.getValueInt("sId");
		int qIdS = saveQuest.getValueInt("qId");
		Debug.Log(string.Format("Save Data : aId = {0}, wId = {1}, sId = {2}, qId = {3}", aIdS, wIdS, sIdS, qIdS));
		
		return wIdF == wIdS && qIdF == qIdS;
	}
	
	/// <summary>
	/// クエストに必要なフィールド画像をプリロードする.
	/// </summary>
	public void LoadFieldBattleImg()
	{
		List<string> urls = new List<string>();
		// Example: model 2, wId 5 and bt 3 give "<imageBaseUrl>img/quest/field/2/5/bt3.jpg".
		int wId = GetQuestData().getValueInt("wId");
		JSONElement field = GetQuestData().get("field");
		int bt = field.getValueInt("bt");
		int model = field.getValueInt("model");
		
		urls.Add(string.Format("{0}img/quest/field/{1}/{2}/bt{3}.jpg", Native.getImageBaseUrl(), model, wId, bt));
		
		TextureManager.Instance.PreLoad(urls.ToArray());
	}
	
	/// <summary>
	/// クエストに必要なミドルチャラクター画像をプリロードする.
	/// </summary>
	public void LoadCharaSmallImg()
	{
		List<string> urls = new List<string>();
		
		// デッキキャラクター
		for (int i = 0; i < GetDeckData().getCount(); i++) {
			// Each deck entry gives one URL built from its ev and cId.
			JSONElement chara = GetDeckData().get(i);
			string url = string.Format("{0}img/chara/small/{1}/{2}.jpg", Native.getImageBaseUrl(), chara.getValueInt("ev"), chara.getValueInt("cId"));
			// Deck entries that share ev and cId give the same URL, so each image is queued only
			// once.
			if (!urls.Contains(url)) {
				urls.Add(url);
			}
		}
		
		// The whole list is handed over in a single call; the loop below only logs it.
		TextureManager.Instance.PreLoad(urls.ToArray());
		
		for (int i = 0; i < urls.Count; i++) {
			Debug.Log("Preload : " + urls[i]);
		}
	}
	
	/// <summary>
	/// クエストに必要なキャラクター画像をプリロードする.
	/// </summary>
	public void LoadCharaBattleImg()
	{
		List<string> urls = new List<string>();
		
		// デッキキャラクター
		for (int i = 0; i < GetDeckData().getCount(); i++) {
			JSONElement chara = GetDeckData().get(i);
			string url = string.Format("{0}img/chara/battle/{1}/{2}.png", Native.getImageBaseUrl(), chara.getValueInt("ev"), chara.getValueInt("cId"));
			if (!urls.Contains(url)) {
				urls.Add(url);
			}
		}
		
		// 敵
		foreach (string key in GetEnemyData().getKeys()) {
			// enemyData is an object keyed by enemy, and each value holds its own deckData list.
			// The same de-duplication covers deck and enemy images.
			for (int i = 0; i < GetEnemyData().get(key).get("deckData").getCount(); i++) {
				JSONElement chara = GetEnemyData().get(key).get("deckData").get(i);
				string url = string.Format("{0}img/chara/battle/{1}/{2}.png", Native.getImageBaseUrl(), chara.getValueInt("ev"), chara.getValueInt("cId"));
				if (!urls.Contains(url)) {
					urls.Add(url);
				}
			}
		}
		
		TextureManager.Instance.PreLoad(urls.ToArray());
		
		for (int i = 0; i < urls.Count; i++) {
			Debug.Log("Preload : " + urls[i]);
		}
	}
	
	/// <summary>
	/// クエストに必要な報酬画像をプリロードする.
	/// </summary>
	public void LoadIncentiveImg()
	{
		List<string> urls = new List<string>();
		
		// The event type "et" chooses the image: "m" gives the shared coin image, "i" an item, "c"
		// a character, and "mg" walks its treasures list, which uses the same three codes under
		// "type". Other event types add nothing.
		for (int i = 0; i < GetEvents().getCount(); i++) {
			JSONElement ev = GetEvents().get(i);
			switch (ev.getValueString("et")) {
				case "m":
					string murl = string.Format("{0}img/common/item/big/coin.png", Native.getImageBaseUrl());
					if (!urls.Contains(murl)) {
						urls.Add(murl);
					}
					break;
				case "i":
					string iurl = string.Format("{0}img/item/big/all/{1}.png", Native.getImageBaseUrl(), ev.getValueInt("id"));
					if (!urls.Contains(iurl)) {
						urls.Add(iurl);
					}
					break;
				case "c":
					string curl = string.Format("{0}img/chara/big/{1}/{2}.jpg", Native.getImageBaseUrl(), ev.getValueInt("ev"), ev.getValueInt("id"));
					if (!urls.Contains(curl)) {
						urls.Add(curl);
					}
					break;
				case "mg":
					JSONElement treaContents =  ev.get("treasures");
					for (int j = 0; j < treaContents.getCount(); j++) {
						JSONElement treaContent =  treaContents.get(j);
						switch (treaContent.getValueString("type")) {
							case "m":
								string murl2 = string.Format("{0}img/common/item/big/coin.png", Native.getImageBaseUrl());
								if (!urls.Contains(murl2)) {
									urls.Add(murl2);
								}
								break;
							case "i":
								string iurl2 = string.Format("{0}img/item/big/all/{1}.png", Native.getImageBaseUrl(), treaContent.getValueInt("id"));
								if (!urls.Contains(iurl2)) {
									urls.Add(iurl2);
								}
								break;
							case "c":
								string curl2 = string.Format("{0}img/chara/big/{1}/{2}.jpg", Native.getImageBaseUrl(), treaContent.getValueInt("ev"), treaContent.getValueInt("id"));
								if (!urls.Contains(curl2)) {
									urls.Add(curl2);
								}
								break;
						}
					}
					break;
			}
		}
		
		foreach (string key in GetEnemyData().getKeys()) {
			JSONElement enemyData = GetEnemyData().get(key);
			// An enemy drop is checked in a fixed order: item id first, then treasure aId and
			// number, then character id and ev. Only the first match adds a URL.
			if (enemyData.hasKey("diId")) {
				string iurl3 = string.Format("{0}img/item/big/all/{1}.png", Native.getImageBaseUrl(), enemyData.getValueInt("diId"));
				if (!urls.Contains(iurl3)) {
					urls.Add(iurl3);
				}
			} else if (enemyData.hasKey("dtNo") && enemyData.hasKey("dtAid")) {
				string turl3 = string.Format("{0}img/treasure/big/{1}/{2}.png", Native.getImageBaseUrl(), enemyData.getValueInt("dtAid"), enemyData.getValueInt("dtNo"));
				if (!urls.Contains(turl3)) {
					urls.Add(turl3);
				}
			} else if (enemyData.hasKey("dcId") && enemyData.hasKey("dcEv")) {
				string curl3 = string.Format("{0}img/chara/big/{1}/{2}.jpg", Native.getImageBaseUrl(), enemyData.getValueInt("dcEv"), enemyData.getValueInt("dcId"));
				if (!urls.Contains(curl3)) {
					urls.Add(curl3);
				}
			}
		}
		
		TextureManager.Instance.PreLoad(urls.ToArray());
		
		for (int i = 0; i < urls.Count; i++) {
			Debug.Log("Preload : " + urls[i]);
		}
	}
	
	#region Save/Load
	/// <summary>
	/// True when a saved quest entry exists, which is also the condition Init checks before it
	/// tries to resume.
	/// </summary>
	public bool ExistsQuestData()
	{
		string saveQuestData = GetSaveQuestData();
		return saveQuestData != null && saveQuestData.Length > 0;
	}
	
	/// <summary>
	/// Same check for the saved playData entry, which is written separately from the quest entry.
	/// </summary>
	public bool ExistsPlayData()
	{
		string savePlayData = GetSavePlayData();
		return savePlayData != null && savePlayData.Length > 0;
	}
	
	/// <summary>
	/// 初期化データの保存データを取得
	/// </summary>
	/// <returns>The save quest data.</returns>
	public string GetSaveQuestData()
	{
		string key = string.Format("{0}:{1}", this.GetType().Name, KEY_FIRSTDATA);
		// Returns the string stored for the key, or the PlayerPrefs default when nothing has been
		// saved.
		return PlayerPrefs.GetString(key);
	}
	
	/// <summary>
	/// プレイ時の保存データを取得
	/// </summary>
	public string GetSavePlayData()
	{
		string key = string.Format("{0}:{1}", this.GetType().Name, KEY_PLAYDATA);
		return PlayerPrefs.GetString(key);
	}
	
	/// <summary>
	/// 最初に取得したクエスト情報の保存
	/// </summary>
	public void SaveQuestData()
	{
		string key = string.Format("{0}:{1}", this.GetType().Name, KEY_FIRSTDATA);
		// Serializes the whole parsed quest, so jsonElement must already be set.
		PlayerPrefs.SetString(key, Json.Serialize(jsonElement.getHash()));
		PlayerPrefs.Save();
	}
	
	/// <summary>
	/// プレイ時のデータをセーブする.
	/// </summary>
	public void SavePlayData()
	{
		string key = string.Format("{0}:{1}", this.GetType().Name, KEY_PLAYDATA);
		// playData must hold only types the JSON serializer can write, such as strings, numbers,
		// lists and string-keyed dictionaries.
		string val = Json.Serialize(playData);
		PlayerPrefs.SetString(key, val);
		PlayerPrefs.Save();
		Debug.Log("Save Play Data : " + val);
	}

	#endregion
	
	/// <summary>
	/// 保存データの削除.
	/// </summary>
	public void ResetSaveData()
	{
		// Deletes both entries and flushes them to disk right away, so ExistsQuestData and
		// ExistsPlayData return false afterwards.
		string key = string.Format("{0}:{1}", this.GetType().Name, KEY_PLAYDATA);
		PlayerPrefs.DeleteKey(key);
		key = string.Format("{0}:{1}", this.GetType().Name, KEY_FIRSTDATA);
		PlayerPrefs.DeleteKey(key);
		PlayerPrefs.Save();
	}
	
	/// <summary>
	/// 保存しているデータを削除する.
	/// </summary>
	public void Reset()
	{
		// Every lazily cached node and the mastery table are cleared so the getters rebuild them
		// from the next jsonElement instead of returning nodes of the previous quest.
		jsonElement = null;
		playData = null;
		resultData = null;
		IsFirst = false;
		IsResume = false;
		
		root = null;
		userData = null;
		user = null;
		deckData = null;
		questData = null;
		enemyData = null;
		
		events = null;
		
		masteryList = null;
		
		// Also removes the saved entries from PlayerPrefs, so a later Init cannot resume this
		// quest.
		ResetSaveData();
	}
	
	/// <summary>
	/// クエスト内容データ
	/// </summary>
	public JSONElement   jsonElement;
	
	/// <summary>
	/// Init and Resume replace this with a new empty dictionary; Reset sets it to null.
	/// </summary>
	public  Dictionary<string, object> ResultData
	{
		get { return resultData; }
		set { resultData = value; }
	}
	private Dictionary<string, object> resultData;
	
	/// <summary>
	/// 一回のみ行いたい処理ように初回判定する
	/// </summary>
	public  bool IsFirst
	{
		// Set to true by Init and Resume and to false by Reset.
		get { return isFirst; }
		set { isFirst = value; }
	}
	private bool isFirst;
	
	/// <summary>
	/// リジューム時であることが分かるフラグ.
	/// </summary>
	public bool IsResume
	{
		get { return isResume; }
		set { isResume = value; }
	}
	private bool isResume;
	
	/// <summary>
	/// プレイ中のクエストタイプ
	/// </summary>
	private QuestType questType;
	
	/// <summary>
	/// プレイ中のクエスト状態を確認
	/// </summary>
	/// <returns><c>true</c> if this instance is play quest; otherwise, <c>false</c>.</returns>
	public bool IsPlayQuest()
	{
		// True only for QuestType.Quest. A single battle, a replay or any other type gives false.
		return QuestType.Quest == questType;
	}
	
	/// <summary>
	/// プレイ中のクエスト状態を確認
	/// </summary>
	/// <returns><c>true</c> if this instance is play single battle; otherwise, <c>false</c>.</returns>
	public bool IsSingleBattle()
	{
		return QuestType.SINGLE_BATTLE == questType;
	}
	
	/// <summary>
	/// プレイ中のクエスト状態を確認
	/// </summary>
	/// <returns><c>true</c> if this instance is play pvp; otherwise, <c>false</c>.</returns>
	public bool IsPlayPvp()
	{
		// Reads the battle type of event 0, and only when the quest type is SINGLE_BATTLE.
		bool isPvp = false;
		if (IsSingleBattle()) {
			BattleType battleType = GetBattleType(0);
			if (battleType == BattleType.PVP_NORMAL || battleType == BattleType.PVP_TREASURE) {
				isPvp = true;
			}
		}
		
		return isPvp;
	}
	
	/// <summary>
	/// プレイ中のクエスト状態を確認
	/// </summary>
	/// <returns><c>true</c> if this instance is play replay; otherwise, <c>false</c>.</returns>
	public bool IsPlayReplay()
	{
		// This needs questType SINGLE_BATTLE together with a replay battle type on event 0. A
		// quest started with QuestType.REPLAY therefore returns false here.
		bool isReplay = false;
		if (IsSingleBattle()) {
			BattleType battleType = GetBattleType(0);
			if (battleType == BattleType.REPLAY_NORMAL || battleType == BattleType.REPLAY_TREASURE) {
				isReplay = true;
			}
		}
		
		return isReplay;
	}
	
	/// <summary>
	/// プレイ中のクエスト状態を確認
	/// </summary>
	/// <returns><c>true</c> if this instance is play opening battle; otherwise, <c>false</c>.</returns>
	public bool IsPlayOpeningBattle()
	{
		// Same pattern as above: a single battle whose first event has the opening battle type.
		bool isOpeningBattle = false;
		if (IsSingleBattle()) {
			BattleType battleType = GetBattleType(0);
			if (battleType == BattleType.OPENING) {
				isOpeningBattle = true;
			}
		}
		
		return isOpeningBattle;
	}
	
	#region クエスト情報取得
	/// <summary>
	/// JSON情報からRootNodeを取得
	/// </summary>
	public JSONElement GetRoot()
	{
		// Every other accessor goes through this one, so jsonElement must be set first; the cached
		// node stays in use until Reset clears it.
		if (root == null) {
			root = jsonElement.get("quest");
		}
		return root;
	}
	private JSONElement root;
	
	/// <summary>
	/// User Node を取得
	/// </summary>
	/// <returns></returns>
	public JSONElement GetUserData()
	{
		if (userData == null) {
			userData = GetRoot().get("userData");
		}
		return userData;
	}
	private JSONElement userData;
	
	/// <summary>
	/// User Data を取得
	/// </summary>
	/// <returns></returns>
	public JSONElement GetUser()
	{
		if (user == null) {
			user = GetUserData().get("user");
		}
		return user;
	}
	private JSONElement user;
	
	/// <summary>
	/// Deck Data を取得
	/// </summary>
	/// <returns></returns>
	public JSONElement GetDeckData()
	{
		if (deckData == null) {
			deckData = GetUserData().get("deckData");
		}
		return deckData; 
	}
	private JSONElement deckData;
	
	/// <summary>
	/// クエスト情報を取得
	/// </summary>
	/// <returns></returns>
	public JSONElement GetQuestData()
	{
		if (questData == null) {
			questData = GetRoot().get("questData");
		}
		return questData;
	}
	private JSONElement questData;
	
	/// <summary>
	/// クエスト内イベント情報を取得
	/// </summary>
	/// <returns></returns>
	public JSONElement GetEvents()
	{
		if (events == null) {
			events = GetQuestData().get("events");
		}
		return events;
	}
	private JSONElement events;
	
	/// <summary>
	/// 敵データを取得
	/// </summary>
	/// <returns></returns>
	public JSONElement GetEnemyData()
	{
		if (enemyData == null) {
			enemyData = GetRoot().get("enemyData");
		}
		return enemyData;
	}
	private JSONElement enemyData;
	
	/// <summary>
	/// i is an index into the events list, and "bt" is passed to the parser as a decimal string.
	/// </summary>
	public BattleType GetBattleType(int i)
	{
		JSONElement ev = GetEvents().get(i);
		Debug.Log ("battle type : " + ev.getValueInt("bt"));
		return EnumWrapper<BattleType>.Parse(Convert.ToString(ev.getValueInt("bt")));
	}
	
	/// <summary>
	/// クエスト内キャラクター情報を取得
	/// </summary>
	/// <returns></returns>
	public Dictionary<string, object> GetInitCharaHp()
	{
		// Keyed by each deck entry's "id" string with its "h" value. If two entries share an id,
		// the later one wins.
		Dictionary<string, object> dic = new Dictionary<string, object>();
		
		JSONElement deckData = GetDeckData();
		for (int i = 0; i < deckData.getCount(); i++) {
			JSONElement data = deckData.get(i);
			dic[data.getValueString("id")] = data.getValueInt("h");
		}
		
		return dic;
	}
	
	/// <summary>
	/// クエスト内キャラクター情報を取得
	/// </summary>
	/// <returns>最大Hp</returns>
	public Dictionary<string, object> GetInitMaxCharaHp()
	{
		// Same keys as GetInitCharaHp, holding "hm" values.
		Dictionary<string, object> dic = new Dictionary<string, object>();
		
		JSONElement deckData = GetDeckData();
		for (int i = 0; i < deckData.getCount(); i++) {
			JSONElement data = deckData.get(i);
			dic[data.getValueString("id")] = data.getValueInt("hm");
		}
		
		return dic;
	}
	
	/// <summary>
	/// クエスト内キャラクター情報を取得
	/// </summary>
	/// <returns></returns>
	public Dictionary<string, object> GetInitCharaSp()
	{
		// Same keys again, holding "sp" values; Init stores all three maps in playData.
		Dictionary<string, object> dic = new Dictionary<string, object>();
		
		JSONElement deckData = GetDeckData();
		for (int i = 0; i < deckData.getCount(); i++) {
			JSONElement data = deckData.get(i);
			dic[data.getValueString("id")] = data.getValueInt("sp");
		}
		
		return dic;
	}
	
	/// <summary>
	/// Builds a table from event index to a progress value. Battle-like events get even steps up to
	/// 100, and every other event gets a value partway to the next battle. The table is cached
	/// until Reset.
	/// </summary>
	public Dictionary<int, double> GetMasteryList()
	{
		if (masteryList != null) {
			return masteryList;
		}
		
		List<object> events = GetEvents().list;
		int battleCount     = 0;
		for (int i = 0; i < events.Count; i++) {
			Dictionary<string, object> dic = events[i] as Dictionary<string, object>;
			// Only "b" and "mg" events, and the last event, count as battles; all others take a
			// value between their neighbouring battles.
			if ("b" == dic["et"].ToString() || "mg" == dic["et"].ToString() || i == events.Count - 1) {
				battleCount++;
			}
		}
		
		// Example: events b, s, b, b, b give 4 battle points (indexes 0, 2, 3 and 4, where 4 is
		// also the last event), so measure is ceil(100/4) = 25.
		int measure    = (int)Math.Ceiling(100.0 / battleCount);
		int page       = measure;
		
		// 最初に割り出すデータ
		Dictionary<int, double> dicFirst = new Dictionary<int, double>();
		for (int i = 0; i < events.Count; i++) {
			Dictionary<string, object> dic = events[i] as Dictionary<string, object>;
			if ("b" == dic["et"].ToString() || "mg" == dic["et"].ToString() || i == events.Count - 1) {
				// Values go 25, 50, 75, 100 in the example. Any value above
				// Const.QUEST_MAX_MASTERY is lowered to it.
				if (page > Const.QUEST_MAX_MASTERY) {
					page = Const.QUEST_MAX_MASTERY;
				}
				dicFirst.Add(i, page);
				page += measure;
			}
		}
		
		// 直近のページ数を足して間の値を出す
		for (int i = 0; i < events.Count; i++) {
			Dictionary<string, object> dic = events[i] as Dictionary<string, object>;
			if ("b" != dic["et"].ToString() && "mg" != dic["et"].ToString() && i != events.Count - 1) {
				// A non-battle event reads the entry directly before it (0 at the start) and the
				// nearest battle after it.
				double beforePage = dicFirst.ContainsKey(i - 1) ? dicFirst[i - 1] : 0;
				// Values rise with the event index, so the smallest value after i belongs to the
				// nearest later battle point. The last event is always a battle point, so that set
				// is never empty.
				double nextPage   = dicFirst.Where(p => p.Key > i).Min(p => p.Value);
				// Example: index 1 between 25 and 50 gets 25 + ceil(12.5) = 38. For b, s, s, b (50
				// and 100), index 1 gets 75, and index 2 reads that new 75 and gets 88.
				page = (int)beforePage + (int)Math.Ceiling((nextPage - beforePage) / 2);
				dicFirst.Add(i, page);
			}
		}
		
		// ソートする
		int[] keyArray = new int[dicFirst.Count];
		double[] valArray = new double[dicFirst.Count];
		dicFirst.Keys.CopyTo(keyArray, 0);
		dicFirst.Values.CopyTo(valArray, 0);
		
		// Sorting the keys with their values lets the next loop insert entries in ascending
		// event-index order.
		Array.Sort(keyArray, valArray);
		
		Dictionary<int, double> dicLast = new Dictionary<int, double>();
		for (int i = 0; i < keyArray.Length; i++) {
			dicLast.Add(keyArray[i], valArray[i]);
		}
		masteryList = dicLast;
		
		return masteryList;
	}
	private Dictionary<int, double> masteryList;
	
	/// <summary>
	/// On the first call this creates the empty container and returns null. Keys are decimal
	/// strings, so they still match after playData has been saved as JSON and restored.
	/// </summary>
	public Dictionary<string, object> GetEventStatus(int key)
	{
		if (!playData.ContainsKey("eventStatus")) {
			playData["eventStatus"] = new Dictionary<string, object>();
			return null;
		}
		
		Dictionary<string, object> status = playData["eventStatus"] as Dictionary<string, object>;
		if (!status.ContainsKey(Convert.ToString(key))) {
			return null;
		}
		
		return status[Convert.ToString(key)] as Dictionary<string, object>;
	}
	
	/// <summary>
	/// Replaces any earlier status stored for the same event key.
	/// </summary>
	public void SetEventStatus(int key, Dictionary<string, object> status)
	{
		if (!playData.ContainsKey("eventStatus")) {
			playData["eventStatus"] = new Dictionary<string, object>();
		}
		
		Dictionary<string, object> eventStatus = playData["eventStatus"] as Dictionary<string, object>;
		eventStatus[Convert.ToString(key)] = status;
	}
	
	public void UpdateOrbNum(Prop prop, int num)
	{
		// Orb counts are keyed by the Prop value as a decimal string. Convert.ToInt32 also reads
		// counts that were restored from saved JSON.
		Dictionary<string, object> orbNum = playData.ContainsKey("orbNum") ? playData["orbNum"] as Dictionary<string, object> : new Dictionary<string, object>();
		var key = Convert.ToString((int)prop);
		
		if (orbNum.ContainsKey(key)) {
			// Example: Prop 3 with a stored 2 and num 5 gives "3" = 7. A negative num lowers the
			// count.
			orbNum[key] = Convert.ToInt32(orbNum[key]) + num;
		} else {
			orbNum[key] = num;
		}
		
		// Writing back is needed when the dictionary was just created above.
		playData["orbNum"] = orbNum;
	}
	
	public List<object> GetTreasures()
	{
		if (!playData.ContainsKey("treasures")) {
			playData["treasures"] = new List<object>();
		}
		
		// Returns the stored list itself, so changes made by the caller go straight into playData.
		return playData["treasures"] as List<object>;
	}
	
	public void AddTreasure(Dictionary<string, object> param)
	{
		// The type code comes from "type" when present, otherwise from "et", so the same method
		// accepts both treasure content entries and event entries.
		List<object> list = playData.ContainsKey("treasures") ? playData["treasures"] as List<object> : new List<object>();
		Dictionary<string, object> treasure = new Dictionary<string, object>();
		string type = param.ContainsKey("type") ? Convert.ToString(param["type"]) : Convert.ToString(param["et"]);
		
		switch (type) {
			case "i":
				treasure["type"] = "i";
				treasure["id"]   = param["id"];
				// num defaults to 1 when missing. For a type outside i, c and t, the treasure
				// dictionary stays empty but is still appended.
				treasure["num"]  = param.ContainsKey("num") ? param["num"] : 1;
				break;
			case "c":
				treasure["type"] = "c";
				treasure["id"]   = param["id"];
				treasure["ev"]   = param["ev"];
				treasure["num"]  = param.ContainsKey("num") ? param["num"] : 1;
				break;
			case "t":
				treasure["type"] = "t";
				treasure["aId"]  = param["aId"];
				treasure["no"]   = param["no"];
				treasure["num"]  = param.ContainsKey("num") ? param["num"] : 1;
				break;
		}
		
		list.Add(treasure);
		// Writing back is needed when the list was just created above.
		playData["treasures"] = list;
	}
	
	/// <summary>
	/// PlayDataの「money」を増減させる
	/// </summary>
	/// <param name="addNum">Add number.</param>
	public void AddMoney(int addNum)
	{
		// A negative addNum lowers the amount. The result is not limited to zero or above.
		if (playData.ContainsKey("money")) {
			int currentMoney = Convert.ToInt32(playData["money"]);
			playData["money"] = currentMoney + addNum;
			Debug.Log(string.Format("Add Money : current = {0}, add = {1}, result = {2}", currentMoney, addNum, playData["money"]));
			
		} 
		else {
			playData["money"] = addNum;
			Debug.Log(string.Format("Add Money : current = {0}, add = {1}, result = {2}", 0, addNum, playData["money"]));
		}
	}
	#endregion
	
	#region Debug Menu
	/// <summary>
	/// Static tables that map short text keys to integer codes; "local" is the only negative entry.
	/// </summary>
	private static Dictionary<string, int> keyVersion = new Dictionary<string, int>() {
		{"local", -1},
		{"release", 0},
		{"xmas", 1},
		{"trivia", 2},
		{"ground", 3}
	};
	
	/// <summary>
	/// Maps the four single- or double-letter keys to the codes 0 to 3.
	/// </summary>
	private static Dictionary<string, int> keyL = new Dictionary<string, int>() {
		{"s", 0},
		{"m", 1},
		{"l", 2},
		{"cl", 3}
	};
	
	/// <summary>
	/// Maps three short action keys to the codes 0 to 2.
	/// </summary>
	private static Dictionary<string, int> keyAction = new Dictionary<string, int>() {
		{"mes", 0},
		{"btn", 1},
		{"sel", 2}
	};
	#endregion
}
