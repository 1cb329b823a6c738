/*
 * Runs a timed guillotine mini-game. GameStart picks the parameters for the level, and
 * StartGuillotine swings up to three guillotines whose bars follow a "Pos" child. Each tap on
 * TapButton checks every active bar. A tap scores only when every bar sits at least half its width
 * away from its origin. Reaching the target count before restTime runs out wins; a bad tap or
 * running out of time plays a red background fade and loses. Both outcomes move to FINISH through
 * the state manager, and the stopwatch, started through StartStopWatch, supplies the time string
 * returned by GetPlayTime.
 */
using UnityEngine;

using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Security.Cryptography;

public class MiniGame2Main : MiniGameBase {
	private const int GAME_TYPE = 2;

	//ギロチンが回転する角度
	private const float GUILLOTINE_ROTATE = 42f;

	//バーを伸ばす単位大きさ
	private const float BAR_OUT_WIDTH = 100f;

	//ゲーム時間測定用
	protected Stopwatch sw = new Stopwatch();

	//難易度ごとのパラメータ
	class Paramater {
		/// <summary>
		/// Full swing period of each guillotine in milliseconds. The array length, 1 to 3 in the
		/// table, decides how many guillotines and bars run and are checked.
		/// </summary>
		public long[] duration;
		/// <summary>
		/// Bar width as a multiple of BAR_OUT_WIDTH: 2.5 gives a bar x scale of 250.
		/// </summary>
		public float width;
		/// <summary>
		/// Number of successful taps needed to win.
		/// </summary>
		public long targetNum;
		/// <summary>
		/// Time limit in seconds, counted down by OnUpdate.
		/// </summary>
		public long timeLimit;
	}
	/// <summary>
	/// Keyed by the level from OrbManager.CalcLevel; levels with no entry use the defaults written
	/// in GameStart. Level 0, for example, runs one guillotine with a 2000 ms period, a 300-wide
	/// bar and 3 targets in 10 seconds.
	/// </summary>
	private Dictionary<int, Paramater> paramaters = new Dictionary<int, Paramater>() {
		{
			0,
			new Paramater() {
				duration = new long[] { 2000L },
				width = 3.00f,
				targetNum = 3L,
				timeLimit = 10L
			}
		},{
			1,
			new Paramater() {
				duration = new long[] { 3000L, 2000L },
				width = 2.00f,
				targetNum = 3L,
				timeLimit = 10L
			}
		},{
			2,
			new Paramater() {
				duration = new long[] { 3000L, 2000L },
				width = 2.50f,
				targetNum = 3L,
				timeLimit = 10L
			}
		},{
			3,
			new Paramater() {
				duration = new long[] { 2500L, 1800L },
				width = 2.50f,
				targetNum = 3L,
				timeLimit = 7L
			}
		},{
			4,
			new Paramater() {
				duration = new long[] { 2000L, 1500L, 1750L },
				width = 2.00f,
				targetNum = 3L,
				timeLimit = 7L
			}
		},{
			5,
			new Paramater() {
				duration = new long[] { 2000L, 1500L, 1750L },
				width = 2.50f,
				targetNum = 3L,
				timeLimit = 7L
			}
		},{
			6,
			new Paramater() {
				duration = new long[] { 2000L, 1500L, 1750L },
				width = 3.00f,
				targetNum = 3L,
				timeLimit = 7L
			}
		}
	};

	// ステートマネージャ.
	protected StateManager<StateParam.GameState, MiniGame2Main> m_StateManager = new StateManager<StateParam.GameState, MiniGame2Main>();
	
	// もつれんのフラグ.
	public bool isGameStart = false;
	
	// 金庫.
	public GameObject safe;
	private exSprite safeEx;
	/// <summary>
	/// Resting scale of the safe sprite, put back after each success flash.
	/// </summary>
	private Vector2 safeBaseVector2 = new Vector2(0.6f, 0.6f);

