/*
 * Active state of mini game 4; entering and leaving it do nothing.
 */
using UnityEngine;

public class MiniGame4_Active : State<MiniGame4Main> {

	public override void OnEnter () {
	}

	public override void OnExit () {
	}
}
