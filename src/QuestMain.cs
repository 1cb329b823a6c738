/*
 * Runs the quest screen: a timed walk across the field during which events placed at mastery
 * points fire battles, minigames or rewards, until the clear sequence ends the quest. Start takes
 * QuestData from the scene manager, or from a debug controller when there is none, and then calls
 * Init, Restore and Play in that order. Init builds the managers and the deck, Restore rebuilds
 * each event's status and the walk position, and Play fades in and either resumes an interrupted
 * event or calls Move. Move tweens the position from 0 to 1 and calls ExecuteEvent when the
 * position crosses an event. Steps queued on an EventHandler run through DoEvent, which calls
 * methods of this component by name, each step starting the next from its callback. The shared
 * state is nowPosition, lapsedTime, questEventStatementDic and the isMovingField and isAbleTouch
 * flags.
 */
using UnityEngine;
using System;
using System.Collections.Generic;
using MiniJSON;
using System.Linq;

/// <summary>
/// クエスト画面
/// </summary>
public class QuestMain : MonoBehaviour {
	/// <summary>
	/// Seconds a full walk from position 0 to 1 takes. An event at mastery m gets lapsedTime ceil(m
	/// / 100 * 16), so mastery 50 gives 8 seconds, and Move's tween runs for 16 minus lapsedTime.
	/// </summary>
	private const float MASTERY_TIME = 16f;
	/// <summary>
	/// Maps the quest's clearType 1 to 4 onto the atlas the clear popup shows in OnComplete; any
	/// other value throws KeyNotFoundException at that lookup.
	/// </summary>
	private Dictionary<int, string> CLEAR_TYPE_DICT = new Dictionary<int, string>(){
		{1, "questClear"},
		{2, "stageClear"},
		{3, "worldClear"},
		{4, "areaClear"}
	};
	public Camera mainCamera;
	public Light questLight;
	/// <summary>
	/// Full-screen black overlay, made opaque by Init and faded out by Play.
	/// </summary>
	private exSprite spriteBlack;

	/// <summary>
	/// クエスト開始時のタイトルアトラス表示
	/// </summary>
	private GameObject title;
	private Shutter shutter;
	private WindowFilter windowFilter;
	private PauseLayer pauseLayer;

	// ステージ画面表示時のパラメータ
	private QuestData data;
	/// <summary>
	/// Mastery value of each event, in the order Restore reads them; GetTargetMastery scans it as
	/// adjacent pairs, so it must be ascending.
	/// </summary>
	private List<double> masteryList;
	/// <summary>
	/// Keyed by mastery value. Each entry is the mutable status dictionary (index, mastery,
	/// lapsedTime, nowPosition, isStart, isEnd) that ExecuteEvent marks and data.SetEventStatus
	/// stores.
	/// </summary>
	private Dictionary<double, Dictionary<string, object>> questEventStatementDic;

	private SceneManager sceneManager;
	private DeckManager deckManager;
	private FieldManager fieldManager;
	private ProgressManager progressManager;
	private UserStatusManager userStatusManager;
	private SoundManager soundManager;
	//　所持しているオーブの総数
	private Dictionary<string, object> userOrb;
	/// <summary>
	/// Walk seconds already used, restored as the largest saved lapsedTime; Move subtracts it from
	/// MASTERY_TIME.
	/// </summary>
	private float lapsedTime = 0f;
	/// <summary>
	/// Walk position from 0 to 1, turned into mastery by progressManager.CalcMastery.
	/// </summary>
	private float nowPosition = 0f;
	/// <summary>
	/// Battle counter, mirrored into playData["battleNum"].
	/// </summary>
	private int battleNum;
	/// <summary>
	/// While true, Update bobs the camera and advances the field.
	/// </summary>
	private bool isMovingField = false;
	/// <summary>
	/// Gates the pause button; cleared during battles, minigames and the clear sequence.
	/// </summary>
	private bool isAbleTouch = true;
	/// <summary>
	/// Makes OnComplete run only once.
	/// </summary>
	private bool onCompleted = false;
	/// <summary>
	/// Drained by DoEvent in Start before Init; ExecuteEvent queues CloseShutter here before
	/// switching to a minigame.
	/// </summary>
	private EventHandler startEventHandler;
	/// <summary>
	/// Drained after a resume popup or on return from another scene; Play queues DownCharaHpBar
	/// here when a minigame was interrupted.
	/// </summary>
	private EventHandler afterEventHandler;

	#region NGUI


	/// <summary>
	/// Raycast Camera.
	/// </summary>

	public Camera GUICamera;

	/// <summary>
	/// Layer mask used for the events. If you're building a UI that has a camera overhead, make sure
	/// to set this mask to include everything that the camera can see that has a UI, and absolutely
	/// nothing else, for improved performace.
	/// </summary>

	public LayerMask GUILayerMask;

	protected Vector3 mBeginInputPosition;
	protected Vector3 mPrevInputPosition;
	protected string mBeginInputButton;
	protected GameObject mPressedButton;

	static Vector3 mPressedScale = new Vector3(1.1f, 1.1f, 1);

	#endregion
	void Awake() {
		// The configured time scale, which the pause button sets to 0 and ReturnBtn restores.
		Time.timeScale = SystemSetting.TimeScale;
	}

	void Start () {	
		// Creates the web request controller once and names it so later Find calls locate it.
		GameObject webRequestController = GameObject.Find("WebRequest");
		if(webRequestController == null) {
			webRequestController = Instantiate(Resources.Load("Controller/WebRequest")) as GameObject;
			webRequestController.name = "WebRequest";
		}
		// Whether a SceneManager object exists decides between the normal path and the standalone
		// debug path.
		GameObject sceneController = GameObject.Find("SceneManager");

		if(sceneController != null) {
			sceneManager = sceneController.GetComponent<SceneManager>();
			this.data = sceneManager.QuestData;
			if(this.data.IsFirst) {
				Native.openUnityViewComplete();
			}

			afterEventHandler = EventHandlerManager.GetInstance().factory("afterEventHandler");
			startEventHandler = EventHandlerManager.GetInstance().factory("startEventHandler");				

			// With a null onComplete, Init runs as soon as this first DoEvent call returns, not
			// after the queued steps have called back.
			DoEvent(startEventHandler, null);
			// Order matters: Init builds the managers Restore uses, and Restore sets the
			// nowPosition that Play reads.
			this.Init();
			this.Restore();
			this.Play();
			// On first entry the battle, character and reward images load at 0, 1 and 2 seconds to
			// spread the work out.
			if(this.data.IsFirst) {
				data.LoadFieldBattleImg();
				SystemCommon.GetInstance().SetTimeout(() => {
					data.LoadCharaBattleImg();
				}, 1000);
				SystemCommon.GetInstance().SetTimeout(() => {
					data.LoadIncentiveImg();
				}, 2000);
			}
		}
		else {
			// Without a SceneManager, a DebugController builds QuestData from the server and the
			// same Init, Restore and Play sequence runs in its callback; the debug object is
			// destroyed 2 seconds later.
			GameObject gmdebug = Instantiate(Resources.Load("Controller/DebugController")) as GameObject;
			DebugController controller = gmdebug.GetComponent<DebugController>();
			controller.isAccessServer = true;
			controller.CreateData(QuestType.Quest, (QuestData _questData)=> {
				this.data = _questData;
				this.Init();
				this.Restore();
				this.Play();
				if(this.data.IsFirst) {
					data.LoadFieldBattleImg();
					SystemCommon.GetInstance().SetTimeout(() => {
						data.LoadCharaBattleImg();
					}, 1000);
					SystemCommon.GetInstance().SetTimeout(() => {
						data.LoadIncentiveImg();
					}, 2000);
				}
				SystemCommon.GetInstance().SetTimeout(() => {
					Destroy(gmdebug);
				}, 2000);
			});
		}
	}
	
