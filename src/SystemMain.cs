/*
 * Runs one turn-based grid battle in a Unity scene: it builds both sides' characters from quest
 * JSON or debug JSON, plays an intro, then drives the fight one step at a time through timed
 * callbacks, and finally hands the battle log back to the scene manager. Start calls StartBattle,
 * which runs initBattle and then battleOpening, whose callback enters actionLoopActiveBattle. Each
 * step checks for a winner, advances the front lines, and then battleAlgo runs one of three
 * things: a queued or AI skill, one attack, or the end-of-round bookkeeping. afterBattleAlgo then
 * schedules the next step after the accumulated timeLine delay. Player taps reach CheckTouch
 * through Update and queue skills in skillOrderList, which battleAlgo drains, and BattleFinish
 * handles the result once Update sees endBattle.
 */
using UnityEngine;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using MiniJSON;

public class SystemMain : MonoBehaviour
{
	// 戦闘最大ターン
	private const int maxTurn = 5000;

	// ダメージ率 最小/最大 エピック戦はここ調整
	private const int damageRateMin = 25;
	/// <summary>
	/// calcDamage draws a whole-number percentage between damageRateMin and damageRateMax and
	/// applies it to the attacker's current attack before the critical, speed and affinity
	/// multipliers, so widening this range widens every hit's spread.
	/// </summary>
	private const int damageRateMax = 41;

	/** オープニング戦でデバッグ用jsonを使うかどうか */
	private bool USE_NETWORK_JSON = true;

	/** オープニング戦をクイックスタートにするかどうか */
	private bool QUICK_START = false;

	/** デバッグ用 */
	private bool ACTIVE_BATTLE = true;
	/// <summary>
	/// Requested by getDebug only when Start finds no SceneManager object and USE_NETWORK_JSON is
	/// true; the response text becomes debugJsonElement.
	/// </summary>
	private string debugURL = BattleCommon.URL_BASE + "ajax/quest/get/wId/1/qId/1/userId/1";

	/// <summary>
	/// Filled in Start from the debug response and read by initializeBattleData only when
	/// sceneManager or questData is null, so in that path it must be set before StartBattle runs.
	/// </summary>
	private JSONElement debugJsonElement;

	/** 赤玉効果値 */
	public Dictionary<int, int> redOrbValues = new Dictionary<int, int>()
			{
				{ 0 ,0 },
				{ 1 ,2 },
				{ 2 ,3 },
				{ 3 ,4 },
				{ 4 ,6 },
				{ 5 ,8 },
				{ 6 ,10 }
			};

	// 戦闘中フラグ
	private bool isDuringBattle = false;

	// 現在のターン数1から開始
	public int turn = 1;

	// 現在のウロボス上のターン数1から開始
	private int globalTurn = 1;

	public bool firstCameraPos = true;
	public float cameraPosX;

	// 自機キャラのプレハブ
	public GameObject charaPrefab;
	public GameObject effectPrefab;
	public GameObject effectConditionPrefab;

	// 自機キャラのオブジェクトリスト
	public List<GameObject> charaGameObjectList = new List<GameObject>();
	// 自機キャラデータのリスト
	private List<Chara> charaList = new List<Chara>();
	// 行動順で並び替えたキャラ情報
	private List<Chara> charaTurnOrderList = new List<Chara>();

	// キャララベルのプレハブ
	public GameObject CharaStatus;
	// キャララベルのオブジェクト
	private Dictionary<string, GameObject> charaStatusMap = new Dictionary<string, GameObject>();

	// 戦闘データ
	private BattleData battleData = new BattleData();

	// 戦闘ログ
	private BattleLog battleLog = new BattleLog();

	/// <summary>
	/// checkBattleStatus pushes each side's summed current and maximum values into this object's
	/// MainGauge component on every step.
	/// </summary>
	public GameObject MainGauge;

	//プレハブ
	public GameObject AnimationSprite;
	public GameObject BattleWindow;
	public GameObject Grid;
	public GameObject RedOrb;
	public GameObject Filter;
	public GameObject CutIn;
	public GameObject BattleInfo;
	public GameObject Pause;
	public GameObject PauseBtn;
	/// <summary>
	/// Replaced in initializeFinishLayer by a lookup under BattleFinishLayer and hidden there;
	/// BattleFinish shows it only on a loss, behind the lose effect.
	/// </summary>
	public GameObject battleFinishLayerBg;

	/// <summary>
	/// Both effect references are overwritten by initializeFinishLayer with the components returned
	/// by their Init calls, so inspector values only matter until the first initBattle.
	/// </summary>
	public WinEffect WinEffectObj;
	public LoseEffect LoseEffectObj;

	/// <summary>
	/// Set by openTutorial; setTutorialScaleFromWidth reads its img, and the CloseTutorialBtn click
	/// closes it and destroys it half a second later.
	/// </summary>
	private TutorialManager tutorialManager;

	/// <summary>
	/// The three references below are found by scene path in Awake, so those objects must exist and
	/// be active when the scene loads.
	/// </summary>
	private exSprite m_Sprite_HighSpeedBtn;
	private Filter m_FadeFilter;
	private Filter m_Filter;

	/** 基準幅 表示を伸ばす時、この幅になるように計算する */
	public float BASE_WINDOW_WIDTH = 640;

	//本来はコードに触れずに実装したい機能
	private List<SkillOrder> skillOrderList = new List<SkillOrder>();
	/// <summary>
	/// Keys have the form charaId + ":" + skillId. battleAlgo adds a key when
	/// BattleActivateCharaSkill reports a skill as not used, and taps and skill buttons refuse to
	/// queue a key that is in the set. The set is emptied after each pass over skillOrderList and
	/// again in initializeCharas.
	/// </summary>
	private HashSet<string> skillStopSet = new HashSet<string>();

	// バトル情報レイヤー
	private BattleInfoLayer battleInfoLayer;

	// ポーズレイヤー
	private PauseLayer pauseLayer;

	// バトルオーバーレイヤー
	private DefetedPopup defetedPopup;

	// シーンマネージャー
	private SceneManager sceneManager;

	// クエストデータ
	private QuestData questData;

	/// <summary>
	/// Collects skill uses keyed by turn through SetSkill; for PvP, BattleFinish copies its
	/// dictionary into playData["replayData"] together with the winner and the random seed.
	/// </summary>
	private BattleSaveRecord battleSaveRecord = new BattleSaveRecord();

	/// <summary>
	/// Set by a timeout half a second after a winner is found; Update polls it every frame and
	/// clears it before calling BattleFinish, so the finish sequence runs once per set.
	/// </summary>
	private bool endBattle = false;

	/// <summary>
	/// Taken from playData in StartBattle and consumed by initializeCharas, where it switches
	/// enemies to restored HP; initBattle clears it again once the characters are built.
	/// </summary>
	private bool continueFlg = false;

	/// <summary>
	/// Seconds from now at which the next effect of the current step begins. Each stage schedules
	/// its callback with getTimeLine() and then adds its own length, so the stages play back to
	/// back. afterBattleAlgo uses the final total as the delay before the next step, and
	/// actionLoopActiveBattle resets it to 0 at the start of each step.
	/// </summary>
	private float timeLine = 0;

	// 次ターンの移動する陣営 攻撃優先権アリ
	private int moveSide = -1;

	// 前回移動時の前衛の位置
	private int[] frontRow = new int[2];


	/// <summary>
	/// Set once the two front lines are adjacent. Until then battleAlgo skips queued skills, AI
	/// skills and attacks and goes straight to end-of-round work, so characters only advance. It is
	/// only ever set to true in this class.
	/// </summary>
	private bool hasClashed = false;

	/// <summary>
	/// Maps each character id to its latest h. checkBattleStatus refreshes it per side and stores
	/// it as playData["hp"]. initializeCharas reads that key back to carry allies' values into the
	/// next battle and to restore enemies on a continue.
	/// </summary>
	private Dictionary<string, object> charaHp = new Dictionary<string, object>();

	/** 長距離攻撃中 */
	private bool longAttackFlg = false;

	/** 超長距離攻撃中 */
	private bool superLongAttackFlg = false;

	/** 移動状態を一行移動状態にする */
	private bool isFrontLineHalf = false;

	/** 移動時、戻り先のポジション */
	private int cameraBasePos = 0;

	public Camera GUICamera;
	public GameObject cameraManagerObject;
	[System.NonSerialized]
	private CameraManager m_cameraManager;

	/// <summary>
	/// Restricts both raycasts in CheckTouch; the default -1 sets every bit, so all layers are hit
	/// unless the inspector narrows it.
	/// </summary>
	public LayerMask GUILayerMask = -1;
	protected Vector3 mBeginInputPosition;
	// 直前のTouch位置（Move時の両移動量計算に使用）
	protected Vector3 mPrevInputPosition;
	/** タップ時に押したボタン名 */
	protected string mBeginInputButton;
	/** 押下中のボタン */
	protected GameObject mPressedButton = null;
	private static Vector3 mPressedScale = new Vector3(1.10f, 1.10f, 1f);

	/// <summary>
	/// Resolves the CameraManager component on first access and caches it; while
	/// cameraManagerObject is unassigned the getter returns null and tries again on the next
	/// access.
	/// </summary>
	private CameraManager cameraManager
	{
		get
		{
			if( m_cameraManager == null && cameraManagerObject != null )
			{
				m_cameraManager = cameraManagerObject.GetComponent<CameraManager>();
			}

			return m_cameraManager;
		}
	}

	// フィルター色
	enum FILTER_COLOR
	{
		NONE, // 通常
		BLACK, // 黒色
		RED, // 赤色
	}

	public SystemMain()
	{

	}

	/// <summary>
	/// Runs before Start, so the filters, the high-speed button, the info layer and the pause layer
	/// are resolved before StartBattle's initialization uses them; each lookup is by exact
	/// hierarchy path.
	/// </summary>
	void Awake()
	{
		m_Sprite_HighSpeedBtn = GameObject.Find( "BattleInfoLayer/HighSpeedBtn" ).GetComponent<exSprite>();
		m_FadeFilter = GameObject.Find( "Fade" ).GetComponent<Filter>();
		m_Filter = GameObject.Find( "FilterLayer/Filter" ).GetComponent<Filter>();

		battleInfoLayer = BattleInfo.GetComponent<BattleInfoLayer>();
		pauseLayer = Pause.GetComponent<PauseLayer>();
	}

	// Use this for initialization
	void Start()
	{
		// debugゲーム内オブジェクト名
		var debugObject = string.Empty;

		// With a SceneManager in the scene, the quest data comes from it and the battle starts at
		// once; without one, the battle waits for debug JSON and starts from the callback.
		GameObject sceneManagerObj = GameObject.Find("SceneManager");
		if (sceneManagerObj != null)
		{
			sceneManager = sceneManagerObj.GetComponent<SceneManager>();
			questData = sceneManager.QuestData;

			StartBattle(debugObject);

			// opening battle or pvp ならば、アプリにコールバックする
			if (questData.IsPlayPvp() || questData.IsPlayOpeningBattle() || questData.IsPlayReplay())
			{
				// Only PvP, opening and replay battles notify the native layer here; other modes
				// skip the call.
				Native.openUnityViewComplete();
			}
		}
		else
		{
			// StartBattle runs inside the callback, so nothing is initialized until the debug text
			// arrives.
			this.getDebug(
				(jsonDataStr) =>
				{
					Debug.Log("Ajax Request json:" + jsonDataStr);

					debugJsonElement = parseJsonStr(jsonDataStr);

					StartBattle(debugObject);
				}
			);
		}
	}

	/// <summary>
	/// デバッグ情報を取得
	/// </summary>
	/// <param name="callback"></param>
	private void getDebug(Action<string> callback)
	{
		// With USE_NETWORK_JSON off, the callback runs synchronously with
		// battleData.serializedBattleData instead of a network response.
		if (!USE_NETWORK_JSON)
		{
			callback(battleData.serializedBattleData);
		}
		else
		{
			Debug.Log("Ajax Request url:" + debugURL);

			// Only the raw response text is passed on; the typed result object is not used, and
			// parsing happens later in parseJsonStr.
			HTTP.RequestJson<WeatherResult>(
					debugURL,
					null,
					(progress) =>
					{
					},
					(www, weatherResult) =>
					{
						callback(www.text);
					},
					(ErrorMessage) =>
					{
						GUI.Label(new Rect(300, 200, 100, 80), "Error:" + ErrorMessage);
					});
		}
	}

	/// <summary>
	/// json文字列から、JSONElementを作成
	/// </summary>
	/// <param name="jsonDataStr"></param>
	/// <returns></returns>
	private JSONElement parseJsonStr(string jsonDataStr)
	{
		var jsonElement = new JSONElement();
		// The as-cast yields null when the text is not a JSON object, and that null is passed to
		// setJson.
		var json = Json.Deserialize(jsonDataStr) as Dictionary<string, object>;
		jsonElement.setJson(json);

		return jsonElement;
	}

  // Update is called once per frame
  void Update()
  {
	  // Unity keeps calling Update while Time.timeScale is 0, so touches are still read when the
	  // pause layer or the skill selection has stopped time.
	  CheckTouch();

	  if (endBattle)
	  {
		// Clearing the flag first means BattleFinish runs once, even though Update keeps polling.
		endBattle = false;
		BattleFinish();
	  }
  }

  /// <summary>
  /// ゲーム開始
  /// </summary>
  public void StartBattle(string debugObject = "")
  {

    // Turn must start at 1 in each battle, because skills are recorded under it and getUserAction
    // looks them up by it.
    turn = 1;

		// ストア用
		if( questData != null )
		{
			// A true continueFlg in playData marks this start as a continue; initializeCharas then
			// rebuilds enemy HP from the saved values instead of the JSON.
			if( questData.playData.ContainsKey("continueFlg") &&
					Convert.ToBoolean(questData.playData["continueFlg"]) )
			{
				continueFlg = true;
			}
			else
			{
				continueFlg = false;
			}

			// The stored flag is reset at once, so a later StartBattle without a fresh continue
			// starts normally.
			questData.playData["continueFlg"] = false;
		}
		else
		{
			continueFlg = false;
		}

		Time.timeScale = SystemSetting.TimeScale;

		// Drops skill orders queued during a previous battle so they cannot fire in the new one.
		skillOrderList.Clear();

		// A new log keeps the winner and entries of an earlier run out of GetBattleLogJson.
		battleLog = new BattleLog();

		//クエストデータ作成が完成したら、下記関数に引き渡す
		initBattle();

		// battleOpening plays the intro and calls the chosen loop once; actionLoopActiveBattle
		// then keeps itself going through afterBattleAlgo.
		if (ACTIVE_BATTLE)
		{
			this.battleOpening(actionLoopActiveBattle);
		}
		else
		{
			//データ投げ込み
			this.battleOpening(actionLoop);
		}
  }

  /// <summary>
  /// 戦闘終了！
  /// </summary>
  private void BattleFinish()
  {
    // Restores normal speed and stops accepting taps, since OnTouch requires isDuringBattle.
    Time.timeScale = 1f;
    isDuringBattle = false;

		SystemCommon.Sound.StopBGM ("", 1.0f, SoundManager.SOUND_KIND.BGM_00);

		if( questData != null && questData.IsPlayOpeningBattle() ){
			battleInfoLayer.hideTapSkillMessage();
		}

		// The result comes from the log's JSON rather than from live state. winnerSide 0, which
		// actionLoopActiveBattle writes when side 1 is wiped out, counts as a win, and every other
		// value counts as a loss.
		var battleLogJson = battleLog.GetBattleLogJson();
		var json = parseJsonStr(battleLogJson);

		//勝ったらーー
		Debug.Log(battleLogJson);
		bool win = json.getValueInt("winnerSide") == 0 ? true : false;

		// PvP results store the recorded skill actions, the winner and the random seed under
		// replayData; when replaying, initializeRandom reuses a seed taken from the battle data.
		if( questData != null && questData.IsPlayPvp() ) {
			var playData = new Dictionary<string, object>();
			playData["userAction"] = battleSaveRecord.ToDictionary();
			playData["winnerSide"] = json.getValueInt("winnerSide");
			playData["seed"] = AppCommon.I().randomSeed;
			questData.playData["replayData"] = playData;
		}

		// On a loss, the play data is saved first when quest data exists. The lose effect then
		// plays, and its callback either offers a continue or returns to the entrance.
		if (win == false)
		{
			// データ保存
			if( questData != null ){
				questData.SavePlayData();
			}

			Debug.Log("You Lose");

			playSE("BATTLE_LOSE"); // SE

			battleFinishLayerBg.SetActive(true);

			LoseEffectObj.StartEffect(() => {

			    // isContinuable chooses between the continue popup and the exit; both paths are
			    // deferred by one second with SetTimeout.
			    if (battleData.isContinuable())
			    {
				Singleton<AppCommon>.GetInstance().SetTimeout(
				  () => {
				    //SE
				    playSE("POPUP");

				    openContinuePopup();

							},1.0f);
				}
				else
				{

							Singleton<AppCommon>.GetInstance().SetTimeout(
				  () =>
				  {
				    //LoseEffectObjからコールバックしようとしたら怒られたので、一旦逃してもう一度
				    gotoEntrance(battleLogJson);
				  },
				  1.0f
				  );
				}
			});
		}
		else
		{
			Debug.Log("You Win");

			playSE("BATTLE_WIN"); // SE

			WinEffectObj.StartEffect();

			// ストア用
			// セーブキャラデータ
			if( questData != null )
			{
				// Each character's skch is saved by id under playData["sp"]; in later non-PvP,
				// non-opening battles, initializeCharas reads it back for side-0 characters,
				// capped at maxSkillCharge.
				var spDatas = new Dictionary<string, object>();
				foreach( var charaInfo in charaList )
				{
					spDatas[charaInfo.id] = charaInfo.skch;
				}
				questData.playData["sp"] = spDatas;

				// 報酬を置いておく
				List<Dictionary<string, object>> incentives = new List<Dictionary<string, object>>();
				// Money is kept as its own entry next to the incentives list rather than inside
				// it; both go out in the param of the IncentiveAfterBattle event.
				Dictionary<string, object> incentiveMoney = new Dictionary<string, object>()
				{
					{"type", "m"},
					{"num", battleData.getMoney()}
				};
				incentives.AddRange(getIncentive());

				// Two events are queued on the same handler in order: the after-battle effect
				// first, then the incentive event that carries the rewards.
				EventHandler afterEventHandler = EventHandlerManager.GetInstance().factory("afterEventHandler");
				afterEventHandler.SetEvent(new Dictionary<string, object>()
				{
					{ "action", "AfterEffectBattle" }
				});
				var param = new Dictionary<string, object>()
				{
					{ "incentives", incentives },
					{ "incentiveMoney", incentiveMoney }
				};
				afterEventHandler.SetEvent(new Dictionary<string, object>()
				{
					{ "action", "IncentiveAfterBattle" },
					{ "param", param }
				});
			}

			// The 3.3-second delay leaves time for the win effect before the scene manager
			// receives the log.
			Singleton<AppCommon>.GetInstance().SetTimeout(
					() =>
					{
						gotoEntrance(battleLogJson);
					},
					3.3f
			);

		}
  }

