/*
 * Shows the reward message for an opened box. Open collapses the panel, places it, fills in the
 * text from the reward element, springs it open over 0.15 s, and hands the element to the callback
 * 1500 ms later. Close blanks the text and background and collapses the panel again.
 */
using UnityEngine;
using System;

public class TreasurePopup : MonoBehaviour {

	GameObject message;

	// Use this for initialization
	void Start () {
	}
	
	// Update is called once per frame
	void Update () {
	
	}

	public void Open(JSONElement treasure, Action<JSONElement> callback) {
		transform.localScale = Vector3.zero;
		// Type "i" sits 50 units higher than the other types.
		if ("i" == treasure.getValueString("type")) {
			transform.localPosition = new Vector3(0, -100, -20);
		} else {
			transform.localPosition = new Vector3(0, -150, -20);
		}
		message = transform.FindChild("Message").gameObject;
		message.GetComponent<TextMesh>().text = CreateMessageTxt(treasure);

		iTween.ValueTo(gameObject, iTween.Hash(
			"from", 0f,
			"to", 1f,
			"time", 0.15f,
			"easetype", iTween.EaseType.linear,
			"onupdate", (Action<float>)((nowValue) => {
				float x = nowValue;
				// Width follows 1 − (x − 1)² and height follows x², so the panel widens before it
				// heightens. At x 0.5 it is 0.75 wide and 0.25 tall, and both reach 1 at the end.
				transform.localScale = new Vector3(1 - (x - 1) * (x - 1), x * x, 1);
			}),
			"oncomplete", (Action)(() => {
				Singleton<SystemCommon>.GetInstance().SetTimeout(() => {
					callback(treasure);
				}, 1500);
			})
		));
	}

	public void Close() {
		message.GetComponent<TextMesh>().fontSize = 0;
		message.GetComponent<TextMesh>().text = string.Empty;
		transform.FindChild("Bg").renderer.material.color = new Color(1f, 1f, 1f, 0f);
		transform.localScale = new Vector3(0f, 0f, 0f);
	}

	string CreateMessageTxt(JSONElement treasure) {
		string txt = string.Empty;
		// Unknown types return an empty string. "i" and "c" share one format built from the
		// element's name and count.
		switch(treasure.getValueString("type")) {
		case "m" :
			txt = string.Format("{0}コイン取得！", treasure.getValueInt("num"));
			break;
		case "hp" :
			txt = string.Format("HPを{0}%回復！", treasure.getValueInt("rate"));
			break;
		case "i" :
			txt = string.Format("{0}を{1}つ取得！", treasure.getValueString("name"), treasure.getValueInt("num"));
			break;
		case "c" :
			txt = string.Format("{0}を{1}つ取得！", treasure.getValueString("name"), treasure.getValueInt("num"));
			break;
		}

		return txt;
	}

	GameObject PlayGetSE(JSONElement treasure) {
		GameObject itemObj = null;
		// Picks the pickup sound for the reward type; "i" and "c" use the same effect.
		switch(treasure.getValueString("type")) {
		case "m" :
			SystemCommon.Sound.PlaySE("MONEY_1");
			break;
		case "hp" :
			SystemCommon.Sound.PlaySE("ITEMGET_4");
			break;
		case "i" :
			SystemCommon.Sound.PlaySE("ITEMGET_1");
			break;
		case "c" :
			SystemCommon.Sound.PlaySE("ITEMGET_1");
			break;
		}

		return itemObj;
	}
}
