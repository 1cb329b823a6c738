/*
 * Drives an enemy sprite that grows while it is active. Each frame its scale rises by an
 * accelerating step, its Y drops in proportion, it wobbles by a sum of sines, and a red overlay
 * pulses harder as it grows. The shake layer runs once the scale reaches its maximum. Back spawns
 * a hit effect, shrinks the sprite and resets the growth speed; Win fades the sprite out and
 * Defeated stops it at once. Init must run before Update or Back, because it finds the sprite, the
 * red overlay and the shake.
 */
using UnityEngine;

public class ZombiBehaviour : MonoBehaviour {

	// Zombi倍率定義
	private const float SCALE_MIN				= 1.5f;
	private const float SCALE_MAX				= 3.0f;

	private const float SPEED_MIN				= 0.1f;
	private const float SPEED_MAX				= 0.25f;

	// Zombi初期値定義
	private const float SPEED_INIT				= 0.002f;
	private const float ACCELERATION_INIT		= 0.0004f;

	// Zombi位置定義
	private const float POSITION_Y_START		= -100.0f;
	private const float POSITION_Y_OFFSET		= -600.0f;

	// Zombi回転定義
	private const float ROTATION_BASE			= 3;

	// 攻撃を受けたときの反応定義
	private const float ATTACK_SCALE_BASE		= 60.0f;

	// 画面サイズ変更の基準
	private const float BASE_WINDOW_WIDTH = 640;

	/// <summary>
	/// Zombi状況定義
	/// </summary>
	// Zombiゲーム状態
	public bool isActive			= false;

	// Zombi位置・倍率
	private float positionYCurrent;
	/// <summary>
	/// The scale grows by scaleSpeed every frame, and scaleSpeed itself grows by scaleAcceleration
	/// up to 0.25. Growth is therefore per frame, not per second.
	/// </summary>
	private float scaleCurrent		= SCALE_MIN;
	private float scaleSpeed		= 0.001f;
	private float scaleAcceleration	= 0.0004f;
	private float rotationCurrent;

	// シェイク倍率
	private float scaleRate;

	// Zombi画像
	private exSprite sprite;

	// 赤画像
	private exSprite red;

	// 倍率用
	private float timerCurrent;


	// シェイク
	public Shake m_Shake;
	
	private void Start() {
	}
	
	/// <summary>
	/// Zombi初期化
	/// </summary>
	public void Init() {
		// ゲームスピードの復帰
		Time.timeScale = SystemSetting.TimeScale;

		// Ratio of the real screen width to the 640 design width; Back uses it to size the hit
		// effect.
		scaleRate = (1.0f / BASE_WINDOW_WIDTH) * UnityEngine.Screen.width;

		// シェイク設定
		m_Shake = GameObject.Find( "GameLayer/ShakeLayer" ).GetComponent<Shake>();
		positionYCurrent = POSITION_Y_START;
		sprite = gameObject.GetComponent<exSprite>();
		red = GameObject.Find( "GameLayer/ShakeLayer/GamePos/Bg/Red" ).GetComponent<exSprite>();

		// 初期表示
		ReDraw();
	}
	
	/// <summary>
	/// Zombi更新
	/// </summary>
	private void Update() {
		// Zombi無効のときには何もしない
		if( !isActive ) {
			// While inactive, the scale, position and overlay stay as they were last drawn.
			return;
		}
		
		// Zombiの拡大
		scaleCurrent = Mathf.Min(scaleCurrent + scaleSpeed, SCALE_MAX);
		scaleSpeed = Mathf.Min(scaleSpeed + scaleAcceleration, SPEED_MAX);
		// 0 at scale 1.5 and 1 at the 3.0 maximum. For example, scale 2.25 gives 0.5, so Y = -100
		// - 300 = -400.
		float scaleRatio = (scaleCurrent - SCALE_MIN) / (SCALE_MIN);
		positionYCurrent = POSITION_Y_START + POSITION_Y_OFFSET * scaleRatio;

		// 回転
		rotationCurrent = GenerateRotation() * ROTATION_BASE;

		// 再描画
		ReDraw();

		// 実行
		if( scaleRatio >= 1) {
			// Activate or Inactivate is called every active frame, so shaking tracks whether the
			// scale is at its maximum.
			m_Shake.Activate();
		}
		else {
			m_Shake.Inactivate();
		}

		//--------------------------//
		// 赤ゲージ変形
		//--------------------------//
		{
			// Millisecond/500 spans 0 to just under 2 radians, so pulse stays between 0 and 1.
			// Alpha therefore peaks at 2/3 when scaleRatio is 1.
			float pulse = Mathf.Sin(System.DateTime.Now.Millisecond / 500.0f );
			red.color = new Color(1, 1, 1, pulse * scaleRatio * 2.0f / 3.0f);
		}
	}
	
