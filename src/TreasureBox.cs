/*
 * Runs the reveal animation for one treasure box after the player picks it. Init stores the play
 * data and the reward element, and Start points the shine and flash children at the scene's
 * GameCamera. OnTouched chains the steps through completion callbacks: the other boxes slide away,
 * this box moves to the centre and grows, it shakes, it opens, and then the item grows while two
 * shines spin. The reward element reaches the caller's callback 500 ms after that. isTouched makes
 * any later touch a no-op, and Init must run first because _treasureType sets the item's final
 * scale.
 */
using UnityEngine;
using System.Collections.Generic;
using System;

public class TreasureBox : MonoBehaviour {

	exSprite sprite;
	bool isTouched = false;
	Dictionary<string, System.Object> _playData;
	JSONElement _incentive;
	GameObject item;
	GameObject shine1;
	GameObject shine2;
	OrthographicTransform shine1Ort;
	OrthographicTransform shine2Ort;
	GameObject flash;
	OrthographicTransform flashOrt;

	public string _treasureType;

	// Use this for initialization
	void Start () {
		this.sprite = this.gameObject.GetComponent<exSprite>();

		// Shine1, Shine2, Flash and (in OnTouched) Item are child objects that must exist on the
		// box, or FindChild returns null and the .gameObject access throws.
		this.shine1 = transform.FindChild("Shine1").gameObject;
		this.shine2 = transform.FindChild("Shine2").gameObject;

		this.shine1Ort = this.shine1.GetComponent<OrthographicTransform>();
		this.shine2Ort = this.shine2.GetComponent<OrthographicTransform>();

		this.flash = transform.FindChild("Flash").gameObject;
		this.flashOrt = this.flash.GetComponent<OrthographicTransform>();

		GameObject gameCamera = GameObject.Find("GameCamera");
		Camera cam = gameCamera.camera;

		shine1Ort.m_camera = cam;
		shine2Ort.m_camera = cam;
		flashOrt.m_camera = cam;
	}
	
	// Update is called once per frame
	void Update () {
	
	}

	/// <summary>
	/// The dictionary is only referenced here, not read. The "type" string is cached so that
	/// OnTouched can choose the item's final scale without reading the JSON again.
	/// </summary>
	public void Init(ref Dictionary<string, System.Object> playData, JSONElement incentive) {
		this._playData = playData;
		this._incentive = incentive;
		this._treasureType = incentive.getValueString("type");
	}

	public void OnTouched(Dictionary<string, GameObject> boxes, Action<JSONElement> callback) {
		// Guards against a second touch replaying the whole animation chain.
		if (this.isTouched) {
			return;
		}
		this.isTouched = true;

		this.item = transform.FindChild("Item").gameObject;

		HideOtherBoxes(boxes, () => {
			MoveCenterAndScaleUp(() => {
				ShakeBox(() => {
					OpenBox(() => {
						if (_treasureType == "c")
						{
							// Type "c" ends taller (y 5) than the other types, which end as a
							// uniform 4.
							iTween.ScaleTo(item, iTween.Hash("x", 4f, "y", 5f, "z", 4f, "time", 0.5f));
						}
						else
						{
							iTween.ScaleTo(item, iTween.Hash("x", 4f, "y", 4f, "z", 4f, "time", 0.5f));
						}
						// 光エフェクト
						this.shine1.SetActive(true);
						this.shine2.SetActive(true);

						// 光が回る処理
						iTween.ValueTo(this.shine1, iTween.Hash(
							"from", 0f,
							"to", 1f,
							"time", 1f,
							"easetype", iTween.EaseType.linear,
							"onstart", (Action)(() => {
								SystemCommon.Sound.PlaySE("ITEMGET_1");
							}),
							"onupdate", (Action<float>)((nowValue) => {
								// nowValue runs from 0 to 1 over one second, so each shine turns
								// half a circle in opposite directions; at 0.5, shine1 is at 90°
								// and shine2 is at -90°.
								this.shine1.transform.rotation = Quaternion.Euler(0, 0, (360f * nowValue) / 2);
								this.shine2.transform.rotation = Quaternion.Euler(0, 0, (-360f * nowValue) / 2);
							}),
							"oncomplete", (Action)(() => {
								this.shine1.SetActive(false);
								this.shine2.SetActive(false);
							})
						));

						// The callback fires 500 ms after the shine starts, while the one-second
						// spin is still running.
						Singleton<SystemCommon>.GetInstance().SetTimeout(() => {
							callback(_incentive);
						}, 500);
					});
				});
			});
		});
	}

