/*
 * Fades this object's exSprite with iTween value tweens, writing each step into the sprite's
 * color, with every duration multiplied by the AppCommon speed rate. The sprite is looked up in
 * Start, so m_color and the fade methods need Start to have run first.
 */
using UnityEngine;

public class Filter : MonoBehaviour {

	exSprite sprite;

	public Color m_color{
		set{ sprite.color=value;	}
		get{ return sprite.color; }
	}

	public void FadeIn(float time, System.Action onComplete) {

		iTween.ValueTo (gameObject, iTween.Hash ("from", 0f, "to", 1f, "time", time * Singleton<AppCommon>.GetInstance().getSpeedRate(), "easetype", iTween.EaseType.linear, 
		                                         "onupdate", (System.Action<float>)((float nowValue) => {
			// RGB is forced to white, so any tint is dropped and only alpha follows the tween.
			sprite.color=new Color(1f,1f,1f,nowValue);
		}), "oncomplete", onComplete));
	}

	public void FadeTo (float time,Color toColor,System.Action onComplete=null){

		if (onComplete==null) {
			onComplete = () => {};
		}

		Color fromColor = sprite.color;
		
		iTween.ValueTo (gameObject, iTween.Hash ("from", 0f, "to", 1f, "time", time * Singleton<AppCommon>.GetInstance().getSpeedRate(), "easetype", iTween.EaseType.linear, 
		                                         "onupdate", (System.Action<float>)((float nowValue) => {
			
			float colorRatio=nowValue;
			
			// Blends from the color held when the call was made; at 0.25, fading red to blue gives
			// 0.75 red plus 0.25 blue.
			sprite.color=(1f-colorRatio)*fromColor+colorRatio*toColor;
		}), "oncomplete", onComplete));


	}
	
	public void FadeOut(float time, System.Action onComplete) {

		iTween.ValueTo (gameObject, iTween.Hash ("from", 1f, "to", 0f, "time", time * Singleton<AppCommon>.GetInstance().getSpeedRate(), "easetype", iTween.EaseType.linear, 
		                                         "onupdate", (System.Action<float>)((float nowValue) => {
			sprite.color=new Color(1f,1f,1f,nowValue);
		}), "oncomplete", onComplete));
	}
	// Use this for initialization
	void Start () {
		sprite = gameObject.GetComponent<exSprite> ();
	}
	
	// Update is called once per frame
	void Update () {
	
	}
}