  /// <summary>
  /// The medal count comes from playData["ownGold"] and is 0 when there is no quest data or no such
  /// key; the BGM switches to the continue track before the popup opens.
  /// </summary>
  private void openContinuePopup()
  {
		// 現在の所持medal数を取得
		int nowMedal = 0;
		if( questData != null && questData.playData.ContainsKey("ownGold") )
		{
			nowMedal = Convert.ToInt32(questData.playData["ownGold"]);
		}

		SystemCommon.Sound.StopBGM ("", 1.0f, SoundManager.SOUND_KIND.BGM_00);
		SystemCommon.Sound.PlayBGM("CONTINUE");
		defetedPopup.OpenContinue(nowMedal);
  }

  /// <summary>
  /// Without a SceneManager, as in debug runs, nothing happens. Otherwise text meshes are cleared
  /// first and then the log JSON is handed over.
  /// </summary>
  private void gotoEntrance(string returnJson){
		if( sceneManager != null )
		{
			ClearText(BattleWindow);

			sceneManager.OnBattleFinish(returnJson);
		}
  }

	/// <summary>
	/// 指定したゲームオブジェクトの子テキストをクリアする処理
	/// </summary>
	private void ClearText(GameObject gameObject)
	{
		// Hides text by setting fontSize to 0 on this object and, recursively, on every descendant
		// that has a TextMesh.
		var txt = gameObject.GetComponent<TextMesh>();
		if (txt != null)
		{
			txt.fontSize = 0;
		}

		foreach (Transform child in gameObject.transform)
		{
			ClearText(child.gameObject);
		}
	}

	//報酬情報を取得
	private List<Dictionary<string, object>> getIncentive(){

		List<Dictionary<string, object>> incentives = new List<Dictionary<string, object>>();

		incentives = battleData.getBattleIncentives();

	return incentives;
	}

	/// <summary>
	/// フィルターの色と時間を設定
	/// </summary>
	/// <param name="c"></param>
	/// <param name="time"></param>
	private void setFilterAnime(FILTER_COLOR c, float time)
	{
		//フィルターの透過度0.3
		Color col = new Color(0f, 0f, 0f, 0.3f);

		// Only RED changes the tint; any other value keeps the 30% black set above.
		if (c == FILTER_COLOR.RED)
		{
			col = new Color(1f, 0f, 0f, 0.3f);
		}

		this.Filter.renderer.material.color = col;
	}

	/// <summary>
	/// キャラクターの名前を設定
	/// </summary>
	/// <param name="myName"></param>
	/// <param name="enemyName"></param>
	private void setPlayerName(string myName, string enemyName)
	{
		TextMesh textMeshName;
		textMeshName = GameObject.Find("Name").GetComponent<TextMesh>();
		textMeshName.text = myName;

		TextMesh textMeshShadowName;
		textMeshShadowName = GameObject.Find ("NameShadow").GetComponent<TextMesh> ();
		// The shadow mesh gets the same name wrapped in a black color tag, so it reads as a drop
		// shadow under the plain text.
		textMeshShadowName.text = "<color='#000000'>" + myName + "</color>";

		TextMesh textMeshNameEnemy;
		textMeshNameEnemy = GameObject.Find("NameEnemy").GetComponent<TextMesh>();
		textMeshNameEnemy.text = enemyName;

		// 影文字
		TextMesh textMeshShadowNameEnemy;
		textMeshShadowNameEnemy = GameObject.Find("NameEnemyShadow").GetComponent<TextMesh>();
		textMeshShadowNameEnemy.text = "<color='#000000'>" + enemyName + "</color>";
	}

  /// <summary>
  /// タイムラインを0に設定
  /// </summary>
  private void resetTimeLine()
  {
    timeLine = 0f;
  }

  /// <summary>
  /// タイムラインに加算
  /// </summary>
  /// <param name="t"></param>
  private void addTimeLine(float t)
  {
    timeLine += t;
  }

  /// <summary>
  /// タイムラインの取得
  /// </summary>
  /// <returns></returns>
  private float getTimeLine()
  {
    return timeLine;
  }

  /// <summary>
  /// Turn制バトル用のループ
  /// </summary>
  private void actionLoopActiveBattle()
  {
    //体力0チェック
    int winSide = -1;
    // Both sides are checked on every step, because checkBattleStatus also refreshes the gauges
    // and the saved HP map. If both sums reach 0 in the same step, the second check overwrites
    // winSide and side 0 is recorded as the winner.
    if (this.checkBattleStatus(0))
    {
      winSide = 1;
    }
    if (this.checkBattleStatus(1))
    {
      winSide = 0;
    }
    //勝敗判定
    if (winSide >= 0)
    {
      battleLog.SetWinnerSide(winSide.ToString());
      //0.5秒待って終了
      Singleton<AppCommon>.GetInstance().SetTimeout(
        () =>
        {
          // The finish itself runs from Update on the first frame after this flag is seen.
          endBattle = true;
        }
      , 0.5f
      );
      // Returning here without calling afterBattleAlgo is what stops the loop.
      return;
    }

    //アニメーション時間リセット
    resetTimeLine();

    //前進
    this.checkBattleActionMoveForward();

    //戦況を説明
    this.ActionUpdateStatus();

    //攻撃実行
    this.battleAlgo();
  }

  /// <summary>
  /// Adds a step's trailing wait to timeLine and, while turn is below maxTurn, schedules the next
  /// loop after the full total. Example: a skill with the default reaction time adds 0.2 + 2.1 +
  /// 1.2, and the 0.1 passed here gives 3.6 seconds before the next step.
  /// </summary>
  private void afterBattleAlgo(float time)
  {
    addTimeLine(time);

    if (this.turn < maxTurn)
    {
      // Turn counts steps, not rounds. Every attack, skill, skipped action and end-of-round pass
      // adds one. Skills are recorded under this number, and replays look them up by it. Any
      // change to when afterBattleAlgo runs renumbers recorded skills.
      this.turn++;
      Singleton<AppCommon>.GetInstance().SetTimeout(
        () =>
        {
          actionLoopActiveBattle();
        },
        getTimeLine()
      );
    }
  }

  /// <summary>
  /// 戦闘引数 Turn制用
  /// </summary>
  private void battleAlgo()
  {
    // 現時点ターンの行を取得
    for( int side = 0; side < 2; side ++ )
    {
      // frontRow is refreshed at the start of every step; FindAttackTarget compares an attacker's
      // column against its side's entry to decide whether to force an adjacent target.
      this.frontRow[side] = this.getFrontLine(side);
    }

    // 一度でも交戦状態になっていたら、交戦フラグを立てる
    if( !this.hasClashed && ( frontRow[1] - frontRow[0] ) == 1 )
    {
      // Adjacent means a column gap of exactly 1, for example side 0's front at column 4 and side
      // 1's at column 5.
      this.hasClashed = true;
    }

    // 交戦したことがある状態
    if( this.hasClashed )
    {
      // リプレイの場合は記録されたユーザのスキルを優先する
      if( battleData.isReplay() )
      {
        // In a replay, the action recorded for the current turn is applied only when it is a skill
        // (actionType 1) whose character is on the side that isLeftUserAttack selects. Otherwise
        // this step falls through to the normal turn order.
        var userAction = battleData.getUserAction( this.turn );

      Debug.Log(this.turn);
     	if( userAction != null )
     	{

		  Debug.Log(userAction.getValueString("cId"));
	  		if( userAction.getValueInt("actionType") == 1 )
	     	{
	     	  bool checkSide = battleData.isLeftUserAttack();
	     	  string cId = userAction.getValueString("cId");
	     	  int actionValue = userAction.getValueInt("actionValue");
	     	  var chara = findChara(cId);

	     	  if( ( checkSide && chara.side == 0 ) ||
	     		  ( !checkSide && chara.side == 1 ) )
	     	  {
	     		var skillDetail = chara.getSkillDetail( actionValue );
            	this.BattleActivateCharaSkill( chara, skillDetail );
	  			this.afterBattleAlgo(0.1f);

	  			return;
	     	  }
	     	}
     	}
      }
      else
      {
      	// アクションが残ってるかどうか
      while( this.skillOrderList.Count > 0 ){

		  // アクション取得
		  // リストに目に見えて存在するアクションは、画面をタップしてアクションで予約されたスキル
          SkillOrder skillOrder = null;
          // Orders are taken first in, first out. Each one is removed before it is checked, so an
          // order that cannot be used is dropped rather than retried.
          lock( this.skillOrderList )
          {
        	skillOrder = this.skillOrderList[0]; // 先頭の要素を取得
        	this.skillOrderList.RemoveAt(0); // 先頭の要素を削除
          }

		  var skillChara = findChara(skillOrder.charaId);

		  CharaStatusOne statusOne = findCharaStatusGameObject(skillChara.id).GetComponent<CharaStatusOne>();
		  Debug.Log("end");
		  Debug.Log(statusOne.isAppearing.ToString());
		  statusOne.isAppearing = false;

		  // Orders for characters that died since the tap are discarded, and the next order is
		  // tried.
		  if( skillChara.isAlive() )
		  {

            // スキル値が足りてない時は使用しない
            var skillDetail = skillChara.getSkillDetail( skillOrder.skillId );
            // The order runs only if the slot has details, the current skch covers its skillPoint
            // and the pair is not blocked; otherwise it is dropped and only the highlight is
            // refreshed.
            if( skillDetail != null &&
                skillChara.skch >= skillDetail.skillPoint &&
				!skillStopSet.Contains(skillChara.id + ":" + skillDetail.skillId) )
              {
                var isSkillUse = this.BattleActivateCharaSkill( skillChara, skillDetail );
                if( isSkillUse == true )
                {
                  skillChara.addSkillCharge( skillDetail.skillPoint * -1 ); // スキルポイントを消費する

		  // Recording under the current turn ties the skill to this exact step for replay lookup.
		  battleSaveRecord.SetSkill(turn, skillChara.id, skillDetail.skillId);
                }
                else
                {
                  skillStopSet.Add(skillChara.id + ":" + skillDetail.skillId );
                }
                // Outside replays, the status highlight restarts while skch still covers the
                // cheapest skill, so a character with charge left keeps signalling it.
                if ( skillChara.skch >= skillChara.minNeedSkillCharge && skillChara.minNeedSkillCharge > 0 && !battleData.isReplay())
                {
                    statusOne.StartEffect();
                }

				if( isSkillUse == true )
				{
					// A used skill ends the step. Orders still queued wait for the following
					// steps, which keeps each step to one action.
					this.afterBattleAlgo(0.1f);
					isSkillUse = false;
					return;
				}
              }
            else if(skillChara.skch >= skillChara.minNeedSkillCharge && skillChara.minNeedSkillCharge > 0 && !battleData.isReplay())
            {
                statusOne.StartEffect();
            }
          }
        }
     }

	  // Blocks added while draining the queue last only until this point, so a skill refused in
	  // one step can be tried again later.
	  skillStopSet.Clear();

      // 行動順
      for( int i = charaTurnOrderList.Count - 1; i >= 0; i -- )
      {
        // The list is walked from its end, and the first living character acts. Dead entries are
        // passed over without removal. When no living entry is left, the loop ends and the round
        // closes below.
        var atkChara = charaTurnOrderList[i];

        // 生きているとき
        if( atkChara.isAlive() )
        {
          // Removing the actor's entry is what limits each entry to one action; a character listed
          // twice acts twice in the round.
          charaTurnOrderList.RemoveAt(i);

          // 行動を取らせる必要のある陣営
          var moveSide = atkChara.side == 1?true:false;

          if( battleData.isReplay() )
          {
            var leftUserAction = battleData.isLeftUserAttack();

            // 行動を決めるプレイヤーが違う場合は、行動は行わない
            if(!leftUserAction)
            {
              moveSide = !moveSide;
            }
          }

          // 行動を決めるプレイヤーがOK && sk<1の場合、使用箇所検索してから行動
          if(atkChara.side == 1 && atkChara.sk < 1 && atkChara.sk1 != 0 )
          {
            // The AI's skill chance grows with the round: turnFix is globalTurn - 1 clamped to
            // 0..20 and is added to each slot's npcRate. Example: globalTurn 6 gives turnFix 5.
            int turnFix = Mathf.Max( 0, Mathf.Min(this.globalTurn-1, 20));
            float skillRateSum = 0;
            // One draw serves all three slots, so the slot chances are cumulative rather than
            // independent.
            int rand = AppCommon.I().getRandomNumber(0, 10000);
            var atkCharaType = atkChara.GetType();
            // Slots are read through reflection from fields named sk1 to sk3 and skillDetail1 to
            // skillDetail3 on the runtime type, so renaming those fields breaks this loop.
            for(int slot = 1;slot <= 3; slot ++)
            {
              FieldInfo sk = atkCharaType.GetField("sk" + slot);
              int skillId = (int)sk.GetValue(atkChara);
              if(skillId < 1)
              {
                continue;
              }

              sk = atkCharaType.GetField("skillDetail" + slot);
              var skillDetail = (Chara.SkillDetail)sk.GetValue(atkChara);

              if(skillDetail==null)
              {
                continue;
              }

              // Example with turnFix 5 and npcRate 10 for slots 1 and 2: the thresholds are 1500
              // and 3000. A draw of 1200 picks slot 1, 2000 picks slot 2, and 4000 picks neither,
              // which leaves a normal attack.
              skillRateSum += skillDetail.npcRate + turnFix;
              if(rand <= skillRateSum * 100)
              {
                var isSkillUse = this.BattleActivateCharaSkill(atkChara, skillDetail);

                // 続けて実行できるようにする
                if( isSkillUse == true )
                {
                  battleSaveRecord.SetSkill(turn, atkChara.id, skillDetail.skillId);
                  // This branch runs only while sk is below 1, and each skill used here raises sk
                  // by one, so that count limits the AI's skill use.
                  atkChara.sk++;

                  this.afterBattleAlgo(0.05f);
                  return;
                }
              }
            }
          }

          // 攻撃
          var result = this.BattleAttack(atkChara);

          // 攻撃できないときは、行動順の次へ回す
          // ダメージの場合、BattleAttack内でafterBattleAlgoを呼び出す
          if(!result)
          {
            // A character with no target still uses up its entry, and the step ends with no extra
            // wait.
            this.afterBattleAlgo(0.0f);
          }

          // 一度だけ実行したい
          return;
        }
      }

  	}

	// End of round. This is reached when the front lines have never met or when the turn order
	// holds no living character.
	this.globalTurn ++;

	// Effect durations tick down and skill charge is added before the new order is built, so speed
	// changes from expiring effects already count toward the next round's action counts.
	this.decrementEffectTurn();
    this.addSkillCharge();

  	// ターンの終りに行動順を決める
  	this.determineTurnOrder();

    this.afterBattleAlgo(0.05f);
  }

