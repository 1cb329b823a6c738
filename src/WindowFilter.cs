/*
 * Fades a full-screen exSprite overlay in and out over an orthographic camera. Init must run
 * first: it fetches the sprite, makes it fully transparent, scales it to the view's half extents
 * and centres it on the camera while keeping its own z.
 */
using UnityEngine;

public class WindowFilter : Singleton<WindowFilter> {

	// カメラ.
	public Camera _camera;

	// カメラの幅高さ
	private float _screenX;
	private float _screenY;

	// 本体.
	private exSprite _sprite;

	// Use this for initialization
	void Start () {
	}
	
	// Update is called once per frame
	void Update () {
	}

	// メンバ変数の初期化
	public WindowFilter Init() {
		// スプライトの初期化.
		this._sprite	= this.gameObject.GetComponent<exSprite>();
		this._sprite.color		= new Color(1f, 1f, 1f, 0f);

		// 画面サイズから調整
		_screenY		= _camera.orthographicSize;
		_screenX		= _screenY * _camera.pixelWidth / _camera.pixelHeight;
		// The scale factors are the half extents, orthographicSize and its width counterpart, so
		// how much of the view is covered depends on the sprite's own size.
		this._sprite.scale		= new Vector2(_screenX, _screenY);
		this.transform.position = new Vector3(_camera.transform.position.x, _camera.transform.position.y, this.transform.position.z);
		
		return this;
	}

	// 表示の開始。.
	public void FadeIn(float time, System.Action onComplete) {
		// FadeIn and FadeOut change only the alpha, and SetOpacity sets it directly.
		iTween.ValueTo(this.gameObject, iTween.Hash(
			"from"			, 0f,
			"to"			, 1f,
			"time"			, time, 
			"easetype"		, iTween.EaseType.linear,
			"onupdate"		, (System.Action<float>)((nowValue) => {
				this._sprite.color = new Color(1f, 1f, 1f, nowValue);
			}),
			"oncomplete"	, onComplete
		)
		);
	}

	// 表示の終了完了.
	public void FadeOut(float time, System.Action onComplete) {
		iTween.ValueTo(this.gameObject, iTween.Hash(
			"from"			, 1f,
			"to"			, 0f,
			"time"			, time, 
			"easetype"		, iTween.EaseType.linear,
			"onupdate"		, (System.Action<float>)((nowValue) => {
				this._sprite.color = new Color(1f, 1f, 1f, nowValue);
			}),
			"oncomplete"	, onComplete
		)
		);
	}

	// 不透明度を現在の率へ変更する
	public void SetOpacity(float value) {
		this._sprite.color = new Color(1f, 1f, 1f, value);
	}

}
