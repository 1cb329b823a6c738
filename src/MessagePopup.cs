/*
 * Shows message popups built from prefabs in Resources. Init records a camera and scale under a
 * name. ShowAutoClose, Show and ShowTwoBtn look that record up and return at once if it is already
 * showing; otherwise they place a popup and a colored filter relative to the camera, fill in text
 * and button sprites, and grow the popup in with iTween. Auto-close popups tear themselves down
 * after a timer, while button popups store a teardown action per button object name for OnTouch to
 * run. Teardown destroys both objects and deletes the named record, so Init must run again before
 * that name is shown next.
 */
using UnityEngine;
using System;
using System.Collections.Generic;

public class MessagePopupManager : Singleton<MessagePopupManager>
{
	#region プロパティ
	
	// ポップアップ情報のディクショナリ
	private Dictionary<string, MessagePopup> messagePopupCache = new Dictionary<string, MessagePopup>();
	
	// ボタンイベントのディクショナリ
	private Dictionary<string, Action> btnEventAction = new Dictionary<string, Action>();
	
	// フィルター色
	public static Color gray = new Color(0.15f, 0.15f, 0.15f, 0.78f);
	/// <summary>
	/// clear is fully transparent white, for a filter that is created but not visible.
	/// </summary>
	public static Color clear = new Color(1.0f, 1.0f, 1.0f, 0.0f);
	
	#endregion
	
	#region メソッド
	
	/// <summary>
	/// 初期化
	/// </summary>
	/// <param name="camera">使用するカメラ</param>
	/// <returns></returns>
	public MessagePopupManager Init(string name, Camera camera, float scale = 1)
	{
		// An existing record is kept, so a repeat Init before the popup closes leaves the first
		// camera and scale in effect.
		if (messagePopupCache.ContainsKey(name) == false)
		{
			messagePopupCache.Add(name, new MessagePopup(camera, scale));
		}
		
		// Returning this lets a call chain straight into a show method.
		return this;
	}

