/*
 * The component destroys its own GameObject in Awake, and OnEnable does nothing.
 */
using UnityEngine;

// ==============================================================
// 起動時に自身のゲームオブジェクトを破棄するスクリプト
// ==============================================================
public class NcDontActive : NcEffectBehaviour {
	void Awake() {
		// 消す
		UnityEngine.Object.Destroy( gameObject );
	}
	
	void OnEnable() {
	}
}
