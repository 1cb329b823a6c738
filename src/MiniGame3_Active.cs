using UnityEngine;

/// <summary>
/// MiniGame3_Active
/// ゲーム開始 メイン.
/// </summary>
public class MiniGame3_Active : State<MiniGame3Main> {

	/// <summary>
	/// The time limit tween and the monster activation both begin when play starts.
	/// </summary>
	public override void OnEnter ()
	{
		Owner.StartTimer ();
	}

	public override void OnExit ()
	{
		// Leaving ACTIVE by any route stops the meter so its oncomplete cannot report failure
		// later.
		Owner.StopTimer ();
	}
}
