/*
 * Plays a reward animation: a box drops and bounces, shakes open, a card spins out, grows and
 * sparkles, an optional popup announces the reward, and the card flies to the on-screen icon
 * matching itemType. Init must run first: it finds the Box, Flash, Card/CardInner, Shine1 and
 * Shine2 children, stores the box's start and landing heights and gives each OrthographicTransform
 * the camera. AnimateBox stores the event data and chains the steps, each taking a callback that
 * starts the next, so they run one after another and the caller's action runs last.
 */
using UnityEngine;
using System;
using System.Collections.Generic;

public class IncentiveManager : MonoBehaviour {
    /// <summary>
    /// Selects the fly-to target in FadeOutCard: c, m or i.
    /// </summary>
    public string itemType { get; set; }
    public string atlasName;
	public Camera _camera;
	private GameObject box;
	private GameObject spark;
	private GameObject card;
	public GameObject cardInner;
	private GameObject shine1;
	private GameObject shine2;
	private OrthographicTransform boxOrt;
	private OrthographicTransform sparkOrt;
	private OrthographicTransform cardOrt;
	private OrthographicTransform cardInnerOrt;
	private OrthographicTransform shine1Ort;
	private OrthographicTransform shine2Ort;

	private float startPosX;
	private float startPosY;
	private float endPosX;
	private float endPosY;

	private float boundRange;
	private bool dropBox;
	private bool showPopup;

	private Dictionary<string, object> eventData;

	void Start() {
	}

	// Update is called once per frame
	void Update() {
	}

	public IncentiveManager Init(bool dropBox, bool showPopup = false) {

		this.dropBox = dropBox;
		this.showPopup = showPopup;

		box = transform.FindChild("Box").gameObject;
		spark = transform.FindChild("Flash").gameObject;
		card = transform.FindChild("Card").gameObject;
		cardInner = card.transform.FindChild("CardInner").gameObject;
		shine1 = transform.FindChild("Shine1").gameObject;
		shine2 = transform.FindChild("Shine2").gameObject;

		boxOrt = box.GetComponent<OrthographicTransform>();
		sparkOrt = spark.GetComponent<OrthographicTransform>();
		cardOrt = card.GetComponent<OrthographicTransform>();
		shine1Ort = shine1.GetComponent<OrthographicTransform>();
		shine2Ort = shine2.GetComponent<OrthographicTransform>();

		// The landing height is 1300 units below wherever the box sits when Init runs.
		startPosX = boxOrt.posX;
		startPosY = boxOrt.posY;
		endPosX = startPosX;
		endPosY = startPosY - 1300;

		//開始位置から終了区置きの反動の振れ幅
		boundRange = 15;

		boxOrt.m_camera = _camera;
		sparkOrt.m_camera = _camera;
		cardOrt.m_camera = _camera;
		shine1Ort.m_camera = _camera;
		shine2Ort.m_camera = _camera;

		return this;
	}

	/// <summary>
	/// With dropBox false the box is placed at its landing height and opening starts after a 0
	/// delay instead of 500 after the bounce. eventData must be set here before OpenIncentivePopup
	/// reads it.
	/// </summary>
	public void AnimateBox (Dictionary<string, object> eventData, Action action){
		this.eventData = eventData;

		if (dropBox) {
			DropBox (() => {
				BoundBox (() => {

					Singleton<SystemCommon>.GetInstance().SetTimeout(()=> {

						OpenBox (() => {
							PopupCard (() => {
								ScaleUpCard (() => {
									ShineCard (() => {
										if (showPopup ){
											OpenIncentivePopup (()=> {
												FadeOutCard (action);

											});
										} else {
											FadeOutCard (action);
										}
									});
								});
							});
						});
					}, 500f );

				});
			});
		} else {
			boxOrt.posY = endPosY;

			Singleton<SystemCommon>.GetInstance().SetTimeout(()=> {

				OpenBox (() => {
					PopupCard (() => {
						ScaleUpCard (() => {
							ShineCard (() => {
								if (showPopup ){
									OpenIncentivePopup (()=> {
										FadeOutCard (action);

									});
								} else {
									FadeOutCard (action);
								}
							});
						});
					});
				});
			}, 0f);
		}
	}
		
	// 箱をドロップさせる
	public void DropBox (Action callback) {
		// 開始角度
		box.transform.rotation = Quaternion.Euler(0, 0, -3);

		float time = 0.3f;
		// The fall stops 35 above landing: from 0 the box falls to −1265, and oncomplete then sets
		// it to −1280, 20 above the −1300 landing, ready for BoundBox.
		float dropRangeY = endPosY - startPosY + 35;

		iTween.ValueTo (box, iTween.Hash (
			"from", 0.0f,
			"to", 1.0f,
			"time", time,
			"easetype", iTween.EaseType.easeInQuad,
			"onupdate", (Action<float>)((nowValue) => {
				boxOrt.posY = startPosY + dropRangeY * nowValue;

			}),
			"oncomplete", (Action<float>)((nowValue) => {
				// ドロップが終わったら反発させる

				boxOrt.posY = endPosY - boundRange + 35;

				SystemCommon.Sound.PlaySE ("BOX_DROP");

				callback();

			})
		));
	}