	/// <summary>
	/// Ok(自動で閉じる) ポップアップの作成
	/// </summary>
	/// <param name="param">パラメータ</param>
	public void ShowAutoClose(Dictionary<string, object> param, Color filterColor)
	{
		// name, message, time and callback are required keys and throw KeyNotFoundException when
		// absent; the callback value itself may be null.
		string name = Convert.ToString(param["name"]);
		string message = Convert.ToString(param["message"]);
		float closeTime = (float)Convert.ToDouble(param["time"]);
		Action callback = param["callback"] as Action;
		Action onComplete = param.ContainsKey("oncomplete") ? param["oncomplete"] as Action : null;
		// parent is looked up by object name with GameObject.Find and stays null when nothing
		// matches, which leaves the popup at the scene root.
		GameObject parent = param.ContainsKey("parent") ? GameObject.Find(Convert.ToString(param["parent"])) : null;
		float posY = param.ContainsKey("posY") ? (float)Convert.ToDouble(param["posY"]) : 0.0f;
		
		// Throws KeyNotFoundException unless Init was called for this name.
		MessagePopup messagePopup = this.messagePopupCache[name];
		
		// 表示中なら戻る
		if (messagePopup.IsShow)
		{
			return;
		}
		
		// The flag is set before any object is built, so a second call in the same frame is
		// already refused.
		messagePopup.IsShow = true;
		
		// カメラ取得
		Camera camera = messagePopup.Camera;
		float scale = messagePopup.Scale;
		
		GameObject popup = UnityEngine.Object.Instantiate(Resources.Load("Models/Popup/PopupBtnNone") as GameObject) as GameObject;
		if (parent)
		{
			popup.transform.parent = parent.transform;
		}
		popup.name = name + "Popup";
		// Example: a camera at y 0 with posY 20 puts the popup at y 120, while the filter stays at
		// y 100; both keep the camera's x.
		popup.transform.position = new Vector3(camera.transform.position.x, camera.transform.position.y + 100.0f + posY, -450.0f);
		// The popup starts at zero scale, so nothing shows until the grow animation's first
		// update.
		popup.transform.localScale = Vector3.zero;
		
		GameObject filter = UnityEngine.Object.Instantiate(Resources.Load("Models/Popup/Filter") as GameObject) as GameObject;
		filter.name = name + "Filter";
		filter.transform.position = new Vector3(camera.transform.position.x, camera.transform.position.y + 100.0f, -400.0f);
		// filterColor sets the backdrop tint, such as gray or clear from this class.
		filter.GetComponent<exSprite>().color = filterColor;
		
		GameObject bgObj = popup.transform.FindChild("Bg").gameObject;
		exSpriteBorder border = bgObj.GetComponent<exSpriteBorder>();
		float changeValue = 0.0f;
		if (param.ContainsKey("width"))
		{
			border.width = Convert.ToInt32(param["width"]);
		}
		if (param.ContainsKey("height"))
		{
			// changeValue is the old height minus the new one; 200 to 160 gives 40.
			changeValue = border.height - Convert.ToInt32(param["height"]);
			border.height = Convert.ToInt32(param["height"]);
		}
		
		GameObject messageObj = bgObj.transform.FindChild("Message").gameObject;
		TextMesh messageTextMesh = messageObj.GetComponent<TextMesh>();
		messageTextMesh.text = message;

		// 拡大アニメーション開始
		iTween.ValueTo(popup, iTween.Hash(
			"from", 0.0f,
			"to", 1.0f,
			"ignoretimescale", true,
			"time", 0.15f,
			"easetype", iTween.EaseType.linear,
			"onupdate", (Action<float>)((float nowValue) =>
		                            {
				// Width follows 1-(v-1)^2 and height follows v^2, both times scale. At v 0.5 that
				// is 0.75 and 0.25, so the popup widens faster than it grows tall, and both reach
				// scale when v reaches 1.
				popup.transform.localScale = new Vector3((1.0f - ((nowValue - 1.0f) * (nowValue - 1.0f))) * scale, nowValue * nowValue * scale, 1.0f);
			}),
			"oncomplete", (Action)(() =>
			                       {
				if(onComplete != null)
				{
					// onComplete runs when the 0.15 second grow ends; ignoretimescale keeps the
					// animation running even when Time.timeScale is 0.
					onComplete();
				}
				
				// The popup closes after closeTime whether or not a callback is given.
				{
					// 一定時間後に縮小→消滅
					SystemCommon.GetInstance().SetTimeout (() =>
					          {
						// The timer is started only after the grow finishes, so closeTime is
						// counted from the end of the animation; the caller's callback runs before
						// teardown.
						if(callback != null)
						{
							callback();
						}
						
						// Textを初期化
						messageTextMesh.fontSize = 0;
						messageTextMesh.text = string.Empty;
						
						// 一時的に非表示
						popup.SetActive(false);
						filter.SetActive(false);
						
						// 処理後にポップアップ削除
						UnityEngine.Object.Destroy(popup);
						UnityEngine.Object.Destroy(filter);
						
						// ポップアップ情報削除
						if (messagePopupCache.ContainsKey(name))
						{
							// Removing the record is what allows this name to be shown again,
							// after a fresh Init.
							messagePopupCache.Remove(name);
						}
					}, closeTime);
				}
			})
		));
	}