  /// <summary>
  /// 行動順を決める
  /// </summary>
  private void determineTurnOrder()
  {
    // Each character gets (int)calcCurrentSpeed() - 2 entries, and the entries are shuffled into
    // charaTurnOrderList.
    charaTurnOrderList.Clear();

    // キャラデータのコピー
    List<Chara> workList = new List<Chara>(charaList.Count);

    foreach(var charaData in charaList)
    {
      var actionCount = (int)charaData.calcCurrentSpeed();

      // あとで半分だけ行動する
      charaData.actionCount = actionCount - 2;
      // Speed 2 gives 0 entries and sets isHalfActionCount. In the next round the flag forces
      // exactly 1 entry and clears itself, so the character acts every other round. Speed 4 gives
      // 2 entries every round. Speed 1 gives -1, which means no entries and no flag.
      if(charaData.isHalfActionCount)
      {
        charaData.isHalfActionCount = false;
        charaData.actionCount = 1;
      }
      if(charaData.actionCount == 0)
      {
        charaData.isHalfActionCount = true;
      }

      // A character appears once per action it gets this round.
      while(charaData.actionCount > 0)
      {
        workList.Add(charaData);
        charaData.actionCount--;
      }
    }

    // Removing entries from random positions in workList builds a shuffled order; battleAlgo then
    // consumes it from the end.
    while(workList.Count > 0)
    {
      var randomIndex = AppCommon.I().getRandomNumber(0, workList.Count);

      // randomIndexで取得された値は、次で削除される
      Chara tempChara = workList[randomIndex];
      workList.RemoveAt(randomIndex);

      charaTurnOrderList.Add(tempChara);
    }
  }

  /// <summary>
  /// キャラクターのスキル発動
  /// </summary>
  /// <param name="chara"></param>
  private bool BattleActivateCharaSkill(Chara chara, Chara.SkillDetail skillDetail)
  {
    // データからエフェクトを算出
    List<SkillTargetEffect> skillTargetEffectList = CharaSkill.GetSkillEffect(charaList, chara, skillDetail);

    ///////////////////
    // カメラ移動
    Singleton<AppCommon>.GetInstance().SetTimeout(
      () =>
      {
        // The camera aims half a column left of the caster. Big characters cover posX and posX +
        // 1, as drawFloorColor paints them, so their offset is cancelled to centre on both
        // columns.
        float posX = chara.posX - 0.5f;
        if(chara.isBig()){
          posX += 0.5f;
        }
        this.moveCamera(posX, 0.2f, iTween.EaseType.easeOutQuart);

        cameraManager.Zoom(1.2f, 0.2f);
      },
      getTimeLine() // 直近で使ってたものと同じ
    );
    // The skill plays in three stages on the shared timeline: a 0.2 s camera move, a 2.1 s invoke
    // and cut-in, then the target reactions, whose length depends on the skill category below.
    addTimeLine(0.2f);

    ///////////////////
    // スキル発動演出
    Singleton<AppCommon>.GetInstance().SetTimeout(
      () =>
      {
        List<Chara> atkCharaList = new List<Chara>();
        foreach( var ste in skillTargetEffectList )
        {
            if(ste.ucId != null)
            {
              atkCharaList.Add( findChara(ste.ucId) );
            }
        }

        Square sq = Square.getComponentFromChara(chara);
        // スキルを発動させるキャラに効果エフェクトを付与
        sq.setSide(chara.side);
        sq.setScale(chara.sc);
        // The motionTime returned by the invoke effect is reused as the delay before the forward
        // lean and as that lean's length.
        float motionTime = sq.setEffectSkillInvoke(chara, atkCharaList);

        // カットイン
        Singleton<AppCommon>.GetInstance().SetTimeout(
          () =>
          {
            CutIn cutIn = CutIn.GetComponent<CutIn>();
            string url = BattleCommon.URL_BASE + "img/chara/small/" + chara.ev + "/" + chara.cid + ".jpg";
            TextureManager.Instance.load( cutIn.m_Chara, url );

            cutIn.setCutInMessage(chara, skillDetail.name);

            //SE
            Singleton<AppCommon>.GetInstance().SetTimeout(
              () =>
              {
                playSE("SKILL_SLIDEIN");
              },
              1.4f
            );
          },
          0f
        );

        // キャラを前に倒して、エフェクトを追加
        Singleton<AppCommon>.GetInstance().SetTimeout(
          () =>
          {
            sq.setEffectSkill(skillDetail.skillId, motionTime);
          },
          motionTime
        );
      },
      getTimeLine() // 直近で使ってたものと同じ
    );
    addTimeLine(2.1f);

    ///////////////////
    // カメラズーム、スキル受け手演出
    Singleton<AppCommon>.GetInstance().SetTimeout(
      () =>
      {
        // Starting at 0 and 10, opposite extremes of the board, lets any real target column
        // replace them.
        float maxTargetPosX = 0;
        float minTargetPosX = 10;

        foreach( var skillTargetEffect in skillTargetEffectList )
        {
          Square s = null;
          if(skillTargetEffect.ucId != null)
          {
            Chara ch = findChara(skillTargetEffect.ucId);
            s = Square.getComponentFromChara(ch);

            float posX = s.posX;
            if(ch.isBig())
            {
              posX += 0.5f;
            }

            maxTargetPosX = Mathf.Max( posX, maxTargetPosX );
            minTargetPosX = Mathf.Min( posX, minTargetPosX );
          }
          else
          {
            maxTargetPosX = Mathf.Max( skillTargetEffect.posX, maxTargetPosX);
            minTargetPosX = Mathf.Min( skillTargetEffect.posX, minTargetPosX);
          }
        }

        // The caster's column is included so the framing covers both ends. Example: a caster at 2
        // with targets at 6 and 7 gives distance 5, zoom 0.8 and a camera column of (7 + 2) / 2 -
        // 0.5 = 4.
        float maxPosX = Mathf.Max(maxTargetPosX, chara.posX);
        float minPosX = Mathf.Min(minTargetPosX, chara.posX);

        var distance = Mathf.Abs(maxPosX - minPosX);
        var centerPosX = ( maxPosX + minPosX ) / 2 - 0.5f;
        this.moveCamera(centerPosX, 0.2f, iTween.EaseType.easeOutQuart);

        // Zoom steps by span: up to 1.5 columns gives 1.2, up to 2.5 gives 1.0, up to 3.5 gives
        // 0.9, and anything beyond gives 0.8.
        if(distance <= 1.5)
        {
          cameraManager.Zoom(1.2f, 0.2f);
        }
        else if(distance <= 2.5)
        {
          cameraManager.Zoom(1f, 0.2f);
        }
        else if(distance <= 3.5)
        {
          cameraManager.Zoom(0.9f, 0.2f);
        }
        else
        {
          cameraManager.Zoom(0.8f, 0.2f);
        }

        foreach( var skillTargetEffect in skillTargetEffectList )
        {
          Square s = null;
          // 対象がキャラの場合
          Chara toChara = null;
          // A target with a character id resolves to that character's square; otherwise the effect
          // targets a grid cell by posX and posY, and toChara stays null.
          if(skillTargetEffect.ucId != null)
          {
            toChara = findChara(skillTargetEffect.ucId);
            s = Square.getComponentFromChara(toChara);
          }
          // 対象がセルの場合
          else
          {
            int x = skillTargetEffect.posX;
            int y = skillTargetEffect.posY;
            s = Square.getComponentFromXY(x, y);
          }

          // ste arrives as a parameter, and s and toChara are declared inside the loop body. Each
          // delayed reaction therefore keeps its own target.
          System.Action<SkillTargetEffect> action = (ste) => {

            // Target squares are drawn facing the side opposite the caster, and a cell target
            // without a character uses scale 1.
            s.setSide(chara.side == 1?0:1);
            if(toChara!=null){
              s.setScale(toChara.sc);
            }else{
              s.setScale(1);
            }

            Singleton<AppCommon>.GetInstance().SetTimeout(
              () =>
              {
                s.ReceiveSkill(
                    skillDetail.skillId,
                    ste.at,
                    ste.am,
                    ste.ams,
                    ste.tn,
                    chara,
                    toChara,
                    () => {
                      // When the reaction leaves the target at h 0 or below, the floor is
                      // repainted. If the target's column then has no living ally left, moveSide
                      // goes to the other side.
                      if(toChara != null && toChara.h <= 0)
                      {
                        this.drawFloorColor();

                        // 前衛のキャラクターがやられた場合の処理
                        // 前衛キャラが倒れた場合、前衛キャラのポジションチェックを行う
                        if( this.isDefeatedFrontLine(toChara.side, toChara.posX) )
                        {
                          // checkBattleActionMoveForward consumes moveSide when both sides want
                          // the same column, letting the side that cleared the column step in
                          // first.
                          this.moveSide = toChara.side == 0?1:0;
                        }
                      }

                      this.ActionUpdateStatus();
                    }
                  );
              },
              ste.t
            );
          };

                action(skillTargetEffect); //スキル発動
        }
      },
      getTimeLine()
    );

    // The reaction phase length is chosen by skillId / 100 with integer division. Example: 1105
    // gives 11 and 4 s, 1240 gives 12 and 2.3 s, 1410 gives 14 and 1.3 s, and anything else gives
    // 1.2 s.
    switch(skillDetail.skillId / 100)
    {
      case 11:
        addTimeLine(4f);
      break;

      case 12:
        addTimeLine(2.3f);
      break;

      case 14:
        addTimeLine(1.3f);
      break;

      default:
        addTimeLine(1.2f);
      break;
    }

    // Callers treat true as used: they record the skill and end the step.
    return true;
  }

  /// <summary>
  /// 攻撃対象を見つける
  /// </summary>
  /// <param name="atkChara"></param>
  /// <returns></returns>
  private Chara FindAttackTarget(Chara atkChara)
  {
    Chara toChara = null;

    // t sets where the search starts: the attack looks at columns t, t - 1, ... 1 ahead. Example:
    // a side-0 character at column 1 with t 3 checks column 4, then 3, then 2.
    int t = atkChara.t;

    // 前衛だったら前衛を攻撃する
    if(atkChara.posX == this.frontRow[atkChara.side])
    {
        // A character standing on its side's front line only looks at the adjacent column,
        // whatever its t.
        t = 1;
    }

    var candidates = new List<Chara>();
    do{

      var x = 0;
      if(t == 1)
      {
        // Side 0 faces increasing columns and side 1 decreasing ones, matching the mirrored
        // placement in initializeCharas.
        x = atkChara.side == 0?atkChara.posX+1:atkChara.posX-1;
      }
      else if(t == 2)
      {
        x = atkChara.side == 0?atkChara.posX+2:atkChara.posX-2;
      }
      else if(t == 3)
      {
        x = atkChara.side == 0?atkChara.posX+3:atkChara.posX-3;
      }

      foreach(var c in charaList)
      {
        if(c.isAlive() && c.side != atkChara.side && c.posX == x)
        {
          candidates.Add(c);
        }
      }

      // All living enemies in the first matching column are candidates, and one is picked at
      // random.
      if(candidates.Count > 0)
      {
        var index = AppCommon.I().getRandomNumber(0, candidates.Count);
        toChara = candidates[index];

        break;
      }

      // When t reaches 0 with no candidate, the method returns null, which BattleAttack treats as
      // no attack.
      t --;
    }while(t > 0);

    return toChara;
  }

  /// <summary>
  /// 陣営の体力概算
  /// </summary>
  /// <param name="side"></param>
  private bool checkBattleStatus(int side)
  {
    // Sums hm and h over one side, records each h in charaHp and publishes the map to
    // playData["hp"] before updating the gauge. It returns true only when the side's h total is
    // exactly 0. Example: h values 0, 0 and 120 give 120 and false.
    int hmSum = 0;
    int hSum = 0;

    foreach (Chara charaInfo in charaList)
    {
        if (charaInfo.side == side)
        {
            hmSum += charaInfo.hm;
            hSum += charaInfo.h;
			charaHp[charaInfo.id] = charaInfo.h;
        }
    }

	// ストア用
	// HPデータ更新
	if( questData != null )
	{
		questData.playData["hp"] = charaHp;
	}

    MainGauge mainGauge = this.MainGauge.GetComponent<MainGauge>();
    mainGauge.setGauge(side, hSum, hmSum);

    // Only an exact total of 0 counts as wiped out.
    if(hSum == 0) {

        if (Property.release == false) {

            SystemCommon.Sound.StopBGM ("", 1.0f, SoundManager.SOUND_KIND.BGM_00);
        }

        return true;
    }

    return false;
  }