	// バーフレーム.
	public GameObject barFrame;
	public GameObject barFrameFlash;
	private exSprite barFrameFlashEx;

	// ギロチン.
	public GameObject guillotine1;
	public GameObject guillotine2;
	public GameObject guillotine3;
	private GameObject guillotinePos1;
	private GameObject guillotinePos2;
	private GameObject guillotinePos3;

	// バー
	public GameObject barOut1;
	public GameObject barOut2;
	public GameObject barOut3;

	// マーター(時間制限)
	public GameObject mater;
	public GameObject materBar;
	public GameObject materHidden;
	private exSprite materHiddenEx;
	/// <summary>
	/// Replaced in Init by the MaterBar sprite's x scale, so a fully grown hidden strip covers
	/// exactly the whole bar.
	/// </summary>
	private float materHiddenMax = BAR_OUT_WIDTH;

	// GameOver用背景
	public GameObject bg;
	private exSprite bgEx;

	//-----ここからパラメータ-----
	//バーの送り出し時間
	long[] param_duration = new long[]{
		2000L, // 回数１
		1500L, // 回数２
		1750L, // 回数３
	};
	//　バーの大きさ
	float param_width = 3;
	//　成功回数
	long param_targetNum = 2;
	//　制限時間
	long param_timeLimit = 7;
	//-----ここまでパラメータ-----

	// 残り時間
	private float restTime;

	// 残り成功回数
	private int restSuccessCount;

	// 連続タップ禁止フラグ
	private bool m_IsInvalid;

	// ゲーム時間
	private long playTime;

	/// <summary>
	/// Thin wrappers that let the state classes change and query this owner's state machine.
	/// </summary>
	public void ChangeState(StateParam.GameState state) {
		m_StateManager.Change(state);
	}

	public StateParam.GameState GetCurrentStateNo() {
		return m_StateManager.CurrentStateNo;
	}
	
	/// <summary>
	/// ゲームスタート
	/// </summary>
	protected override void OnStart() {
		// ステート登録.
		m_StateManager.AddState(StateParam.GameState.READY, typeof(MiniGame2_Ready), this);
		m_StateManager.AddState(StateParam.GameState.ACTIVE, typeof(MiniGame2_Active), this);
		m_StateManager.AddState(StateParam.GameState.FINISH, typeof(MiniGame2_Finish), this);
		
		
		// Init caches the component references that InitPos and the touch and tween code read, so
		// it must run before them. The states must be registered first because GameStart changes
		// to READY.
		Init ();
		
		InitPos ();
		
		isGameStart = false;
		
		// ゲーム開始
		GameStart (this.Num);
	}
	
	private void Init() {
		// Each guillotine needs a child named Pos; its world x is what the matching bar follows
		// while the guillotine swings.
		this.guillotinePos1 = this.guillotine1.transform.FindChild ("Pos").gameObject;
		this.guillotinePos2 = this.guillotine2.transform.FindChild ("Pos").gameObject;
		this.guillotinePos3 = this.guillotine3.transform.FindChild ("Pos").gameObject;

		this.materHiddenEx = this.mater.transform.FindChild ("MaterHidden").gameObject.GetComponent<exSprite> ();

		this.safeEx = this.safe.GetComponent<exSprite> ();
		this.bgEx = this.bg.GetComponent<exSprite> ();

		this.barFrameFlashEx = this.barFrameFlash.GetComponent<exSprite> ();
		
		// バーの長さ
		exSprite safeFrameEx = this.barFrame.GetComponent<exSprite>();
		exClipping safeClipping = this.barFrame.GetComponent<exClipping>();
		// Stretches the bar frame sprite to the width of its clipping area.
		safeFrameEx.width = safeClipping.width;
	
		//　時間制限のバーの最大の長さを取得（切りぬきが効かないのでこれで頑張る）
		GameObject materBar = this.mater.transform.FindChild ("MaterBar").gameObject;
		exSprite materBarEx = materBar.GetComponent<exSprite> ();
		this.materHiddenMax = materBarEx.scale.x;

	}
	
