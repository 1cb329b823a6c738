/*
 * On entry, opens the shutter and, over 0.5 s, slides the tutorial message from x -320 to 320
 * while fading the tutorial image in. A second tween waits 4 s and then fades the image out over
 * 0.2 s. Both tweens run on mTutorialImg, the object OnExit stops.
 */
using UnityEngine;

public class MiniGame1_Ready : State<MiniGame1Main>
{
	public override void OnEnter()
	{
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