  /// <summary>
  /// 通常攻撃
  /// </summary>
  /// <param name="atkChara"></param>
  private bool BattleAttack(Chara atkChara)
  {
    // キャラ本体の取得
    var attackSideChara = atkChara;
    var defenseSideChara = this.FindAttackTarget(atkChara);

		// 攻撃対象が取得できなかった場合
		if( defenseSideChara == null )
		{
			return false;
		}

    var defenseSideId = defenseSideChara.id;

    // The column distance between attacker and target is an integer, so the 1.5, 2.5 and 3.5
    // thresholds below mean 1, 2, 3, and 4 or more.
    var range = Mathf.Abs(attackSideChara.posX - defenseSideChara.posX);

    var attackType = attackSideChara.t;

    // クリティカル確率
    int criticalPercent = (int)(100 * BattleCommon.evCriticalProbability[atkChara.ev]);
    // After round 10, the critical percentage grows with the round in integer steps. Example: 50
    // at globalTurn 15 becomes 50 * 15 / 10 = 75, and at globalTurn 25 it becomes 125.
    if (globalTurn > 10) {
        criticalPercent = criticalPercent * globalTurn / 10;
    }

    int criticalRandomNumber = AppCommon.I().getRandomNumber(0, 10000);
    // criticalValue is 1 for a critical hit and -1 otherwise; later code checks only its sign.
    var criticalValue = criticalRandomNumber <= criticalPercent?1:-1;

    // ダメージ計算
    var damage = this.calcDamage(attackSideChara, defenseSideChara, (criticalValue>0));
    // A critical hit inserts three stages before the attack: a 0.1 s camera move, a 1.4 s cut-in
    // and a 1 s critical effect, which push the rest of the attack 2.5 s later.
    if(criticalValue > 0)
    {
      // カメラ移動
      Singleton<AppCommon>.GetInstance().SetTimeout(
        () =>
        {
          float posX = attackSideChara.posX - 0.5f;
          if(attackSideChara.isBig()){
            posX += 0.5f;
          }
          this.moveCamera(posX, 0.1f, iTween.EaseType.easeOutQuart);
        },
        getTimeLine()
      );
      addTimeLine(0.1f);

      // カットイン
      Singleton<AppCommon>.GetInstance().SetTimeout(
        () =>
        {
          CutIn cutIn = CutIn.GetComponent<CutIn>();
          string url = BattleCommon.URL_BASE + "img/chara/small/" + attackSideChara.ev + "/" + attackSideChara.cid + ".jpg";
          TextureManager.Instance.load( cutIn.m_Chara, url );

          cutIn.setCriticalCutInEffect(attackSideChara);
        },
        getTimeLine()
      );
      addTimeLine(1.4f);

      // クリティカル技発動演出
      Singleton<AppCommon>.GetInstance().SetTimeout(
        () =>
        {
          Square atkFromSquare = Square.getComponentFromChara(attackSideChara);
          // 攻撃を発動させるキャラに効果エフェクトを付与
          atkFromSquare.setSide(attackSideChara.side);
          atkFromSquare.setScale(attackSideChara.sc);
          atkFromSquare.setEffectCritical();
        },
        getTimeLine()
      );
      addTimeLine(1f);
    }
    else // 次の攻撃が発生するまでの間
    {
      addTimeLine(0);
    }

    // カメラズーム
    float atkPosX = atkChara.posX;
    if(atkChara.isBig())
    {
      atkPosX += 0.5f;
    }
    float toPosX = defenseSideChara.posX;
    if(defenseSideChara.isBig())
    {
      toPosX += 0.5f;
    }
    // The camera column is the midpoint of the two characters, each shifted half a column right if
    // big, minus half a column. Example: an attacker at 3 and a target at 4 give 3.5 - 0.5 = 3.
    var nextCameraPos = (atkPosX + toPosX) / 2 - 0.5f;
    // isCameraMovable only measures against the background layer; the actual move happens inside
    // the timeout below.
    var isCameraMove = this.isCameraMovable(nextCameraPos);
    var isZoom = false;

    if(range <= 1.5)
    {
      isZoom = cameraManager.isZoomable(1.2f);
    }
    else if(range <= 2.5)
    {
      isZoom = cameraManager.isZoomable(1f);
    }
    else if(range <= 3.5)
    {
      isZoom = cameraManager.isZoomable(0.8f);
    }
    else
    {
      isZoom = cameraManager.isZoomable(0.6f);
    }

	// If the camera will move or zoom, 0.1 s is reserved for it on the timeline.
	var isCameraZoom = (isCameraMove || isZoom);
    if( isCameraZoom )
    {
      addTimeLine(0.1f);
    }

    ////////////////
    // 攻撃開始演出
    float attackWait = 0f;
    Singleton<AppCommon>.GetInstance().SetTimeout(
      () =>
      {
        float t = 0f;

        t = 0.2f;
        // Ranged attacks set longAttackFlg and superLongAttackFlg. While they are set, a shorter
        // attack that starts before they clear leaves the wider camera framing in place.
        if(range <= 1.5)
        {
          if(!longAttackFlg && !superLongAttackFlg)
          {
            this.moveCamera(nextCameraPos, t, iTween.EaseType.easeOutQuart);

            cameraManager.Zoom(1.2f, t);
          }
        }
        else if(range <= 2.5)
        {
          longAttackFlg = true;

          if(!superLongAttackFlg)
          {
            this.moveCamera(nextCameraPos, t, iTween.EaseType.easeOutQuart);

            cameraManager.Zoom(1f, t);
          }
        }
        else if(range <= 3.5)
        {
          superLongAttackFlg = true;

          this.moveCamera(nextCameraPos, t, iTween.EaseType.easeOutQuart);

          cameraManager.Zoom(0.8f, t);
        }
        else
        {
          superLongAttackFlg = true;

          this.moveCamera(nextCameraPos, t, iTween.EaseType.easeOutQuart);

          cameraManager.Zoom(0.6f, t);
        }

        // attackWait is a captured local shared by two timeouts. It is set here, when this
        // callback runs, and the hit callback below reads it later as its own delay.
        attackWait = isCameraZoom ? t : 0f;

        Singleton<AppCommon>.GetInstance().SetTimeout(

          () =>
          {
            Square atkFromSquare = Square.getComponentFromChara(atkChara);

            // 攻撃を発動させるキャラに効果エフェクトを付与
            atkFromSquare.setSide(atkChara.side);
            atkFromSquare.setScale(atkChara.sc);
            atkFromSquare.setEffectAttack(attackType);

            Singleton<AppCommon>.GetInstance().SetTimeout(
              ()=>{
                atkChara.leanForward();

                // 0.05秒遅延して打撃音
                Singleton<AppCommon>.GetInstance().SetTimeout(
                    () => {
                        playSE("ATTACK" + AppCommon.I().getRandomNumber( 1 , 8 ) );    //通常攻撃時フレーバー2
                    }
                    , 0.05f
                );
              },
              0.1f // 移動演出
            );
          },
          attackWait
        );
        // This reset comes after the attack effect was scheduled with the value above, so for
        // range 2 it only removes the wait before the hit.
        if(range == 2)
        {
          attackWait = 0f;
        }
      },
      getTimeLine()
    );

    addTimeLine(0.2f); // アニメーション後の待機

    ///////////////
    // 攻撃演出
    Singleton<AppCommon>.GetInstance().SetTimeout(

      () => {
        // attackWait is read when this outer callback runs, which is after the camera callback has
        // set it.
        Singleton<AppCommon>.GetInstance().SetTimeout(

          () => {
            float t = 0f;

            var toChara = findChara(defenseSideId);
            Square toSquare = Square.getComponentFromChara(toChara);

            // ダメージを受けるキャラクターにエフェクトを付与
            toSquare.setSide(toChara.side);
            toSquare.setScale(toChara.sc);
            toSquare.setEffectDefense(attackType);

            Singleton<AppCommon>.GetInstance().SetTimeout(
              () =>
              {
                playSE("ATTACK6", 1f, 1f); // ダメージを受ける音
              },
              0.2f
            );

            // Damage was computed before any animation, so the value applied here was fixed when
            // the attack was scheduled.
            toChara.addHp(-damage, false);

            // Hits on side 0 shake the camera: by 50 for 0.5 s on a critical, otherwise by 20 for
            // 0.2 s unless the random draw is 0. Hits on side 1 shake only on a critical.
            if(toChara.side==0)
            {
              // カメラシェイク
              if(criticalValue > 0){ // クリティカルなら大きめシェイク
                cameraManager.DamageShake(50, 0.5f);
              }
              else
              {
                if(AppCommon.I().getRandomNumber(0, 3) != 0)
                  cameraManager.DamageShake(20, 0.2f);
              }
            }
            else
            {
              // カメラシェイク
              if(criticalValue > 0){ // クリティカルならシェイク
                cameraManager.CriticalHitShake();
              }
            }

            // HP 0の場合
            if(toChara.h <= 0)
            {
              this.drawFloorColor();

              // 前衛のキャラクターがやられた場合の処理
              // 前衛キャラが倒れた場合、前衛キャラのポジションチェックを行う
              if( this.isDefeatedFrontLine(toChara.side, toChara.posX) )
              {
                // Emptying the target's column adds 0.9 s before the next step and gives the other
                // side the next move priority.
                t += 0.9f;

                this.moveSide = toChara.side == 0?1:0;
              }
            }
			// atkCharaの場合は攻撃
            if(atkChara.side == 0)
            {
			  // Side-0 attackers gain 5 charge per hit in PvP or opening battles and 3 otherwise;
			  // only side 0 has status objects to refresh.
			  int skillCharge = 0;
			  if( battleData.isPvp() || battleData.isOpening()) skillCharge = 5;
			  else skillCharge = 3;
              atkChara.addSkillCharge(skillCharge);

              CharaStatusOne statusOne = findCharaStatusGameObject(atkChara.id).GetComponent<CharaStatusOne>();
              if ( atkChara.skch >= atkChara.minNeedSkillCharge && atkChara.minNeedSkillCharge > 0 && !battleData.isReplay())
              {
                statusOne.StartEffect();
              }
            }

            // defの場合は防御
            if(toChara.side == 0)
            {
			  // Side-0 defenders gain the same amount when hit, so a character can gain charge
			  // from both roles in one round.
			  int skillCharge = 0;
			  if( battleData.isPvp() || battleData.isOpening()) skillCharge = 5;
			  else skillCharge = 3;
              toChara.addSkillCharge(skillCharge);
              CharaStatusOne statusOne = findCharaStatusGameObject(toChara.id).GetComponent<CharaStatusOne>();
              if ( toChara.skch >= toChara.minNeedSkillCharge && toChara.minNeedSkillCharge > 0 && !battleData.isReplay())
              {
                statusOne.StartEffect();
              }
            }

            // ステータスのアップデート
            this.ActionUpdateStatus();

            // The long-range flags clear 0.3 s after the hit; a range of 1 set neither flag, so
            // nothing changes for it.
            Singleton<AppCommon>.GetInstance().SetTimeout(
              () =>
              {
                if(range <= 1.5)
                {
                }
                else if(range <= 2.5)
                {
                  longAttackFlg = false;
                }
                else
                {
                  superLongAttackFlg = false;
                }
              },
              0.3f
            );

            // The timeline is reset because its earlier stages are already in the past; the next
            // step is scheduled t seconds after the hit, which is 0 or 0.9.
            this.resetTimeLine();
            this.afterBattleAlgo(t); // ターン終了
          },
          attackWait
        );
      },
      getTimeLine()
    );

    return true;
  }

  /// <summary>
  /// 前衛のキャラが倒れたかどうかを判定するメソッド
  /// </summary>
  /// <returns><c>true</c>, if defeated front line was ised, <c>false</c> otherwise.</returns>
  /// <param name="targetSide">Target side.陣地</param>
  /// <param name="targetPosX">Target position x.</param>
  private bool isDefeatedFrontLine(int targetSide, int targetPosX)
  {
    // Returns true when no character on targetSide with h above 0 remains in column targetPosX,
    // counting every row.
    var outResult = true;

    foreach(var c in charaList)
    {
      if(c.h > 0 && c.side == targetSide && c.posX == targetPosX)
      {
        outResult = false;
        break;
      }
    }

    return outResult;
  }

  private int getFrontLine( int side )
  {
    return getFrontLine( charaList, side );
  }

  /// <summary>
  /// Side 0's line is its highest living column and side 1's is its lowest. With no living
  /// characters, the start values 0 and 10 are returned. Example: side 0 at columns 1 and 2 gives
  /// 2; side 1 at columns 7 and 8 gives 7.
  /// </summary>
  public static int getFrontLine( List<Chara> charaList, int side )
  {
    var frontLine = side == 0 ? 0 : 10;
    foreach(var c in charaList)
    {
      if(c.h > 0 && c.side == side)
      {
        if(side == 0 && c.posX > frontLine){
          frontLine = c.posX;
        }
        else if(side == 1 && c.posX < frontLine){
          frontLine = c.posX;
        }
      }
    }

    return frontLine;
  }

  // 前線同士が離れている場合は、前線を一マス前進させる
  private int getMovableLine(int side)
  {
    // Each front advances one column only while more than one column separates them. Example:
    // fronts 2 and 7 give 3 and 6; fronts 3 and 5 give 4 and 4; fronts 4 and 5 leave both in
    // place.
    var movableLine = 0;
    var frontLineSide0 = this.getFrontLine(0);
    var frontLineSide1 = this.getFrontLine(1);

    if(side == 0)
    {
      // 初期値として現在の位置
      movableLine = frontLineSide0;

      if( (frontLineSide1 - frontLineSide0) > 1 )
      {
        movableLine = frontLineSide0 + 1;
      }
    }
    else
    {
      movableLine = frontLineSide1;
      if( (frontLineSide1 - frontLineSide0) > 1 )
      {
        movableLine = frontLineSide1 - 1;
      }
    }

    return movableLine;
  }

  /// <summary>
  /// キャラを前進させる
  /// </summary>
  private bool checkBattleActionMoveForward()
  {
    // Compares each side's current front with where it may move. If there is nothing to move, the
    // lines are in contact. If both sides target the same column, only one side advances.
    // Otherwise both sides advance one column.
    var frontLine = new int[2];
    var movableLine = new int[2];
    for(int i = 0; i < 2; i ++)
    {
      frontLine[i] = this.getFrontLine(i);
      movableLine[i] = this.getMovableLine(i);
    }

    // 行動する陣営と、移動する陣営と、移動後の移動値
    if(frontLine[0] == movableLine[0] && frontLine[1] == movableLine[1] && this.isFrontLineHalf)
    {
      // 一行移動状態であるなら、通常移動にする
      this.isFrontLineHalf = false;

      BattleActionMoveChara(0, false);
      BattleActionMoveChara(1, false);

      return true;
    }
    else if(frontLine[0] == movableLine[0] && frontLine[1] == movableLine[1])
    {
      cameraBasePos = frontLine[0];
      return true;
    }
    else if(movableLine[0] == movableLine[1])
    {
      // When both sides want the same column, moveSide decides who takes it: it defaults to side
      // 0, or is the side that last emptied an enemy column. It is cleared after use.
      if(moveSide == -1)
      {
        moveSide = 0;
      }

      if(moveSide != -1)
      {
        BattleActionForwardChara(moveSide, false);

        moveSide = -1;
      }
      else
      {
        this.isFrontLineHalf = true;
        BattleActionForwardChara(0, true);
        BattleActionForwardChara(1, true);
      }

      cameraBasePos = frontLine[0];

      return true;
    }
    else
    {
      // Both sides step one column toward each other.
      BattleActionForwardChara(0, false);
      BattleActionForwardChara(1, false);

      return false;
    }
  }

  /// <summary>
  /// キャラ本体を目標の位置まで移動させる
  /// </summary>
  /// <param name="targetSide">0:自分 1:敵</param>
  /// <param name="isHalf">true:半マス進む false:1マス進む</param>
  /// <returns></returns>
  private float BattleActionForwardChara(int targetSide, bool isHalf = false)
  {
    // Each character object of the matching side is visited once; moveForwardChara shifts its posX
    // by one, whether it is living or not, and tweens it.
    for (int side = 0; side < 2; side++)
    {
      foreach (var ch in charaGameObjectList)
      {
        if (side == targetSide)
        {
          this.moveForwardChara(ch, side, isHalf);
        }
      }
    }

    //0.5sec * 速度倍率
    return 0.5f * AppCommon.I().getSpeedRate();
  }

  /// <summary>
  /// キャラ本体を戦闘時の行に戻す
  /// </summary>
  /// <param name="targetSide"></param>
  /// <param name="isHalf"></param>
  /// <returns></returns>
  private float BattleActionMoveChara(int targetSide, bool isHalf = false)
  {
    for (int side = 0; side < 2; side++)
    {
      foreach (var ch in charaGameObjectList)
      {
        if (side == targetSide)
        {
          this.moveChara(ch, targetSide, isHalf);
        }
      }
    }

    //0.5sec * 速度倍率
    return 0.5f * AppCommon.I().getSpeedRate();
  }

  /// <summary>
  /// Refreshes the side-0 status panels. Living characters get arrows for stats that differ from
  /// their base values, skill availability marks and bars; dead ones get a greyed, emptied panel.
  /// </summary>
  private void ActionUpdateStatus()
  {
    var activateStatus = new Color(1f,1f,1f,1f);
    var inactivateStatus = new Color(1f,1f,1f,0.5f);

    foreach(GameObject statusObj in charaStatusMap.Values)
    {
      var statusOne = statusObj.GetComponent<CharaStatusOne>();
      string charaId = statusOne.GetCharaId();
      var chara = findChara(charaId);

      if( chara == null ){
          continue;
      }

      if(chara.side != 0)
      {
        continue;
      }

      // キャラのステータスを見て、変化があった場合は
      if(chara.isAlive())
      {
        //矢印
        var charaStatusA = chara.a;
        var charaStatusNowA = chara.calcCurrentAttack();
        var charaStatusD = chara.d;
        var charaStatusNowD = chara.calcCurrentDamageCorrection();
        var charaStatusS = chara.s;
        var charaStatusNowS = (int)chara.calcCurrentSpeed();

        // An arrow is hidden on both slots as soon as its stat matches the base value again.
        if(charaStatusA == charaStatusNowA)
        {
          
          statusOne.condition0.hide("a");
          statusOne.condition1.hide("a");
        }

        if(charaStatusD == charaStatusNowD)
        {
          statusOne.condition0.hide("d");
          statusOne.condition1.hide("d");
        }

        if(charaStatusS == charaStatusNowS)
        {
          statusOne.condition0.hide("s");
          statusOne.condition1.hide("s");
        }

        // condition0 shows the first changed stat in the order a, d, s. The up flag is current
        // above base for a, base above current for d, and current above base for s.
        if( charaStatusA != charaStatusNowA )
        {
          statusOne.condition0.disp("a", charaStatusA < charaStatusNowA);
        }
        else if( charaStatusD != charaStatusNowD )
        {
          statusOne.condition0.disp("d", charaStatusD > charaStatusNowD);
        }
        else if( charaStatusS != charaStatusNowS )
        {
          statusOne.condition0.disp("s", charaStatusS < charaStatusNowS);
        }

        // condition1 shows the second change: d when both a and d differ, and s when exactly one
        // of a and d differs together with s. A third change has no slot.
        if( charaStatusA != charaStatusNowA && charaStatusD != charaStatusNowD )
        {
          statusOne.condition1.disp("d", charaStatusD > charaStatusNowD);
        }
        else if(
          charaStatusA != charaStatusNowA &&
          charaStatusD == charaStatusNowD &&
          charaStatusS != charaStatusNowS )
        {
          statusOne.condition1.disp("s", charaStatusS < charaStatusNowS);
        }
        else if(
          charaStatusA == charaStatusNowA &&
          charaStatusD != charaStatusNowD &&
          charaStatusS != charaStatusNowS )
        {
          statusOne.condition1.disp("s", charaStatusS < charaStatusNowS);
        }

        ////////////
        // スキル部分

        if(!battleData.isReplay())
        {
          // Outside replays, each skill mark lights when the slot exists and skch covers its
          // skillPoint; otherwise the skill name dims to half alpha.
          if( chara.sk1 != 0 && chara.skch >= chara.skillDetail1.skillPoint )
          {
            statusOne.SkillEnableMark1.SetActive(true);
            statusOne.SkillNameText1.renderer.material.color = activateStatus;
          }
          else
          {
            statusOne.SkillEnableMark1.SetActive(false);
            statusOne.SkillNameText1.renderer.material.color = inactivateStatus;
          }

          if( chara.sk2 != 0 && chara.skch >= chara.skillDetail2.skillPoint )
          {
            statusOne.SkillEnableMark2.SetActive(true);
            statusOne.SkillNameText2.renderer.material.color = activateStatus;
          }
          else
          {
            statusOne.SkillEnableMark2.SetActive(false);
            statusOne.SkillNameText2.renderer.material.color = inactivateStatus;
          }

          if( chara.sk3 != 0 && chara.skch >= chara.skillDetail3.skillPoint )
          {
            statusOne.SkillEnableMark3.SetActive(true);
            statusOne.SkillNameText3.renderer.material.color = activateStatus;
          }
          else
          {
            statusOne.SkillEnableMark3.SetActive(false);
            statusOne.SkillNameText3.renderer.material.color = inactivateStatus;
          }
        }

        statusOne.UpdateBars(chara);
      }
      else
      {
        // ダメージで矢印が残ってしまっていたに暫定対応
        statusOne.condition0.hide("a");
        statusOne.condition1.hide("a");
        statusOne.condition0.hide("d");
        statusOne.condition1.hide("d");
        statusOne.condition0.hide("s");
        statusOne.condition1.hide("s");

        // Dead characters' portraits turn grey and half transparent, and both bars are set to
        // width 0.
        statusOne.imgObject.GetComponent<MeshRenderer>().material.color = new Color(0.5f,0.5f,0.5f,0.5f);
        statusOne.effectObj.SetActive(false);
        statusOne.SkillNameText1.renderer.material.color = inactivateStatus;
        statusOne.SkillNameText2.renderer.material.color = inactivateStatus;
        statusOne.SkillNameText3.renderer.material.color = inactivateStatus;

        // HPゲージを0にする
        statusOne.hpSprite.width = 0;
        statusOne.skillSprite.width = 0;
      }
    }
  }