	/// <summary>
	/// Ok ポップアップの作成
	/// </summary>
	/// <param name="param">パラメータ</param>
	public void Show(Dictionary<string, object> param, Color filterColor)
	{
		// Unlike ShowAutoClose, closing has no timer and waits for OnTouch with the button's
		// object name.
		string name = Convert.ToString(param["name"]);
		string message = Convert.ToString(param["message"]);
		// btn names both the sprite in the button atlas and part of the button's object name.
		string btn = Convert.ToString(param["btn"]);
		Action callback = param["callback"] as Action;
		Action onComplete = param.ContainsKey("oncomplete") ? param["oncomplete"] as Action : null;
		GameObject parent = param.ContainsKey("parent") ? GameObject.Find(Convert.ToString(param["parent"])) : null;
		
		MessagePopup messagePopup = this.messagePopupCache[name];
		
		// 表示中なら戻る
		if (messagePopup.IsShow)
		{
			return;
		}
		
		messagePopup.IsShow = true;
		
		// カメラ取得
		Camera camera = messagePopup.Camera;
		float scale = messagePopup.Scale;
		
		GameObject popup = UnityEngine.Object.Instantiate(Resources.Load("Models/Popup/PopupBtnOne") as GameObject) as GameObject;
		if (parent)
		{
			popup.transform.parent = parent.transform;
		}
		popup.name = name + "Popup";
		popup.transform.position = new Vector3(camera.transform.position.x, camera.transform.position.y + 100.0f, -450.0f);
		popup.transform.localScale = Vector3.zero;
		
		GameObject filter = UnityEngine.Object.Instantiate(Resources.Load("Models/Popup/Filter") as GameObject) as GameObject;
		filter.name = name + "Filter";
		filter.transform.position = new Vector3(camera.transform.position.x, camera.transform.position.y + 100.0f, -400.0f);
		filter.GetComponent<exSprite>().color = filterColor;

		GameObject bgObj = popup.transform.FindChild("Bg").gameObject;
		exSpriteBorder border = bgObj.GetComponent<exSpriteBorder>();
		float changeValue = 0.0f;
		if (param.ContainsKey("width"))
		{
			border.width = Convert.ToInt32(param["width"]);
		}
		if (param.ContainsKey("height"))
		{
			changeValue = border.height - Convert.ToInt32(param["height"]);
			border.height = Convert.ToInt32(param["height"]);
		}
		
		GameObject messageObj = bgObj.transform.FindChild("Message").gameObject;
		TextMesh messageTextMesh = messageObj.GetComponent<TextMesh>();
		messageTextMesh.text = message;
		
		// ボタン名 + 画像名
		string imgName = string.Format("{0}_{1}", name, btn);
		GameObject btnObj = popup.transform.FindChild("Btn").gameObject;
		// Example: name err and btn ok give the object name err_okBtn, which is the key OnTouch
		// must receive to close this popup.
		btnObj.name = imgName + "Btn";
		// ボタンを変更に合わせてずらす
		if (changeValue != 0.0f)
		{
			// Shifts the button by half the height change; shrinking from 200 to 160 moves it up
			// 20.
			btnObj.transform.localPosition = new Vector3(btnObj.transform.localPosition.x, btnObj.transform.localPosition.y + changeValue / 2.0f, btnObj.transform.localPosition.z);
		}
		
		GameObject btnImgObj = btnObj.transform.FindChild("BtnImg").gameObject;
		btnImgObj.name = imgName + "Img";
		exSprite exSprite = btnImgObj.GetComponent<exSprite>();
		exAtlas exAtlas = exSprite.atlas;
		// Looks up the sprite named btn in the atlas the prefab already uses.
		exSprite.SetSprite(exAtlas, exAtlas.GetIndexByName(btn), false);
		// 拡大アニメーション開始
		iTween.ValueTo(popup, iTween.Hash(
			"from", 0.0f,
			"to", 1.0f,
			"ignoretimescale", true,
			"time", 0.15f,
			"easetype", iTween.EaseType.linear,
			"onupdate", (Action<float>)((float nowValue) =>
		                            {
				popup.transform.localScale = new Vector3((1.0f - ((nowValue - 1.0f) * (nowValue - 1.0f))) * scale, nowValue * nowValue * scale, 1.0f);
			}),
			"oncomplete", (Action)(() =>
			                       {
				if(onComplete != null)
				{
					onComplete();
				}
			})
		));
		
		// Assigning through the indexer replaces any earlier action stored under the same object
		// name.
		btnEventAction[btnObj.name] = () =>
		{
			if(callback != null)
			{
				callback();
			}
			
			messageTextMesh.fontSize = 0;
			messageTextMesh.text = string.Empty;
			
			// 一時的に非表示
			popup.SetActive(false);
			filter.SetActive(false);
			
			// 処理後にポップアップ削除
			UnityEngine.Object.Destroy(popup);
			UnityEngine.Object.Destroy(filter);
			
			// ポップアップ情報削除
			if (messagePopupCache.ContainsKey(name))
			{
				messagePopupCache.Remove(name);
			}
			
			// ボタンイベント情報削除
			if (btnEventAction.ContainsKey(btnObj.name))
			{
				btnEventAction.Remove(btnObj.name);
			}
		};
	}

