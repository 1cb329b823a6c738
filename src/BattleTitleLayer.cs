/*
 * Plays the animated battle-start title built from three sprites: a base, a logo and a spark.
 * Start and RunTitle make all three transparent, and RunTitle then schedules three phases through
 * AppCommon.SetTimeout, each driving iTween value tweens whose callbacks set sprite alpha and
 * scale. The base grows in, then the logo drops in from triple size; when it lands, a sound plays,
 * the base shakes and the spark flashes outward. Finally the base and logo fade out while growing.
 */
using System;
using UnityEngine;

public class BattleTitleLayer : MonoBehaviour
{
	public GameObject TitleBase;
	public GameObject TitleLoge;
	public GameObject TitleSpark;

	private void Start()
	{
		this.TitleBase.GetComponent<exSprite>().color = new Color(1f, 1f, 1f, 0f);
		this.TitleLoge.GetComponent<exSprite>().color = new Color(1f, 1f, 1f, 0f);
		this.TitleSpark.GetComponent<exSprite>().color = new Color(1f, 1f, 1f, 0f);
	}

	private void Update()
	{
	}

	public void RunTitle()
	{
		// sRate scales both the scheduling delays and the tween durations, but only the durations
		// are also multiplied by getSpeedRate(). With 0.7 the phases are scheduled at 0, 0.28 and
		// 0.98.
		float sRate = 0.7f;
		// Resetting alpha here lets the title replay even if an earlier run left sprites visible.
		this.TitleBase.GetComponent<exSprite>().color = new Color(1f, 1f, 1f, 0f);
		this.TitleLoge.GetComponent<exSprite>().color = new Color(1f, 1f, 1f, 0f);
		this.TitleSpark.GetComponent<exSprite>().color = new Color(1f, 1f, 1f, 0f);
		Singleton<AppCommon>.GetInstance().SetTimeout(delegate
		{
			iTween.ValueTo(this.TitleBase, iTween.Hash(new object[]
			{
				"from",
				0f,
				"to",
				1f,
				"time",
				0.4f * sRate * Singleton<AppCommon>.GetInstance().getSpeedRate(),
				"easetype",
				iTween.EaseType.linear,
				"onupdate",
				new Action<float>(delegate(float nowValue)
				{
					// Scale and alpha rise together from 0 to 1, so the base appears to grow out
					// of nothing.
					this.TitleBase.transform.localScale = new Vector3(nowValue, nowValue, 1f);
					this.TitleBase.GetComponent<exSprite>().color = new Color(1f, 1f, 1f, nowValue);
				})
			}));
		}, 0f * sRate);
		Singleton<AppCommon>.GetInstance().SetTimeout(delegate
		{
			iTween.ValueTo(this.TitleBase, iTween.Hash(new object[]
			{
				"from",
				0f,
				"to",
				1f,
				"time",
				0.5f * sRate * Singleton<AppCommon>.GetInstance().getSpeedRate(),
				"easetype",
				iTween.EaseType.easeInCirc,
				"onupdate",
				new Action<float>(delegate(float nowValue)
				{
					// Scale is 3 at v 0, 2 at v 0.5 and 1 at v 1, so the logo shrinks onto its
					// resting size as it fades in.
					float scale = 3f - 2f * nowValue;
					this.TitleLoge.GetComponent<exSprite>().color = new Color(1f, 1f, 1f, nowValue);
					this.TitleLoge.transform.localScale = new Vector3(scale, scale, 1f);
				}),
				"oncomplete",
				new Action(delegate
				{
					// Runs only when the logo tween completes, so the sound, shake and spark all
					// start at the moment of landing.
					SystemCommon.Sound.PlaySE("BATTLE_START", 1f, 1f, false);
					iTween.ShakePosition(this.TitleBase, iTween.Hash(new object[]
					{
						"islocal",
						false,
						"x",
						-30,
						"y",
						-30,
						"time",
						0.4f * sRate * Singleton<AppCommon>.GetInstance().getSpeedRate(),
						"delay",
						0f * Singleton<AppCommon>.GetInstance().getSpeedRate(),
						"oncomplete",
						new Action(delegate
						{
						})
					}));
					iTween.ValueTo(this.TitleSpark, iTween.Hash(new object[]
					{
						"from",
						0f,
						"to",
						1f,
						"time",
						0.3f * sRate * Singleton<AppCommon>.GetInstance().getSpeedRate(),
						"easetype",
						iTween.EaseType.linear,
						"onupdate",
						new Action<float>(delegate(float nowValue)
						{
							// The spark grows from 1 to 2 times its size while its alpha falls
							// from 1 to 0.
							float scale = 1f + 1f * nowValue;
							this.TitleSpark.GetComponent<exSprite>().color = new Color(1f, 1f, 1f, 1f - nowValue);
							this.TitleSpark.transform.localScale = new Vector3(scale, scale, 1f);
						})
					}));
				})
			}));
		}, 0.4f * sRate);
		Singleton<AppCommon>.GetInstance().SetTimeout(delegate
		{
			iTween.ValueTo(this.TitleBase, iTween.Hash(new object[]
			{
				"from",
				0f,
				"to",
				1f,
				"time",
				0.15f * sRate * Singleton<AppCommon>.GetInstance().getSpeedRate(),
				"easetype",
				iTween.EaseType.linear,
				"onupdate",
				new Action<float>(delegate(float nowValue)
				{
					this.TitleBase.GetComponent<exSprite>().color = new Color(1f, 1f, 1f, 1f - nowValue);
					this.TitleLoge.GetComponent<exSprite>().color = new Color(1f, 1f, 1f, 1f - nowValue);
					// Base and logo grow from 1 to 1.5 while fading out.
					float scale = 1f + 0.5f * nowValue;
					this.TitleBase.transform.localScale = new Vector3(scale, scale, 1f);
					this.TitleLoge.transform.localScale = new Vector3(scale, scale, 1f);
				}),
				"oncomplete",
				new Action(delegate
				{
					// Sets the renderers' material colors, not the exSprite colors that the tweens
					// animate.
					this.TitleBase.renderer.material.color = new Color(1f, 1f, 1f, 0f);
					this.TitleLoge.renderer.material.color = new Color(1f, 1f, 1f, 0f);
					this.TitleSpark.renderer.material.color = new Color(1f, 1f, 1f, 0f);
				})
			}));
		}, 1.4f * sRate);
	}
}
