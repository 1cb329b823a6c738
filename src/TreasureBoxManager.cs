/*
 * Builds three treasure boxes from the current event's "treasures" JSON, drops them into view, and
 * turns the first touch into one box's reveal followed by the reward popup. Calls must run in
 * order: Init, then ShowBoxAll, then OnTouched. ShowBoxAll stores the final callback and finds
 * MessageTxt, and OnTouched uses both. The boxes dictionary is keyed by GameObject name, which
 * TreasureBox.HideOtherBoxes relies on to pick out the other boxes. isOpened latches after the
 * first touch, which blocks later touches and any arrow that has not yet appeared.
 */
using UnityEngine;
using System.Collections.Generic;
using System;

public class TreasureBoxManager : MonoBehaviour {

	GameObject popup;
	GameObject messageTxt;
	Dictionary<string, GameObject> boxes;
	bool isOpened = false;
	Action<JSONElement> _callback;

	// Use this for initialization
	void Start () {
	}
	
	// Update is called once per frame
	void Update () {
	}

	public TreasureBoxManager Init(ref QuestData questData) {
		// playData holds the index as an object, so it goes through ToString before parsing.
		int eventIndex = int.Parse(questData.playData["eventIndex"].ToString());
		JSONElement treasures = questData.jsonElement.get("quest").get("questData").get("events").get(eventIndex).get("treasures");
		// Each box draws its own treasure index from this generator. The same element is passed
		// both to the box's Init and to CreateItemObject, so the box's reward and the item it
		// shows always match.
		UniqueRandom rand = new UniqueRandom(0, 2);
		int treasureIndex = rand.Urand();

		boxes = new Dictionary<string, GameObject>();

		// boxの生成
		GameObject prefab = transform.FindChild("Box").gameObject;
		GameObject box1 = GameObject.Instantiate (prefab) as GameObject; 
		box1.name = "Box1";
		box1.transform.parent = this.transform;
		box1.transform.localScale = Vector3.one;
		box1.transform.localPosition = new Vector3(-200f, 100f, -8f);
		box1.transform.localRotation = Quaternion.Euler(0, 0, -10);
		// Boxes start fully transparent until ShowBoxAll fades them in.
		box1.GetComponent<exSprite>().color = new Color(1f, 1f, 1f, 0f);
		box1.GetComponent<TreasureBox>().Init(ref questData.playData, treasures.get(treasureIndex));
		boxes.Add(box1.name, box1);
		GameObject itemObj = CreateItemObject(treasures.get(treasureIndex));
		itemObj.name = "Item";
		itemObj.transform.parent = box1.transform;
		// The item starts behind the box at z -200; OpenBox later brings it forward.
		itemObj.transform.localPosition = new Vector3(0, 0, -200);

		treasureIndex = rand.Urand();
		GameObject box2 = GameObject.Instantiate (prefab) as GameObject;
		box2.name = "Box2";
		box2.transform.parent = this.transform;
		box2.transform.localScale = Vector3.one;
		box2.transform.localPosition = new Vector3(0f, 100f, -10f);
		box2.transform.localRotation = Quaternion.Euler(0, 0, -8);
		box2.GetComponent<exSprite>().color = new Color(1f, 1f, 1f, 0f);
		box2.GetComponent<TreasureBox>().Init(ref questData.playData, treasures.get(treasureIndex));
		boxes.Add(box2.name, box2);
		GameObject itemObj2 = CreateItemObject(treasures.get(treasureIndex));
		itemObj2.name = "Item";
		itemObj2.transform.parent = box2.transform;
		itemObj2.transform.localPosition = new Vector3(0, 0, -200);

		treasureIndex = rand.Urand();
		GameObject box3 = GameObject.Instantiate (prefab) as GameObject;
		box3.name = "Box3";
		box3.transform.parent = this.transform;
		box3.transform.localScale = Vector3.one;
		box3.transform.localPosition = new Vector3(200f, 100f, -10f);
		box3.transform.localRotation = Quaternion.Euler(0, 0, -8);
		box3.GetComponent<exSprite>().color = new Color(1f, 1f, 1f, 0f);
		box3.GetComponent<TreasureBox>().Init(ref questData.playData, treasures.get(treasureIndex));
		boxes.Add(box3.name, box3);
		GameObject itemObj3 = CreateItemObject(treasures.get(treasureIndex));
		itemObj3.name = "Item";
		itemObj3.transform.parent = box3.transform;
		itemObj3.transform.localPosition = new Vector3(0, 0, -200);

		// Popup is cached here, and OnTouched uses it later to show the reward.
		this.popup = transform.FindChild("Popup").gameObject;

		return this;
	}