	// 宝箱をバウンドさせる
	public void BoundBox(Action callback) {
		// Two tweens run together: the MainLayer/Field object shakes while the box settles. The
		// shake factor runs 0 to 4 over 0.14, so sin(π·v)·30 makes two full up-and-down cycles,
		// and the field is put back at its saved origin.
		float rot = 2;
		float time = 0.07f;
		float shakePower = 30;

		float totalShakeTime = time * 2;
		GameObject background = GameObject.Find ("MainLayer/Field" ).gameObject;
		float x = background.transform.position.x;
		float y = background.transform.position.y;
		float z = background.transform.position.z;
		Vector3 origin = new Vector3 (x, y, z);
		Vector3 offset = new Vector3 (0, 0, 0);

		iTween.ValueTo(background, iTween.Hash(
			"from", 0.0f,
			"to", 4.0f,
			"time", totalShakeTime,
			"easetype", iTween.EaseType.linear,
			"onupdate", (Action<float>)((nowValue) => {
				offset.y = Mathf.Sin (Mathf.PI*nowValue) * shakePower;

				background.transform.position = origin + offset;


			}), 
			"oncomplete", (Action<float>)((nowValue) => {

				background.transform.position = origin;
			})
		));

		// The factor runs 1 to 0 over 0.07: box height goes from 5 below landing to 10 above it
		// while tilting from 0 to 2 degrees, then snaps to landing; the tilt is cleared 30 later,
		// just before callback.
		iTween.ValueTo (box, iTween.Hash( 
			"from", 1.0f,
			"to", 0.0f,
			"time", time,
			"easetype", iTween.EaseType.easeOutQuart,
			"onupdate", (Action<float>)((nowValue) => { 
				boxOrt.posY = endPosY - (nowValue * boundRange) + 10;
				box.transform.rotation = Quaternion.Euler(0, 0, (1 - nowValue) * rot);

			}),
			"oncomplete", (Action<float>)((nowValue) => {
				boxOrt.posY = endPosY;

				Singleton<SystemCommon>.GetInstance().SetTimeout(()=> {
					box.transform.rotation = Quaternion.Euler(0, 0, 0);

					callback();
				}, 30f);

			})
		));
	}


	// 宝箱を開ける
	public void OpenBox (Action callback) {
		// After a 0.8 shake about z, the box switches to its BoxOpen sprite and the Flash object
		// is shown.
		iTween.ShakeRotation(box, iTween.Hash(
			"z", 15f,
			"time", 0.8f,
			"oncomplete", (Action)(() => {
				exSprite boxSpr = box.GetComponent<exSprite>();
				exAtlas atlas = boxSpr.atlas;
				boxSpr.SetSprite(atlas, atlas.GetIndexByName("BoxOpen"));

				spark.SetActive (true);

				SystemCommon.Sound.PlaySE ("BOX_OPEN");


				callback ();
			})
		));
	}


	// カードを出現させる
	public void PopupCard(Action callback) {
		card.SetActive (true);
		cardInner.SetActive (true);

		//初期化

		float innerY = 300f;
		Vector3 innerPos = new Vector3 (0f, -innerY, 0f);
		cardInner.transform.localPosition = innerPos;

		// Each Euler angle is offset by +90 and then multiplied by a −90 turn about z, so the net
		// rotation is just the tween angle: the outer card makes one full turn and the inner card
		// two, both ending upright.
		iTween.ValueTo (card, iTween.Hash (
			"from", 0.0f,
			"to", 1.0f,
			"time", 1f,
			"easetype", iTween.EaseType.easeOutQuart,
			"onupdate", (Action<float>)((nowValue) => {
				//外の回転は90度～450度
				card.transform.localRotation = Quaternion.Euler (new Vector3(0, 0, nowValue * 360f + 90)) * Quaternion.AngleAxis(-90, new Vector3(0,0,1));
				//中の回転は90度～810度
				cardInner.transform.localRotation = Quaternion.Euler (new Vector3(0, 0, nowValue * 360f *2 + 90)) * Quaternion.AngleAxis(-90, new Vector3(0,0,1));
				//そしてY座標 -300 → 0
				innerPos.y = -innerY + nowValue * innerY;
				cardInner.transform.localPosition = innerPos;

			}), 
			"oncomplete", (Action)(() => {
				callback();
			})
		));
	}

	// カードを拡大する
	public void ScaleUpCard(Action callback) {
		// A negative x scale mirrors the inner card horizontally while it grows to 4 times size.
		iTween.ScaleTo (cardInner, iTween.Hash (
			"x", -4f,
			"y", 4f,
			"z", 4f,
			"time", 0.3f,
			"oncomplete", (Action)(() => {
				callback();
			})
		));
	}