	void Update () { 
		if(this.isMovingField) {
			// The camera follows this object in x and z and bobs in y as 1 + 2|sin(frame * 0.1)|,
			// so between 1 and 3.
			mainCamera.transform.position = new Vector3(transform.position.x, 1f + 2f * Math.Abs(Mathf.Sin(Time.frameCount * 0.1f)), transform.position.z);
			this.fieldManager.OnUpdate();
		}
		// Input is checked every frame, even while the field is stopped.
		CheckTouch();
	}

	/// <summary>
	/// 初期化
	/// </summary>
	protected void Init() {
		// The overlay is stretched over the whole view and made opaque so Play can fade the field
		// in.
		spriteBlack = GameObject.Find("MainLayer/Title/Black").GetComponent<exSprite>();
		spriteBlack.color = new Color(1f, 1f, 1f, 1f);
		spriteBlack.scale = new Vector2(1000f, 2000f);
		var questData = data.GetQuestData().getHash();
		var deckList = (List<object>)this.data.GetDeckData().list;
		this.windowFilter = WindowFilter.GetInstance().Init();

		// field data
		var fieldData = questData["field"] as Dictionary<string, object>;
		// wId is the field id and is also parsed as the Prop shown on the title.
		int fieldId = int.Parse(questData["wId"].ToString());
		this.fieldManager = FieldManager.GetInstance().Init(fieldId, fieldData);
		
		// The title only appears on the first entry into the quest; Move fades it out and destroys
		// it once walking starts.
		if(data.IsFirst) {
			// タイトルアトラス表示(暗転)
			this.title = (GameObject)Instantiate(Resources.Load("Models/QuestTitle") as GameObject);
			title.transform.parent 			= GameObject.Find("Title").transform;
			title.transform.localPosition 	= Vector3.zero;
			var titleManager 				= title.GetComponent<QuestTitleManager>();
			titleManager.SetTitle(Convert.ToString(questData["questTitle"]));
			titleManager.SetProp(EnumWrapper<Prop>.Parse(fieldId.ToString()));
			titleManager.FadeIn(1.5f);
		}

		// charaStatus init
		var hpDict =  data.playData["hp"] as Dictionary<string, object>;
		var spDict = data.playData["sp"] as Dictionary<string, object>;
		this.deckManager = DeckManager.GetInstance().Init();
		for (var i = 0; i < deckList.Count; i++) {
			var deck = deckList[i] as Dictionary<string, object>;
			//　スキル1
			var viewSkill1 = deck["sk1d"] as Dictionary<string, object>;
			// A missing skill dictionary or missing "n" key gives an empty skill name.
			string skillName1 = (viewSkill1 == null || !viewSkill1.ContainsKey("n")) ?  string.Empty : viewSkill1["n"].ToString();
			// スキル2
			var viewSkill2 = deck["sk2d"] as Dictionary<string, object>;
			string skillName2 = (viewSkill2 == null || !viewSkill2.ContainsKey("n")) ?  string.Empty : viewSkill2["n"].ToString();
			// スキル3
			var viewSkill3 = deck["sk3d"] as Dictionary<string, object>;
			string skillName3 = (viewSkill3 == null || !viewSkill3.ContainsKey("n")) ?  string.Empty : viewSkill3["n"].ToString();
			UserChara chara = new UserChara
			{
				CharaId		 	=	int.Parse(deck["cId"].ToString()),
				Evol		 	=	int.Parse(deck["ev"].ToString()),
				Level		 	=	int.Parse(deck["lv"].ToString()),
				SkillName1		=	skillName1,
				SkillName2		=	skillName2,
				SkillName3		=	skillName3,
				SkillPoint		=	Convert.ToInt32(spDict[deck["id"].ToString()]),
				MaxSkillPoint   =   int.Parse(deck["spm"].ToString()),
				Hp		  	    =	Convert.ToInt32(hpDict[deck["id"].ToString()]),
				MaxHp	  	  	=	int.Parse(deck["hm"].ToString())
			};
			this.deckManager.AddCharaStatus(chara);

		}

		// ユーザーステータス
		this.progressManager 	= ProgressManager.GetInstance().Init();
		this.userStatusManager 	= UserStatusManager.GetInstance().Init();
		InitOrb();

		// シャッター初期化
		if(this.shutter == null) {
			this.shutter = Shutter.GetInstance().Init();
		}
		
		// ポーズレイヤ初期化
		pauseLayer = GameObject.Find("PauseLayer").GetComponent<PauseLayer>().Init();
		// The pause layer is bound to the main camera's object.
		pauseLayer.initPauseLayer(Camera.main.gameObject);   
	}

	/// <summary>
	///　オーブを更新
	/// </summary>
	public void InitOrb() {
		// Rebuilt on every call, so the counts always start from the user's base orbs plus the
		// in-quest change.
		this.userOrb = new Dictionary<string, object>();
		// ユーザーのオーブ数
		var orbData = data.GetUserData().getHash()["orbData"]as Dictionary<string, object>;
		// クエスト中のオーブ数
		var playOrb = data.playData.ContainsKey("orbNum") ? data.playData["orbNum"] as Dictionary<string, object> : new Dictionary<string, object>();
		foreach(var key in orbData.Keys) {
			var ownOrb = Convert.ToInt32(orbData[key]);
			if(playOrb.ContainsKey(key)) {
				var nowOrb = Convert.ToInt32(playOrb[key]);
				var maxOrb = OrbManager.GetMaxNum();
				//　マイナス値がきたら
				if(nowOrb + ownOrb < 0){
					this.userOrb[key] = 0;
				} else if(nowOrb + ownOrb > maxOrb) {
					// オーブ取得上限
					this.userOrb[key] = maxOrb;
				}else {
					this.userOrb[key] = nowOrb + ownOrb;
				}
			} else {
				// Counts without an in-quest entry are copied unclamped.
				this.userOrb.Add(key, ownOrb);
			}
		}
		var orbInfo = GameObject.Find("OrbInfo");
		foreach(var key in this.userOrb.Keys) {
			int prop = Convert.ToInt32(key);
			int value = Convert.ToInt32(this.userOrb[key]);
			// An orb from an earlier call is replaced, so its count doesn't show under the new one.
			var oldOrb = orbInfo.transform.FindChild("Orb" + key);
			if(oldOrb != null) Destroy(oldOrb.gameObject);
			var orb = (GameObject)Instantiate(Resources.Load("Models/Orb") as GameObject);
			orb.name = "Orb" + key;
			orb.transform.parent = orbInfo.transform;
			// Each property has a fixed slot; any other property keeps the prefab's local
			// position.
			switch(EnumWrapper<Prop>.Parse(prop.ToString())) {
				case Prop.HEAVEN:
					orb.transform.localPosition = new Vector3(-140f, 5f, 10f);
					break;
				case Prop.EARTH:
					orb.transform.localPosition = new Vector3(60f, 5f, 10f);
					break;
				case Prop.DEVIL:
					orb.transform.localPosition = new Vector3(260f, 5f, 10f);
					break;
			}
			
			orb.transform.localRotation = Quaternion.Euler(0f, 0f, 0f);
			orb.GetComponent<OrbManager>().Init(prop, value).Show();
		}
	}