	/// <summary>
	/// 2つボタンありポップアップの作成
	/// </summary>
	/// <param name="param">パラメータ</param>
	public void ShowTwoBtn(Dictionary<string, object> param, Color filterColor)
	{
		var name = Convert.ToString(param["name"]);
		var message = Convert.ToString(param["message"]);
		var btnOne = Convert.ToString(param["btn1"]);
		var btnTwo = Convert.ToString(param["btn2"]);
		var callbackOne = param["callback1"] as Action;
		var callbackTwo = param["callback2"] as Action;
		// Unlike the other show methods, oncomplete is a required key here, and there is no
		// parent, width or height option.
		var onComplete = param["oncomplete"] as Action;

		MessagePopup messagePopup = this.messagePopupCache[name];
		
		// 表示中なら戻る
		if (messagePopup.IsShow)
		{
			return;
		}
		
		messagePopup.IsShow = true;
		
		// カメラ取得
		Camera camera = messagePopup.Camera;
		float scale = messagePopup.Scale;
		
		GameObject popup = UnityEngine.Object.Instantiate(Resources.Load("Models/Popup/PopupBtnTwo") as GameObject) as GameObject;
		// Unlike the others, the popup and filter keep their prefab names.
		popup.transform.position = new Vector3(camera.transform.position.x, camera.transform.position.y + 100.0f, -450.0f);
		popup.transform.localScale = Vector3.zero;
		
		GameObject filter = UnityEngine.Object.Instantiate(Resources.Load("Models/Popup/Filter") as GameObject) as GameObject;
		filter.transform.position = new Vector3(camera.transform.position.x, camera.transform.position.y + 100.0f, -400.0f);
		filter.GetComponent<exSprite>().color = filterColor;
		
		GameObject messageObj = popup.transform.FindChild("Bg/Message").gameObject;
		TextMesh messageTextMesh = messageObj.GetComponent<TextMesh>();
		messageTextMesh.text = message;

		// ボタン名 + 画像名
		string imgNameOne = string.Format("{0}_{1}", name, btnOne);
		// Both buttons follow the naming used in Show, for example name_btn1Btn and name_btn1Img
		// for the first button.
		GameObject btn1Obj = popup.transform.FindChild("Btn1").gameObject;
		btn1Obj.name = imgNameOne + "Btn";
		GameObject btn1ImgObj = btn1Obj.transform.FindChild("Btn1Img").gameObject;
		btn1ImgObj.name = imgNameOne + "Img";
		exSprite exSpriteOne = btn1ImgObj.GetComponent<exSprite>();
		exAtlas exAtlasOne = exSpriteOne.atlas;
		exSpriteOne.SetSprite(exAtlasOne, exAtlasOne.GetIndexByName(btnOne), false);
		
		// ボタン名 + 画像名
		string imgNameTwo = string.Format("{0}_{1}", name, btnTwo);
		GameObject btn2Obj = popup.transform.FindChild("Btn2").gameObject;
		btn2Obj.name = imgNameTwo + "Btn";
		GameObject btn2ImgObj = btn2Obj.transform.FindChild("Btn2Img").gameObject;
		btn2ImgObj.name = imgNameTwo + "Img";
		exSprite exSpriteTwo = btn2ImgObj.GetComponent<exSprite>();
		exAtlas exAtlasTwo = exSpriteTwo.atlas;
		exSpriteTwo.SetSprite(exAtlasTwo, exAtlasTwo.GetIndexByName(btnTwo), false);
		
		// 拡大アニメーション開始
		iTween.ValueTo(popup, iTween.Hash(
			"from", 0.0f,
			"to", 1.0f,
			"time", 0.15f,
			"ignoretimescale", true,
			"easetype", iTween.EaseType.linear,
			"onupdate", (Action<float>)((float nowValue) =>
		                            {
				popup.transform.localScale = new Vector3((1.0f - ((nowValue - 1.0f) * (nowValue - 1.0f))) * scale, nowValue * nowValue * scale, 1.0f);
			}),
			"oncomplete", (Action)(() =>
			                       {
				if(onComplete != null)
				{
					onComplete();
				}
			})
		));
		
		// Each button's action removes both button entries, so the other button cannot fire after
		// the popup is gone.
		btnEventAction[btn1Obj.name] = () => {
			if(callbackOne != null)
			{
				callbackOne();
			}
			
			messageTextMesh.fontSize = 0;
			messageTextMesh.text = string.Empty;
			
			// 一時的に非表示
			popup.SetActive(false);
			filter.SetActive(false);
			
			// 処理後にポップアップ削除
			UnityEngine.Object.Destroy(popup);
			UnityEngine.Object.Destroy(filter);
			
			// ポップアップ情報削除
			if (messagePopupCache.ContainsKey(name))
			{
				messagePopupCache.Remove(name);
			}
			
			// ボタンイベント情報削除
			if (btnEventAction.ContainsKey(btn1Obj.name))
			{
				btnEventAction.Remove(btn1Obj.name);
			}
			if (btnEventAction.ContainsKey(btn2Obj.name))
			{
				btnEventAction.Remove(btn2Obj.name);
			}
		};
		
		// If btn1 and btn2 are equal, both objects share one name and this assignment replaces the
		// first button's action.
		btnEventAction[btn2Obj.name] = () => {
			if(callbackTwo != null)
			{
				callbackTwo();
			}
			
			messageTextMesh.fontSize = 0;
			messageTextMesh.text = string.Empty;
			
			// 一時的に非表示
			popup.SetActive(false);
			filter.SetActive(false);
			
			// 処理後にポップアップ削除
			UnityEngine.Object.Destroy(popup);
			UnityEngine.Object.Destroy(filter);
			
			// ポップアップ情報削除
			if (messagePopupCache.ContainsKey(name))
			{
				messagePopupCache.Remove(name);
			}
			
			// ボタンイベント情報削除
			if (btnEventAction.ContainsKey(btn1Obj.name))
			{
				btnEventAction.Remove(btn1Obj.name);
			}
			if (btnEventAction.ContainsKey(btn2Obj.name))
			{
				btnEventAction.Remove(btn2Obj.name);
			}
		};
	}
	
