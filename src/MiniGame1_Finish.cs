/*
 * On entry, averages the play times and closes the shutter with game ID 1, the owner's Num and the
 * result. The time is shown only on success. Over 0.5 s it slides the tutorial message from x 320
 * to -320 on mTutorialImg, which OnExit stops.
 */
using UnityEngine;

public class MiniGame1_Finish : State<MiniGame1Main>
{

    const int GAME_ID = 1;

    public override void OnEnter()
    {
        string time = Owner.GetAvgPlayTime();
        Owner.Shutter.CloseShutter (GAME_ID, Owner.Num, Owner.Result, Owner.Result ? time : "----");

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