	/// <summary>
	/// クエストデータ復元
	/// </summary>
	protected void Restore() {
		// マネー初期化
		this.userStatusManager.Set(this.userStatusManager.moneyText, int.Parse(data.playData["money"].ToString()));

		// アイテム初期化
		var treasures = data.GetTreasures();
		// Sums the counts per type into the three status counters; entries of any other type are
		// not counted.
		int  itemCount = 0, cardCount = 0, treasureCount = 0;
		for(int i = 0; i < treasures.Count; i ++) {
			var treasure = treasures[i] as Dictionary<string, object>;
			if(Convert.ToString(treasure["type"]) == "c") {
				cardCount += Convert.ToInt32(treasure["num"]);
			}
			if(Convert.ToString(treasure["type"]) == "i") {
				itemCount += Convert.ToInt32(treasure["num"]);
			}
			if(Convert.ToString(treasure["type"]) == "t") {
				treasureCount += Convert.ToInt32(treasure["num"]);
			}
		}
		this.userStatusManager.Set(this.userStatusManager.cardText, cardCount);
		this.userStatusManager.Set(this.userStatusManager.itemText, itemCount);
		this.userStatusManager.Set(this.userStatusManager.treasureText, treasureCount);

		// quest progress init
		var events = (List<object>)data.GetEvents().list;		
		// The keys of the mastery map are event indexes: they index the events list below and are
		// stored as "index".
		var mastery = data.GetMasteryList();
		this.masteryList = new List<double>();
		this.questEventStatementDic = new Dictionary<double, Dictionary<string, object>>();

		// generate quest event statement dictionary
		foreach(var key in mastery.Keys) {
			var questEventStatement = data.GetEventStatus(key);
			if(questEventStatement == null) {
				// Status for an event never saved yet; for mastery 30, lapsedTime is ceil(30 / 100
				// * 16) = ceil(4.8) = 5.
				questEventStatement = new Dictionary<string, object>(){
					{"index", 		key},
					{"mastery",		mastery[key]},
					{"lapsedTime",	(float)Math.Ceiling(mastery[key] / 100 * MASTERY_TIME)},
					{"nowPosition",	0},
					{"isStart",		false},
					{"isEnd",		false}
				};
				this.questEventStatementDic[mastery[key]] = questEventStatement;
			} else {
				// Across the saved statuses, the furthest lapsedTime and nowPosition win, and the
				// progress bar is moved to that position.
				if(this.lapsedTime < (float)Convert.ToDouble(questEventStatement["lapsedTime"])) {
					this.lapsedTime = (float)Convert.ToDouble(questEventStatement["lapsedTime"]);
				}
				if(this.nowPosition < (float)Convert.ToDouble(questEventStatement["nowPosition"])) {
					this.nowPosition = (float)Convert.ToDouble(questEventStatement["nowPosition"]);
					this.progressManager.OnUpdate(this.nowPosition);
				}
				// The saved mastery goes through Convert.ToInt32 before becoming the key, so a
				// fractional value is truncated here.
				this.questEventStatementDic[Convert.ToInt32(questEventStatement["mastery"])] = questEventStatement;
			}
			var questEvent = events[key] as Dictionary<string, object>;
			// Places each event's marker of its type on the progress bar.
			this.progressManager.SetEvent(Convert.ToInt32(questEventStatement["mastery"]), questEvent["et"].ToString());
			this.masteryList.Add(Convert.ToInt32(questEventStatement["mastery"]));
		}
	}

	/// <summary>
	/// クエスト開始/再開
	/// </summary>
	protected void Play() {
		// The black overlay fades over 0.5 seconds after a 1.5 second delay; the timeout below
		// fires at the same 1.5 seconds, so the resume decision is made as the fade begins.
		float fadeTime = 0.5f;
		playQuestBGM();
		float playDelay = 1.5f;//Delay BG
		float playDelayMs = playDelay * 1000;
		iTween.ValueTo(
			gameObject, iTween.Hash(
				"delay",	playDelay,
				"from",		0.0f, 
				"to", 		1.0f, 
				"time", 	fadeTime, 
				"easetype", iTween.EaseType.easeInQuart, 
				"onupdate", (Action<float>)((float nowValue) => {
					// Overlay alpha is 1 − value, so it is fully transparent when the tween ends.
					spriteBlack.color = new Color(1f, 1f, 1f, 1 - nowValue);	
				})
			)
		);

		SystemCommon.GetInstance().SetTimeout(()=>{				
			// nowPosition is only above 0 when Restore found saved progress.
			if(nowPosition > 0) {
				double nowMastery = progressManager.CalcMastery(nowPosition);
				double targetMastery = GetTargetMastery(nowMastery);
				// GetTargetMastery returns 0 when no pair of events brackets the mastery; then
				// this lookup only succeeds if an event sits at 0.
				if(questEventStatementDic.ContainsKey(targetMastery)) {
					var eventStatus = questEventStatementDic[targetMastery];
					// Three cases: started but not ended while resuming an interrupted session;
					// started and ended while resuming; started but not ended without resuming,
					// which is the return from a battle or minigame scene. Anything else falls
					// through to Move.
					if(Convert.ToBoolean(eventStatus["isStart"]) && !Convert.ToBoolean(eventStatus["isEnd"]) && data.IsResume) {
						data.IsResume = false;
						var eventData = data.GetEvents().get(Convert.ToInt32(eventStatus["index"])).getHash();
						switch(Convert.ToString(eventData["et"])) {
							case "b":
								OpenResumePopup(()=>{
									DoEvent(afterEventHandler, ()=>{
										// Lowers battleNum by one because ExecuteEvent raises it
										// again, so a re-run battle keeps its number: stored 2
										// becomes 1, then 2 again.
										data.playData["battleNum"] = battleNum = Convert.ToInt32(data.playData["battleNum"]) - 1;
										ExecuteEvent(eventStatus, eventData);
										data.IsFirst				= false;
										title.SetActive(false);
									});
								});
								break;
							case "mg":
								// The interrupted minigame counts as lost: one orb of its property
								// is taken, InitOrb redraws the orbs, and a DownCharaHpBar step is
								// queued with the damage rate for the new orb level.
								data.UpdateOrbNum(EnumWrapper<Prop>.Parse(Convert.ToString(eventData["p"])), -1);
								InitOrb();
								OpenResumePopup(()=> {
									var userOrbNum = Convert.ToInt32(userOrb[eventData["p"].ToString()]);
									var orbLevel = OrbManager.CalcLevel(userOrbNum);
									// SetEvent queues an action name that DoEvent later calls on
									// this component through SendMessage.
									afterEventHandler.SetEvent(new Dictionary<string, object>() {
										{"action", "DownCharaHpBar"},
										{"param", new Dictionary<string, object>() {
											{"rate", Const.MINIGAME_DEFEAT_DAMAGE[orbLevel]}
										}}
									});
									DoEvent(afterEventHandler, () => {
										eventStatus["isEnd"] = true;
										data.SetEventStatus(Convert.ToInt32(eventStatus["index"]), eventStatus);
										data.SavePlayData();									
										Move();
									});
								});
								break;
						}
						return;
					} else if(Convert.ToBoolean(eventStatus["isStart"]) && Convert.ToBoolean(eventStatus["isEnd"]) && data.IsResume) {
						data.IsResume = false;
						OpenResumePopup(()=>{
							DoEvent(afterEventHandler, ()=>{
								Move();
							});
						});
						return;
					} else if(Convert.ToBoolean(eventStatus["isStart"]) && !Convert.ToBoolean(eventStatus["isEnd"]) && !data.IsResume) {
						DoEvent(afterEventHandler, ()=>{
							eventStatus["isEnd"] = true;
							data.SetEventStatus(Convert.ToInt32(eventStatus["index"]), eventStatus);
							data.SavePlayData();
							Move();
						});
						return;
					}
				}
			} 
			// IsResume is cleared so a later Play does not show the resume popup again.
			if(data.IsResume) {
				data.IsResume = false;
			}
			Move();
		}, playDelayMs);		
	}

