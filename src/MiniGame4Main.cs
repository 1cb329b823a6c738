/*
 * Runs mini game 4. It registers its Ready, Active and Finish states on a state manager that it
 * owns itself, lines up the game layer, and then starts a round. Starting a round turns the
 * camera, audio listener and light back on, stores the number and enters READY. Base Init calls
 * OnStart only after it has turned those components off.
 */
using UnityEngine;

public class MiniGame4Main : MiniGameBase {
	//ゲーム種別定義
	private const int GAME_TYPE = 1;
	
	/// <summary>
	/// AddState for each state must run before any Change call. OnStart registers them before it
	/// reaches GameStart.
	/// </summary>
	protected StateManager<StateParam.GameState, MiniGame4Main> m_StateManager = new StateManager<StateParam.GameState, MiniGame4Main>();
	
	//状態を変更する
	public void ChangeState(StateParam.GameState state) {
		m_StateManager.Change (state);
	}
	
	public StateParam.GameState GetCurrentStateNo() {
		return m_StateManager.CurrentStateNo;
	}
	
	//起動時処理
	protected override void OnStart() {
		//状態を登録
		m_StateManager.AddState(StateParam.GameState.READY,typeof(MiniGame4_Ready),this);
		m_StateManager.AddState(StateParam.GameState.ACTIVE,typeof(MiniGame4_Active),this);
		m_StateManager.AddState(StateParam.GameState.FINISH,typeof(MiniGame4_Finish),this);

		// GameLayer位置調整
		GameObject.Find( "GameLayer/GamePos" ).transform.localPosition = new Vector3(0, UnityEngine.Screen.height * 640/UnityEngine.Screen.width / 2.0f - 450.0f, 0);

		// 数値を取得
		if (m_SceneManager != null) {
			// Num is the value that base Start parsed from the SceneManager's Param. On the debug
			// path, with no SceneManager, the round starts with 1.
			GameStart(Num);
		}else {
			GameStart(1);
		}
	}
	
	protected override void OnReStart(int num) {
		//ゲームを再開
		GameStart(num);
	}
	
	/// <summary>
	/// This also serves restarts through OnReStart. It re-enables what base Init disabled, and then
	/// switches the state to READY.
	/// </summary>
	public override void GameStart(int num) {
		gameCamera.enabled = true;
		gameCamera.GetComponent<AudioListener>().enabled = true;
		gameLight.enabled = true;

		this.num = num;
		Init(num);
		m_StateManager.Change(StateParam.GameState.READY);
	}
	
	/// <summary>
	/// 初期化
	/// </summary>
	private void Init(int num) {
	}
	
	//更新時処理
	protected override void OnUpdate() {
	}

	//移動処理
	protected override void OnTouch(GameObject target, Vector3 aInputPosition) {

	}
	protected override void OnClick(GameObject target) {
	}
	
	protected override int GetType() {
		return GAME_TYPE;
	}
}