	/// <summary>
	/// タッチイベントを実行
	/// </summary>
	/// <param name="targetName">イベントに結びつける対象名</param>
	public void OnTouch(string targetName)
	{
		// Names with no stored action are ignored, so any object name can be passed.
		if (btnEventAction.ContainsKey(targetName))
		{
			Action eventAction = btnEventAction[targetName];
			if(eventAction != null)
			{
				eventAction();
			}
		}
	}
	#endregion
}

// ポップアップクラス
internal class MessagePopup
{
	#region プロパティ
	
	// カメラ
	private Camera camera;
	public Camera Camera
	{
		get { return camera; }
		set { camera = value; }
	}
	
	// スケール
	private float scale;
	public float Scale
	{
		get { return scale; }
		set { scale = value; }
	}
	
	// 表示フラグ
	private bool isShow;
	/// <summary>
	/// Set true by each show method before building; the manager does not set it back and discards
	/// the record on close instead.
	/// </summary>
	public bool IsShow
	{
		get { return isShow; }
		set { isShow = value; }
	}
	
	#endregion
	
	#region メソッド
	
	/// <summary>
	/// コンストラクタ
	/// </summary>
	public MessagePopup()
	{
	}
	
	/// <summary>
	/// コンストラクタ
	/// </summary>
	public MessagePopup(Camera camera, float scale)
	{
		// Init uses this constructor, and IsShow starts false.
		this.camera = camera;
		this.scale = scale;
	}
	#endregion
}