  /// <summary>
  /// 床の色を探して、色を変更するメソッド
  /// </summary>
  private void drawFloorColor()
  {
    // Repaints the 10 by 3 floor: tiles under living characters get their side's colour, and all
    // other tiles are made transparent.
    var activateList = new List<string>();

    foreach (var ch in charaGameObjectList)
    {
      var charaClass = ch.GetComponent<Chara>();

      // キャラは近いうちに死亡する
      // 色を塗りたくない
      if( charaClass.h <= 0 )
      {
          continue;
      }

      // Side 0 uses the sprite prefix "a" and side 1 uses "r"; setGridColor appends the row and
      // column to pick the sprite.
      var color = "r";
      if(charaClass.side == 0)
      {
        color = "a";
      }

      var keyX = string.Empty;
      // Big characters cover two columns from posX and three rows counting down from posY, six
      // tiles in all.
      if( charaClass.isBig() )
      {
        for(var y = 0; y < 3; y ++)
        {
          for(var x = 0; x < 2; x ++)
          {
            setGridColor(charaClass.posX + x, charaClass.posY - y, color);

            keyX = (charaClass.posX + x ).ToString() + (charaClass.posY - y ).ToString();
            activateList.Add(keyX);
          }
        }
      }
      else
      {
        setGridColor(charaClass.posX, charaClass.posY, color);

        // Keys join the column and row digits; for example, column 3 row 1 gives "31".
        keyX = charaClass.posX.ToString() + charaClass.posY.ToString();
        activateList.Add(keyX);
      }
    }

    // 透明状態ついか
    for(var y = 0; y < 3; y ++)
    {
      // Every tile not claimed above is cleared, which also removes colour left by characters that
      // have moved or died.
      for(var x = 0; x < 10; x ++)
      {
        var keyTest = x.ToString() + y.ToString();
        if( !activateList.Contains(keyTest) )
        {
          setGridColor(x, y, null);
        }
      }
    }
  }

  /// <summary>
  /// RPG形式の戦闘ループ
  /// </summary>
  private void actionLoop()
  {
  }

  /// <summary>
  /// Actionの引数
  /// </summary>
  /// <param name="e"></param>
  private void ActionAction(JSONElement e)
  {
  }

  /// <summary>
  /// オープニング戦処理
  /// </summary>
  private void battleOpening(System.Action callback)
  {
	// Sound starts and the fade filter runs for one second. Then the intro plays, and only after
	// it are isDuringBattle set and the loop callback run.
	SystemCommon.PlayBattleSound(battleData.getBattleType());

	// 1秒間、フェードアウト
	m_FadeFilter.FadeOut(1.0f, () => {
		if( QUICK_START )
		{
			// A speed rate of 0 makes tweens that multiply their time by getSpeedRate, such as
			// moveCamera and moveChara, finish instantly; the rate is restored to 1 when the intro
			// ends.
			Singleton<AppCommon>.GetInstance().setSpeedRate(0f);
		}

		this.openingBattle(() => {
			if( QUICK_START )
			{
				Singleton<AppCommon>.GetInstance().setSpeedRate(1f);
			}

			// OnTouch accepts status taps only from here on.
			isDuringBattle = true;
			callback();
		});
    });
  }

  /// <summary>
  /// チュートリアル開放
  /// </summary>
  /// <param name="callback"></param>
  private void openTutorial(string tutorialNo, System.Action callback)
  {
    // Loads the tutorial prefab under BattleWindow, selects the index "bt_" + tutorialNo, scales
    // the tutorial to the base width and centres it vertically; the callback is passed on to Open.
    var tutorialObj = (GameObject)Instantiate(Resources.Load("Prefabs/Tutorial"));
    tutorialObj.transform.parent = GameObject.Find("BattleWindow").transform;

    tutorialManager = tutorialObj.GetComponent<TutorialManager>();
    tutorialManager._tutorialIndex = "bt_" + tutorialNo;
    tutorialManager.Init(tutorialObj);

    this.setTutorialScaleFromWidth(tutorialObj, BASE_WINDOW_WIDTH);
    this.setTutorialPositionFromTop(tutorialObj, 320f, getExScreenHeight() * 1f / 2f);

    tutorialManager.Open(
      () =>
      {
        callback();
      }
    );
  }

  /// <summary>
  /// キャラ出現エフェクト
  /// </summary>
  private void openingCharaAppear(int side)
  {
    // Characters of the given side appear in list order, 0.1 s apart.
    int i = 0;
    foreach(var charaObj in this.charaGameObjectList)
    {
      var charaClass = charaObj.GetComponent<Chara>();

      if(charaClass.side != side)
      {
        continue;
      }

      // Passing the object and the index as parameters gives each scheduled callback its own pair;
      // capturing the loop's i directly would give every callback its final value.
      System.Action<GameObject, int> action = (_ch, _i) =>
      {
        Singleton<AppCommon>.GetInstance().SetTimeout(
          () =>
          {
            _ch.GetComponent<Chara>().setEffectAppear();
          },
          0.1f * _i
        );
      };
      action(charaObj, i);

      i++;
    }
  }

  /// <summary>
  /// キャラステータスの出現エフェクト
  /// </summary>
  private void openingCharaStatusAppear()
  {
    // Status panels appear 0.03 s apart, in the order the dictionary enumerates them.
    int i = 0;
    foreach(var statusObj in this.charaStatusMap.Values)
    {
      System.Action<GameObject, int> action = (_statusOne, _i) =>
      {
        Singleton<AppCommon>.GetInstance().SetTimeout(
          () =>
          {
            var statusOne = _statusOne.GetComponent<CharaStatusOne>();
            statusOne.Appear();
          },
          0.03f * _i
        );
      };
      action(statusObj, i);

      i++;
    }
  }

  /// <summary>
  /// キャラを上から降らせる演出
  /// </summary>
  private void openingFallCharas(int side)
  {
    List<GameObject> myCharaObjectList = new List<GameObject>();
    foreach(var charaObj in this.charaGameObjectList)
    {
      if(charaObj.GetComponent<Chara>().side != side)
      {
        continue;
      }
      myCharaObjectList.Add(charaObj);
    }
    // Characters with lower h land first, because the delay below grows with list position.
    myCharaObjectList.Sort(
      (x, y) => {
        return x.GetComponent<Chara>().h - y.GetComponent<Chara>().h;
      }
    );

    bool isSoundPlay = false;
    float orderWait = 0f;
    foreach(var ch in myCharaObjectList)
    {
      var pos = ch.transform.position;
      // Each character starts at height 1500, stretched three times vertically, and drops back to
      // its saved position.
      ch.transform.position = new Vector3(pos.x, 1500, pos.z);
      ch.transform.localScale = new Vector3(1f, 3, 1f);

      GameObject tch = ch;

      // orderWait grows by 0.05 before each use, so the first character waits 0.05 s, the second
      // 0.1 s, and so on; each fall takes 0.2 s.
      iTween.MoveTo(tch, iTween.Hash(
            "islocal", false,
            "delay", orderWait += 0.05f,
            "position", pos,
            "time", 0.2f,
            "easetype", iTween.EaseType.easeInSine,
            "oncomplete", (Action)(() =>
              {
                // isSoundPlay is shared by all the callbacks, so the shake and the impact sound
                // play only on the first landing.
                if(!isSoundPlay){
                  this.cameraManager.Shake(5, 10, 0.5f);
                  playSE("BOM5", 0.01f);
                  isSoundPlay = true;
                }

                // 拡大解除
                tch.transform.localScale = new Vector3(1f, 1, 1f);
              })
          )
      );
    }
  }

  /// <summary>
  /// オープニングの登場演出
  /// </summary>
  private void openingBattle(System.Action callback)
  {
    // The second camera column depends on the first big character's fn: 8 when it is 6, otherwise
    // 7, including when no big character exists.
    float secondCameraPosX = 0;
    int bossPosNum = this.getBossPosNum();
    if(bossPosNum == 3)
    {
      secondCameraPosX = 7f;
    }
    else if(bossPosNum == 6)
    {
      secondCameraPosX = 8f;
    }
    else
    {
      secondCameraPosX = 7f;
    }
    this.openingFallCharas(0);

    // Intro sequence: side 0 drops while the camera moves to column 1. After the filter fade and a
    // 0.7 s wait, the camera snaps to 4 and sweeps to the enemy column while side 1 drops. After
    // another 0.7 s, it returns to 4.
    moveCamera(1f, 0.7f, iTween.EaseType.easeOutExpo);
    m_Filter.FadeOut(0.2f, () => {
      this.DispPlayer("0",() => {

        moveCamera(4f, 0f, iTween.EaseType.easeOutQuart);
        moveCamera(secondCameraPosX, 0.7f, iTween.EaseType.easeOutExpo);
        this.openingFallCharas(1);
        this.DispPlayer("1", () => {

        moveCamera(4f, 0f, iTween.EaseType.easeOutQuart);

          string tutorialNo = this.battleData.getTutorial();
          // A non-empty tutorial number shows the tutorial first; either way the title runs and
          // the battle loop starts 1.2 s later.
          if( !String.IsNullOrEmpty(tutorialNo) )
          {
            this.openTutorial(tutorialNo, () => {
			  	// 出現演出
				var battleTitleLayer = GameObject.Find("BattleTitleLayer").GetComponent<BattleTitleLayer>();
				battleTitleLayer.RunTitle();

				// 出現演出後
              	Singleton<AppCommon>.GetInstance().SetTimeout(() => {
                	callback();
              	}
              	, 1.2f);
            });
          }
          else
          {
			  // 出現演出
			  var battleTitleLayer = GameObject.Find("BattleTitleLayer").GetComponent<BattleTitleLayer>();
			  battleTitleLayer.RunTitle();

              Singleton<AppCommon>.GetInstance().SetTimeout(() => {
                callback();
              }
              , 1.2f);
          }
        });
      });
    });
  }

  /// <summary>
  /// プレイヤー表示の待ち時間
  /// </summary>
  /// <param name="side"></param>
  private void DispPlayer(string side, System.Action callback)
  {
    // Only waits 0.7 s before calling back; the side argument does not change the timing.
    Singleton<AppCommon>.GetInstance().SetTimeout(
      () =>
      {
        callback();
      },
      0.7f
    );
  }

  /// <summary>
  /// battleの単体初期化
  /// </summary>
  private void initBattle()
  {
    // バトルデータの初期化
    this.initializeBattleData();
    // ランダマイズの初期化
    this.initializeRandom();
    // ウィンドウ初期化
    this.initWindows();
    // フィルターを初期化
    this.initializeFilters();
    // Gridの初期化
    this.initializeGridColors();
    // 後処理
    this.initializeFinishLayer();
    // カットインの初期化
    this.initializeCutIn();
    // Fieldの初期化
    this.initializeField();
    // プレイヤーの初期化
    this.initializeUsers();
    // キャラクターの初期化
    this.initializeCharas();
	// The order of these calls matters. Battle data is loaded before initializeRandom reads the
	// replay flag and seed, and the seed is set before initializeCharas draws random numbers in
	// determineTurnOrder.
	this.initializeSquares();

    // initializeCharas has consumed continueFlg by this point, so it is cleared for later
    // restarts.
    continueFlg = false;
  }

  /// <summary>
  /// 乱数の初期化
  /// </summary>
  private void initializeRandom()
  {
    // Replays reuse the seed recorded in the battle data. Otherwise a fresh seed is forced odd: 10
    // becomes 10 / 2 * 2 - 1 = 9, and 7 becomes 5.
    if (battleData.isReplay())
    {
      AppCommon.I().randomSeed = battleData.getRandomSeed();
    }
    else
    {
      // 奇数のシードにする
      AppCommon.I().randomSeed = UnityEngine.Random.Range(1, System.Int32.MaxValue) / 2 * 2 - 1;
    }
  }

  /// <summary>
  /// バトルデータの初期化
  /// </summary>
  private void initializeBattleData()
  {
      // Quest runs read the JSON and battleNum from questData; debug runs use debugJsonElement
      // with battleNum 0.
      JSONElement jsonElement = new JSONElement();
      int battleNum = 0;

      if(sceneManager != null && questData != null){
      	// storeからデータをセット
        jsonElement = questData.jsonElement;
      	battleNum = Convert.ToInt32(questData.playData["battleNum"]);
      }else{
      	// デバッグ用が入ってる
        jsonElement = debugJsonElement;
      }

      // バトルデータの初期化
      this.battleData.initialize(jsonElement, battleNum);
  }

  /// <summary>
  /// ウィンドウ
  /// </summary>
  private void initWindows()
  {
	// 表示クリア
	this.battleInfoLayer.clear();

	// カメラの初期化
    cameraManager.init();

    // ゲージの表示を広げる
    adjustExScaleFromSprite(this.MainGauge);

    // 下部UIを表示を広げる
    adjustExScaleFromSprite(this.BattleInfo);

    // カットインを目いっぱいに広げる
    adjustExScaleFromSprite(this.CutIn);

    // フェードを目いっぱいに広げる
    adjustExScaleFromSprite(m_FadeFilter.gameObject);

	// スキル選択を、BattleInfoLayerに重ねる
	battleInfoLayer.initSkillSelect(320f, getExScreenHeight() / 1.5f);

	// そのほかを広げる
    adjustExScaleFromSprite(GameObject.Find("BattleTitleLayer"));
    // The title and finish layers are scaled to the screen width and placed a third of the scaled
    // screen height from the top, centred at base x 320.
    setExPositionFromTop(GameObject.Find("BattleTitleLayer"), 320f, getExScreenHeight() * 1f / 3f);

    adjustExScaleFromSprite(GameObject.Find("BattleFinishLayer"));
    setExPositionFromTop(GameObject.Find("BattleFinishLayer"), 320f, getExScreenHeight() * 1f / 3f);

    setExPositionFromTop(this.MainGauge, 320f, 48);
    setExPositionFromTop(this.CutIn, 320f, getExScreenHeight() / 2f);

    // 背景とフィルターを下部UIの上いっぱいに広げる
    setExScaleFromHeight(GameObject.Find("BackgroundLayer"), getExScreenHeight() - getExHeight(this.BattleInfo));
    // The background and the filter fill the height above the bottom UI, measured in base-width
    // units, and are anchored to the top-left.
    setExLeftTop(GameObject.Find("BackgroundLayer"));
    setExScaleFromHeight(GameObject.Find("FilterLayer"), getExScreenHeight() - getExHeight(this.BattleInfo));
    setExLeftTop(GameObject.Find("FilterLayer"));
    setFilterAnime(FILTER_COLOR.RED, 1f);

    // ポーズレイヤー
    float pauseScale = 1f / BASE_WINDOW_WIDTH * Screen.width * 0.85f;
    // Example: a 1080-wide screen gives 1 / 640 * 1080 * 0.85 ≈ 1.434 for the pause layer.
    pauseLayer.transform.localScale = new Vector3(pauseScale, pauseScale, 1f);
    setExPositionFromTop(this.Pause, 320f, getExScreenHeight() * 1f / 2f);
    pauseLayer.initPauseLayer(cameraManager.battleCameraObject);

    // Column 4 is where moveCamera's offset term (4 - posX) is zero, so the camera starts at
    // leftX.
    moveCamera(4f, 0f, iTween.EaseType.easeOutQuart);
  }

  /// <summary>
  /// 床の色を全て透明にする
  /// </summary>
  public void initializeGridColors()
  {
    // All 30 tiles, columns 0 to 9 by rows 0 to 2, start transparent.
    for(int y = 0; y < 3; y ++)
    {
      for(int x = 0; x < 10; x ++)
      {
        setGridColor(x, y, null);
      }
    }
  }

  /// <summary>
  /// 終了レイヤーの初期化
  /// </summary>
  public void initializeFinishLayer()
  {
    // The Init results replace the inspector references. LoseEffect receives the camera manager,
    // and the finish background starts hidden.
    WinEffectObj = GameObject.Find("BattleFinishLayer/WinEffect").GetComponent<WinEffect>().Init();
    LoseEffectObj = GameObject.Find("BattleFinishLayer/LoseEffect").GetComponent<LoseEffect>().Init(cameraManager);
    defetedPopup = GameObject.Find("BattleFinishLayer/DefetedPopup").GetComponent<DefetedPopup>();
    battleFinishLayerBg = GameObject.Find("BattleFinishLayer/BattleFinishLayerBg");
    battleFinishLayerBg.SetActive(false);
    defetedPopup.Init();
  }

  /// <summary>
  /// カットインの初期化
  /// </summary>
  public void initializeCutIn()
  {
    CutIn cutIn = CutIn.GetComponent<CutIn>();
    cutIn.fadeoutEffect(0f);
  }

  /// <summary>
  /// フィルターの初期化
  /// </summary>
  public void initializeFilters()
  {
    m_FadeFilter.GetComponent<exSprite>().color = new Color(1f, 1f, 1f, 1f);
    m_Filter.GetComponent<exSprite>().color = new Color(1f, 1f, 1f, 1f);
  }