	/// <summary>
	/// 初期状態にする
	/// </summary>
	private void InitPos() {
		// A hidden strip of zero width leaves the time meter showing full.
		this.materHiddenEx.scale = new Vector2(0, this.materHiddenEx.scale.y);
		this.safeEx.scale = safeBaseVector2;
		this.safeEx.color = new Color(1f, 1f, 1f, 0f);
		this.barFrameFlashEx.color = new Color(1f, 1f, 1f, 0f);
		this.bgEx.color = new Color(1f, 1f, 1f, 1f);

		// Guillotines and bars stay hidden until each one's random start delay in StartGuillotine
		// runs out.
		this.guillotine1.renderer.enabled = false;
		this.guillotine2.renderer.enabled = false;
		this.guillotine3.renderer.enabled = false;
		this.barOut1.renderer.enabled = false;
		this.barOut2.renderer.enabled = false;
		this.barOut3.renderer.enabled = false;

		//ポジションを解像度に合わせる
		GameObject positionObj = GameObject.Find ("GameLayer/ShakeLayer/GamePos");
		// Rescales the screen height to a 640-wide reference and offsets GamePos by it. On a
		// 640×1136 screen the offset is 1136 × 640 / 640 / 2 − 450 = 118.
		positionObj.transform.localPosition = new Vector3 (0, Screen.height * 640f / Screen.width / 2f - 450f, 0);

	}

	/// <summary>
	/// 再挑戦
	/// </summary>
	protected override void OnReStart(int num) {
		
		// 初期化
		InitPos ();
		
		// ゲーム開始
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
		
		//---- ゲームのパラメータを設定 ----
		//----デフォルト難易度かどうか判断---
		int level = OrbManager.CalcLevel(num);
		// Defaults used when the level has no entry in paramaters. They also overwrite whatever
		// the previous start left in these fields.
		this.param_duration = new long[]{
			2000L, // 回数１
			1500L, // 回数２
			1750L, // 回数３
		};
		this.param_width = 3;
		this.param_targetNum = 3;
		this.param_timeLimit = 7;
		
		if(this.paramaters.ContainsKey(level)){
			this.param_duration = this.paramaters[level].duration;
			this.param_width = this.paramaters[level].width;
			this.param_targetNum = this.paramaters[level].targetNum;
			this.param_timeLimit = this.paramaters[level].timeLimit;
		}
		
		// Clears any tap lock left over from the previous run.
		this.m_IsInvalid = false;
		this.restSuccessCount = (int)this.param_targetNum;
		this.restTime = this.param_timeLimit;

		// The guillotines start swinging before READY is entered, each after its own random delay.
		this.StartGuillotine ();
		
		// ゲーム開始
		m_StateManager.Change (StateParam.GameState.READY);
		
	}

	/// <summary>
	/// 更新
	/// </summary>
	protected override void OnUpdate() {
		// Without isGameStart the countdown and the meter are frozen.
		if (!this.isGameStart) {
			return;
		}

		//時間を減らす
		this.restTime -= Time.deltaTime;
		//ゲームオーバー
		if (this.restTime <= 0) {
			// Cleared first so the next frames return early and the game-over sequence starts only
			// once.
			this.isGameStart = false;
			this.EndGuillotine ();
			
			this.PlayGameOverAnimation(
				()=>{
					// ゲーム終了
					m_Result = false;
					ChangeState (StateParam.GameState.FINISH);
				}
			);
		} else {
			//時間表示メーターを動かす
			float rest = this.restTime / this.param_timeLimit;
			// The hidden strip grows as time runs out. With timeLimit 7 and restTime 3.5, rest is
			// 0.5 and the strip covers half of materHiddenMax.
			this.materHiddenEx.scale = new Vector2(this.materHiddenMax - this.materHiddenMax * rest , this.materHiddenEx.scale.y );
		}
	}