	/// <summary>
	/// Zombiはね返す動き
	/// </summary>
	private float GenerateRotation() {
		// タイマー回転
		timerCurrent = System.DateTime.Now.Millisecond;
		float r0 = 1;
		float r1 = 1;
		float r2 = 1;
		// Sines with periods of 1000, 500 and about 332 ms of the current second. Their sum is at
		// most 3 in size, so the rotation stays within 9 degrees either way.
		return (r0 * Mathf.Sin(timerCurrent / 500.0f * Mathf.PI)
		      + r1 * Mathf.Sin(timerCurrent / 250.0f * Mathf.PI)
		      + r2 * Mathf.Sin(timerCurrent / 166.0f * Mathf.PI));
	}

	/// <summary>
	/// 少しの間サイズを小さくする
	/// </summary>
	/// <param name="attackPoint">攻撃位置</param>
	public void Back(Vector3 attackPoint) {
		// 攻撃エフェクト生成
		GameObject attackObj = Instantiate(Resources.Load("Attack") as GameObject) as GameObject;
		Debug.Log(scaleRate);
		// The effect is 60 units multiplied by scaleRate; for example, a 1024-pixel-wide screen
		// gives 96.
		attackObj.transform.localScale = new Vector3(ATTACK_SCALE_BASE * scaleRate, ATTACK_SCALE_BASE * scaleRate, ATTACK_SCALE_BASE * scaleRate);
		attackObj.transform.position = new Vector3(attackPoint.x, attackPoint.y, attackObj.transform.position.z);
		attackObj.SetActive (true);
		// SetTimeout destroys the effect later, so each hit leaves no object behind.
		SystemCommon.GetInstance().SetTimeout(() => {
			Destroy(attackObj);
		}, 500);

		// 打撃>の減速
		float shrinkAmount = 0.5f;
		// Growth falls back to its start speed and acceleration. The scale shrinks by 0.5 but not
		// below 1.5; for example, 3.0 becomes 2.5 and 1.8 becomes 1.5.
		scaleSpeed = SPEED_INIT;
		scaleAcceleration = ACCELERATION_INIT;
		scaleCurrent = Mathf.Max (scaleCurrent - shrinkAmount, SCALE_MIN);
	}

	/// <summary>
	/// Zombiのやられる演出
	/// </summary>
	public void Defeated(System.Action callback) {
		// Stops updating at once and calls the callback straight away, without a fade.
		Inactivate();

		if(callback != null) {
			callback();
		}
	}

	/// <summary>
	/// Zombiの消える演出
	/// </summary>
	public void Win(System.Action callback) {
		// A zombie that is already inactive is ignored, so the callback fires only for an active
		// one.
		if(!isActive) {
			return;
		}

		Inactivate();

		// After a 1 s delay, alpha fades from 1 to 0 over 1 s, and the callback runs when the fade
		// completes.
		iTween.ValueTo(gameObject, iTween.Hash(
			"delay", 1.0f, 
			"from", 1.0f,
			"to", 0.0f,
			"time", 1.0f,
			"easetype", iTween.EaseType.easeOutQuart,
			"onupdate", (System.Action<float>)((nowValue) =>{
			sprite.color = new Color(1, 1, 1, nowValue);
		}),
			"oncomplete", (System.Action)(() => {
				if(callback != null) {
					callback();
				}
		})));
	}

	/// <summary>
	/// 座標とサイズを再描画
	/// </summary>
	private void ReDraw() {
		// Applies the state computed in Update. X and Z position are kept, and only Z takes
		// rotationCurrent.
		sprite.scale = new Vector2(scaleCurrent, scaleCurrent);

		// 座標
		transform.localPosition = new Vector3(transform.localPosition.x, positionYCurrent, transform.localPosition.z);

		// 回転
		transform.localRotation = Quaternion.Euler(transform.localRotation.x, transform.localRotation.y, rotationCurrent);
	}
	
	/// <summary>
	/// Zombi有効
	/// </summary>
	public void Activate() {
		isActive = true;
	}
	
	/// <summary>
	/// Zombi無効
	/// </summary>
	public void Inactivate() {
		isActive = false;
	}
}
