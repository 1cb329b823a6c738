/*
 * Ready state. It opens the shutter, slides the tutorial message in from the left while fading the
 * tutorial image in, and fades the image out again after a four-second delay.
 */
using UnityEngine;

public class MiniGame4_Ready : State<MiniGame4Main> {

	public override void OnEnter () {

		Owner.Shutter.OpenShutter();

		// Fetched once, so that both tween callbacks set the colour of the same sprite.
		exSprite tutorialImgEx = Owner.mTutorialImg.GetComponent<exSprite>();
		// チュートリアル表示
		iTween.ValueTo(Owner.mTutorialImg, iTween.Hash(
			"from", 0.0f,
			"to", 1.0f,
			"time", 1.0f,
			"easetype", iTween.EaseType.easeInCubic,
			"onupdate", (System.Action<float>)((float nowValue) =>{
				// X runs from -320 to 320 as nowValue goes from 0 to 1, the mirror of the Finish
				// slide. The image alpha follows the same value.
				Owner.mTutorialMsg.transform.localPosition = new Vector3(-320 + (640 * nowValue), Owner.mTutorialMsg.transform.localPosition.y, Owner.mTutorialMsg.transform.localPosition.z);
				tutorialImgEx.color = new Color(1, 1, 1, nowValue);

			})
		));

		// チュートリアル言葉消去
		iTween.ValueTo(Owner.mTutorialImg, iTween.Hash(
			"from", 1.0f,
			"to", 0.0f,
			"delay", 4.0f,
			"time", 0.2f,
			"easetype", iTween.EaseType.easeInCubic,
			"onupdate", (System.Action<float>)((float nowValue) =>{
				tutorialImgEx.color = new Color(1, 1, 1, nowValue);
			})
		));
	}

	/// <summary>
	/// Stopping the tweens on mTutorialImg also cancels the pending fade-out if the state is left
	/// before its 4 s delay ends.
	/// </summary>
	public override void OnExit () {
		iTween.Stop(Owner.mTutorialImg);
	}
}
