/*
 * On entry, shows mater and opens the shutter. Over 0.5 s it slides the tutorial message from x
 * -320 to 320 while fading in the tutorial image and the mater sprites. After a 4 s delay, a
 * second tween fades only the tutorial image out over 0.2 s. Both tweens run on mTutorialImg,
 * which OnExit stops.
 */
using UnityEngine;

public class MiniGame2_Ready : State<MiniGame2Main>
{
	public override void OnEnter()
	{
		Owner.mater.SetActive(true);
        Owner.Shutter.OpenShutter ();

        exSprite tutorialImgEx = Owner.mTutorialImg.GetComponent<exSprite>();
        iTween.ValueTo (Owner.mTutorialImg, iTween.Hash (
			"from", 0f,
			"to", 1f,
			"time", 0.5f,
			"easetype", iTween.EaseType.easeInCubic,
			"onupdate", new System.Action<float> (delegate(float nowValue) {
                Owner.mTutorialMsg.transform.localPosition = new Vector3(-320f + 640f * nowValue, Owner.mTutorialMsg.transform.localPosition.y, Owner.mTutorialMsg.transform.localPosition.z);
                tutorialImgEx.color = new Color(1, 1, 1, nowValue);
                Owner.mater.GetComponent<exSprite>().color = new Color(1, 1, 1, nowValue);
                Owner.materBar.GetComponent<exSprite>().color = new Color(1, 1, 1, nowValue);
                // materHidden is black with an alpha five times the tween value, so it reaches 1
                // at value 0.2 and keeps rising past 1 after that.
                Owner.materHidden.GetComponent<exSprite>().color = new Color(0, 0, 0, 5 * nowValue);
			})
        ));

        iTween.ValueTo (Owner.mTutorialImg, iTween.Hash (
            "from", 1f,
            "to", 0f,
            "delay", 4f, 
            "time", 0.2f,
            "easetype", iTween.EaseType.easeInCubic,
            "onupdate", new System.Action<float> (delegate(float nowValue) {
                tutorialImgEx.color = new Color(1, 1, 1, nowValue);
            })
	    ));
	}
	
	public override void OnExit()
	{
        iTween.Stop (Owner.mTutorialImg);
	}
}