	// カードをキラキラさせる
	public void ShineCard(Action callback) {
		// The two shines turn half a turn each in opposite directions over 1, the sound plays at
		// the tween's start, and both are hidden again before callback.
		shine1.SetActive (true);
		shine2.SetActive (true);

		iTween.ValueTo (shine1, iTween.Hash (
			"from", 0.0f,
			"to", 1.0f,
			"time", 1f,
			"easetype", iTween.EaseType.linear,
			"onstart", (Action)(() => {
				SystemCommon.Sound.PlaySE ("ITEMGET_1");
			}),				
			"onupdate", (Action<float>)((nowValue) => { 
				//1つは右周りに回転1.8度～180度360度
				shine1.transform.rotation = Quaternion.Euler (new Vector3(0, 0, nowValue * 360f/2));
				//もう1つは左周りに回転-1.8度～-180度（360の場合）
				shine2.transform.rotation = Quaternion.Euler (new Vector3(0, 0, -nowValue * 360f/2));
			}),
			"oncomplete", (Action)(() => {
				shine1.SetActive (false);
				shine2.SetActive (false);

				callback();
			})
		));
	}

	//インセンティブポップアップ
	public void OpenIncentivePopup(System.Action callback){
		var popupName = "IncentivePopup";
		var messagePopupMgr = Singleton<MessagePopupManager>.GetInstance().Init(popupName, _camera, 1);

		var param = new Dictionary<string, object>();
		param.Add("name", popupName);
		param.Add("message", CreateMessageTxt());
		param.Add("time", 2000f);
		param.Add("callback", callback);
		param.Add("height", 80);
		param.Add("posY", -160f);


		messagePopupMgr.ShowAutoClose(param, MessagePopupManager.clear);
	}


	// 箱とカードを消す
	public void FadeOutCard(Action callback) {
		// Box fade and card shrink start together and are not waited for. If itemType is not c, m
		// or i, or its target object is not found, callback runs right away.
		float time = 0.2f;

		exSprite boxSprite = box.GetComponent<exSprite>();
		iTween.ValueTo (box, iTween.Hash ( 
			"from", 1.0f,
			"to", 0,
			"time", time,
			"onupdate", (Action<float>)((nowValue) => { 
				boxSprite.color = new Color (1f, 1f, 1f, nowValue);

			}),
			"oncomplete", (Action)(() => {
				box.SetActive (false);

			})
		));

		iTween.ScaleTo (cardInner, iTween.Hash (
			"x", 0.5f,
			"y", 0.5f,
			"z", 0.5f,
			"time", time,
			"oncomplete", (Action)(() => {
				cardInner.SetActive (false);
			})
		));

		GameObject getItemImg = null;

		switch (itemType) {
		case "c":
			getItemImg = GameObject.Find("CardImg");
			break;

		case "m":
			getItemImg = GameObject.Find("MoneyImg");
			break;

		case "i":
			getItemImg = GameObject.Find("ItemImg");
			break;
		}

		if (getItemImg == null) {
			callback();

			return;
		}

		// Once the card reaches the target icon, shine1 is moved there and scaled from 0 up to the
		// icon's local scale, and callback runs when that finishes.
		Vector3 origin = card.transform.position;

		//位置を変更するので、カードのorthographicTransformを一旦消す。
		Destroy (card.GetComponent<OrthographicTransform> ());

		iTween.ValueTo (card, iTween.Hash (
			"from", origin,
			"to", getItemImg.transform.position,
			"time", time,
			"onupdate", (Action<Vector3>)((nowValue) => { 
				card.transform.position = nowValue;

			}),
			"oncomplete", (Action)(() => {
				//card取得したのキラキラをScaleを戻してアニメーションさせる
				Destroy (shine1.GetComponent<OrthographicTransform> ());
				shine1.SetActive (true);
				shine1.transform.position = getItemImg.transform.position;
				shine1.transform.localScale = Vector3.zero;
				shine1.GetComponent<exSprite>().scale =  new Vector2 (1, 1);

				iTween.ScaleTo (shine1, iTween.Hash (
					"x", getItemImg.transform.localScale.x,
					"y", getItemImg.transform.localScale.y,
					"z", getItemImg.transform.localScale.z,
					"time", 0.2f,
					"oncomplete", (Action)(() => {
						shine1.SetActive (false);

						callback();
					})
				));
			})
		));
	}

	/// <summary>
	/// Reads the kind from "type", or from "et" when "type" is absent; m shows a coin count, i and
	/// c a name and count, t a name only, and any other kind gives an empty string.
	/// </summary>
	private string CreateMessageTxt() {
		string message = string.Empty;
		string type = eventData.ContainsKey("type") ? System.Convert.ToString(eventData["type"]) : System.Convert.ToString(eventData["et"]);

		switch (type) {
		case "m" :
			message = Message.Print("{0}コイン取得！", Convert.ToInt32(eventData["num"]));
			break;
			
		case "i" :
			message = Message.Print("{0}を{1}つ取得！", Convert.ToString(eventData["name"]), Convert.ToInt32(eventData["num"]));
			break;

		case "c" :
			message = Message.Print("{0}を{1}つ取得！", Convert.ToString(eventData["name"]), Convert.ToInt32(eventData["num"]));
			break;
			
		case "t" :
			message = Message.Print("{0}を取得！", Convert.ToString(eventData["name"]));
			break;
		}

		return message;
	}
}
