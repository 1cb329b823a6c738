/*
 * Plays a staged victory animation. Start caches the two sprites, and Init uses them to set every
 * alpha to 0 and park slideIn at x 1600, so Init needs Start to have run. StartEffect launches
 * parallel iTween tweens plus two timed callbacks: the spin ends at 0.8 s, which starts
 * showShadowEffect and the camera shake, and the slide-in begins at 2.25 s.
 */
using System;
using UnityEngine;

public class WinEffect : MonoBehaviour
{
	public exSprite filter;
	public GameObject slideIn;
	public GameObject effectImage;
	private exSprite sprite;
	private exSprite effectSprite;
	private Vector3 defEffectScale;

	// Use this for initialization
	void Start()
	{
		this.sprite = this.gameObject.GetComponent<exSprite>();
		this.effectSprite = this.effectImage.GetComponent<exSprite>();
	}
	
	// Update is called once per frame
	void Update()
	{
	
	}

	public WinEffect Init()
	{
		this.filter.color = new Color(1f, 1f, 1f,0f);
		this.sprite.color = new Color(1f, 1f, 1f, 0f);
		this.slideIn.transform.localPosition = new Vector3(1600f, 0f, 0f);
		this.effectSprite.color = new Color(1f, 1f, 1f, 0f);

		return this;
	}

	public void StartEffect()
	{
		iTween.ValueTo(this.gameObject, iTween.Hash(
			"from", 0.0f,
			"to", 1.0f,
			"time", 0.5f,
			"easetype", iTween.EaseType.linear,
			"onupdate", (Action<float>) ((float nowValue) => {
				// Dividing by 2 caps the filter at half opacity.
				this.filter.color = new Color(1f, 1f, 1f, nowValue / 2f);
			}),
			"oncomplete", (Action) (() => {
			})
		));

		// The value falls from 1 to 0 under easeInQuint, so it barely moves at first and most of
		// the change comes near the end.
		iTween.ValueTo(this.gameObject, iTween.Hash(
			"from", 1.0f,
			"to", 0.0f,
			"time", 0.8f,
			"easetype", iTween.EaseType.easeInQuint,
			"onupdate", (Action<float>) ((float nowValue) => {
				this.sprite.color = new Color(1f, 1f, 1f, 1f - nowValue / 2f);
					
				// Since the scale is 1 − v², it grows from 0 to 1, while the rotation of 1440·v
				// unwinds four full turns to 0. At v = 0.5 the scale is 0.75 and the rotation is
				// 720 degrees.
				float scale = 1f - nowValue * nowValue;

				this.gameObject.transform.localRotation = Quaternion.Euler(0, 0, 1440f * nowValue);

				this.sprite.scale = new Vector2(scale, scale);

				this.sprite.color = new Color(3f, 3f, 3f, 1f - nowValue / 2f);

			}),
			"oncomplete", (Action) (() => {
				this.showShadowEffect();
				this.transform.FindChild("spark 10").gameObject.SetActive(true);

			})
		));

		// Fires at 0.8 s, when the spin ends, calling Shake with 20, 20 and 0.2.
		AppCommon.GetInstance().SetTimeout(() => {
			int power = 20;
			float time = 0.2f;
			CameraManager _cameraManager = GameObject.Find("CameraManager").GetComponent<CameraManager>();
			_cameraManager.Shake(power, power, time);
		}, 0.8f);

		AppCommon.GetInstance().SetTimeout(() => {
			iTween.ValueTo(this.gameObject, iTween.Hash(
				"from", 0.0f,
				"to", 1.0f,
				"time", 0.4f,
				"easetype", iTween.EaseType.linear,
				"onupdate", (Action<float>) ((float nowValue) => {
					// x moves linearly from 0 to −1600 over 0.4 s.
					float addPos = -1600f * nowValue;
					this.slideIn.transform.localPosition = new Vector3(addPos, 0f, 0f);
				}),
				"oncomplete", (Action) (() => {
					
				})
			));
		}, 2.25f);
	}

	public void showShadowEffect() {
		GameObject effect = (GameObject)Instantiate(Resources.Load("Models/QuestClear") as GameObject);
		effect.transform.parent = this.transform;
		effect.transform.localScale = new Vector3(400f, 400f, 400f);
		effect.transform.localPosition = new Vector3(this.transform.localPosition.x, this.transform.localPosition.y, this.transform.localPosition.z);

		effect.SetActive(true);

		// The scale is saved before tweening so the completion handler can restore it.
		this.defEffectScale = this.effectImage.transform.localScale;

		iTween.ValueTo(this.effectImage, iTween.Hash(
			"from", 0,
			"to", 1,
			"time", 0.4f,
			"easetype", iTween.EaseType.easeOutCubic,
			"onupdate", (Action<float>) ((float nowValue) => {
				// x and y run from 1 to 3 under easeOutCubic, not relative to the saved scale;
				// only z keeps the saved value.
				float scale = 1 + 2f * nowValue;
				Vector3 imgScale = new Vector3(scale, scale, this.defEffectScale.z);
				this.effectImage.transform.localScale = imgScale;
				
			}),
			"oncomplete", (Action<float>) ((float nowValue) => {
				this.effectImage.transform.localScale = this.defEffectScale;
			})
		));

		iTween.ValueTo(this.effectImage, iTween.Hash(
			"from", 0,
			"to", 1,
			"time", 0.4f,
			"easetype", iTween.EaseType.linear,
			"onupdate", (Action<float>) ((float nowValue) => {
				// Over the same 0.4 s the alpha falls from 1 to 0, so the image fades as it grows.
				this.effectSprite.color = new Color(1f, 1f, 1f, 1f-nowValue);
			}),
			"oncomplete", (Action<float>) ((float nowValue) => {
				
			})
		));
	}
}
