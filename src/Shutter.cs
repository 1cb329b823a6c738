/*
 * Slides two sprite panels vertically to cover or reveal the view of an orthographic camera. Init
 * must run first: it centres the object on the camera, sizes both panels as squares as wide as the
 * view, and places them at the open positions. Open and Close tween a shared factor that scales
 * MOVE_RANGE, where 0 means both panels meet at the centre and 1 means fully apart. Opened and
 * Closed snap the panels to those end positions.
 */
using UnityEngine;

public class Shutter : Singleton<Shutter> {
	private const float MOVE_RANGE = 800f; // 上下にスライドさせる量.

	// カメラ.
	public Camera _camera;

	// スライドさせるシャッター(起動した際の位置が閉じた位置となる).
	public GameObject up;
	public GameObject down;

	// カメラの幅高さ
	private float _screenX;
	private float _screenY;

	void Start() {}
	void Update() {}
	
	// メンバ変数の初期化
	public Shutter Init()
	{
		// 画面サイズから調整
		_screenY = _camera.orthographicSize;
		_screenX = _screenY * _camera.pixelWidth / _camera.pixelHeight;
		this.transform.position = new Vector3(_camera.transform.position.x, _camera.transform.position.y, 0);
		
		// シャッター初期化
		this.up.transform.localPosition = new Vector3(this.up.transform.localPosition.x, MOVE_RANGE, this.up.transform.localPosition.z);
		this.down.transform.localPosition = new Vector3(this.down.transform.localPosition.x, -MOVE_RANGE, this.down.transform.localPosition.z);

		// シャッターサイズ初期化（正方形にマッチするサイズにする）
		float width = _screenX * 2;
		exSprite upSprite = this.up.GetComponent<exSprite>();
		// Scaling both axes by the same width keeps the panel square; at a half-width of 8.89 each
		// panel is 17.78 units wide and tall.
		upSprite.scale = new Vector2(width / upSprite.width, width / upSprite.height);
		exSprite downSprite = this.down.GetComponent<exSprite>();
		downSprite.scale = new Vector2(width / downSprite.width, width / downSprite.height);
		
		return this;
	}
	
	// シャッター開く
	public void Open(float time, System.Action onComplete)
	{
		iTween.ValueTo(this.gameObject, iTween.Hash(
			"from"			, 0f,
			"to"			, 1f,
			"time"			, time, 
			"easetype"		, iTween.EaseType.easeInQuad,
			"onupdate"		, (System.Action<float>)((nowValue) => {
				// At nowValue 0.5 the upper panel sits at local y 400 and the lower at -400,
				// halfway between closed and open.
				this.up.transform.localPosition = new Vector3(this.up.transform.localPosition.x, MOVE_RANGE * nowValue, this.up.transform.localPosition.z);
				this.down.transform.localPosition = new Vector3(this.down.transform.localPosition.x, -MOVE_RANGE * nowValue, this.down.transform.localPosition.z);
			}),
			"oncomplete"	, onComplete
		)
		);
	}
	
	// シャッターが開き終わった後処理
	public void Opened()
	{
		this.up.transform.localPosition = new Vector3(this.up.transform.localPosition.x, MOVE_RANGE, this.up.transform.localPosition.z);
		this.down.transform.localPosition = new Vector3(this.down.transform.localPosition.x, -MOVE_RANGE, this.down.transform.localPosition.z);
	}
	
	// シャッター閉じる
	public void Close(float time, System.Action onComplete)
	{
		// The sound and the 0.5-second vertical shake start only after the slide finishes; the
		// caller's onComplete is handed to the shake, so it fires after both.
		iTween.ValueTo(this.gameObject, iTween.Hash(
			"from"			, 1f,
			"to"			, 0f,
			"time"			, time, 
			"easetype"		, iTween.EaseType.linear,
			"onupdate"		, (System.Action<float>)((nowValue) => {
				this.up.transform.localPosition = new Vector3(this.up.transform.localPosition.x, MOVE_RANGE * nowValue, this.up.transform.localPosition.z);
				this.down.transform.localPosition = new Vector3(this.down.transform.localPosition.x, -MOVE_RANGE * nowValue, this.down.transform.localPosition.z);
			}),
			"oncomplete"	, (System.Action)(() => {
				// 閉じる時に SE を再生する
				SystemCommon.Sound.PlaySE("SE_MINIGAME_CLOSE");
				
				// oncomplete の完了前に振動
				iTween.ShakePosition(this.gameObject,
				                     iTween.Hash(
					"y", 20f,
					"time", 0.5f,
					"looptype", iTween.LoopType.none,
					"oncomplete", onComplete
					)
				);
			})
		)
		);
	}
	
	// シャッターが閉じ終わった後処理
	public void Closed()
	{
		// Local y 0 for both panels is the closed position that the Close tween ends on.
		this.up.transform.localPosition = new Vector3(this.up.transform.localPosition.x, 0f, this.up.transform.localPosition.z);
		this.down.transform.localPosition = new Vector3(this.down.transform.localPosition.x, 0f, this.down.transform.localPosition.z);
	}
}