	/// <summary>
	/// タッチ
	/// </summary>
	protected override void OnTouch(GameObject target, Vector3 aInputPosition) {
		//宝箱イベント
		this.OnTouchTreasureBox (target);

		// The treasure-box handling above runs even when no game is running; everything below
		// needs one.
		if (!isGameStart) {
			return;
		}
		
		switch (target.name) {
		case "TapButton":
			//連続タップ禁止
			if (this.m_IsInvalid == true) {
				return;
			} else {
				// Locks the button until the 500 ms timeout clears the flag. Taps in between
				// return without scoring or failing.
				this.m_IsInvalid = true;
				SystemCommon.GetInstance().SetTimeout(
					() => {
						this.m_IsInvalid = false;
					}, 500f
				);
			}
			
			exSprite barEx;
			// Starts true and is cleared if any active bar is still too close to its origin.
			bool allBarsClear=true;
			//それぞれのギロチンが何処まで送り出されているかチェック　↓
			if(param_duration.Length>0){
				barEx = this.barOut1.GetComponent<exSprite>();//out1
				// A bar is clear only when its local x, truncated to an int, is at least half its
				// x scale, also truncated. With width 3 the scale is 300, so |x| must reach 150;
				// an x of 149.9 truncates to 149 and fails.
				if(Mathf.Abs((int)barOut1.transform.localPosition.x)<(int)(barEx.scale.x/2)){
					allBarsClear=false;
				}
			}
			if(param_duration.Length>1){
				barEx = this.barOut2.GetComponent<exSprite>();//out2
				if(Mathf.Abs((int)barOut2.transform.localPosition.x)<(int)(barEx.scale.x/2)){
					allBarsClear=false;
				}
			}
			if(param_duration.Length>2){
				barEx = this.barOut3.GetComponent<exSprite>();//out3
				if(Mathf.Abs((int)barOut3.transform.localPosition.x)<(int)(barEx.scale.x/2)){
					allBarsClear=false;
				}
			}
			
			 if(allBarsClear){

				// セーフ音
				SystemCommon.Sound.StopSE( "SE_MINIGAME_GUILLOTINE_OK", 0f);
				SystemCommon.Sound.PlaySE( "SE_MINIGAME_GUILLOTINE_OK", -1, 0f, false);

				this.restSuccessCount--;

				// 成功時のエフェクト再生(金庫が光るだけ)
				this.PlaySafeAnimation();

				// クリアチェック
				if(this.restSuccessCount <= 0){

					//ゲーム時間を止める
					this.sw.Stop();
					// Elapsed milliseconds are saved before the stopwatch is reset, so GetPlayTime
					// can still report them.
					this.playTime = this.sw.ElapsedMilliseconds;
					this.sw.Reset();

					// ギロチンを再生
					this.EndGuillotine ();
					this.isGameStart = false;

					// ゲーム終了
					m_Result = true;
					Native.miniGameFinished(true);
					ChangeState (StateParam.GameState.FINISH);
				}
			} else {

				// NG音
				SystemCommon.Sound.StopSE( "SE_MINIGAME_GUILLOTINE_NG", 0f);
				SystemCommon.Sound.PlaySE( "SE_MINIGAME_GUILLOTINE_NG", -1, 0f, false);

				//ギロチンを停止する
				this.EndGuillotine ();
				// A single unclear bar ends the game at once. The game-over animation reports
				// failure and changes to FINISH when its fade completes.
				this.isGameStart = false;

				//ゲーム終了
				this.PlayGameOverAnimation(
					()=>{
						m_Result = false;
						ChangeState (StateParam.GameState.FINISH);
					}
				);
			}
			break;
		default:
			break;
		}
	}
	
	protected override void OnClick(GameObject target) {
	}

