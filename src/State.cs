/*
 * State-pattern base component: subclasses override the empty OnEnter and OnExit hooks, and Owner
 * holds the controlled object.
 */
using UnityEngine;

/// <summary>
/// 各状態（State<T>クラス）をステートパターンで実装し、
/// T型のオブジェクトの状態を切り替えることが可能
/// </summary>
/// <typeparam name="T">状態を持たせたいオブジェクトのクラス</typeparam>
public class State<T> : MonoBehaviour {

	private T mOwner;

	public virtual void OnEnter () {}
	public virtual void OnExit () {}

	public T Owner {
		set{ mOwner = value; }
		get{ return mOwner; }
	}
}
