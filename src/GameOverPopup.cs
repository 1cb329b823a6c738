/*
 * Plays the game-over intro: hides the LogoBack child, makes the Logo child fully transparent,
 * then slides the slideIn object left over 0.4 seconds and calls the callback, if one was given,
 * when the slide ends.
 */
using UnityEngine;

public class GameOverPopup : MonoBehaviour {

	public GameObject slideIn;

	// Use this for initialization
	void Start () {
		
	}
	
	// Update is called once per frame
	void Update () {
	}
	public void StartEffect(System.Action callback)
	{
		float slideInTime = 0.4f;
		float biggerBackStartTime = 3f;

		GameObject cover_back = gameObject.transform.FindChild ("LogoBack").gameObject;
		cover_back.SetActive (false);
		exSprite logo= transform.FindChild ("Logo").GetComponent<exSprite>();
		logo.color = new Color (1f, 1f, 1f, 0f);

		iTween.ValueTo (gameObject, iTween.Hash ("from", 0f, "to", 1f, "time", slideInTime, "easetype", iTween.EaseType.linear,
		                                         "onupdate", (System.Action<float>)((float nowValue) => {
			//文字のスライドイン
			float x = -1600f * nowValue;
			// x runs from 0 to -1600 in local space, so halfway through the slide it sits at -800.
			slideIn.transform.localPosition = new Vector3 (x, 0f, 0f);
		}),"oncomplete",(System.Action)(()=>{
			if(callback!=null){
				callback();
			}
		})));
	}
}
