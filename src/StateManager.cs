/*
 * Keeps one State component per key on the owner's GameObject and switches among them; Change
 * needs a key already given to AddState, as its dictionary lookup throws otherwise.
 */
using UnityEngine;
using System.Collections.Generic;

/// <summary>
/// TState の値ごとに State&lt;TOwner&gt; を持ち、現在の状態を切り替える
/// </summary>
public class StateManager<TState, TOwner> where TOwner : Component {

	private Dictionary<TState, State<TOwner>> mStates = new Dictionary<TState, State<TOwner>>();
	private State<TOwner> mCurrent;

	public TState CurrentStateNo { get; private set; }

	// 状態のコンポーネントをオーナーのGameObjectに追加
	public void AddState (TState state, System.Type type, TOwner owner) {
		State<TOwner> component = (State<TOwner>)owner.gameObject.AddComponent(type);
		component.Owner = owner;
		mStates[state] = component;
	}

	// 現在の状態を抜けて次の状態に入る
	public void Change (TState state) {
		// The first Change finds no current state, so it only enters the new one.
		if (mCurrent != null) {
			mCurrent.OnExit();
		}
		CurrentStateNo = state;
		mCurrent = mStates[state];
		mCurrent.OnEnter();
	}
}
