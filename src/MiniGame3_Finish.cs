/*
 * On entering FINISH, hides the meter and closes the shutter with game id 3, the level number, the
 * result, and either the play time or "----". It also slides the tutorial message from x 320 to
 * −320 over 0.5 s. Leaving the state stops the tweens on the tutorial image.
 */
using UnityEngine;

/// <summary>
/// MiniGame_Finish
/// ゲーム終了 決められた画面へ一定時間で戻る.
/// </summary>
public class MiniGame3_Finish : State<MiniGame3Main> {
	private const int GAME_ID = 3;
	public override void OnEnter ()
	{
		Owner.Mater.SetActive(false);
		
		Owner.Shutter.CloseShutter(MiniGame3_Finish.GAME_ID, Owner.Num, Owner.Result, Owner.Result? Owner.GetPlayTime() : "----");
		
		//チュートリアル画像を消す
		iTween.ValueTo(Owner.mTutorialImg, 
		               iTween.Hash (
			"from", 0.0f,
			"to", 1.0f,
			"time", 0.5f,
			"easetype", iTween.EaseType.easeInCubic,
			"onupdate",(System.Action<float>)((nowValue) => {
				Owner.mTutorialMsg.transform.localPosition = new Vector3(320f-640f*nowValue, Owner.mTutorialMsg.transform.localPosition.y, Owner.mTutorialMsg.transform.localPosition.z);
			})
		));
	}
	
	public override void OnExit ()
	{
		iTween.Stop(Owner.mTutorialImg);
	}
}
