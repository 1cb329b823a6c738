/*
 * On entry, hides mater and closes the shutter with game ID 2, the owner's Num, the result and the
 * play time, or "----" on failure. It then slides the tutorial message from x 320 to -320 over 0.5
 * s on a tween that OnExit stops.
 */
using UnityEngine;

public class MiniGame2_Finish : State<MiniGame2Main>
{

	const int GAME_ID = 2;
	
	public override void OnEnter()
	{
		Owner.mater.SetActive(false);
        string time = Owner.GetPlayTime ();
        Owner.Shutter.CloseShutter (GAME_ID, Owner.Num, Owner.Result, Owner.Result? time : "----");

        iTween.ValueTo (Owner.mTutorialImg, iTween.Hash (
            "from", 0f,
            "to", 1f,
            "time", 0.5f,
            "easetype", iTween.EaseType.easeInCubic,
            "onupdate", new System.Action<float> (delegate(float nowValue) {
                Owner.mTutorialMsg.transform.localPosition = new Vector3(320f - 640f * nowValue, Owner.mTutorialMsg.transform.localPosition.y, Owner.mTutorialMsg.transform.localPosition.z);
            })
        ));
	}
	
	public override void OnExit()
	{
        iTween.Stop (Owner.mTutorialImg);
	}
}