	protected void Move() {
		// At full mastery nothing is left to walk, so the quest completes at once.
		if(progressManager.CalcMastery(nowPosition) >= Const.QUEST_MAX_MASTERY) {
			OnComplete();
			return;
		}
		var events = (List<object>)data.GetEvents().list;
		this.isMovingField = true;
		// Linear tween from nowPosition to 1 over the remaining seconds; with nowPosition 0.5 and
		// lapsedTime 8, it runs for 8 seconds.
		iTween.ValueTo(
			gameObject, iTween.Hash(				
				"from",		nowPosition, 
				"to", 		1f, 
				"time", 	MASTERY_TIME - lapsedTime, 
				"easetype", iTween.EaseType.linear, 
				"onstart", (Action)(() => {
					// On first entry the title fades out over 0.7 seconds, starting one second
					// after walking begins.
					if(this.data.IsFirst) {
						SystemCommon.GetInstance().SetTimeout(() => {
							var titleManager	= title.GetComponent<QuestTitleManager>();
							titleManager.FadeOut(0.7f);
							Destroy(title, 0.7f);
							data.IsFirst		= false;
						}, 1000);
					}
				}),
				"onupdate", (Action<float>)((float nowValue) => {
					// Each frame updates the progress bar and finds the event for the current
					// mastery; an event not yet started fires, and the check nowValue < 1 leaves
					// the final event to oncomplete.
					var nowMastery = progressManager.OnUpdate(nowValue);
					var targetMastery = GetTargetMastery(nowMastery);
					if(questEventStatementDic.ContainsKey(targetMastery) && nowValue < 1) {
						var routingMaster = questEventStatementDic[targetMastery];
						if(!Convert.ToBoolean(routingMaster["isStart"]) && !Convert.ToBoolean(routingMaster["isEnd"])) {
							// The event's own lapsedTime and position are stored so a later Move
							// restarts from this point with the matching remaining time.
							this.lapsedTime = (float)Convert.ToDouble(routingMaster["lapsedTime"]);
							this.nowPosition = nowValue;
							this.ExecuteEvent(routingMaster, events[Convert.ToInt32(routingMaster["index"])] as Dictionary<string, object>);
						}
					}
				}),
				"oncomplete", (Action)(()=> {
					// The final event must be keyed at Const.QUEST_MAX_MASTERY; otherwise this
					// indexer throws.
					var finalMaster = questEventStatementDic[Const.QUEST_MAX_MASTERY];
					if (!Convert.ToBoolean(finalMaster["isStart"]) && !Convert.ToBoolean(finalMaster["isEnd"])) {
						this.lapsedTime = 100.0f;
						// Puts the walk at its end position before the final event runs.
						this.nowPosition = 1;
						finalMaster["lapsedTime"] = 100.0f;
						this.ExecuteEvent(finalMaster, events[Convert.ToInt32(finalMaster["index"])] as Dictionary<string, object>);
					}
				})
			)
		);
	}

	/// <summary>
	/// イベント実行終了後の処理
	/// </summary>
	public void OnComplete() {
		if(onCompleted) {
			return;
		}
		onCompleted = true;
		this.isMovingField = false;
		this.isAbleTouch = false;
		// Stops the walk and any running tweens before the clear effects play.
		this.Pause();
		float effectOffset = 100f;
		// エフェクト
		var questClear = GameObject.Find("Popup/Clear");
		// Three clear effects at the popup's position: A in the centre, B and C offset 100 units
		// up-right and down-left. They are switched on one after another below.
		var questClearEffectA = (GameObject)Instantiate(Resources.Load("Models/QuestClear") as GameObject);
		questClearEffectA.transform.parent = GameObject.Find("Popup").transform;
		questClearEffectA.transform.localScale = new Vector3(400f, 400f, 400f);
		questClearEffectA.transform.localPosition = new Vector3(questClear.transform.localPosition.x, questClear.transform.localPosition.y, questClear.transform.localPosition.z);

		var questClearEffectB = (GameObject)Instantiate(Resources.Load("Models/QuestClear") as GameObject);
		questClearEffectB.transform.parent = GameObject.Find("Popup").transform;
		questClearEffectB.transform.localPosition = new Vector3(questClear.transform.localPosition.x + effectOffset, questClear.transform.localPosition.y + effectOffset, questClear.transform.localPosition.z);

		var questClearEffectC = (GameObject)Instantiate(Resources.Load("Models/QuestClear") as GameObject);
		questClearEffectC.transform.parent = GameObject.Find("Popup").transform;
		questClearEffectC.transform.localPosition = new Vector3(questClear.transform.localPosition.x - effectOffset, questClear.transform.localPosition.y - effectOffset, questClear.transform.localPosition.z);
		
		// クリアポップアップ
		var clearHash = data.GetQuestData().getHash();
		var clearType = clearHash["clearType"].ToString();
		var clearPopup = GameObject.Find("MainLayer/Popup/Clear").GetComponent<Popup>().Init();
		clearPopup.SetAtlas(CLEAR_TYPE_DICT[int.Parse(clearType)]);

		var questClearOrt		= questClear.GetComponent<OrthographicTransform>();
		var maxWidth			= 50f;
		var maxHeight			= 25f;
		// After 1 second, effect A and the popup fade in. The popup then grows and spins for 1
		// second, then B appears, C 150 ms later, and 2 seconds after that the scene manager
		// finishes the quest.
		SystemCommon.GetInstance().SetTimeout(() => {
			questClearEffectA.SetActive(true);
			clearPopup.FadeIn(0.5f, () => {
			});
			iTween.ValueTo(
				gameObject, iTween.Hash(
					"delay",	0f,
					"from",		0.0f,
					"to",		6.0f,
					"time",		1f,
					"easetype", iTween.EaseType.easeOutQuart, 
					"onupdate", (Action<float>)((nowValue) => {
						// The tween runs from 0 to 6, so width and height reach 50 and 25 while
						// the popup turns six full times (6 × 360 degrees).
						questClearOrt.width			= nowValue * (maxWidth/ 6.0f);
						questClearOrt.height		= nowValue * (maxHeight/ 6.0f);
						questClear.transform.localRotation = Quaternion.Euler(0f, 0f, nowValue * 360);
					}),
					"oncomplete", (Action)(()=> {
						questClearEffectB.SetActive(true);
						SystemCommon.GetInstance().SetTimeout(()=> {
							questClearEffectC.SetActive(true);
							SystemCommon.GetInstance().SetTimeout(() => {
								if(sceneManager != null) {
									sceneManager.OnQuestFinish(string.Empty);
								}
							}, 2000);
						}, 150);
					})
				)
			);
		}, 1000);
	}