	/// <summary>
	/// ギロチン表示・バー伸ばす・ギロチンを回転させる
	/// </summary>
	private void StartGuillotine() {
		exSprite barEx;
		// Each guillotine starts after its own random delay of 0 to 1000 ms, so the three swing
		// out of phase.
		if(param_duration.Length>0){
			SystemCommon.GetInstance().SetTimeout(
				() => {
				
				//guillotine1
					this.guillotine1.renderer.enabled = true;

				this.barOut1.renderer.enabled = true;
				barEx = this.barOut1.GetComponent<exSprite>();
				// Bar width is param_width × BAR_OUT_WIDTH, for example 2.5 × 100 = 250.
				barEx.scale = new Vector2(this.param_width * BAR_OUT_WIDTH, barEx.scale.y);

				// Starts at −42° and ping-pongs to +42°. iTween's time covers one leg, so duration
				// / 2000 seconds per leg makes a full back-and-forth take duration milliseconds:
				// 2000 gives 1 s each way.
				this.guillotine1.transform.localRotation = Quaternion.Euler(0, 0, -GUILLOTINE_ROTATE);
				
				iTween.RotateTo(guillotine1, 
					iTween.Hash(
						"z", GUILLOTINE_ROTATE,
						"time", this.param_duration[0] / 2000f,
						"easetype", iTween.EaseType.easeInOutQuad,
						"looptype", iTween.LoopType.pingPong,
						"onupdate",(Action)(() => {
						// On every tween update the bar moves to the Pos child's world x and keeps
						// its own y and z. This position is what the tap check measures.
						this.barOut1.transform.position = new Vector3(this.guillotinePos1.transform.position.x, this.barOut1.transform.position.y, this.barOut1.transform.position.z);
					})
				));

					
				}, UnityEngine.Random.value*1000 );
			}
			
			if(param_duration.Length>1){
				SystemCommon.GetInstance().SetTimeout(
					() => {
					
					this.guillotine2.renderer.enabled = true;
					this.barOut2.renderer.enabled = true;
					barEx = this.barOut2.GetComponent<exSprite>();
					barEx.scale = new Vector2(this.param_width * BAR_OUT_WIDTH, barEx.scale.y);

					this.guillotine2.transform.localRotation = Quaternion.Euler(0, 0, -GUILLOTINE_ROTATE);
					
					iTween.RotateTo(guillotine2, 
						iTween.Hash(
						"z", GUILLOTINE_ROTATE,
						"time", this.param_duration[1] / 2000f,
						"easetype", iTween.EaseType.easeInOutQuad,
						"looptype", iTween.LoopType.pingPong,
						"onupdate",(Action)(() => {
						this.barOut2.transform.position = new Vector3(this.guillotinePos2.transform.position.x, this.barOut2.transform.position.y, this.barOut2.transform.position.z);
					})
					));
						
				}, UnityEngine.Random.value*1000 );
				}
			
			if(param_duration.Length>2){
				SystemCommon.GetInstance().SetTimeout(
					() => {
					
					this.guillotine3.renderer.enabled = true;
					this.barOut3.renderer.enabled = true;
					barEx = this.barOut3.GetComponent<exSprite>();
					barEx.scale = new Vector2(this.param_width * BAR_OUT_WIDTH, barEx.scale.y);
					
					this.guillotine3.transform.localRotation = Quaternion.Euler(0, 0, -GUILLOTINE_ROTATE);
					
					iTween.RotateTo(guillotine3, 
						iTween.Hash(
						"z", GUILLOTINE_ROTATE,
						"time", this.param_duration[2] / 2000f,
						"easetype", iTween.EaseType.easeInOutQuad,
						"looptype", iTween.LoopType.pingPong,
						"onupdate",(Action)(() => {
						this.barOut3.transform.position = new Vector3(this.guillotinePos3.transform.position.x, this.barOut3.transform.position.y, this.barOut3.transform.position.z);
					})
					));
						
				}, UnityEngine.Random.value*1000 );
				}
		
	}
	