  /// <summary>
  /// Fieldの初期化
  /// </summary>
  private void initializeField()
  {
    string myName = battleData.getUserName(0);
    string enemyName = battleData.getUserName(1);
    string myComment = battleData.getLeaderComment(0);
    string enemyComment = battleData.getLeaderComment(1);
    string myLeaderId = battleData.getLeaderId(0);
    string enemyLeaderId = battleData.getLeaderId(1);
    string myLeaderEv = battleData.getLeaderEv(0);
    string enemyLeaderEv = battleData.getLeaderEv(1);

    setPlayerName(myName, enemyName);
    battleInfoLayer.setPlayerData(myName, enemyName, myComment, enemyComment, myLeaderId, enemyLeaderId, myLeaderEv, enemyLeaderEv);

    // 背景
    string bgUrl = BattleCommon.URL_BASE + battleData.getBattleBg();
    TextureManager.Instance.load( GameObject.Find("Background"), bgUrl );

    Time.timeScale = SystemSetting.TimeScale;
    m_Sprite_HighSpeedBtn.gameObject.SetActive(false);

    // 赤玉
    int redOrbLv = getRedOrbLv();
    // The orb label shows only for level 1 and above, along with a black-tagged shadow copy.
    if(redOrbLv > 0)
    {
      TextMesh orbText = RedOrb.transform.FindChild("OrbText").GetComponent<TextMesh>();
      TextMesh orbTextShadow = RedOrb.transform.FindChild("OrbTextShadow").GetComponent<TextMesh>();
      orbText.text = "Lv " + redOrbLv;
      orbTextShadow.text = "<color=black>" + orbText.text + "</color>";
      RedOrb.SetActive(true);
    }
    else
    {
      RedOrb.SetActive(false);
    }

    // ポーズボタン
    if(battleData.isPvp() || battleData.isReplay() || battleData.isOpening())
    {
      // Pause is unavailable in PvP, replay and opening battles.
      PauseBtn.SetActive(false);
    }
    else
    {
      PauseBtn.SetActive(true);
    }
  }

  /// <summary>
  /// プレイヤーの初期化
  /// </summary>
  private void initializeUsers()
  {
  }

  /// <summary>
  /// 赤玉のレベルを取得
  /// </summary>
  public int getRedOrbLv()
  {
    // The level is the battle's orb bonus plus the owned count under orbNum key "3", divided by 3
    // with integer division. Example: 5 and 4 give 9 / 3 = 3, and 2 and 0 give 0.
    int orbBonus = battleData.getStatusRedOrbBonus();
    int orbNum = 0;
    if( questData != null && questData.playData.ContainsKey("orbNum") )
    {
      var orbNums = questData.playData["orbNum"] as Dictionary<string, object>;
      if(orbNums.ContainsKey("3"))
      {
        orbNum = Convert.ToInt32(orbNums["3"]);
      }
    }

    return (orbBonus + orbNum) / 3;
  }

  /// <summary>
  /// キャラクターの初期化
  /// </summary>
  private void initializeCharas()
  {
    // Old character objects are destroyed and all lists cleared, so a restart builds the roster
    // from scratch.
    foreach(var charaObj in charaGameObjectList)
    {
      Destroy(charaObj);
    }
    charaGameObjectList.Clear();
    charaList.Clear();
    skillStopSet.Clear();

    // 保存されているプレイデータ
    JSONElement savedData = new JSONElement();
    if( questData != null )
    {
      // playData is serialised and parsed back so the saved values can be read through a
      // JSONElement of plain dictionaries.
      string playDataJson = Json.Serialize(questData.playData);
      Debug.Log(playDataJson);
      savedData.setJson(Json.Deserialize(playDataJson) as Dictionary<string, object>);
    }

    // The orb level selects the bonus from redOrbValues, which is keyed 0 to 6; the bonus is
    // applied only to side 0 below.
    int orbBonus = redOrbValues[getRedOrbLv()];

    for(int side = 0; side < 2; side ++)
    {
      JSONElement charaArray = battleData.getChara(side);
      List<string> keys = new List<string>();
      // Characters may arrive as a JSON object keyed by id or as an array; array indices are
      // turned into string keys so one loop handles both.
      if(charaArray.isObject())
      {
        keys = charaArray.getKeys();
      }
      else
      {
        for(int n = 0; n < charaArray.getCount(); n ++)
        {
          keys.Add(n.ToString());
        }
      }

      foreach(var key in keys)
      {
        JSONElement charaJson = charaArray.isObject() ? charaArray.get(key) : charaArray.get(int.Parse(key));

        GameObject charaObj = createChara(charaJson.getValueString("id"), side, 0, 0);
        charaGameObjectList.Add(charaObj);

        Chara chara = charaObj.GetComponent<Chara>();
        chara.init();
        chara.id = charaJson.getValueString("id");
        chara.cid = charaJson.getValueInt("cId");
        chara.n = charaJson.getValueString("n");
        chara.t = charaJson.getValueInt("t");
        chara.pr = charaJson.getValueInt("pr");
        chara.a = charaJson.getValueInt("a");
        chara.hm = charaJson.getValueInt("hm");

        // On a continue, side-1 characters with a saved value return halfway between that value
        // (capped at hm) and hm, or stay at 0 if it was 0. Example: hm 1000 and a saved 200 give
        // 600. Without a continue, side 0 keeps its saved value capped at hm, and all other cases
        // take h from the JSON.
        bool hasSavedHp = savedData.isObject() && savedData.hasKey("hp") && savedData.get("hp").hasKey(chara.id);
        if(continueFlg)
        {
          // コンティニュー時、敵は残りHPと最大HPの中間まで回復
          if(chara.side == 1 && hasSavedHp)
          {
            int savedHp = Mathf.Min(savedData.get("hp").getValueInt(chara.id), chara.hm);
            chara.h = savedHp > 0 ? (chara.hm + savedHp) / 2 : 0;
          }
          else
          {
            chara.h = charaJson.getValueInt("h");
          }
        }
        else if(chara.side == 0 && hasSavedHp)
        {
          // 味方は前の戦闘のHPを引き継ぐ
          chara.h = Mathf.Min(savedData.get("hp").getValueInt(chara.id), chara.hm);
        }
        else
        {
          chara.h = charaJson.getValueInt("h");
        }

        chara.s = charaJson.getValueInt("s");
        chara.lv = charaJson.getValueInt("lv");
        chara.ev = charaJson.getValueInt("ev");
        chara.fn = charaJson.getValueInt("fn");
        chara.sc = charaJson.getValueInt("sc");

        // スキル1
        chara.sk1 = charaJson.getValueInt("sk1");
        if(chara.sk1 != 0)
        {
          object skillData = charaJson.getValue("sk1d");
          if(skillData != null)
          {
            chara.skillDetail1 = new Chara.SkillDetail(chara.sk1, (Dictionary<string, object>)skillData);
            // maxSkillCharge ends as the largest skillPoint of the slots present and
            // minNeedSkillCharge as the smallest. Example: points 30 and 50 give 50 and 30.
            chara.maxSkillCharge = chara.skillDetail1.skillPoint;
            if(chara.maxSkillCharge == 0)
            {
              Debug.LogError("skill point is 0 !");
            }
            chara.minNeedSkillCharge = chara.skillDetail1.skillPoint;
          }
          else
          {
            // A slot whose details are missing is zeroed, so every later sk1 != 0 check skips it.
            chara.sk1 = 0;
            Debug.Log("sk1 is not 0. but sk1d is null!!!");
          }
        }

        // スキル2
        chara.sk2 = charaJson.getValueInt("sk2");
        if(chara.sk2 != 0)
        {
          object skillData = charaJson.getValue("sk2d");
          if(skillData != null)
          {
            Debug.Log(skillData);
            chara.skillDetail2 = new Chara.SkillDetail(chara.sk2, (Dictionary<string, object>)skillData);
            chara.maxSkillCharge = Math.Max(chara.maxSkillCharge, chara.skillDetail2.skillPoint);
            if(chara.maxSkillCharge == 0)
            {
              Debug.LogError("skill point is 0 !");
            }
            chara.minNeedSkillCharge = Math.Min(chara.minNeedSkillCharge, chara.skillDetail2.skillPoint);
          }
          else
          {
            chara.sk2 = 0;
            Debug.Log("sk2 is not 0. but sk2d is null!!!");
          }
        }

        // スキル3
        chara.sk3 = charaJson.getValueInt("sk3");
        if(chara.sk3 != 0)
        {
          object skillData = charaJson.getValue("sk3d");
          if(skillData != null)
          {
            chara.skillDetail3 = new Chara.SkillDetail(chara.sk3, (Dictionary<string, object>)skillData);
            chara.maxSkillCharge = Math.Max(chara.maxSkillCharge, chara.skillDetail3.skillPoint);
            if(chara.maxSkillCharge == 0)
            {
              Debug.LogError("skill point is 0 !");
            }
            chara.minNeedSkillCharge = Math.Min(chara.minNeedSkillCharge, chara.skillDetail3.skillPoint);
          }
          else
          {
            chara.sk3 = 0;
            Debug.Log("sk3 is not 0. but sk3d is null!!!");
          }
        }

        // スキルチャージ
        if(battleData.isPvp() || battleData.isOpening())
        {
          if(chara.side == 0)
          {
            // In PvP and opening battles, side 0 starts at half of maxSkillCharge with integer
            // division, so 51 gives 25; side 1 keeps whatever init set.
            chara.skch = chara.maxSkillCharge / 2;
          }
        }
        else if(chara.side == 0 && savedData.isObject() && savedData.hasKey("sp") && savedData.get("sp").hasKey(chara.id))
        {
          // Other battles restore side 0 from the previous battle's "sp" entry, capped at
          // maxSkillCharge; everyone else takes skch from the JSON.
          chara.skch = Mathf.Min(savedData.get("sp").getValueInt(chara.id), chara.maxSkillCharge);
        }
        else
        {
          chara.skch = charaJson.getValueInt("skch");
        }

        // 画像
        string imageType;
        // An sc other than 1 uses the big image set and enlarges the still plane by fixed factors.
        if(chara.sc == 1)
        {
          imageType = "battle";
        }
        else
        {
          imageType = "battleBig";
          ParametricPlane plane = chara.charaStill.GetComponent<ParametricPlane>();
          plane._height *= 4.32f;
          plane._width *= 3.31f;
        }
        string url = BattleCommon.URL_BASE + "img/chara/" + imageType + "/" + charaJson.getValue("ev") + "/" + charaJson.getValue("cId") + ".png";
        TextureManager.Instance.load( chara.charaStill, url );
        TextureManager.Instance.load( chara.effectImage, url );

        chara.initHpBar();

        if(side == 0)
        {
          Chara.UpdateBufByOrbBonus(chara.aBuf, orbBonus);
        }

        charaList.Add(chara);

        // フォーメーション番号から位置を決める
        int posX = 0;
        int posY = 0;
        // fn 1 to 9 maps to a 3 by 3 block: column 2 - (fn - 1) / 3 and row (fn - 1) % 3. Example:
        // fn 1 gives (2, 0), fn 5 gives (1, 1) and fn 9 gives (0, 2); any other value gives (0,
        // 0).
        if(chara.fn >= 1 && chara.fn <= 9)
        {
          posX = 2 - (chara.fn - 1) / 3;
          posY = (chara.fn - 1) % 3;
        }
        if(chara.side != 0)
        {
          // Side 1 is mirrored across the 10-column board, so fn 1 lands in column 7.
          posX = 9 - posX;
        }
        setCharaPosition(chara.gameObject, posX, posY);

        if(chara.h == 0)
        {
          // Characters starting at h 0 are hidden but stay in charaList.
          chara.gameObject.SetActive(false);
        }
      }
    }

    // The status panels need the finished charaList, and the first turn order is built only after
    // every character's values are set.
    refreshCharaStatusList();
    determineTurnOrder();
  }

  /// <summary>
  /// マスの初期化
  /// </summary>
  private void initializeSquares()
  {
    // Squares in columns 2 to 7 are visited in row-major order, one every 0.18 s after a 0.5 s
    // lead. Example: column 2 row 0 comes at 0.5 s, and column 7 row 2 at 0.18 * 17 + 0.5 = 3.56
    // s.
    int xStart = 2;
    int xEnd = 8;
    for(int y = 0; y < 3; y ++)
    {
      for(int x = xStart; x < xEnd; x ++)
      {
        // The lambda parameters give each timeout its own x and y.
        System.Action<int, int> action = (_x, _y) =>
        {
          AppCommon.I().SetTimeout(
            () =>
            {
              GameObject squareObj = GameObject.Find("square" + _y + "" + _x);
              squareObj.GetComponent<Square>();
            },
            0.18f * (_y * (xEnd - xStart) + _x - xStart) + 0.5f
          );
        };
        action(x, y);
      }
    }
  }

  /// <summary>
  /// jsonの指定に従ってキャラを移動させる
  /// </summary>
  private float ActionMoveChara(JSONElement e, bool isHalf = false)
  {
    // Sides whose entry in e.get(1) is above 0 advance; moveForwardChara filters by side, so every
    // object can be passed in.
    for(int side = 0; side < 2; side ++)
    {
      if(Convert.ToInt32(e.get(1).getValue(side)) > 0)
      {
        foreach(var ch in charaGameObjectList)
        {
          this.moveForwardChara(ch, side, isHalf);
        }
      }
    }

    //0.5sec * 速度倍率
    return 0.5f * AppCommon.I().getSpeedRate();
  }

  /// <summary>
  /// キャラを現在の位置まで移動させる
  /// </summary>
  private void moveChara(GameObject ch, int targetSide, bool isHalf)
  {
    // Repaints the whole floor, then tweens the object to the grid position for its current posX
    // and posY over 0.3 s scaled by the speed rate.
    Chara chara = ch.GetComponent<Chara>();
    chara.isHalf = isHalf;
    float moveTime = 0.3f;
    Vector3 pos = BattleCommon.getGridPosition(chara.posX, chara.posY, 0, chara.sc);

    this.drawFloorColor();

    iTween.MoveTo(ch, iTween.Hash(
          "islocal", true,
          "position", pos,
          "time", moveTime * AppCommon.I().getSpeedRate(),
          "easetype", iTween.EaseType.easeOutCubic,
          "looptype", iTween.LoopType.none
        )
    );
  }

  /// <summary>
  /// キャラを1マス前進させる
  /// </summary>
  private void moveForwardChara(GameObject ch, int targetSide, bool isHalf)
  {
    Chara chara = ch.GetComponent<Chara>();
    if(targetSide != chara.side)
    {
      return;
    }

    // Side 0 advances toward higher columns and side 1 toward lower ones.
    chara.posX = chara.side == 0 ? chara.posX + 1 : chara.posX - 1;
    this.moveChara(ch, targetSide, isHalf);
  }

  /// <summary>
  /// カメラを指定した列へ移動させる
  /// </summary>
  private bool moveCamera(float posX, float speed, iTween.EaseType easeType = iTween.EaseType.easeOutQuart, System.Action callback = null)
  {
    // Maps a column to a camera x. leftX is minus half the scaled background width, and
    // columnWidth splits the part wider than the screen into 9 steps. Example: a background 1000
    // wide at scale 1 on a 640-wide screen gives leftX -500 and columnWidth 40, so column 4
    // targets -500 and column 0 targets -340.
    cameraPosX = posX;

    GameObject bgLayer = GameObject.Find("BackgroundLayer");
    exSprite bgSprite = bgLayer.GetComponent<exSprite>();
    float leftX = -bgSprite.width * bgLayer.transform.localScale.x / 2f;
    float columnWidth = (bgSprite.width * bgLayer.transform.localScale.x - Screen.width) / 9f;
    float currentX = cameraManager.battleCameraObject.transform.localPosition.x;
    float targetX = leftX + columnWidth * (4f - posX);

    // Returns false without tweening or stopping a shake when the camera's x already approximately
    // equals targetX.
    if(Mathf.Approximately(currentX, targetX))
    {
      return false;
    }

    // Any running shake is stopped before the tween starts.
    cameraManager.StopShake();

    Vector3 pos = cameraManager.battleCameraObject.transform.localPosition;
    pos.x = -targetX;

    iTween.MoveTo(cameraManager.battleCameraObject, iTween.Hash(
          "islocal", true,
          "position", pos,
          "time", speed * AppCommon.I().getSpeedRate(),
          "easetype", easeType,
          "looptype", iTween.LoopType.none,
          "oncomplete", (Action)(() =>
            {
              if(callback != null)
              {
                callback();
              }
            })
        )
    );

    return true;
  }

  /// <summary>
  /// カメラが移動するかどうか
  /// </summary>
  private bool isCameraMovable(float posX)
  {
    // Uses the same column step but offsets leftX by the screen width and compares against the
    // background layer's x; it also records posX in cameraPosX.
    cameraPosX = posX;

    GameObject bgLayer = GameObject.Find("BackgroundLayer");
    exSprite bgSprite = bgLayer.GetComponent<exSprite>();
    float leftX = -(bgSprite.width * bgLayer.transform.localScale.x - Screen.width) / 2f;
    float columnWidth = (bgSprite.width * bgLayer.transform.localScale.x - Screen.width) / 9f;
    float currentX = bgLayer.transform.localPosition.x;
    float targetX = leftX + columnWidth * (4f - posX);

    return !Mathf.Approximately(currentX, targetX);
  }