	/// <summary>
	/// The callback is handed to the popup together with its OK button.
	/// </summary>
	public void OpenResumePopup(System.Action callback) {
		var name = "Resume";
		var popupController = MessagePopupManager.GetInstance().Init(name, GUICamera, 1f);
		popupController.Show(new Dictionary<string, object>() {
			{"name", name},
			{"message", "クエストを再開します"},
			{"btn", "btnOk"},
			{"callback", callback},
			{"height", 80}
		}, MessagePopupManager.gray);
	}

	/// <summary>
	/// The popup closes by itself after 2000 ms, then runs the callback.
	/// </summary>
	public void OpenMinigameDamagePopup(int damageRate, System.Action callback) {
		var name = "MinigameDamage";
		var popupController = MessagePopupManager.GetInstance().Init(name, GUICamera, 1f);
		popupController.ShowAutoClose(new Dictionary<string, object>() {
			{"name", 		name},
			{"message", 	Message.Print("運命の試練に負けてしまった!!\nペナルティーで{0}%のダメージ", damageRate)},
			{"time", 		2000f},
			{"callback", 	callback}
		}, MessagePopupManager.gray);
	}

	/// <summary>
	/// The home button returns to the home screen when a SceneManager exists.
	/// </summary>
	public void OpenServerErrorPopup() {
		var name = "ResultServerError";
		var popupController = MessagePopupManager.GetInstance().Init(name, GUICamera, 1f);
		popupController.Show(new Dictionary<string, object>() {
			{"name", name},
			{"message", "アプリケーションエラー\nが発生しました。\n時間をあけてアクセス\nし直してください。"},
			{"btn", "home1"},
			{"callback", new Action(()=>{
				if(sceneManager != null) {
					sceneManager.OnReturnHome();	
				}
			})},
			{"oncomplete", new Action(() => {
				
			})}
		}, MessagePopupManager.gray);		
	}

	/// <summary>
	/// Retry repeats the scene manager request that matches the status that timed out.
	/// </summary>
	public void OpenTimeoutPopup(ServerRequestStatus serverRequestStatus) {
		var name = "TimeOutError";
		var popupController = MessagePopupManager.GetInstance().Init(name, GUICamera, 1f);
		popupController.Show(new Dictionary<string, object>() {
			{"name", name},
			{"message", "電波が弱いため一時的に\nご利用いただけません。\n電波のよいところで\nもう一度お試しください。"},
			{"btn", "Retry1"},
			{"callback", new Action(()=>{
				if(sceneManager != null) {
					switch(serverRequestStatus) {
						case ServerRequestStatus.CONTINUE:
							sceneManager.OnContinue(string.Empty);
							break;
						case ServerRequestStatus.RETIRE:
							sceneManager.OnRetire(string.Empty);
							break;
						case ServerRequestStatus.RETUREN_HOME:
							sceneManager.OnReturnHome();
							break;
						case ServerRequestStatus.QUEST_FINISH:
							sceneManager.OnQuestFinish(string.Empty);
							break;
					}
				}
			})},
			{"oncomplete", new Action(()=>{
			})}
		}, MessagePopupManager.gray);
	}

	/// <summary>
	/// イベント実行/イベントに紐づくAPI実行
	/// </summary>
	/// <param name="eventData">EventData.</param>
	/// <param name="param">Param.</param>
	protected void ExecuteEvent (Dictionary<string, object> eventStatus, Dictionary<string, object> eventData) {
		// Setting isStart first is what stops Move's onupdate from firing the same event again,
		// and lets Play tell later that the event began.
		eventStatus["isStart"] = true;
		eventStatus["nowPosition"] = this.nowPosition;
		// Records which event is running in the play data.
		data.playData["eventIndex"] = Convert.ToInt32(eventStatus["index"]);

		// Battle and minigame events leave for another scene and return early; reward events fall
		// through to the save at the end without setting isEnd here.
		switch(Convert.ToString(eventData["et"])) {
			case "b"://バトル
				this.Pause();
				isAbleTouch = false;
				var battleEnemyData = data.GetEnemyData().getHash()[eventData["id"].ToString()] as Dictionary<string, object>;
				// The first battle of a quest is number 0.
				if(!data.playData.ContainsKey("battleNum")) {
					data.playData["battleNum"] = battleNum = 0;
				} else {
					data.playData["battleNum"] = battleNum = Convert.ToInt32(data.playData["battleNum"]) + 1;
				}
				var battleEffect     = GameObject.Find("BattleEffect");								
				battleEffect.GetComponent<BattleEffect>().Init(battleEnemyData);
				int battleType       = int.Parse(eventData["bt"].ToString());
				float battleFadeTime = 0f;
				// The field BGM is stopped and a battle sound is chosen by battle type.
				SystemCommon.Sound.StopBGM(string.Empty, 1f, SoundManager.SOUND_KIND.BGM_00);
				SystemCommon.PlayBattleSound(battleType);
				// Each battle type plays its own entry effect, which returns its length in
				// seconds; that length delays the scene switch.
				switch(battleType) {
					case 12://エリアボス
					case 13://エリアボス（出演なし）
					case 15://サブボス
						battleFadeTime = battleEffect.GetComponent<BattleEffect>().Special();				
						break;
					case 14://クエストボス
						battleFadeTime = battleEffect.GetComponent<BattleEffect>().QuestBoss();
						break;
					case 16:
					case 17:
						battleFadeTime = battleEffect.GetComponent<BattleEffect>().Boss("BATTLE_BOSS", "BossEnemy");
						break;
					case 18:
						battleFadeTime = battleEffect.GetComponent<BattleEffect>().AreaBoss();
						break;
					default://通常バトル
						battleFadeTime = battleEffect.GetComponent<BattleEffect>().Normal();						
						break;
				}
				if(sceneManager != null) {
					// The battle scene starts loading while the entry effect plays.
					sceneManager.LoadScene("{\"scene\": \"ShadowhazeBattle\", \"param\":\"\"}");
				}
				// After the effect, the status is saved with isStart true and isEnd false, so the
				// returning Play takes its third branch. Then the screen fades and the scene
				// switches. Without a SceneManager the return is simulated after 1.5 and 0.5
				// seconds.
				SystemCommon.GetInstance().SetTimeout(() => {
					data.SetEventStatus(Convert.ToInt32(eventStatus["index"]), eventStatus);
					data.SavePlayData();
					windowFilter.FadeIn(0.5f, () => {						
						if(sceneManager != null) {
							sceneManager.Switch();
						} else {							
							SystemCommon.GetInstance().SetTimeout(() => {
								windowFilter.FadeOut(0.5f, ()=> {});
								SystemCommon.GetInstance().SetTimeout(() => {
									eventStatus["isEnd"] = true;
									deckManager.InitCharaImg();
									// On that simulated path an event at full mastery completes
									// the quest instead of resuming.
									if(Const.QUEST_MAX_MASTERY <= Convert.ToInt32(eventStatus["mastery"])) {
										OnComplete();
									} else {	
										this.Resume();
									}
								}, 500);
							}, 1500);
						}
					});
				}, battleFadeTime * 1000);
				return;

			case "mg":// ミニゲーム
				this.Pause();
				if(sceneManager != null) {
					this.isAbleTouch = false;
					// The scene name is MiniGame plus the event id, and the parameter is the
					// user's orb count for the event's property: id 3 with 5 orbs gives {"scene":
					// "MiniGame3", "param":"5"}.
					var sceneParam =  "{\"scene\": \"MiniGame" 
									+ eventData["id"] 
									+ "\", \"param\":\"" 
									+ Convert.ToInt32(userOrb[eventData["p"].ToString()]) 
									+ "\"}";
					sceneManager.LoadScene(sceneParam);
				}
				
				// The shutter closes over 0.2 seconds, then the status is saved. CloseShutter is
				// queued on the handler Start drains, so this screen starts with the shutter
				// closed when it loads again.
				this.shutter.Close(0.2f, ()=>{
					data.SetEventStatus(Convert.ToInt32(eventStatus["index"]), eventStatus);
					data.SavePlayData();
					if(sceneManager != null) {
						startEventHandler.SetEvent(new Dictionary<string, object>() {
							{"action", "CloseShutter"},
						});
						sceneManager.Switch();
					} else {						
						SystemCommon.GetInstance().SetTimeout(() => {
							this.shutter.Open(0.2f, () => {
								eventStatus["isEnd"] = true;
								this.isAbleTouch = true;
								this.Resume();
							});
						}, 1500);
					}
				});
				
				return;

			case "m":// マネー
				// The money is added to the data at once; the on-screen counter only animates
				// after the reward box effect.
				data.AddMoney(Convert.ToInt32(eventData["num"]));
				// Resume comes before the counter animation, so walking continues while the number
				// counts up.
				this.IncentiveEffect(eventData, true, (Dictionary<string, object> _eventData) => {
					this.Resume();
					_eventData.Add("type", "m");
					int addNum = Convert.ToInt32(_eventData["num"]);
					userStatusManager.Add(this.userStatusManager.moneyText, addNum, ()=>{
						SystemCommon.GetInstance().SetTimeout(() => {
						}, 1000);
					});
				});
				break;

			case "i":// ジャックパック
				data.AddTreasure(eventData);							
				this.IncentiveEffect(eventData, true, (Dictionary<string, object> _eventData) => {
					this.Resume();
					_eventData.Add("type", "i");
					int addNum = Convert.ToInt32(_eventData["num"]);
					userStatusManager.Add(this.userStatusManager.itemText, addNum, ()=>{
						SystemCommon.GetInstance().SetTimeout(() => {
						}, 1000);
					});
				});
				break;

			case "c":// カード
				data.AddTreasure(eventData);
				this.IncentiveEffect(eventData, true, (Dictionary<string, object> _eventData) => {
					this.Resume();
					_eventData.Add("type", "c");
					int addNum = Convert.ToInt32(_eventData["num"]);
					userStatusManager.Add(this.userStatusManager.cardText, addNum, ()=>{
						SystemCommon.GetInstance().SetTimeout(() => {
						}, 1000);
					});
				});
				break;
		}
		// Stores the reward event's status; its isEnd stays false, and only isStart keeps it from
		// firing again.
		data.SetEventStatus(Convert.ToInt32(eventStatus["index"]), eventStatus);
	}

