/*
 * On entering READY, shows the meter and opens the shutter. Over 0.5 s it slides the tutorial
 * message from x −320 to 320 while fading in the tutorial image and the meter parts. A second
 * tween fades the image back out over 0.2 s after a 4 s delay, and leaving the state stops both.
 */
using UnityEngine;

/// <summary>
/// MiniGame_Standby
/// ゲーム開始 メイン.
/// </summary>
public class MiniGame3_Ready : State<MiniGame3Main> {

	public override void OnEnter ()
	{
	
		Owner.Mater.SetActive(true);
		
		Owner.Shutter.OpenShutter();
		
		exSprite tutorialImgEx = Owner.mTutorialImg.GetComponent<exSprite>();
		//チュートリアル画像を表示
		iTween.ValueTo(Owner.mTutorialImg, 
		               iTween.Hash (
			"from", 0.0f,
			"to", 1.0f,
			"time", 0.5f,
			"easetype", iTween.EaseType.easeInCubic,
			"onupdate",(System.Action<float>)((nowValue) => {
				Owner.mTutorialMsg.transform.localPosition = new Vector3(-320f+640f*nowValue, Owner.mTutorialMsg.transform.localPosition.y, Owner.mTutorialMsg.transform.localPosition.z);
				tutorialImgEx.color = new Color(1f, 1f, 1f, nowValue);
				Owner.Mater.GetComponent<exSprite>().color = new Color(1f,1f,1f,nowValue);
				Owner.MaterBar.GetComponent<exSprite>().color = new Color(1f,1f,1f,nowValue);
				// The hidden strip is black, and its alpha of 5 × nowValue already reaches 1 when
				// nowValue is 0.2.
				Owner.MaterHidden.GetComponent<exSprite>().color = new Color(0f,0f,0f,5f*nowValue);
			})
		));
		
		//数秒後に消す
		iTween.ValueTo(Owner.mTutorialImg, 
		               iTween.Hash (
			"from", 1.0f,
			"to", 0.0f,
			"delay", 4.0f,
			"time", 0.2f,
			"easetype", iTween.EaseType.easeInCubic,
			"onupdate",(System.Action<float>)((nowValue) => {
				
				tutorialImgEx.color = new Color(1f, 1f, 1f, nowValue);
			})
		));
	}

	public override void OnExit ()
	{
		iTween.Stop(Owner.mTutorialImg);
	}
}