	/// <summary>
	/// ギロチンを停止させる
	/// </summary>
	private void EndGuillotine() {

		// Stops the tweens on all three guillotines whether or not each one was started. The
		// guillotines stay where they stopped, and the bars stop following.
		iTween.Stop(this.guillotine1);
		 iTween.Stop(this.guillotine2);
		 iTween.Stop(this.guillotine3);
	}

	/// <summary>
	/// バーの横の金庫を光らす
	/// </summary>
	private void PlaySafeAnimation() {
		// Stopping any running tween on the safe first lets back-to-back successes restart the
		// flash from the beginning.
		iTween.Stop(this.safe);
		iTween.ValueTo (this.safe, 
		                iTween.Hash ("from", 0.0f,
		                            "to", 1.0f,
		                            "time", 0.2f,
		                            "easetype", iTween.EaseType.easeOutBounce,
		                            "onupdate",(Action<float>)((nowValue) => {
			// As nowValue goes from 0 to 1, the scale grows from 0.5 to 2.0 and the safe fades in,
			// while the bar frame flash peaks at half alpha.
			this.safeEx.scale = new Vector2 (0.5f+1.5f*nowValue, 0.5f+1.5f*nowValue);
			this.safeEx.color = new Color (1f, 1f, 1f, nowValue);
			this.barFrameFlashEx.color = new Color (1f, 1f, 1f, nowValue*0.5f);
		}), "oncomplete",(Action)(() => {
			// This second tween has an empty update and only serves as a 0.4 s hold before the
			// reset.
			iTween.ValueTo (this.safe, 
			                iTween.Hash ("from", 0.0f,
			            "to", 1.0f,
			                             "time", 0.4f,
			                             "onupdate",(Action)(() => {
			}), 
			                "oncomplete",(Action)(() => {
				// Puts the safe back to its resting scale and makes both flashes invisible again.
				this.safeEx.scale = this.safeBaseVector2;
				this.safeEx.color = new Color (1f, 1f, 1f, 0f);
				this.barFrameFlashEx.color = new Color (1f, 1f, 1f, 0f);
			})
			                
			                )
			);
		})
		                            
		                            )
		);
	}

	/// <summary>
	/// 失敗した場合に背景を赤くする
	/// </summary>
	private void PlayGameOverAnimation(Action endCall) {
		
		// Failure is reported and the stopwatch is reset before the fade starts, so no play time
		// is kept for a loss.
		Native.miniGameFinished (false);
		this.sw.Reset();
		
		iTween.ValueTo (this.bg, 
		                iTween.Hash ("from", 0.0f,
		             "to", 1.0f,
		             "delay", 0.2f,
		             "time", 0.8f,
		             "easetype", iTween.EaseType.easeOutBack,
		             "onupdate",(Action<float>)((nowValue) => {
			// Green and blue fall as nowValue rises, so after the 0.2 s delay the background turns
			// from white to red.
			this.bgEx.color = new Color(1f, 1-nowValue, 1-nowValue, 1f);
		}), "oncomplete",(Action)(() => {
			// endCall runs only once the fade has completed.
			endCall();
		})
		                
		                )
		);
	}
	
	
	/// <summary>
	/// ゲームの時間をはかる開始
	/// </summary>
	public void StartStopWatch() {
		//計測開始
		this.sw.Start();
	}
	
	/// <summary>
	/// ゲームをクリアした時間を取得する
	/// </summary>
	public string GetPlayTime(){
		// ゲームの時間を取得する
		double seconds = this.playTime / 1000d;
		
		// Converts milliseconds to seconds with two decimals: 12340 ms gives "12.34".
		return string.Format ("{0:0.00}", seconds);
	}
	
	protected override int GetType() {
		return MiniGame2Main.GAME_TYPE;
	}
}