  /// <summary>
  /// 床の色を設定 nullなら透明
  /// </summary>
  private void setGridColor(int x, int y, string n)
  {
    // Square objects are found by the name "square" + row + column, so that name must exist for
    // every tile the callers pass.
    GameObject squareObj = GameObject.Find("square" + y + "" + x);
    exSprite sprite = squareObj.GetComponent<exSprite>();

    if(n != null)
    {
      // Columns 0 to 4 use their own sprite, and columns 5 to 9 reuse the sprite of column 9 - x,
      // flipped by a negative x scale. Example: column 7 row 1 with prefix a uses "a12".
      if(x < 5)
      {
        sprite.SetSprite(sprite.atlas, sprite.atlas.GetIndexByName(n + "" + y + "" + x), false);
        sprite.scale = new Vector2(0.8f, 0.8f);
      }
      else
      {
        // 右半分は左右反転して使う
        sprite.SetSprite(sprite.atlas, sprite.atlas.GetIndexByName(n + "" + y + "" + (9 - x)), false);
        sprite.scale = new Vector2(-0.8f, 0.8f);
      }
      sprite.color = new Color(1f, 1f, 1f, 1f);
    }
    else
    {
      sprite.color = new Color(1f, 1f, 1f, 0f);
    }
  }

  /// <summary>
  /// キャラの生成
  /// </summary>
  private GameObject createChara(string id, int side, int posX, int posY)
  {
    // Characters are created under Grid at the origin and then positioned; initializeCharas
    // repositions them once fn is known.
    GameObject charaObj = (GameObject)Instantiate(charaPrefab, new Vector3(0f, 0f, 0f), Quaternion.identity);
    charaObj.transform.parent = GameObject.Find("Grid").transform;
    charaObj.transform.rotation = Quaternion.Euler(0f, 0f, 0f);

    Chara chara = charaObj.GetComponent<Chara>();
    chara.initCharaData(id, side);

    setCharaPosition(charaObj, posX, posY);
    charaObj.transform.localScale = BattleCommon.getGridScale(posY, -1);

    return charaObj;
  }

  /// <summary>
  /// キャラステータスの生成
  /// </summary>
  private GameObject createCharaStatus(string id, int cid, int ev, Chara chara)
  {
    // Status panels are placed under CharaStatusBoard, turned 180° around y and registered in
    // charaStatusMap under the character id; the name "CharaStatus" is what OnTouch matches.
    GameObject statusObj = (GameObject)Instantiate(this.CharaStatus, new Vector3(0f, 0f, -1f), Quaternion.identity);
    if(statusObj == null)
    {
      Debug.Log("charaStatus NULL");
    }

    CharaStatusOne statusOne = statusObj.GetComponent<CharaStatusOne>();
    if(statusOne == null)
    {
      Debug.Log("charaStatusClass NULL");
    }

    statusOne.SetCharaId(id);
    statusObj.name = "CharaStatus";
    statusObj.transform.parent = GameObject.Find("CharaStatusBoard").transform;
    statusObj.transform.rotation = Quaternion.Euler(0f, 180f, 0f);
    statusObj.transform.localScale = new Vector3(1f, 1f, 1f);

    // Only a positive cid loads the portrait, level, skill short names and bars; otherwise the
    // level is 0 and the rest stays as in the prefab.
    if(cid > 0)
    {
      string url = BattleCommon.URL_BASE + "img/chara/small/" + ev + "/" + cid + ".jpg";
      TextureManager.Instance.load( statusOne.imgObject, url );

      statusOne.lv = chara.lv;
      statusOne.skillName1 = chara.sk1 != 0 ? chara.skillDetail1.shortName : string.Empty;
      statusOne.skillName2 = chara.sk2 != 0 ? chara.skillDetail2.shortName : string.Empty;
      statusOne.skillName3 = chara.sk3 != 0 ? chara.skillDetail3.shortName : string.Empty;
      statusOne.InitBars(chara);
    }
    else
    {
      statusOne.lv = 0;
    }

    charaStatusMap[id] = statusObj;

    return statusObj;
  }

  /// <summary>
  /// 味方のキャラステータス一覧を作り直す
  /// </summary>
  private void refreshCharaStatusList()
  {
    // Rebuilds the side-0 panels in a 3 by 2 layout and refreshes them. Outside replays, it also
    // starts the highlight for each living character whose skch covers its cheapest skill.
    foreach(var statusObj in charaStatusMap.Values)
    {
      Destroy(statusObj);
    }
    charaStatusMap.Clear();

    float space = 5f;
    float marginLeft = 10f;
    float statusWidth = 203.33333f;
    int index = 0;

    foreach(var chara in charaList)
    {
      if(chara.side != 0)
      {
        continue;
      }

      GameObject statusObj = createCharaStatus(chara.id, chara.cid, chara.ev, chara);

      // 3列2段で並べる
      Vector3 pos = new Vector3();
      // Column centres sit 208.33 apart after a margin of 10. Example: index 4 gives x = 10 +
      // 208.33 * 1 + 101.67 = 320 and y 97; indices 0 to 2 use y 249.
      pos.x = marginLeft + (statusWidth + space) * (index % 3) + statusWidth / 2f;
      pos.y = index < 3 ? 249f : 97f;
      pos.z = -1f;
      statusObj.transform.localPosition = pos;

      index ++;
    }

    this.ActionUpdateStatus();

    if(!battleData.isReplay())
    {
      foreach(var chara in charaList)
      {
        if(chara.side == 0 && chara.isAlive() && chara.skch >= chara.minNeedSkillCharge && chara.minNeedSkillCharge > 0)
        {
          CharaStatusOne statusOne = findCharaStatusGameObject(chara.id).GetComponent<CharaStatusOne>();
          if(statusOne != null)
          {
            statusOne.StartEffect();
          }
        }
      }
    }
  }

  /// <summary>
  /// This and the lookups below are linear searches that return null when nothing matches.
  /// </summary>
  private GameObject findCharaGameObject(string charaId)
  {
    foreach(var charaObj in charaGameObjectList)
    {
      if(charaObj.GetComponent<Chara>().id == charaId)
      {
        return charaObj;
      }
    }

    return null;
  }

  /// <summary>
  /// Only side-0 characters have status objects, so this returns null for side 1.
  /// </summary>
  private GameObject findCharaStatusGameObject(string charaId)
  {
    foreach(var statusObj in charaStatusMap.Values)
    {
      if(statusObj.GetComponent<CharaStatusOne>().GetCharaId() == charaId)
      {
        return statusObj;
      }
    }

    return null;
  }

  private Chara findChara(string charaId)
  {
    foreach(var chara in charaList)
    {
      if(chara.id == charaId)
      {
        return chara;
      }
    }

    return null;
  }

  private Chara findCharaFromPosition(int posX, int posY)
  {
    foreach(var chara in charaList)
    {
      if(chara.posX == posX && chara.posY == posY)
      {
        return chara;
      }
    }

    return null;
  }

  /// <summary>
  /// ボスのフォーメーション番号を取得
  /// </summary>
  private int getBossPosNum()
  {
    // Returns the fn of the first big character in charaList, or -1 when there is none.
    foreach(var chara in charaList)
    {
      if(chara.isBig())
      {
        return chara.fn;
      }
    }

    return -1;
  }

  private GameObject createAnimationSprite(string id, int posX, int posY)
  {
    GameObject spriteObj = (GameObject)Instantiate(this.AnimationSprite, new Vector3(0f, 0f, -1f), Quaternion.identity);
    spriteObj.transform.parent = GameObject.Find("Grid").transform;
    spriteObj.transform.localPosition = BattleCommon.getGridPosition(posX, posY, 0, 1);
    spriteObj.transform.rotation = Quaternion.Euler(0f, 0f, 0f);

    return spriteObj;
  }

  private void setCharaPosition(GameObject ch, int posX, int posY)
  {
    Chara chara = ch.GetComponent<Chara>();
    chara.posX = posX;
    chara.posY = posY;
    ch.transform.localPosition = BattleCommon.getGridPosition(posX, posY, 0, chara.sc);
  }

  /// <summary>
  /// ダメージ計算
  /// </summary>
  private int calcDamage(Chara atkFrom, Chara atkTo, bool isCritical)
  {
    // Damage is floor(attack × random percent / 100 × rate), then adjusted by the target's
    // correction.
    AppCommon appCommon = Singleton<AppCommon>.GetInstance();

    float rate = 1f;
    // The rate multiplies 1.5 for a critical, the speed weight for the attacker's clamped speed
    // class, and 1.2 or 0.8 for affinity.
    if(isCritical)
    {
      rate *= 1.5f;
    }

    rate *= BattleCommon.spdDamageWeight[getStatusSpeed((Chara.Speed)atkFrom.s)];

    // 属性の相性
    if(isStrong(atkFrom, atkTo))
    {
      rate *= calcRate(20);
    }
    else if(isWeak(atkFrom, atkTo))
    {
      rate *= calcRate(-20);
    }

    int attack = atkFrom.calcCurrentAttack();
    // attack * percent / 100 uses integer division before the rate applies. Example: attack 100
    // and a draw of 30 give 30; a critical with strong affinity and speed weight 1 then gives
    // floor(30 × 1.8) = 54.
    int damage = Mathf.FloorToInt(attack * appCommon.getRandomNumber(damageRateMin, damageRateMax) / 100 * rate);

    int correction = atkTo.calcCurrentDamageCorrection();
    if(correction != 0)
    {
      // The correction is capped at 100 and added as a percentage of the damage, truncated toward
      // zero. Example: 54 with 20 adds 10 for 64; with -30 it subtracts 16 for 38.
      int correctionRate = Mathf.Min(correction, 100);
      damage += Mathf.FloorToInt(damage * correctionRate / 100);
    }

    if(damage <= 0)
    {
      // A non-positive result is replaced by a small random percentage, drawn with bounds 1 and
      // 11, of the absolute attack times the rate, and an error is logged.
      damage = Mathf.FloorToInt(Mathf.Abs(attack) * appCommon.getRandomNumber(1, 11) / 100 * rate);
      Debug.LogError("calcDamage has unexpected error!!");
    }

    return damage;
  }

  private Chara.Speed getStatusSpeed(Chara.Speed statusSpeed)
  {
    // Clamps the speed class into 2..6 before it indexes spdDamageWeight. Example: 1 becomes 2,
    // and 8 becomes 6.
    return (Chara.Speed)Mathf.Min(Mathf.Max((int)statusSpeed, 2), 6);
  }

  /// <summary>
  /// 属性が有利かどうか
  /// </summary>
  private bool isStrong(Chara fromChara, Chara toChara)
  {
    // Affinity is a cycle in which 1 beats 2, 2 beats 3 and 3 beats 1; isWeak is the reverse, and
    // equal or other values are neutral.
    return (fromChara.pr == 1 && toChara.pr == 2) ||
           (fromChara.pr == 2 && toChara.pr == 3) ||
           (fromChara.pr == 3 && toChara.pr == 1);
  }

  /// <summary>
  /// 属性が不利かどうか
  /// </summary>
  private bool isWeak(Chara fromChara, Chara toChara)
  {
    return (fromChara.pr == 1 && toChara.pr == 3) ||
           (fromChara.pr == 3 && toChara.pr == 2) ||
           (fromChara.pr == 2 && toChara.pr == 1);
  }

  private float calcRate(int percent)
  {
    // Turns a percentage into a multiplier: 20 gives 1.2, and -20 gives 0.8.
    return 1f + percent / 100f;
  }

  /// <summary>
  /// 効果ターンを減らす
  /// </summary>
  private void decrementEffectTurn()
  {
    // Effects tick only for living characters, and the panels are refreshed afterwards so expired
    // arrows disappear.
    foreach(var chara in charaList)
    {
      if(chara.isAlive())
      {
        chara.decrementEffectTurn();
      }
    }

    this.ActionUpdateStatus();
  }

  /// <summary>
  /// ターン毎のスキルチャージ
  /// </summary>
  private void addSkillCharge()
  {
    // Replays add no round charge.
    if(battleData.isReplay())
    {
      return;
    }

    foreach(var chara in charaList)
    {
      if(chara.side != 0)
      {
        continue;
      }

      CharaStatusOne statusOne = findCharaStatusGameObject(chara.id).GetComponent<CharaStatusOne>();
      if(chara.isAlive())
      {
        int skillCharge = 0;
        // Living side-0 characters gain 10 per round in PvP or opening battles and 6 otherwise;
        // dead ones have their highlight stopped.
        if(battleData.isPvp() || battleData.isOpening()) skillCharge = 10;
        else skillCharge = 6;
        chara.addSkillCharge(skillCharge);

        if(chara.skch >= chara.minNeedSkillCharge && chara.minNeedSkillCharge > 0)
        {
          statusOne.StartEffect();

          // In the opening battle, the tap hint shows once a character can afford a skill, unless
          // tapSkillFlg is already set.
          if(questData != null && questData.IsPlayOpeningBattle() && !battleInfoLayer.tapSkillFlg)
          {
            battleInfoLayer.dispTapSkillMessage();
          }
        }
      }
      else
      {
        statusOne.EndEffect();
      }
    }
  }

  private void playSE(string key, float volume = -1f, float fadeTime = 0f, bool loop = false)
  {
    // Any playing instance of the same key is stopped first, so repeated calls restart the sound.
    SystemCommon.Sound.StopSE(key, 0f);
    SystemCommon.Sound.PlaySE(key, volume, fadeTime, loop);
  }

  /// <summary>
  /// 基準幅に合わせて拡大する
  /// </summary>
  private void adjustExScaleFromSprite(GameObject obj)
  {
    // Scales to the screen width relative to 640. Example: a 1080-wide screen gives 1.6875.
    float scale = 1f / BASE_WINDOW_WIDTH * Screen.width;
    obj.transform.localScale = new Vector3(scale, scale, 1f);
  }

  private void setTutorialScaleFromWidth(GameObject tutorial, float width)
  {
    exSprite sprite = tutorialManager.img.GetComponent<exSprite>();
    // The scale makes the tutorial image span width base units: width divided by the image's
    // current scaled width, times the screen-to-base ratio.
    float scale = width / (sprite.width * tutorial.transform.localScale.x) * Screen.width / BASE_WINDOW_WIDTH;
    tutorial.transform.localScale = new Vector3(scale, scale, 1f);
  }

  private void setTutorialPositionFromTop(GameObject tutorial, float x, float y)
  {
    Vector3 pos = tutorial.transform.position;
    pos.x = Screen.width / BASE_WINDOW_WIDTH * x;
    // Positions are given in base units from the top. Example: on a 1080 × 1920 screen, (320, 48)
    // maps to x 540 and y 1920 - 81 = 1839.
    pos.y = Screen.height - y * Screen.width / BASE_WINDOW_WIDTH;
    pos.z = battleInfoLayer.transform.localPosition.z - 210f;
    tutorial.transform.localPosition = pos;
  }

  private void setExScaleFromWidth(GameObject obj, float width)
  {
    exSprite sprite = obj.GetComponent<exSprite>();
    float scale = width / (sprite.width * obj.transform.localScale.x) * Screen.width / BASE_WINDOW_WIDTH;
    obj.transform.localScale = new Vector3(scale, scale, 1f);
  }

  private void setExScaleFromHeight(GameObject obj, float height)
  {
    exSprite sprite = obj.GetComponent<exSprite>();
    float screenHeight = height * Screen.width / BASE_WINDOW_WIDTH;
    // height is given in base units; it is converted to pixels and divided by the sprite's height.
    float scale = screenHeight / sprite.height;
    obj.transform.localScale = new Vector3(scale, scale, 1f);
  }

  private void setExScaleFromHeight(GameObject obj, float baseHeight, float height)
  {
    float screenHeight = height * Screen.width / BASE_WINDOW_WIDTH;
    float scale = screenHeight / baseHeight;
    obj.transform.localScale = new Vector3(scale, scale, 1f);
  }

  private void setExLeftTop(GameObject obj)
  {
    exSprite sprite = obj.GetComponent<exSprite>();
    Vector3 pos = obj.transform.position;
    pos.x = 0f;
    // Puts the sprite's top edge at the top of the screen and its left edge at 0.
    pos.y = Screen.height - sprite.height * obj.transform.localScale.y;
    obj.transform.localPosition = pos;
  }

  private void setExPositionFromTop(GameObject obj, float x, float y)
  {
    Vector3 pos = obj.transform.position;
    pos.x = Screen.width / BASE_WINDOW_WIDTH * x;
    pos.y = Screen.height - y * Screen.width / BASE_WINDOW_WIDTH;
    obj.transform.localPosition = pos;
  }

  /// <summary>
  /// 基準幅に換算した画面の高さ
  /// </summary>
  private float getExScreenHeight()
  {
    // Screen height expressed in 640-wide base units. Example: 1080 × 1920 gives 640 × 1920 / 1080
    // ≈ 1137.8.
    return BASE_WINDOW_WIDTH * Screen.height / Screen.width;
  }

  private float getExWidth(GameObject obj)
  {
    return obj.GetComponent<exSprite>().width * obj.transform.localScale.x;
  }

  private float getExHeight(GameObject obj)
  {
    // Returns the object's displayed height converted to base units, matching getExScreenHeight.
    return obj.GetComponent<exSprite>().height * obj.transform.localScale.y * BASE_WINDOW_WIDTH / Screen.width;
  }

