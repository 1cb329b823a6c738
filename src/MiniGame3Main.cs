/*
 * Runs a tap-to-defeat zombie mini-game. Init rolls a hit-point total from the level's range, and
 * each tap on Flash during ACTIVE removes 3 points and shrinks the HP bar while StartTimer runs a
 * 10-second linear meter. If the HP empties first, the meter is stopped, the stopwatch time is
 * recorded and the game ends as a win through the zombie's Win callback. If the meter finishes
 * while the state is still ACTIVE, the zombie's Defeated callback ends it as a loss.
 * MiniGame3_Active starts the meter on entering the state and stops it on leaving.
 */
using System;
using UnityEngine;
using System.Collections.Generic;
using System.Diagnostics;
using System.Security.Cryptography;
using System.Timers;

public class MiniGame3Main : MiniGameBase {
	private const int GAME_TYPE = 3;
	/// <summary>
	/// Width of the HP bar sprite at full health.
	/// </summary>
	private const float ZOMBI_HP_SCALE_MAX = 600f;
	private const float TIME_LIMIT = 10f;
	/// <summary>
	/// Width the hidden time strip reaches once TIME_LIMIT seconds have passed.
	/// </summary>
	private const float TIME_SCALE_MAX = 540f;

	private System.Timers.Timer zombiProgressTimer;

	
	//ゲーム時間測定用
	protected Stopwatch sw = new Stopwatch();

	//難易度ごとのパラメータ
	class Paramater {
		public long hpMin;
		public long hpMax;
	}
	/// <summary>
	/// Hit-point ranges per level. hpMax is exclusive in the integer Random.Range, so level 0 rolls
	/// 70 to 99.
	/// </summary>
	private Dictionary<int, Paramater> paramaters = new Dictionary<int, Paramater>() {
		{
			0,
			new Paramater() {
				hpMin = 70L,
				hpMax = 100L
			}
		},{
			1,
			new Paramater() {
				hpMin = 100L,
				hpMax = 130L
			}
		},{
			2,
			new Paramater() {
				hpMin = 130L,
				hpMax = 160L
			}
		},{
			3,
			new Paramater() {
				hpMin = 160L,
				hpMax = 190L
			}
		},{
			4,
			new Paramater() {
				hpMin = 190L,
				hpMax = 220L
			}
		},{
			5,
			new Paramater() {
				hpMin = 220L,
				hpMax = 250L
			}
		},{
			6,
			new Paramater() {
				hpMin = 250L,
				hpMax = 280L
			}
		}
	};
	
	// ステートマネージャ.
	protected StateManager<StateParam.GameState, MiniGame3Main> m_StateManager = new StateManager<StateParam.GameState, MiniGame3Main>();
	
	/// <summary>
	/// Replaced only when the level has a table entry; otherwise the values from the last start, or
	/// these initial ones, stay in use.
	/// </summary>
	private long m_ZombiHp_Max = 110;
	private long m_ZombiHp_Min = 100;
	
	// プログレスバースプライトオブジェクトの初期の大きさ.
	private float m_ZombiScale;
	
	
	// プログレスバースプライトオブジェクトの大きさに応じて増やすHPの間隔
	private float scaleIntervalForward;
	
	// ゾンビのHP.
	private int m_ZombiHp;
	/// <summary>
	/// Current hit points, counted down from m_ZombiHp by 3 on each hit.
	/// </summary>
	private int m_NowZombiHp;
	
	/// 残り時間
	private float restTime;

	private long playTime;
	
	public void ChangeState(StateParam.GameState state) {
		m_StateManager.Change(state);
	}
	public StateParam.GameState GetCurrentStateNo() {
		return m_StateManager.CurrentStateNo;
	}

	/// <summary>
	/// Gets the zombi hp.
	/// </summary>
	/// <value>The zombi hp.</value>
	public int ZombiHp {
		get { return m_ZombiHp; }
	}
	
	// ゾンビ等.
	private exSprite m_Sprite_ZombiHp;
	private exSprite m_TimeMeterHidden;
	private exSprite m_FlashObj;

	private GameObject m_Mater;
	private GameObject m_MaterBar;
	private GameObject m_MaterHidden;
	private GameObject m_ZombiObj;
	private ZombiBehaviour m_ZombiBehaviour;

	public GameObject Mater {
		get {
			return this.m_Mater;
		}
	}
	public GameObject MaterBar {
		get {
			return this.m_MaterBar;
		}
	}
	public GameObject MaterHidden {
		get {
			return this.m_MaterHidden;
		}
	}
	