	/// <summary>
	/// アフターイベント実行
	/// </summary>
	/// <param name="eventHandler">Event handler.</param>
	/// <param name="onComplete">On complete.</param>
	public void DoEvent(EventHandler eventHandler, System.Action onComplete) {
		// Takes the next queued step; null means the queue is empty and onComplete runs.
		var eventData = eventHandler.GetEvent();
		// すべてのイベントを実行した
		if(eventData == null) {
			if(onComplete != null) {
				onComplete();
			}
			return;
		}
		string action = Convert.ToString(eventData["action"]);
		// The callback calls DoEvent again, so each handler must invoke it to continue. For a
		// queue of IncentiveAfterBattle then AfterEffectBattle, the first handler calls back, the
		// second runs, its callback finds the queue empty, and onComplete runs.
		var param = new Dictionary<string, object>() {
			{"callback", new Action(() => {				
				this.DoEvent(eventHandler, onComplete);
			})}
		};
		if(eventData.ContainsKey("param")) {
			// "param" is only passed when the step has one; handlers that read args["param"] need
			// it.
			param.Add("param", eventData["param"] as Dictionary<string, object>);
		}
		// SendMessage calls the method named by the action on this GameObject's components,
		// passing the args dictionary.
		this.SendMessage(action, param);
	}

	/// <summary>
	/// Itemのエフェクト
	/// </summary>
	/// <param name="eventData">Event data.</param>
	/// <param name="dropBox">If set to <c>true</c> drop box.</param>
	protected void IncentiveEffect(Dictionary<string, object> eventData, bool dropBox = true, System.Action<Dictionary<string, object>> callback = null) {
		// An explicit "type" wins over the event type "et".
		var type = eventData.ContainsKey("type") ? Convert.ToString(eventData["type"]) : Convert.ToString(eventData["et"]);
		this.Pause();
		var incentive = (GameObject)Instantiate(Resources.Load("Models/Incentive"));
		incentive.transform.parent = GameObject.Find("MainLayer").transform;
		IncentiveManager manager = incentive.GetComponent<IncentiveManager>();
		manager._camera = GameObject.Find("Cameras/UICamera").camera;
		// The box popup is hidden unless the event sets showPopup.
		manager.Init(dropBox, eventData.ContainsKey("showPopup") ? Convert.ToBoolean(eventData["showPopup"]) : false);
		var cardInner = manager.cardInner;
		manager.itemType = type;
		string url = string.Empty;
		float width = 0f;
		float height = 0f;
		// Image URL and plane size by type: cards are 66 by 100, the others 100 by 100. An unknown
		// type leaves the URL empty and the size 0.
		switch(type) {
			case "m":
				url = string.Format("{0}img/common/item/big/coin.png",Native.getImageBaseUrl());
				width = 100f;
				height = 100f;
				break;
			case "i":
				url = string.Format("{0}img/item/big/all/{1}.png",Native.getImageBaseUrl(), System.Convert.ToInt32(eventData["id"]));
				width = 100f;
				height = 100f;
				break;
			case "c":
			 	url = string.Format("{0}img/chara/big/{1}/{2}.jpg",Native.getImageBaseUrl(), System.Convert.ToInt32(eventData["ev"]), System.Convert.ToInt32(eventData["id"]));
				width = 66f;
				height = 100f;
				break;
			case "t":
				url = string.Format("{0}img/treasure/big/{1}/{2}.png",Native.getImageBaseUrl(), System.Convert.ToInt32(eventData["aId"]), System.Convert.ToInt32(eventData["no"]));
				width = 100f;
				height = 100f;
				break;
		}

		cardInner.GetComponent<ParametricPlane>()._width = width;
		cardInner.GetComponent<ParametricPlane>()._height = height;
		TextureManager.Instance.load(cardInner,
		                             url,
		                             null);
		// 100 ms after the box animation, the object is destroyed and the callback gets the same
		// eventData.
		manager.AnimateBox(eventData,()=>{
			SystemCommon.GetInstance().SetTimeout(()=>{
				Destroy(incentive);
				if(callback != null) {	
					callback(eventData);
				}
			}, 100);
		});
	}

