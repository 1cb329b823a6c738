/*
 * Create adds this component to parentObj and stores linkObject in m_LinkGameObject. After that,
 * runtime effect-speed changes made to this component are passed on to the linked object.
 */
using UnityEngine;

// ==============================================================
// 切り離し系エフェクトを親子から切り離して再生するスクリプト
// ==============================================================
public class NcDetachObject : NcEffectBehaviour {

	public GameObject m_LinkGameObject = null;
	
	// リンク先オブジェクトを設定してスクリプトを生成
	static public NcDetachObject Create( GameObject parentObj, GameObject linkObject ) {
		NcDetachObject scriptInstance = parentObj.AddComponent< NcDetachObject >();

		scriptInstance.m_LinkGameObject = linkObject;
		
		return scriptInstance;
	}

	/// <summary>
	/// Speed updates are passed to m_LinkGameObject only when bRuntime is true; non-runtime updates
	/// are ignored.
	/// </summary>
	public override void OnUpdateEffectSpeed(float fSpeedRate, bool bRuntime) {
		if ( bRuntime ) {
			NcEffectBehaviour.AdjustSpeedRuntime( m_LinkGameObject, fSpeedRate );
		}
	}
}
