/*
 * Finish state. It closes the shutter with game id 4, the owner's number and its result, then
 * slides the tutorial message off the screen to the left.
 */
using UnityEngine;

public class MiniGame4_Finish : State<MiniGame4Main> {

	private const int GAME_ID = 4;

	/// <summary>
	/// As nowValue goes from 0 to 1 over one second, X moves from 320 to -320; for example, 0.5
	/// gives 0.
	/// </summary>
	public override void OnEnter () {

		// The shutter shows the number and the base class's result.
		Owner.Shutter.CloseShutter(GAME_ID, Owner.Num, Owner.Result, "----");

		// チュートリアル終了
		iTween.ValueTo(Owner.mTutorialImg, iTween.Hash(
			"from", 0.0f,
			"to", 1.0f,
			"time", 1.0f,
			"easetype", iTween.EaseType.easeInCubic,
			"onupdate", (System.Action<float>)((float nowValue) =>{
				Owner.mTutorialMsg.transform.localPosition = new Vector3(320 - (640 * nowValue), Owner.mTutorialMsg.transform.localPosition.y, Owner.mTutorialMsg.transform.localPosition.z);
			})
			));
	}

	/// <summary>
	/// Stops every tween on mTutorialImg, which is where the slide is attached.
	/// </summary>
	public override void OnExit () {
		iTween.Stop( Owner.mTutorialImg );
	}
}