	void HideOtherBoxes(Dictionary<string, GameObject> boxes, Action callback) {
		List<GameObject> others = new List<GameObject>();
		foreach(String key in boxes.Keys) {
			// Skips the entry whose key equals this GameObject's name, so dictionary keys must
			// match box names.
			if (key.Equals(this.name)) {
				continue;
			}
			others.Add(boxes[key]);
		}
		for(int i = 0; i < others.Count; i++) {
			iTween.MoveBy(others[i], iTween.Hash("y", -1000f, "time", 1f));
		}
		// Called straight away rather than when the slide ends, so the centring step runs while
		// the other boxes are still moving.
		callback();
	}

	void MoveCenterAndScaleUp(Action callback) {
		exSprite sprite = GetComponent<exSprite>();
		float time = 0.7f;

		iTween.MoveTo(gameObject, iTween.Hash(
			"x", 0f, "y", -100f, "z", -10f, "time", time, "islocal", true
		));
		// Scales uniformly from the sprite's current x scale to 2 over the same 0.7 s as the move.
		// Only this tween's completion continues the chain.
		iTween.ValueTo(gameObject, iTween.Hash(
			"from", sprite.scale.x,
			"to", 2f,
			"time", time,
			"onupdate", (Action<float>)((nowValue) => {
				sprite.scale = new Vector2(nowValue, nowValue);
			}),
			"oncomplete", (Action)(() => {
				callback();
			})
		));
	}

	void ShakeBox(Action callback) {
		// A short 0.2 s shake with the opening sound is followed by a stronger 0.3 s shake after a
		// 0.5 s pause; the chain continues only after the second shake.
		iTween.ShakePosition(gameObject, iTween.Hash(
			"x", 5f, "y", 5f, "time", 0.2f, "looptype", iTween.LoopType.none,
			"onstart", (Action)(() => {
				SystemCommon.Sound.PlaySE("BOX_OPEN");
			}),
			"oncomplete", (Action)(() => {
				iTween.ShakePosition(gameObject, iTween.Hash(
					"x", 10f, "y", 10f, "time", 0.3f, "delay", 0.5f, "looptype", iTween.LoopType.none,
					"oncomplete", (Action)(() => {
						callback();
					})
				));
			})
		));
	}

	void OpenBox(Action callback) {
		exAtlas atlas = sprite.atlas;
		// Swaps the frame to "Box2" from the box's own atlas to show it opened.
		this.sprite.SetSprite(atlas, atlas.GetIndexByName("Box2"), false);
		GameObject item = transform.FindChild("Item").gameObject;
		// Brings the item from z -200 (set at creation) to -20 so it draws in front of the box.
		item.transform.localPosition = new Vector3(0, 0, -20);
		float scaleX = item.transform.localScale.x;
		float scaleY = item.transform.localScale.y;

		iTween.ValueTo(gameObject, iTween.Hash(
			"from", 0f,
			"to", 1f,
			"time", 0.25f,
			"easetype", iTween.EaseType.linear,
			"onupdate", (Action<float>)((nowValue) => {
				// Over 0.25 s the item rises to y 200, grows from 0 to 1.5× its captured scale and
				// fades in. At nowValue 0.5 this gives y 100, a scale of 0.75× and alpha 0.5.
				item.transform.localPosition = new Vector3(item.transform.localPosition.x, nowValue * 200, item.transform.localPosition.z);
				item.transform.localScale = new Vector3(scaleX * 1.5f * nowValue, scaleY * 1.5f * nowValue, item.transform.localScale.z);
				exSprite itemSprite = item.GetComponent<exSprite>();
				// Coin and HP items carry an exSprite, while textured item and character models
				// are faded through their renderer material instead.
				if (itemSprite == null) {
					item.renderer.material.color = new Color(1f, 1f, 1f, nowValue);
				}
				else {
					itemSprite.color = new Color(1f, 1f, 1f, nowValue);
				}
			}),
			"oncomplete", (Action)(() => {
				this.flash.SetActive(true);
				callback();
			})
		));
	}

	public bool IsTouched() {
		return this.isTouched;
	}
}