	/// <summary>
	/// ゲームスタート
	/// </summary>
	protected override void OnStart() {
		
		// ステート登録.
		m_StateManager.AddState(StateParam.GameState.READY, typeof(MiniGame3_Ready), this);
		m_StateManager.AddState(StateParam.GameState.ACTIVE, typeof(MiniGame3_Active), this);
		m_StateManager.AddState(StateParam.GameState.FINISH, typeof(MiniGame3_Finish), this);
		
		
		// 初期化.
		m_Sprite_ZombiHp = GameObject.Find("GameLayer/ShakeLayer/GamePos/ZombiHpMater/Hp").GetComponent<exSprite>();
		m_TimeMeterHidden = GameObject.Find("GameLayer/ShakeLayer/GamePos/Mater/MaterHidden").GetComponent<exSprite>();
		m_FlashObj = GameObject.Find("GameLayer/ShakeLayer/GamePos/Bg/Flash").GetComponent<exSprite>();

		m_Mater = GameObject.Find("GameLayer/ShakeLayer/GamePos/Mater");
		m_MaterBar = GameObject.Find("GameLayer/ShakeLayer/GamePos/Mater/MaterBar");
		m_MaterHidden = GameObject.Find("GameLayer/ShakeLayer/GamePos/Mater/MaterHidden");
		

		this.m_ZombiObj = GameObject.Find("GameLayer/ShakeLayer/GamePos/Bg/Zombi");
		this.m_ZombiBehaviour = this.m_ZombiObj.GetComponent<ZombiBehaviour>();
		this.m_ZombiBehaviour.Init();

		//ポジションを解像度に合わせる
		GameObject positionObj = GameObject.Find("GameLayer/ShakeLayer/GamePos");
		// Same 640-wide reference offset as the guillotine game, applied once at start.
		positionObj.transform.localPosition = new Vector3(0, Screen.height * 640f / Screen.width / 2f - 450f, 0);

		
		// ゲーム開始.
		GameStart (this.Num);
	}
	
	/// <summary>
	/// 再挑戦
	/// </summary>
	protected override void OnReStart(int num) {
		
		// ゲーム開始.
		GameStart (num);
	}

	/// <summary>
	/// ゲーム開始
	/// </summary>
	public override void GameStart (int num) {

		// サウンド再生
		SystemCommon.Sound.StopBGM( "", 1f, SoundManager.SOUND_KIND.BGM_00);
		SystemCommon.Sound.PlayBGM( "MINIGAME", 1f, SoundManager.SOUND_KIND.BGM_00);

		// カメラを有効にする
		this.gameCamera.enabled = true;
		this.gameCamera.GetComponent<AudioListener > ().enabled = true;
		this.gameLight.enabled=true;
		
		// 値保存
		this.num = num;
		
		// 表示レイヤー設定
		this.gameCamera.depth = 2;
		
		// 初期化.
		Init (num);
		
		// ゲーム開始.
		m_StateManager.Change(StateParam.GameState.READY);
		
	}
	
	/// <summary>
	/// 初期化
	/// </summary>
	private void Init(int num) {

		//----デフォルト難易度かどうか判断---
		int level = OrbManager.CalcLevel( num );
		
		if(this.paramaters.ContainsKey(level)){
			this.m_ZombiHp_Max = this.paramaters[level].hpMax;
			this.m_ZombiHp_Min = this.paramaters[level].hpMin;
		}

		// For example, a roll of 100 needs 34 hits, since 33 hits of 3 leave 1 point.
		this.m_ZombiHp = UnityEngine.Random.Range((int)this.m_ZombiHp_Min, (int)this.m_ZombiHp_Max);
		this.m_NowZombiHp = this.m_ZombiHp;
		
		// Resets the time strip to zero width and the HP bar to full width for a fresh run.
		this.m_TimeMeterHidden.scale = new Vector2 (0, this.m_TimeMeterHidden.scale.y);
		this.m_Sprite_ZombiHp.scale = new Vector2 (ZOMBI_HP_SCALE_MAX, this.m_Sprite_ZombiHp.scale.y);
	}
	