	protected void OnTouch(GameObject target)
	{
    // Called when a press begins, before the release, so a skill tap reacts without waiting for
    // OnClick.
    string name = target.name;

    switch(name){
      case "CharaStatus":
      // Taps on panels are ignored while time runs faster than normal.
      if (Time.timeScale > 1f)
      {
        //ピンチアウト等に対応
        return;
      }

      // 通常時
      if(isDuringBattle && !battleInfoLayer.IsOpenSkillSelect)
      {
        // Only living side-0 characters with a known id go further.
        var statusOne = target.GetComponent<CharaStatusOne>();
        if(statusOne == null || statusOne.GetCharaId() == null)
        {
          break;
        }

        var chara = findChara(statusOne.GetCharaId());
        if(chara == null || !chara.isAlive() || chara.side != 0)
        {
          break;
        }

        // スキルが2つ以上存在している
        if(chara.sk1 != 0 && chara.sk2 != 0)
        {
          // With two or more skills, the selection opens if any of them is affordable.
          if((chara.sk1 != 0 && chara.skch >= chara.skillDetail1.skillPoint) ||
             (chara.sk2 != 0 && chara.skch >= chara.skillDetail2.skillPoint) ||
             (chara.sk3 != 0 && chara.skch >= chara.skillDetail3.skillPoint)){

              // With two or more skills, the panel enlarges, then time stops and the selection
              // opens; the skill buttons in OnClick resume time.
              var beBigger = statusOne.BeBiggerEffect(() =>{

                // 大きくしたあとに、スケール戻して、
                statusOne.BeSmallerEffect(false);

                // 動作開始演出
                cameraManager.StopShake();

                // timeScale 0 freezes scaled time while the player chooses; CheckTouch still runs
                // from Update.
                Time.timeScale = 0;

                // スキル選択を開く
                battleInfoLayer.openSkillSelect(chara, statusOne);

                Debug.Log("sound");
                playSE("SKILL_TOUCH", 2f);
              });

              // クリックできない時は、クリックされる前に閉じる。
              if(!beBigger)
              {
                // If the enlarge effect does not start, the selection is closed right away.
                battleInfoLayer.closeSkillSelect(false);
              }
          }
        }
        // スキルが1つの場合は、そのスキルを予約する
        else if(chara.sk1 != 0 && chara.skch >= chara.skillDetail1.skillPoint)
        {
	// A single affordable skill is queued directly unless it is blocked; battleAlgo spends it on
	// the next step after the front lines have met.
	if(!skillStopSet.Contains(statusOne.GetCharaId() + ":" + chara.sk1))
	{
            skillOrderList.Add(new SkillOrder( statusOne.GetCharaId(), chara.sk1 ));
	}

          statusOne.BeBiggerEffect(() =>{
            statusOne.BeSmallerEffect(true);

            // SE
            Debug.Log("sound");
            playSE("SKILL_TOUCH", 2f);
          });

	        // オープニングバトルではタップ案内を消す
	        if(questData != null && questData.IsPlayOpeningBattle()){
	          battleInfoLayer.hideTapSkillMessage();
	        }
        }
      }
      break;
    }
	}

	/// <summary>
	/// Called on release only when it lands on the same object as the press. The name selects the
	/// action, and anything unlisted goes to MessagePopupManager.
	/// </summary>
	protected void OnClick(GameObject target )
	{
		Debug.Log(target.name);

		string name = target.name;
		switch(name){
			case "Bg":
			case "BattleFinishLayerBg":
			case "ConfirmPopupBg":
			break;

			case "CloseTutorialBtn":
				if( tutorialManager ) {
					tutorialManager.Close();
					Singleton<AppCommon>.GetInstance().SetTimeout(
						()=>{
							GameObject.Destroy(tutorialManager);
						},
						0.5f
					);
				}
			break;

			case "HighSpeedBtn":
				exSprite spriteHighSpeedBtn = target.GetComponent<exSprite>();

				// Toggles between normal speed 1 and 2.5; any other current value, such as 0 or a
				// custom setting, switches to 1.
				if(Time.timeScale == 1){
				  //高速変換
				  playSE("BATTLE_HIGH_SPEED");
				  Time.timeScale = 2.5f;

				  spriteHighSpeedBtn.SetSprite(
				    spriteHighSpeedBtn.atlas,
				    spriteHighSpeedBtn.atlas.GetIndexByName("btnFastActive"),
				    false
				  );
				}else{
				  //通常変換
				  playSE("BATTLE_NORMAL_SPEED");
				  Time.timeScale = 1;

				  spriteHighSpeedBtn.SetSprite(
				    spriteHighSpeedBtn.atlas,
				    spriteHighSpeedBtn.atlas.GetIndexByName("btnFast"),
				    false
				  );
				}
			break;

			case "CharaStatus":
			break;

			case "SkillBtn0":
				var skill1Chara = this.battleInfoLayer.skillUseChara;
				var skill1CharaStatus = this.battleInfoLayer.skillUseCharaStatus;
				// Each skill button re-checks the character and its charge at click time, since
				// both can change between opening the selection and pressing.
				if( skill1Chara != null && skill1Chara.isAlive() && skill1Chara.side == 0 && skill1Chara.sk1 != 0 && skill1Chara.skch >= skill1Chara.skillDetail1.skillPoint && !skillStopSet.Contains(skill1CharaStatus.GetCharaId() + ":" + skill1Chara.sk1))
				{
				  this.skillOrderList.Add(new SkillOrder( skill1CharaStatus.GetCharaId(), skill1Chara.sk1 ));

				  skill1CharaStatus.EndEffect();

				  //スキル選択を閉じる
				  this.battleInfoLayer.closeSkillSelect(true);

				  // Restoring the configured time scale resumes the battle that OnTouch froze.
				  Time.timeScale = SystemSetting.TimeScale;

				  // SE
				  playSE("TOUCH2");
				}
			break;

			case "SkillBtn1":
				var skill2Chara = this.battleInfoLayer.skillUseChara;
				var skill2CharaStatus = this.battleInfoLayer.skillUseCharaStatus;
				if( skill2Chara != null && skill2Chara.isAlive() && skill2Chara.side == 0 && skill2Chara.sk2 != 0 && skill2Chara.skch >= skill2Chara.skillDetail2.skillPoint && !skillStopSet.Contains(skill2CharaStatus.GetCharaId() + ":" + skill2Chara.sk2))
				{
				  this.skillOrderList.Add(new SkillOrder( skill2CharaStatus.GetCharaId(), skill2Chara.sk2 ));

				  skill2CharaStatus.EndEffect();

				  //スキル選択を閉じる
				  this.battleInfoLayer.closeSkillSelect(true);

				  Time.timeScale = SystemSetting.TimeScale;

				  // SE
				  playSE("TOUCH2");
				}
			break;

			case "SkillBtn2":
				var skill3Chara = this.battleInfoLayer.skillUseChara;
				var skill3CharaStatus = this.battleInfoLayer.skillUseCharaStatus;
				if( skill3Chara != null && skill3Chara.isAlive() && skill3Chara.side == 0 && skill3Chara.sk3 != 0 && skill3Chara.skch >= skill3Chara.skillDetail3.skillPoint && !skillStopSet.Contains(skill3CharaStatus.GetCharaId() + ":" + skill3Chara.sk3))
				{
				  this.skillOrderList.Add(new SkillOrder( skill3CharaStatus.GetCharaId(), skill3Chara.sk3 ));

				  skill3CharaStatus.EndEffect();

				  //スキル選択を閉じる
				  this.battleInfoLayer.closeSkillSelect(true);

				  Time.timeScale = SystemSetting.TimeScale;

				  // SE
				  playSE("TOUCH2");
				}
			break;

			case "SkillCloseBtn":
				Time.timeScale = SystemSetting.TimeScale;

				var charaStatusClass = this.battleInfoLayer.skillUseCharaStatus;
				// Closing without choosing resets isAppearing on the panel and resumes time.
				charaStatusClass.isAppearing = false;

				playSE("BUTTON_NO", 2f);
				//スキル選択を閉じる
				this.battleInfoLayer.closeSkillSelect(false);
			break;

			// ポーズボタン
			case "PauseBtn":
				// Pausing stops time and any camera shake before the pause layer opens; ReturnBtn
				// restores the configured scale.
				Time.timeScale = 0;
				cameraManager.StopShake();

				this.pauseLayer.openPauseLayer();
			break;

			// 戻るボタン
			case "ReturnBtn":
				// SE
				playSE("BUTTON_OK", 2f);
				Time.timeScale = SystemSetting.TimeScale;

				this.pauseLayer.closePauseLayer();
			break;

			// あきらめるボタン
			case "RetireBtn":
				// SE
				playSE("BUTTON_OK", 2f);

				this.pauseLayer.openPopup();
			break;

			case "RetireYesBtn":
				// SE
				playSE("BUTTON_OK", 2f);

				this.pauseLayer.closePauseLayer();

				if( sceneManager != null )
				{
					sceneManager.OnRetire("{}");
				}

				// Time stays stopped after a retire while the scene manager takes over.
				Time.timeScale = 0;
			break;

			// あきらめるのをキャンセル
			case "RetireCancelBtn":
				// SE
				playSE("BUTTON_NO", 2f);

				this.pauseLayer.closePopup();
			break;

			case "ContinueYesBtn":
				// SE
				playSE("BUTTON_OK", 2f);

				// チェックボックスを調べる
				if( defetedPopup.ContinueCheckBox.isOn() )
				{
					// A continue needs the checkbox ticked and at least one medal in ownGold; with
					// none, the medal purchase popup opens instead.
					if( questData != null ){
						int medalNum = Convert.ToInt32(questData.playData["ownGold"]);

						if( medalNum > 0 )
						{
							sceneManager.OnContinue("{}");
						}
						else
						{
							defetedPopup.OpenMedallion();
						}
					}
				}
				else
				{
					defetedPopup.OpenNoCheck();
				}
			break;

			case "ContinueNoBtn":
				// SE
				playSE("BUTTON_NO", 2f);

				defetedPopup.OpenRetire();
			break;

			case "ContinueCheckBox":
				// SE
				playSE("BUTTON_OK", 2f);

				defetedPopup.ContinueCheckBox.Toggle();
			break;

			case "NoCheckOkBtn":
				// SE
				playSE("BUTTON_OK", 2f);

				this.openContinuePopup();
			break;

			case "MedallionYesBtn":
				if( sceneManager != null )
				{
					// The back action is set to CONTINUE before the native view closes.
					sceneManager.BackAction = BackActionStatus.CONTINUE;
				}

				// SE
				playSE("BUTTON_OK");

				Native.closeUnityViewComplete("Continue", Native.BackButtonActionType.HANDLE);
			break;

			case "MedallionNoBtn":
				// SE
				playSE("BUTTON_NO", 2f);

				this.openContinuePopup();
			break;

			case "RetireYesBtn2":
				// SE
				playSE("BUTTON_OK");

				Time.timeScale = SystemSetting.TimeScale;
				if( sceneManager != null )
				{
					// The retire is delayed by one second after time resumes.
					Singleton<AppCommon>.GetInstance().SetTimeout(
					  () =>
					  {
						 sceneManager.OnRetire("{}");
					  },
					  1.0f
					);
				}
			break;

			case "RetireNoBtn2":
				// SE
				playSE("BUTTON_NO", 2f);

				this.openContinuePopup();
			break;

			default:
				Singleton<MessagePopupManager>.GetInstance().OnTouch(name);
			break;
		}
	}

	/// <summary>
	/// Reads either the first touch or the mouse and turns it into a began, moved or ended phase.
	/// On began it raycasts and calls OnTouch; on ended it raycasts again and calls OnClick only if
	/// the object has the same name as at the press.
	/// </summary>
	protected void CheckTouch ()
	{
		Vector3 inputPos;
		TouchPhase inputPhase = TouchPhase.Stationary;

		if (Input.touchCount > 0) {
			inputPos = Input.GetTouch (0).position;
			inputPhase = Input.GetTouch (0).phase;
		} else {
			if (Input.GetMouseButtonDown (0)) {
				inputPhase = TouchPhase.Began;
				this.mPrevInputPosition = Input.mousePosition;
			}

			// For the mouse, later checks override earlier ones. A button-up frame is Ended even
			// if the mouse moved, and the press frame is not Moved because mPrevInputPosition was
			// just set to the current position.
			if (mPrevInputPosition != Input.mousePosition) {
				inputPhase = TouchPhase.Moved;
			}

			if (Input.GetMouseButtonUp (0)) {
				inputPhase = TouchPhase.Ended;
			}

			inputPos = Input.mousePosition;
		}

		if (inputPhase == TouchPhase.Began) //開始
		{

			mBeginInputPosition = inputPos;
			this.mBeginInputButton = string.Empty;

			Ray ray = this.GUICamera.ScreenPointToRay (inputPos);
			RaycastHit hit = new RaycastHit ();
			if (Physics.Raycast (ray, out hit, 1000, this.GUILayerMask.value)) {
				// 押したボタンを入れておく
				mPressedButton = hit.collider.gameObject;
				mBeginInputButton = mPressedButton.name;
				this.OnTouch (mPressedButton);
			}
		} else if (inputPhase == TouchPhase.Moved) {
			mPrevInputPosition = inputPos;
		} else if (inputPhase == TouchPhase.Ended) {
			Ray ray = this.GUICamera.ScreenPointToRay (inputPos);
			RaycastHit hit = new RaycastHit ();
			if( Physics.Raycast (ray, out hit, 1000, this.GUILayerMask.value)){
				// A release over a different object than the press does nothing, so dragging off a
				// button cancels it.
				if (hit.collider.gameObject.name == this.mBeginInputButton){
					this.OnClick( hit.collider.gameObject );
				}
			}

			mPressedButton = null;
		}
	}

	/// <summary>
	/// コンティニュー用のメダル購入後の処理
	/// </summary>
	public void Continue(int gold)
	{
		// A gold amount above 0 is added to ownGold and the continue popup reopens with the new
		// total; otherwise the retire option opens. The play data is saved when quest data exists.
		Native.openUnityViewComplete ();

		if (gold > 0) {
			int nowMedal = Convert.ToInt32(questData.playData["ownGold"]);
			questData.playData["ownGold"] = nowMedal + gold;

			defetedPopup.OpenContinue (nowMedal + gold);
		}
		else {
			defetedPopup.OpenRetire ();
		}

		if( questData != null ){
			questData.SavePlayData();
		}

	}

	/// <summary>
	/// ポーズボタン押下時の動作
	/// </summary>
	public void OpenPause(){
		// Same steps as the PauseBtn click, for callers outside the touch handling.
		Time.timeScale = 0;
		cameraManager.StopShake();

		this.pauseLayer.openPauseLayer();
	}

	/// <summary>
	/// タイムアウトポップアップを開く
	/// </summary>
	public void OpenTimeoutPopup( ServerRequestStatus serverRequestStatus )
	{
		// The retry button repeats the request named by serverRequestStatus through the scene
		// manager, and time stops once the popup has finished showing.
		string popupName = "TimeOutError";
		MessagePopupManager messagePopupMgr = Singleton<MessagePopupManager>.GetInstance().Init( popupName, this.cameraManager.mainCameraObject.camera, 0.8f );
		var popupInfo = new Dictionary<string, object>()
		{
			{"name", popupName},
			{"parent", "DefetedPopup"},
			{"message", "電波が弱いため一時的に\nご利用いただけません。\n電波のよいところで\nもう一度お試しください。"},
			{"btn", "Retry1"},
			{"callback", new System.Action(() =>
			  {
				if( sceneManager != null )
				{
					switch( serverRequestStatus )
					{
						case ServerRequestStatus.CONTINUE:
							sceneManager.OnContinue(string.Empty);
						break;

						case ServerRequestStatus.RETIRE:
							sceneManager.OnRetire(string.Empty);
						break;

						case ServerRequestStatus.RETUREN_HOME:
							sceneManager.OnReturnHome();
						break;
					}
				}
			  }
			)},
			{"oncomplete", new System.Action(() =>
			  {
			    Time.timeScale = 0;
			  }
			)}
		};
		messagePopupMgr.Show(popupInfo, MessagePopupManager.gray);
	}

	/// <summary>
	/// サーバーエラーのポップアップを開く
	/// </summary>
	public void OpenServerErrorPopup()
	{
		// The only button here returns home, and time also stops once the popup is shown.
		string popupName = "ResultServerError";
		MessagePopupManager messagePopupMgr = Singleton<MessagePopupManager>.GetInstance().Init( popupName, this.cameraManager.mainCameraObject.camera, 0.8f );
		var popupInfo = new Dictionary<string, object>()
		{
			{"name", popupName},
			{"parent", "DefetedPopup"},
			{"message", "アプリケーションエラー\nが発生しました。\n時間をあけてアクセス\nし直してください。"},
			{"btn", "home1"},
			{"callback", new System.Action(() =>
			  {
				if( sceneManager != null )
				{
					sceneManager.OnReturnHome();
				}
			  }
			)},
			{"oncomplete", new System.Action(() =>
			  {
			    Time.timeScale = 0;
			  }
			)}
		};
		messagePopupMgr.Show(popupInfo, MessagePopupManager.gray);
	}
}
