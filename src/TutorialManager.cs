/*
 * Fades a tutorial image and its close button in and out with iTween. Init must run first because
 * it finds the image and the button that Open and Close use. Open stores a callback, and Close
 * invokes it once its fade-out finishes, so Open has to run before Close.
 */
using System;
using UnityEngine;

public class TutorialManager : MonoBehaviour
{
	private Action callback;

	public Camera _camera;
	public string _tutorialIndex;

	public GameObject img = null;
	public GameObject btn = null;

	public GameObject tutorial;

	// Use this for initialization
	void Start ()
	{

	}

	void Update ()
	{
	}

	public TutorialManager Init(GameObject tutorial)
	{
		this.tutorial = tutorial;
		this.img = LoadImgObject();
		// The image is searched under this object's own transform, but the button is searched
		// under the passed tutorial object.
		this.btn = this.tutorial.transform.FindChild("CloseTutorialBtn").gameObject;
		return this;
	}
	
	GameObject LoadImgObject()
	{
		// Only the four listed indexes map to a child; any other value leaves img null.
		switch(this._tutorialIndex) {
			case "bt_1":
			case "bt_2":
			case "bt_3":
			case "bt_4":
				return this.transform.FindChild(this._tutorialIndex).gameObject;
		}
		return null;
	}

	public void Open(Action callback)
	{
		float duration = 0.5f;

		this.callback = callback;
		this.img.SetActive(true);
		this.btn.SetActive(true);

		exSprite sprite = this.img.GetComponent<exSprite>();

		// Alpha rises linearly from 0 to 1 over 0.5 s while RGB stays white.
		iTween.ValueTo(this.img, iTween.Hash(
			"from", 0.0f,
			"to", 1.0f,
			"time", duration,
			"easetype", iTween.EaseType.linear,
			"onupdate", (Action<float>) ((float nowValue) => {
				sprite.color = new Color(1f, 1f, 1f, nowValue);
			}),
			"oncomplete", (Action<float>) ((float nowValue) => {

			})
		));
	}

	public void Close()
	{
		float duration = 0.5f;

		exSprite sprite = this.img.GetComponent<exSprite>();

		iTween.ValueTo(this.img, iTween.Hash(
			"from", 1.0f,
			"to", 0.0f,
			"time", duration,
			"easetype", iTween.EaseType.linear,
			"onupdate", (Action<float>) ((float nowValue) => {
				sprite.color = new Color(1f, 1f, 1f, nowValue);
			}),
			"oncomplete", (Action<float>) ((float nowValue) => {
				// Both objects are hidden only after the alpha reaches 0, and then the stored
				// callback runs.
				this.img.SetActive(false);
				this.btn.SetActive(false);
				this.callback();
			})
		));
	}
}