	public void ShowBoxAll(Action<JSONElement> callback) {
		this._callback = callback;

		this.messageTxt = transform.FindChild("MessageTxt").gameObject;

		// The delay starts at 0.05 s and doubles for each box, giving 0.05, 0.1 and 0.2 s in
		// enumeration order, so the boxes land one after another.
		float defaultPosY = 50f;
		float delay = 0.05f;
		foreach(string key in boxes.Keys) {
			GameObject box = boxes[key].gameObject;
			GameObject arrow = box.transform.FindChild("Arrow").gameObject;
			iTween.ValueTo(box, iTween.Hash(
				"from", 0f,
				"to", 1f,
				"time", 0.25f,
				"delay", delay,
				"easetype", iTween.EaseType.linear,
				"onupdate", (Action<float>)((nowValue) => {
					// Over 0.25 s each box drops from y 50 to y -150 and fades in, replacing the y
					// set in Init.
					box.transform.localPosition = new Vector3(box.transform.localPosition.x, defaultPosY - 200f * nowValue, box.transform.localPosition.z);
					box.GetComponent<exSprite>().color = new Color(1f, 1f, 1f, nowValue);
				})
			));

			iTween.ValueTo(box, iTween.Hash(
				"from", 0f,
				"to", 1f,
				"time", 0.1f,
				"delay", 0.25 + delay,
				"easetype", iTween.EaseType.linear,
				"onupdate", (Action<float>)((nowValue) => {
					// The landing bounce rotates the box from -8° to 4°. Its y follows
					// |sin(πt)|·10 − 150, which rises to -140 at t 0.5 and settles back at -150;
					// the drop sound plays when it ends.
					box.transform.localRotation = Quaternion.Euler(0, 0, -8 + 12 * nowValue);
					box.transform.localPosition = new Vector3(box.transform.localPosition.x, Math.Abs(Mathf.Sin(nowValue * 3.1415927f)) * 10 - 150, box.transform.localPosition.z);
				}),
				"oncomplete", (Action)(() => {
					SystemCommon.Sound.PlaySE("BOX_DROP");
				})
			));

			iTween.ValueTo(box, iTween.Hash(
				"from", 0f,
				"to", 1f,
				"time", 0.1f,
				"delay", 0.35 + delay,
				"easetype", iTween.EaseType.linear,
				"onupdate", (Action<float>)((nowValue) => {
					box.transform.localRotation = Quaternion.Euler(0, 0, 5 + -5 * nowValue);
				})
			));

			// Each arrow appears one second later, unless a box has been opened by then.
			Singleton<SystemCommon>.GetInstance().SetTimeout(() => {
				if (isOpened) {
					return;
				}
				arrow.SetActive(true);
			}, 1000);

			delay = delay * 2f;
		}
	}

	public void OnTouched(string targetName) {
		if (!isOpened) {
			// The message is hidden by making it transparent, and then dropped, so a second call
			// would fail if the isOpened guard were not there.
			messageTxt.GetComponent<exSprite>().color = new Color(1f, 1f, 1f, 0f);
			this.messageTxt = null;
			// Arrows are cleared by fixed key, which assumes exactly the names Box1 to Box3 set in
			// Init.
			boxes["Box1"].transform.FindChild("Arrow").gameObject.SetActive(false);
			boxes["Box2"].transform.FindChild("Arrow").gameObject.SetActive(false);
			boxes["Box3"].transform.FindChild("Arrow").gameObject.SetActive(false);
			TreasureBox selected = boxes[targetName].GetComponent<TreasureBox>();
			selected.OnTouched(boxes, (incentive) => {
				Singleton<SystemCommon>.GetInstance().SetTimeout(() => {
					// After the box's own 500 ms delay, the popup opens one second later and
					// receives the callback stored by ShowBoxAll.
					popup.GetComponent<TreasurePopup>().Open(incentive, _callback);
				},  1000);
			});

			// The flag is set after the selected box starts its chain; the chain runs on tweens
			// and timers, so the flag is already set before any of its callbacks fire.
			this.isOpened = true;
		}
	}

	GameObject CreateItemObject(JSONElement treasure) {
		Debug.Log("type:" + treasure.getValueString("type"));
		GameObject itemObj = null;
		// Each known type loads its prefab from Resources and starts it transparent. For "i" and
		// "c" the texture is loaded from an address built from Native.getImageBaseUrl() and the
		// element's ids, and "c" also uses "ev". Any other type string returns null.
		switch(treasure.getValueString("type")) {
		case "m" :
			itemObj = (GameObject)GameObject.Instantiate(Resources.Load ("Models/Treasure/Coin") as GameObject);
			itemObj.GetComponent<exSprite>().color = new Color(1f, 1f, 1f, 0f);
			break;
		case "hp" :
			itemObj = (GameObject)GameObject.Instantiate(Resources.Load ("Models/Treasure/HP") as GameObject);
			itemObj.GetComponent<exSprite>().color = new Color(1f, 1f, 1f, 0f);
			break;
		case "i" :
			itemObj = (GameObject)GameObject.Instantiate(Resources.Load ("Models/Treasure/Item") as GameObject);
			TextureManager.Instance.load(itemObj, string.Format("{0:G}img/item/big/all/{1:G}.png", Native.getImageBaseUrl(), treasure.getValueInt("id")), null);
			itemObj.renderer.material.color = new Color(1f, 1f, 1f, 0f);
			break;
		case "c" :
			itemObj = (GameObject)GameObject.Instantiate(Resources.Load ("Models/Treasure/Chara") as GameObject);
			TextureManager.Instance.load(itemObj, string.Format("{0:G}img/chara/big/{1:G}/{2:G}.jpg", Native.getImageBaseUrl(), treasure.getValueInt("ev"), treasure.getValueInt("id")), null);
			itemObj.renderer.material.color = new Color(1f, 1f, 1f, 0f);
			break;
		}

		return itemObj;
	}
}