	/// <summary>
	/// 更新
	/// </summary>
	protected override void OnUpdate() {

	}
	
	
	/// <summary>
	/// タッチ
	/// </summary>
	protected override void OnTouch(GameObject target, Vector3 aInputPosition) {
		// The touch is converted to world space with the game camera before being passed to the
		// zombie's Back.
		Vector3 aWorldPosition = this.gameCamera.ScreenToWorldPoint(aInputPosition);

		//宝箱イベント
		this.OnTouchTreasureBox (target);

		switch (target.name) {
		case "Flash":
			
			// Hits count only in the ACTIVE state and while the zombie reports itself active.
			if(GetCurrentStateNo() == StateParam.GameState.ACTIVE && this.m_ZombiBehaviour.isActive){
			
				this.m_ZombiBehaviour.Back(aWorldPosition);

				// The integer Range excludes 4, so one of ATTACK1 to ATTACK3 is played.
				int attackNo = UnityEngine.Random.Range (1, 4);
				SystemCommon.Sound.StopSE( "ATTACK"+attackNo.ToString(), 0f);
				SystemCommon.Sound.PlaySE( "ATTACK"+attackNo.ToString(), -1, 0f, false);

				m_NowZombiHp -= 3;
				// プログレスバーを減らす
				if(m_NowZombiHp < 0){
					// Clamped so the bar width never goes negative: 1 HP minus 3 becomes 0.
					m_NowZombiHp = 0;
				}

				// 割合.
				float ratio = m_NowZombiHp * ZOMBI_HP_SCALE_MAX / this.m_ZombiHp;
				m_Sprite_ZombiHp.scale = new Vector2(ratio, m_Sprite_ZombiHp.scale.y);
				
				this.m_FlashObj.color = new Color(1f,1f,1f,1f);
				SystemCommon.GetInstance().SetTimeout(
					()=>{
						this.m_FlashObj.color = new Color(1f,1f,1f,0f);
					}, 100f //0.1秒後に光を消す
				);


				// クリア
				if(m_NowZombiHp <= 0){
					this.m_ZombiBehaviour.m_Shake.Inactivate();

					// The meter is stopped first so its completion cannot also end the game as a
					// loss.
					StopTimer ();
					//ゲームを止める
					sw.Stop();
					this.playTime = this.sw.ElapsedMilliseconds;
					this.sw.Reset();

					this.m_ZombiBehaviour.Win(()=>{

						// ゲーム終了
						m_Result = true;
						Native.miniGameFinished(true);
						m_StateManager.Change(StateParam.GameState.FINISH);
					});
				}
			}

			break;
		}
	}
	
	protected override void OnClick(GameObject target) {
	}

	/// <summary>
	/// ゾンビ始動
	/// </summary>
	public void StartTimer() {

		// The hidden strip widens linearly from 0 to 540 over 10 seconds and covers the visible
		// meter as time passes; the stopwatch starts when the tween starts.
		iTween.ValueTo (this.m_TimeMeterHidden.gameObject,
			iTween.Hash("from", 0.0f,
				"to", TIME_SCALE_MAX,
				"time", TIME_LIMIT,
				"easetype", iTween.EaseType.linear,
				"onstart",(Action<float>)((nowValue) => {
					this.sw.Start();
				}),
				"onupdate",(Action<float>)((nowValue) => {
					// Hidden(ゲージの減らす部分)を動かして、外にでてるバーの高さを合わせる
					this.m_TimeMeterHidden.scale = new Vector2( nowValue, this.m_TimeMeterHidden.scale.y );
				}),
				"oncomplete",(Action)(() => {

					// On time-out the shaking stops and the stopwatch is cleared, and a loss is
					// reported only if the game is still ACTIVE.
					this.m_ZombiBehaviour.m_Shake.Inactivate();
					this.sw.Reset();

					//ゾンビのアニメーションなどをここに
					if (GetCurrentStateNo () == StateParam.GameState.ACTIVE) {
						this.m_ZombiBehaviour.Defeated (() => {
							m_Result = false;
							Native.miniGameFinished (false);
							m_StateManager.Change (StateParam.GameState.FINISH);
						});
					}
				})
			)
		);
		// Activates the zombie right after setting up the meter tween.
		this.m_ZombiBehaviour.Activate();
	}
	
	/// <summary>
	/// ゾンビ終了
	/// </summary>
	public void StopTimer() {
		iTween.Stop(this.m_TimeMeterHidden.gameObject);
	}
	
	/// <summary>
	/// ゲームをクリアした時間を取得する
	/// </summary>
	public string GetPlayTime(){
		// ゲームの時間を取得する
		double seconds = this.playTime / 1000d;
		
		return string.Format ("{0:0.00}", seconds);
	}

	protected override int GetType() {
		return MiniGame3Main.GAME_TYPE;
	}
}