	/// <summary>
	/// IS002-1143 不正通信対応
	/// 体力ゲージ自動回復バグ修正  playDataをもとにハッシュを作り直す
	/// </summary>
	public void UpCharaHpBar(Dictionary<string, object> param, System.Action action) {
		// Rebuilds the HP dictionary over the keys of the max-HP dictionary, adding rate percent
		// of max HP and capping at max: max 250 at rate 30 adds 75, so 200 becomes 275 and is
		// capped to 250.
		var currentCharaHpDic = data.playData["hp"] as Dictionary<string, object>;
		var nextCharaMaxHpDic = data.playData["hpm"] as Dictionary<string, object>;
		int rate = int.Parse(param["rate"].ToString());
		var nextCharaHpDic = new Dictionary<string, object>();
		foreach(var id in nextCharaMaxHpDic.Keys) {
			int nextCharaMaxHp  = Convert.ToInt32(nextCharaMaxHpDic[id]);
			// The cast truncates, so fractional HP is dropped.
			int addHp   = (int)((float)nextCharaMaxHp * rate / 100f);
			int nextCharaCurrentHp = Convert.ToInt32(currentCharaHpDic[id]) + addHp;
			if(nextCharaCurrentHp > nextCharaMaxHp) {
				nextCharaCurrentHp = nextCharaMaxHp;
			}
			nextCharaHpDic[id] = nextCharaCurrentHp;
		}
		data.playData["hp"] = nextCharaHpDic;
		// The bar animation is driven by the rate alone; action runs when it finishes.
		deckManager.UpHpBar(rate, () => {
			action();
		});
	}
	
	/// <summary>
	/// IS002-1143 不正通信対応
	/// 体力ゲージ自動回復バグ修正  playDataをもとにハッシュを作り直す
	/// </summary>
	public void DownCharaHpBar(Dictionary<string, object> args) {
		// Called by name from DoEvent. The play data is rewritten at once, while the bar animation
		// and the next step wait until the damage popup closes.
		var param = args["param"] as Dictionary<string, object>;
		var action = (System.Action)args["callback"];
		int rate = int.Parse(param["rate"].ToString());

		OpenMinigameDamagePopup(rate, ()=> {
			deckManager.DownHpBar(rate, () => {
				action();
			});
		});

		var modCharaHpDic = data.playData["hp"] as Dictionary<string, object>;
		var modCharaMaxHpDic = data.playData["hpm"] as Dictionary<string, object>;

		var nextCharaHpDic = new Dictionary<string, object>();
		foreach(var id in modCharaMaxHpDic.Keys) {
			int modCharaMaxHp  = Convert.ToInt32(modCharaMaxHpDic[id]);
			// Takes rate percent of max HP and floors at 0: max 250 at rate 30 loses 75, so 50
			// becomes −25 and then 0.
			int lostHp   = (int)((float)modCharaMaxHp * rate / 100f);
			int nextCharaCurrentHp = Convert.ToInt32(modCharaHpDic[id]) - lostHp;
			if(nextCharaCurrentHp < 0) {
				nextCharaCurrentHp = 0;
			}
			nextCharaHpDic[id] = nextCharaCurrentHp;
		}
		data.playData["hp"] = nextCharaHpDic;
	}

	public void IncentiveAfterBattle(Dictionary<string, object> args) {
		var param = args["param"] as Dictionary<string, object>;
		// The money reward is applied first; of the incentives list only the first entry is
		// applied here.
		Dictionary<string, object> incentiveMoney = param["incentiveMoney"] as Dictionary<string, object>;
		List<Dictionary<string, object>> incentives = param["incentives"] as List<Dictionary<string, object>>;
		System.Action action = null;
		if(args.ContainsKey("callback")) {
			action = (System.Action)args["callback"];
		}
		this.Pause();
		// A missing "num" counts as 1.
		var addNumMoney = incentiveMoney.ContainsKey("num") ? Convert.ToInt32(incentiveMoney["num"]) : 1;

		data.AddMoney(addNumMoney);

		SystemCommon.GetInstance().SetTimeout(() => {
			userStatusManager.Add(this.userStatusManager.moneyText, addNumMoney, ()=> {
				if(incentives.Count == 0) {
					if(action != null) {
						action();
					}
				} else {
					var eventData = incentives[0];
					int addNum = eventData.ContainsKey("num") ? Convert.ToInt32(eventData["num"]) : 1;
					var incentiveType = eventData.ContainsKey("type") ? Convert.ToString(eventData["type"]) : Convert.ToString(eventData["et"]);
					// Each type adds the reward to the data, plays the box effect without dropping
					// it, then animates its counter before calling back. For any other type the
					// callback is not invoked, so the step chain does not continue.
					switch(incentiveType) {
						case "t":
							data.AddTreasure(eventData);			
							this.IncentiveEffect(eventData, false, (Dictionary<string, object> _eventData) => {
								SystemCommon.GetInstance().SetTimeout(()=> {
									userStatusManager.Add(this.userStatusManager.treasureText, addNum, ()=> {
										if(action != null) {
											action();
										}
									});
								}, 0);
							});
							break;
						case "i":
							data.AddTreasure(eventData);							
							this.IncentiveEffect(eventData, false, (Dictionary<string, object> _eventData) => {
								SystemCommon.GetInstance().SetTimeout(()=> {
									userStatusManager.Add(this.userStatusManager.itemText, addNum, ()=> {
										if(action != null) {
											action();
										}
									});
								}, 0);
							});
							break;
						case "c":
							data.AddTreasure(eventData);
							this.IncentiveEffect(eventData, false, (Dictionary<string, object> _eventData) => {
								SystemCommon.GetInstance().SetTimeout(()=> {
									userStatusManager.Add(this.userStatusManager.cardText, addNum, ()=> {
										if(action != null) {
											action();
										}
									});
								}, 0);
							});
							break;
					}
				}
			});
		}, 0);
	}

	/// <summary>
	/// シャッター閉じる
	/// </summary>
	private void CloseShutter() {
		// Created on demand, because this can run from the start events before Init sets the
		// shutter.
		if(shutter == null) {
			shutter = Shutter.GetInstance().Init();
		}
		shutter.Closed();
	}

	public void AfterEffectBattle(Dictionary<string, object> args) {
		var action = (System.Action)args["callback"];
		// Waits 500 ms before letting the next step run.
		SystemCommon.GetInstance().SetTimeout(() => {
			action();
		}, 500);
	}

	public void IncentiveAfterMinigame(Dictionary<string, object> args) {
		// ポイント計算
		Dictionary<string, object> result = args["param"] as Dictionary<string, object>;
		int addNum = result.ContainsKey("num") ? Convert.ToInt32(result["num"]) : 1;
		System.Action action = (System.Action)args["callback"];
		// 報酬適用
		switch((string)result["type"]) {
			case "hp":
				this.UpCharaHpBar(result, action);
				break;
			case "m":
				data.AddMoney(addNum);
				this.userStatusManager.Add(this.userStatusManager.moneyText, addNum, () =>{
					action();
				});
				break;
			case "i":
				data.AddTreasure(result);
				this.userStatusManager.Add(this.userStatusManager.itemText, addNum, () =>{
					action();
				});
				break;
			case "c":
				data.AddTreasure(result);
				this.userStatusManager.Add(this.userStatusManager.cardText, addNum, () =>{
					action();
				});
				break;
		}
	}

