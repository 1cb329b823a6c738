/*
 * Sets isGameStart and starts the owner's stopwatch on entry, and clears the flag on exit.
 */
using UnityEngine;

public class MiniGame2_Active : State<MiniGame2Main>
{
	public override void OnEnter()
	{
		Owner.isGameStart = true;
		Owner.StartStopWatch();
	}
	
	public override void OnExit()
	{
		Owner.isGameStart = false;
	}
}