	public void AfterEffectMinigame(Dictionary<string, object> args) {
		var action = (System.Action)args["callback"];

		// Reopens the shutter that closed before the minigame, over 0.5 seconds, after a 500 ms
		// wait.
		SystemCommon.GetInstance().SetTimeout(() => {
			this.shutter.Open(0.5f, () => {
				action();
			});
		}, 500);
	}

	/// <summary>
	/// Same as the pause button, but without the isAbleTouch check.
	/// </summary>
	public void OpenPause() {
		this.isMovingField = false;
		Time.timeScale = 0;
		pauseLayer.openPauseLayer();
	}

	/// <summary>
	/// 一時停止
	/// </summary>
	private void Pause() {
		// Stops the field and this object's tweens but leaves the time scale alone, unlike the
		// pause button.
		this.isMovingField = false;
		iTween.Pause(gameObject);
	}

	/// <summary>
	/// 再開
	/// </summary>
	private void Resume() {
		// Turns touch back on and restarts the walk and its tweens.
		this.isMovingField = true;
		this.isAbleTouch = true;
		iTween.Resume(gameObject);
		// After the event at 100 nothing is left to walk, so the quest is cleared.
		if(progressManager.CalcMastery(this.nowPosition) >= Const.QUEST_MAX_MASTERY) {
			OnComplete();
		}
	}
	private void playQuestBGM(){
		SystemCommon.Sound.StopBGM(string.Empty, 1.0f, SoundManager.SOUND_KIND.BGM_00);
		JSONElement mapData = data.GetQuestData();
		// Properties 1 to 3 each pick one of four tracks. Random.Range(1, 100) gives 1 to 99, so %
		// 4 + 1 gives 1 to 4: a roll of 42 gives track 3. Any other property keeps FIELD_TEN_1.
		int prop = mapData.getValueInt("prop");
		int rand;
		string sound = "FIELD_TEN_1";
		switch(prop){
			case 1://属性 天
				rand = Mathf.Abs(UnityEngine.Random.Range(1, 100) % 4) + 1;
				sound= "FIELD_TEN_" + rand;
				break;
			case 2://属性 地
				rand = Mathf.Abs(UnityEngine.Random.Range(1, 100) % 4) + 1;
				sound= "FIELD_CHI_" + rand;
				break;
			case 3://属性 魔
				rand = Mathf.Abs(UnityEngine.Random.Range(1, 100) % 4) + 1;
				sound= "FIELD_MA_" + rand;
				break;
		}
		SystemCommon.Sound.PlayBGM(sound, 1.0f, SoundManager.SOUND_KIND.BGM_00);
	}

	/// <summary>
	/// Unity also calls a MonoBehaviour method named Reset in the editor when the component is
	/// added or reset.
	/// </summary>
	private void Reset() {
		this.lapsedTime = 0f;
		this.nowPosition = 0f;
		this.fieldManager.Reset();
		this.progressManager.Reset();
		this.deckManager.Reset();
	}

	///	<summary>
	/// 現在の進行度から対象イベントの選択
	/// </summary>
	/// <returns>対象マスターのマスターNo.</returns>
	/// <param name="nowMastery">Now mastery.</param>
	private double GetTargetMastery(double nowMastery) {
		// At exactly full mastery the final event is chosen when one exists there. Otherwise the
		// event whose mastery starts the bracket is returned: with [0, 30, 60, 100], mastery 45
		// gives 30. Below the first event, or with fewer than two events, the result is 0.
		if(nowMastery == Const.QUEST_MAX_MASTERY && masteryList.Contains(nowMastery)) {
			return nowMastery;
		}
		for(int i = 0; i < masteryList.Count - 1; i ++) {
			if(masteryList[i] <= nowMastery && nowMastery < masteryList[i+1]) {
				return masteryList[i];
			}
		}
		return 0;
	}

	//=========================================================================
	#region NGUI
	/// <summary>
	/// Event system works in OnTouch to open up more possibilities to expansion.
	/// </summary>

	protected void OnTouch (GameObject target)
	{
	}
	/// <summary>
	/// All callbacks will go through this function
	/// </summary>
	protected void OnClick (GameObject target)
	{
		// Clicks are routed by object name; the background names absorb clicks, and unknown names
		// go to the message popup manager.
		switch(target.name){
			case "Bg":
			case "ConfirmPopupBg":
				break;
			case "PauseBtn":
				// Pausing is only allowed while touch is enabled; time scale 0 freezes the game
				// behind the pause layer.
				if(this.isAbleTouch) {
					this.isMovingField = false;
					Time.timeScale = 0;
					pauseLayer.openPauseLayer();
				}
				break;
			case "ReturnBtn":
				this.isMovingField = true;
				Time.timeScale = SystemSetting.TimeScale;
				pauseLayer.closePauseLayer();
				break;
			case "RetireBtn":
				pauseLayer.openPopup();
				break;
			case "RetireYesBtn":
				// Time stays frozen while the retire request leaves the scene.
				Time.timeScale = 0;
				pauseLayer.closePauseLayer();
				if(sceneManager != null) {
					sceneManager.OnRetire("{}");
				}
				break;
			case "RetireCancelBtn":
				pauseLayer.closePopup();
				break;
			default:
				MessagePopupManager.GetInstance().OnTouch(target.name);
				break;
		}
	}

	/// <summary>
	/// Check touch
	/// </summary>

	protected void CheckTouch ()
	{
		Vector3 mousePosition;
		// Defaults to Stationary. A touch takes precedence; otherwise the mouse fakes the phases,
		// with Ended overriding Moved within the same frame.
		TouchPhase touchPhase = TouchPhase.Stationary;
		if(Input.touchCount > 0) {
			Touch     touch = Input.GetTouch(0);
			mousePosition = touch.position;
			touchPhase    = touch.phase;
		} else {
			if(Input.GetMouseButtonDown(0)){
				touchPhase = TouchPhase.Began;
				// The press position is stored so the Moved check in the same frame compares equal
				// positions.
				mPrevInputPosition = Input.mousePosition;
			}
			if(mPrevInputPosition != Input.mousePosition){
				touchPhase = TouchPhase.Moved;
			}
			
			if(Input.GetMouseButtonUp(0)){
				touchPhase = TouchPhase.Ended;
			}
			mousePosition = Input.mousePosition;
		}
	
		if (touchPhase == TouchPhase.Began) {
			mBeginInputPosition = mousePosition;
			mBeginInputButton = "";
			Ray ray = GUICamera.ScreenPointToRay(mousePosition);
			
			RaycastHit hit;
			// Only colliders on the GUI layers within 1000 units are hit; the pressed object's
			// name is remembered for the release check.
			if (Physics.Raycast(ray, out hit, 1000, GUILayerMask.value)) 
			{
				mPressedButton = hit.collider.gameObject;
				mBeginInputButton = mPressedButton.name;

				OnTouch(mPressedButton);
			}
		}
		else if (touchPhase == TouchPhase.Moved) {
			// Stores this frame's position so the next frame reports Moved only if the pointer
			// moves again.
			mPrevInputPosition = mousePosition;
		}
		else if (touchPhase == TouchPhase.Ended) {
			Ray ray = GUICamera.ScreenPointToRay(mousePosition);
			RaycastHit hit;
		
			if (Physics.Raycast(ray, out hit, 1000, GUILayerMask.value) &&
				hit.collider.gameObject.name == mBeginInputButton) {
				this.OnClick(hit.collider.gameObject);
			}
			
			mPressedButton = null;
		}
	}
	#endregion
}
